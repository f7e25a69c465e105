/*
 * Tests TemplateManager on a freshly reset default data source that holds one local and one shared
 * template. It covers list order, lookups by ID and name, role-based visibility and building
 * entries and template groups. It also covers host and port substitution, persistence, default
 * type templates, the choice dialogs and mandatory-field checks. Dialog answers are queued through
 * TestEnvironment.Answer before the call that shows the dialog, and they are consumed in the order
 * the dialogs appear. Dispose reloads the data sources so the next test starts clean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.UI;
using Xunit;

namespace Daldevel.RemoteDesktopManager.Tests
{
    public class TemplateTests : IDisposable
    {
        private readonly ConnectionEngine engine;
        /// <summary>
        /// A local Putty template in folder "F", named "Zeta" with an upper-case initial.
        /// </summary>
        private readonly Connection local = new Connection { Name = "l", TemplateName = "Zeta", LocalTemplate = true, ConnectionType = ConnectionType.Putty, Host = "h1" };
        /// <summary>
        /// A shared template, since LocalTemplate is not set. It sits in folder "f" and is the one
        /// marked for host entries.
        /// </summary>
        private readonly Connection shared = new Connection { Name = "s", TemplateName = "alpha", Host = "h2" };

        public TemplateTests()
        {
            // The field initializers have already built both templates; they are saved into the
            // new data source below.
            TestEnvironment.Reset();
            DataSourceManager.Reload();
            DataSourceManager.OpenDataSource(DataSourceManager.GetDefaultDataSource());
            engine = EngineCurrencyManager.DataSourceEngine;
            local.Template.Folder = "F";
            shared.Template.Folder = "f";
            shared.Template.UseInHostEntry = true;
            // Saving sends local to the local list and shared to the data source, as LocalTemplate
            // decides.
            TemplateManager.SaveTemplate(engine, local);
            TemplateManager.SaveTemplate(engine, shared);
        }

        public void Dispose()
        {
            DataSourceManager.Reload();
        }

        /// <summary>
        /// Answers the next dialog, of the type given: fill acts on it, then it responds.
        /// </summary>
        private static void Answer<T>(Gtk.ResponseType response, Action<T> fill = null) where T : Gtk.Dialog
        {
            TestEnvironment.Answer(d =>
            {
                // The cast fails if the next visible dialog is not a T, so each queued answer must
                // match the dialog the call under test opens.
                fill?.Invoke((T)d);
                d.Respond(response);
            });
        }

        private static void Choose(int index)
        {
            // Ticks the choice at that index and then confirms with Ok.
            Answer<ChoiceDialog>(Gtk.ResponseType.Ok, d => d.Choices[index].Active = true);
        }

        private static string[] Names(IEnumerable<Connection> templates)
        {
            return templates.Select(t => t.TemplateName).ToArray();
        }

        [Fact]
        public void ListsAndLookUpsFollowTheirOrders()
        {
            Assert.Equal(new[] { "Zeta", "alpha" }, Names(TemplateManager.Templates(engine)));
            // The flag limits the list to templates marked UseInHostEntry, and only "alpha" is.
            Assert.Equal(new[] { "alpha" }, Names(TemplateManager.Templates(engine, true)));
            // Folder names that differ only in case are kept as two folders.
            Assert.Equal(new[] { "F", "f" }, TemplateManager.TemplateFolders(engine));
            // With no template name the Name is used, and with neither the default-template label
            // is returned.
            Assert.Equal(("s", UIResources.lblDefaultTemplate), (TemplateManager.GetTemplateName(new Connection { Name = "s" }), TemplateManager.GetTemplateName(new Connection())));
            Assert.Equal(AddEntryMode.KeepHostCredentials, TemplateManager.AddEntryMode(engine));

            // By ID the local template wins, by name the shared one; a GUID-like name is an ID.
            TemplateManager.SaveTemplate(engine, new Connection { ID = local.ID, TemplateName = "zeta" });
            // The save before this gave a shared template local's ID and the name "zeta"; this one
            // names a shared template after shared's ID string.
            TemplateManager.SaveTemplate(engine, new Connection { TemplateName = shared.IDString });
            Assert.True(TemplateManager.FindTemplate(engine, local.IDString).LocalTemplate);
            // Only the shared template named "zeta" can answer for "Zeta" here, so name matching
            // ignores case.
            Assert.True(TemplateManager.FindTemplateByName(engine, "Zeta").SharedTemplate);
            // The lookup resolves shared's ID to "alpha" instead of returning the template
            // literally named with that string.
            Assert.Equal("alpha", TemplateManager.FindTemplateByName(engine, shared.IDString).TemplateName);

            // Only one level of template-group members is searched.
            var grandchild = new Connection();
            var child = new Connection { TemplateGroup = new[] { grandchild } };
            // A local template group whose single member is child, which holds grandchild in turn.
            TemplateManager.SaveTemplate(engine, new Connection { ConnectionType = ConnectionType.TemplateGroup, LocalTemplate = true, TemplateGroup = new[] { child } });
            // Without the flag, group members are not searched at all.
            Assert.Null(TemplateManager.FindTemplate(engine, child.IDString));
            Assert.Equal(child.ID, TemplateManager.FindTemplate(engine, child.IDString, true).ID);
            Assert.Null(TemplateManager.FindTemplate(engine, grandchild.IDString, true));
        }

        [Fact]
        public void NonAdministratorsSeeTemplatesByTheirViewOverride()
        {
            // Adds a View permission with the given override and roles to the template and saves
            // it. Every template passed in here lacks LocalTemplate, so each is shared.
            void Shared(Connection template, SecurityRoleOverride view, params string[] roles)
            {
                template.Template.Permissions.Add(new TemplatePermission { Right = SecurityRoleRight.View, Override = view, Roles = roles });
                TemplateManager.SaveTemplate(engine, template);
            }

            Shared(new Connection { TemplateName = "none" }, SecurityRoleOverride.None);
            Shared(new Connection { TemplateName = "ops" }, SecurityRoleOverride.Custom, "Ops");
            Shared(new Connection { TemplateName = "dev" }, SecurityRoleOverride.Custom, "dev");
            Shared(new Connection { TemplateName = "putty", ConnectionType = ConnectionType.Putty }, SecurityRoleOverride.Admin);
            // Makes the current user a non-administrator, "ann", whose only role is "ops".
            engine.Context.IsAdministrator = false;
            engine.Context.User.CurrentLoggedUserName = "ann";
            engine.Context.Role.UserRoles["ann"] = new[] { "ops" };

            // "Zeta" and "alpha" carry no permissions and stay visible, and so does the None
            // override. The role list "Ops" matches ann's "ops" regardless of case, "dev" matches
            // none of her roles, and the Admin-only "putty" is hidden.
            Assert.Equal(new[] { "Zeta", "alpha", "none", "ops" }, Names(TemplateManager.GetTemplatesWithPermission(engine, SecurityRoleRight.View)));
            // The add list keeps the same shared templates but leaves out the local Putty template
            // "Zeta".
            Assert.Equal(new[] { "alpha", "none", "ops" }, Names(TemplateManager.GetAddTemplates(engine, new Connection())));
        }

        [Fact]
        public void EntriesComeFromLocalSharedAndGroupTemplates()
        {
            var entry = TemplateManager.CreateFromTemplate(engine, shared.IDString);
            // The entry records the shared template's ID as its source and is not itself shared.
            // It belongs to the engine's repository, copies the host and gets an ID of its own.
            Assert.Equal((shared.IDString, false, engine.RepositoryID, "h2"), (entry.TemplateSourceID, entry.SharedTemplate, entry.RepositoryID, entry.Host));
            Assert.NotEqual(shared.ID, entry.ID);
            Assert.Equal("h1", TemplateManager.CreateFromTemplate(engine, local.IDString).Host);
            // An ID matching no template yields null; a null ID with a type yields a new entry of
            // that type.
            Assert.Null(TemplateManager.CreateFromTemplate(engine, Guid.NewGuid().ToString()));
            Assert.Equal(ConnectionType.Putty, TemplateManager.CreateFromTemplate(engine, null, false, ConnectionType.Putty).ConnectionType);
            // An ordinary entry may take children, while the template group built below may not.
            Assert.True(TemplateManager.CanAddChild(engine, entry));

            var group = TemplateManager.ConvertToTemplateGroup(engine, TemplateManager.FindTemplate(engine, local.IDString));
            // Converting a template group again returns null.
            Assert.Null(TemplateManager.ConvertToTemplateGroup(engine, group));
            Assert.False(TemplateManager.CanAddChild(engine, group));
            // Adds a member whose ParentID points elsewhere, so that creating from the group has
            // to rewrite it.
            group.TemplateGroup = group.TemplateGroup.Concat(new[] { new Connection { Name = "sub", ParentID = "elsewhere" } }).ToArray();
            TemplateManager.SaveTemplate(engine, group);
            // A static switch; the finally block turns it back off so later tests don't inherit
            // it.
            TemplateManager.FailOnTemplateGroup = true;
            try
            {
                var parent = TemplateManager.CreateFromTemplate(engine, group.IDString);
                // The entry built from the group takes the Putty type of the converted template
                // and reports local's ID as its source.
                Assert.Equal((ConnectionType.Putty, local.IDString), (parent.ConnectionType, parent.TemplateSourceID));
                // The parent has exactly one child, whose ParentID now holds the parent's ID
                // instead of "elsewhere".
                Assert.Equal(parent.IDString, Assert.Single(parent.Children).ParentID);
            }
            finally
            {
                TemplateManager.FailOnTemplateGroup = false;
            }
        }

        [Fact]
        public void TemplateSettingsSubstituteHostAndPort()
        {
            Connection Apply(Connection source, string hostFull)
            {
                // The destination's HostFull is the pattern with placeholders; the source supplies
                // host, port and the ID copied over.
                var destination = new Connection { HostFull = hostFull };
                TemplateManager.ApplySpecificSettingsToTemplate(engine, destination, source);
                Assert.Equal(source.ID, destination.ID);
                return destination;
            }

            // "$HOST_WITHOUT_DOMAIN$" turns "srv01.corp" into "srv01", giving "srv01-adm". The
            // custom port "$PORT$" takes HostPort 3390, which is appended as ":3390".
            var custom = Apply(new Connection { Host = "srv01.corp", CustomPort = "$PORT$", HostPort = 3390 }, "$HOST_WITHOUT_DOMAIN$-adm");
            Assert.Equal(("srv01-adm:3390", 3390), (custom.HostFull, custom.HostPort));
            // The port written in the source's HostFull, 2222, wins over its HostPort of 22 and
            // over the ":3389" in the pattern.
            var inHostFull = Apply(new Connection { HostFull = "srv02:2222", HostPort = 22 }, "$HOST$:3389");
            Assert.Equal(("srv02:2222", 2222), (inHostFull.HostFull, inHostFull.HostPort));
            // Without the host, a custom port that is no number keeps the source's port.
            var portOnly = new Connection();
            TemplateManager.ApplySpecificSettingsToTemplate(engine, portOnly, new Connection { CustomPort = "none", HostPort = 3390 }, applyHost: false);
            Assert.Equal(3390, portOnly.HostPort);
            var management = new Connection { Host = "srv03" };
            management.MetaInformation.ServerRemoteManagementUrl = "https://idrac.corp:8443/ui";
            // Only the host name is taken from the management URL; its scheme, port and path are
            // dropped.
            Assert.Equal("idrac.corp", Apply(management, "$REMOTE_MANAGEMENT_SERVER_HOST$").HostFull);
        }

        [Fact]
        public void SavedTemplatesPersistAndRefresh()
        {
            // Saving the clone replaces the local template, as the single "l2" below shows, so the
            // clone keeps the template's ID.
            var edited = TemplateManager.FindTemplate(engine, local.IDString).Clone(false);
            edited.Name = "l2";
            TemplateManager.SaveTemplate(engine, edited);
            OptionManager.Reload();
            Assert.Equal("l2", Assert.Single(TemplateManager.LocalTemplates).Name);
            // For the default data source, editing and local templates are supported while shared
            // templates are not.
            Assert.True(TemplateManager.CanEdit(engine) && TemplateManager.IsLocalTemplateSupported(engine));
            Assert.False(TemplateManager.IsSharedTemplateSupported(engine));

            // A template written to the data source elsewhere shows once a save refreshes the list.
            engine.DataSource.SaveTemplate(new Connection { TemplateName = "other" });
            TemplateManager.SaveTemplate(engine, edited);
            Assert.Equal(new[] { "alpha", "other" }, Names(TemplateManager.SharedTemplates(engine)));

            // Deleting removes "alpha" from the data source, and removing the one local template
            // empties the local list.
            TemplateManager.DeleteSharedTemplate(engine, shared);
            TemplateManager.RemoveLocalTemplate(TemplateManager.LocalTemplates[0]);
            // LegacyAddTemplate puts the new template in the shared list, after "other".
            TemplateManager.LegacyAddTemplate(engine, new Connection { TemplateName = "legacy" });
            OptionManager.Reload();
            Assert.Empty(TemplateManager.LocalTemplates);
            Assert.Equal(new[] { "other", "legacy" }, Names(TemplateManager.SharedTemplates(engine)));
        }

        [Fact]
        public void DefaultTypeTemplatesAreBuiltEditedAndReset()
        {
            // Builds a default Putty template for group "grp" from the type alone.
            var fresh = TemplateManager.CreateDefaultTypeTemplate(engine, ConnectionType.Putty, null, false, "grp");
            Assert.Equal((ConnectionType.Putty, "grp"), (fresh.ConnectionType, fresh.Group));
            // With the fourth argument true, the call returns null here, where no default Putty
            // template has been saved yet.
            Assert.Null(TemplateManager.CreateDefaultTypeTemplate(engine, ConnectionType.Putty, null, true, null));
            // The credential overload sets the credential type on the new template's Credentials.
            Assert.Equal(CredentialResolverConnectionType.Password, TemplateManager.CreateDefaultTypeTemplate(engine, CredentialResolverConnectionType.Password, null, false, null).Credentials.CredentialType);

            // Fills host and user name in the editor and confirms; EditDefaultTypeTemplate then
            // reports true.
            Answer<ConnectionEditorDialog>(Gtk.ResponseType.Ok, d => (d.Host.Text, d.UserName.Text) = ("saved", "ann"));
            Assert.True(TemplateManager.EditDefaultTypeTemplate("Putty", engine, null));
            // Passing true makes the new instance start from the saved default, so its host and
            // user name come from the editor answer.
            var made = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Putty, true);
            Assert.Equal((ConnectionType.Putty, "saved", "ann"), (made.ConnectionType, made.Host, made.HostUserName));

            // "<type>.rdt" when the type ID ends with the sub-template ID, else "<type>_<sub>.rdt".
            Assert.True(TemplateManager.HasDefaultTypeTemplate("Putty", "ty"));
            // "Putty" does not end with "S", so "Putty_S.rdt" is looked for, and none exists.
            Assert.False(TemplateManager.HasDefaultTypeTemplate("Putty", "S"));
            // After the reset no default remains, checked with a null sub-template ID.
            TemplateManager.ResetDefaultTypeTemplate("Putty");
            Assert.False(TemplateManager.HasDefaultTypeTemplate("Putty", null));
        }

        [Fact]
        public void TemplatesAreChosenThroughTheDialog()
        {
            // Index 1 yields the shared template here, and the entry made from it gets a new ID.
            Choose(1);
            var added = TemplateManager.SelectAddEntryTemplate(engine);
            Assert.Equal(shared.IDString, added.TemplateSourceID);
            Assert.NotEqual(shared.ID, added.ID);

            // A data source that allows no local templates offers the shared ones alone.
            var enterprise = new ConnectionEngine(new DataSourceTests.TypedDataSource { Type = DataSourceType.SQLServer });
            // AllowLocalTemplates is off for this SQLServer-typed source, so index 0 yields the
            // shared template.
            enterprise.Context.DataSourceSettings.AllowLocalTemplates = false;
            Choose(0);
            Assert.Equal(shared.IDString, TemplateManager.SelectAddEntryTemplate(enterprise).TemplateSourceID);

            Choose(0);
            // The first host-connector choice yields the shared template as a new entry.
            Assert.Equal(shared.IDString, TemplateManager.SelectHostConnectorTemplate(engine, null, false).TemplateSourceID);
            // The tick "Use credentials from template" reaches the copy on the path without IDs.
            Answer<ChoiceDialog>(Gtk.ResponseType.Ok, d =>
            {
                d.Choices[0].Active = true;
                // Ticks the last check box in the dialog's content area together with the first
                // choice.
                d.ContentArea.Children.OfType<Gtk.CheckButton>().Last().Active = true;
            });
            Assert.True(TemplateManager.SelectHostConnectorTemplate(engine, null, false).Template.UseCredentialsFromTemplate);
            // Allowing local templates adds no default-template answer.
            Answer<ChoiceDialog>(Gtk.ResponseType.No);
            // Answering No when the third argument is true yields no template.
            Assert.Null(TemplateManager.SelectHostConnectorTemplate(engine, null, true));
            Choose(0);
            // Index 0 yields the local template even though shared's ID comes first in the list,
            // and the unknown GUID between them does not stop the call.
            Assert.Equal(local.IDString, TemplateManager.SelectHostConnectorTemplate(engine, new[] { shared.ID, Guid.NewGuid(), local.ID }, false).TemplateSourceID);

            Answer<ChoiceDialog>(Gtk.ResponseType.Ok);
            // Confirming with Ok returns the one ID passed in.
            Assert.Equal(new[] { local.ID }, TemplateManager.SelectHostEntryTemplates(new[] { local.ID }));
        }

        [Fact]
        public void MandatoryFieldsReportTheFirstBrokenRule()
        {
            var property = new MandatoryPropertyEntity { Property = MandatoryProperty.UserName };
            var shown = new List<string>();
            // Sets the length limits and queues an Ok answer that records the message shown, then
            // runs the check. Each failing case below adds one message.
            bool Verify(string text, int minimum, int maximum)
            {
                property.MinimumLength = minimum;
                property.MaximumLength = maximum;
                Answer<Gtk.MessageDialog>(Gtk.ResponseType.Ok, d => shown.Add(d.Text));
                return TemplateManager.VerifyMandatoryProperty(property, text);
            }

            // Each case breaks one rule: empty text; "ab" under a minimum of 3, where a maximum of
            // 0 means no upper limit; "abcd" over a maximum of 3; "a" outside 2 to 3, reported as
            // a range; and "ab" against 3 and 3, reported as an exact length.
            Assert.False(Verify("", 0, 0));
            Assert.False(Verify("ab", 3, 0));
            Assert.False(Verify("abcd", 0, 3));
            Assert.False(Verify("a", 2, 3));
            Assert.False(Verify("ab", 3, 3));
            Assert.Equal(new[]
            {
                "The user name is mandatory.",
                "The user name must have at least 3 characters.",
                "The user name must have no more than 3 characters.",
                "The user name must have between 2 and 3 characters.",
                "The user name must have 3 characters."
            }, shown);

            // The maximum is still 3 from the last case, so "abc" meets both limits, and no answer
            // is queued because no message is expected.
            property.MinimumLength = 3;
            Assert.True(TemplateManager.VerifyMandatoryProperty(property, "abc"));
        }
    }
}
