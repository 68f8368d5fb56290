using System;
using RentaZa.DAQami.ViewModels.Displays;

namespace RentaZa.DAQami.Converters 
{
  /// <summary>
  /// This converter assists in the determination of whether the specified Value 'Value' is equal to the value specified in the Parameter field.
  /// </summary>
  public class YAxisScaleModeConverter : ValueConverterBase 
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public YAxisScaleModeConverter()
    {
    }


    /// <summary>
    /// Compares string forms, so an enum value matches a parameter with the same name. A null value
    /// or parameter throws.
    /// </summary>
    public override object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return value.ToString() == parameter.ToString();
    }


    public override object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // An unchecked control gives null, which leaves no new mode selected.
      if ((bool)value == false)
      {
        return null;
      }
      // A checked control parses the parameter into targetType, ignoring case. For example, "auto"
      // yields Auto.
      return Enum.Parse(targetType, parameter.ToString(), true);
    }
  }
}
