// Stand-in for National Instruments Measurement Studio's NationalInstruments.Controls.Range<T>
// (only the members this program calls): an immutable minimum/maximum pair that compares by value.
using System.Collections.Generic;

namespace NationalInstruments.Controls
{
    public class Range<T>
    {
        public Range(T minimum, T maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public T Minimum { get; private set; }

        public T Maximum { get; private set; }

        public override bool Equals(object obj)
        {
            Range<T> other = obj as Range<T>;
            return other != null
                && EqualityComparer<T>.Default.Equals(Minimum, other.Minimum)
                && EqualityComparer<T>.Default.Equals(Maximum, other.Maximum);
        }

        public override int GetHashCode()
        {
            return EqualityComparer<T>.Default.GetHashCode(Minimum) * 31 + EqualityComparer<T>.Default.GetHashCode(Maximum);
        }

        public override string ToString()
        {
            return "[" + Minimum + ", " + Maximum + "]";
        }

        public static bool operator ==(Range<T> left, Range<T> right)
        {
            if (ReferenceEquals(left, null))
                return ReferenceEquals(right, null);
            return left.Equals(right);
        }

        public static bool operator !=(Range<T> left, Range<T> right)
        {
            return !(left == right);
        }
    }
}
