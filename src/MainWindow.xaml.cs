/*
 * Turns one line of the form "Name(args) = result => TestName", or each line of a file whose path
 * is typed instead, into a stub method and a test method by filling placeholders in two text
 * templates. A run starts when the entry box loses keyboard focus. StartProcess hands off to
 * ProcessSingleLine, which splits on "=>" and calls PrepareActualMethod and PrepareTestMethod.
 * Each GetType call overwrites the shared hasException and hasValue fields, so code reading them
 * relies on the most recent call. actualOutput is non-null only during a file run, where it lets
 * repeated stubs be dropped.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TestCaseGenerator.Properties;

namespace TestCaseGenerator {
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window {
		/// <summary>
		/// Holds the stubs gathered so far in a file run; null outside one, which turns off
		/// duplicate detection in PrepareActualMethod.
		/// </summary>
		StringBuilder actualOutput;
		StringBuilder testOutput;
		/// <summary>
		/// Set by every GetType call: the exception type name after a comma in a literal, or empty
		/// when there is none.
		/// </summary>
		string hasException = "";
		string hasValue = "";
		/// <summary>
		/// The raw input line, written into the stub through {WHATWASDEFINED}.
		/// </summary>
		string currentlyProcessing = "";
		bool isProcessing = false;

		public MainWindow() {
			InitializeComponent();
			TestEntryTextBox.Focus();
			TestEntryTextBox.PreviewLostKeyboardFocus += (s, e) => {
				// A message box shown by the run takes the focus too; that must not start another run.
				if (isProcessing)
					return;
				// The run is synchronous and its message boxes are modal, so the flag stays set
				// through any focus changes they cause.
				isProcessing = true;
				StartProcess();
				isProcessing = false;
			};
		}

		void StartProcess() {
			string textToProcess = TestEntryTextBox.Text;
			// Whitespace-only input counts as empty.
			if (textToProcess.Trim() == "") {
				MessageBox.Show("Nothing to process.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			ActualClassTextBox.Text = "";
			TestClassTextBox.Text = "";

			// A relative path resolves against the working directory; text that names an existing
			// file is read line by line instead of being parsed.
			if (File.Exists(textToProcess)) {
				ProcessFromFile(textToProcess);
				return;
			}

			// Null means parsing failed and the error was already shown, so both boxes stay
			// cleared.
			string[] result = ProcessSingleLine(textToProcess);
			if (result != null) {
				ActualClassTextBox.Text = result[0];
				TestClassTextBox.Text = result[1];
			}
		}

		string[] ProcessSingleLine(string text) {
			currentlyProcessing = text;
			try {
				string[] result = new string[2];

				// Input without "=>" has no second element, and the resulting
				// IndexOutOfRangeException lands in the catch below. A blank line in a file ends
				// up there the same way.
				string[] textSplit = text.Split(new string[] { "=>" }, StringSplitOptions.None);
				result[0] = PrepareActualMethod(textSplit[0].Trim());
				result[1] = PrepareTestMethod(textSplit[1].Trim(), textSplit[0].Trim());
				return result;
			}
			catch (Exception ex) {
				MessageBox.Show("Error while processing: " + text + "\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return null;
			}
		}

		void ProcessFromFile(string text) {
			actualOutput = new StringBuilder();
			testOutput = new StringBuilder();

			string[] lines = LoadLinesFromFile(text);
			foreach (string line in lines) {
				string[] result = ProcessSingleLine(line);
				if (result != null) {
					// An empty stub means PrepareActualMethod found the same signature earlier in
					// this file run.
					if (result[0] != "") {
						actualOutput.Append(result[0] + "\n\n");
					}
					if (result[1] != "") {
						testOutput.Append(result[1] + "\n\n");
					}
				}
			}

			ActualClassTextBox.Text = actualOutput.ToString();
			TestClassTextBox.Text = testOutput.ToString();

			// Clearing these makes later single-line runs skip duplicate detection.
			actualOutput = null;
			testOutput = null;
		}

		string PrepareActualMethod(string actualMethod) {
			string actualMethodTemplate = "";
			// A template file in the working directory takes precedence over the embedded
			// resource.
			if (File.Exists("class-template.txt"))
				actualMethodTemplate = LoadFile("class-template.txt");
			else
				actualMethodTemplate = Properties.Resources.class_template;

			// Example "Add(1, 2) = 3" gives nameWithInputs "Add(1, 2)" and returnWithType "3".
			// Without '=' the method is treated as void.
			string[] actualMethodSplit = actualMethod.Split(new char[] { '=' });
			string nameWithInputs = "";
			string returnWithType = "";
			if (actualMethodSplit.Length > 1) {
				nameWithInputs = actualMethodSplit[0].Trim();
				returnWithType = actualMethodSplit[1].Trim();
			}
			else {
				nameWithInputs = actualMethod.Trim();
				returnWithType = "void";
			}

			int firstParentheses = nameWithInputs.IndexOf('(');
			// With no '(' IndexOf returns -1 and Substring throws; ProcessSingleLine catches this
			// and reports it.
			string methodName = nameWithInputs.Substring(0, firstParentheses);
			// The length runs from after the first '(' to before the last ')': for "Add(1, 2)",
			// Substring(4, 8 - 1 - 3) gives "1, 2", and for "Add()" the length is 0.
			string allParameters = nameWithInputs.Substring(firstParentheses + 1, nameWithInputs.LastIndexOf(')') - 1 - firstParentheses);
			string parameters = "";
			if (allParameters.Length > 0) {
				string[] allParametersSplit = allParameters.Split(new char[] { ',' });
				int count = 0;
				foreach (string item in allParametersSplit) {
					count++;
					if (parameters == "") {
						// Parameters are named by position from the literal's type, so "1, 2"
						// becomes "int p1, int p2".
						parameters = GetType(item.Trim()) + " " + "p" + count;
					} else {
						parameters = parameters + ", " + GetType(item.Trim()) + " " + "p" + count;
					}
				}
			}

			actualMethodTemplate = actualMethodTemplate.Replace("{ACTUALMETHODNAME}", methodName.Trim());
			actualMethodTemplate = actualMethodTemplate.Replace("{PARAMETERSNAMES}", parameters.Trim());
			if (returnWithType == "void") {
				actualMethodTemplate = actualMethodTemplate.Replace("{RESULTTYPE}", returnWithType);
				actualMethodTemplate = actualMethodTemplate.Replace("{RETURNTYPE}", "");
			} else
			if (GetType(returnWithType.Trim()) != "void") {
				actualMethodTemplate = actualMethodTemplate.Replace("{RESULTTYPE}", GetType(returnWithType.Trim()));
				if (hasException != "") {
					// For "0, DivideByZeroException" the stub returns only the value before the
					// comma, "return 0;".
					actualMethodTemplate = actualMethodTemplate.Replace("{RETURNTYPE}", "return " + hasValue + ";");
				} else {
					actualMethodTemplate = actualMethodTemplate.Replace("{RETURNTYPE}", "return " + returnWithType.Trim() + ";");
				}
			}

			// Add a line to tell which piece of code was defined
			actualMethodTemplate = actualMethodTemplate.Replace("{WHATWASDEFINED}", currentlyProcessing);

			// To avoid to define more than once, look in actualOutput code to see if it was already defined.
			// If it was already defined, there is no need to redefine it.
			if (actualOutput != null) {
				// Only matches when the template renders the method header in exactly this form.
				string signature = "public " + (returnWithType == "void" ? "void" : GetType(returnWithType.Trim())) + " " + methodName.Trim() + "(" + parameters.Trim() + ") {";
				if (actualOutput.ToString().Contains(signature)) {
					actualMethodTemplate = "";
				}
			}

			return actualMethodTemplate;
		}

		string PrepareTestMethod(string methodName, string actualMethod) {
			string testMethodTemplate = "";
			if (File.Exists("test-template.txt"))
				testMethodTemplate = LoadFile("test-template.txt");
			else
				testMethodTemplate = Properties.Resources.test_template;

			// Semicolons are removed from the test name.
			testMethodTemplate = testMethodTemplate.Replace("{METHODNAME}", methodName.Replace(";",""));

			string[] actualMethodSplit = actualMethod.Split(new char[] { '=' });
			string nameWithInputs = "";
			string returnWithType = "";
			if (actualMethodSplit.Length > 1) {
				nameWithInputs = actualMethodSplit[0].Trim();
				returnWithType = actualMethodSplit[1].Trim();
			}
			else {
				nameWithInputs = actualMethod.Trim();
				returnWithType = "void";
			}

			int firstParentheses = nameWithInputs.IndexOf('(');
			string actualMethodName = nameWithInputs.Substring(0, firstParentheses);
			string allParameters = nameWithInputs.Substring(firstParentheses + 1, nameWithInputs.LastIndexOf(')') - 1 - firstParentheses);
			string parameters = "";
			string parametersNames = "";
			if (allParameters.Length > 0) {
				string[] allParametersSplit = allParameters.Split(new char[] { ',' });
				int count = 0;
				foreach (string item in allParametersSplit) {
					count++;
					if (parameters == "") {
						// The first declaration gets no tab; later ones get one so they line up
						// under the template's indentation. The trailing newline is removed by
						// Trim at substitution. Example: "int p1 = 1;".
						parameters += GetType(item.Trim()) + " " + "p" + count + " = " + item.Trim() + ";" + Environment.NewLine;
					} else {
						parameters += "\t" + GetType(item.Trim()) + " " + "p" + count + " = " + item.Trim() + ";" + Environment.NewLine;
					}
					if (parametersNames == "") {
						parametersNames += "p" + count;
					} else {
						parametersNames += ", p" + count;
					}
				}
			}

			// Called for its effect on hasException and hasValue, which the next line reads.
			string returnType = GetType(returnWithType.Trim());
			if (hasException != "") {
				// {ACT} is first turned into {EXCEPTION}, so both placeholders end up as the same
				// Action line, e.g. "Action act = () => Div(p1, p2);".
				testMethodTemplate = testMethodTemplate.Replace("{ACT}", "{EXCEPTION}");
				testMethodTemplate = testMethodTemplate.Replace("{EXCEPTION}", "Action act = () => {ACTUALMETHODNAME}({PARAMETERSNAMES});");
				testMethodTemplate = testMethodTemplate.Replace("{ACTUALMETHODNAME}", actualMethodName.Trim());
				testMethodTemplate = testMethodTemplate.Replace("{PARAMETERS}", parameters.Trim());
				testMethodTemplate = testMethodTemplate.Replace("{PARAMETERSNAMES}", parametersNames.Trim());
			} else {
				// {RESULTTYPE} is left in place here and filled below: empty for void, "int actual
				// = " for an int result.
				testMethodTemplate = testMethodTemplate.Replace("{ACT}", "{RESULTTYPE}{ACTUALMETHODNAME}({PARAMETERSNAMES});");
				testMethodTemplate = testMethodTemplate.Replace("{ACTUALMETHODNAME}", actualMethodName.Trim());
				testMethodTemplate = testMethodTemplate.Replace("{PARAMETERS}", parameters.Trim());
				testMethodTemplate = testMethodTemplate.Replace("{PARAMETERSNAMES}", parametersNames.Trim());
			}

			if (returnWithType == "void") {
				testMethodTemplate = testMethodTemplate.Replace("{ASSERT}", "// Returns void. Define your assert here ...");
				testMethodTemplate = testMethodTemplate.Replace("{EXPECTEDVALUE}", "");
				testMethodTemplate = testMethodTemplate.Replace("{RESULTTYPE}", "");
				// The lowercase placeholders are filled only in the void case.
				testMethodTemplate = testMethodTemplate.Replace("{expected}", "null");
				testMethodTemplate = testMethodTemplate.Replace("{actual}", "null");
			} else {
				if (hasException != "") {
					testMethodTemplate = testMethodTemplate.Replace("{EXPECTEDVALUE}", "");
				}
				else {
					testMethodTemplate = testMethodTemplate.Replace("{EXPECTEDVALUE}", GetType(returnWithType.Trim()) + " " + "expected = " + returnWithType.Trim() + ";");
				}
				// For "3" this yields "int actual = ", completing the call line as "int actual =
				// Add(p1, p2);".
				testMethodTemplate = testMethodTemplate.Replace("{RESULTTYPE}", GetType(returnWithType.Trim()) + " " + "actual = ");

				string assertEquals = "Assert.Equal(expected, actual);";
				// When there is no exception this string is built but not used.
				string assertThrows = "Assert.Throws<" + hasException + ">(act);";
				if (hasException != "") {
					testMethodTemplate = testMethodTemplate.Replace("{ASSERT}", assertThrows);
				} else {
					testMethodTemplate = testMethodTemplate.Replace("{ASSERT}", assertEquals);
				}
			}

			return testMethodTemplate;
		}

		string LoadFile(string fileName) {
			// A missing file gives an empty template rather than an error.
			string result = "";
			if (File.Exists(fileName)) {
				result = File.ReadAllText(fileName);
			}
			return result;
		}

		string[] LoadLinesFromFile(string fileName) {
			// Returns null for a missing file; StartProcess checks existence before calling
			// ProcessFromFile.
			string[] result = null;
			if (File.Exists(fileName)) {
				result = File.ReadAllLines(fileName);
			}
			return result;
		}

		/// <summary>
		/// Returns a type keyword for a literal and also resets hasException and hasValue, so every
		/// call overwrites the state left by the previous one. Checks run in order int, long,
		/// decimal, double, bool, string; e.g. "5" gives int, "5000000000" gives long,
		/// "10000000000000000000" gives decimal, "1.5" gives double, "true" or "false" gives bool,
		/// "\"a\"" gives string, anything else gives object.
		/// </summary>
		string GetType(string value) {
			// Verify if it is a exception
			string[] valueSplit = value.Split(new char[] { ',' });
			// Cleared first so that a literal without an exception suffix leaves no exception from
			// an earlier call.
			hasException = "";
			hasValue = "";
			// "0, DivideByZeroException" splits into "0" and the exception name. A comma followed
			// by text without "Exception" is left whole and typed as the full string.
			if (valueSplit.Length > 1 && valueSplit[1].Contains("Exception")) {
				hasException = valueSplit[1].Trim();
				hasValue = valueSplit[0].Trim();
				value = valueSplit[0].Trim();
			}

			int intValue;
			int.TryParse(value, out intValue);
			// The parsed value must print back as the same text, so "05" is rejected as int: it
			// parses to 5 but prints "5". Failing every later check as well, it becomes object.
			if (value == intValue.ToString()) {
				return "int";
			}

			long longValue;
			long.TryParse(value, out longValue);
			if (value == longValue.ToString()) {
				return "long";
			}

			decimal decimalValue;
			decimal.TryParse(value, out decimalValue);
			// A literal with a '.' is a double in C#, so decimal is left to whole numbers too large for long.
			if (value == decimalValue.ToString() && !value.Contains(".")) {
				return "decimal";
			}

			double doubleValue;
			double.TryParse(value, out doubleValue);
			if (value == doubleValue.ToString()) {
				return "double";
			}

			bool boolValue;
			if (bool.TryParse(value, out boolValue)) {
				return "bool";
			}

			if (value.StartsWith("\"") && value.EndsWith("\"")) {
				return "string";
			}

			return "object";
		}
	}
}
