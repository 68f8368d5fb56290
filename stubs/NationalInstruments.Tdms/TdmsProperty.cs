// Stand-in for National Instruments Measurement Studio's NationalInstruments.Tdms.TdmsProperty
// (only the members this program calls): a named, typed value on a file, channel group or channel.
using System;
using System.Globalization;

namespace NationalInstruments.Tdms
{
    public class TdmsProperty
    {
        private object _value;

        internal TdmsProperty(string name, TdmsPropertyDataType dataType, object value)
        {
            Name = name;
            DataType = dataType;
            _value = ToStoredValue(dataType, value);
        }

        public string Name { get; private set; }

        public TdmsPropertyDataType DataType { get; private set; }

        /// <summary>The file, channel group or channel that holds the property.</summary>
        internal object Owner { get; set; }

        /// <summary>
        /// The value as a boxed int (I32), string (TdmsString), DateTime (TimeStamp), double
        /// (Double) or bool (Boolean).
        /// </summary>
        public object GetValue()
        {
            return _value;
        }

        /// <summary>Changes the value; it is written to the file like any other change.</summary>
        public void SetValue<T>(T value)
        {
            _value = ToStoredValue(DataType, value);
            TdmsFile file = TdmsFile.FileOf(Owner);
            if (file != null)
                file.WriteProperty(this);
        }

        internal static object ToStoredValue(TdmsPropertyDataType dataType, object value)
        {
            switch (dataType)
            {
                case TdmsPropertyDataType.I32:
                    return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case TdmsPropertyDataType.Double:
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case TdmsPropertyDataType.Boolean:
                    return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                case TdmsPropertyDataType.TimeStamp:
                    return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                case TdmsPropertyDataType.TdmsString:
                    return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
                default:
                    throw new ArgumentOutOfRangeException("dataType");
            }
        }
    }
}
