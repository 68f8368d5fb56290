/*
 * Supplies the short localized label for the number base of a port shown as decimal or hexadecimal
 * text, for display beside the value.
 */
using System;
using System.Windows;
using static RentaZa.DAQami.ViewModels.Displays.ScalarViewDisplayModel.ScalarDigitalPortModel;
using RentaZa.DAQami.LocalizedResources;

namespace RentaZa.DAQami.Converters.Scalar
{
    public class DiPortNumberBaseConverter : ValueConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == DependencyProperty.UnsetValue)
            {
                return DependencyProperty.UnsetValue;
            }

            // The unboxing cast needs the bound value to be this enum. Any other mode, such as the
            // LED layouts, gets an empty string, so no base label appears.
            var displayType = (DiPortDisplayType)value;
            switch (displayType)
            {
                case DiPortDisplayType.Decimal:
                    return LocalizedScalarDisplay.DecimalShort;
                case DiPortDisplayType.Hexadecimal:
                    return LocalizedScalarDisplay.HexadecimalShort;
                default:
                    return string.Empty;
            }
        }
    }
}
