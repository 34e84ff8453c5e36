/*
 * Console entry point that either prints help for the command classes or runs one of them by name.
 * With no arguments it uses reflection over the assembly to find concrete ICmd implementations and
 * prints each one's name and Description text. Otherwise the first argument picks the class by
 * name and the remaining arguments become its Args.
 */
using System;
using System.Linq;
using System.Reflection;
using BuildMaker.cmd;

namespace BuildMaker
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                if (args.Length == 0)
                {
                    //output doc
                    Util.WriteAloneLine("--- BUILD MAKER INSTRUCTION ---");
                    var types = assembly.GetTypes();
                    foreach (var type in types)
                    {
                        if (type.IsInterface) continue;
                        // Anything not implementing ICmd is skipped; interfaces are excluded
                        // first, so ICmd itself is not listed.
                        if (!typeof(ICmd).IsAssignableFrom(type)) continue;
                        Util.WriteLine("> " + type.Name);
                        var attrs = type.GetCustomAttributes(false);
                        var descAttr = attrs.FirstOrDefault(a => a.GetType().Name == "DescriptionAttribute") as System.ComponentModel.DescriptionAttribute;
                        // A missing Description yields null, which concatenates as empty; newlines
                        // inside the text get a tab, so multi-line help stays indented.
                        Util.WriteLine("\t" + descAttr?.Description.Replace("\n", "\n\t") + "\n");
                    }
                    Console.ReadKey();
                    return;
                }

                if (args.Length == 1)
                {
                    throw new ArgumentException("Parameter count is 1, it is not valid.");
                }

                //首参为命令
                var cmd = args[0].ToUpper();
                var cmdArgs = args.ToList().GetRange(1, args.Length - 1);
                // Upper-casing lets 'incver' resolve to BuildMaker.cmd.INCVER; an unknown name
                // yields null from CreateInstance.
                var cmdInstance = assembly.CreateInstance(typeof(ICmd).Namespace + "." + cmd) as ICmd;
                if (cmdInstance == null)
                {
                    Util.WriteErrorLine("Illegal Command：" + cmd);
                    return;
                }
                cmdInstance.Args = cmdArgs;
                try
                {
                    cmdInstance.Execute();
                }
                catch (Exception e)
                {
                    // A failing command reports only its message and sets exit code 1 through
                    // WriteErrorLine, without waiting for a key as the outer catch does.
                    Util.WriteErrorLine(e.Message);
                }
            }
            catch (Exception e)
            {
                Environment.ExitCode = 1;
                Console.WriteLine(e);
                Console.ReadKey();
            }
        }
    }

    
}
