/*
 * Extension methods for lists. One group removes every element that a comparer calls equal to a
 * given item. The other runs binary searches over lists already sorted in ascending order,
 * returning the match, the complement of the insertion point, or a clamped neighbouring index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RentaZa.DAQami.Shared.Collections
{
    /// <summary>
    /// Extension methods for IList instances.
    /// </summary>
    public static class IListExtensions
    {
        /// <summary>
        /// Performs the same function as List{T}.RemoveAll
        /// </summary>
        public static void RemoveAll(this IList list, object item, IEqualityComparer comparer)
        {
            // Walks backward so that removing an element does not shift positions that are still
            // to be checked.
            for (var i = list.Count - 1; i >= 0; i--)
            {
                if (comparer.Equals(list[i], item))
                    list.RemoveAt(i);
            }
        }

        /// <summary>
        /// Performs the same function as List{T}.RemoveAll
        /// </summary>
        public static void RemoveAll<T>(this IList<T> list, T item, IEqualityComparer<T> comparer)
        {
            for (var i = list.Count - 1; i >= 0; i--)
            {
                if (comparer.Equals(list[i], item))
                    list.RemoveAt(i);
            }
        }

        #region T: IComparable

        /// <summary>
        /// Same search as the CircularBuffer extension: the matching index, or the complement of
        /// the insertion point when the value is absent.
        /// </summary>
        public static int BinarySearch<T>(this IList<T> list, T value) where T : IComparable
        {
            if (list.Count == 1)
                return 0;
            var start = 0;
            var end = list.Count - 1;
            while (start <= end)
            {
                var m = (start + end) / 2;
                var item = list[m];
                var cmp = value.CompareTo(item);
                if (cmp == 0)
                    return m;
                if (cmp > 0)
                    start = m + 1;
                else
                    end = m - 1;
            }
            return ~start;
        }

        public static int BinarySearch<T>(this IList<T> list, T value, bool roundUp) where T : IComparable
        {
            var index = list.BinarySearch(value);
            if (index >= 0)
                return index;
            // Recovers the insertion point. A value below the first item clamps to 0 and one above
            // the last to Count - 1; otherwise roundUp picks the item just above the value and
            // false the item just below.
            index = ~index;
            if (index == 0)
                return 0;
            if (index >= list.Count)
                return list.Count - 1;
            if (roundUp)
                return index;
            return index - 1;
        }

        public static int BinarySearchNearest<T>(this IList<double> list, double value)
        {
            int index = list.BinarySearch(value);
            if (index >= 0)
                return index;
            index = ~index;
            if (index == 0)
                return 0;
            if (index >= list.Count)
                return list.Count - 1;
            // Ties go to the higher index, because dlow must be strictly smaller for index - 1 to
            // win.
            var dhigh = list[index] - value;
            var dlow = value - list[index - 1];
            return (dhigh > dlow) ? index - 1 : index;
        }

        #endregion
    }
}
