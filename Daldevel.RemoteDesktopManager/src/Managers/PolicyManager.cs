using System.IO;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The policies set for this installation: Policy.xml in the application folder when there is
    /// one, else the defaults.
    /// </summary>
    public static class PolicyManager
    {
        private static ApplicationPolicy policy;

        public static ApplicationPolicy Policy
        {
            get
            {
                if (policy == null)
                {
                    var fileName = Path.Combine(FileManager.LocalApplicationDirectory, "Policy.xml");
                    policy = File.Exists(fileName) ? (ApplicationPolicy)SerializationManager.LoadObjectFromFile(fileName, typeof(ApplicationPolicy)) : new ApplicationPolicy();
                }

                return policy;
            }
            set { policy = value; }
        }
    }
}
