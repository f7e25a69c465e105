/*
 * Adds no members to IService, so an implementation needs only a ServiceName.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ITerminalScriptService : IService
    {
    }
}
