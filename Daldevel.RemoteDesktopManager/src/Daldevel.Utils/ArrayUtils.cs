using System.Collections;

namespace Daldevel.Utils
{
    public static class ArrayUtils
    {
        /// <summary>
        /// Null and a zero count both count as empty.
        /// </summary>
        public static bool IsNullOrEmpty(ICollection values)
        {
            return values == null || values.Count == 0;
        }
    }
}
