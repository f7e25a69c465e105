/*
 * Adds nothing to CredentialMyAccountResolver: Execute and the result properties come from it, and
 * the constructor only passes engine and credentials on.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Resolves the user's default credentials.
    /// </summary>
    public class CredentialMyPersonalCredentialResolver : CredentialMyAccountResolver
    {
        public CredentialMyPersonalCredentialResolver(ConnectionEngine engine, CredentialsConnection credentials)
            : base(engine, credentials)
        {
        }
    }
}
