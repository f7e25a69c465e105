/*
 * Tests sign-in, lookup and secure storage for OnePasswordManager and ZohoVaultManager. The
 * constructor starts a GLib timeout that records the text of each visible dialog in shown and
 * answers it with the next queued action. A dialog beyond the queue is cancelled. Prompt and
 * answers.Enqueue fill the queue before the call under test. Keychain writes a keychain folder
 * whose stored hash is checked against the password entered, and Accounts writes an accounts file
 * and points an environment variable at it. The tests assert on the results and on how many
 * dialogs appeared and what they said.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.UI;
using Daldevel.Utils;
using Xunit;

namespace Daldevel.RemoteDesktopManager.Tests
{
    public class PasswordManagerTests : IDisposable
    {
        private readonly string folder = TestEnvironment.Reset();

        private readonly Queue<Action<Gtk.Dialog>> answers = new Queue<Action<Gtk.Dialog>>();

        /// <summary>
        /// The text of each dialog shown: a message's text, another dialog's title.
        /// </summary>
        private readonly List<string> shown = new List<string>();

        /// <summary>
        /// Set by Dispose and checked on each tick, so the timeout stops once the test ends.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Answers each dialog that opens with the next queued answer; one beyond them is cancelled.
        /// </summary>
        public PasswordManagerTests()
        {
            // Keeps polling for the whole test. The callback returns false only after Dispose.
            GLib.Timeout.Add(20, () =>
            {
                if (disposed)
                {
                    return false;
                }

                var dialog = Gtk.Window.ListToplevels().OfType<Gtk.Dialog>().FirstOrDefault(d => d.Visible);
                if (dialog != null)
                {
                    // Each dialog is recorded before it is answered, including one that gets
                    // cancelled.
                    shown.Add(dialog is Gtk.MessageDialog message ? message.Text : dialog.Title);
                    if (answers.Count > 0)
                    {
                        answers.Dequeue()(dialog);
                    }
                    else
                    {
                        // Cancelling a dialog that has no queued answer lets the code under test
                        // return instead of waiting.
                        dialog.Respond(Gtk.ResponseType.Cancel);
                    }
                }

                return true;
            });
        }

        public void Dispose() => disposed = true;

        /// <summary>
        /// Fills the prompt's value and its Remember box, then answers OK.
        /// </summary>
        private void Prompt(string value, bool remember = false)
        {
            answers.Enqueue(d =>
            {
                ((PromptDialog)d).Value.Text = value;
                ((PromptDialog)d).Remember.Active = remember;
                d.Respond(Gtk.ResponseType.Ok);
            });
        }

        private string Keychain()
        {
            var path = Path.Combine(folder, "1password");
            Directory.CreateDirectory(path);
            // The stored hash comes from CreateSHAHash of the password the tests enter. The two
            // items are kept in file order: Router, then Switch.
            File.WriteAllText(Path.Combine(path, "keychain.xml"),
                $"<keychain passwordSha256=\"{UnsafeEncryptionUtils.CreateSHAHash("master")}\">" +
                "<item uuid=\"U1\" title=\"Router\" username=\"admin\" password=\"a\" />" +
                "<item uuid=\"U2\" title=\"Switch\" username=\"root\" password=\"b\" /></keychain>");
            return path;
        }

        private void Accounts(string xml)
        {
            var path = Path.Combine(folder, "accounts.xml");
            File.WriteAllText(path, "<accounts>" + xml + "</accounts>");
            // The variable is set for the whole process, so the managers read this file.
            Environment.SetEnvironmentVariable("PASSWORD_MANAGER_ACCESS_ACCOUNTS", path);
        }

        [Fact]
        public void KeychainPromptsUntilThePasswordOpensItThenUsesTheCachedPassword()
        {
            var database = Keychain();
            Prompt("wrong");
            Prompt("master");

            // The wrong password gives null. The second call prompts again and opens the keychain.
            // After that the password is cached, so the third call opens it without a dialog and
            // only two dialogs are shown.
            Assert.Null(OnePasswordManager.GetKeyChain(null, database));
            Assert.NotNull(OnePasswordManager.GetKeyChain(null, database));
            Assert.True(OnePasswordManager.HasDatabasePassword(database));
            Assert.Equal("Switch", OnePasswordManager.GetKeyChain(null, database).Items[1].Title);
            Assert.Equal(2, shown.Count);
        }

        [Fact]
        public void SelectEntryReturnsTheChosenItemOrSaysWhyNot()
        {
            Keychain();
            Environment.SetEnvironmentVariable("PM_TEST_FOLDER", folder);
            // The database path uses %PM_TEST_FOLDER%, which the first assertion shows is
            // expanded. The password is given here, so no password prompt opens.
            var credentials = new CredentialsConnection { OnePasswordDatabase = "%PM_TEST_FOLDER%/1password", OnePasswordDatabasePassword = "master" };
            answers.Enqueue(d =>
            {
                ((ChoiceDialog)d).Choices[1].Active = true;
                d.Respond(Gtk.ResponseType.Ok);
            });

            // The second item is chosen, which gives user "root".
            Assert.Equal("root", OnePasswordManager.SelectOnePasswordEntry(null, credentials).UserName);

            // A cancelled choice gives no entry and no message.
            Assert.Null(OnePasswordManager.SelectOnePasswordEntry(null, credentials));
            Assert.DoesNotContain(MsgResources.UnableToLoadOnePasswordEntryHasItBeenDeleted, shown);

            // A missing folder gives null and shows the UnableToOpenOnePasswordDataFolder message
            // as the last dialog.
            credentials.OnePasswordDatabase = Path.Combine(folder, "missing");
            Assert.Null(OnePasswordManager.SelectOnePasswordEntry(null, credentials));
            Assert.Equal(MsgResources.UnableToOpenOnePasswordDataFolder, shown.Last());
        }

        [Fact]
        public void WebSignInAsksTheCodeUntilTheDeviceIsRemembered()
        {
            Accounts("<onepassword username=\"ann@example.com\" password=\"pw\" accountKey=\"A3\" domain=\"my.1password.com\" code=\"123456\">" +
                "<vault id=\"v1\" name=\"Private\" /></onepassword>");
            // The code is entered with Remember ticked. The second sign-in must then ask for no
            // code, so only one dialog is shown.
            Prompt("123456", remember: true);

            Assert.NotNull(OnePasswordManager.Initialize(null, "ann@example.com", "pw", "A3", "device", "https://my.1password.com/", OnePasswordLoginMethod.User));
            Assert.Equal("Private", OnePasswordManager.Vaults.Single().Name);
            Assert.NotNull(OnePasswordManager.Initialize(null, "ann@example.com", "pw", "A3", "device", "https://my.1password.com/", OnePasswordLoginMethod.User));
            Assert.Single(shown);
        }

        [Fact]
        public void ServiceAccountAndRegionSignIns()
        {
            Accounts("<onepassword-service token=\"ops_token\"><vault id=\"v2\" name=\"Shared\" /></onepassword-service>" +
                "<onepassword username=\"cid\" password=\"pw\" accountKey=\"A3\" domain=\"my.1password.ca\"><vault id=\"v3\" name=\"Canada\" /></onepassword>");

            // A service account with a token on the Default endpoint lists "Shared". A user
            // sign-in on Ca lists "Canada". On Eu, which the accounts file does not list,
            // Initialize returns null.
            Assert.NotNull(OnePasswordManager.Initialize(null, null, "ops_token", null, null, OnePasswordWebEndpoint.Default, OnePasswordLoginMethod.ServiceAccount));
            Assert.Equal("Shared", OnePasswordManager.Vaults.Single().Name);
            Assert.NotNull(OnePasswordManager.Initialize(null, "cid", "pw", "A3", "device", OnePasswordWebEndpoint.Ca, OnePasswordLoginMethod.User));
            Assert.Equal("Canada", OnePasswordManager.Vaults.Single().Name);
            Assert.Null(OnePasswordManager.Initialize(null, "cid", "pw", "A3", "device", OnePasswordWebEndpoint.Eu, OnePasswordLoginMethod.User));
        }

        [Fact]
        public void ZohoVaultOpensListsAndShowsAWrongPassphrase()
        {
            Accounts("<zoho username=\"bob\" password=\"pw\" passphrase=\"words\" code=\"654321\">" +
                "<account id=\"1000A\" name=\"Router\" /><account id=\"1000B\" name=\"Switch\" /></zoho>");
            OptionManager.Options.ZohoVaultKeepSessionActive = true;
            // Only one code prompt is queued, because the kept session must not ask again.
            Prompt("654321");

            Assert.True(ZohoVaultManager.InitializeVault(null, "bob", "pw", "words"));
            Assert.Equal(2, ZohoVaultManager.GetAccounts().Length);
            // The ID lookup ignores case: "1000a" finds "1000A".
            Assert.Equal("Router", ZohoVaultManager.GetAccount("1000a").Name);

            // The kept session asks no code again; the passphrase error is shown.
            Assert.False(ZohoVaultManager.InitializeVault(null, "bob", "pw", "wrong"));
            Assert.Equal(2, shown.Count);
            // The second dialog shown is the passphrase error text.
            Assert.Equal("Invalid passphrase", shown[1]);
        }

        [Fact]
        public void SecureStoragesReplaceTheirOwnEntryAndAppendNewOnes()
        {
            // Entries are kept per user name. Storing again for "ann" replaces her entry and "bob"
            // adds one, so there are two entries after the reload and the latest value loads.
            var one = new OnePasswordManager.OnePasswordSecureStorage("ann");
            one.StoreString("token", "1");
            new OnePasswordManager.OnePasswordSecureStorage("bob").StoreString("token", "2");
            one.StoreString("token", "3");
            OptionManager.Reload();
            Assert.Equal(2, OptionManager.OptionExtension.OnePasswordWebRememberMeList.Count);
            Assert.Equal("3", one.LoadString("token"));

            // Entries are kept per key for one user. Storing "session" again replaces it and
            // "remember-me" adds one, which gives two entries.
            var zoho = new ZohoVaultManager.ZohoVaultSecureStorage("bob");
            zoho.StoreString("session", "1");
            zoho.StoreString("remember-me", "2");
            zoho.StoreString("session", "3");
            OptionManager.Reload();
            Assert.Equal(2, OptionManager.OptionSensitive.ZohoVaultSecureStorageList.Count);
            Assert.Equal("3", zoho.LoadString("session"));
            Assert.Equal("2", zoho.LoadString("remember-me"));
        }
    }
}
