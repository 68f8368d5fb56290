using System;
using RentaZa.DAQami.ViewModels.Displays;

namespace RentaZa.DAQami.Converters 
{
   /// <summary>
   /// This converter inspects the specified YAxisScaleMode and returns a Boolean value
   /// that indicates whether the Y-axis scale is 'Manual'.
   /// </summary>
  public class YAxisScaleModeToBooleanConverter : ValueConverterBase {  

    #region construction and cleanup

    /// <summary>
    /// Constructor
    /// </summary>
    public YAxisScaleModeToBooleanConverter()
    {
    }

    #endregion

    public override object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Compares by name, so a string "Auto" also counts as Auto. Every other value counts as
      // manual, and null throws.
      if ( YAxisScaleEnum.Auto.ToString () == value.ToString ())
      {
         return false;
      }
      return true;
    }

  }
}
