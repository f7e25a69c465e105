/*
 * Exposes add-on name lookups, per-add-on encryption and decryption, and missing-add-on checks as
 * a stateless service by forwarding each call unchanged to the static AddOnManager.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class AddOnService : IAddOnService, IService
    {
        /// <summary>
        /// Fixed identifier reported through IService; it is the same for every instance.
        /// </summary>
        public string ServiceName { get { return "AddOnService"; } }

        public string AddOnName(string addOnID)
        {
            return AddOnManager.AddOnName(addOnID);
        }

        public string Decrypt(string encryptedValue, string addOnID)
        {
            return AddOnManager.Decrypt(encryptedValue, addOnID);
        }

        public string Encrypt(string value, string addOnID)
        {
            return AddOnManager.Encrypt(value, addOnID);
        }

        public bool IsMissingAddOn(ConnectionEngine engine, Connection connection)
        {
            return AddOnManager.IsMissingAddOn(engine, connection);
        }
    }
}
