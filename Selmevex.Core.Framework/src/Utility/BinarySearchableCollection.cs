/*
 * Keeps items that compare themselves with one another, sorts them lazily and finds them by binary
 * search. Add marks the list as unsorted. The next Find sorts it using this class as the comparer,
 * which forwards to CompareWith. Until then, enumeration and Items show insertion order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Selmevex.Core.Framework.Utility
{
    public interface IComparableWith<T>
    {
        int CompareWith(T item);
    }

    [SuppressMessage("ReSharper", "ConvertMethodToExpressionBody")]
    public class BinarySearchableCollection<T>:IEnumerable<T>, IComparer<T>
    where T : IComparableWith<T>
    {
        readonly List<T> sortedItems = new List<T>();
        bool sorted = false;

        public void Add(T item)
        {
            sortedItems.Add(item);
            sorted = false;
        }

        public List<T> Items => sortedItems;

        public int Count => sortedItems.Count;

        public void Clear() => sortedItems.Clear();

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => sortedItems.GetEnumerator();

        System.Collections.IEnumerator IEnumerable.GetEnumerator() => sortedItems.GetEnumerator();

        /// <summary>
        /// Returns the index, in sorted order, of an item that compares equal to the target, or -1
        /// when there is none. For example, with keys 1, 3, 5, 7 and a search for 5: mid 1 holds 3,
        /// so min becomes 2; mid 2 holds 5, so 2 is returned.
        /// </summary>
        public int Find(T itemToFind)
        {
            if (!sorted)
            {
                sortedItems.Sort(this);
                sorted = true;
            }

            var min = 0;
            var max = Count - 1;

            while (max >= min)
            {
                var mid = (min + max) / 2;
                var elementInMiddle = sortedItems[mid];
                var c = itemToFind.CompareWith(elementInMiddle);
                        
                if (c == 0)
                {
                    return mid;
                }

                if (c < 0)
                {
                    max = mid - 1;
                }
                else
                {
                    min = mid + 1;
                }
            }

            return -1;
        }

        public int Compare(T t1, T t2) => t1.CompareWith(t2);

        /// <summary>
        /// Changes made through Items, or to the sort keys of stored items, do not clear the sorted
        /// flag, so call this before the next Find.
        /// </summary>
        public void Resort()
        {
            sortedItems.Sort(this);
            sorted = true;
        }
    }
}
