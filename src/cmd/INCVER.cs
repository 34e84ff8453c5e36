/*
 * Bumps version numbers written in a text file, in place. Execute picks the file and the position
 * to change. UpdateVersion then runs twice over the file, first for four-part versions and then
 * for three-part ones enclosed between '>' and '<', rewriting every line. UpgradeVersion computes
 * each new value: it raises or lowers one position and zeroes every position after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace BuildMaker.cmd
{
    [System.ComponentModel.Description(@"INCVER {filename} [loc] [/m]
    [loc]:location of version number to upgrade. It ranges from 0 to 3 and default to 3.
    [/m]:if you want decrease the version number, use it.
Auto Increase Version of C# project. You can do it before building.
    eg. >.\BuildMaker.exe incver ..\build\version.dat 3 /m")]
    public class INCVER : ICmd
    {
        private const string DecreaseParam = "/m";

        private const int VersionNoCount = 4; //Big Version
        private const int ShortVersionNoCount = 3; //Short Version

        public int ArgsMinCount { get; set; } = 1;
        public List<string> Args { get; set; }

        private readonly Regex _versionPattern = new Regex("[0-9]{1,}\\.[0-9]{1,}\\.[0-9]{1,}\\.[0-9]{1,}");
        private readonly Regex _shortVersionPattern = new Regex("(?<=>)[0-9]{1,}\\.[0-9]{1,}\\.[0-9]{1,}(?=<)");

        public void Execute()
        {
            if (Args == null || Args.Count < ArgsMinCount)
            {
                Util.WriteErrorLine($"Argument illegal. Request for {ArgsMinCount}({{filename}} [loc]) arguments but {Args?.Count ?? 0}.");
                return;
            }

            var filePath = Args[0];
            if (!File.Exists(filePath))
            {
                Util.WriteErrorLine("Can not find the file : " + filePath);
                return;
            }
            var loc = 3;
            if (Args.Count > 1)
            {
                // An unparsable loc keeps the default 3.
                if (int.TryParse(Args[1], out var parsedLoc)) loc = parsedLoc;
            }
            else
            {
                // With only a filename, reads one character from standard input and subtracts the
                // code of '0', so typing 2 gives loc 2.
                loc = Console.Read() - 48;
            }
            UpdateVersion(filePath, _versionPattern, VersionNoCount, loc);
            // Both passes use the same loc, so loc 3 changes the four-part version but skips the
            // three-part pass.
            UpdateVersion(filePath, _shortVersionPattern, ShortVersionNoCount, loc);

        }

        private void UpdateVersion(string filePath, Regex regex, int versionNoCount, int loc)
        {
            // A loc past the pattern's length skips the pass; a negative loc still runs and is
            // clamped in UpgradeVersion.
            if (loc >= versionNoCount) return;
            ICollection<string> lines = new List<string>();
            // Only an exact lowercase "/m" as the third argument lowers the number.
            var decrease = Args.Count > 2 && Args[2] == DecreaseParam;
            // Line endings become \n and trailing whitespace is dropped; the file is always
            // rewritten with UTF-8 and the platform newline, even when nothing matched.
            var buildVersionFileCon = File.ReadAllText(filePath).Replace("\r\n", "\n").TrimEnd();
            var buildVersionFileLines = buildVersionFileCon.Split(new[] { "\n" }, StringSplitOptions.None);
            foreach (var line in buildVersionFileLines)
            {
                //匹配
                if (!regex.IsMatch(line))
                {
                    lines.Add(line);
                    continue;
                }
                var match = regex.Match(line);
                if (!match.Success || string.IsNullOrEmpty(match.Value))
                {
                    lines.Add(line);
                    continue;
                }
                //匹配到上一个版本
                var lastVer = match.Value;
                var newVer = UpgradeVersion(lastVer, regex, versionNoCount, loc, decrease);
                // Every occurrence of the old version text in the line is replaced, not only the
                // matched one.
                var newVal = line.Replace(lastVer, newVer);
                lines.Add(newVal);
            }
            File.WriteAllLines(filePath, lines, System.Text.Encoding.UTF8);
        }

        private static string UpgradeVersion(string oldVer, Regex regex,  int versionNoCount, int loc, bool decrease = false)
        {
            // An out-of-range loc falls back to the last position.
            if (loc < 0 || (loc >= versionNoCount)) loc = versionNoCount - 1;
            var versions = oldVer.Split('.');
            var verList = versions.Select(int.Parse).ToList();
            if (decrease)
            {
                if (verList[loc] > 0)
                    verList[loc]--;
            }
            else
            {
                verList[loc]++;
            }
            for (var i = loc + 1; i < versionNoCount; i++)
            {
                verList[i] = 0;
            }
            var newVer = "";
            foreach (var l in verList)
            {
                newVer += l + ".";
            }
            return newVer.Substring(0, newVer.Length - 1);
        }
    }
}
