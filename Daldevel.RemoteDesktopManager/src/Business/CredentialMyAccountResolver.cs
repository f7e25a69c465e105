using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Resolves the user name, domain and password that one of the user's own accounts gives: the
    /// signed-in user for UseWindowsUser, the values stored in the account for the other types.
    /// </summary>
    public abstract class CredentialMyAccountResolver
    {
        protected CredentialMyAccountResolver(ConnectionEngine engine, CredentialsConnection credentials)
        {
            Engine = engine;
            Credentials = credentials;
        }

        public ConnectionEngine Engine { get; }

        public CredentialsConnection Credentials { get; }

        public CredentialRepositoryDestination Destination { get; private set; }

        public string UserName { get; private set; }

        public string Domain { get; private set; }

        public string Password { get; private set; }

        public void Execute(Connection connection, Connection credentialConnection, CredentialRepositoryDestination destination, CredentialResolveParameters parameters)
        {
            Destination = destination;
            var credentials = Credentials ?? credentialConnection?.Credentials;
            if (credentials == null || credentials.CredentialType == CredentialResolverConnectionType.UseWindowsUser)
            {
                UserName = Environment.UserName;
                Domain = Environment.UserDomainName;
                Password = null;
                return;
            }

            UserName = credentials.UserName;
            Domain = credentials.Domain;
            Password = credentials.Password;
        }
    }
}
