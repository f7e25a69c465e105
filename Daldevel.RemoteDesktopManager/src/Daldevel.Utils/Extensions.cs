using System;
using System.Collections.Generic;
using System.Security;

namespace Daldevel.Utils
{
    /// <summary>
    /// The small helpers that the managers call on strings, arrays and collections.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Can be called on a null array, which counts as empty.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this T[] values)
        {
            return ArrayUtils.IsNullOrEmpty(values);
        }

        public static void ForEach<T>(this IEnumerable<T> values, Action<T> action)
        {
            foreach (var value in values)
            {
                action(value);
            }
        }

        /// <summary>
        /// Null or malformed text gives false instead of throwing.
        /// </summary>
        public static bool IsGuid(this string value)
        {
            return Guid.TryParse(value, out _);
        }

        /// <summary>
        /// Guid.Empty when the text is not a GUID.
        /// </summary>
        public static Guid ToGuid(this string value)
        {
            return Guid.TryParse(value, out var guid) ? guid : Guid.Empty;
        }

        /// <summary>
        /// Null gives null, not an empty SecureString.
        /// </summary>
        public static SecureString ToSecureString(this string value)
        {
            return StringUtils.ToSecureString(value);
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> values)
        {
            foreach (var value in values)
            {
                collection.Add(value);
            }
        }

        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            // The indexer adds a new key or overwrites an existing one, so a duplicate never
            // throws.
            dictionary[key] = value;
        }
    }
}
