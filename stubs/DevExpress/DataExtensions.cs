// Stand-in for the list extensions of DevExpress.Data (not served): only FindIndex, which the
// Workstation calls on its observable collections.
using System;
using System.Collections.Generic;

namespace DevExpress.Data.Extensions
{
    public static class DataExtensions
    {
        /// <summary>
        /// The index of the first item that matches, or -1.
        /// </summary>
        public static int FindIndex<T>(this IList<T> list, Predicate<T> match)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (match(list[i]))
                    return i;
            }

            return -1;
        }
    }
}
