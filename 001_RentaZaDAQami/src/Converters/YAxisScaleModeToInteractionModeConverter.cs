using System;
using System.Globalization;
using RentaZa.DAQami.ViewModels.Displays;
using NationalInstruments.Controls;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// Converts a Y axis scaling method to the corresponding NI Instrument scale interaction method
    /// </summary>
    public class YAxisScaleModeToInteractionModeConverter : ValueConverterBase
    {
        #region Converter Implementation

        /// <summary>
        /// Converts a Y axis scaling method to the corresponding NI Instrument scale interaction method
        /// </summary>
        /// <returns>
        /// ScaleInteractionModes.None if set to Auto scaling
        /// ScaleInteractionModes.Default if set to fixed scale
        /// Default otherwise, using the base class conversion
        /// </returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is YAxisScaleEnum)
            {
                switch ((YAxisScaleEnum)value)
                {
                    case YAxisScaleEnum.Auto:
                        return ScaleInteractionModes.None;
                    case YAxisScaleEnum.Fixed:
                        return ScaleInteractionModes.Default;
                    default:
                        // A new enum member must be added here, otherwise binding it throws during
                        // conversion.
                        throw new InvalidOperationException("Unknown y-axis scale mode");
                }
            }

            // Non-enum values, including unset ones, are handled by the base converter.
            return base.Convert(value, targetType, parameter, culture);
        }
        #endregion
    }
}
