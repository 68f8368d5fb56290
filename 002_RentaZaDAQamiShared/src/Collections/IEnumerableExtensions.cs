using System.Collections;
using System.Collections.Generic;

namespace RentaZa.DAQami.Shared.Collections
{
    public static class IEnumerableExtensions
    {
        public static int IndexOf(this IEnumerable enumerable, object obj)
        {
            var index = 0;
            var enumerator = enumerable.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // Compares references with ==, so equal-valued boxed values or separate equal
                // objects are not found.
                if (enumerator.Current == obj)
                    return index;
                index++;
            }
            return -1;
        }
    }
}
