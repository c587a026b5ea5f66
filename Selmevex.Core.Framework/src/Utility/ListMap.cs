using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Selmevex.Core.Framework.Utility {
	[Serializable]
	public class ListMap<TKey, TListItem> : IEnumerable<KeyValuePair<TKey, List<TListItem>>> {
		private readonly Dictionary<TKey, List<TListItem>> map;

		public ListMap(int capacity) {
			map = new Dictionary<TKey, List<TListItem>>(capacity);
		}

		/// <summary>
		/// How many unique keys in the dictionary.
		/// </summary>
		public int KeyCount {
			get {
				return map.Count;
			}
		}

		public IEnumerable<TKey> Keys {
			get {
				return map.Keys;
			}
		}

		public void Add(TKey key, TListItem listItem) {
			map.TryGetValue(key, out List<TListItem> list);
			if(list == null) {
				list = new List<TListItem>();
				map.Add(key, list);
			}
			list.Add(listItem);
		}

		/// <summary>
		/// Gives the live list, not a copy, or null for an unknown key.
		/// </summary>
		public List<TListItem> GetList(TKey key) {
			map.TryGetValue(key, out List<TListItem> list);
			return list;
		}

		public bool RemoveListItem(TKey key, TListItem listItem) {
			map.TryGetValue(key, out List<TListItem> list);
			if(list == null) {
				return false;
			}
			var result = list.Remove(listItem);
			// Removing the last item also removes the key, so KeyCount counts only keys that still
			// have values.
			if(list.Count == 0) {
				map.Remove(key);
				return result;
			}
			return result;
		}

		public void Clear() {
			map.Clear();
		}

		public IEnumerator<KeyValuePair<TKey, List<TListItem>>> GetEnumerator() {
			return map.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		/// <summary>
		/// Whether the given key exists in the collection.
		/// </summary>
		public bool ContainsKey(TKey key) {
			return map.ContainsKey(key);
		}

		/// <summary>
		/// Replaces the list of list items in the collection.
		/// </summary>
		public void SetList(TKey key, IEnumerable<TListItem> list) {
			map[key] = list.ToList();
		}

		/// <summary>
		/// Gets the list of every value in this container.
		/// </summary>
		public IEnumerable<TListItem> GetAllValues() {
			return map.Values.SelectMany(v => v);
		}

	}
}
