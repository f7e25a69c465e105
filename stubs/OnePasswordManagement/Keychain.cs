// Stand-in for the third-party OnePasswordManagement library: a 1Password local data folder.
// The folder holds keychain.xml, a plain format of its own:
//
// <keychain passwordSha256="hex SHA-256 of the UTF-8 password">
//   <item uuid="0A1B..." title="Router" username="admin" password="secret" />
// </keychain>
//
// Keychain(folder, password) reads it: a missing folder or file gives an ArgumentException with
// ParamName "folder", a wrong password an ArgumentException with ParamName "password".

using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace OnePasswordManagement
{
    public class KeychainItem
    {
        public string Uuid { get; set; }
        public string Title { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class Keychain
    {
        public const string FileName = "keychain.xml";

        public Keychain(string folder, string password)
        {
            var path = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, FileName);
            if (path == null || !File.Exists(path))
                throw new ArgumentException("Not a 1Password data folder: " + folder, nameof(folder));

            var root = XElement.Load(path);
            string hash;
            using (var sha = SHA256.Create())
                hash = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? "")).Select(b => b.ToString("x2")));
            if (!string.Equals(hash, (string)root.Attribute("passwordSha256"), StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Wrong password", nameof(password));

            Items = root.Elements("item").Select(i => new KeychainItem
            {
                Uuid = (string)i.Attribute("uuid"),
                Title = (string)i.Attribute("title"),
                UserName = (string)i.Attribute("username"),
                Password = (string)i.Attribute("password"),
            }).ToArray();
        }

        /// <summary>
        /// The items of the folder, as a select dialog lists them.
        /// </summary>
        public KeychainItem[] Items { get; }

        public bool TryGetItem(string uuid, out KeychainItem item)
        {
            item = string.IsNullOrEmpty(uuid) ? null : Items.FirstOrDefault(i => string.Equals(i.Uuid, uuid, StringComparison.OrdinalIgnoreCase));
            return item != null;
        }
    }
}
