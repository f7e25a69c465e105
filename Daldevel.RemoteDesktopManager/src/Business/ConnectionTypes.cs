/*
 * Declares the enums that name entry types and the settings around them. ConnectionType holds the
 * top-level kind of an entry; the other ConnectionType enums give the kind within one family. The
 * rest are option values read by settings classes. DebugLevel drives Options.IsDebugLevel, each
 * data source reports a DataSourceType, and ConnectionLogUserType chooses how LocalDataSource
 * names the user in its log. Only ConnectionLogMessage sets numbers; in every other enum a
 * member's value is its position from 0.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The session and entry kinds. Each value is one entry type; the sub-families (data entries,
    /// credentials, groups, documents, contacts, session tools, sync) carry their own enum in the
    /// entry's sub-object.
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// As the first member, RDPConfigured has the value 0, so a ConnectionType field never set
        /// reads as RDPConfigured; inserting a member anywhere shifts the value of every later one.
        /// </summary>
        RDPConfigured,
        AddOn,
        AzureActiveDirectory,
        AzureKeyVault,
        BartPE,
        BastionHost,
        Browser,
        Command,
        Contact,
        ContactAzureADAccount,
        Credentials,
        CyberArk,
        DataEntry,
        Document,
        EmbeddedTools,
        Ermes,
        ExternalTools,
        FTP,
        FTPConfigured,
        Group,
        HostEntry,
        HumanReadable,
        IbmLegacy5250Tn5250,
        KeePass,
        Kubernetes,
        LastPass,
        MicrosoftHyperV,
        MicrosoftRemoteDesktop10,
        Offline,
        OnePassword,
        OnePasswordConnect,
        PasswordGateway,
        PrivateKey,
        Putty,
        RindRdpTs,
        RindSsh,
        RindTs,
        SessionTool,
        Sync,
        Teams,
        Teleport,
        TemplateGroup,
        TemplateNotFound,
        TncEmulation,
        Tools,
        VMRC,
        VMwareHorizonView,
        VPN,
        VSphere,
        Wag,
        WinSCPSFTP,
        WinSCPSSH
    }

    public enum DataEntryConnectionType
    {
        /// <summary>
        /// Credential is the value 0 and so the default of an unset data entry type.
        /// </summary>
        Credential,
        AWS,
        ComputerList,
        CreditCard,
        Database,
        DNSRecord,
        IdentityCard,
        InstalledProgram,
        IPInfo,
        License,
        MacAddress,
        Macro,
        Passport,
        PowerShell,
        Serial,
        ServiceAccount,
        SSHTunnel,
        System,
        URL,
        WebDav,
        WebSite
    }

    public enum CredentialResolverConnectionType
    {
        /// <summary>
        /// UseWindowsUser is the default; CredentialMyAccountResolver.Execute treats it like having
        /// no credentials and returns the signed-in user name and domain with no password.
        /// </summary>
        UseWindowsUser,
        Active,
        Akeyless,
        Arkadium,
        Arx,
        AZURE,
        AzureKeyVaultRef,
        BeyondTrustPass,
        Bitwarden,
        Centrify,
        CyberArk,
        Daldevel,
        DaldevelCloud,
        Dsm,
        Hashi,
        KeePass,
        KeeperSecrets,
        Kerberos,
        OnePassword,
        OnePasswordSDK,
        Passbolt,
        Password,
        PasswordPro,
        PasswordUserSmartCardSsh,
        Saml,
        SecretScale,
        Secretserver,
        Steganography,
        StrataIdentity,
        TeamPass,
        Thycotic,
        ThycoticSecretServerCloud,
        Topicus,
        USER,
        Waccess,
        Windows,
        WindowsCredentialManager
    }

    public enum GroupConnectionType
    {
        Group,
        ActiveDirectory,
        DynamicGroup,
        FolderView,
        Query,
        SshTunnelGateway,
        System,
        Threat,
        VaultEngine,
        VaultHost,
        VaultSecret,
        VCenterGroup,
        VirtualFolderGroup
    }

    public enum SessionToolConnectionType
    {
        PowerCLI,
        CyberArk,
        Kubernetes,
        SQLServer
    }

    public enum DocumentConnectionType
    {
        Text,
        Commands,
        CSharp,
        CSV,
        Go,
        HTML,
        Image,
        Java,
        JavaScript,
        JSON,
        LOG,
        Markdown,
        PDF,
        PortableExecutable,
        Python,
        RichText,
        VBScript,
        VisualBasic,
        WebBrowser,
        WordDocument,
        XML
    }

    public enum ContactConnectionType
    {
        User,
        ADGroup,
        RDPCredentialProfiles,
        Role,
        VaultAppRole,
        VaultKerberos,
        VaultLDAP,
        VaultToken,
        VaultUserPass
    }

    public enum SyncConnectionType
    {
        ActiveDirectory,
        Spreadsheet
    }

    public enum VPNApplication
    {
        /// <summary>
        /// None is 0, the default of an unset VPN application.
        /// </summary>
        None,
        AnyConnect,
        CiscoVpn,
        CitrixWorkspaceApp,
        FortinetFortiClient,
        GlobalProtect,
        IPSecL2TPVPN,
        NetExtenderVpn,
        OpenVPN,
        VPNDotMicrosoft
    }

    public enum TemplatePortSource
    {
        UseSourcePort,
        UseTemplatePort,
        UseDestinationPort
    }

    public enum SecurityRoleOverride
    {
        None,
        Admin,
        Custom
    }

    public enum SecurityRoleRight
    {
        View,
        Add,
        Edit,
        Delete
    }

    public enum SecurityRoleDataSourceRight
    {
        Template_Edit
    }

    public enum DefaultBoolean
    {
        /// <summary>
        /// Default comes first, so an unset DefaultBoolean, such as
        /// DataSourceSettings.AutoLockOnClose, reads as Default rather than False.
        /// </summary>
        Default,
        True,
        False
    }

    public enum DebugLevel
    {
        /// <summary>
        /// The order matters because Options.IsDebugLevel compares with &gt;=. With Verbose set,
        /// both IsDebugLevel(Debug) and IsDebugLevel(Verbose) are true; with None, only
        /// IsDebugLevel(None) is.
        /// </summary>
        None,
        Debug,
        Verbose
    }

    public enum ConnectionEditMode
    {
        Edit,
        Add,
        View
    }

    public enum ConnectionEditMethod
    {
        Default,
        Batch
    }

    public enum ConnectionOverrideMode
    {
        None,
        Override
    }

    public enum MyAccountSettingsCredentialMode
    {
        None,
        MyDefault,
        PrivilegedAccount,
        MyDefaultPrivateKey
    }

    public enum OnePasswordWebEndpoint
    {
        Default,
        Global,
        Eu,
        Ca
    }

    public enum OnePasswordLoginMethod
    {
        User,
        ServiceAccount
    }

    public enum PasswordManagerAccessTwoFactorMode
    {
        OneTimePassword,
        Duo
    }

    public enum CredentialResolveMode
    {
        /// <summary>
        /// WithControlOption, the value 0, is the default resolve mode.
        /// </summary>
        WithControlOption,
        Always,
        Never
    }

    public enum CredentialRepositoryDestination
    {
        Local,
        Session,
        Clipboard
    }

    public enum ConnectionDisplayMode
    {
        Embedded,
        External,
        Undocked
    }

    public enum OpenConnectionMode
    {
        Default,
        Edit,
        View
    }

    /// <summary>
    /// The values are powers of two so they combine: IncludeSystemMacro | IncludeConnectionMacro is
    /// 5, and None (0) includes no macro kind.
    /// </summary>
    [Flags]
    public enum ConnectionLogMessage
    {
        None = 0,
        IncludeSystemMacro = 1,
        IncludeUserMacro = 2,
        IncludeConnectionMacro = 4
    }

    public enum DataSourceType
    {
        /// <summary>
        /// LocalDataSource reports Xml, not SQLite; BaseConnectionDataSource.IsSQLite and
        /// IsHubPersonal compare against this enum.
        /// </summary>
        SQLite,
        Xml,
        HubClient,
        HubFrontend,
        HubPersonal,
        SQLServer,
        DVLS
    }

    public enum ConnectionLogUserType
    {
        /// <summary>
        /// LocalDataSource.AddConnectionLog passes the data source's setting of this type to
        /// User.FormatConnectionLogUser to pick the name written in each log line; UserName is the
        /// default.
        /// </summary>
        UserName,
        DisplayName
    }
}
