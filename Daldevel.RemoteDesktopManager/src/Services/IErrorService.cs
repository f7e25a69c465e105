/*
 * Declares error helpers that classify an exception by type, message texts or SQL error codes,
 * convert it, handle it, and build report content.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IErrorService : IService
    {
        /// <summary>
        /// T is limited to Exception types, and messages is a params array, so callers may leave it
        /// out.
        /// </summary>
        T AsException<T>(Exception exception, params string[] messages) where T : Exception;
        string GetErrorReportContent(string content, bool includeDiagnostic, string details = null);
        bool HandleError(Exception exception);
        bool IsException<T>(Exception exception, params string[] messages) where T : Exception;
        bool IsSqlConnectionTypeException(Exception exception);
        bool IsSQLException(Exception exception, params string[] messages);
        bool IsSQLException(Exception exception, params int[] errorCodes);
    }
}
