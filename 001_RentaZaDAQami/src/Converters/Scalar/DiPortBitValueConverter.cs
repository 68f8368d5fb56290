using System;

namespace RentaZa.DAQami.Converters.Scalar
{
    /// <summary>
    /// Gives the state of one bit of a digital port reading: the values are the port value and the
    /// bit's index in the port. No reading yet (NaN) shows the bit off.
    /// </summary>
    public class DiPortBitValueConverter : MultiValueConverterBase
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length < 2 || !(values[0] is double) || !(values[1] is int) || double.IsNaN((double)values[0]))
            {
                return false;
            }

            return (((uint)(double)values[0] >> (int)values[1]) & 1) == 1;
        }
    }
}
