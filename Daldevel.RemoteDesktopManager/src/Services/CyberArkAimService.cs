/*
 * Exposes CyberArk AIM password retrieval as an instance service by handing the engine and
 * parameters to the static CyberArkAimManager and returning its result unchanged.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class CyberArkAimService : ICyberArkAimService
    {
        public string ServiceName => "CyberArkAimService";

        public CyberArkAimPassword GetPassword(ConnectionEngine engine, CyberArkAimParameter parameters)
        {
            return CyberArkAimManager.GetPassword(engine, parameters);
        }
    }
}
