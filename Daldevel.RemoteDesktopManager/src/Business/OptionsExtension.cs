/*
 * Serializable extra options: an installation ID, its hash, and a string list for 1Password web
 * remember-me, starting empty.
 */
using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class OptionsExtension
    {
        public string InstallationID { get; set; }

        public string InstallationIDHash { get; set; }

        public List<string> OnePasswordWebRememberMeList { get; set; } = new List<string>();
    }
}
