using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.UI;
using PasswordManagerAccess.Duo;
using Xunit;

namespace Daldevel.RemoteDesktopManager.Tests
{
    public class DialogTests : IDisposable
    {
        public DialogTests()
        {
            TestEnvironment.Reset();
        }

        private static Exception answerFailure;

        public void Dispose()
        {
            EngineCurrencyManager.DataSourceEngine = null;
            var failure = answerFailure;
            answerFailure = null;
            Assert.Null(failure);
        }

        /// <summary>
        /// Answers the dialogs that open next, in order: each answer fills one and responds. An answer
        /// that fails cancels its dialog and fails the test.
        /// </summary>
        private static void Answer(params Action<Gtk.Dialog>[] answers)
        {
            var queue = new Queue<Action<Gtk.Dialog>>(answers);
            GLib.Timeout.Add(20, () =>
            {
                var dialog = Gtk.Window.ListToplevels().OfType<Gtk.Dialog>().FirstOrDefault(d => d.Visible);
                try
                {
                    if (dialog != null)
                    {
                        queue.Dequeue()(dialog);
                    }
                }
                catch (Exception ex)
                {
                    answerFailure = ex;
                    queue.Clear();
                    dialog.Respond(Gtk.ResponseType.Cancel);
                }

                return queue.Count > 0;
            });
        }

        private static Action<Gtk.Dialog> Respond<T>(Gtk.ResponseType response, Action<T> fill = null) where T : Gtk.Dialog
        {
            return dialog =>
            {
                fill?.Invoke((T)dialog);
                dialog.Respond(response);
            };
        }

        private static Action<Gtk.Dialog> Choose(params int[] indexes)
        {
            return Respond<ChoiceDialog>(Gtk.ResponseType.Ok, d => Array.ForEach(indexes, i => d.Choices[i].Active = true));
        }

        private static ConnectionEngine OpenEngine()
        {
            var dataSource = new Business.DataSources.LocalDataSource();
            dataSource.Logon();
            return EngineCurrencyManager.DataSourceEngine = new ConnectionEngine(dataSource);
        }

        [Fact]
        public void MessagesShowTheTextAndYesNoCancelMapsTheButtons()
        {
            Environment.SetEnvironmentVariable("PASSWORD_MANAGER_ACCESS_ACCOUNTS", "/nonexistent/accounts.xml");
            string shown = null;
            Answer(Respond<Gtk.MessageDialog>(Gtk.ResponseType.Ok, d => shown = d.Text));
            Assert.False(ZohoVaultManager.InitializeVault(null, "bob", "secret", "words"));
            Assert.Equal("Account file not found", shown);

            var ui = new OnePasswordManager.OnePasswordUI(null);
            Answer(Respond<Gtk.MessageDialog>(Gtk.ResponseType.No));
            var remember = ui.ProvideWebAuthnRememberMe();
            Assert.Equal(("", true), (remember.Code, remember.RememberMe));
            Answer(Respond<Gtk.MessageDialog>(Gtk.ResponseType.DeleteEvent));
            Assert.Same(PasswordManagerAccess.OnePassword.Ui.Passcode.Cancel, ui.ProvideWebAuthnRememberMe());
        }

        [Fact]
        public void CertificatePromptTrustsAlwaysOrRefuses()
        {
            X509Certificate2 cert;
            using (var store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadOnly);
                cert = store.Certificates.OfType<X509Certificate2>().First();
            }

            Answer(Respond<CertificateDialog>(Gtk.ResponseType.Yes));
            Assert.True(ApplicationManager.ShowCertificatePrompt("always.test", cert, new X509Chain(), "always.test"));
            Assert.Contains(cert.Thumbprint, OptionManager.OptionSensitive.ApplicationKnownCertificates);

            Answer(Respond<CertificateDialog>(Gtk.ResponseType.No));
            Assert.False(ApplicationManager.ShowCertificatePrompt("refused.test", cert, new X509Chain(), "refused.test"));
        }

