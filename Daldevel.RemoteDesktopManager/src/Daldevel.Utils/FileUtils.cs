using System;
using System.IO;
using System.Linq;

namespace Daldevel.Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// Deletes the files of a folder, and with recursive its subfolders, but the files,
        /// extensions (".ext") and folders to keep, given as full paths; a folder holding a kept
        /// item stays. With contentOnly the folder itself stays. Read-only files stay unless
        /// deleteReadOnly. A linked folder is removed as a link, its target untouched. With
        /// ignoreErrors, an item that cannot be deleted is left and the rest goes on.
        /// </summary>
        public static void DeleteDirectory(string path, bool recursive, bool contentOnly, bool ignoreErrors, bool deleteReadOnly, string[] filesToKeep, string[] extensionsToKeep, string[] foldersToKeep)
        {
            if (!Directory.Exists(path))
            {
                return;
            }

            bool Keeps(string[] list, string item) => list != null && list.Any(kept => string.Equals(Normalize(kept), Normalize(item), StringComparison.Ordinal));

            foreach (var file in Directory.GetFiles(path))
            {
                var readOnly = (File.GetAttributes(file) & FileAttributes.ReadOnly) != 0;
                if (Keeps(filesToKeep, file) || (extensionsToKeep != null && extensionsToKeep.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase)) || (readOnly && !deleteReadOnly))
                {
                    continue;
                }

                Try(ignoreErrors, () =>
                {
                    if (readOnly)
                    {
                        File.SetAttributes(file, FileAttributes.Normal);
                    }
                    File.Delete(file);
                });
            }

            foreach (var folder in Directory.GetDirectories(path))
            {
                if (Keeps(foldersToKeep, folder))
                {
                    continue;
                }

                if ((File.GetAttributes(folder) & FileAttributes.ReparsePoint) != 0)
                {
                    Try(ignoreErrors, () => Directory.Delete(folder, false));
                }
                else if (recursive)
                {
                    DeleteDirectory(folder, true, false, ignoreErrors, deleteReadOnly, filesToKeep, extensionsToKeep, foldersToKeep);
                }
            }

            if (!contentOnly && !Directory.EnumerateFileSystemEntries(path).Any())
            {
                Try(ignoreErrors, () => Directory.Delete(path, false));
            }
        }

        private static string Normalize(string path)
        {
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        private static void Try(bool ignoreErrors, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex) when (ignoreErrors && (ex is IOException || ex is UnauthorizedAccessException))
            {
            }
        }
    }
}
