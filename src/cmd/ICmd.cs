/*
 * Each command class meets this contract: Program sets Args, then calls Execute.
 */
using System.Collections.Generic;

namespace BuildMaker.cmd
{
    public interface ICmd
    {
        int ArgsMinCount { get; set; }

        List<string> Args { get; set; }
        void Execute();
    }
}
