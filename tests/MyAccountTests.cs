using System;
using System.IO;
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Xunit;

namespace Daldevel.RemoteDesktopManager.Tests
{
    public class MyAccountTests : IDisposable
    {
        private static readonly byte[] KeyA = new byte[32];
        private static readonly byte[] KeyB = { 1, 2, 3, 4, 5, 6, 7, 8 };

        private readonly string folder = TestEnvironment.Reset();

        /// <summary>
        /// A local data source that leaves the user's accounts to the files.
        /// </summary>
        private class FileOnlyDataSource : LocalDataSource
        {
            public override bool SupportMyCredentialsStoredInDatabase => false;
        }

        public void Dispose()
        {
            UnsafeAdvancedEncryptionManager.Masterkey = null;
            EngineCurrencyManager.DataSourceEngine = null;
        }

        private static ConnectionEngine Open(BaseConnectionDataSource dataSource)
        {
            dataSource.Logon();
            return EngineCurrencyManager.DataSourceEngine = new ConnectionEngine(dataSource);
        }

        private static Connection Account(string userName, string password)
        {
            var connection = new Connection { ConnectionType = ConnectionType.Credentials };
            connection.Credentials.CredentialType = CredentialResolverConnectionType.Password;
            connection.Credentials.UserName = userName;
            connection.Credentials.Password = password;
            return connection;
        }

        private string File(string name) => Path.Combine(folder, name);

        private static void UseKey(byte[] key)
        {
            OptionManager.Options.ApplicationPasswordEncrypt = true;
            UnsafeAdvancedEncryptionManager.Masterkey = key;
        }

        [Fact]
        public void SavedAccountsReadBackWithAndWithoutMasterKey()
        {
            var engine = Open(new FileOnlyDataSource());
            TemplateManager.SaveMyPersonalCredentialTypeTemplate(engine, Account("ann", "pw1"));
            Assert.Contains("pw1", System.IO.File.ReadAllText(File("Credentials.rdt")));

            UseKey(KeyA);
            TemplateManager.SaveMyPrivilegedAccountTypeTemplate(engine, Account("adm", "pw2"));
            TemplateManager.SaveMyPersonalPrivateKeyTypeTemplate(engine, Account("key", "pw3"));
            Assert.DoesNotContain("pw2", System.IO.File.ReadAllText(File("PrivilegedAccount.rdt")));

            Assert.Equal("pw2", TemplateManager.CreateMyPrivilegedAccount(engine).Credentials.Password);
            Assert.Equal("pw3", TemplateManager.CreateMyPersonalPrivateKey(engine).Credentials.Password);
            var plain = TemplateManager.CreateMyPersonalCredentials(engine);
            Assert.Equal("ann", plain.Credentials.UserName);
            Assert.Equal(BusinessResources.CredentialSourceMode_MyDefault, plain.Name);
        }

        [Fact]
        public void RekeyedFilesReadBackWithTheNewKeyOnly()
        {
            var engine = Open(new FileOnlyDataSource());
            TemplateManager.SaveMyPersonalCredentialTypeTemplate(engine, Account("ann", "pw1"));
            UseKey(KeyA);
            TemplateManager.SaveMyPrivilegedAccountTypeTemplate(engine, Account("adm", "pw2"));

            TemplateManager.RekeyMyPersonnalFiles(KeyA, KeyB);

            UnsafeAdvancedEncryptionManager.Masterkey = KeyB;
            Assert.Equal("pw1", TemplateManager.CreateMyPersonalCredentials(engine).Credentials.Password);
            Assert.Equal("pw2", TemplateManager.CreateMyPrivilegedAccount(engine).Credentials.Password);
            Assert.DoesNotContain("pw1", System.IO.File.ReadAllText(File("Credentials.rdt")));
            UnsafeAdvancedEncryptionManager.Masterkey = KeyA;
            Assert.Null(TemplateManager.CreateMyPrivilegedAccount(engine).Credentials.Password);
        }

