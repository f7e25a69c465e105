/*
 * Builds and runs the modal dialogs the managers call for: messages, certificate prompts, template
 * and credential-type choices, the entry editor and password-manager sign-ins. Data that needs a
 * manager call, such as the template list, keychain items or Duo factor pairs, is gathered first.
 * Every dialog is then created inside a call to ThreadManager.InvokeAndReturn, run through
 * Execute, and its response is turned into the result type the caller reads. Choice dialogs list
 * strings built from an array in order, so each index in Chosen maps straight back to that array.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.UI;
using PasswordManagerAccess.Duo;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The dialogs the managers show. Each runs modally on the GTK main loop's thread and returns
    /// what its caller reads.
    /// </summary>
    public static class UIService
    {
        /// <summary>
        /// This runs once, before the first use of any UIService member, so GTK is initialised
        /// before any dialog is built.
        /// </summary>
        static UIService()
        {
            Gtk.Application.Init();
        }

        public static void ShowMessage(string message)
        {
            ShowMessageDialog(Gtk.MessageType.Info, Gtk.ButtonsType.Ok, message);
        }

        /// <summary>
        /// logError also writes the message to the log.
        /// </summary>
        public static void ShowErrorMessage(string message, bool logError = false)
        {
            // The message is logged before the dialog opens, so it reaches the log even while the
            // modal dialog waits.
            if (logError)
            {
                LogManager.LogSilentError(message);
            }

            ShowMessageDialog(Gtk.MessageType.Error, Gtk.ButtonsType.Ok, message);
        }

        /// <summary>
        /// yesText answers Yes, noText answers No; cancelling or closing is Cancel.
        /// </summary>
        public static DialogResult ShowYesNoCancelMessage(Gdk.Pixbuf image, string message, string yesText, string noText)
        {
            // ButtonsType.None adds no stock buttons, so the three buttons added below are the
            // only ones.
            return ShowMessageDialog(Gtk.MessageType.Question, Gtk.ButtonsType.None, message, dialog =>
            {
                dialog.Image = new Gtk.Image(image);
                dialog.AddButton(UIResources.btnCancel, Gtk.ResponseType.Cancel);
                dialog.AddButton(noText, Gtk.ResponseType.No);
                dialog.AddButton(yesText, Gtk.ResponseType.Yes);
            });
        }

        /// <summary>
        /// Shared by the three message methods. prepare runs after construction and before Execute,
        /// so it can add buttons and an image, and the identity selector returns the response
        /// unchanged.
        /// </summary>
        private static DialogResult ShowMessageDialog(Gtk.MessageType type, Gtk.ButtonsType buttons, string message, Action<Gtk.MessageDialog> prepare = null)
        {
            return ThreadManager.InvokeAndReturn(() =>
            {
                // The message is passed as the argument of a "{0}" format with markup off, so
                // braces or angle brackets in it are shown as typed rather than read as format
                // items or Pango markup.
                var dialog = new Gtk.MessageDialog(null, Gtk.DialogFlags.Modal, type, buttons, false, "{0}", message);
                prepare?.Invoke(dialog);
                return BaseDialog.Execute(dialog, result => result);
            });
        }

        public static DialogResult ShowCertificatePrompt(X509Certificate2 cert, X509Chain chain)
        {
            return ThreadManager.InvokeAndReturn(() => new CertificateDialog(cert, chain).Execute(result => result));
        }

        public static DialogResult ShowCertificatePrompt(ConnectionEngine engine, X509Certificate2 cert)
        {
            return ShowCertificatePrompt(cert, null);
        }

        /// <summary>
        /// Offers the given templates, or all of the engine's and the local ones when none are
        /// given. isOpenWithParameters adds a default-template button that answers No.
        /// </summary>
        public static SelectTemplateResult ShowSelectTemplate(ConnectionEngine engine, Connection[] templates, bool showUseCredentials, bool multipleSelection, bool isOpenWithParameters)
        {
            // The dialog's rows are built from this same array in order, so index i in Chosen is
            // templates[i].
            templates = templates ?? TemplateManager.Templates(engine).ToArray();
            return ThreadManager.InvokeAndReturn(() =>
            {
                var dialog = new ChoiceDialog(multipleSelection ? UIResources.lblSelectTemplates : UIResources.lblSelectTemplate,
                    templates.Select(TemplateManager.GetTemplateName).ToArray(), multipleSelection);
                // useCredentials stays null when the box is not shown, and the ?.Active == true
                // test below then gives false.
                var useCredentials = showUseCredentials ? dialog.AddCheck(UIResources.lblUseCredentialsFromTemplate) : null;
                if (isOpenWithParameters)
                {
                    dialog.AddButton(UIResources.lblDefaultTemplate, Gtk.ResponseType.No);
                }

                // The selector builds an answer for every response, cancel included, so callers
                // must check Result before using the IDs.
                return dialog.Execute(result =>
                {
                    // For example, Chosen [2, 0] gives TemplateIds [templates[2].ID,
                    // templates[0].ID] and TemplateId templates[2].ID as a string. An empty Chosen
                    // gives an empty array and a null TemplateId.
                    var chosen = dialog.Chosen.Select(i => templates[i].ID).ToArray();
                    return new SelectTemplateResult
                    {
                        Result = result,
                        TemplateIds = chosen,
                        TemplateId = chosen.Length > 0 ? chosen[0].ToString() : null,
                        UseCredentialsFromTemplate = useCredentials?.Active == true
                    };
                });
            });
        }

        /// <summary>
        /// Checks the templates of the open data source that are given, and returns the checked
        /// ones, or null when cancelled.
        /// </summary>
        public static Guid[] SelectHostEntryTemplates(Guid[] selectedTemplates)
        {
            var templates = TemplateManager.Templates(null).ToArray();
            return ThreadManager.InvokeAndReturn(() =>
            {
                // The predicate pre-checks each row whose template ID is in selectedTemplates. A
                // null array checks none, because null == true is false.
                var dialog = new ChoiceDialog(UIResources.lblSelectTemplates, templates.Select(TemplateManager.GetTemplateName).ToArray(),
                    true, i => selectedTemplates?.Contains(templates[i].ID) == true);
                // OK with nothing checked gives an empty array, not null, so only null means
                // cancelled.
                return dialog.Execute(result => result == DialogResult.OK ? dialog.Chosen.Select(i => templates[i].ID).ToArray() : null);
            });
        }

        /// <summary>
        /// OK writes the fields into the parameters' entry and reports it edited; cancelling
        /// returns null and leaves the entry as it was.
        /// </summary>
        public static IConnectionEditorResult ShowConnectionEditor(ConnectionEngine engine, IConnectionEditorParameters parameters)
        {
            // The dialog reads parameters.Connection, and Apply writes back into that same object,
            // so the caller sees the edits there rather than in the result.
            return ThreadManager.InvokeAndReturn(() =>
            {
                var dialog = new ConnectionEditorDialog(parameters);
                return dialog.Execute(result =>
                {
                    if (result != DialogResult.OK)
                    {
                        return null;
                    }

                    // Apply also changes the credential type when the combo box holds a different
                    // one.
                    dialog.Apply();
                    return new ConnectionEditorResult { Edited = true };
                });
            });
        }

        public static CredentialTypeResult SelectCredentialType(ConnectionEngine engine)
        {
            return ThreadManager.InvokeAndReturn(() =>
            {
                var dialog = new CredentialTypeDialog();
                return dialog.Execute(result =>
                {
                    // The descriptor is read whatever the response. A box with no active row gives
                    // null, which is treated like cancelling even after OK.
                    var descriptor = CredentialTypeDialog.GetSelected(dialog.Types);
                    if (result != DialogResult.OK || descriptor == null)
                    {
                        return new CredentialTypeResult { Canceled = true };
                    }

                    return new CredentialTypeResult { CredentialType = descriptor.ConnectionType, ConnectionSubType = descriptor.SubType };
                });
            });
        }

        public static OnePasswordLoginResult ShowOnePasswordLogin(ConnectionEngine engine, string databaseName)
        {
            return ThreadManager.InvokeAndReturn(() =>
            {
                // secret is true, so the master password is masked.
                var dialog = new PromptDialog(UIResources.lblOnePassword, string.Format(UIResources.lblOnePasswordMasterPasswordOfX, databaseName), true);
                return dialog.Execute(result => result == DialogResult.OK
                    ? new OnePasswordLoginResult { Passphrase = dialog.Value.Text }
                    : new OnePasswordLoginResult { Canceled = true });
            });
        }

        /// <summary>
        /// Lists the items of the entry's 1Password keychain, the one named by the entry selected.
        /// </summary>
        public static OnePasswordEntryResult ShowSelectOnePasswordEntry(ConnectionEngine engine, CredentialsConnection credentialConnection)
        {
            // The keychain is read before the UI call. A null keychain gives an empty list, so OK
            // then returns Canceled because nothing can be chosen.
            var items = OnePasswordManager.GetKeyChain(engine, credentialConnection)?.Items ?? new OnePasswordManagement.KeychainItem[0];
            return ThreadManager.InvokeAndReturn(() =>
            {
                // Rows whose title equals the entry's OnePasswordName start selected. The answer's
                // Uuid comes from the item at the chosen index.
                var dialog = new ChoiceDialog(UIResources.lblOnePasswordSelectEntry, items.Select(i => i.Title).ToArray(), false,
                    i => items[i].Title == credentialConnection.OnePasswordName);
                return dialog.Execute(result => result == DialogResult.OK && dialog.Chosen.Length > 0
                    ? new OnePasswordEntryResult { UuId = items[dialog.Chosen[0]].Uuid }
                    : new OnePasswordEntryResult { Canceled = true });
            });
        }

        /// <summary>
        /// Offers each device's factors; the answer is the chosen pair. The dialog only chooses (a
        /// Duo passcode is asked by ShowPasswordManagementTwoFactorLogin), whatever chooseFactorOnly says.
        /// </summary>
        public static Duo2FAResult ShowPasswordManagerAccessDuo2FA(DuoDevice[] devices, bool chooseFactorOnly)
        {
            // Makes one row per device and factor. For example, Phone with Push and Passcode and
            // Tablet with Push give three pairs, and choosing row 1 returns Phone with Passcode.
            var choices = devices.SelectMany(d => d.Factors.Select(f => Tuple.Create(d, f))).ToArray();
            return ThreadManager.InvokeAndReturn(() =>
            {
                var dialog = new ChoiceDialog(UIResources.lblDuoChooseFactor, choices.Select(c => c.Item1.Name + ": " + c.Item2).ToArray(), false);
                return dialog.Execute(result => result == DialogResult.OK && dialog.Chosen.Length > 0
                    ? new Duo2FAResult { DuoDevice = choices[dialog.Chosen[0]].Item1, DuoFactor = choices[dialog.Chosen[0]].Item2 }
                    : new Duo2FAResult { Canceled = true });
            });
        }

        public static TwoFactorLoginResult ShowPasswordManagementTwoFactorLogin(ConnectionEngine engine, PasswordManagerAccessTwoFactorMode mode, bool rememberMeVisible)
        {
            return ThreadManager.InvokeAndReturn(() =>
            {
                // The entry is not masked, so the typed code stays visible.
                var dialog = new PromptDialog(UIResources.lblTwoFactorAuthentication,
                    mode == PasswordManagerAccessTwoFactorMode.Duo ? UIResources.lblDuoPasscode : UIResources.lblOneTimeCode, false, rememberMeVisible);
                // Remember needs rememberMeVisible as well as the ticked box, so a hidden box
                // never turns remembering on.
                return dialog.Execute(result => result == DialogResult.OK
                    ? new TwoFactorLoginResult { Result = dialog.Value.Text, Remember = rememberMeVisible && dialog.Remember.Active }
                    : new TwoFactorLoginResult { Canceled = true });
            });
        }

        /// <summary>
        /// Returns the one-time code, or null when cancelled.
        /// </summary>
        public static string ShowZohoVaultTwoFactorAuthentification()
        {
            return ThreadManager.InvokeAndReturn(() =>
            {
                var dialog = new PromptDialog(UIResources.lblTwoFactorAuthentication, UIResources.lblZohoVaultOneTimeCode, false);
                // OK with nothing typed returns an empty string, not null.
                return dialog.Execute(result => result == DialogResult.OK ? dialog.Value.Text : null);
            });
        }
    }
}
