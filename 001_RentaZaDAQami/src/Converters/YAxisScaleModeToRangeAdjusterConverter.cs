/*
 * Maps the Y-axis scale mode to the National Instruments RangeAdjuster that a graph axis uses:
 * Auto fits the range loosely, and any other mode applies no adjustment.
 */
using System;
using RentaZa.DAQami.ViewModels.Displays;
using NationalInstruments.Controls;

namespace RentaZa.DAQami.Converters 
{

   /// <summary>
   /// Returns the appropriate RangeAdjuster
   /// </summary>
  public class YAxisScaleModeToRangeAdjusterConverter : ValueConverterBase 
  {
    public YAxisScaleModeToRangeAdjusterConverter()
    {
    }


    public override object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      try
      {
        // A null or non-YAxisScaleEnum value makes this unboxing cast throw, and the catch below
        // then returns null instead of an adjuster.
        YAxisScaleEnum AxisScale = (YAxisScaleEnum)value;

        RangeAdjuster Adjuster = null;

        switch (AxisScale)
        {
          case RentaZa.DAQami.ViewModels.Displays.YAxisScaleEnum.Auto:
            Adjuster = RangeAdjuster.FitLoosely;
            break;

          default:
            Adjuster = RangeAdjuster.None;
            break;
        }
        return Adjuster;
      }
      catch(Exception)
      {
          return null;
      }
    }
  }
}
