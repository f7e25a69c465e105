/*
 * Exposes the static ErrorManager's exception helpers as an instance service: wrapping,
 * error-report text, handling, and type or SQL checks. Every call forwards its arguments unchanged
 * and returns the manager's result.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class ErrorService : IErrorService
    {
        public string ServiceName => "ErrorService";

        /// <summary>
        /// T is constrained to Exception, so AsException&lt;ArgumentException&gt;(ex) compiles but
        /// a non-exception type argument does not. When no messages are given, the params array
        /// arrives as an empty array.
        /// </summary>
        public T AsException<T>(Exception exception, params string[] messages) where T : Exception
        {
            return ErrorManager.AsException<T>(exception, messages);
        }

        public string GetErrorReportContent(string content, bool includeDiagnostic, string details = null)
        {
            return ErrorManager.GetErrorReportContent(content, includeDiagnostic, details);
        }

        public bool HandleError(Exception exception)
        {
            return ErrorManager.HandleError(exception);
        }

        public bool IsException<T>(Exception exception, params string[] messages) where T : Exception
        {
            return ErrorManager.IsException<T>(exception, messages);
        }

        public bool IsSqlConnectionTypeException(Exception exception)
        {
            return ErrorManager.IsSqlConnectionTypeException(exception);
        }

        /// <summary>
        /// The overload is chosen by argument type: IsSQLException(ex, "text") binds here, while
        /// IsSQLException(ex, 42) binds to the int[] overload below.
        /// </summary>
        public bool IsSQLException(Exception exception, params string[] messages)
        {
            return ErrorManager.IsSQLException(exception, messages);
        }

        public bool IsSQLException(Exception exception, params int[] errorCodes)
        {
            return ErrorManager.IsSQLException(exception, errorCodes);
        }
    }
}
