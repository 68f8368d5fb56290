/*
 * Maps a digital port display mode to a Visibility, so the LED and text presenters can share one
 * binding; the converter parameter names which presenter is asking.
 */
using System;
using System.Windows;
using static RentaZa.DAQami.ViewModels.Displays.ScalarViewDisplayModel.ScalarDigitalPortModel;

namespace RentaZa.DAQami.Converters.Scalar
{
    public class DiPortDisplayTypeConverter : ValueConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An unresolved source passes through as UnsetValue, so the binding falls back instead
            // of casting.
            if (value == DependencyProperty.UnsetValue)
            {
                return DependencyProperty.UnsetValue;
            }

            var displayType = (DiPortDisplayType)value;
            switch (displayType)
            {
                case DiPortDisplayType.OneRowLED:
                case DiPortDisplayType.TwoRowsLED:
                    // Both LED modes show only the presenter whose parameter is "LED". Every other
                    // mode shows only the "Text" presenter. A parameter matching neither is always
                    // collapsed.
                    return "LED".Equals(parameter) ? Visibility.Visible : Visibility.Collapsed;
                default:
                    return "Text".Equals(parameter) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