        [Fact]
        public void TemplateChoicesGiveTheTemplateTheDefaultEntryOrNothing()
        {
            var engine = OpenEngine();
            var templates = new[] { "Alpha", "Beta" }.Select(n => new Connection { ID = Guid.NewGuid(), Name = n, TemplateName = n }).ToArray();
            OptionManager.Options.Templates.AddRange(templates);

            Answer(Respond<ChoiceDialog>(Gtk.ResponseType.Ok, d =>
            {
                d.Choices[1].Active = true;
                d.ContentArea.Children.OfType<Gtk.CheckButton>().Last().Active = true;
            }));
            var chosen = TemplateManager.SelectTemplate(engine, true, templates);
            Assert.Equal(("Beta", true), (chosen.Name, chosen.Template.UseCredentialsFromTemplate));

            Answer(Respond<ChoiceDialog>(Gtk.ResponseType.No));
            Assert.Equal(ConnectionType.RDPConfigured, TemplateManager.SelectTemplate(engine, false, templates, true).ConnectionType);

            Answer(Respond<ChoiceDialog>(Gtk.ResponseType.Cancel));
            Assert.Null(TemplateManager.SelectTemplate(engine, false, templates));

            Answer(Choose(0, 1));
            Assert.Equal(templates.Select(t => t.ID), TemplateManager.SelectTemplatesID(engine));
        }

        [Fact]
        public void MyCredentialsTakeTheChosenTypeAndTheEditedFields()
        {
            var engine = OpenEngine();
            Answer(Respond<Gtk.Dialog>(Gtk.ResponseType.Cancel));
            Assert.False(TemplateManager.EditMyPersonalCredentials(engine));

            var password = Array.FindIndex(CredentialTypeManager.Descriptors, d => d.ConnectionType == CredentialResolverConnectionType.Password);
            Answer(Respond<CredentialTypeDialog>(Gtk.ResponseType.Ok, d => d.Types.Active = password),
                Respond<ConnectionEditorDialog>(Gtk.ResponseType.Ok, d =>
                {
                    d.UserName.Text = "ann";
                    d.Password.Text = "pw1";
                }));
            Assert.True(TemplateManager.EditMyPersonalCredentials(engine));

            var saved = TemplateManager.CreateMyPersonalCredentials(engine).Credentials;
            Assert.Equal((CredentialResolverConnectionType.Password, "ann", "pw1"), (saved.CredentialType, saved.UserName, saved.Password));
        }

        [Fact]
        public void OnePasswordLoginOpensTheKeychainAndTheChosenItemComesBack()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "daldevel-tests", Guid.NewGuid().ToString("N"))).FullName;
            string hash;
            using (var sha = SHA256.Create())
            {
                hash = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes("master")).Select(b => b.ToString("x2")));
            }

            File.WriteAllText(Path.Combine(folder, "keychain.xml"),
                $"<keychain passwordSha256=\"{hash}\"><item uuid=\"u1\" title=\"Router\" /><item uuid=\"u2\" title=\"Server\" /></keychain>");

            Answer(Respond<Gtk.Dialog>(Gtk.ResponseType.Cancel));
            Assert.Null(OnePasswordManager.GetKeyChain(null, folder));

            Answer(Respond<PromptDialog>(Gtk.ResponseType.Ok, d => d.Value.Text = "master"), Choose(1));
            var item = OnePasswordManager.SelectOnePasswordEntry(null, new CredentialsConnection { OnePasswordDatabase = folder });
            Assert.Equal("u2", item.Uuid);
        }

        [Fact]
        public void TwoFactorPromptsGiveTheCodeTheDuoChoiceOrCancel()
        {
            var ui = new OnePasswordManager.OnePasswordUI(null);
            Answer(Respond<PromptDialog>(Gtk.ResponseType.Ok, d =>
            {
                d.Value.Text = "123456";
                d.Remember.Active = true;
            }));
            var passcode = ui.ProvideGoogleAuthPasscode();
            Assert.Equal(("123456", true), (passcode.Code, passcode.RememberMe));

            var phone = new DuoDevice("d1", "Phone", new[] { DuoFactor.Push, DuoFactor.Passcode });
            Answer(Choose(1));
            var choice = ui.ChooseDuoFactor(new[] { phone }).Value;
            Assert.Equal((phone, DuoFactor.Passcode), (choice.Device, choice.Factor));

            Answer(Respond<PromptDialog>(Gtk.ResponseType.Cancel));
            Assert.Null(new ZohoVaultManager.ZohoVaultTwoFactor(null).ProvideGoogleAuthPasscode().Code);
        }
    }
}
