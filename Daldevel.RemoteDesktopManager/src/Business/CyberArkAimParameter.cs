using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What a CyberArk AIM (Central Credential Provider) request names: the web service address
    /// (https:// is assumed when no scheme is given), the application ID and the account's safe,
    /// folder and object.
    /// </summary>
    [Serializable]
    public class CyberArkAimParameter
    {
        public string Address { get; set; }

        public string AppID { get; set; }

        public string Safe { get; set; }

        public string Folder { get; set; }

        public string Object { get; set; }
    }
}
