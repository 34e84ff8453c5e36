/*
 * Rewrites lines of files in place: in each line matching lineRegex, it finds the first match of
 * wordRegex and replaces that text. Execute dispatches on a leading /r. Without it, the arguments
 * name one file and replaceTo is inserted literally. With it, they name a directory and a regex
 * that selects its files, and $1 to $4 in replaceTo take the word match's capture groups. Each
 * processed file is written back as UTF-8 lines, whether or not anything changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace BuildMaker.cmd
{
    [System.ComponentModel.Description(@"REPLACE [/r] [directory] {filename} {lineRegex} {wordRegex} {replaceTo}
    [loc]:location of version number to upgrade. It ranges from 0 to 3 and default to 3.
    [/m]:if you want decrease the version number, use it.
This command is useful if you want to replace a word specified by regex in one line of a file.
    eg. >.\BuildMaker.exe replace .\DeviceConfig.json .*HosEquipmentNo.* AZ-XBY-00. AZ-XBY-001")]
    public class REPLACE : ICmd
    {
        public int ArgsMinCount { get; set; } = 4;
        public List<string> Args { get; set; }
        public void Execute()
        {
            // Four arguments is the minimum for the single-file form; the /r form checks for six
            // later.
            if (Args == null || Args.Count < ArgsMinCount)
            {
                Util.WriteErrorLine($"Argument illegal. Request for {ArgsMinCount}([/r] [directory] {{filename}} {{lineRegex}} {{wordRegex}} {{replaceTo}}) arguments but {Args?.Count ?? 0}.");
                return;
            }

            if (string.Equals(Args[0], "/r"))
            {
                ExecuteWithRegex();
                return;
            }
            ExecuteWithoutRegex();
        }
        private void ExecuteWithoutRegex()
        {
            var filePath = Args[0];
            var lineRegex = Args[1];
            var wordRegex = Args[2];
            var replaceTo = Args[3];
            ICollection<string> lines = new List<string>();
            if (!File.Exists(filePath))
            {
                Util.WriteErrorLine("Can not find the file : " + filePath);
                return;
            }
            // Line endings are normalised to \n and trailing whitespace is trimmed before
            // splitting, so the rewritten file loses any trailing blank lines.
            var fileCon = File.ReadAllText(filePath).Replace("\r\n", "\n").TrimEnd();
            var fileLines = fileCon.Split(new[] { "\n" }, StringSplitOptions.None);
            foreach (var line in fileLines)
            {
                //匹配
                if (!Regex.IsMatch(line, lineRegex))
                {
                    lines.Add(line);
                    continue;
                }
                var match = Regex.Match(line, wordRegex);
                if (!match.Success || string.IsNullOrEmpty(match.Value))
                {
                    lines.Add(line);
                    continue;
                }
                // Every occurrence of the matched text in the line is replaced. For example, with
                // wordRegex AZ-XBY-00. the line 'HosEquipmentNo: AZ-XBY-005' matches AZ-XBY-005,
                // which becomes AZ-XBY-001.
                var newVal = line.Replace(match.Value, replaceTo);
                lines.Add(newVal);
            }
            File.WriteAllLines(filePath, lines, System.Text.Encoding.UTF8);
        }

        private void ExecuteWithRegex()
        {
            // After /r come the directory, file regex, line regex, word regex and replacement, so
            // six arguments in all.
            if (Args.Count < ArgsMinCount + 2)
            {
                Util.WriteErrorLine($"Argument illegal. Request for {ArgsMinCount + 2}([/r] [directory] {{filename}} {{lineRegex}} {{wordRegex}} {{replaceTo}}) arguments but {Args?.Count ?? 0}.");
                return;
            }
            var directory = Args[1];
            var fileRegex = Args[2];
            var lineRegex = Args[3];
            var wordRegex = Args[4];
            var replaceTo = Args[5];
            if (!Directory.Exists(directory))
            {
                Util.WriteErrorLine("Directory " + directory + " not exist.");
                return;
            }

            // Only files directly in the directory are listed. fileRegex is tested against each
            // returned path, which includes the directory part, so an anchored pattern must allow
            // for it.
            var files = Directory.GetFiles(directory);
            foreach (var file in files)
            {
                if (!Regex.IsMatch(file, fileRegex))
                {
                    continue;
                }
                ICollection<string> lines = new List<string>();
                var fileCon = File.ReadAllText(file).Replace("\r\n", "\n").TrimEnd();
                var fileLines = fileCon.Split(new[] { "\n" }, StringSplitOptions.None);
                foreach (var line in fileLines)
                {
                    //匹配
                    if (!Regex.IsMatch(line, lineRegex))
                    {
                        lines.Add(line);
                        continue;
                    }
                    var match = Regex.Match(line, wordRegex);
                    if (!match.Success || string.IsNullOrEmpty(match.Value))
                    {
                        lines.Add(line);
                        continue;
                    }

                    var newTo = replaceTo;
                    // Groups.Count includes the whole match as group 0, so a count of at least two
                    // means a capture group exists. For example, wordRegex v(\d+) on 'v12' with
                    // replaceTo 'v$1-x' yields 'v12-x'.
                    if (replaceTo.Contains("$1") && match.Groups.Count >= 2)
                    {
                        newTo = newTo.Replace("$1", match.Groups[1].Value);
                    }
                    if (replaceTo.Contains("2") && match.Groups.Count >= 3)
                    {
                        newTo = newTo.Replace("$2", match.Groups[2].Value);
                    }
                    if (replaceTo.Contains("3") && match.Groups.Count >= 4)
                    {
                        newTo = newTo.Replace("$3", match.Groups[3].Value);
                    }
                    if (replaceTo.Contains("4") && match.Groups.Count >= 5)
                    {
                        newTo = newTo.Replace("$4", match.Groups[4].Value);
                    }
                    // A $n whose group number is beyond the regex's groups stays in the text
                    // unchanged.
                    var newVal = line.Replace(match.Value, newTo);
                    lines.Add(newVal);
                }
                // An exception while reading or writing ends the loop and reaches Program's
                // handler; files already rewritten keep their changes.
                File.WriteAllLines(file, lines, System.Text.Encoding.UTF8);
            }
        }
    }
}
