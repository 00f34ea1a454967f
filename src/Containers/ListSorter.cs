/*
 * Inserts an item into an already sorted list by linear scan, placing it before any equal
 * elements, so adding 3 to [1,3,5] inserts at index 1.
 */
using System.Collections.Generic;

namespace Talvitra.Containers
{
    public static class ListSorter
    {
        public static void AddSorted<T>(this IList<T> list, T item, IComparer<T> comparer = null)
        {
            if (comparer == null)
                comparer = Comparer<T>.Default;

            int i = 0;
            while (i < list.Count && comparer.Compare(list[i], item) < 0)
                i++;

            list.Insert(i, item);
        }
    }
}
