/*
 * Tests run Program.Main in-process and capture its console output as a string. Each test instance
 * gets a fresh temp folder holding a sample with a lower-case class name, settings that disable
 * ElementsMustBeDocumented, and an empty ignore list. Dispose deletes the folder.
 */
using System;
using System.IO;
using Xunit;

namespace StyleCopRunner.Tests
{
    public class ProgramTests : IDisposable
    {
        private const string DocumentationOff =
            "<StyleCopSettings Version=\"105\"><Analyzers>" +
            "<Analyzer AnalyzerId=\"StyleCop.CSharp.DocumentationRules\"><Rules>" +
            "<Rule Name=\"ElementsMustBeDocumented\"><RuleSettings>" +
            "<BooleanProperty Name=\"Enabled\">False</BooleanProperty></RuleSettings></Rule>" +
            "</Rules></Analyzer></Analyzers></StyleCopSettings>";

        /// <summary>
        /// The random name gives every test instance its own folder, so runs don't share files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string samplePath;
        private readonly string settingsPath;
        private readonly string ignorePath;

        public ProgramTests()
        {
            Directory.CreateDirectory(folder);
            samplePath = Write("Sample.cs", "namespace Foo\n{\n    class bar\n    {\n    }\n}\n");
            settingsPath = Write("Off.StyleCop", DocumentationOff);
            ignorePath = Write("ignore.txt", string.Empty);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void PrintsViolationsOfEnabledRulesOnly()
        {
            string output = Run(samplePath, settingsPath, ignorePath);

            Assert.Contains("SA1300: class names begin with an upper-case letter: bar. [Sample.cs:3]", output);
            Assert.DoesNotContain("SA1600:", output);
        }

        [Fact]
        public void PrintsNothingForIgnoredFile()
        {
            // The path is listed upper-cased after an unrelated entry, so this expects a
            // case-insensitive match on any line.
            File.WriteAllText(ignorePath, "other.cs\n" + samplePath.ToUpperInvariant() + "\n");

            Assert.Equal(string.Empty, Run(samplePath, settingsPath, ignorePath));
        }

        [Fact]
        public void AnswersArgumentMistakes()
        {
            Assert.StartsWith("Usage:", Run(samplePath, settingsPath));
            // A whitespace settings path counts as missing and is reported before the usage text.
            Assert.StartsWith("Settings file path is missing" + Environment.NewLine + "Usage:", Run(samplePath, " ", ignorePath));
            Assert.Equal("Ignore file is not found" + Environment.NewLine, Run(samplePath, settingsPath, ignorePath + ".missing"));
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        private static string Run(params string[] args)
        {
            // Console.Out is process-wide; restoring it in finally keeps a throwing Main from
            // leaving later output redirected.
            TextWriter original = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Program.Main(args);
            }
            finally
            {
                Console.SetOut(original);
            }

            return output.ToString();
        }
    }
}
