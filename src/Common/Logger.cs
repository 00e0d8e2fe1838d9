#region Using Directives

using System;
using System.Diagnostics;
using System.Globalization;

#endregion Using Directives

namespace Cyretix.As.Oib.Common.Proxy.Logging
{
    /// <summary>
    /// Writes one line per call, with time and level, through System.Diagnostics.Trace, so the
    /// application's trace listeners decide where it goes. Logging never throws on a bad format.
    /// </summary>
    public static class Logger
    {
        public enum LogLevel
        {
            Debug,
            Warn,
            Warning,
            Error
        }

        public static void DoLog(string format, params object[] args)
        {
            Write(LogLevel.Debug, Format(format, args), null);
        }

        public static void DoLog(LogLevel level, string format, params object[] args)
        {
            Write(level, Format(format, args), null);
        }

        public static void DoLog(string text, LogLevel level)
        {
            Write(level, text, null);
        }

        public static void DoLog(string text, LogLevel level, Exception exception)
        {
            Write(level, text, exception);
        }

        /// <summary>
        /// Formats only when arguments are given, so a text with braces and no arguments is
        /// written as it is. A format that does not fit its arguments is written with the
        /// arguments appended.
        /// </summary>
        private static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return format;
            }

            try
            {
                return string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                return format + " [" + string.Join(", ", args) + "]";
            }
        }

        private static void Write(LogLevel level, string text, Exception exception)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1}: {2}{3}",
                                          DateTime.Now, level, text,
                                          exception == null ? "" : " " + exception));
        }
    }
}