        [Fact]
        public void AFileThatNoKeyOpensGivesThePlaceholder()
        {
            var engine = Open(new FileOnlyDataSource());
            UseKey(KeyA);
            TemplateManager.SaveMyPersonalCredentialTypeTemplate(engine, Account("ann", "pw1"));

            foreach (var key in new[] { KeyB, null })
            {
                UnsafeAdvancedEncryptionManager.Masterkey = key;
                var placeholder = TemplateManager.CreateMyPersonalCredentials(engine);
                Assert.Equal(BusinessResources.CredentialSourceMode_MyDefault, placeholder.Name);
                Assert.Null(placeholder.Credentials.UserName);
                Assert.Null(TemplateManager.CreateMyPersonalCredentials(engine, true));
            }

            Assert.Throws<DaldevelCryptoException>(() => Managed.DecryptWithKeyAsUtf8String("<Connection />", KeyA));
        }

        [Fact]
        public void PolicySwitchesGiveThePlaceholder()
        {
            var engine = Open(new LocalDataSource());
            TemplateManager.SaveMyPersonalCredentialTypeTemplate(engine, Account("ann", "pw1"));
            TemplateManager.SaveMyPrivilegedAccountTypeTemplate(engine, Account("adm", "pw2"));
            TemplateManager.SaveMyPersonalPrivateKeyTypeTemplate(engine, Account("key", "pw3"));
            PolicyManager.Policy = new ApplicationPolicy { DisableMyPersonalCredentials = true, DisableMyPrivilegedAccount = true, DisableMyPersonalPrivateKey = true };

            Assert.Null(TemplateManager.CreateMyPersonalCredentials(engine).Credentials.Password);
            Assert.Null(TemplateManager.CreateMyPrivilegedAccount(engine).Credentials.Password);
            var privateKey = TemplateManager.CreateMyPersonalPrivateKey(engine);
            Assert.Null(privateKey.Credentials.Password);
            Assert.Equal(CredentialResolverConnectionType.PasswordUserSmartCardSsh, privateKey.Credentials.CredentialType);
            Assert.Null(TemplateManager.CreateMyPrivilegedAccount(engine, true));
        }

        [Fact]
        public void ClearLeavesTheMarkerThatUpdateLocalMyCredentialsTurnsIntoARemovedFile()
        {
            var engine = Open(new LocalDataSource());
            TemplateManager.SaveMyPersonalCredentialTypeTemplate(engine, Account("ann", "pw1"));
            TemplateManager.SaveMyPrivilegedAccountTypeTemplate(engine, Account("adm", "pw2"));

            TemplateManager.ClearMyPersonalCredentials(engine);
            Assert.False(System.IO.File.Exists(File("Credentials.rdt")));
            Assert.Equal(ConnectionType.TemplateNotFound, engine.DataSource.GetMyPersonalCredentials().ConnectionType);

            System.IO.File.Copy(File("PrivilegedAccount.rdt"), File("Credentials.rdt"));
            System.IO.File.Delete(File("PrivilegedAccount.rdt"));
            TemplateManager.UpdateLocalMyCredentials(engine);

            Assert.False(System.IO.File.Exists(File("Credentials.rdt")));
            Assert.Equal("pw2", TemplateManager.CreateMyPrivilegedAccount(Open(new FileOnlyDataSource())).Credentials.Password);
        }

        [Fact]
        public void ResolversGiveTheStoredOrTheSignedInUser()
        {
            var engine = Open(new LocalDataSource());
            var account = Account("ann", "pw1");
            account.Credentials.Domain = "corp";
            TemplateManager.SaveMyPersonalCredentialTypeTemplate(engine, account);

            var resolved = TemplateManager.ResolveMyDefaultCredentials(engine);
            Assert.Equal(new[] { "ann", "corp", "pw1" }, new[] { resolved.UserName, resolved.Domain, resolved.Password });

            var privileged = TemplateManager.ResolveMyPrivilegedAccount(engine);
            Assert.Equal(Environment.UserName, privileged.UserName);
            Assert.Null(privileged.Password);
        }
    }
}
