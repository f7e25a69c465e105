/*
 * Holds the message texts as constants; those with {0}, {1} or {2} are composite format strings
 * filled by string.Format.
 */
namespace Daldevel.RemoteDesktopManager.Properties
{
    /// <summary>
    /// The texts of the messages shown to the user and written to the log.
    /// </summary>
    public static class MsgResources
    {
        public const string DataSourceXWasSavedByANewerVersion = "The data source {0} was saved by a newer version of the application and cannot be upgraded.";
        public const string NoDataSourceIsOpen = "No data source is open.";
        public const string ActionDisabledByPolicy = "This action has been disabled by a policy.";
        public const string AuthenticationWillContinueUsingWebAuthnDoYouWantToProceed = "Authentication will continue using WebAuthn. Do you want to proceed?";
        public const string CertificateValidationHostnameNotFoundForTypeX = "Certificate validation: no host name found for {0}.";
        /// <summary>
        /// {1} comes right after the colon with no space, so any line break or list layout before
        /// the next sentence has to come from the argument.
        /// </summary>
        public const string TheEntryXRunsProgramsOnItsEventsY = "The entry {0} runs programs on its events:{1}Open it only if you trust them.";
        public const string TheEventXOfEntryYFailedZ = "The {0} event of the entry {1} failed: {2}";
        /// <summary>
        /// Starts in lower case and has no subject, so it reads well only as the tail of another
        /// message.
        /// </summary>
        public const string TheProgramExitedWithCodeX = "the program exited with code {0}.";
        public const string TheXIsMandatory = "The {0} is mandatory.";
        public const string TheXMustHaveAtLeastYCharacters = "The {0} must have at least {1} characters.";
        /// <summary>
        /// This is the range form of the length messages: {0} is what is checked, and {1} and {2}
        /// are the lower and upper counts, so ("name", 3, 20) gives "The name must have between 3
        /// and 20 characters."
        /// </summary>
        public const string TheXMustHaveBetweenYAndZCharacters = "The {0} must have between {1} and {2} characters.";
        public const string TheXMustHaveNoMoreThanYCharacters = "The {0} must have no more than {1} characters.";
        public const string TheXMustHaveYCharacters = "The {0} must have {1} characters.";
        public const string UnableToLoadOnePasswordEntryHasItBeenDeleted = "Unable to load the 1Password entry. Has it been deleted?";
        public const string UnableToOpenOnePasswordDataFolder = "Unable to open the 1Password data folder.";
    }
}
