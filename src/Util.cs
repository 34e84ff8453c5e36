using System;

namespace BuildMaker
{
    public static class Util
    {
        public static void WriteLine(string line)
        {
            Console.WriteLine(line ?? "");
        }
        /// <summary>
        /// Surrounds the text with blank lines so a heading stands apart.
        /// </summary>
        public static void WriteAloneLine(string line)
        {
            Console.WriteLine("\n" + line + "\n");
        }

        /// <summary>
        /// Adds an "ERROR : " prefix and blank lines; a null line prints just the prefix. The process
        /// then exits with 1, so a calling build script stops.
        /// </summary>
        public static void WriteErrorLine(string line)
        {
            Environment.ExitCode = 1;
            Console.WriteLine("\nERROR : " + line + "\n");
        }
    }
}
