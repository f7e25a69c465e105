/*
 * Defines the settings objects a Connection holds, all serializable and several with default
 * values. A few carry logic. Template permission lookup falls back to an empty permission, and OTP
 * assignment restores the 6-digit, 30-second defaults when the source is missing. Clones copy the
 * password history entry by entry, and a shared base moves the three private key fields to and
 * from a DataPrivateKey. The lists and history arrays start empty rather than null, which the
 * lookups and clones rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// How an entry behaves as a template, and who may use it.
    /// </summary>
    [Serializable]
    public class ConnectionTemplate
    {
        public string Folder { get; set; }

        public TemplatePortSource PortSource { get; set; }

        public bool UseCredentialsFromTemplate { get; set; }

        /// <summary>
        /// Defaults to true, unlike the other flags here; XmlSerializer keeps that value when the
        /// XML has no element for it.
        /// </summary>
        public bool UseInAdd { get; set; } = true;

        public bool UseInHostEntry { get; set; }

        public bool KeepTemplateNameOnUse { get; set; }

        /// <summary>
        /// GetPermissions returns the first entry with a given Right, so any later duplicate is
        /// never read.
        /// </summary>
        public List<TemplatePermission> Permissions { get; set; } = new List<TemplatePermission>();

        /// <summary>
        /// The permission stored for the right, or an empty one with no override.
        /// </summary>
        public TemplatePermission GetPermissions(SecurityRoleRight right)
        {
            // The fallback is a new object on each call and is not added to Permissions, so edits
            // to it are lost unless the caller stores it; its Roles is an empty array.
            return Permissions.FirstOrDefault(p => p.Right == right) ?? new TemplatePermission { Right = right, Override = SecurityRoleOverride.None };
        }
    }

    [Serializable]
    public class TemplatePermission
    {
        public SecurityRoleRight Right { get; set; }

        public SecurityRoleOverride Override { get; set; }

        public string[] Roles { get; set; } = new string[0];
    }

    [Serializable]
    public class ConnectionSecurity
    {
        public SecurityRoleOverride RoleOverride { get; set; }
    }

    [Serializable]
    public class PasswordHistory
    {
        public DateTime ModifiedDateTime { get; set; }

        public string ModifiedBy { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }

        public PasswordHistory Clone()
        {
            // A shallow copy is complete here because every field is a DateTime or an immutable
            // string.
            return (PasswordHistory)MemberwiseClone();
        }
    }

    [Serializable]
    public class ConnectionMetaInformation
    {
        public string Keywords { get; set; }

        public string ServerRemoteManagementUrl { get; set; }

        public ContactConnectionType ContactType { get; set; }

        public string ConnectionSubType { get; set; }

        public PasswordHistory[] PasswordHistory { get; set; } = new PasswordHistory[0];

        public bool SafePasswordHistory { get; set; }

        public ConnectionMetaInformation Clone()
        {
            // MemberwiseClone shares the history array with the source, so it is replaced next.
            var clone = (ConnectionMetaInformation)MemberwiseClone();
            // Builds a fresh array of cloned entries; a null history stays null through the ?.
            // chain.
            clone.PasswordHistory = ClonePasswordHistoryList()?.ToArray();
            return clone;
        }

        public List<PasswordHistory> ClonePasswordHistoryList()
        {
            // Returns null, not an empty list, when PasswordHistory is null; otherwise one clone
            // per entry in the same order.
            return PasswordHistory?.Select(h => h.Clone()).ToList();
        }
    }

    [Serializable]
    public class DocumentConnection
    {
        public DocumentConnectionType DocumentType { get; set; }

        public string ConnectionSubType { get; set; }

        public string FileName { get; set; }

        public byte[] Data { get; set; }
    }

    [Serializable]
    public class OTPConnection
    {
        public string Key { get; set; }

        public int Digits { get; set; } = 6;

        public int Period { get; set; } = 30;

        public void Assign(OTPConnection other)
        {
            // A null source clears Key and restores the defaults rather than keeping the old
            // values: Assign(null) on Key "X", Digits 8, Period 60 leaves null, 6, 30.
            Key = other?.Key;
            Digits = other?.Digits ?? 6;
            Period = other?.Period ?? 30;
        }
    }

    [Serializable]
    public class VPNConnection
    {
        public VPNApplication Application { get; set; }

        public string Host { get; set; }

        public VPNConnection Clone()
        {
            // A shallow copy is complete because Application is an enum and Host a string.
            return (VPNConnection)MemberwiseClone();
        }
    }

    [Serializable]
    public class DataEntryConnection
    {
        /// <summary>
        /// Order matters: the first item is the entry's own type, so inserting before it changes
        /// what IsTypeMatch compares.
        /// </summary>
        public List<DataEntryConnectionTypeInfo> ConnectionTypes { get; set; } = new List<DataEntryConnectionTypeInfo>();

        /// <summary>
        /// The entry's own type: the first in ConnectionTypes.
        /// </summary>
        public DataEntryConnectionTypeInfo ConnectionTypeInfo => ConnectionTypes.FirstOrDefault();

        public string Host { get; set; }

        public int Port { get; set; }

        public string Url { get; set; }

        public string UserName { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        public string ConnectionString { get; set; }
    }

    [Serializable]
    public class DataEntryConnectionTypeInfo
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor, since the other one takes arguments.
        /// </summary>
        public DataEntryConnectionTypeInfo()
        {
        }

        public DataEntryConnectionTypeInfo(DataEntryConnectionType dataEntryConnectionType, string connectionSubType)
        {
            DataEntryConnectionType = dataEntryConnectionType;
            ConnectionSubType = connectionSubType;
        }

        public DataEntryConnectionType DataEntryConnectionType { get; set; }

        public string ConnectionSubType { get; set; }
    }

    [Serializable]
    public class GroupDetailsConnection
    {
        public GroupConnectionType GroupType { get; set; }

        public string ConnectionSubType { get; set; }
    }

    [Serializable]
    public class SyncConnection
    {
        public SyncConnectionType SyncType { get; set; }

        public string ConnectionSubType { get; set; }
    }

    [Serializable]
    public class ToolsConnection
    {
        public SessionToolConnectionType ConnectionType { get; set; }

        public string ConnectionSubType { get; set; }
    }

    /// <summary>
    /// A private key as the SSH-like settings hold it: inline data, a file, and its passphrase.
    /// </summary>
    [Serializable]
    public class DataPrivateKey
    {
        public string PrivateKeyData { get; set; }

        public string PrivateKeyPath { get; set; }

        public string PrivateKeyPassPhrase { get; set; }
    }

    /// <summary>
    /// The private key fields shared by the terminal, FTP, PuTTY, SCP and WebDAV settings.
    /// </summary>
    [Serializable]
    public abstract class PrivateKeySettings
    {
        public string PrivateKeyData { get; set; }

        public string PrivateKeyPath { get; set; }

        public string PrivateKeyPassPhrase { get; set; }

        public DataPrivateKey ToPrivateKey()
        {
            // Copies the three strings into a new object, so later changes to either side do not
            // reach the other.
            return new DataPrivateKey { PrivateKeyData = PrivateKeyData, PrivateKeyPath = PrivateKeyPath, PrivateKeyPassPhrase = PrivateKeyPassPhrase };
        }

        public void SetPrivateKey(DataPrivateKey privateKey)
        {
            // privateKey is dereferenced without a check, so it must not be null; all three fields
            // are overwritten, nulls included.
            PrivateKeyData = privateKey.PrivateKeyData;
            PrivateKeyPath = privateKey.PrivateKeyPath;
            PrivateKeyPassPhrase = privateKey.PrivateKeyPassPhrase;
        }
    }

    /// <summary>
    /// A credential entry: its source type and what that source needs.
    /// </summary>
    [Serializable]
    public class CredentialsConnection : PrivateKeySettings
    {
        public CredentialResolverConnectionType CredentialType { get; set; }

        public string ConnectionSubType { get; set; }

        public string UserName { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        public string OnePasswordDatabase { get; set; }

        public string OnePasswordDatabasePassword { get; set; }

        public bool OnePasswordAlwaysPromptForPassword { get; set; }

        public string OnePasswordName { get; set; }
    }

    /// <summary>
    /// This and the next four classes add no members. Each is a separate type held by its own
    /// Connection property, so one section's key settings are independent of another's.
    /// </summary>
    [Serializable]
    public class TerminalConnection : PrivateKeySettings
    {
    }

    [Serializable]
    public class FtpConnection : PrivateKeySettings
    {
    }

    [Serializable]
    public class PuttyConnection : PrivateKeySettings
    {
    }

    [Serializable]
    public class ScpConnection : PrivateKeySettings
    {
    }

    [Serializable]
    public class WebDavConnection : PrivateKeySettings
    {
    }

    /// <summary>
    /// What an entry runs on its events: before it connects, after it connects and when its
    /// connection starts.
    /// </summary>
    [Serializable]
    public class ConnectionEvents
    {
        /// <summary>
        /// Each event starts as an empty ConnectionEvent rather than null, so its fields can be
        /// read and set without checks.
        /// </summary>
        public ConnectionEvent BeforeConnect { get; set; } = new ConnectionEvent();

        public ConnectionEvent AfterConnect { get; set; } = new ConnectionEvent();

        public ConnectionEvent ConnectionInit { get; set; } = new ConnectionEvent();
    }

    /// <summary>
    /// One event: a message to show and a program to run with its arguments (all may hold the
    /// entry's variables). When WaitForExit is set, a non-zero exit code fails the event.
    /// </summary>
    [Serializable]
    public class ConnectionEvent
    {
        public string Message { get; set; }

        public string Program { get; set; }

        public string Arguments { get; set; }

        public bool WaitForExit { get; set; }
    }
}
