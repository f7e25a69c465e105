/*
 * Tests that drive modal dialogs by queuing answers before calling the code that opens them.
 * Answer registers a GLib timeout that, every 20 ms, finds the first visible Gtk.Dialog among the
 * top-level windows and passes it to the next queued action. Respond and Choose build those
 * actions: each fills a dialog of the expected type and then responds. Each test queues answers,
 * makes the call that shows the dialogs, and asserts on the result. Errors thrown inside an answer
 * happen outside the test's own assertions, so they are stored in a static field that Dispose
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
            // xUnit builds a new instance for every test method, so this reset runs before each
            // test.
            TestEnvironment.Reset();
        }

        /// <summary>
        /// Static because the timeout closure in the static Answer writes it. Dispose reads and
        /// clears it, so a failure stays with the test it happened in.
        /// </summary>
        private static Exception answerFailure;

        public void Dispose()
        {
            // Clears the engine that OpenEngine stored in the static EngineCurrencyManager.
            EngineCurrencyManager.DataSourceEngine = null;
            // The field is copied and cleared before the assertion, so it is cleared even when
            // Assert.Null throws.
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
            // The timeout closure captures this queue, so each answer is used once, in the order
            // given.
            var queue = new Queue<Action<Gtk.Dialog>>(answers);
            // The callback runs only while the GLib main loop is being iterated, so it can act
            // only while the code under test waits in that loop.
            GLib.Timeout.Add(20, () =>
            {
                // When no dialog is visible, the tick does nothing and polling continues. When
                // several dialogs are visible, the order of ListToplevels decides which one is
                // answered.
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
                    // A failed answer, such as a dialog of the wrong type, drops the remaining
                    // answers and cancels its dialog. The code under test then returns instead of
                    // waiting, and Dispose fails the test. The dialog is never null here, because
                    // only the guarded call can throw.
                    answerFailure = ex;
                    queue.Clear();
                    dialog.Respond(Gtk.ResponseType.Cancel);
                }

                // Returning false removes the timeout, so polling stops after the last answer or
                // after a failure.
                return queue.Count > 0;
            });
        }

        /// <summary>
        /// The cast to T throws when a different dialog opens, and Answer turns that into a test
        /// failure.
        /// </summary>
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
            // Ticks each listed choice before pressing OK, so a multi-select list can get several
            // entries.
            return Respond<ChoiceDialog>(Gtk.ResponseType.Ok, d => Array.ForEach(indexes, i => d.Choices[i].Active = true));
        }

        private static ConnectionEngine OpenEngine()
        {
            var dataSource = new Business.DataSources.LocalDataSource();
            dataSource.Logon();
            // The engine is also stored as the current engine, because some code under test takes
            // it from EngineCurrencyManager.
            return EngineCurrencyManager.DataSourceEngine = new ConnectionEngine(dataSource);
        }

        [Fact]
        public void YesNoCancelMessageMapsItsThreeAnswers()
        {
            var ui = new OnePasswordManager.OnePasswordUI(null);
            // Answers are used in call order: the first call gets Yes and the second gets No.
            Answer(Respond<Gtk.MessageDialog>(Gtk.ResponseType.Yes), Respond<Gtk.MessageDialog>(Gtk.ResponseType.No));
            Assert.False(ui.ProvideWebAuthnRememberMe().RememberMe);
            var remember = ui.ProvideWebAuthnRememberMe();
            Assert.Equal(("", true), (remember.Code, remember.RememberMe));

            // Closing the window, shown by DeleteEvent, must give the shared Cancel instance,
            // which is checked by reference.
            Answer(Respond<Gtk.MessageDialog>(Gtk.ResponseType.DeleteEvent));
            Assert.Same(PasswordManagerAccess.OnePassword.Ui.Passcode.Cancel, ui.ProvideWebAuthnRememberMe());
        }

        [Fact]
        public void TemplateChoicesGiveTheTemplateTheDefaultEntryOrNothing()
        {
            var engine = OpenEngine();
            var templates = new[] { "Alpha", "Beta" }.Select(n => new Connection { ID = Guid.NewGuid(), Name = n, TemplateName = n }).ToArray();
            OptionManager.Options.Templates.AddRange(templates);

            Answer(Respond<ChoiceDialog>(Gtk.ResponseType.Ok, d =>
            {
                // Selects "Beta" and ticks the last check button. The assertion ties that button
                // to UseCredentialsFromTemplate.
                d.Choices[1].Active = true;
                d.ContentArea.Children.OfType<Gtk.CheckButton>().Last().Active = true;
            }));
            var chosen = TemplateManager.SelectTemplate(engine, true, templates);
            Assert.Equal(("Beta", true), (chosen.Name, chosen.Template.UseCredentialsFromTemplate));

            // Answering No must give a default entry of type RDPConfigured instead of a template.
            Answer(Respond<ChoiceDialog>(Gtk.ResponseType.No));
            Assert.Equal(ConnectionType.RDPConfigured, TemplateManager.SelectTemplate(engine, false, templates, true).ConnectionType);

            Answer(Respond<ChoiceDialog>(Gtk.ResponseType.Cancel));
            Assert.Null(TemplateManager.SelectTemplate(engine, false, templates));

            // Both templates are ticked, so their IDs must come back in template order.
            Answer(Choose(0, 1));
            Assert.Equal(templates.Select(t => t.ID), TemplateManager.SelectTemplatesID(engine));
        }

        [Fact]
        public void MyCredentialsCancelledInEitherDialogSaveNothing()
        {
            var engine = OpenEngine();
            Answer(Respond<CredentialTypeDialog>(Gtk.ResponseType.Cancel));
            Assert.False(TemplateManager.EditMyPersonalCredentials(engine));

            // The user name is typed in the editor before Cancel, and the next assertion checks
            // that it was not saved.
            Answer(Respond<CredentialTypeDialog>(Gtk.ResponseType.Ok),
                Respond<ConnectionEditorDialog>(Gtk.ResponseType.Cancel, d => d.UserName.Text = "ann"));
            Assert.False(TemplateManager.EditMyPersonalCredentials(engine));
            Assert.Null(TemplateManager.CreateMyPersonalCredentials(engine).Credentials.UserName);
        }

        [Fact]
        public void DuoGivesTheChosenFactorAndCancelledPromptsGiveNothing()
        {
            var ui = new OnePasswordManager.OnePasswordUI(null);
            // One device with two factors. Choose(1) must give Passcode, so the choice order
            // follows the device's factor order.
            var phone = new DuoDevice("d1", "Phone", new[] { DuoFactor.Push, DuoFactor.Passcode });
            Answer(Choose(1));
            var choice = ui.ChooseDuoFactor(new[] { phone }).Value;
            Assert.Equal((phone, DuoFactor.Passcode), (choice.Device, choice.Factor));

            // Cancels the factor choice and any prompt dialogs that the calls below open.
            Answer(Respond<ChoiceDialog>(Gtk.ResponseType.Cancel), Respond<PromptDialog>(Gtk.ResponseType.Cancel), Respond<PromptDialog>(Gtk.ResponseType.Cancel));
            Assert.Null(ui.ChooseDuoFactor(new[] { phone }));
            Assert.Null(new ZohoVaultManager.ZohoVaultTwoFactor(null).ProvideGoogleAuthPasscode().Code);
            Assert.Null(OnePasswordManager.GetKeyChain(null, "/nonexistent/1password"));
        }
    }
}
