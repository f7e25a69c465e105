using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class User
    {
        public string CurrentLoggedUserName { get; set; } = Environment.UserName;

        public string DisplayName { get; set; }

        /// <summary>
        /// The name that the connection log and the update fields record for this user.
        /// </summary>
        public string FormatConnectionLogUser(ConnectionLogUserType connectionLogUserType)
        {
            if (connectionLogUserType == ConnectionLogUserType.DisplayName && !string.IsNullOrEmpty(DisplayName))
            {
                return DisplayName;
            }

            return CurrentLoggedUserName;
        }
    }
}
