/*
 * Holds one entry: identity, host, links to other entries, template flags and audit fields, plus
 * one settings object per entry kind, each starting non-null. Host is derived from HostFull by
 * splitting at the last colon, and parent links are stored as the parent's ID string. Clone saves
 * the whole object graph to a string and loads it back, so a copy shares no references with its
 * source, and derived members such as Host and IDString are recomputed rather than copied. Copy
 * and ResetID build on Clone to re-parent an entry or give it a new ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One entry of a data source: a session, a credential, a data entry, a document, a group or a
    /// template. The type-specific settings live in the sub-objects; the whole entry serializes
    /// with XmlSerializer.
    /// </summary>
    [Serializable]
    public class Connection
    {
        public Connection()
        {
            // XmlSerializer also runs this constructor and then overwrites ID with the stored
            // value when the XML has one.
            ID = Guid.NewGuid();
        }

        public Guid ID { get; set; }

        public string Name { get; set; }

        public ConnectionType ConnectionType { get; set; }

        public string ConnectionSubType { get; set; }

        public string Group { get; set; }

        public string GroupMain { get; set; }

        public string ParentLegacy { get; set; }

        /// <summary>
        /// Holds the parent's IDString form (Guid.ToString with hyphens), which AddChild and
        /// ResetID write, so lookups must format a Guid the same way.
        /// </summary>
        public string ParentID { get; set; }

        public string RepositoryID { get; set; }

        public bool IsPrivate { get; set; }

        public bool IsSubConnection => !string.IsNullOrEmpty(ParentID);

        /// <summary>
        /// The host as written, with its ":port" when it has one.
        /// </summary>
        public string HostFull { get; set; } = string.Empty;

        /// <summary>
        /// HostFull without its ":port"; setting it keeps the port.
        /// </summary>
        [XmlIgnore]
        public string Host
        {
            get
            {
                // LastIndexOf takes the final colon, so "server:3389" gives "server"; a null
                // HostFull gives index -1 and returns null.
                var index = HostFull?.LastIndexOf(':') ?? -1;
                return index < 0 ? HostFull : HostFull.Substring(0, index);
            }
            set
            {
                // The old ":port" suffix is re-appended: HostFull "old:22" set to "new" becomes
                // "new:22", and a null value gives ":22". With no colon the new value replaces
                // HostFull outright.
                var index = HostFull?.LastIndexOf(':') ?? -1;
                HostFull = (value ?? string.Empty) + (index < 0 ? string.Empty : HostFull.Substring(index));
            }
        }

        public int HostPort { get; set; }

        public string CustomPort { get; set; }

        public string HostUserName { get; set; }

        public string HostDomain { get; set; }

        public string HostPassword { get; set; }

        public int HostSourceMode { get; set; }

        public string HostConnectionID { get; set; }

        public string CredentialConnectionID { get; set; }

        public string CredentialConnectionSavedPath { get; set; }

        public string CredentialDynamicValue { get; set; }

        public string CredentialPrivateVaultSearchString { get; set; }

        public string PersonalConnectionID { get; set; }

        public string PrivateKeyConnectionID { get; set; }

        public string PrivateKeyDynamicDescription { get; set; }

        public string PrivateKeyDynamicValue { get; set; }

        public string PrivateKeySearchString { get; set; }

        public string Description { get; set; }

        public string DescriptionRtf { get; set; }

        public string DescriptionUrl { get; set; }

        public int AlternateHostMode { get; set; }

        public string[] AlternateHosts { get; set; }

        public byte[] Image { get; set; }

        public string ImageName { get; set; }

        public string ImageMD5 { get; set; }

        public string CustomImageID { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreationDateTime { get; set; }

        public string UpdatedBy { get; set; }

        public DateTime UpdateDateTime { get; set; }

        public string TemplateName { get; set; }

        public string TemplateSourceID { get; set; }

        public bool SharedTemplate { get; set; }

        public bool LocalTemplate { get; set; }

        /// <summary>
        /// Clone clears this on the copy when keepTemplateGroup is false.
        /// </summary>
        public Connection[] TemplateGroup { get; set; }

        /// <summary>
        /// Sub-connections, kept with the entry so that a template carries its children.
        /// </summary>
        public List<Connection> Children { get; set; } = new List<Connection>();

        /// <summary>
        /// These settings objects start non-null, so callers can set their fields directly;
        /// IsTypeMatch picks which one matters from ConnectionType.
        /// </summary>
        public ConnectionTemplate Template { get; set; } = new ConnectionTemplate();

        public CredentialsConnection Credentials { get; set; } = new CredentialsConnection();

        public ConnectionMetaInformation MetaInformation { get; set; } = new ConnectionMetaInformation();

        public DocumentConnection Document { get; set; } = new DocumentConnection();

        public ConnectionSecurity Security { get; set; } = new ConnectionSecurity();

        public OTPConnection OTP { get; set; } = new OTPConnection();

        public VPNConnection VPN { get; set; } = new VPNConnection();

        public DataEntryConnection DataEntry { get; set; } = new DataEntryConnection();

        public GroupDetailsConnection GroupDetails { get; set; } = new GroupDetailsConnection();

        public SyncConnection Sync { get; set; } = new SyncConnection();

        public ToolsConnection Tools { get; set; } = new ToolsConnection();

        public TerminalConnection Terminal { get; set; } = new TerminalConnection();

        public FtpConnection Ftp { get; set; } = new FtpConnection();

        public PuttyConnection Putty { get; set; } = new PuttyConnection();

        public ScpConnection Scp { get; set; } = new ScpConnection();

        public WebDavConnection WebDav { get; set; } = new WebDavConnection();

        public ConnectionEvents Events { get; set; } = new ConnectionEvents();

        /// <summary>
        /// Computed from ID on each read and not serialized, so it never falls out of step with ID.
        /// </summary>
        [XmlIgnore]
        public string IDString => ID.ToString();

        public bool IsTemplate => SharedTemplate || LocalTemplate || !string.IsNullOrEmpty(TemplateName);

        public bool IsTemplateGroup => ConnectionType == ConnectionType.TemplateGroup;

        public void AddChild(Connection connection)
        {
            // ParentID is set before the child joins Children; nothing checks for duplicates, so
            // adding the same child twice lists it twice.
            connection.ParentID = IDString;
            Children.Add(connection);
        }

        public void ClearPasswordHistory()
        {
            // An empty array rather than null, matching the property's initial value, so
            // enumerating code needs no null check.
            MetaInformation.PasswordHistory = new PasswordHistory[0];
        }

        /// <summary>
        /// A deep copy through XML: the same ID unless resetID, then a new ID for the copy and its
        /// children.
        /// </summary>
        public Connection Clone(bool resetID, bool keepTemplateGroup = true)
        {
            // The round trip builds a new graph, including Children, TemplateGroup and every
            // settings object; only what the serializer writes survives.
            var clone = (Connection)SerializationManager.LoadObjectFromString(SerializationManager.SaveObjectToString(this), typeof(Connection));
            if (!keepTemplateGroup)
            {
                // Only the copy loses its group; the source keeps its own.
                clone.TemplateGroup = null;
            }

            if (resetID)
            {
                // Only the copy's own ID changes; its direct children are re-pointed to it and
                // keep the IDs they share with the source's children.
                ResetID(clone);
            }

            return clone;
        }

        /// <summary>
        /// A deep copy that keeps the IDs, placed under the given parent ID when one is given.
        /// </summary>
        public Connection Copy(string parentID)
        {
            // Clone(false) keeps every ID, so the copy and its source share IDs. A null parentID
            // keeps the copied ParentID, while an empty string is assigned and makes the copy
            // top-level, since IsSubConnection tests for null or empty.
            var copy = Clone(false);
            if (parentID != null)
            {
                copy.ParentID = parentID;
            }

            return copy;
        }

        /// <summary>
        /// True when the entry is of the same type and sub-type as the mask; a null mask matches
        /// everything.
        /// </summary>
        public bool IsTypeMatch(Connection mask)
        {
            if (mask == null)
            {
                return true;
            }

            // The main types must agree before any sub-type test; each kind then compares the
            // sub-type field of its own settings object.
            if (ConnectionType != mask.ConnectionType)
            {
                return false;
            }

            switch (ConnectionType)
            {
                case ConnectionType.Credentials:
                    return Credentials.CredentialType == mask.Credentials.CredentialType;
                case ConnectionType.DataEntry:
                    // ConnectionTypeInfo is null for an empty list, so two entries with empty
                    // lists match, while one empty and one filled do not.
                    return DataEntry.ConnectionTypeInfo?.DataEntryConnectionType == mask.DataEntry.ConnectionTypeInfo?.DataEntryConnectionType;
                case ConnectionType.Document:
                    return Document.DocumentType == mask.Document.DocumentType;
                case ConnectionType.Group:
                    return GroupDetails.GroupType == mask.GroupDetails.GroupType;
                case ConnectionType.Contact:
                    return MetaInformation.ContactType == mask.MetaInformation.ContactType;
                default:
                    // The compare is ordinal and case-sensitive, so "Rdp" and "RDP" do not match.
                    return string.Equals(StringUtils.NullToEmpty(ConnectionSubType), StringUtils.NullToEmpty(mask.ConnectionSubType), StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Gives the entry a new ID; its children keep theirs and follow it as their parent.
        /// </summary>
        public static void ResetID(Connection connection)
        {
            connection.ID = Guid.NewGuid();
            foreach (var child in connection.Children)
            {
                // One level is enough: grandchildren point at their own parents, whose IDs do not
                // change here.
                child.ParentID = connection.IDString;
            }
        }

        public override string ToString()
        {
            // Name may be null, so this can return null.
            return Name;
        }
    }
}
