using System.Windows;

namespace TestCaseGenerator {
	public partial class App : Application {
	}
}
