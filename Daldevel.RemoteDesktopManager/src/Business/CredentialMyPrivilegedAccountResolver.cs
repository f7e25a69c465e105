/*
 * Adds nothing to CredentialMyAccountResolver, whose Execute fills the result; the constructor
 * only passes the engine and credentials on.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Resolves the user's privileged account.
    /// </summary>
    public class CredentialMyPrivilegedAccountResolver : CredentialMyAccountResolver
    {
        public CredentialMyPrivilegedAccountResolver(ConnectionEngine engine, CredentialsConnection credentials)
            : base(engine, credentials)
        {
        }
    }
}
