/*
 * Compares a bound value with the converter parameter as doubles and yields whether the value is
 * strictly greater.
 */
using System;
using System.Globalization;
using System.Windows;

namespace RentaZa.DAQami.Converters
{
    public class GreaterThanToBooleanConverter : ValueConverterBase
    {
        #region Constructors

        public GreaterThanToBooleanConverter()
            : base()
        {
        }

        #endregion

        #region Methods

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-convertible value gives UnsetValue, so the binding uses its fallback.
            if (!(value is IConvertible))
            {
                return DependencyProperty.UnsetValue;
            }

            double convertedParameter;

            if (parameter is IConvertible)
            {
                convertedParameter = System.Convert.ToDouble(parameter);
            }
            else
            {
                // With no usable parameter the threshold is zero, so a value of 5 gives true and
                // -1 gives false.
                convertedParameter = 0;
            }

            return System.Convert.ToDouble(value) > convertedParameter;
        }

        #endregion
    }
}
