using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Texts shown for values.
    /// </summary>
    public static class LocalizationManager
    {
        /// <summary>
        /// The value's Description attribute, or its name split into words ("UserName" gives
        /// "User Name").
        /// </summary>
        public static string GetEnumText<T>(T value)
        {
            var name = value.ToString();
            var field = typeof(T).GetField(name);
            if (field != null && Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is DescriptionAttribute description)
            {
                return description.Description;
            }

            return Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])", " ");
        }
    }
}
