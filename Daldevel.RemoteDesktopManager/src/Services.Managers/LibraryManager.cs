using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Services.Managers
{
    /// <summary>
    /// Loads native libraries so that later DllImports of the same name find them.
    /// </summary>
    public static class LibraryManager
    {
        private const int RTLD_NOW = 2;
        private const int RTLD_GLOBAL = 0x100;

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        /// <summary>
        /// Loads the library from the folder this assembly was loaded from (before any shadow copy) when
        /// it is there, else by name from the system's library path. Returns the handle, or IntPtr.Zero
        /// when it cannot be loaded.
        /// </summary>
        public static IntPtr Load(string name)
        {
            var folder = Path.GetDirectoryName(new Uri(typeof(LibraryManager).Assembly.CodeBase).LocalPath);
            var path = Path.Combine(folder, name);
            return dlopen(File.Exists(path) ? path : name, RTLD_NOW | RTLD_GLOBAL);
        }
    }
}
