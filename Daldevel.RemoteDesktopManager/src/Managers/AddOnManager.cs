using System;
using System.Collections.Generic;
using System.Text;
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The add-ons known to the program, by ID, with their names. An add-on's values are
    /// encrypted with a key of its own, taken from its ID.
    /// </summary>
    public static class AddOnManager
    {
        /// <summary>
        /// The same add-ons that SupportManager allows.
        /// </summary>
        private static readonly Dictionary<Guid, string> AddOns = new Dictionary<Guid, string>
        {
            { new Guid("B87D1714-486A-43B5-BB5A-D5A432E5DEB5"), "Add-on B87D1714" },
            { new Guid("59C4DE6B-864C-4DBC-8183-489F40233004"), "Add-on 59C4DE6B" }
        };

        /// <summary>
        /// The add-on's name, or null when the ID is not a known add-on.
        /// </summary>
        public static string AddOnName(string addOnID)
        {
            return Guid.TryParse(addOnID, out var id) && AddOns.TryGetValue(id, out var name) ? name : null;
        }

        public static string Decrypt(string encryptedValue, string addOnID)
        {
            return Managed.DecryptWithKeyAsUtf8String(encryptedValue, GetKey(addOnID));
        }

        public static string Encrypt(string value, string addOnID)
        {
            return Managed.EncryptWithKeyAsBase64String(value, GetKey(addOnID));
        }

        /// <summary>
        /// True when the entry is an add-on entry whose add-on (its sub-type) is not known.
        /// </summary>
        public static bool IsMissingAddOn(ConnectionEngine engine, Connection connection)
        {
            return connection.ConnectionType == ConnectionType.AddOn && AddOnName(connection.ConnectionSubType) == null;
        }

        /// <summary>
        /// The ID in one form, so that the same add-on written in other cases gets the same key.
        /// </summary>
        private static byte[] GetKey(string addOnID)
        {
            return Encoding.UTF8.GetBytes(Guid.TryParse(addOnID, out var id) ? id.ToString() : addOnID ?? string.Empty);
        }
    }
}
