/*
 * Base for multi-binding converters; ProvideValue returns the instance itself so a converter can
 * be used directly as a XAML markup extension.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace RentaZa.DAQami.Converters
{
    public abstract class MultiValueConverterBase : MarkupExtension, IMultiValueConverter
    {
#pragma warning disable 1591
        /// <summary>
        /// Both directions throw NotSupportedException unless overridden.
        /// </summary>
        public virtual object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
        public virtual object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
        public override object ProvideValue(IServiceProvider serviceProvider) { return this; }
#pragma warning restore 1591
    }
}
