using System;
using System.Runtime.CompilerServices;

namespace RentaZa.DAQami.Shared
{
    /// <summary>
    /// Static class containing useful math functions
    /// </summary>
    public static class MathUtils
    {
        /// <summary>
        /// Returns true if the generic type is a numeric type
        /// </summary>
        public static bool IsNumericType<T>(bool allowNullable)
        {
            return IsNumericType(typeof(T), allowNullable);
        }

        public static bool IsNumericType(Type type, bool allowNullable)
        {
            if (type == null)
            {
                return false;
            }
            
            // Enums report the type code of their underlying integer type, so enum types count as
            // numeric here. Char and Boolean do not.
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                // Nullable<T> reports TypeCode.Object. It counts only when allowNullable is set
                // and its underlying type is numeric; passing false in the recursion has no
                // effect, since Nullable cannot nest.
                case TypeCode.Object:
                    return allowNullable && type.IsGenericType
                        && type.GetGenericTypeDefinition() == typeof(Nullable<>) 
                        && IsNumericType(Nullable.GetUnderlyingType(type), false);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Rounds a number down to numDigits
        /// 
        /// For example: 
        ///     RoundDown(3.129879123, 2) will return 3.12
        /// </summary>
        /// <param name="value">The value to round</param>
        /// <param name="numDigits">The number to round down to</param>
        /// <returns>Returns the value rounded down to numDigits</returns>
        public static double RoundDown(this double value, int numDigits)
        {
            // Floor goes toward negative infinity. 3.129879123 with 2 digits gives
            // floor(312.9879123) = 312, so 3.12, while -3.125 becomes -3.13. With -2 digits,
            // 1234.5 becomes 1200.
            var power = Math.Pow(10.0, numDigits);
            var num = Math.Floor(value * power);
            return num / power;
        }

        /// <summary>
        /// Rounds a number up to numDigits
        /// 
        /// For example: 
        ///     RoundUp(3.129879123, 2) will return 3.13
        /// </summary>
        /// <param name="value">The value to round</param>
        /// <param name="numDigits">The number to round up to</param>
        /// <returns>Returns the value rounded up to numDigits</returns>
        public static double RoundUp(this double value, int numDigits)
        {
            // Ceiling goes toward positive infinity. -3.129 with 2 digits gives ceiling(-312.9) =
            // -312, so -3.12.
            var power = Math.Pow(10.0, numDigits);
            var num = Math.Ceiling(value * power);
            return num / power;
        }

        /// <summary>
        /// Returns the maximum value between all the parameters.
        /// </summary>
        /// <typeparam name="T">A comparable type (ie, numbers)</typeparam>
        /// <param name="value0">The first value to check</param>
        /// <param name="value1">The second value to check</param>
        /// <param name="values">Any other values to check</param>
        public static T Max<T>(T value0, T value1, params T[] values) where T : IComparable<T>
        {
            // On a tie value1 is kept, and in the loop an equal later value does not replace the
            // current max. A null value0 of a reference type throws on CompareTo.
            var max = value0.CompareTo(value1) > 0 ? value0 : value1;

            foreach (var t in values)
            {
                max = t.CompareTo(max) > 0 ? t : max;
            }

            return max;
        }

        /// <summary>
        /// Returns the minimum value between all the parameters.
        /// </summary>
        /// <typeparam name="T">A comparable type (ie, numbers)</typeparam>
        /// <param name="value0">The first value to check</param>
        /// <param name="value1">The second value to check</param>
        /// <param name="values">Any other values to check</param>
        public static T Min<T>(T value0, T value1, params T[] values) where T : IComparable<T>
        {
            // The same tie and null rules as Max apply.
            var min = value0.CompareTo(value1) < 0 ? value0 : value1;

            foreach (var t in values)
            {
                min = t.CompareTo(min) < 0 ? t : min;
            }

            return min;
        }

        /// <summary>
        /// Returns the passed in value but clamps it between max and min.
        /// </summary>
        /// <typeparam name="T">A comparable type (ie, numbers)</typeparam>
        /// <param name="val">The value to clamp</param>
        /// <param name="min">The minimum to return</param>
        /// <param name="max">The maximum to return</param>
        /// <returns>Returns val bounded by max and min inclusive.</returns>
        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            // Bounds are inclusive and min is tested first. With min above max, Clamp(5, 10, 0)
            // returns 10 and Clamp(20, 10, 0) returns 0.
            if (val.CompareTo(min) < 0)
            {
                return min;
            }

            if (val.CompareTo(max) > 0)
            {
                return max;
            }

            return val;
        }
    }
}
