/*
 * Rounding and nearest-value lookups for a sorted List<double>, built on List<T>.BinarySearch,
 * plus insertion that keeps a list ordered by a comparer.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace RentaZa.DAQami.Shared.Collections
{
    public static class ListExtensions
    {
        #region T: IComparable

        public static int BinarySearch(this List<double> list, double value, bool roundUp)
        {
            // A null list yields -1 instead of throwing.
            if (list == null)
                return -1;
            // Resolves to the instance method List<T>.BinarySearch, which returns the complement
            // of the insertion point on a miss.
            var index = list.BinarySearch(value);
            if (index >= 0)
                return index;
            index = ~index;
            if (index == 0)
                return 0;
            if (index >= list.Count)
                return list.Count - 1;
            if (roundUp)
                return index;
            return index - 1;
        }

        public static int BinarySearchNearest(this List<double> list, double value)
        {
            if (list == null)
                return -1;
            int index = list.BinarySearch(value);
            if (index >= 0)
                return index;
            index = ~index;
            if (index == 0)
                return 0;
            if (index >= list.Count)
                return list.Count - 1;
            var dhigh = list[index] - value;
            var dlow = value - list[index - 1];
            return (dhigh > dlow) ? index - 1 : index;
        }

        public static void AddSorted<T>(this List<T> list, T item, IComparer<T> comparer)
        {
            // A duplicate is inserted at the index of whichever equal element the search lands on,
            // so it ends up just ahead of that element.
            var index = list.BinarySearch(item, comparer);
            if (index < 0)
                index = ~index;
            list.Insert(index, item);
        }
        #endregion
    }
}
