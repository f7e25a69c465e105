using System;
using System.IO;
using System.Linq;
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Writes entries to entry files (.rdt): the XML of the entry array, encrypted when the
    /// settings carry a master key.
    /// </summary>
    public static class ImportExportManager
    {
        /// <summary>
        /// Without credentials, the entries are copied before their passwords are removed, so the
        /// callers' entries stay as they are. When silent is set, a failure to write is logged
        /// instead of thrown.
        /// </summary>
        public static void ExportToRDMFile(ConnectionEngine engine, string fileName, Connection[] connections, ConnectionExportSettings settings, bool silent)
        {
            try
            {
                var exported = connections;
                if (!settings.IncludeCredentials)
                {
                    exported = connections.Select(c => c.Clone(false)).ToArray();
                    exported.ForEach(RemovePasswords);
                }

                var text = SerializationManager.SaveObjectToString(exported);
                if (settings.MasterKey != null)
                {
                    text = Managed.EncryptWithKeyAsBase64String(text, Convert.FromBase64String(StringUtils.SecureStringToString(settings.MasterKey)));
                }

                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
                File.WriteAllText(fileName, text);

                if (settings.LogExport && engine?.DataSource != null)
                {
                    connections.ForEach(c => engine.DataSource.AddConnectionLog(c, "Export", fileName));
                }
            }
            catch (Exception e) when (silent)
            {
                LogManager.LogSilentError(e);
            }
        }

        private static void RemovePasswords(Connection connection)
        {
            connection.HostPassword = null;
            connection.Credentials.Password = null;
            connection.Credentials.PrivateKeyPassPhrase = null;
            connection.Credentials.OnePasswordDatabasePassword = null;
            connection.ClearPasswordHistory();
            connection.Children.ForEach(RemovePasswords);
        }
    }
}
