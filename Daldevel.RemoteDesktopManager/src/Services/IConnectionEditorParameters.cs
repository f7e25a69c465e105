/*
 * Carries the connection entry an editor works on, settable by either side.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IConnectionEditorParameters
    {
        Business.Connection Connection { get; set; }
    }
}
