/*
 * Each level method passes its label to one writer that prints "[LEVEL] message" to standard
 * error, for example "[INFO] ready".
 */
using System;

namespace allalor.common.log
{
    /// <summary>
    /// Writes formatted messages with their level to the console's error stream.
    /// </summary>
    public static class Log
    {
        public static void Debug(string format, params object[] args) { Write("DEBUG", format, args); }
        public static void Info(string format, params object[] args) { Write("INFO", format, args); }
        public static void Warning(string format, params object[] args) { Write("WARNING", format, args); }
        public static void Error(string format, params object[] args) { Write("ERROR", format, args); }
        public static void Fatal(string format, params object[] args) { Write("FATAL", format, args); }

        private static void Write(string level, string format, object[] args)
        {
            // Formatting happens only when arguments are given, so braces in a message without
            // arguments print literally. With arguments, stray braces make string.Format throw.
            var message = args == null || args.Length == 0 ? format : string.Format(format, args);
            Console.Error.WriteLine("[{0}] {1}", level, message);
        }
    }
}
