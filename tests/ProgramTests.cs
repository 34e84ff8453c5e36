/*
 * Checks BuildMaker's commands by running its entry point inside the test process with Console.Out
 * and Console.In swapped, except the no-argument case, which runs as a child `dotnet` process.
 * Each test writes its input files into a temp folder owned by the test instance and deleted on
 * Dispose, then asserts on the rewritten file text or the printed output.
 */
using System;
using System.Diagnostics;
using System.IO;
using BuildMaker;
using Xunit;

// Each test swaps Console.Out or Console.In, which are one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BuildMaker.Tests
{
    /// <summary>
    /// Runs each job through Program.Main with the words a user types, on files in a temp folder.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty folder.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("buildmaker").FullName;

        public void Dispose()
        {
            // Deletes recursively, so files the tests wrote do not block removal.
            Directory.Delete(_dir, true);
        }

        private string WriteFile(string name, string text)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        private static string Run(string input, params string[] args)
        {
            var oldOut = Console.Out;
            var oldIn = Console.In;
            // Captures everything Main prints; it is read only after the real streams are
            // restored.
            var output = new StringWriter();
            Console.SetOut(output);
            // The input string supplies what Main reads from the console, such as the part chosen
            // by key in incver.
            Console.SetIn(new StringReader(input));
            try
            {
                // The args array is wrapped in an object array so Main gets it as its one string[]
                // parameter instead of having its strings spread as separate arguments.
                typeof(Util).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Restoring in finally keeps a throwing Main from leaving later tests writing into
                // this StringWriter.
                Console.SetOut(oldOut);
                Console.SetIn(oldIn);
            }
            return output.ToString();
        }

        [Fact]
        public void NoArgumentsPrintsUsageOfEveryCommand()
        {
            // A child process with redirected input, where Console.ReadKey throws instead of waiting.
            var info = new ProcessStartInfo("dotnet", typeof(Util).Assembly.Location)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using var process = Process.Start(info);
            // Closing stdin gives the child end of input at once.
            process.StandardInput.Close();
            // Stderr is drained in the background so a full stderr pipe cannot stall the child
            // while stdout is read to the end.
            process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            Assert.Contains("--- BUILD MAKER INSTRUCTION ---", output);
            Assert.Contains("> INCVER", output);
            Assert.Contains("Auto Increase Version of C# project.", output);
            Assert.Contains("> REPLACE", output);
            Assert.Contains("This command is useful if you want to replace a word", output);
        }

        [Fact]
        public void IncverRaisesAndLowersBothVersions()
        {
            var file = WriteFile("version.dat", "[assembly: AssemblyVersion(\"1.2.3.4\")]\n<Version>2.5.9</Version>\n");

            Run("", "incver", file, "2");
            Assert.Equal("[assembly: AssemblyVersion(\"1.2.4.0\")]\n<Version>2.5.10</Version>\n", File.ReadAllText(file));

            Run("", "incver", file, "1", "/m");
            Assert.Equal("[assembly: AssemblyVersion(\"1.1.0.0\")]\n<Version>2.4.0</Version>\n", File.ReadAllText(file));

            // Without loc, the key read picks the part.
            Run("0", "incver", file);
            Assert.Equal("[assembly: AssemblyVersion(\"2.0.0.0\")]\n<Version>3.0.0</Version>\n", File.ReadAllText(file));
        }

        [Fact]
        public void IncverWithUnparsableLocRaisesOnlyTheLastPart()
        {
            var file = WriteFile("version.dat", "[assembly: AssemblyVersion(\"1.2.4.1\")]\n<Version>2.5.10</Version>\n");

            Run("", "incver", file, "x");

            Assert.Equal("[assembly: AssemblyVersion(\"1.2.4.2\")]\n<Version>2.5.10</Version>\n", File.ReadAllText(file));
        }

        [Fact]
        public void ReplaceChangesTheWordInMatchingLinesOnly()
        {
            var file = WriteFile("config.json", "\"HosEquipmentNo\": \"AZ-XBY-002\"\n\"Spare\": \"AZ-XBY-003\"\n");

            // Arguments are the file, a line regex and a word regex, then the replacement; only
            // lines matching the line regex are changed.
            Run("", "replace", file, ".*HosEquipmentNo.*", "AZ-XBY-00.", "AZ-XBY-001");

            Assert.Equal("\"HosEquipmentNo\": \"AZ-XBY-001\"\n\"Spare\": \"AZ-XBY-003\"\n", File.ReadAllText(file));
        }

        [Fact]
        public void ReplaceInFolderRewritesMatchingFilesWithGroups()
        {
            var matching = WriteFile("a.txt", "version=ab12\nother=ab34\n");
            var skipped = WriteFile("b.cfg", "version=ab12\n");

            // After /r come the folder, a file-name regex, a line regex, a word regex and a
            // replacement, where $1 is the first captured group, so ab12 becomes v12.
            Run("", "replace", "/r", _dir, "\\.txt$", "^version=", "ab([0-9]+)", "v$1");

            Assert.Equal("version=v12\nother=ab34\n", File.ReadAllText(matching));
            Assert.Equal("version=ab12\n", File.ReadAllText(skipped));
        }

        [Fact]
        public void ErrorsPrintTheirMessages()
        {
            var file = WriteFile("config.json", "a=1\n");

            Assert.Contains("Illegal Command", Run("", "nosuch", file));
            Assert.Contains("Can not find the file", Run("", "incver", Path.Combine(_dir, "missing.dat")));
            Assert.Contains("Argument illegal", Run("", "replace", file, "a", "1"));
            // The rejected replace left the file unchanged.
            Assert.Equal("a=1\n", File.ReadAllText(file));

            // A command that throws, here on an invalid regex, exits with 1 so the build stops.
            Environment.ExitCode = 0;
            Assert.Contains("Invalid pattern", Run("", "replace", file, "a", "(", "2"));
            Assert.Equal(1, Environment.ExitCode);
            // Reset so the exit code set here does not carry over into later tests or the test
            // run's own exit.
            Environment.ExitCode = 0;
        }
    }
}
