using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Finds exceptions by type and message in an exception's inner chain, recognises database
    /// errors by message or error code, and reports errors to the log and the user.
    /// </summary>
    public static class ErrorManager
    {
        /// <summary>
        /// SQL Server error numbers that tell the server or the database could not be reached:
        /// timeout, network and login failures.
        /// </summary>
        private static readonly int[] SqlConnectionErrorCodes = { -2, -1, 2, 53, 40, 121, 233, 1205, 4060, 10053, 10054, 10060, 10061, 11001, 18456 };

        /// <summary>
        /// The first exception of type T, the given one or an inner one at any depth, whose message
        /// holds one of the messages (any message when none is given); null when there is none.
        /// </summary>
        public static T AsException<T>(Exception exception, params string[] messages) where T : Exception
        {
            return Find<T>(exception, e => HasMessage(e, messages));
        }

        /// <summary>
        /// The report text: the content, the details when given, and the diagnostic lines of the
        /// application and this machine when asked.
        /// </summary>
        public static string GetErrorReportContent(string content, bool includeDiagnostic, string details = null)
        {
            var report = new StringBuilder(content ?? string.Empty).AppendLine();
            if (!string.IsNullOrEmpty(details))
            {
                report.AppendLine().AppendLine("Details:").AppendLine(details);
            }

            if (includeDiagnostic)
            {
                report.AppendLine().AppendLine("Diagnostic:")
                    .AppendLine($"Application: {ApplicationManager.ApplicationName} {ApplicationManager.Version} ({(ApplicationManager.Is64Bit ? "64" : "32")}-bit)")
                    .AppendLine($"Operating system: {Environment.OSVersion}")
                    .AppendLine($"Runtime: {Environment.Version}")
                    .AppendLine($"Memory usage: {ApplicationManager.MemoryUsageText}")
                    .AppendLine(ApplicationManager.RunningSinceText);
            }

            return report.ToString();
        }

        /// <summary>
        /// Logs the error with its stack and shows its message to the user.
        /// </summary>
        public static bool HandleError(Exception exception)
        {
            if (exception == null)
            {
                return false;
            }

            LogManager.LogSilentError(exception, true);
            UIService.ShowErrorMessage(exception.Message, false);
            return true;
        }

        public static bool IsException<T>(Exception exception, params string[] messages) where T : Exception
        {
            return AsException<T>(exception, messages) != null;
        }

        /// <summary>
        /// True when a database error in the exception tells that the server could not be reached
        /// or refused the connection.
        /// </summary>
        public static bool IsSqlConnectionTypeException(Exception exception)
        {
            return IsSQLException(exception, SqlConnectionErrorCodes) || (IsException<DbException>(exception) && IsException<SocketException>(exception));
        }

        /// <summary>
        /// True when the exception or an inner one is a database error whose message holds one of
        /// the messages.
        /// </summary>
        public static bool IsSQLException(Exception exception, params string[] messages)
        {
            return IsException<DbException>(exception, messages);
        }

        /// <summary>
        /// True when the exception or an inner one is a database error with one of the codes: the
        /// error number for SQL Server, the provider's error code for the others.
        /// </summary>
        public static bool IsSQLException(Exception exception, params int[] errorCodes)
        {
            return Find<DbException>(exception, db => errorCodes.Contains(db is SqlException sql ? sql.Number : db.ErrorCode)) != null;
        }

        /// <summary>
        /// The first exception of type T that matches, the given one or an inner one at any depth,
        /// an aggregate's inner exceptions included.
        /// </summary>
        private static T Find<T>(Exception exception, Func<T, bool> matches) where T : Exception
        {
            for (var current = exception; current != null; current = current.InnerException)
            {
                if (current is T found && matches(found))
                {
                    return found;
                }

                if (current is AggregateException aggregate)
                {
                    var inner = aggregate.InnerExceptions.Select(e => Find(e, matches)).FirstOrDefault(e => e != null);
                    if (inner != null)
                    {
                        return inner;
                    }
                }
            }

            return null;
        }

        private static bool HasMessage(Exception exception, string[] messages)
        {
            return messages == null || messages.Length == 0 || messages.Any(m => exception.Message != null && exception.Message.IndexOf(m, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
