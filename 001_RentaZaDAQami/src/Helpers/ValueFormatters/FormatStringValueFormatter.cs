/*
 * Formats values with a .NET format string and an optional format provider, handing its Formatter
 * method to the base class through SetFormatter. Changing FormatString or FormatProvider raises a
 * property change and calls Invalidate.
 */
using System;

namespace RentaZa.DAQami.Helpers.ValueFormatters
{
    public class FormatStringValueFormatter : ValueFormatterBase
    {
        private string _formatString;
        private IFormatProvider _formatProvider;

        public FormatStringValueFormatter()
        {
            SetFormatter(Formatter);
        }

        public FormatStringValueFormatter(string format)
        {
            FormatString = format;
            SetFormatter(Formatter);
        }

        /// <summary>
        /// Null gives an empty string; values that are not IFormattable, and all values when no
        /// format string is set, fall back to ToString(). For example, 3.14159 with "F2" gives
        /// 3.14, with the decimal separator taken from FormatProvider, or from the current culture
        /// when FormatProvider is null.
        /// </summary>
        private string Formatter(object value)
        {
            if (value == null)
                return String.Empty;

            if (!(value is IFormattable))
                return value.ToString();

            string formatString = FormatString;
            if (!String.IsNullOrEmpty(formatString))
                return ((IFormattable)value).ToString(formatString, FormatProvider);

            return value.ToString();
        }

        public string FormatString
        {
            get { return _formatString; }
            set
            {
                if (_formatString != value)
                {
                    _formatString = value;
                    OnPropertyChanged("FormatString");
                    Invalidate();
                }
            }
        }

        public IFormatProvider FormatProvider
        {
            get { return _formatProvider; }
            set
            {
                if (_formatProvider != value)
                {
                    _formatProvider = value;
                    OnPropertyChanged("FormatProvider");
                    Invalidate();
                }
            }
        }
    }
}
