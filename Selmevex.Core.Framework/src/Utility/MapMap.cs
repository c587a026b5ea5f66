/*
 * Two-level dictionary that stores a value under an outer key and then an inner key, creating each
 * inner dictionary the first time a write reaches its outer key. Reads never create inner maps and
 * return a configurable default value when either key is missing. Removal works on a single inner
 * key, on one outer key's contents, or on everything. Only RemoveInnerKeyAndRemoveOuterKeyIfEmpty
 * drops an outer key it has emptied. Inner keys can also be rewritten in place through a mapping
 * supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selmevex.Core.Framework.Utility
{
    [Serializable]
    public class MapMap<TOuterKey, TInnerKey, TValue>
    {
        /// <summary>
        /// The indexer and Get return this when a key pair is absent; it is default(TValue) unless
        /// the three-argument constructor sets it.
        /// </summary>
        private readonly TValue defaultValue;
        /// <summary>
        /// Initial capacity given to each inner dictionary when it is created.
        /// </summary>
        private readonly int innerSize;
        private readonly Dictionary<TOuterKey, Dictionary<TInnerKey, TValue>> outerMap;

        public MapMap(int outerSize, int innerSize)
        {
            this.innerSize = innerSize;
            outerMap = new Dictionary<TOuterKey, Dictionary<TInnerKey, TValue>>(outerSize);
            defaultValue = default(TValue);
        }

        public MapMap(int outerSize, int innerSize, TValue defaultValue)
            : this(outerSize, innerSize)
        {
            // Runs after the chained constructor and replaces the default(TValue) that it set.
            this.defaultValue = defaultValue;
        }

        public int OuterCount
        {
            get { return outerMap.Count; }
        }

        public IEnumerable<TOuterKey> OuterKeys
        {
            get { return outerMap.Keys; }
        }

        public int Count
        {
            // Sums the inner sizes on every call, so it walks each outer key. Example: outer A
            // with 2 inner keys and B with 3 gives 5.
            get { return outerMap.Keys.Sum(k => GetInnerKeysCount(k)); }
        }

        public void Add(TOuterKey outerKey, TInnerKey innerKey, TValue value)
        {
            // Dictionary.Add throws ArgumentException if this inner key already exists under the
            // outer key; the indexer setter overwrites instead.
            GetInnerMapAddIfMissing(outerKey).Add(innerKey, value);
        }

        private Dictionary<TInnerKey, TValue> GetInnerMapAddIfMissing(TOuterKey outerKey)
        {
            Dictionary<TInnerKey, TValue> innerMap;

            outerMap.TryGetValue(outerKey, out innerMap);

            // TryGetValue leaves innerMap null when the outer key is absent, and that triggers
            // creation.
            if (innerMap == null)
            {
                innerMap = new Dictionary<TInnerKey, TValue>(innerSize);
                outerMap.Add(outerKey, innerMap);
            }
            return innerMap;
        }

        private Dictionary<TInnerKey, TValue> GetInnerMap(TOuterKey outerKey)
        {
            Dictionary<TInnerKey, TValue> innerMap1;

            outerMap.TryGetValue(outerKey, out innerMap1);

            return innerMap1;
        }

        public TValue this[TOuterKey outerKey, TInnerKey innerKey]
        {
            get
            {
                Dictionary<TInnerKey, TValue> innerMap = GetInnerMap(outerKey);
                if (innerMap == null)
                {
                    return defaultValue;
                }
                TValue value;
                if (innerMap.TryGetValue(innerKey, out value))
                {
                    return value;
                }
                return defaultValue;
            }
            // Unlike the getter, the setter creates the inner map if needed and overwrites any
            // value already stored.
            set { GetInnerMapAddIfMissing(outerKey)[innerKey] = value; }
        }

        public bool Get(TOuterKey outerKey, TInnerKey innerKey, out TValue value)
        {
            Dictionary<TInnerKey, TValue> innerMap = GetInnerMap(outerKey);
            if (innerMap == null)
            {
                value = defaultValue;
                return false;
            }
            if (innerMap.TryGetValue(innerKey, out value))
            {
                return true;
            }
            value = defaultValue;
            return false;
        }

        public IEnumerable<TValue> GetValues(TOuterKey outerKey)
        {
            Dictionary<TInnerKey, TValue> innerMap = GetInnerMap(outerKey);
            // Returns the live Values view of the inner dictionary, so later writes show through
            // it; a missing outer key gives an empty array.
            return innerMap == null ? new TValue[] { } : innerMap.Values;
        }

        public void Clear(TOuterKey outerKey)
        {
            Dictionary<TInnerKey, TValue> innerMap = GetInnerMap(outerKey);
            if (innerMap != null)
            {
                // Keeps the outer key with an empty inner map, so OuterCount stays the same while
                // Count drops.
                innerMap.Clear();
            }
        }

        public void Clear()
        {
            outerMap.Clear();
        }

        public bool RemoveInnerKeyAndRemoveOuterKeyIfEmpty(TOuterKey outerKey, TInnerKey innerKey)
        {
            Dictionary<TInnerKey, TValue> innerMap = GetInnerMap(outerKey);
            if (innerMap != null)
            {
                bool removed = innerMap.Remove(innerKey);
                // The outer key is dropped only when this call removed something and left the map
                // empty; an inner map already emptied by Clear(outerKey) stays in place.
                if (removed && innerMap.Count == 0)
                {
                    outerMap.Remove(outerKey);
                }
                return removed;
            }
            return false;
        }

        public IEnumerable<TInnerKey> GetInnerKeys(TOuterKey outerKey)
        {
            Dictionary<TInnerKey, TValue> innerMap = GetInnerMap(outerKey);
            return innerMap == null ? new TInnerKey[] { } : innerMap.Keys;
        }

        public int GetInnerKeysCount(TOuterKey outerKey)
        {
            Dictionary<TInnerKey, TValue> innerMap = GetInnerMap(outerKey);
            return innerMap == null ? 0 : innerMap.Keys.Count;
        }

        public bool RemoveOuterKey(TOuterKey outerKey)
        {
            return outerMap.Remove(outerKey);
        }

        public void HashcodeSafeInnerKeyFixup(Func<TInnerKey, TInnerKey> action)
        {
            foreach (TOuterKey outerKey in OuterKeys)
            {
                Dictionary<TInnerKey, TValue> innerMap = GetInnerMap(outerKey);

                // Iterates over a copied list of pairs so the inner map can change inside the
                // loop. The outer map is not modified, so enumerating OuterKeys stays valid.
                foreach (KeyValuePair<TInnerKey, TValue> item in new List<KeyValuePair<TInnerKey, TValue>>(innerMap))
                {
                    TInnerKey oldInnerKey = item.Key;
                    TValue value = item.Value;
                    // Each pair is removed under its old key before the mapping runs. If two old
                    // keys map to the same new key, the value processed later overwrites the
                    // earlier one.
                    if (!innerMap.Remove(oldInnerKey))
                        throw new ApplicationException("unable to remove fingerprint from dictionary");
                    else
                    {
                        TInnerKey newInnerKey = action(oldInnerKey);
                        innerMap[newInnerKey] = value;
                    }
                }
            }
        }
    }
}
