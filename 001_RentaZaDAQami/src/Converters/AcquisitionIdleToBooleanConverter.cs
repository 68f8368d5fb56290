using System;
using RentaZa.DAQami.Service;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// A converter that returns a Boolean value that corresponds to whether the
    /// scan State is 'Idle".  Returns False if the specified Value object
    /// is not a ScanStatus.
    /// </summary>
    public class AcquisitionIdleToBooleanConverter : ValueConverterBase
    {
      #region construction and cleanup

      /// <summary>
      /// Constructor
      /// </summary>
      public AcquisitionIdleToBooleanConverter()
      {
      }

      #endregion 

      /// <summary>
      /// Converter
      /// </summary>
      public override object Convert(object value,
                                     Type targetType,
                                     object parameter,
                                     System.Globalization.CultureInfo culture)                                     
      {
        // Only a boxed ScanStatus can match. Null or any other type falls through to false.
        if (value is ScanStatus)
        {
          return ((ScanStatus)value == ScanStatus.Idle);
        }
        return false;
      }
     
    }
}
