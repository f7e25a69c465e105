using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ActionManager
    {
        public static void RefreshTemplates()
        {
            throw new NotImplementedException();
        }
    }
}
