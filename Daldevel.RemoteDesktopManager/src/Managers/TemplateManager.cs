/*
 * Manages entry templates and the user's personal credential entries. Local templates come from
 * the application options and shared ones from the engine. Lookups by ID check local templates
 * first, while lookups by name check shared ones first. A template chosen in a dialog, or found by
 * ID, is copied and stamped with its source ID before use, so the stored template stays a separate
 * entry. Default-type templates are read from .rdt files in the default template directory, or
 * built from the registered type descriptors when no file exists. The three personal entries
 * (default credentials, privileged account, private key) are read first from the data source when
 * it stores them, and otherwise from files in the local application directory; saving writes those
 * files and, when supported, the data source too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Business.Helpers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Cryptography;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// A static class whose only own state is FailOnTemplateGroup. Every template list it reads
    /// lives elsewhere: local templates in OptionManager.Options, and shared templates on the
    /// engine and its global engine.
    /// </summary>
    public static class TemplateManager
    {
        public static Connection SelectTemplateSessionTool()
        {
            return null;
        }

        /// <summary>
        /// Opens the template dialog with the flags this caller needs and returns the IDs picked
        /// there. Any result other than OK, Cancel included, gives null rather than an empty array,
        /// so callers must check for null before looping.
        /// </summary>
        public static Guid[] SelectTemplatesID(ConnectionEngine engine)
        {
            var selectTemplate = UIService.ShowSelectTemplate(engine, null, false, true, false);
            if (selectTemplate.Result == DialogResult.OK)
            {
                return selectTemplate.TemplateIds;
            }

            return null;
        }

        /// <summary>
        /// Offers the given templates, else the shared ones and, when allowed, the local ones. It
        /// returns a copy of the chosen template that has passed through SetTemplateSourceID.
        /// </summary>
        private static Connection SelectTemplate(ConnectionEngine engine, bool keepId, Connection[] templates,
            bool allowLocalTemplates, bool isOpenWithParameters = false)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // The flag is inverted because Templates takes sharedOnly. allowLocalTemplates false
            // lists only engine templates, and true lists engine plus local ones, sorted by
            // template name.
            var selectTemplate = UIService.ShowSelectTemplate(engine, templates ?? TemplateManager.Templates(engine, !allowLocalTemplates).ToArray(), true, false, isOpenWithParameters);

            if (selectTemplate.Result == DialogResult.OK)
            {
                // The dialog hands back only an ID, so the template is looked up again, local
                // before shared and without template-group members. An ID that no longer matches
                // anything makes the method return null even though the user pressed OK.
                var connection = TemplateManager.FindTemplate(engine, selectTemplate.TemplateId, false)?.Copy(null);
                if (connection != null)
                {
                    // keepId false means resetID true. The copy and its direct children first
                    // record their current IDs as TemplateSourceID and then get new IDs.
                    SetTemplateSourceID(connection, !keepId);
                    // The dialog's choice is stored on the copy. ApplySpecificSettingsToTemplate
                    // reads this flag on its destination and skips every credential field when it
                    // is true.
                    connection.Template.UseCredentialsFromTemplate = selectTemplate.UseCredentialsFromTemplate;
                }

                return connection;
            }

            return null;
        }

        /// <summary>
        /// Read only by CreateFromTemplate. When true, a template group that holds exactly one
        /// top-level entry plus sub-connections is flattened into that one entry; any other shape
        /// throws. When false, a group is copied like any other template. The value is static, so
        /// every caller shares it.
        /// </summary>
        public static bool FailOnTemplateGroup { get; set; }

        /// <summary>
        /// Read from the application options. SaveTemplate and RemoveLocalTemplate change
        /// OptionManager.Options.Templates and then save the options.
        /// </summary>
        public static Connection[] LocalTemplates => OptionManager.Options.TemplateArray;

        /// <summary>
        /// Shared templates are taken from the global engine, while Templates reads
        /// engine.Templates directly. FindSharedTemplate and FindSharedTemplateByName search only
        /// this list.
        /// </summary>
        public static Connection[] SharedTemplates(ConnectionEngine engine)
        {
            return engine.GlobalEngine.Templates;
        }

        /// <summary>
        /// Collects folder names from the same list Templates builds. Distinct uses default string
        /// equality, so two folders that differ only in case both stay, and a null folder appears
        /// at most once.
        /// </summary>
        public static string[] TemplateFolders(ConnectionEngine engine, bool sharedOnly = false)
        {
            return Templates(engine, sharedOnly).Select(x => x.Template.Folder).Distinct().ToArray();
        }

        /// <summary>
        /// Builds a new list on every call: engine templates first, then local ones unless
        /// sharedOnly is set. It is sorted by TemplateName with an ordinal comparison, so
        /// upper-case letters sort before lower-case ones ("Zeta" comes before "alpha"). Callers
        /// may change the returned list without touching either source.
        /// </summary>
        public static SortableBindingList<Connection> Templates(ConnectionEngine engine, bool sharedOnly = false)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            var templates = new SortableBindingList<Connection>();

            templates.AddRange(engine.Templates);
            if (!sharedOnly)
            {
                templates.AddRange(LocalTemplates);
            }


            templates.Sort(
                delegate(Connection aConnection1, Connection aConnection2)
                {
                    return
                        string.Compare(StringUtils.NullToEmpty(aConnection1.TemplateName), aConnection2.TemplateName,
                            StringComparison.Ordinal);
                });

            return templates;
        }

        /// <summary>
        /// None is never returned. A data source set to None is treated as KeepHostCredentials, so
        /// callers always get a concrete mode.
        /// </summary>
        public static AddEntryMode AddEntryMode(ConnectionEngine engine)
        {
            var result = engine.DataSourceSettings.AddEntryMode;
            if (result == RemoteDesktopManager.AddEntryMode.None)
                result = RemoteDesktopManager.AddEntryMode.KeepHostCredentials;

            return result;
        }

        /// <summary>
        /// Copies chosen parts of source onto destination in place. Each apply flag guards one
        /// group of fields. Parent, repository, document data and ID are always copied, and both
        /// template flags are always cleared. applyVPN and applyCustomImage default to false,
        /// unlike the other flags. keepAlternateHost and keepTags, when true, take the source's
        /// values. If either entry is null the method returns without changing anything.
        /// </summary>
        public static void ApplySpecificSettingsToTemplate(ConnectionEngine engine, Connection destination,
            Connection source, bool applyHost = true, bool applyUsername = true, bool applyDomain = true,
            bool applyPassword = true, bool applyDescription = true, bool applyGroup = true,
            bool applyVPN = false, bool applyInformation = true, bool applyCustomImage = false, 
            bool keepAlternateHost = true, bool keepTags = true, bool applyName = true, bool applyPort = true)
        {
            if (destination == null || source == null)
            {
                return;
            }

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (applyName)
            {
                destination.Name = source.Name;
            }
            else
            {
                destination.Name = destination.Name;
            }

            // Placement is always copied, whatever the flags, so the destination ends up under the
            // source's parent and in the source's repository.
            destination.ParentLegacy = source.ParentLegacy;
            destination.ParentID = source.ParentID;
            destination.RepositoryID = source.RepositoryID;

            Connection portSourceEntry = null;
            // PortSource picks which entry supplies the port. UseSourcePort reads the source,
            // UseTemplatePort reads the destination itself, and UseDestinationPort leaves
            // portSourceEntry null, so port stays -1 and nothing below treats it as a port.
            switch (destination.Template.PortSource)
            {
                case TemplatePortSource.UseSourcePort:
                    portSourceEntry = source;
                    break;
                case TemplatePortSource.UseTemplatePort:
                    portSourceEntry = destination;
                    break;
            }

            int port = -1;

            if (portSourceEntry != null)
            {
                // A custom port wins over the host text. Variables are expanded first and the
                // result is parsed. If parsing fails, TryParse leaves port at 0, and both port
                // branches below ignore 0.
                if (!string.IsNullOrEmpty(portSourceEntry.CustomPort))
                {
                    Int32.TryParse(VariableManager.ReplaceVariables(engine, portSourceEntry.CustomPort, portSourceEntry, 0), out port);
                }
                else
                {
                    // With no custom port, the stored HostPort is the default, and a colon in
                    // HostFull overrides it with the text after the last colon. For "srv:3390" the
                    // port becomes 3390. For "srv:abc" TryParse sets 0, which the host steps below
                    // ignore.
                    port = portSourceEntry.HostPort;
                    if (portSourceEntry.HostFull.Contains(":"))
                    {
                        Int32.TryParse(portSourceEntry.HostFull.Substring(portSourceEntry.HostFull.LastIndexOf(':') + 1),
                            out port);
                    }
                }
            }

            if (applyPort)
            {
                // The source's HostPort is copied here, before the host step runs. When the host
                // step later finds a parsed port above 0, it overwrites HostPort with that port.
                destination.HostPort = source.HostPort;
            }

            //HOST
            if (applyHost)
            {
                destination.HostSourceMode = source.HostSourceMode;
                destination.HostConnectionID = source.HostConnectionID;
                // Host entries are read through their full host text and other types through the
                // bare Host, on both the source and the destination.
                string host = source.ConnectionType == ConnectionType.HostEntry ? source.HostFull : source.Host;
                string currentHost = destination.ConnectionType == ConnectionType.HostEntry
                    ? destination.HostFull
                    : destination.Host;

                //Use dynamic value
                if (currentHost != null)
                {
                    // The destination's current host text acts as a pattern. If it contains the
                    // host variable, the variable is replaced by the source host. A destination
                    // host made of that variable followed by ".corp", with source host "web1",
                    // gives "web1.corp".
                    if (currentHost.Contains(VariableManager.HostVariable))
                    {
                        host = currentHost.Replace(VariableManager.HostVariable, host);
                    }

                    if (currentHost.Contains(VariableManager.HostWithoutDomainVariable))
                    {
                        // The host without its domain is worked out from host as it stands here,
                        // after any host-variable replacement above.
                        var hostWithoutDomain = VariableManager.GetHostWithoutDomain(host);
                        host = currentHost.Replace(VariableManager.HostWithoutDomainVariable, hostWithoutDomain);
                    }

                    if (currentHost.Contains(VariableManager.RemoteManagementServerHostVariable))
                    {
                        // The source's remote management URL must parse as an absolute URI, and
                        // only its host part is used. A missing or relative URL gives an empty
                        // string, so the variable is replaced by nothing.
                        string hostnameResult =
                            Uri.TryCreate(source.MetaInformation.ServerRemoteManagementUrl, UriKind.Absolute,
                                out Uri serverUriResult)
                                ? serverUriResult.Host
                                : string.Empty;
                        host = currentHost.Replace(VariableManager.RemoteManagementServerHostVariable,
                            hostnameResult);
                    }
                }

                //HOST ENTRY DOESN'T USE THE PORT
                if (destination.ConnectionType == ConnectionType.HostEntry)
                {
                    destination.HostFull = host;
                }
                else
                {
                    if (destination.Template.PortSource == TemplatePortSource.UseDestinationPort)
                    {
                        // With UseDestinationPort only Host is assigned from the resolved host,
                        // and none of the port steps below run.
                        destination.Host = host;
                    }
                    else
                    {
                        // With applyPort and a port above 0, HostPort is set, and the port
                        // replaces everything after the last colon of HostFull or is appended with
                        // a colon. "old:3389" with port 3390 becomes "old:3390". Otherwise
                        // HostFull is first reset to the destination's Host.
                        if (applyPort && port > 0)
                        {
                            destination.HostPort = port;
                            if (destination.HostFull.Contains(":"))
                            {
                                destination.HostFull =
                                    destination.HostFull.Substring(0, destination.HostFull.LastIndexOf(":", StringComparison.Ordinal)) + ":" + port;
                            }
                            else
                            {
                                destination.HostFull = destination.HostFull + ":" + port;
                            }
                        }
                        else
                        {
                            destination.HostFull = destination.Host;
                        }

                        // HostFull is rebuilt as the resolved host plus the suffix from the last
                        // colon of the text just built. "old:3390" with host "web1" gives
                        // "web1:3390". With no colon, or an empty host, the result is the host
                        // alone.
                        destination.HostFull = host +
                                               (destination.HostFull.Contains(":") && !String.IsNullOrEmpty(host)
                                                   ? destination.HostFull.Substring(destination.HostFull.LastIndexOf(':'))
                                                   : String.Empty);
                    }
                }
            }
            else
            {
                //Use the destination host as template, so we still need to update the port if no host is used
                if (destination.ConnectionType != ConnectionType.HostEntry && applyPort && port > 0)
                {
                    destination.HostPort = port;
                }
            }

            // CREDENTIAL

            // if "use cred from template" is set to true, we don't update the credentials.
            if (!destination.Template.UseCredentialsFromTemplate)
            {
                // Any one of the three credential flags copies all the credential links: linked
                // entry, saved path, dynamic value, personal ID and vault search string. So the
                // destination follows the source's credential source even when only the user name
                // is applied.
                if (applyUsername || applyDomain || applyPassword)
                {
                    destination.CredentialConnectionID = source.CredentialConnectionID;
                    destination.CredentialConnectionSavedPath = source.CredentialConnectionSavedPath;
                    destination.CredentialDynamicValue = source.CredentialDynamicValue;
                    destination.PersonalConnectionID = source.PersonalConnectionID;
                    destination.CredentialPrivateVaultSearchString = source.CredentialPrivateVaultSearchString;
                }

                if (applyUsername) destination.HostUserName = source.HostUserName;
                if (applyDomain) destination.HostDomain = source.HostDomain;

                if (applyPassword)
                {
                    destination.HostPassword = source.HostPassword;
                    // One-time password settings go with the password flag and are assigned into
                    // the destination's OTP settings.
                    destination.OTP.Assign(source.OTP);
                }


                // The private key also depends on applyPassword. The key link fields are copied,
                // then the key is read from the settings block that the source type uses and
                // written into the block for the destination type. If either side's type has no
                // case, no key is copied. A credential-type source can supply a key, but no case
                // writes a key into a credential-type destination.
                if (applyPassword)
                {
                    DataPrivateKey privateKey = null;
                    destination.PrivateKeyConnectionID = source.PrivateKeyConnectionID;
                    destination.PrivateKeyDynamicDescription = source.PrivateKeyDynamicDescription;
                    destination.PrivateKeyDynamicValue = source.PrivateKeyDynamicValue;
                    destination.PrivateKeySearchString = source.PrivateKeySearchString;
                    switch (source.ConnectionType)
                    {
                        case ConnectionType.RindRdpTs:
                        case ConnectionType.RindSsh:
                        case ConnectionType.RindTs:
                            privateKey = source.Terminal.ToPrivateKey();
                            break;
                        case ConnectionType.FTPConfigured:
                        case ConnectionType.WinSCPSFTP:
                            privateKey = source.Ftp.ToPrivateKey();
                            break;
                        case ConnectionType.Putty:
                            privateKey = source.Putty.ToPrivateKey();
                            break;
                        case ConnectionType.WinSCPSSH:
                            privateKey = source.Scp.ToPrivateKey();
                            break;
                        case ConnectionType.VSphere:
                            privateKey = source.WebDav.ToPrivateKey();
                            break;
                        case ConnectionType.PrivateKey:
                            privateKey = source.Credentials.ToPrivateKey();
                            break;
                    }

                    if (privateKey != null)
                    {
                        switch (destination.ConnectionType)
                        {
                            case ConnectionType.RindRdpTs:
                            case ConnectionType.RindSsh:
                            case ConnectionType.RindTs:
                                destination.Terminal.SetPrivateKey(privateKey);
                                break;
                            case ConnectionType.FTPConfigured:
                            case ConnectionType.WinSCPSFTP:
                                destination.Ftp.SetPrivateKey(privateKey);
                                break;
                            case ConnectionType.Putty:
                                destination.Putty.SetPrivateKey(privateKey);
                                break;
                            case ConnectionType.WinSCPSSH:
                                destination.Scp.SetPrivateKey(privateKey);
                                break;
                            case ConnectionType.VSphere:
                                destination.WebDav.SetPrivateKey(privateKey);
                                break;
                        }
                    }
                }
            }


            if (applyDescription)
            {
                destination.Description = source.Description;
                destination.DescriptionRtf = source.DescriptionRtf;
                destination.DescriptionUrl = source.DescriptionUrl;
            }

            if (applyGroup)
            {
                destination.Group = source.Group;
                destination.GroupMain = source.GroupMain;
            }
            
            if (applyVPN)
            {
                // Only copied when asked, since applyVPN defaults to false. The source's VPN
                // settings are cloned onto the destination.
                destination.VPN = source.VPN.Clone();
            }

            // keepAlternateHost true takes the source's alternate host mode and list; false leaves
            // the destination's own.
            if (keepAlternateHost)
            {
                destination.AlternateHostMode = source.AlternateHostMode;
                destination.AlternateHosts = source.AlternateHosts;
            }

            // Both keyword strings are captured before MetaInformation may be replaced below.
            // Otherwise the clone from the source would wipe out the destination's keywords before
            // keepTags decides which set to keep.
            string destInfoKeyWords = destination.MetaInformation.Keywords,
                   sourceInfoKeywords = source.MetaInformation.Keywords;

            if (applyInformation)
            {
                destination.MetaInformation = source.MetaInformation.Clone();
            }
            else
            {
                // Without applyInformation the destination keeps its own information block, but
                // the password history and its safe flag still come from the source. A null
                // history list from the source leaves the destination's history array as it was.
                var sourcePasswordHistory = source.MetaInformation.ClonePasswordHistoryList();
                if (sourcePasswordHistory != null)
                {
                    destination.MetaInformation.PasswordHistory = sourcePasswordHistory.ToArray();
                }

                destination.MetaInformation.SafePasswordHistory = source.MetaInformation.SafePasswordHistory;
            }

            if (keepTags)
            {
                // Applied after the information step, so keepTags decides the keywords either way.
                // True gives the source's keywords and false restores the destination's, even when
                // the whole block was just copied from the source.
                destination.MetaInformation.Keywords = sourceInfoKeywords;
            }
            else
            {
                destination.MetaInformation.Keywords = destInfoKeyWords;
            }

            //imagename, image and md5
            if (applyCustomImage)
            {
                // The image data, image name, hash and custom image ID are copied together, and
                // only when applyCustomImage is set.
                destination.Image = source.Image;
                destination.ImageName = source.ImageName;
                destination.ImageMD5 = source.ImageMD5;
                destination.CustomImageID = source.CustomImageID;
            }

            // Document data is copied whatever the flags.
            destination.Document.Data = source.Document.Data;

            // The ID must stay the same
            destination.ID = source.ID;

            // With both flags cleared, the result no longer counts as a local or shared template.
            // For example, SaveTemplate would hand it to engine.SaveTemplate rather than to the
            // options list.
            destination.SharedTemplate = false;
            destination.LocalTemplate = false;
        }

        /// <summary>
        /// Returns true only when the engine supports sub-connections, the user may edit the entry,
        /// and the entry is not null, not a group, not already a sub-connection and not a playlist
        /// type. The checks run in that order and stop at the first failure.
        /// </summary>
        public static bool CanAddChild(ConnectionEngine engine, Connection connection)
        {
            if (!SubConnectionManager.IsSupported(engine))
            {
                return false;
            }

            if (!engine.Security.CanEdit(connection).Result)
            {
                return false;
            }

            if (connection == null || connection.ConnectionType == ConnectionType.Group ||
                                       connection.IsSubConnection ||
                                       ConnectionDefinitionManager.IsPlaylistType(connection, true))
            {
                return false;
            }

            return true;
        }

        public static bool CanEdit(ConnectionEngine engine)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // && binds tighter than ||, so the test reads local || (shared && Template_Edit
            // right). Support for local templates alone is enough to allow editing.
            return TemplateManager.IsLocalTemplateSupported(engine)
                   || TemplateManager.IsSharedTemplateSupported(engine) && engine.Role.HasAccess(SecurityRoleDataSourceRight.Template_Edit);
        }

        /// <summary>
        /// Wraps a single template into a new template group. Returns null for a null entry, a
        /// non-template, or something that is already a template group. Two clones are made: one
        /// becomes the group shell, keeps the template's repository, flags, creator, creation time
        /// and name, and is stamped with the current user and UTC time; the other becomes its only
        /// member.
        /// </summary>
        public static Connection ConvertToTemplateGroup(ConnectionEngine engine, Connection destinationTemplateGroup)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (destinationTemplateGroup == null)
            {
                return null;
            }

            if (!destinationTemplateGroup.IsTemplate)
            {
                return null;
            }

            if (destinationTemplateGroup.IsTemplateGroup)
            {
                return null;
            }

            var templateGroup = destinationTemplateGroup.Clone(true);

            templateGroup.ConnectionType = ConnectionType.TemplateGroup;
            templateGroup.RepositoryID = destinationTemplateGroup.RepositoryID;
            templateGroup.LocalTemplate = destinationTemplateGroup.LocalTemplate;
            templateGroup.SharedTemplate = destinationTemplateGroup.SharedTemplate;
            templateGroup.CreatedBy = destinationTemplateGroup.CreatedBy;
            templateGroup.CreationDateTime = destinationTemplateGroup.CreationDateTime;
            templateGroup.TemplateName = destinationTemplateGroup.TemplateName;
            templateGroup.UpdatedBy = engine.Context.User.FormatConnectionLogUser(engine.DataSourceSettings.ConnectionLogUserType);
            templateGroup.UpdateDateTime = DateTime.UtcNow;

            // The member is a second clone that takes the group's template flags. When it is a
            // group-type entry, its Group is set to its own name.
            destinationTemplateGroup = destinationTemplateGroup.Clone(false);
            destinationTemplateGroup.LocalTemplate = templateGroup.LocalTemplate;
            destinationTemplateGroup.SharedTemplate = templateGroup.SharedTemplate;

            if (ConnectionDefinitionManager.IsGroupType(destinationTemplateGroup))
            {
                destinationTemplateGroup.Group = destinationTemplateGroup.Name;
            }

            templateGroup.TemplateGroup = new Connection[] { destinationTemplateGroup };

            return templateGroup;
        }

        /// <summary>
        /// Returns the stored default for the type ID (and sub-template ID, if any), or builds one
        /// from type descriptors. allowNull lets a missing file give null. reset blanks the
        /// template name and gives the result a new ID; a null result is returned as is.
        /// </summary>
        public static Connection CreateDefaultTypeTemplate(ConnectionEngine engine, string defaultTemplateTypeId, string templateSubModeID, bool allowNull, string currentGroup, bool reset = false)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            Connection result = DoCreateDefaultTypeTemplate(engine, defaultTemplateTypeId, templateSubModeID, allowNull, currentGroup);

            if (reset && result != null)
            {
                result.TemplateName = string.Empty;
                Connection.ResetID(result);
            }

            return result;
        }

        public static Connection CreateDefaultTypeTemplate(ConnectionEngine engine, ConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup)
        {
            // The typed overloads turn an enum and sub type into a type ID through the matching
            // type manager. They pass no sub-template ID and always reset, so each result has a
            // new ID and no template name.
            return TemplateManager.CreateDefaultTypeTemplate(engine, ConnectionTypeManager.GetTypeID(connectionType, connectionSubType), null, allowNull, currentGroup, true);
        }

        public static Connection CreateDefaultTypeTemplate(ConnectionEngine engine, GroupConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup)
        {
            return TemplateManager.CreateDefaultTypeTemplate(engine, GroupConnectionTypeManager.GetTypeID(connectionType, connectionSubType), null, allowNull, currentGroup, true);
        }

        public static Connection CreateDefaultTypeTemplate(ConnectionEngine engine, DataEntryConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup)
        {
            return TemplateManager.CreateDefaultTypeTemplate(engine, DataEntryConnectionTypeManager.GetTypeID(connectionType, connectionSubType), null, allowNull, currentGroup, true);
        }

        public static Connection CreateDefaultTypeTemplate(ConnectionEngine engine, CredentialResolverConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup)
        {
            return TemplateManager.CreateDefaultTypeTemplate(engine, CredentialTypeManager.GetTypeID(connectionType, connectionSubType), null, allowNull, currentGroup, true);
        }

        public static Connection CreateDefaultTypeTemplate(ConnectionEngine engine, ContactConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup)
        {
            return TemplateManager.CreateDefaultTypeTemplate(engine, ContactTypeManager.GetTypeID(connectionType, connectionSubType), null, allowNull, currentGroup, true);
        }

        public static Connection CreateDefaultTypeTemplate(ConnectionEngine engine, DocumentConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup)
        {
            return TemplateManager.CreateDefaultTypeTemplate(engine, DocumentTypeManager.GetTypeID(connectionType, connectionSubType), null, allowNull, currentGroup, true);
        }

        /// <summary>
        /// If the ID is null or matches no template, allowEmpty true gives null and false gives a
        /// fresh instance of defaultType, RDPConfigured unless another type is passed. The template
        /// is looked up without template-group members.
        /// </summary>
        public static Connection CreateFromTemplate(ConnectionEngine engine, string id, bool allowEmpty = true,
            ConnectionType defaultType = ConnectionType.RDPConfigured)
        {
            var template = FindTemplate(engine, id);
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (template == null)
            {
                if (!allowEmpty)
                {
                    return ConnectionManager.CreateConnectionInstance(engine, defaultType, true, true);
                }

                return null;
            }

            // Accepted only when the copied members are exactly one top-level non-group entry plus
            // any sub-connections. The sub-connections are detached and added under that entry,
            // which is then initialized and returned. Any other shape, such as two top-level
            // entries or a group member, throws.
            if (FailOnTemplateGroup && template.IsTemplateGroup)
            {
                var templateGroupConnections = template.TemplateGroup.Select(c => c.Copy(null)).ToArray();

                var topLevelConnections = templateGroupConnections.Where(c => !c.IsSubConnection && c.ConnectionType != ConnectionType.Group).ToArray();

                var subConnections = templateGroupConnections.Where(c => c.IsSubConnection).ToArray();

                if (!templateGroupConnections.Except(topLevelConnections).Except(subConnections).Any() && topLevelConnections.Length == 1)
                {
                    var parent = topLevelConnections.First();
                    subConnections.ForEach(s =>
                    {
                        s.ParentID = null;
                        parent.AddChild(s);
                    });

                    TemplateManager.InitializeTemplateInstance(engine, parent);

                    return parent;
                }
                else
                {
                    throw new NotImplementedException("Template Groups have been temporarily disabled.");
                }
            }

            // Every other template, including a template group when FailOnTemplateGroup is false,
            // is copied and initialized. InitializeTemplateInstance resets IDs by default.
            var connection = template.Copy(null);

            TemplateManager.InitializeTemplateInstance(engine, connection);

            return connection;
        }

        /// <summary>
        /// Steps in order: if policy disables the entry, a placeholder is returned; then the data
        /// source copy, when it is supported and present; then the local file. With allowNull true
        /// every failing step returns null. Otherwise it returns a placeholder Credentials entry
        /// with the my-default name and the Admin role override, so with allowNull false the method
        /// always yields an entry.
        /// </summary>
        public static Connection CreateMyPersonalCredentials(ConnectionEngine engine, bool allowNull = false)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (PolicyManager.Policy.DisableMyPersonalCredentials)
            {
                if (allowNull) return null;
                var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Credentials);
                connection.Security.RoleOverride = SecurityRoleOverride.Admin;
                connection.Name = BusinessResources.CredentialSourceMode_MyDefault;
                return connection;
            }

            if (engine?.DataSource.SupportMyCredentialsStoredInDatabase == true)
            {
                var storedCredentials = engine.DataSource.GetMyPersonalCredentials();
                if (storedCredentials != null)
                {
                    // An entry from the data source is returned as stored. The name and role
                    // override that are forced on file loads below are not applied here.
                    return storedCredentials;
                }
            }

            var filename = TemplateManager.GetMyPersonalCredentialsFileName();

            // A missing file with allowNull true opens the editor first. EditMyPersonalCredentials
            // calls back into this method with allowNull false and writes the file only when the
            // user saves, so the existence check that follows catches a cancelled edit and returns
            // null.
            if (!File.Exists(filename) && allowNull)
            {
                TemplateManager.EditMyPersonalCredentials(engine);
            }

            if (!File.Exists(filename))
            {
                if (allowNull) return null;
                var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Credentials);
                connection.Security.RoleOverride = SecurityRoleOverride.Admin;
                connection.Name = BusinessResources.CredentialSourceMode_MyDefault;
                return connection;
            }
            else
            {
                // The file text is first decrypted with the application master key. An empty
                // result keeps the raw text. If that decrypt throws the crypto exception,
                // ImportExportHelper.Unprotect is tried with the base64 master key. A failure
                // there is logged, and the method falls back to null or the placeholder.
                var content = File.ReadAllText(filename);
                try
                {
                    var decryptedText = Cryptography.Managed.DecryptWithKeyAsUtf8String(content, UnsafeAdvancedEncryptionManager.Masterkey);
                    if (!string.IsNullOrEmpty(decryptedText))
                    {
                        content = decryptedText;
                    }
                }
                catch (DaldevelCryptoException)
                {
                    try
                    {
                        var unprotectResult = ImportExportHelper.Unprotect(content, Cryptography.Utils.EncodeToBase64String(UnsafeAdvancedEncryptionManager.Masterkey));
                        if (unprotectResult != null)
                        {
                            var deprecatedDecryptedText = unprotectResult.Data;
                            if (!string.IsNullOrEmpty(deprecatedDecryptedText))
                            {
                                content = deprecatedDecryptedText;
                            }
                        }
                    }
                    catch (DaldevelCryptoException e)
                    {
                        LogManager.LogSilentErrorWithoutErrorHandling(e);
                        if (allowNull) return null;
                        var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Credentials);
                        connection.Security.RoleOverride = SecurityRoleOverride.Admin;
                        connection.Name = BusinessResources.CredentialSourceMode_MyDefault;
                        return connection;
                    }
                }

                Connection[] templates = null;
                try
                {
                    // Deserialization errors are logged and handled like an empty file.
                    templates = SerializationManager.LoadObjectFromString(content, typeof(Connection[]))
                        as Connection[];
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentErrorWithoutErrorHandling(ex);
                }

                // Only the first entry counts. In a non-enterprise data source, an entry whose
                // type descriptor is excluded from the free edition is refused as if the file were
                // empty.
                if (templates == null || templates.Length == 0 || (!DataSourceManager.IsEnterpriseDataSource(engine) && ConnectionTypeManager.GetDescriptor(engine, templates[0]).IsExcludedFromFree))
                {
                    if (allowNull) return null;
                    var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Credentials);
                    connection.Security.RoleOverride = SecurityRoleOverride.Admin;
                    connection.Name = BusinessResources.CredentialSourceMode_MyDefault;
                    return connection;
                }


                // When migration changes the loaded entry, it is written back at once.
                // SaveMyPersonalCredentialTypeTemplate stores it in the data source when supported
                // and rewrites the file.
                var migrated = MigrationConnectionManager.MigrateMyPersonnalCredentials(engine, templates[0]);

                if (migrated)
                {
                    TemplateManager.SaveMyPersonalCredentialTypeTemplate(engine, templates[0]);
                }

                // The name and Admin role override are forced on every file load, whatever the
                // file held.
                templates[0].Name = BusinessResources.CredentialSourceMode_MyDefault;
                templates[0].Security.RoleOverride = SecurityRoleOverride.Admin;

                return templates[0];
            }
        }

        /// <summary>
        /// Follows the same order and decryption as CreateMyPersonalCredentials, with two
        /// differences: a missing file never opens the editor, and no migration runs. Every
        /// placeholder is a Credentials entry with the private-key credential type and the default
        /// private key name.
        /// </summary>
        public static Connection CreateMyPersonalPrivateKey(ConnectionEngine engine, bool allowNull = false)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (PolicyManager.Policy.DisableMyPersonalPrivateKey)
            {
                if (allowNull) return null;
                var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Credentials);
                connection.Credentials.CredentialType = CredentialResolverConnectionType.PasswordUserSmartCardSsh;
                connection.Name = BusinessResources.CreateMyDefaultPrivateKey_MyDefaultPrivateKey;
                connection.Security.RoleOverride = SecurityRoleOverride.Admin;
                return connection;
            }

            if (engine.DataSource.SupportMyCredentialsStoredInDatabase)
            {
                var storedPrivateKey = engine.DataSource.GetMyPersonalPrivateKey();
                if (storedPrivateKey != null)
                {
                    return storedPrivateKey;
                }
            }

            var filename = TemplateManager.GetMyPersonalPrivateKeyFileName();

            if (!File.Exists(filename))
            {
                if (allowNull) return null;
                var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Credentials);
                connection.Credentials.CredentialType = CredentialResolverConnectionType.PasswordUserSmartCardSsh;
                connection.Name = BusinessResources.CreateMyDefaultPrivateKey_MyDefaultPrivateKey;
                connection.Security.RoleOverride = SecurityRoleOverride.Admin;
                return connection;
            }
            else
            {
                var content = File.ReadAllText(filename);

                try
                {
                    var decryptedText = Cryptography.Managed.DecryptWithKeyAsUtf8String(content, UnsafeAdvancedEncryptionManager.Masterkey);
                    if (!string.IsNullOrEmpty(decryptedText))
                    {
                        content = decryptedText;
                    }
                }
                catch (DaldevelCryptoException)
                {
                    try
                    {
                        var unprotectResult = ImportExportHelper.Unprotect(content, Cryptography.Utils.EncodeToBase64String(UnsafeAdvancedEncryptionManager.Masterkey));
                        if (unprotectResult != null)
                        {
                            var deprecatedDecryptedText = unprotectResult.Data;
                            if (!string.IsNullOrEmpty(deprecatedDecryptedText))
                            {
                                content = deprecatedDecryptedText;
                            }
                        }
                    }
                    catch (DaldevelCryptoException e)
                    {
                        LogManager.LogSilentErrorWithoutErrorHandling(e);
                        if (allowNull) return null;
                        var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Credentials);
                        connection.Credentials.CredentialType = CredentialResolverConnectionType.PasswordUserSmartCardSsh;
                        connection.Name = BusinessResources.CreateMyDefaultPrivateKey_MyDefaultPrivateKey;
                        connection.Security.RoleOverride = SecurityRoleOverride.Admin;
                        return connection;
                    }
                }

                Connection[] templates = null;
                try
                {
                    templates = SerializationManager.LoadObjectFromString(content, typeof(Connection[]))
                        as Connection[];
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentErrorWithoutErrorHandling(ex);
                }

                // The same first-entry and free-edition checks as for the credentials file. A
                // rejected entry gives null or the private-key placeholder.
                if (templates == null || templates.Length == 0 || (!DataSourceManager.IsEnterpriseDataSource(engine) && ConnectionTypeManager.GetDescriptor(engine, templates[0]).IsExcludedFromFree))
                {
                    if (allowNull) return null;
                    var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Credentials);
                    connection.Credentials.CredentialType = CredentialResolverConnectionType.PasswordUserSmartCardSsh;
                    connection.Name = BusinessResources.CreateMyDefaultPrivateKey_MyDefaultPrivateKey;
                    connection.Security.RoleOverride = SecurityRoleOverride.Admin;
                    return connection;
                }

                templates[0].Name = BusinessResources.CreateMyDefaultPrivateKey_MyDefaultPrivateKey;
                templates[0].Security.RoleOverride = SecurityRoleOverride.Admin;

                return templates[0];
            }
        }

        /// <summary>
        /// Matches CreateMyPersonalCredentials step for step, including opening the editor for a
        /// missing file when allowNull is true. It uses the privileged account file and name and
        /// has no migration step.
        /// </summary>
        public static Connection CreateMyPrivilegedAccount(ConnectionEngine engine, bool allowNull = false)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (PolicyManager.Policy.DisableMyPrivilegedAccount)
            {
                if (allowNull) return null;
                var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Credentials);
                connection.Security.RoleOverride = SecurityRoleOverride.Admin;
                connection.Name = BusinessResources.CredentialSourceMode_PrivilegedAccount;
                return connection;
            }

            if (engine?.DataSource.SupportMyCredentialsStoredInDatabase == true)
            {
                var privilegedAccount = engine.DataSource.GetMyPrivilegedAccount();
                if (privilegedAccount != null)
                {
                    return privilegedAccount;
                }
            }

            var filename = TemplateManager.GetMyPrivilegedAccountFileName();

            if (!File.Exists(filename) && allowNull)
            {
                // The policy case has already returned above, so EditMyPrivilegedAccount's own
                // policy refusal cannot trigger here, and the editor opens.
                TemplateManager.EditMyPrivilegedAccount(engine);
            }

            if (!File.Exists(filename))
            {
                if (allowNull) return null;
                var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Credentials);
                connection.Security.RoleOverride = SecurityRoleOverride.Admin;
                connection.Name = BusinessResources.CredentialSourceMode_PrivilegedAccount;
                return connection;
            }
            else
            {
                // The same two-step decryption as the credentials file: the master key first, then
                // Unprotect. Both failing gives null or the placeholder.
                var content = File.ReadAllText(filename);
                try
                {
                    var decryptedText = Cryptography.Managed.DecryptWithKeyAsUtf8String(content, UnsafeAdvancedEncryptionManager.Masterkey);
                    if (!string.IsNullOrEmpty(decryptedText))
                    {
                        content = decryptedText;
                    }
                }
                catch (DaldevelCryptoException)
                {
                    try
                    {
                        var unprotectResult = ImportExportHelper.Unprotect(content, Cryptography.Utils.EncodeToBase64String(UnsafeAdvancedEncryptionManager.Masterkey));
                        if (unprotectResult != null)
                        {
                            var deprecatedDecryptedText = unprotectResult.Data;
                            if (!string.IsNullOrEmpty(deprecatedDecryptedText))
                            {
                                content = deprecatedDecryptedText;
                            }
                        }
                    }
                    catch (DaldevelCryptoException e)
                    {
                        LogManager.LogSilentErrorWithoutErrorHandling(e);
                        if (allowNull) return null;
                        var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Credentials);
                        connection.Security.RoleOverride = SecurityRoleOverride.Admin;
                        connection.Name = BusinessResources.CredentialSourceMode_PrivilegedAccount;
                        return connection;
                    }
                }

                Connection[] templates = null;
                try
                {
                    templates = SerializationManager.LoadObjectFromString(content, typeof(Connection[]))
                        as Connection[];
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentErrorWithoutErrorHandling(ex);
                }

                if (templates == null || templates.Length == 0 || (!DataSourceManager.IsEnterpriseDataSource(engine) && ConnectionTypeManager.GetDescriptor(engine, templates[0]).IsExcludedFromFree))
                {
                    if (allowNull) return null;
                    var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Credentials);
                    connection.Security.RoleOverride = SecurityRoleOverride.Admin;
                    connection.Name = BusinessResources.CredentialSourceMode_PrivilegedAccount;
                    return connection;
                }

                templates[0].Name = BusinessResources.CredentialSourceMode_PrivilegedAccount;
                templates[0].Security.RoleOverride = SecurityRoleOverride.Admin;

                return templates[0];
            }
        }

        /// <summary>
        /// A null entry is ignored. The engine is passed by ref to GetTemplateEngine, and the
        /// engine it leaves in the variable is the one that deletes the template.
        /// </summary>
        public static void DeleteSharedTemplate(ConnectionEngine engine, Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (connection == null)
            {
                return;
            }

            engine.GetTemplateEngine(ref engine);
            engine.DeleteTemplate(connection);
        }

        /// <summary>
        /// The ID text is turned into a Guid with ToGuid and compared with each local template's
        /// ID; an empty ID gives null. Without includeTemplateGroupChildren only top-level
        /// templates are searched.
        /// </summary>
        public static Connection FindLocalTemplate(string id, bool includeTemplateGroupChildren = false)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            var localTemplates = new List<Connection>(LocalTemplates);
            var guid = id.ToGuid();
            
            if (!includeTemplateGroupChildren)
            {
                return localTemplates
                    .FirstOrDefault(t => t.ID == guid);
            }

            // The loop walks down from the last original index, so members appended at the end are
            // never visited. Nested groups are therefore searched only one level deep. Top-level
            // templates stay first in the list, so they win over a member with the same ID.
            for (int i = localTemplates.Count - 1; i >= 0; i--)
            {
                if (!localTemplates[i].TemplateGroup.IsNullOrEmpty())
                {
                    localTemplates.AddRange(localTemplates[i].TemplateGroup);
                }
            }

            return localTemplates
                .FirstOrDefault(t => t.ID == guid);
        }

        /// <summary>
        /// Case-insensitive ordinal match on TemplateName. The first match in options order wins,
        /// and an empty name gives null.
        /// </summary>
        public static Connection FindLocalTemplateByName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            return LocalTemplates.FirstOrDefault(t => string.Equals(t.TemplateName, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Text that is not a valid GUID gives null, and so does empty text.
        /// </summary>
        public static Connection FindSharedTemplate(ConnectionEngine engine, string id, bool includeTemplateGroupChildren = false)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            if (!Guid.TryParse(id, out Guid guid))
            {
                return null;
            }

            return FindSharedTemplate(engine, guid, includeTemplateGroupChildren);  
        }
        
        /// <summary>
        /// Guid.Empty gives null before the engine is touched. Template-group members are added one
        /// level deep, exactly as in FindLocalTemplate.
        /// </summary>
        public static Connection FindSharedTemplate(ConnectionEngine engine, Guid id, bool includeTemplateGroupChildren = false)
        {
            if (id == Guid.Empty)
            {
                return null;
            }

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            var sharedTemplates = new List<Connection>(SharedTemplates(engine));
            
            if (!includeTemplateGroupChildren)
            {
                return sharedTemplates
                    .FirstOrDefault(t => t.ID == id);
            }

            for (int i = sharedTemplates.Count - 1; i >= 0; i--)
            {
                if (!sharedTemplates[i].TemplateGroup.IsNullOrEmpty())
                {
                    sharedTemplates.AddRange(sharedTemplates[i].TemplateGroup);
                }
            }

            return sharedTemplates
                .FirstOrDefault(t => t.ID == id);  
        }

        /// <summary>
        /// The same case-insensitive name match as for local templates, run over the global
        /// engine's shared templates.
        /// </summary>
        public static Connection FindSharedTemplateByName(ConnectionEngine engine, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            return SharedTemplates(engine)
                .FirstOrDefault(t => string.Equals(t.TemplateName, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// When both a local and a shared template have the ID, the local one is returned.
        /// </summary>
        public static Connection FindTemplate(ConnectionEngine engine, string id, bool includeTemplateGroupChildren = false)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            return FindLocalTemplate(id, includeTemplateGroupChildren) ??
                   FindSharedTemplate(engine, id, includeTemplateGroupChildren);
        }

        /// <summary>
        /// GUID-shaped text is treated as an ID, local first. Any other name is looked up in shared
        /// templates first and then local ones, the reverse of the ID order.
        /// </summary>
        public static Connection FindTemplateByName(ConnectionEngine engine, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            if (name.IsGuid())
            {
                return FindTemplate(engine, name);
            }

            return FindSharedTemplateByName(engine, name) ?? FindLocalTemplateByName(name);
        }
        
        /// <summary>
        /// Only shared templates the user may view, that are flagged for the add list and whose
        /// type matches the mask.
        /// </summary>
        public static Connection[] GetAddTemplates(ConnectionEngine engine, Connection mask)
        {
            return GetTemplatesWithPermission(engine, SecurityRoleRight.View, true)
                .Where(t => (t.Template.UseInAdd && t.IsTypeMatch(mask))).ToArray();
        }

        /// <summary>
        /// Falls back from TemplateName to Name to the default template label. A null entry gives
        /// an empty string.
        /// </summary>
        public static string GetTemplateName(Connection connection)
        {
            if (connection == null)
            {
                return string.Empty;
            }

            var name = connection.TemplateName;
            if (!string.IsNullOrEmpty(name))
            {
                return name;
            }

            if (!string.IsNullOrEmpty(connection.Name))
            {
                return connection.Name;
            }

            return UIResources.lblDefaultTemplate;
        }

        /// <summary>
        /// Administrators get the full sorted list unfiltered. Other users get a new list in the
        /// same order, holding only the templates that pass the permission check below for the
        /// requested right.
        /// </summary>
        public static SortableBindingList<Connection> GetTemplatesWithPermission(ConnectionEngine engine, SecurityRoleRight right, bool sharedOnly = false)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            var templates = Templates(engine, sharedOnly);

            if (engine.Context.IsAdministrator)
            {
                return templates;
            }

            var visibleTemplates = new SortableBindingList<Connection>();

            foreach (var template in templates)
            {
                var permission = template.Template.GetPermissions(right);
                // Custom overrides need one of the listed roles. None overrides are shown to
                // everyone, and any other override value, Admin among them, hides the template.
                switch (permission.Override)
                {
                    case SecurityRoleOverride.Custom:
                        if (engine.Context.Role.UserHasRole(permission.Roles, engine.Context.UserInfoID,
                            engine.Context.User.CurrentLoggedUserName))
                        {
                            visibleTemplates.Add(template);
                        }

                        break;
                    case SecurityRoleOverride.None:
                        visibleTemplates.Add(template);
                        break;
                }
            }

            return visibleTemplates;
        }

        /// <summary>
        /// Only checks that the file exists; the file is not read or validated.
        /// </summary>
        public static bool HasDefaultTypeTemplate(string defaultTemplateTypeId, string subTemplateId)
        {
            return File.Exists(GetDefaultTypeTemplateFileName(defaultTemplateTypeId, subTemplateId));
        }

        /// <summary>
        /// Turns a copied template into an ordinary entry. Source IDs are stamped and IDs reset
        /// unless resetId is false. Both template flags are cleared. The entry is bound to the
        /// engine's repository and made private exactly when the engine is a user engine. Its
        /// password history is cleared, so none is carried over from the template.
        /// </summary>
        public static void InitializeTemplateInstance(ConnectionEngine engine, Connection connection, bool resetId = true)
        {
            if (connection == null)
            {
                return;
            }

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            SetTemplateSourceID(connection, resetId);
            connection.SharedTemplate = false;
            connection.LocalTemplate = false;
            connection.RepositoryID = engine.RepositoryID;
            connection.IsPrivate = engine.IsUser;
            
            connection.ClearPasswordHistory();
        }

        /// <summary>
        /// No data source gives false. Non-enterprise data sources and the three hub types always
        /// allow local templates. Other enterprise sources follow AllowLocalTemplates, and a
        /// missing context or settings object counts as false.
        /// </summary>
        public static bool IsLocalTemplateSupported(ConnectionEngine engine)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            var dataSource = engine.DataSource;
            if (dataSource == null)
            {
                return false;
            }

            if (!DataSourceManager.IsEnterpriseDataSource(engine))
            {
                return true;
            }

            if (dataSource.DataSourceType == DataSourceType.HubFrontend ||
                dataSource.DataSourceType == DataSourceType.HubPersonal ||
                dataSource.DataSourceType == DataSourceType.HubClient)
            {
                return true;
            }

            return dataSource.Context?.DataSourceSettings?.AllowLocalTemplates == true;
        }

        /// <summary>
        /// SQLite and personal hub sources always allow shared templates. A non-enterprise global
        /// engine that already has templates gives false. Otherwise both the data source's
        /// capability and the AllowSharedTemplates setting must be true.
        /// </summary>
        public static bool IsSharedTemplateSupported(ConnectionEngine engine)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (engine.DataSource == null)
            {
                return false;
            }

            if (engine.DataSource.IsSQLite || engine.DataSource.IsHubPersonal)
            {
                return true;
            }

            if (!DataSourceManager.IsEnterpriseDataSource(engine) && engine.IsGlobal && engine.HasTemplates)
            {
                return false;
            }

            return engine.DataSource.IsSharedTemplateSupported && engine.DataSourceSettings.AllowSharedTemplates;
        }

        /// <summary>
        /// A null entry is ignored; otherwise the shared engine adds the template.
        /// </summary>
        public static void LegacyAddTemplate(ConnectionEngine engine, Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            engine.SharedEngine.LegacyAddTemplate(connection);
        }

        /// <summary>
        /// Re-encrypts the three personal files from oldMasterKey to newMasterKey. A null old key
        /// takes each file's text as it is. Otherwise each file is decrypted with the old key, and
        /// Unprotect with the current master key is tried if that throws. A null new key writes the
        /// decrypted text back.
        /// </summary>
        public static void RekeyMyPersonnalFiles(byte[] oldMasterKey, byte[] newMasterKey)
        {
            string myDefaultCredentialsContent = null;
            string myPersonalPrivateKeyContent = null;
            string myPrivilegedAccountContent = null;

            string storedMyDefaultCredentialsContent = null;
            string storedMyPersonalPrivateKeyContent = null;
            string storedMyPrivilegedAccountContent = null;

            if (File.Exists(TemplateManager.GetMyPersonalCredentialsFileName()))
            {
                myDefaultCredentialsContent = File.ReadAllText(TemplateManager.GetMyPersonalCredentialsFileName());
            }
            if (File.Exists(TemplateManager.GetMyPersonalPrivateKeyFileName()))
            {
                myPersonalPrivateKeyContent = File.ReadAllText(TemplateManager.GetMyPersonalPrivateKeyFileName());
            }
            if (File.Exists(TemplateManager.GetMyPrivilegedAccountFileName()))
            {
                myPrivilegedAccountContent = File.ReadAllText(TemplateManager.GetMyPrivilegedAccountFileName());
            }
            
            if (oldMasterKey != null)
            {
                if (!string.IsNullOrEmpty(myDefaultCredentialsContent))
                {
                    // The raw text is set first, so if both decrypt attempts fail the content
                    // stays as it was instead of becoming null.
                    storedMyDefaultCredentialsContent = myDefaultCredentialsContent;
                    try
                    {
                        storedMyDefaultCredentialsContent = Cryptography.Managed.DecryptWithKeyAsUtf8String(myDefaultCredentialsContent, oldMasterKey);
                    }
                    catch (DaldevelCryptoException)
                    {
                        try
                        {
                            storedMyDefaultCredentialsContent = ImportExportHelper.Unprotect(myDefaultCredentialsContent, Cryptography.Utils.EncodeToBase64String(UnsafeAdvancedEncryptionManager.Masterkey))?.Data ?? storedMyDefaultCredentialsContent;
                        }
                        catch (DaldevelCryptoException daldevelCryptoException)
                        {
                            LogManager.LogDebug(daldevelCryptoException);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(myPersonalPrivateKeyContent))
                {
                    storedMyPersonalPrivateKeyContent = myPersonalPrivateKeyContent;
                    try
                    {
                        storedMyPersonalPrivateKeyContent = Cryptography.Managed.DecryptWithKeyAsUtf8String(myPersonalPrivateKeyContent, oldMasterKey);
                    }
                    catch (DaldevelCryptoException)
                    {
                        try
                        {
                            storedMyPersonalPrivateKeyContent = ImportExportHelper.Unprotect(myPersonalPrivateKeyContent, Cryptography.Utils.EncodeToBase64String(UnsafeAdvancedEncryptionManager.Masterkey))?.Data ?? storedMyPersonalPrivateKeyContent;
                        }
                        catch (DaldevelCryptoException daldevelCryptoException)
                        {
                            LogManager.LogDebug(daldevelCryptoException);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(myPrivilegedAccountContent))
                {
                    storedMyPrivilegedAccountContent = myPrivilegedAccountContent;
                    try
                    {
                        storedMyPrivilegedAccountContent = Cryptography.Managed.DecryptWithKeyAsUtf8String(myPrivilegedAccountContent, oldMasterKey);
                    }
                    catch (DaldevelCryptoException)
                    {
                        try
                        {
                            storedMyPrivilegedAccountContent = ImportExportHelper.Unprotect(myPrivilegedAccountContent, Cryptography.Utils.EncodeToBase64String(UnsafeAdvancedEncryptionManager.Masterkey))?.Data ?? storedMyPrivilegedAccountContent;
                        }
                        catch (DaldevelCryptoException daldevelCryptoException)
                        {
                            LogManager.LogDebug(daldevelCryptoException);
                        }
                    }
                }
            }
            else
            {
                // With no old key, each file's text is carried over unchanged to the encryption
                // step.
                storedMyDefaultCredentialsContent = myDefaultCredentialsContent;
                storedMyPersonalPrivateKeyContent = myPersonalPrivateKeyContent;
                storedMyPrivilegedAccountContent = myPrivilegedAccountContent;
            }

            // Each non-empty text is encrypted with the new key as base64. An encryption failure
            // is logged at debug level and leaves the text from the previous step.
            if (newMasterKey != null)
            {
                if (!string.IsNullOrEmpty(storedMyDefaultCredentialsContent))
                {
                    try
                    {
                        storedMyDefaultCredentialsContent = Cryptography.Managed.EncryptWithKeyAsBase64String(storedMyDefaultCredentialsContent, newMasterKey);
                    }
                    catch (DaldevelCryptoException e)
                    {
                        LogManager.LogDebug(e);
                    }
                }

                if (!string.IsNullOrEmpty(storedMyPersonalPrivateKeyContent))
                {
                    try
                    {
                        storedMyPersonalPrivateKeyContent = Cryptography.Managed.EncryptWithKeyAsBase64String(storedMyPersonalPrivateKeyContent, newMasterKey);
                    }
                    catch (DaldevelCryptoException e)
                    {
                        LogManager.LogDebug(e);
                    }
                }

                if (!string.IsNullOrEmpty(storedMyPrivilegedAccountContent))
                {
                    try
                    {
                        storedMyPrivilegedAccountContent = Cryptography.Managed.EncryptWithKeyAsBase64String(storedMyPrivilegedAccountContent, newMasterKey);
                    }
                    catch (DaldevelCryptoException e)
                    {
                        LogManager.LogDebug(e);
                    }
                }
            }

            // The test uses the content as read, so an existing empty file is rewritten as empty
            // and a missing file is never created.
            if (myDefaultCredentialsContent != null)
            {
                File.WriteAllText(TemplateManager.GetMyPersonalCredentialsFileName(), storedMyDefaultCredentialsContent);
            }

            if (myPersonalPrivateKeyContent != null)
            {
                File.WriteAllText(TemplateManager.GetMyPersonalPrivateKeyFileName(), storedMyPersonalPrivateKeyContent);
            }

            if (myPrivilegedAccountContent != null)
            {
                File.WriteAllText(TemplateManager.GetMyPrivilegedAccountFileName(), storedMyPrivilegedAccountContent);
            }
        }

        /// <summary>
        /// The local template with the entry's ID is removed, so a copy of it removes it too. The
        /// options are saved only when the template was actually removed and save is true.
        /// </summary>
        public static void RemoveLocalTemplate(Connection connection, bool save = true)
        {
            if (connection == null)
            {
                return;
            }

            if (OptionManager.Options.Templates.RemoveAll(t => t.ID == connection.ID) > 0 && save)
            {
                OptionManager.SaveOptions();
            }
        }

        /// <summary>
        /// Deletes only the file named without a sub-template part. Files that include a
        /// sub-template ID are left in place, and a missing file is a no-op.
        /// </summary>
        public static void ResetDefaultTypeTemplate(string defaultTemplateTypeId)
        {
            var fileName = GetDefaultTypeTemplateFileName(defaultTemplateTypeId, null);
            if (!File.Exists(fileName))
            {
                return;
            }

            File.Delete(fileName);
        }

        /// <summary>
        /// CreateMyPersonalCredentials runs with allowNull false, so a placeholder stands in for a
        /// missing entry and the result is never null. The resolver gets that entry as both of its
        /// first two arguments and resolves against the local repository.
        /// </summary>
        public static CredentialMyPersonalCredentialResolver ResolveMyDefaultCredentials(ConnectionEngine engine, CredentialResolveParameters credentialResolveParameters = null)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            var myCredentials = TemplateManager.CreateMyPersonalCredentials(engine);
            var resolver = new CredentialMyPersonalCredentialResolver(engine, myCredentials.Credentials);

            resolver.Execute(myCredentials, myCredentials, CredentialRepositoryDestination.Local, credentialResolveParameters);

            return resolver;
        }

        /// <summary>
        /// Same as ResolveMyDefaultCredentials, but for the privileged account entry and its
        /// resolver type.
        /// </summary>
        public static CredentialMyPrivilegedAccountResolver ResolveMyPrivilegedAccount(ConnectionEngine engine, CredentialResolveParameters credentialResolveParameters = null)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            var myCredentials = TemplateManager.CreateMyPrivilegedAccount(engine);
            var resolver = new CredentialMyPrivilegedAccountResolver(engine, myCredentials.Credentials);

            resolver.Execute(myCredentials, myCredentials, CredentialRepositoryDestination.Local, credentialResolveParameters);

            return resolver;
        }

        /// <summary>
        /// A null engine falls back to EngineCurrencyManager.DataSourceEngine. The entry goes to
        /// the data source when supported, and is always exported to the credentials file as well,
        /// with credentials included and no attachments, documentation or related entries.
        /// </summary>
        public static void SaveMyPersonalCredentialTypeTemplate(ConnectionEngine engine, Connection connection)
        {
            if (engine == null)
            {
                engine = EngineCurrencyManager.DataSourceEngine;
            }
            if (engine.DataSource.SupportMyCredentialsStoredInDatabase)
            {
                engine.DataSource.SaveMyPersonalCredentials(connection);
            }

            var templates = new[] { connection };

            SecureString masterKey = null;
            // The file is protected with the base64 master key only when a master key exists and
            // the application password encryption option is on; otherwise MasterKey stays null.
            if (UnsafeAdvancedEncryptionManager.Masterkey != null && OptionManager.Options.ApplicationPasswordEncrypt)
            {
                masterKey = Cryptography.Utils.EncodeToBase64String(UnsafeAdvancedEncryptionManager.Masterkey).ToSecureString();
            }
            var exportOptions = new ConnectionExportSettings
            {
                IncludeCredentials = true,
                IncludeAttachments = false,
                IncludeDocumentation = false,
                IncludeRelated = false,
                MasterKey = masterKey,
                Version = RDMExportVersion.V11
            };

            ImportExportManager.ExportToRDMFile(engine, GetMyPersonalCredentialsFileName(), templates, exportOptions, false);
        }

        /// <summary>
        /// Same as SaveMyPersonalCredentialTypeTemplate, but for the privileged account data source
        /// slot and file, and a null engine is not replaced.
        /// </summary>
        public static void SaveMyPrivilegedAccountTypeTemplate(ConnectionEngine engine, Connection connection)
        {
            if (engine.DataSource.SupportMyCredentialsStoredInDatabase)
            {
                engine.DataSource.SaveMyPrivilegedAccount(connection);
            }

            var templates = new[] { connection };

            SecureString masterKey = null;
            if (UnsafeAdvancedEncryptionManager.Masterkey != null && OptionManager.Options.ApplicationPasswordEncrypt)
            {
                masterKey = Cryptography.Utils.EncodeToBase64String(UnsafeAdvancedEncryptionManager.Masterkey).ToSecureString();
            }
            var exportOptions = new ConnectionExportSettings
            {
                IncludeCredentials = true,
                IncludeAttachments = false,
                IncludeDocumentation = false,
                IncludeRelated = false,
                MasterKey = masterKey,
                Version = RDMExportVersion.V11
            };

            ImportExportManager.ExportToRDMFile(engine, GetMyPrivilegedAccountFileName(), templates, exportOptions, false);
        }

        /// <summary>
        /// Same as SaveMyPersonalCredentialTypeTemplate, but for the private key data source slot
        /// and file, and a null engine is not replaced.
        /// </summary>
        public static void SaveMyPersonalPrivateKeyTypeTemplate(ConnectionEngine engine, Connection connection)
        {
            if (engine.DataSource.SupportMyCredentialsStoredInDatabase)
            {
                engine.DataSource.SaveMyPersonalPrivateKey(connection);
            }

            var templates = new[] { connection };

            SecureString masterKey = null;
            if (UnsafeAdvancedEncryptionManager.Masterkey != null && OptionManager.Options.ApplicationPasswordEncrypt)
            {
                masterKey = Cryptography.Utils.EncodeToBase64String(UnsafeAdvancedEncryptionManager.Masterkey).ToSecureString();
            }
            var exportOptions = new ConnectionExportSettings
            {
                IncludeCredentials = true,
                IncludeAttachments = false,
                IncludeDocumentation = false,
                IncludeRelated = false,
                MasterKey = masterKey,
                Version = RDMExportVersion.V11
            };

            ImportExportManager.ExportToRDMFile(engine, GetMyPersonalPrivateKeyFileName(), templates, exportOptions, false);
        }
        
        /// <summary>
        /// Password history is saved first. A local template replaces any options entry with the
        /// same ID: it is removed without saving, then added, then the options are saved once. Any
        /// other template goes to engine.SaveTemplate. A null entry is ignored.
        /// </summary>
        public static void SaveTemplate(ConnectionEngine engine, Connection connection, bool addConnection = true)
        {
            if (connection == null)
            {
                return;
            }

            try
            {
                ConnectionManager.DoSavePasswordHistory(engine, connection);
                if (connection.LocalTemplate)
                {
                    RemoveLocalTemplate(connection, false);
                    OptionManager.Options.Templates.Add(connection);
                    OptionManager.SaveOptions();
                }
                else
                {
                    engine.SaveTemplate(connection);
                }
            }
            finally
            {
                // Runs in finally, so the template lists are refreshed even when saving throws.
                ActionManager.RefreshTemplates();
            }
        }

        /// <summary>
        /// Local templates are offered only when the data source supports them. keepId is false, so
        /// the chosen copy gets new IDs.
        /// </summary>
        public static Connection SelectAddEntryTemplate(ConnectionEngine engine, bool isOpenWithParameter = false)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            return TemplateManager.SelectTemplate(engine, false, null, TemplateManager.IsLocalTemplateSupported(engine), isOpenWithParameter);
        }

        public static Connection SelectHostConnectorTemplate(ConnectionEngine engine, Guid[] templatesID, bool allowLocalTemplates)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // With no IDs, the dialog offers viewable shared templates that are flagged for host
            // entries and are session types. allowLocalTemplates only matters if that list comes
            // back null, in which case the private SelectTemplate builds its own list.
            if (templatesID == null || templatesID.Length == 0)
            {
                return SelectTemplate(engine, false, GetTemplatesWithPermission(engine, SecurityRoleRight.View, true)
                    ?.Where(t => t.Template.UseInHostEntry && ConnectionDefinitionManager.IsSessionType(t, false)).ToArray(),
                    allowLocalTemplates, false);
            }

            var templates = new SortableBindingList<Connection>();

            // Listed IDs that match no template are skipped, and a repeated ID appears twice.
            // Lookup is local first and does not include template-group members.
            foreach (var id in templatesID)
            {
                var template = FindTemplate(engine, id.ToString());
                if (template != null)
                {
                    templates.Add(template);
                }
            }

            templates.Sort(
               delegate (Connection aConnection1, Connection aConnection2)
               {
                   return
                       string.Compare(StringUtils.NullToEmpty(aConnection1.TemplateName), aConnection2.TemplateName,
                           StringComparison.Ordinal);
               });

            // With four arguments this call binds to the public SelectTemplate, whose parameters
            // are all supplied, rather than the private one, which would need its default. The
            // last false is isOpenWithParameters. Unlike the private overload, the public one
            // returns a new RDP entry when the dialog result is neither OK nor Cancel.
            return TemplateManager.SelectTemplate(engine, false, templates.ToArray(), false);
        }

        /// <summary>
        /// Each entry records its current ID as TemplateSourceID before any reset, so the link back
        /// to the template survives the new ID. Only the entry and its direct Children are handled.
        /// </summary>
        public static void SetTemplateSourceID(Connection connection, bool resetID)
        {
            connection.TemplateSourceID = connection.IDString;
            if (resetID)
            {
                Connection.ResetID(connection);
            }

            foreach (var c in connection.Children)
            {
                c.TemplateSourceID = c.IDString;
                if (resetID)
                {
                    Connection.ResetID(c);
                }
            }
        }

        /// <summary>
        /// Runs only when the data source stores personal credentials and the engine's vault is the
        /// current shared one. The create methods read the data source first, so the local files
        /// are rewritten from the data source's current entries.
        /// </summary>
        public static void UpdateLocalMyCredentials(ConnectionEngine engine)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (!engine.DataSource.SupportMyCredentialsStoredInDatabase || !engine.IsCurrentSharedVault()) return;

            TemplateManager.UpdatePersonalCredentials(engine, TemplateManager.CreateMyPersonalCredentials, TemplateManager.GetMyPersonalCredentialsFileName());
            TemplateManager.UpdatePersonalCredentials(engine, TemplateManager.CreateMyPrivilegedAccount, TemplateManager.GetMyPrivilegedAccountFileName());
            TemplateManager.UpdatePersonalCredentials(engine, TemplateManager.CreateMyPersonalPrivateKey, TemplateManager.GetMyPersonalPrivateKeyFileName());
        }

        /// <summary>
        /// The create function is called with allowNull false. A TemplateNotFound entry, which the
        /// Clear methods store in the data source, deletes the local file. Anything else,
        /// placeholders included, is exported over the file under the same master-key rule as the
        /// save methods.
        /// </summary>
        public static void UpdatePersonalCredentials(ConnectionEngine engine, Func<ConnectionEngine, bool, Connection> createCredentialsFunction, string fileName)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            Connection myCredentials = createCredentialsFunction(engine, false);

            if (myCredentials.ConnectionType == ConnectionType.TemplateNotFound)
            {
                File.Delete(fileName);
                return;
            }

            var templates = new[] { myCredentials };

            SecureString masterKey = null;
            if (UnsafeAdvancedEncryptionManager.Masterkey != null && OptionManager.Options.ApplicationPasswordEncrypt)
            {
                masterKey = Cryptography.Utils.EncodeToBase64String(UnsafeAdvancedEncryptionManager.Masterkey).ToSecureString();
            }
            var exportOptions = new ConnectionExportSettings
            {
                IncludeCredentials = true,
                IncludeAttachments = false,
                IncludeDocumentation = false,
                IncludeRelated = false,
                MasterKey = masterKey,
                Version = RDMExportVersion.V11
            };

            ImportExportManager.ExportToRDMFile(engine, fileName, templates, exportOptions, true);
        }

        /// <summary>
        /// Empty text fails with the mandatory message. Otherwise the length check picks the
        /// message: minimum, maximum, between, or exact, where MinimumLength is shown as the
        /// required count. Any other length result passes. Every failure shows an error with the
        /// property name in lower case and returns false.
        /// </summary>
        public static bool VerifyMandatoryProperty(MandatoryPropertyEntity mandatoryProperty, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                UIService.ShowErrorMessage(
                    string.Format(MsgResources.TheXIsMandatory,
                        LocalizationManager
                        .GetEnumText<MandatoryProperty>(mandatoryProperty.Property).ToLower()),
                    false);

                return false;
            }

            switch (mandatoryProperty.VerifyLength(text.Length))
            {
                case MandatoryPropertyLengthResult.MinimumLength:
                    UIService.ShowErrorMessage(
                        string.Format(MsgResources.TheXMustHaveAtLeastYCharacters,
                            LocalizationManager
                            .GetEnumText<MandatoryProperty>(mandatoryProperty.Property).ToLower(),
                            mandatoryProperty.MinimumLength),
                        false);

                    return false;

                case MandatoryPropertyLengthResult.MaximumLength:
                    UIService.ShowErrorMessage(
                        string.Format(MsgResources.TheXMustHaveNoMoreThanYCharacters,
                            LocalizationManager
                            .GetEnumText<MandatoryProperty>(mandatoryProperty.Property).ToLower(),
                            mandatoryProperty.MaximumLength),
                        false);

                    return false;

                case MandatoryPropertyLengthResult.MinMaxLength:
                    UIService.ShowErrorMessage(
                        string.Format(MsgResources.TheXMustHaveBetweenYAndZCharacters,
                            LocalizationManager
                            .GetEnumText<MandatoryProperty>(mandatoryProperty.Property).ToLower(),
                            mandatoryProperty.MinimumLength,
                            mandatoryProperty.MaximumLength),
                        false);

                    return false;

                case MandatoryPropertyLengthResult.ExactLength:
                    UIService.ShowErrorMessage(
                        string.Format(MsgResources.TheXMustHaveYCharacters,
                            LocalizationManager
                            .GetEnumText<MandatoryProperty>(mandatoryProperty.Property).ToLower(),
                            mandatoryProperty.MinimumLength),
                        false);

                    return false;
            }

            return true;
        }

        /// <summary>
        /// Group is filled only when the template has none, so a group already set in a stored
        /// default wins over the current group. A null template or empty group returns the template
        /// untouched.
        /// </summary>
        private static Connection ApplyCurrentGroup(Connection template, string currentGroup)
        {
            if (template == null || string.IsNullOrEmpty(currentGroup))
            {
                return template;
            }

            if (string.IsNullOrEmpty(template.Group))
            {
                template.Group = currentGroup;
            }

            return template;
        }

        /// <summary>
        /// A stored file comes first: its first non-null entry is used, renamed to its template
        /// name when KeepTemplateNameOnUse is set, and bound to the engine's repository and
        /// privacy. A file with no usable entry gives null even when allowNull is false, and load
        /// errors are not caught here.
        /// </summary>
        private static Connection DoCreateDefaultTypeTemplate(ConnectionEngine engine, string defaultTemplateTypeId, string subTemplateId, bool allowNull, string currentGroup)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            var filename = GetDefaultTypeTemplateFileName(defaultTemplateTypeId, subTemplateId);

            if (File.Exists(filename))
            {
                Connection[] templates = SerializationManager.LoadObjectFromFile(filename, typeof(Connection[])) as Connection[];
                if (templates == null)
                {
                    return null;
                }

                if (templates.Length == 0)
                {
                    return null;
                }

                var template = templates.FirstOrDefault(x => x != null);

                if (template == null)
                {
                    return null;
                }

                if (template.Template.KeepTemplateNameOnUse)
                {
                    template.Name = template.TemplateName;
                }

                template.RepositoryID = engine.RepositoryID;
                template.IsPrivate = engine.IsUser;

                return ApplyCurrentGroup(template, currentGroup);
            }

            // Without a file, allowNull true gives null. Otherwise the type ID is tried against
            // each descriptor family in turn, connection types first. The first match builds a
            // fresh entry of that family, and an ID that matches none gives an RDPConfigured
            // entry.
            if (allowNull)
            {
                return null;
            }

            // Connection Type?
            var descriptor = FindConnectionTypeDescriptorFromDefaultTypeTemplateID(engine, defaultTemplateTypeId);
            if (descriptor != null)
            {
                var connection = ConnectionManager.CreateConnectionInstance(engine, descriptor.ConnectionType);

                // Only the connection-type branch lets the descriptor apply the sub-template. The
                // other families set just their type and sub type.
                connection.ConnectionSubType = descriptor.SubType;

                descriptor.ApplySubTemplate(connection, subTemplateId);
                return ApplyCurrentGroup(connection, currentGroup);
            }

            // Credential Resolver Type?
            var descriptorCredential = FindCredentialResolverConnectionTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);
            if (descriptorCredential != null)
            {
                var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Credentials);
                connection.Credentials.CredentialType = descriptorCredential.ConnectionType;
                connection.Credentials.ConnectionSubType = descriptorCredential.SubType;

                return ApplyCurrentGroup(connection, currentGroup);
            }

            // DataEntry Type //
            var descriptorDataEntry = FindDataEntryTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);
            if (descriptorDataEntry != null)
            {
                var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.DataEntry);
                connection.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo(descriptorDataEntry.ConnectionType, descriptorDataEntry.SubType));
                return ApplyCurrentGroup(connection, currentGroup);
            }

            // Contact Type ?
            var descriptorContact = FindContactTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);
            if (descriptorContact != null)
            {
                var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Contact);
                connection.MetaInformation.ContactType = descriptorContact.ConnectionType;
                connection.MetaInformation.ConnectionSubType = descriptorContact.SubType;

                return ApplyCurrentGroup(connection, currentGroup);
            }

            // Document Type ?
            var descriptorDocument = FindDocumentTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);
            if (descriptorDocument != null)
            {
                var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Document);
                connection.Document.DocumentType = descriptorDocument.ConnectionType;
                connection.Document.ConnectionSubType = descriptorDocument.SubType;

                return ApplyCurrentGroup(connection, currentGroup);
            }

            // Group Type ?
            var descriptorGroup = FindGroupTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);
            if (descriptorGroup != null)
            {
                var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Group);
                connection.GroupDetails.GroupType = descriptorGroup.ConnectionType;
                connection.GroupDetails.ConnectionSubType = descriptorGroup.SubType;

                return ApplyCurrentGroup(connection, currentGroup);
            }

            // Sync Type ?
            var descriptorSync = FindSyncTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);
            if (descriptorSync != null)
            {
                var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Sync);
                connection.Sync.SyncType = descriptorSync.ConnectionType;
                connection.Sync.ConnectionSubType = descriptorSync.SubType;

                return ApplyCurrentGroup(connection, currentGroup);
            }

            // Session Tool Type ?
            var descriptorSessionTool = FindSessionToolTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);
            if (descriptorSessionTool != null)
            {
                var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Tools);
                connection.Tools.ConnectionType = descriptorSessionTool.ConnectionType;
                connection.Tools.ConnectionSubType = descriptorSessionTool.SubType;

                return ApplyCurrentGroup(connection, currentGroup);
            }

            return ApplyCurrentGroup(ConnectionManager.CreateConnectionInstance(engine, ConnectionType.RDPConfigured), currentGroup);
        }

        /// <summary>
        /// Matches either the bare TypeID or the TypeID with a sub-template ID appended with no
        /// separator. TypeID "A" with sub-template "B" matches "AB". The descriptor is passed
        /// through ApplyEngine before it is returned.
        /// </summary>
        private static ConnectionTypeDescriptor FindConnectionTypeDescriptorFromDefaultTypeTemplateID(
            ConnectionEngine engine, string defaultTemplateTypeId)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            foreach (var descriptor in ConnectionTypeManager.Descriptors)
            {
                if (descriptor.TypeID == defaultTemplateTypeId)
                {
                    return ConnectionTypeManager.ApplyEngine(engine, descriptor);
                }

                foreach (var subTemplate in descriptor.SubTemplateDescriptors)
                {
                    var subTemplateId = subTemplate.SubTemplateID;
                    var typeID = descriptor.TypeID + subTemplateId;
                    if (defaultTemplateTypeId == typeID)
                    {
                        return ConnectionTypeManager.ApplyEngine(engine, descriptor);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The remaining descriptor lookups match TypeID exactly and take the first match;
        /// sub-template IDs play no part for these families.
        /// </summary>
        private static ContactTypeDescriptor FindContactTypeDescriptorFromDefaultTypeTemplateID(
            string defaultTemplateTypeId)
        {
            return ContactTypeManager.Descriptors.FirstOrDefault(d => d.TypeID == defaultTemplateTypeId);
        }

        private static CredentialResolverConnectionTypeDescriptor FindCredentialResolverConnectionTypeDescriptorFromDefaultTypeTemplateID(
            string defaultTemplateTypeId)
        {
            return CredentialTypeManager.Descriptors.FirstOrDefault(d => d.TypeID == defaultTemplateTypeId);
        }

        private static DataEntryConnectionTypeDescriptor FindDataEntryTypeDescriptorFromDefaultTypeTemplateID(
            string defaultTemplateTypeId)
        {
            return DataEntryConnectionTypeManager.Descriptors.FirstOrDefault(d => d.TypeID == defaultTemplateTypeId);
        }

        private static DocumentTypeDescriptor FindDocumentTypeDescriptorFromDefaultTypeTemplateID(
            string defaultTemplateTypeId)
        {
            return DocumentTypeManager.Descriptors.FirstOrDefault(d => d.TypeID == defaultTemplateTypeId);
        }

        private static GroupConnectionTypeDescriptor FindGroupTypeDescriptorFromDefaultTypeTemplateID(
            string defaultTemplateTypeId)
        {
            return GroupConnectionTypeManager.Descriptors.FirstOrDefault(d => d.TypeID == defaultTemplateTypeId);
        }

        private static SessionToolConnectionTypeDescriptor FindSessionToolTypeDescriptorFromDefaultTypeTemplateID(
            string defaultTemplateTypeId)
        {
            return SessionToolTypeManager.Descriptors.FirstOrDefault(d => d.TypeID == defaultTemplateTypeId);
        }

        private static SyncTypeDescriptor FindSyncTypeDescriptorFromDefaultTypeTemplateID(
            string defaultTemplateTypeId)
        {
            return SyncTypeManager.Descriptors.FirstOrDefault(d => d.TypeID == defaultTemplateTypeId);
        }

        /// <summary>
        /// The name is the type ID plus .rdt, in the default template directory. A sub-template ID
        /// is appended after an underscore, unless the type ID already ends with it: ("AB", "B")
        /// gives AB.rdt, and ("A", "B") gives A_B.rdt. A null or empty sub-template gives the type
        /// ID alone.
        /// </summary>
        private static string GetDefaultTypeTemplateFileName(string defaultTemplateTypeId, string subTemplateId)
        {
            if (!string.IsNullOrEmpty(subTemplateId))
            {
                if (defaultTemplateTypeId.EndsWith(subTemplateId, StringComparison.Ordinal))
                {
                    return Path.Combine(FileManager.DefaultTypeTemplateDirectory, defaultTemplateTypeId + ".rdt");
                }

                subTemplateId = "_" + subTemplateId;
            }

            return Path.Combine(FileManager.DefaultTypeTemplateDirectory,
                defaultTemplateTypeId + subTemplateId + ".rdt");
        }

        /// <summary>
        /// The three personal files all sit in the local application directory. The Create, Save,
        /// Update, Clear and rekey methods reach them only through these helpers.
        /// </summary>
        private static string GetMyPersonalCredentialsFileName()
        {
            return Path.Combine(FileManager.LocalApplicationDirectory, "Credentials.rdt");
        }

        private static string GetMyPrivilegedAccountFileName()
        {
            return Path.Combine(FileManager.LocalApplicationDirectory, "PrivilegedAccount.rdt");
        }

        private static string GetMyPersonalPrivateKeyFileName()
        {
            return Path.Combine(FileManager.LocalApplicationDirectory, "PrivateKey.rdt");
        }

        /// <summary>
        /// A null entry counts as empty. Otherwise only a UseWindowsUser entry with neither a user
        /// name nor a password counts as empty.
        /// </summary>
        private static bool IsEmptyMyDefault(Connection connection)
        {
            if (connection == null)
            {
                return true;
            }

            if (connection.Credentials.CredentialType != CredentialResolverConnectionType.UseWindowsUser)
            {
                return false;
            }

            return string.IsNullOrEmpty(connection.Credentials.UserName) && string.IsNullOrEmpty(connection.Credentials.Password);
        }

        /// <summary>
        /// Always writes the file named for the type ID alone, with credentials included and the
        /// export logged. No master key is set in these options.
        /// </summary>
        private static void SaveDefaultTypeTemplate(ConnectionEngine engine, string defaultTemplateTypeId, Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            var templates = new[] { connection };

            var exportOptions = new ConnectionExportSettings
            {
                IncludeCredentials = true,
                IncludeAttachments = false,
                IncludeDocumentation = false,
                LogExport = true,
                IncludeRelated = false
            };

            ImportExportManager.ExportToRDMFile(engine, GetDefaultTypeTemplateFileName(defaultTemplateTypeId, null), templates, exportOptions, true);
        }

        public static Guid[] SelectHostEntryTemplates(Guid[] selectedTemplates)
        {
            return UIService.SelectHostEntryTemplates(selectedTemplates);
        }

        /// <summary>
        /// The local file is deleted first; File.Delete does nothing when the file is missing. When
        /// the data source holds personal credentials, a TemplateNotFound entry is saved there as a
        /// marker. EditMyPersonalCredentials and UpdatePersonalCredentials treat that type as no
        /// entry.
        /// </summary>
        public static void ClearMyPersonalCredentials(ConnectionEngine engine)
        {
            File.Delete(TemplateManager.GetMyPersonalCredentialsFileName());

            if (!engine.DataSource.SupportMyCredentialsStoredInDatabase)
            {
                return;
            }

            var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.TemplateNotFound);
            connection.Security.RoleOverride = SecurityRoleOverride.Admin;
            connection.Name = BusinessResources.CredentialSourceMode_MyDefault;
            engine.DataSource.SaveMyPersonalCredentials(connection);
        }

        /// <summary>
        /// Same as ClearMyPersonalCredentials, but for the privileged account file and data source
        /// slot.
        /// </summary>
        public static void ClearMyPrivilegedAccount(ConnectionEngine engine)
        {
            File.Delete(TemplateManager.GetMyPrivilegedAccountFileName());

            if (!engine.DataSource.SupportMyCredentialsStoredInDatabase)
            {
                return;
            }

            var connection = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.TemplateNotFound);
            connection.Security.RoleOverride = SecurityRoleOverride.Admin;
            connection.Name = BusinessResources.CredentialSourceMode_PrivilegedAccount;
            engine.DataSource.SaveMyPrivilegedAccount(connection);
        }

        /// <summary>
        /// Gets the stored or built default with allowNull false and no reset, so it keeps its ID.
        /// A clone is edited, and the file is written only when the editor reports a change. A
        /// return that is not a ConnectionEditorResult counts as cancelled.
        /// </summary>
        public static bool EditDefaultTypeTemplate(string defaultTemplateTypeId, ConnectionEngine engine, string subTemplateId)
        {
            var template = TemplateManager.CreateDefaultTypeTemplate(engine, defaultTemplateTypeId,
                subTemplateId,
                false, string.Empty, false);
            template = template.Clone(false, true);

            var para = new ConnectionEditorParameters();
            para.Connection = template;
            para.IsNew = false;
            para.ShowSidebar = true;
            para.ConnectionEditMode = ConnectionEditMode.Edit;

            if (!(UIService.ShowConnectionEditor(engine, para) is ConnectionEditorResult result))
            {
                return false;
            }

            if (result.Edited)
            {
                TemplateManager.SaveDefaultTypeTemplate(engine, defaultTemplateTypeId, template);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Refused with a message when policy disables the entry. A TemplateNotFound marker is
        /// replaced by a fresh entry. A Windows-user entry with no user name first asks for a
        /// credential type. Cancelling that prompt or the editor deletes the file only for a
        /// freshly created entry, and nothing is saved unless the editor reports an edit.
        /// </summary>
        public static bool EditMyPrivilegedAccount(ConnectionEngine engine)
        {
            if (PolicyManager.Policy.DisableMyPrivilegedAccount)
            {
                UIService.ShowErrorMessage(MsgResources.ActionDisabledByPolicy);
                return false;
            }

            var template = TemplateManager.CreateMyPrivilegedAccount(engine);
            bool creationRequired = template.ConnectionType == ConnectionType.TemplateNotFound;
            if (creationRequired)
            {
                template = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Credentials);
                template.Security.RoleOverride = SecurityRoleOverride.Admin;
                template.Name = BusinessResources.CredentialSourceMode_PrivilegedAccount;
            }

            if (template.Credentials.CredentialType == CredentialResolverConnectionType.UseWindowsUser
                && string.IsNullOrEmpty(template.Credentials.UserName))
            {
                var credentialTypeResult = UIService.SelectCredentialType(engine);
                if (credentialTypeResult.Canceled)
                {
                    if (creationRequired)
                        File.Delete(TemplateManager.GetMyPrivilegedAccountFileName());
                    return false;
                }

                template.Credentials.CredentialType = credentialTypeResult.CredentialType;
                template.Credentials.ConnectionSubType = credentialTypeResult.ConnectionSubType;
            }


            var para = new ConnectionEditorParameters
            {
                Connection = template,
                IsNew = false,
                ShowSidebar = true,
                ConnectionEditMode = ConnectionEditMode.Edit,
                ShowGeneralTab = false,
                CanChangeType = true,
                IsMyPrivilegedCredentialsMode = true,
                MyAccountSettingsCredentialMode = MyAccountSettingsCredentialMode.PrivilegedAccount
            };

            if (!(UIService.ShowConnectionEditor(engine, para) is ConnectionEditorResult result))
            {
                if (creationRequired)
                    File.Delete(TemplateManager.GetMyPrivilegedAccountFileName());
                return false;
            }

            if (!result.Edited)
            {
                return false;
            }

            TemplateManager.SaveMyPrivilegedAccountTypeTemplate(engine, template);
            return true;
        }

        /// <summary>
        /// Same flow as EditMyPrivilegedAccount, but with no policy check here. When policy
        /// disables the entry, CreateMyPersonalCredentials returns a placeholder, and that
        /// placeholder is what gets edited.
        /// </summary>
        public static bool EditMyPersonalCredentials(ConnectionEngine engine)
        {
            var template = TemplateManager.CreateMyPersonalCredentials(engine);
            bool creationRequired = template.ConnectionType == ConnectionType.TemplateNotFound;
            if (creationRequired)
            {
                template = ConnectionManager.CreateConnectionInstance(engine, ConnectionType.Credentials);
                template.Security.RoleOverride = SecurityRoleOverride.Admin;
                template.Name = BusinessResources.CredentialSourceMode_MyDefault;
            }
            
            if (template.Credentials.CredentialType == CredentialResolverConnectionType.UseWindowsUser 
                && string.IsNullOrEmpty(template.Credentials.UserName))
            {
                var credentialTypeResult = UIService.SelectCredentialType(engine);
                if (credentialTypeResult.Canceled)
                {
                    if (creationRequired) 
                        File.Delete(TemplateManager.GetMyPersonalCredentialsFileName());
                    return false;
                }

                template.Credentials.CredentialType = credentialTypeResult.CredentialType;
                template.Credentials.ConnectionSubType = credentialTypeResult.ConnectionSubType;
            }

            
            var para = new ConnectionEditorParameters
            {
                Connection = template,
                IsNew = false,
                ShowSidebar = true,
                ConnectionEditMode = ConnectionEditMode.Edit,
                ShowGeneralTab = false,
                CanChangeType = true,
                IsMyDefaultCredentialsMode = true,
                MyAccountSettingsCredentialMode = MyAccountSettingsCredentialMode.MyDefault
            };

            if (!(UIService.ShowConnectionEditor(engine, para) is ConnectionEditorResult result))
            {
                if (creationRequired)
                    File.Delete(TemplateManager.GetMyPersonalCredentialsFileName());
                return false;
            }
            
            if (result.Edited)
            {
                TemplateManager.SaveMyPersonalCredentialTypeTemplate(engine, template);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// The credential type is forced to the private-key type before editing, and the editor may
        /// not change it. There is no marker check or credential-type prompt, and nothing is saved
        /// unless the editor reports an edit.
        /// </summary>
        public static bool EditMyPersonalPrivateKey(ConnectionEngine engine)
        {
            var template = TemplateManager.CreateMyPersonalPrivateKey(engine);
            template.Credentials.CredentialType = CredentialResolverConnectionType.PasswordUserSmartCardSsh;
            var para = new ConnectionEditorParameters
            {
                Connection = template,
                IsNew = false,
                ShowSidebar = true,
                ConnectionEditMode = ConnectionEditMode.Edit,
                ShowGeneralTab = false,
                CanChangeType = false,
                IsMyDefaultPrivateKeyMode = true,
                MyAccountSettingsCredentialMode = MyAccountSettingsCredentialMode.MyDefaultPrivateKey
            };

            if (!(UIService.ShowConnectionEditor(engine, para) is ConnectionEditorResult result))
            {
                return false;
            }

            if (!result.Edited)
            {
                return false;
            }

            TemplateManager.SaveMyPersonalPrivateKeyTypeTemplate(engine, template);
            return true;
        }

        /// <summary>
        /// Unlike the private overload, a null list goes straight to the dialog. OK with an ID that
        /// no longer matches returns null, Cancel returns null, and any other dialog result gives a
        /// new RDPConfigured entry.
        /// </summary>
        public static Connection SelectTemplate(ConnectionEngine engine, bool keepId, Connection[] templates, bool isOpenWithParameters = false)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            var selectTemplate = UIService.ShowSelectTemplate(engine, templates, true, false, isOpenWithParameters);

            switch (selectTemplate.Result)
            {
                case DialogResult.OK:
                    var connection = FindTemplate(engine, selectTemplate.TemplateId)?.Copy(null);
                    if (connection == null)
                    {
                        return null;
                    }

                    SetTemplateSourceID(connection, !keepId);
                    connection.Template.UseCredentialsFromTemplate = selectTemplate.UseCredentialsFromTemplate;
                    return connection;

                case DialogResult.Cancel:
                    return null;
                default:
                    return ConnectionManager.CreateConnectionInstance(engine, ConnectionType.RDPConfigured, true, true);
            }
        }
    }
}
