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
        /// Adds an "ERROR : " prefix and blank lines; a null line prints just the prefix.
        /// </summary>
        public static void WriteErrorLine(string line)
        {
            Console.WriteLine("\nERROR : " + line + "\n");
        }
    }
}
