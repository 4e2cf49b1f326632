/*
 * Entry point that passes the arguments after the first to the command named by the first. It
 * returns that command's exit code, or 1 when no command or an unknown one is given.
 */
using System;

namespace Example
{
    /// <summary>
    /// One command per library: each plays only the caller's (or the engine's) part and prints what
    /// the library returned.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: example <command> [arguments...]; see README.md");
                return 1;
            }
            // The command name is dropped; for "json Bob age=3", rest is ["Bob", "age=3"].
            var rest = new string[args.Length - 1];
            Array.Copy(args, 1, rest, 0, rest.Length);
            // Names are matched exactly and case-sensitively; JsonCommand also receives an empty
            // rest array when given no arguments.
            switch (args[0])
            {
                case "amf": return AmfCommand.Run(rest);
                case "prefab": return PrefabCommand.Run(rest);
                case "commands": return CommandsCommand.Run(rest);
                case "quality": return QualityCommand.Run(rest);
                case "resources": return ResourcesCommand.Run(rest);
                case "movieclip": return MovieClipCommand.Run(rest);
                case "json": return JsonCommand.Run(rest);
                case "rpc": return RpcCommand.Run(rest);
                default:
                    Console.WriteLine("unknown command '{0}'", args[0]);
                    return 1;
            }
        }
    }
}
