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
                // Compares with object.Equals, so equal-valued boxed values or separate equal
                // objects are found.
                if (Equals(enumerator.Current, obj))
                    return index;
                index++;
            }
            return -1;
        }
    }
}
