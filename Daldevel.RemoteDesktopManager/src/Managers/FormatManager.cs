using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class FormatManager
    {
        /// <summary>
        /// Hours, minutes and seconds, led by the days when there is at least one, e.g. "2.03:04:05".
        /// </summary>
        public static string FormatTimeSpan(TimeSpan timeSpan)
        {
            return timeSpan.ToString(timeSpan.Days > 0 ? @"d\.hh\:mm\:ss" : @"hh\:mm\:ss");
        }
    }
}
