/*
 * Holds the fixed names that business objects give to the local data source, the default private
 * key and the credential source modes.
 */
namespace Daldevel.RemoteDesktopManager.Properties
{
    /// <summary>
    /// The names the business objects give themselves.
    /// </summary>
    public static class BusinessResources
    {
        public const string LocalDataSource = "Local";
        public const string CreateMyDefaultPrivateKey_MyDefaultPrivateKey = "My Default Private Key";
        public const string CredentialSourceMode_MyDefault = "My Default";
        public const string CredentialSourceMode_PrivilegedAccount = "My Privileged Account";
    }
}
