using System;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Utility.Extensions
{
    /// <summary>
    /// Lookup helpers for IDictionary that differ in whether a miss stores the fallback value.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Attempts to get the value attached to key from the dictionary. If no value is attached to the key, attaches the
        /// fallback value to the key and returns the fallback value.
        /// </summary>
        /// <typeparam name="TKey">The type of the keys in the dictionary.</typeparam>
        /// <typeparam name="TValue">The type of the values in the dictionary.</typeparam>
        /// <param name="this">The dictionary in which to search for the key.</param>
        /// <param name="key">The key with which to look up a value.</param>
        /// <param name="fallbackValue">
        ///     The value that should be attached to the key and returned if no value is already attached
        ///     to the key.
        /// </param>
        /// <returns>The value attached to the key, or <code>fallbackValue</code> if no value was attached to the key.</returns>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> @this, TKey key, TValue fallbackValue)
        {
            TValue value;
            // A key that is present always wins, even when its stored value is null or default.
            if (@this.TryGetValue(key, out value))
            {
                return value;
            }

            // Adds only after a miss, so Add cannot throw for a duplicate key unless another
            // thread inserts in between. There is no locking.
            @this.Add(key, fallbackValue);
            return fallbackValue;
        }

        /// <summary>
        /// Attempts to get the value attached to key from the dictionary. If no value is attached to the key, attaches the
        /// fallback value to the key and returns the fallback value.
        /// </summary>
        /// <typeparam name="TKey">The type of the keys in the dictionary.</typeparam>
        /// <typeparam name="TValue">The type of the values in the dictionary.</typeparam>
        /// <param name="this">The dictionary in which to search for the key.</param>
        /// <param name="key">The key with which to look up a value.</param>
        /// <param name="fallbackProvider">
        ///     A provider of a value that should be attached to the key and returned if no value is already attached
        ///     to the key.
        /// </param>
        /// <returns>The value attached to the key, or <code>fallbackValue</code> if no value was attached to the key.</returns>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> @this, TKey key, Func<TValue> fallbackProvider)
        {
            TValue value;
            if (@this.TryGetValue(key, out value))
            {
                return value;
            }

            // The provider runs only on a miss, which lets it build an expensive value lazily.
            var fallbackValue = fallbackProvider();
            @this.Add(key, fallbackValue);
            return fallbackValue;
        }

        /// <summary>
        /// Attempts to get the value attached to <code>key</code> from the dictionary. If no value is attached to the key,
        /// returns the default value of <code>TValue</code> which is typically <code>default</code> or <code>null</code>.
        /// </summary>
        /// <typeparam name="TKey">The type of the keys in the dictionary.</typeparam>
        /// <typeparam name="TValue">The type of the values in the dictionary.</typeparam>
        /// <param name="this">The dictionary in which to search for the key.</param>
        /// <param name="key">The key with which to look up a value.</param>
        /// <returns>
        /// The value attached to the key, or the default value of <code>TValue</code> if no value was attached to
        /// the key.
        /// </returns>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> @this, TKey key)
        {
            TValue value;
            return @this.TryGetValue(key, out value) ? value : default(TValue);
        }

        /// <summary>
        /// Unlike GetOrAdd, a miss leaves the dictionary unchanged.
        /// </summary>
        public static TValue AtOrFallback<TKey, TValue>(this IDictionary<TKey, TValue> @this, TKey key, TValue fallbackValue)
        {
            TValue value;
            return @this.TryGetValue(key, out value) ? value : fallbackValue;
        }

        /// <summary>
        /// The provider is called only when the key is absent, and its result is not stored.
        /// </summary>
        public static TValue AtOrFallback<TKey, TValue>(this IDictionary<TKey, TValue> @this, TKey key, Func<TValue> fallbackProvider)
        {
            TValue value;
            return @this.TryGetValue(key, out value) ? value : fallbackProvider();
        }

    }
}
