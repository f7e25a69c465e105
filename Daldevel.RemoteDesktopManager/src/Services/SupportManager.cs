/*
 * Answers whether a connection descriptor's type may be created or edited, using three static
 * lookup tables that are each built by a Build method the first time their property is read and
 * then shared by every caller. IsAddSupport and IsSupported both read the descriptor's TypeValue
 * and look it up in the descriptor table. Any listed value whose name is "AddOn" skips its table
 * action and is judged by parsing the descriptor's SubType as a GUID and looking that up in the
 * add-on table. Otherwise IsAddSupport tests the Add bit, while IsSupported accepts any action
 * other than None. IsSubTypeSupported answers a separate question by name lookup in the subtype
 * table. No call order is required, because each property builds its table on demand.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Decides which record types, credential sources, documents and VPN clients may be added or
    /// edited. Three static tables answer this: one for record types, one for add-ons looked up by
    /// GUID, and one for subtype names.
    /// </summary>
    public class SupportManager
    {
        /// <summary>
        /// Flags lets one value hold both rights. AddEdit is 3 (Add 1 | Edit 2), and a single right
        /// is tested by masking it.
        /// </summary>
        [Flags]
        private enum SupportedAction
        {
            /// <summary>
            /// A table entry with this value keeps the type listed but refuses it in both checks.
            /// IsSupported compares against it directly, and masking it with Add gives 0 in
            /// IsAddSupport.
            /// </summary>
            None = 0,
            /// <summary>
            /// The only bit IsAddSupport tests, so a type is addable exactly when its entry has
            /// this bit set.
            /// </summary>
            Add = 1 << 0,
            /// <summary>
            /// No method here tests this bit on its own. It matters only through IsSupported's "not
            /// None" rule, which is how an Edit-only entry passes that check.
            /// </summary>
            Edit = 1 << 1,
            /// <summary>
            /// Value 3. Nearly every table entry uses it, which makes a type pass both IsAddSupport
            /// and IsSupported.
            /// </summary>
            AddEdit = Add | Edit
        }

        /// <summary>
        /// Add-on GUIDs mapped to whether the add-on is allowed. Built on first read and then kept
        /// for the life of the process.
        /// </summary>
        private static Dictionary<Guid, bool> supportedAddOn;

        /// <summary>
        /// Keys are boxed values from several enum types. Boxed enums compare equal only when their
        /// types match too, so ConnectionType.CyberArk and
        /// CredentialResolverConnectionType.CyberArk are separate entries. A type listed with None
        /// is treated the same as an unlisted type.
        /// </summary>
        private static Dictionary<System.Object, SupportedAction> supportedDescriptor;

        /// <summary>
        /// Subtype names mapped to whether they are allowed. Built on first read, like the other
        /// tables.
        /// </summary>
        private static Dictionary<string, bool> supportedSubTypes;

        /// <summary>
        /// Read only by the AddOn branch of IsAddSupport and IsSupported. Those branches are the
        /// only way a GUID-identified add-on is judged.
        /// </summary>
        private static Dictionary<Guid, bool> SupportedAddOn
        {
            get
            {
                // The table is built the first time it is read, and every later read returns the
                // same instance.
                if (SupportManager.supportedAddOn == null)
                {
                    // The builder assigns the static field. After it returns the field is no
                    // longer null, so the return below hands back the new table.
                    SupportManager.BuildSupportedAddOnDictionary();
                }
                // Callers get the shared instance itself, so the same dictionary serves every
                // later lookup.
                return SupportManager.supportedAddOn;
            }
        }

        /// <summary>
        /// The main permission table, used by both descriptor checks. A type must have a key here
        /// before any other rule in those checks applies.
        /// </summary>
        private static Dictionary<System.Object, SupportManager.SupportedAction> SupportedDescriptor
        {
            get
            {
                // A null field is the only signal that the table has not been built yet.
                if (SupportManager.supportedDescriptor == null)
                {
                    // The collection initializer finishes all its Adds before the field is
                    // assigned. If building throws, for example on a duplicate key or from
                    // IsDevelopmentComputer, the field stays null and the next read tries again.
                    SupportManager.BuildSupportedDescriptorDictonary();
                }
                // Returns the shared table. The boxed enum value read from the descriptor is used
                // as the key.
                return SupportManager.supportedDescriptor;
            }
        }

        /// <summary>
        /// Read only by IsSubTypeSupported. It is separate from the other two tables and is not
        /// consulted by the descriptor checks.
        /// </summary>
        private static Dictionary<string, bool> SupportedSubTypes
        {
            get
            {
                // As with the other tables, null is the only sign that the table still needs to be
                // built.
                if (SupportManager.supportedSubTypes == null)
                {
                    // Fills the field with the four allowed names.
                    SupportManager.BuildSupportedSubTypes();
                }
                // Each call to the property returns the same dictionary, so the two reads in
                // IsSubTypeSupported share one instance.
                return SupportManager.supportedSubTypes;
            }
        }

        /// <summary>
        /// Lists two add-on GUIDs, both mapped to true. Both public checks treat a GUID mapped to
        /// false exactly like one that is not listed, so an add-on is refused by leaving it out or
        /// by mapping it to false.
        /// </summary>
        private static void BuildSupportedAddOnDictionary()
        {
            // A duplicate key in this initializer throws ArgumentException on the first read of
            // SupportedAddOn, not at startup.
            SupportManager.supportedAddOn = new Dictionary<Guid, bool>
        {
            {
                new Guid("B87D1714-486A-43B5-BB5A-D5A432E5DEB5"),
                true
            },

            {
                new Guid("59C4DE6B-864C-4DBC-8183-489F40233004"),
                true
            }

        };
        }

        /// <summary>
        /// Fills the table that both descriptor checks use. A new record type is allowed only after
        /// its boxed enum value is added here, because an absent key makes both checks return
        /// false. Three entries are fixed at None: MicrosoftHyperV, TncEmulation and
        /// OnePasswordSDK. The Windows credential entry is None unless running on a development
        /// computer, in which case it is AddEdit. EmbeddedTools alone is Edit, so it passes
        /// IsSupported but fails IsAddSupport. The AddEdit value given to ConnectionType.AddOn is
        /// never read, because both checks branch on the name "AddOn" before looking at the action.
        /// </summary>
        private static void BuildSupportedDescriptorDictonary()
        {
            // Adding the same enum value twice throws ArgumentException on the first permission
            // check. The Windows credential entry reads IsDevelopmentComputer once, here, and
            // keeps that answer for the rest of the process.
            SupportManager.supportedDescriptor = new Dictionary<System.Object, SupportedAction>
        {
            {
                ConnectionType.AddOn,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.AzureActiveDirectory,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.BartPE,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.BastionHost,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.Browser,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.CyberArk,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.EmbeddedTools,
                SupportedAction.Edit
            },

            {
                ConnectionType.ExternalTools,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.KeePass,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.Kubernetes,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.LastPass,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.OnePassword,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.Offline,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.OnePasswordConnect,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.PasswordGateway,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.Teams,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.Teleport,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.MicrosoftHyperV,
                SupportedAction.None
            },

            {
                ConnectionType.AzureKeyVault,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.MicrosoftRemoteDesktop10,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.VMRC,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.VMwareHorizonView,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.IbmLegacy5250Tn5250,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.Wag,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.TncEmulation,
                SupportedAction.None
            },

            {
                ConnectionType.FTP,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.HumanReadable,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.ContactAzureADAccount,
                SupportedAction.AddEdit
            },

            {
                ContactConnectionType.ADGroup,
                SupportedAction.AddEdit
            },
            {
                ContactConnectionType.RDPCredentialProfiles,
                SupportedAction.AddEdit
            },
            {
                ContactConnectionType.Role,
                SupportedAction.AddEdit
            },
            {
                ContactConnectionType.User,
                SupportedAction.AddEdit
            },
            {
                ContactConnectionType.VaultAppRole,
                SupportedAction.AddEdit
            },
            {
                ContactConnectionType.VaultKerberos,
                SupportedAction.AddEdit
            },
            {
                ContactConnectionType.VaultLDAP,
                SupportedAction.AddEdit
            },
            {
                ContactConnectionType.VaultToken,
                SupportedAction.AddEdit
            },
            {
                ContactConnectionType.VaultUserPass,
                SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.Active,
                SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.Akeyless,
                SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.Arkadium,
                SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.Arx, SupportedAction.AddEdit
            },

            {
                CredentialResolverConnectionType.AZURE, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.AzureKeyVaultRef, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.BeyondTrustPass, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.Bitwarden, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.Centrify, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.CyberArk, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.Daldevel, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.DaldevelCloud, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.Dsm, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.Hashi, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.KeePass, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.Kerberos, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.OnePassword, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.OnePasswordSDK, SupportedAction.None
            },
            {
                CredentialResolverConnectionType.Passbolt, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.Password, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.PasswordPro, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.Steganography, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.KeeperSecrets, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.Thycotic, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.Topicus, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.ThycoticSecretServerCloud, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.Windows, (Managers.SystemManager.IsDevelopmentComputer ? SupportedAction.AddEdit : SupportedAction.None)
            },

            {
                CredentialResolverConnectionType.TeamPass, SupportedAction.AddEdit
            },

            {
                CredentialResolverConnectionType.StrataIdentity, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.Saml, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.Secretserver, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.SecretScale, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.USER, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.Waccess, SupportedAction.AddEdit
            },
            {
                CredentialResolverConnectionType.WindowsCredentialManager, SupportedAction.AddEdit
            },
            {
                DataEntryConnectionType.AWS,
                SupportedAction.AddEdit
            },

            {
                DataEntryConnectionType.ComputerList,
                SupportedAction.AddEdit
            },

            {
                DataEntryConnectionType.Credential,
                SupportedAction.AddEdit
            },

            {
                DataEntryConnectionType.Database,
                SupportedAction.AddEdit
            },

            {
                DataEntryConnectionType.DNSRecord,
                SupportedAction.AddEdit
            },

            {
                DataEntryConnectionType.URL,
                SupportedAction.AddEdit
            },

            {
                DataEntryConnectionType.IPInfo,
                SupportedAction.AddEdit
            },

            {
                DataEntryConnectionType.CreditCard,
                SupportedAction.AddEdit
            },

            {
                DataEntryConnectionType.License,
                SupportedAction.AddEdit
            },

            {
                DataEntryConnectionType.Macro,
                SupportedAction.AddEdit
            },

            {
                DataEntryConnectionType.PowerShell,
                SupportedAction.AddEdit
            },

            {
                DataEntryConnectionType.InstalledProgram,
                SupportedAction.AddEdit
            },

            {
                DataEntryConnectionType.IdentityCard,
                SupportedAction.AddEdit
            },

            {
                DataEntryConnectionType.Passport,
                SupportedAction.AddEdit
            },

            {
                DataEntryConnectionType.SSHTunnel,
                SupportedAction.AddEdit
            },

            {
                DataEntryConnectionType.System,
                SupportedAction.AddEdit
            },

            {
                DataEntryConnectionType.WebDav,
                SupportedAction.AddEdit
            },

            {
                DataEntryConnectionType.WebSite,
                SupportedAction.AddEdit
            },

            {
                DataEntryConnectionType.ServiceAccount,
                SupportedAction.AddEdit
            },

            {
                DataEntryConnectionType.MacAddress,
                SupportedAction.AddEdit
            },

            {
                DataEntryConnectionType.Serial,
                SupportedAction.AddEdit
            },

            {
                GroupConnectionType.ActiveDirectory,
                SupportedAction.AddEdit
            },

            {
                GroupConnectionType.DynamicGroup,
                SupportedAction.AddEdit
            },

            {
                GroupConnectionType.FolderView,
                SupportedAction.AddEdit
            },

            {
                GroupConnectionType.Group,
                SupportedAction.AddEdit
            },

            {
                GroupConnectionType.Query,
                SupportedAction.AddEdit
            },

            {
                GroupConnectionType.SshTunnelGateway,
                SupportedAction.AddEdit
            },

            {
                GroupConnectionType.System,
                SupportedAction.AddEdit
            },

            {
                GroupConnectionType.Threat,
                SupportedAction.AddEdit
            },

            {
                GroupConnectionType.VaultEngine,
                SupportedAction.AddEdit
            },

            {
                GroupConnectionType.VaultSecret,
                SupportedAction.AddEdit
            },

            {
                GroupConnectionType.VirtualFolderGroup,
                SupportedAction.AddEdit
            },

            {
                GroupConnectionType.VaultHost,
                SupportedAction.AddEdit
            },

            {
                GroupConnectionType.VCenterGroup,
                SupportedAction.AddEdit
            },

            {
                SessionToolConnectionType.PowerCLI,
                SupportedAction.AddEdit
            },

            {
                SessionToolConnectionType.SQLServer,
                SupportedAction.AddEdit
            },

            {
                SessionToolConnectionType.Kubernetes,
                SupportedAction.AddEdit
            },

            {
                SessionToolConnectionType.CyberArk,
                SupportedAction.AddEdit
            },

            {
                DocumentConnectionType.Commands,
                SupportedAction.AddEdit
            },

            {
                DocumentConnectionType.CSV,
                SupportedAction.AddEdit
            },

            {
                DocumentConnectionType.HTML,
                SupportedAction.AddEdit
            },

            {
                DocumentConnectionType.Image,
                SupportedAction.AddEdit
            },

            {
                DocumentConnectionType.JSON,
                SupportedAction.AddEdit
            },

            {
                DocumentConnectionType.Markdown,
                SupportedAction.AddEdit
            },

            {
                DocumentConnectionType.PDF,
                SupportedAction.AddEdit
            },

            {
                DocumentConnectionType.RichText,
                SupportedAction.AddEdit
            },

            {
                DocumentConnectionType.Text,
                SupportedAction.AddEdit
            },

            {
                DocumentConnectionType.WebBrowser,
                SupportedAction.AddEdit
            },

            {
                DocumentConnectionType.WordDocument,
                SupportedAction.AddEdit
            },

            {
                DocumentConnectionType.XML,
                SupportedAction.AddEdit
            },

            {
                DocumentConnectionType.Go,
                SupportedAction.AddEdit
            },

            {
                DocumentConnectionType.Java,
                SupportedAction.AddEdit
            },

            {
                DocumentConnectionType.Python,
                SupportedAction.AddEdit
            },

            {
                DocumentConnectionType.VisualBasic,
                SupportedAction.AddEdit
            },

            {
                DocumentConnectionType.VBScript,
                SupportedAction.AddEdit
            },

            {
                DocumentConnectionType.LOG,
                SupportedAction.AddEdit
            },

            {
                DocumentConnectionType.PortableExecutable,
                SupportedAction.AddEdit
            },

            {
                DocumentConnectionType.CSharp,
                SupportedAction.AddEdit
            },

            {
                DocumentConnectionType.JavaScript,
                SupportedAction.AddEdit
            },

            {
                VPNApplication.AnyConnect,
                SupportedAction.AddEdit
            },

            {
                VPNApplication.FortinetFortiClient,
                SupportedAction.AddEdit
            },

            {
                VPNApplication.CiscoVpn,
                SupportedAction.AddEdit
            },

            {
                VPNApplication.CitrixWorkspaceApp,
                SupportedAction.AddEdit
            },

            {
                VPNApplication.GlobalProtect,
                SupportedAction.AddEdit
            },

            {
                VPNApplication.IPSecL2TPVPN,
                SupportedAction.AddEdit
            },

            {
                VPNApplication.NetExtenderVpn,
                SupportedAction.AddEdit
            },

            {
                VPNApplication.OpenVPN,
                SupportedAction.AddEdit
            },

            {
                VPNApplication.VPNDotMicrosoft,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.Command,
                SupportedAction.AddEdit
            },

            {
                ConnectionType.Ermes,
                SupportedAction.AddEdit
            }

        };
        }

        /// <summary>
        /// Four subtype names, all mapped to true. IsSubTypeSupported treats a name mapped to false
        /// the same as a name that is not listed.
        /// </summary>
        private static void BuildSupportedSubTypes()
        {
            // Keys are matched case-sensitively with the default string comparer, so "NativeSSH"
            // is allowed but "nativessh" is not.
            SupportManager.supportedSubTypes = new Dictionary<string, bool>
        {
            {
                "FileZilla",
                true
            },

            {
                "NativeTelnet",
                true
            },

            {
                "NativeSSHShell",
                true
            },

            {
                "NativeSSH",
                true
            }

        };
        }

        /// <summary>
        /// True only when the descriptor's type may be created. Types that are edit-only, or listed
        /// with None, return false.
        /// </summary>
        public static Boolean IsAddSupport(IConnectionTypeDescriptor descriptor)
        {
            // A missing descriptor counts as not supported rather than an error.
            if (descriptor == null)
            {
                // Returning false here keeps the method from dereferencing a null descriptor when
                // it reads TypeValue below.
                return false;
            }

            // A null TypeValue would make ContainsKey below throw ArgumentNullException. Only a
            // null descriptor is turned into false. This read is also the first point at which the
            // descriptor table may get built.
            var typeValue = descriptor.TypeValue;

            // Types absent from the table are never addable.
            if (SupportManager.SupportedDescriptor.ContainsKey(typeValue))
            {
                // This compares the member name, so a value named AddOn from any enum type takes
                // this branch. The branch is only reached if that value is a key in the table, and
                // the table's action for it is then ignored.
                if (typeValue.ToString() == "AddOn")
                {
                    // Guid.TryParse accepts several layouts, such as with or without dashes or
                    // braces, and ignores hex case. Any of these forms of a listed GUID parses to
                    // the same value and matches its key.
                    Guid id;

                    // A null or malformed SubType fails TryParse and gives false. A GUID that is
                    // listed but mapped to false is also refused.
                    return (Guid.TryParse(descriptor.SubType, out id) && SupportManager.SupportedAddOn.ContainsKey(id) && SupportedAddOn[id]);
                }

                // AddEdit (3) & Add (1) = 1 gives true. Edit (2) & Add (1) = 0 gives false, so
                // EmbeddedTools can be edited but not added.
                return (SupportManager.SupportedDescriptor[typeValue] & SupportedAction.Add) == SupportedAction.Add;
            }

            // Reached for any type that has no key in the descriptor table, including types from
            // enums that are not listed at all.
            return false;
        }

        /// <summary>
        /// A null subType makes Dictionary throw ArgumentNullException. An unknown name returns
        /// false.
        /// </summary>
        public static Boolean IsSubTypeSupported(String subType)
        {
            // The && stops after a failed ContainsKey, so the indexer never runs for a missing
            // name and cannot throw KeyNotFoundException. For example, "NativeSSH" gives true and
            // "Telnet" gives false.
            return (SupportedSubTypes.ContainsKey(subType) && SupportedSubTypes[subType]);
        }

        /// <summary>
        /// True when the type may be added, edited or both. Unlike IsAddSupport, edit-only types
        /// such as EmbeddedTools pass.
        /// </summary>
        public static Boolean IsSupported(IConnectionTypeDescriptor descriptor)
        {
            // Same null guard as IsAddSupport, so a missing descriptor is simply unsupported.
            if (descriptor == null)
            {
                // The dereference of descriptor below depends on this early return.
                return false;
            }

            // Read once and reused for the lookup, the name test and the indexer, so all three see
            // the same boxed value.
            var typeValue = descriptor.TypeValue;

            // An unlisted type falls through to the final return false. A listed type is judged
            // either by the add-on rule or by its table action.
            if (SupportManager.SupportedDescriptor.ContainsKey(typeValue))
            {
                // The add-on rule is the same as in IsAddSupport, so an add-on is either fully
                // allowed or fully refused.
                if (typeValue.ToString() == "AddOn")
                {
                    // Holds the parsed GUID only when TryParse succeeds. It is read only after
                    // that success, because the && stops on failure.
                    Guid id;

                    // The order of the && terms matters. The indexer runs only after ContainsKey
                    // succeeds, so an unlisted GUID gives false instead of throwing.
                    return (Guid.TryParse(descriptor.SubType, out id) && SupportManager.SupportedAddOn.ContainsKey(id) && SupportedAddOn[id]);
                }

                // Only None is refused here, so Add, Edit and AddEdit all count as supported.
                return SupportManager.SupportedDescriptor[typeValue] != SupportedAction.None;
            }

            // Same result as IsAddSupport for absent types. For example, MicrosoftHyperV is listed
            // with None and returns false above through the comparison, not here.
            return false;
        }
    }
}
