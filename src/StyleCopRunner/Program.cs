/*
 * Runs a StyleCop analysis on one C# file named on the command line and prints each violation to
 * the console. The three required arguments are checked first, then the ignore list is read, and
 * the run ends silently if it names the target file. A single-file project is then analysed.
 * Violation handlers are attached before the analysis starts and detached after it returns.
 */
using System;
using StyleCop;
using System.IO;

namespace StyleCopRunner
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // Fewer than three arguments prints the usage text; any arguments after the third are
            // ignored.
            if (args.Length < 3)
            {
                PrintUsage();
                return;
            }

            string targetPath = args[0];
            string settingsPath = args[1];
            string ignorePath = args[2];

            // An empty or whitespace-only argument counts as missing, even though the argument
            // count passed.
            if (string.IsNullOrWhiteSpace(targetPath))
            {
                Console.WriteLine("Target file path is missing");
                PrintUsage();
                return;
            }

            if (string.IsNullOrWhiteSpace(settingsPath))
            {
                Console.WriteLine("Settings file path is missing");
                PrintUsage();
                return;
            }

            if (string.IsNullOrWhiteSpace(ignorePath))
            {
                Console.WriteLine("Ignore file path is missing");
                PrintUsage();
                return;
            }

            // Unlike a missing argument, a path that does not exist prints no usage text.
            if (!File.Exists(targetPath))
            {
                Console.WriteLine("Target file is not found");
                return;
            }

            if (!File.Exists(settingsPath))
            {
                Console.WriteLine("Setting file is not found");
                return;
            }

            if (!File.Exists(ignorePath))
            {
                Console.WriteLine("Ignore file is not found");
                return;
            }

            string[] ignoredFiles;
            try
            {
                ignoredFiles = File.ReadAllLines(ignorePath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured while reading ignore file: {0}", ex.Message);
                return;
            }

            foreach (string ignore in ignoredFiles)
            {
                // Each line of the ignore file must equal the path exactly as typed, ignoring only
                // case, so "./A.cs" does not match "A.cs", and a line with trailing spaces never
                // matches.
                if (ignore.Equals(targetPath, StringComparison.OrdinalIgnoreCase))
                    return;
            }

            string settingsText;
            try
            {
                settingsText = File.ReadAllText(settingsPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occured while reading settings file: {0}", ex.Message);
                return;
            }

            StyleCopConsole console = new StyleCopConsole(settingsPath, false, null, null, true);
            CodeProject project = new CodeProject(0, string.Empty, new Configuration(null));
            try
            {
                // A failure here is printed but does not stop the run, so the analysis still
                // starts on a project that may hold no source file.
                console.Core.Environment.AddSourceCode(project, targetPath, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error while adding source code to project: {0}", ex.Message);
            }

            // Violations arrive through these events while Start runs, so the handlers must be
            // attached before it.
            console.OutputGenerated += OnOutputGenerated;
            console.ViolationEncountered += OnViolationEncountered;

            try
            {
                console.Start(new[] { project }, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error while source code analysis: {0}", ex.Message);
            }

            console.OutputGenerated -= OnOutputGenerated;
            console.ViolationEncountered -= OnViolationEncountered;
        }

        /// <summary>
        /// General StyleCop output is received here and discarded, so only violations reach the
        /// console.
        /// </summary>
        private static void OnOutputGenerated(object sender, OutputEventArgs e)
        {
        }

        private static void PrintUsage()
        {
            Console.WriteLine("Usage:");
            Console.WriteLine("StyleCopRunner <filePath> <settingsPath> <ignorePath>");
            Console.WriteLine("<filePath> - path to checked file (required)");
            Console.WriteLine("<settingsPath> - path to StyleCop settings file (required)");
            Console.WriteLine("<ignorePath> - path to list of ignored files (required)");
        }

        private static void OnViolationEncountered(object sender, ViolationEventArgs e)
        {
            // Prints lines such as "SA1600: message [Foo.cs:12]", giving the rule check ID, the
            // message, the source name and the line number.
            Console.WriteLine("{0}: {1} [{2}:{3}]", 
                e.Violation.Rule.CheckId, e.Message, e.SourceCode.Name, e.LineNumber);
        }
    }
}
