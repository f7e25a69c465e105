/*
 * Tests saving and reading the user's own accounts through TemplateManager: personal credentials,
 * the privileged account and the personal private key. OpenFileOnly uses a local data source that
 * reports no database storage, so these accounts go to the .rdt files in the folder returned by
 * TestEnvironment.Reset; Open uses the default data source instead. UseKey turns on
 * application-password encryption with a master key. Dispose clears that key and the current
 * engine, so this static state does not leak into the next test. The tests vary the key, rekey the
 * files and turn policies on, then check what each create and resolve method returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.UI;
using Xunit;

namespace Daldevel.RemoteDesktopManager.Tests
{
    public class MyAccountTests : IDisposable
    {
        /// <summary>
        /// Two different master keys: files written under one are checked against the other.
        /// </summary>
        private static readonly byte[] KeyA = new byte[32];
        private static readonly byte[] KeyB = { 1, 2, 3, 4, 5, 6, 7, 8 };

        /// <summary>
        /// Runs for every test instance, so each test calls Reset and keeps the folder it returns
        /// for the file checks.
        /// </summary>
        private readonly string folder = TestEnvironment.Reset();

        /// <summary>
        /// A local data source that leaves the user's accounts to the files.
        /// </summary>
        private class FileOnlyDataSource : LocalDataSource
        {
            /// <summary>
            /// Reporting false sends the user's accounts to the local files instead of the
            /// database.
            /// </summary>
            public override bool SupportMyCredentialsStoredInDatabase => false;
        }

        public void Dispose()
        {
            UnsafeAdvancedEncryptionManager.Masterkey = null;
            EngineCurrencyManager.DataSourceEngine = null;
        }

        /// <summary>
        /// The example's engine: the default data source, opened.
        /// </summary>
        private static ConnectionEngine Open()
        {
            DataSourceManager.OpenDataSource(DataSourceManager.GetDefaultDataSource());
            return EngineCurrencyManager.DataSourceEngine;
        }

        private static ConnectionEngine OpenFileOnly()
        {
            var dataSource = new FileOnlyDataSource();
            dataSource.Logon();
            // The new engine is stored as the current engine as well as returned.
            return EngineCurrencyManager.DataSourceEngine = new ConnectionEngine(dataSource);
        }

        /// <summary>
        /// Fills the editor's user name and password, then answers OK.
        /// </summary>
        private static Action<Gtk.Dialog> Edit(string userName, string password)
        {
            return d =>
            {
                ((ConnectionEditorDialog)d).UserName.Text = userName;
                ((ConnectionEditorDialog)d).Password.Text = password;
                d.Respond(Gtk.ResponseType.Ok);
            };
        }

        private static Connection Account(string userName, string password)
        {
            var connection = new Connection { ConnectionType = ConnectionType.Credentials };
            connection.Credentials.CredentialType = CredentialResolverConnectionType.Password;
            connection.Credentials.UserName = userName;
            connection.Credentials.Password = password;
            return connection;
        }

        private string InFolder(string name) => Path.Combine(folder, name);

        private static void UseKey(byte[] key)
        {
            // The option and the key are set together before the saves that must be encrypted.
            OptionManager.Options.ApplicationPasswordEncrypt = true;
            UnsafeAdvancedEncryptionManager.Masterkey = key;
        }

        [Fact]
        public void SavedAccountsReadBackWithAndWithoutMasterKey()
        {
            var engine = OpenFileOnly();
            // No key is set yet, so the saved file holds the password as readable text.
            TemplateManager.SaveMyPersonalCredentialTypeTemplate(engine, Account("ann", "pw1"));
            Assert.Contains("pw1", File.ReadAllText(InFolder("Credentials.rdt")));

            UseKey(KeyA);
            TemplateManager.SaveMyPrivilegedAccountTypeTemplate(engine, Account("adm", "pw2"));
            TemplateManager.SaveMyPersonalPrivateKeyTypeTemplate(engine, Account("key", "pw3"));
            // Once the key is set, the saved file no longer contains the password text.
            Assert.DoesNotContain("pw2", File.ReadAllText(InFolder("PrivilegedAccount.rdt")));

            // Both files written with the key read back. The file saved earlier without a key also
            // reads back, and its entry is named after the MyDefault resource.
            Assert.Equal("pw2", TemplateManager.CreateMyPrivilegedAccount(engine).Credentials.Password);
            Assert.Equal("pw3", TemplateManager.CreateMyPersonalPrivateKey(engine).Credentials.Password);
            var plain = TemplateManager.CreateMyPersonalCredentials(engine);
            Assert.Equal("ann", plain.Credentials.UserName);
            Assert.Equal(BusinessResources.CredentialSourceMode_MyDefault, plain.Name);
        }

        [Fact]
        public void EditChoosesTheTypeInTheEditorAndSavesTheAccount()
        {
            var engine = Open();
            // The combo's index follows the order of CredentialTypeManager.Descriptors, so the
            // index of the Password descriptor is looked up there.
            var password = Array.FindIndex(CredentialTypeManager.Descriptors, d => d.ConnectionType == CredentialResolverConnectionType.Password);
            // Editing personal credentials opens the type dialog and then the editor, so two
            // answers are queued.
            TestEnvironment.Answer(d => { ((CredentialTypeDialog)d).Types.Active = password; d.Respond(Gtk.ResponseType.Ok); }, Edit("ann", "pw1"));
            Assert.True(TemplateManager.EditMyPersonalCredentials(engine));
            // Editing the private key opens only the editor.
            TestEnvironment.Answer(Edit("key", "pw3"));
            Assert.True(TemplateManager.EditMyPersonalPrivateKey(engine));

            Assert.Equal("pw1", TemplateManager.ResolveMyDefaultCredentials(engine).Password);
            // A key saved through the default source reads back through a new file-only engine, so
            // it was written to the files.
            Assert.Equal("pw3", TemplateManager.CreateMyPersonalPrivateKey(OpenFileOnly()).Credentials.Password);

            // With the second argument true, a cancelled dialog gives null instead of an account.
            TestEnvironment.Answer(d => d.Respond(Gtk.ResponseType.Cancel));
            Assert.Null(TemplateManager.CreateMyPrivilegedAccount(engine, true));
        }

        [Fact]
        public void RekeyedFilesReadBackWithTheNewKeyOnly()
        {
            var engine = OpenFileOnly();
            TemplateManager.SaveMyPersonalCredentialTypeTemplate(engine, Account("ann", "pw1"));
            UseKey(KeyA);
            TemplateManager.SaveMyPrivilegedAccountTypeTemplate(engine, Account("adm", "pw2"));

            TemplateManager.RekeyMyPersonnalFiles(KeyA, KeyB);

            // After rekeying, both files read with the new key, including the one first saved as
            // plain text, which is now unreadable as text. With the old key, the privileged
            // password reads back as null.
            UnsafeAdvancedEncryptionManager.Masterkey = KeyB;
            Assert.Equal("pw1", TemplateManager.CreateMyPersonalCredentials(engine).Credentials.Password);
            Assert.Equal("pw2", TemplateManager.CreateMyPrivilegedAccount(engine).Credentials.Password);
            Assert.DoesNotContain("pw1", File.ReadAllText(InFolder("Credentials.rdt")));
            UnsafeAdvancedEncryptionManager.Masterkey = KeyA;
            Assert.Null(TemplateManager.CreateMyPrivilegedAccount(engine).Credentials.Password);
        }

        [Fact]
        public void AFileThatNoKeyOpensGivesThePlaceholder()
        {
            var engine = OpenFileOnly();
            UseKey(KeyA);
            TemplateManager.SaveMyPersonalCredentialTypeTemplate(engine, Account("ann", "pw1"));

            // Both a wrong key and no key must give the placeholder: named after MyDefault, with
            // no user name. With the second argument true they must give null.
            foreach (var key in new[] { KeyB, null })
            {
                UnsafeAdvancedEncryptionManager.Masterkey = key;
                var placeholder = TemplateManager.CreateMyPersonalCredentials(engine);
                Assert.Equal(BusinessResources.CredentialSourceMode_MyDefault, placeholder.Name);
                Assert.Null(placeholder.Credentials.UserName);
                Assert.Null(TemplateManager.CreateMyPersonalCredentials(engine, true));
            }
        }

        [Fact]
        public void PolicySwitchesGiveThePlaceholder()
        {
            var engine = Open();
            TemplateManager.SaveMyPersonalCredentialTypeTemplate(engine, Account("ann", "pw1"));
            TemplateManager.SaveMyPrivilegedAccountTypeTemplate(engine, Account("adm", "pw2"));
            TemplateManager.SaveMyPersonalPrivateKeyTypeTemplate(engine, Account("key", "pw3"));
            // A single policy turns off all three kinds of account.
            PolicyManager.Policy = new ApplicationPolicy { DisableMyPersonalCredentials = true, DisableMyPrivilegedAccount = true, DisableMyPersonalPrivateKey = true };

            Assert.Null(TemplateManager.CreateMyPersonalCredentials(engine).Credentials.Password);
            Assert.Null(TemplateManager.CreateMyPrivilegedAccount(engine).Credentials.Password);
            var privateKey = TemplateManager.CreateMyPersonalPrivateKey(engine);
            Assert.Null(privateKey.Credentials.Password);
            // The private-key placeholder has no password but still carries its credential type.
            Assert.Equal(CredentialResolverConnectionType.PasswordUserSmartCardSsh, privateKey.Credentials.CredentialType);
            Assert.Null(TemplateManager.CreateMyPrivilegedAccount(engine, true));
        }

        [Fact]
        public void ClearLeavesTheMarkerThatUpdateLocalMyCredentialsTurnsIntoARemovedFile()
        {
            var engine = Open();
            TemplateManager.SaveMyPersonalCredentialTypeTemplate(engine, Account("ann", "pw1"));
            TemplateManager.SaveMyPrivilegedAccountTypeTemplate(engine, Account("adm", "pw2"));

            // Clearing deletes Credentials.rdt, and the data source then reports TemplateNotFound
            // for the personal credentials.
            TemplateManager.ClearMyPersonalCredentials(engine);
            Assert.False(File.Exists(InFolder("Credentials.rdt")));
            Assert.Equal(ConnectionType.TemplateNotFound, engine.DataSource.GetMyPersonalCredentials().ConnectionType);

            // The privileged account's content is moved into Credentials.rdt before the update.
            File.Copy(InFolder("PrivilegedAccount.rdt"), InFolder("Credentials.rdt"));
            File.Delete(InFolder("PrivilegedAccount.rdt"));
            TemplateManager.UpdateLocalMyCredentials(engine);

            // The update must remove Credentials.rdt and leave the privileged account readable
            // through a file-only engine.
            Assert.False(File.Exists(InFolder("Credentials.rdt")));
            Assert.Equal("pw2", TemplateManager.CreateMyPrivilegedAccount(OpenFileOnly()).Credentials.Password);
        }

        [Fact]
        public void ResolversGiveTheStoredOrTheSignedInUser()
        {
            var engine = Open();
            var account = Account("ann", "pw1");
            account.Credentials.Domain = "corp";
            TemplateManager.SaveMyPersonalCredentialTypeTemplate(engine, account);

            var resolved = TemplateManager.ResolveMyDefaultCredentials(engine);
            Assert.Equal(new[] { "ann", "corp", "pw1" }, new[] { resolved.UserName, resolved.Domain, resolved.Password });

            var privileged = TemplateManager.ResolveMyPrivilegedAccount(engine);
            // With no privileged account saved, the signed-in user's name is returned with no
            // password.
            Assert.Equal(Environment.UserName, privileged.UserName);
            Assert.Null(privileged.Password);
        }
    }
}
