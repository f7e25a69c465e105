/*
 * Declares one lookup that returns a CyberArkAimPassword for the given engine and parameters.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ICyberArkAimService : IService
    {
        CyberArkAimPassword GetPassword(ConnectionEngine engine, CyberArkAimParameter parameters);
    }
}
