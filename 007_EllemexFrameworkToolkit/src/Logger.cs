using System.Diagnostics;

namespace Ellemex.Framework.Toolkit
{
    /// <summary>
    /// Writes the framework's log lines through System.Diagnostics.Trace; a message with {0} is a format
    /// for the arguments, else each argument follows the message.
    /// </summary>
    public static class Logger
    {
        public static void Debug(string message, params object[] args) { Write("DEBUG", message, args); }

        public static void Warn(string message, params object[] args) { Write("WARN", message, args); }

        public static void Error(string message, params object[] args) { Write("ERROR", message, args); }

        public static void Test(string message, params object[] args) { Write("TEST", message, args); }

        private static void Write(string level, string message, object[] args)
        {
            if (args.Length > 0 && message.Contains("{0}"))
                Trace.WriteLine(level + " " + string.Format(message, args));
            else
                Trace.WriteLine(level + " " + message + (args.Length > 0 ? ": " + string.Join(", ", args) : ""));
        }
    }
}
