/*
 * Adds each item of a sequence to a BindingList one by one through Add, so each addition raises
 * its own list-changed event.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Selmevex.Core.Framework.Utility
{
    public static class BindingListExtensions
    {
        public static void AddRange<T>(this BindingList<T> list, IEnumerable<T> collection)
        {
            foreach (var listItem in collection) list.Add(listItem);
        }
    }
}
