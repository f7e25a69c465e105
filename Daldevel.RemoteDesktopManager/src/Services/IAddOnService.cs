/*
 * Declares the add-on service: naming an add-on by its ID, encrypting and decrypting values for
 * it, and checking an entry.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IAddOnService : IService
    {
        string AddOnName(string addOnID);
        string Decrypt(string encryptedValue, string addOnID);
        string Encrypt(string value, string addOnID);
        bool IsMissingAddOn(ConnectionEngine engine, Connection connection);
    }
}
