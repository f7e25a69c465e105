using System.Runtime.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An account as the CyberArk AIM web service answers it: the password (the answer's
    /// Content), the user name and the address.
    /// </summary>
    [DataContract]
    public class CyberArkAimPassword
    {
        [DataMember(Name = "Content")]
        public string Password { get; set; }

        [DataMember(Name = "UserName")]
        public string UserName { get; set; }

        [DataMember(Name = "Address")]
        public string Address { get; set; }
    }
}
