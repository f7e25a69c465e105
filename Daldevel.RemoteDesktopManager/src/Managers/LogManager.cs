/*
 * Every writer ends in Write, which appends one line: local time in the round-trip "o" format, the
 * kind, then the message. Errors are always written. Debug lines pass through
 * Options.IsDebugLevel, which loads the options on first use. The path comes from FileManager, so
 * the folder exists before AppendAllText creates or extends the file.
 */
using System;
using System.IO;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Appends dated lines to Daldevel.log in the application folder. Debug lines are written
    /// only up to the level the options ask for.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// The lock keeps lines from different threads of this process from interleaving in the
        /// file.
        /// </summary>
        private static readonly object LogLock = new object();

        public static string LogFileName => Path.Combine(FileManager.LocalApplicationDirectory, "Daldevel.log");

        public static void LogDebug(string message, DebugLevel level = DebugLevel.Debug)
        {
            if (OptionManager.Options.IsDebugLevel(level))
            {
                Write("DEBUG", message);
            }
        }

        public static void LogDebug(Exception exception, bool showStack = false)
        {
            // With showStack the whole ToString is logged (type, message, inner exceptions and
            // stack); otherwise only Message. Either way the line uses the default Debug level.
            LogDebug(showStack ? exception.ToString() : exception.Message);
        }

        public static void LogSilentError(string message, bool logStack = false)
        {
            // Environment.StackTrace is the stack of this logging call, not the stack of any
            // exception.
            Write("ERROR", logStack ? message + Environment.NewLine + Environment.StackTrace : message);
        }

        public static void LogSilentError(Exception exception, bool logStack = false)
        {
            Write("ERROR", logStack ? exception.ToString() : exception.Message);
        }

        public static void LogSilentErrorWithoutErrorHandling(Exception exception)
        {
            // Writes the same text as LogSilentError(exception, true).
            Write("ERROR", exception.ToString());
        }

        private static void Write(string kind, string message)
        {
            lock (LogLock)
            {
                File.AppendAllText(LogFileName, $"{DateTime.Now:o} {kind} {message}{Environment.NewLine}");
            }
        }
    }
}
