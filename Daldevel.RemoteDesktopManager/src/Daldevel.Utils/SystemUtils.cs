using System;

namespace Daldevel.Utils
{
    public static class SystemUtils
    {
        /// <summary>
        /// Pointers are 4 bytes in a 32-bit process and 8 in a 64-bit one.
        /// </summary>
        public static bool RunningInX86 => IntPtr.Size == 4;
    }
}
