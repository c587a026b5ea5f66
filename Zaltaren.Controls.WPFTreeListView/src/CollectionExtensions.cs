/*
 * Adds extension helpers for sequences and collections: a lazy converting sequence, a per-item
 * ForEach, and an AddRange built on that ForEach.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zaltaren.Controls.WPFTreeListView
{
    /// <summary>
    /// Helper class for Collection based objects
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Converts a IEnumerable to another IEnumerable
        /// </summary>
        /// <typeparam name="TSource">Source Type</typeparam>
        /// <typeparam name="TResult">Result Type</typeparam>
        /// <param name="source"></param>
        /// <param name="converter"></param>
        /// <returns></returns>
        public static IEnumerable<TResult> ExtractIEnumerable<TSource, TResult>(this IEnumerable<TSource> source, Converter<TSource, TResult> converter)
        {
            // Because this method is an iterator, the null check runs at the first MoveNext rather
            // than at the call. A null converter throws only when the first item is converted.
            if (source == null) throw new ArgumentNullException("source");

            using (var localEnumerator = source.GetEnumerator())
            {
                while (localEnumerator.MoveNext())
                {
                    TSource item = localEnumerator.Current;
                    yield return converter(item);
                }
            }
        }

        /// <summary>
        /// Items are added one at a time through Add, so a derived collection sees a separate
        /// insert for each item. Either argument being null throws before anything is added.
        /// </summary>
        public static void AddRange<T>(this Collection<T> originalCollection, IEnumerable<T> addedCollection)
        {
            if (originalCollection == null)
            {
                throw new ArgumentNullException("originalCollection");
            }
            else if (addedCollection == null)
            {
                throw new ArgumentNullException("addedCollection");
            }
            else
            {
                addedCollection.ForEach(originalCollection.Add);
            }
        }

        /// <summary>
        /// Not an iterator, so a null source throws at once. A null func still enumerates the whole
        /// source but calls nothing.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> func)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            else
            {
                foreach (T item in source)
                {
                    if (func != null)
                    {
                        func(item);
                    }
                }
            }
        }
    }
}
