/*
 * Dictionary whose values can be found or removed by either of two keys. d1 maps the first key to
 * a record holding the second key and the value, and d2 maps the second key back to the first.
 * Every method that changes one map also changes the other, so each pair of keys stays linked one
 * to one. Lookups by the second key go through d2 to find the first key and then read d1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmevex.Core.Framework.Utility
{
    [Serializable]
    public class MultiIndexDictionary<TKey1, TKey2, TValue>
    {
        [Serializable]
        [System.Reflection.Obfuscation(Exclude = true)]
        private class ValueStorage
        {
            public TKey2 Key2;
            public TValue Value;
        }

        private readonly Dictionary<TKey1, ValueStorage> d1;
        private readonly Dictionary<TKey2, TKey1> d2;

        public MultiIndexDictionary()
        {
            d1 = new Dictionary<TKey1, ValueStorage>();
            d2 = new Dictionary<TKey2, TKey1>();
        }

        public MultiIndexDictionary(int count)
        {
            d1 = new Dictionary<TKey1, ValueStorage>(count);
            d2 = new Dictionary<TKey2, TKey1>(count);
        }

        /// <summary>
        /// Count comes from d1 alone; the rollback in Add keeps d2 the same size.
        /// </summary>
        public int Count
        {
            get { return d1.Count; }
        }

        public IEnumerable<TValue> Values
        {
            // The projection is lazy, so each enumeration reads d1's current contents.
            get { return d1.Values.Select(v => v.Value); }
        }

        public void Add(TKey1 key1, TKey2 key2, TValue value)
        {
            // If key2 is a duplicate, the entry just added to d1 is taken out again before the
            // exception propagates, so the two maps still agree.
            d1.Add(key1, new ValueStorage { Key2 = key2, Value = value });
            try
            {
                d2.Add(key2, key1);
            }
            catch
            {
                d1.Remove(key1);
                throw;
            }
        }

        public bool TryGetValue(TKey1 key1, out TValue value)
        {
            ValueStorage valueStorage;
            // valueStorage is null exactly when key1 is absent, because Add always stores a new
            // record; the null check therefore agrees with found.
            bool found = d1.TryGetValue(key1, out valueStorage);
            if (valueStorage != null)
            {
                value = valueStorage.Value;
                return found;
            }
            value = default(TValue);
            return found;
        }

        public bool TryGetValue(TKey2 key2, out TValue value)
        {
            TKey1 key1;
            if (d2.TryGetValue(key2, out key1))
            {
                // Hands off to the first-key lookup, so the value is read only from d1.
                return TryGetValue(key1, out value);
            }
            value = default(TValue);
            return false;
        }

        public bool ContainsKey(TKey1 key1)
        {
            return d1.ContainsKey(key1);
        }

        public bool ContainsKey(TKey2 key2)
        {
            return d2.ContainsKey(key2);
        }

        public void Remove(TKey1 key1)
        {
            ValueStorage vs;
            if (d1.TryGetValue(key1, out vs))
            {
                d1.Remove(key1);
                // Uses the second key saved in the record to clear the reverse entry, since d2
                // cannot be searched by key1.
                d2.Remove(vs.Key2);
            }
        }

        public void Remove(TKey2 key2)
        {
            TKey1 key1;
            if (d2.TryGetValue(key2, out key1))
            {
                d1.Remove(key1);
                d2.Remove(key2);
            }
        }
    }
}
