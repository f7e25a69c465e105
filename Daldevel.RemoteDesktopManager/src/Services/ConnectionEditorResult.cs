/*
 * Reports back from a connection editor whether the connection was edited.
 */
using System;
namespace Daldevel.RemoteDesktopManager.Services
{
    public class ConnectionEditorResult : IConnectionEditorResult
    {
        public Boolean Edited { get; set; }
    }
}
