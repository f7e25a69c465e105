/*
 * Reports whether an editor changed anything, as one settable flag.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IConnectionEditorResult
    {
        bool Edited { get; set; }
    }
}
