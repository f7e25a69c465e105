namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Options of a credential resolution; the personal account resolvers need none.
    /// </summary>
    public class CredentialResolveParameters
    {
    }
}
