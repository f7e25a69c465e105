/*
 * Keeps a whole data source in one XML file through SerializationManager. All access goes through
 * Load, which reads the file or, when there is none, makes new empty content of the current
 * version. Writers go through Update, which loads, applies one change and saves. Logon creates the
 * file on first use and copies its DBID and settings into Context. UpgradeDatabase compares the
 * stored Version with CurrentVersion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The data source on this computer: one XML file (in the application folder unless FileName
    /// is a full path) holds the entries, the shared templates, the settings, the user's settings
    /// and own accounts, and the connection log. Every read loads the file, so callers get their
    /// own copies, and every write saves it whole.
    /// </summary>
    public class LocalDataSource : BaseConnectionDataSource
    {
        /// <summary>
        /// UpgradeDatabase rejects a file with a higher Version and rewrites one with a lower
        /// Version to this value; Load gives it to a new file.
        /// </summary>
        public const int CurrentVersion = 1;

        public string FileName { get; set; } = "LocalDataSource.xml";

        public override DataSourceType DataSourceType => DataSourceType.Xml;

        public override bool SupportMyCredentialsStoredInDatabase => true;

        /// <summary>
        /// Path.Combine returns FileName alone when it is rooted, so a full path bypasses the
        /// application folder.
        /// </summary>
        public string FullFileName => Path.Combine(FileManager.LocalApplicationDirectory, FileName);

        /// <summary>
        /// Checks the folder, not the file: a missing file still counts as online, since Logon
        /// creates it.
        /// </summary>
        public override bool IsOnline => Directory.Exists(Path.GetDirectoryName(FullFileName));

        public override void Logon()
        {
            // Load comes before the existence check so that a missing file yields fresh content
            // with a DBID: the current one if set, else a new Guid.
            var content = Load();
            if (!File.Exists(FullFileName))
            {
                // Saving at once writes the generated DBID to the file, so later loads read the
                // same DBID.
                Save(content);
            }

            DBID = content.DBID;
            Context.DataSourceSettings = content.DataSourceSettings;
            Context.UserSettings = content.UserSettings;
            IsLogged = true;
        }

        public override void Logoff()
        {
            IsLogged = false;
        }

        public override bool UpgradeDatabase()
        {
            // Example: a file of Version 0 is saved again as Version 1 and returns true. Version 2
            // returns false and leaves the file alone. A missing file loads as Version 1 and is
            // not written.
            var content = Load();
            if (content.Version > CurrentVersion)
            {
                return false;
            }

            if (content.Version < CurrentVersion)
            {
                content.Version = CurrentVersion;
                Save(content);
            }

            return true;
        }

        public override void SaveDataSourceSettings(DataSourceSettings dataSourceSettings)
        {
            Update(c => c.DataSourceSettings = dataSourceSettings);
        }

        public override void SaveUserSettings(DataSourceUserSettings userSettings)
        {
            Update(c => c.UserSettings = userSettings);
        }

        public override Connection[] GetConnections()
        {
            return Load().Connections.ToArray();
        }

        public override void SaveConnection(Connection connection)
        {
            // Replace matches on ID: saving an entry already in the file overwrites it, and a new
            // ID appends it.
            Update(c => Replace(c.Connections, connection));
        }

        public override Connection[] GetTemplates()
        {
            return Load().Templates.ToArray();
        }

        public override void SaveTemplate(Connection connection)
        {
            Update(c => Replace(c.Templates, connection));
        }

        public override void DeleteTemplate(Connection connection)
        {
            // Removes every template with the entry's ID; an ID not in the file changes nothing
            // but still rewrites the file.
            Update(c => c.Templates.RemoveAll(t => t.ID == connection.ID));
        }

        public override Connection GetMyPersonalCredentials()
        {
            return Load().MyPersonalCredentials;
        }

        public override void SaveMyPersonalCredentials(Connection connection)
        {
            Update(c => c.MyPersonalCredentials = connection);
        }

        public override Connection GetMyPrivilegedAccount()
        {
            return Load().MyPrivilegedAccount;
        }

        public override void SaveMyPrivilegedAccount(Connection connection)
        {
            Update(c => c.MyPrivilegedAccount = connection);
        }

        public override Connection GetMyPersonalPrivateKey()
        {
            return Load().MyPersonalPrivateKey;
        }

        public override void SaveMyPersonalPrivateKey(Connection connection)
        {
            Update(c => c.MyPersonalPrivateKey = connection);
        }

        /// <summary>
        /// Records who did what with the entry, the user named as the data source's settings say.
        /// </summary>
        public override void AddConnectionLog(Connection connection, string action, string message)
        {
            // The user-name format comes from the settings in the file just loaded, not from
            // Context.DataSourceSettings; DateTime.Now stamps the line in local time.
            Update(c => c.ConnectionLog.Add(new ConnectionLogEntry
            {
                ConnectionID = connection.ID,
                ConnectionName = connection.Name,
                Action = action,
                Message = message,
                UserName = Context.User.FormatConnectionLogUser(c.DataSourceSettings.ConnectionLogUserType),
                DateTime = DateTime.Now
            }));
        }

        public override ConnectionLogEntry[] GetConnectionLog()
        {
            return Load().ConnectionLog.ToArray();
        }

        private static void Replace(List<Connection> list, Connection connection)
        {
            // Only the first entry with a matching ID is replaced.
            var index = list.FindIndex(c => c.ID == connection.ID);
            if (index < 0)
            {
                list.Add(connection);
            }
            else
            {
                list[index] = connection;
            }
        }

        /// <summary>
        /// A missing file reads as a new, empty data source of the current version.
        /// </summary>
        private Content Load()
        {
            if (File.Exists(FullFileName))
            {
                return (Content)SerializationManager.LoadObjectFromFile(FullFileName, typeof(Content));
            }

            // Reusing DBID keeps a data source that already knows its ID from getting a new one
            // when the file is missing.
            return new Content { Version = CurrentVersion, DBID = string.IsNullOrEmpty(DBID) ? Guid.NewGuid().ToString() : DBID };
        }

        private void Save(Content content)
        {
            SerializationManager.SaveObjectToFile(FullFileName, content);
        }

        private void Update(Action<Content> change)
        {
            // Each change starts from a fresh read, so it keeps what earlier writes saved and
            // rewrites all parts of the file.
            var content = Load();
            change(content);
            Save(content);
        }

        /// <summary>
        /// The file's content.
        /// </summary>
        [Serializable]
        public class Content
        {
            public int Version { get; set; }

            public string DBID { get; set; }

            public DataSourceSettings DataSourceSettings { get; set; } = new DataSourceSettings();

            public DataSourceUserSettings UserSettings { get; set; } = new DataSourceUserSettings();

            public List<Connection> Connections { get; set; } = new List<Connection>();

            public List<Connection> Templates { get; set; } = new List<Connection>();

            public Connection MyPersonalCredentials { get; set; }

            public Connection MyPrivilegedAccount { get; set; }

            public Connection MyPersonalPrivateKey { get; set; }

            public List<ConnectionLogEntry> ConnectionLog { get; set; } = new List<ConnectionLogEntry>();
        }
    }
}
