using System.Collections.Generic;
using System.Linq;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// A set of arrays compared by content, so two arrays holding the same values count as one
    /// entry.
    /// </summary>
    public class ArraySet<T>
    {
        private readonly HashSet<T[]> items = new HashSet<T[]>(new ContentComparer());

        public int Count => items.Count;

        public IEnumerable<T[]> Items => items;

        /// <summary>
        /// Adds the array unless one with the same content is already held.
        /// </summary>
        public void Add(T[] item)
        {
            items.Add(item);
        }

        /// <summary>
        /// Removes the array with the same content, if any.
        /// </summary>
        public void Remove(IList<T> item)
        {
            items.Remove(item.ToArray());
        }

        private class ContentComparer : IEqualityComparer<T[]>
        {
            public bool Equals(T[] x, T[] y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (x == null || y == null)
                    return false;
                return x.SequenceEqual(y);
            }

            public int GetHashCode(T[] obj)
            {
                if (obj == null)
                    return 0;
                unchecked
                {
                    int hash = 17;
                    foreach (T value in obj)
                        hash = hash * 31 + EqualityComparer<T>.Default.GetHashCode(value);
                    return hash;
                }
            }
        }
    }
}
