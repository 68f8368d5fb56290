/*
 * Binds a menu item's checked state to the port display mode, with the parameter naming the mode
 * that item stands for. Checking an item writes that mode back to the source.
 */
using System;
using System.Windows;
using static RentaZa.DAQami.ViewModels.Displays.ScalarViewDisplayModel.ScalarDigitalPortModel;

namespace RentaZa.DAQami.Converters.Scalar
{
    public class DiPortMenuItemCheckedConverter : ValueConverterBase
    {
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == DependencyProperty.UnsetValue)
            {
                return DependencyProperty.UnsetValue;
            }

            var currentType = (DiPortDisplayType)value;
            DiPortDisplayType displayType;
            // A parameter that names no mode leaves the item unchecked instead of throwing. The
            // parameter must be non-null, because ToString is called on it.
            if (!Enum.TryParse(parameter.ToString(), out displayType))
            {
                return false;
            }
            
            return currentType == displayType;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DiPortDisplayType displayType;
            // Only a check (true) pushes a mode back. Unchecking returns UnsetValue, so the source
            // keeps its current mode and the items act as one choice group.
            if (true.Equals(value) && Enum.TryParse(parameter.ToString(), out displayType))
            {
                return displayType;
            }

            return DependencyProperty.UnsetValue;
        }
    }
}
