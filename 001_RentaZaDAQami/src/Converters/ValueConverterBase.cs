using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// A base class to service all value converters that are defined for this project.
    /// </summary>
    public abstract class ValueConverterBase : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueConverterBase"/> class.
        /// </summary>
        public ValueConverterBase()
            : base()
        {
        }
#pragma warning disable 1591
        /// <summary>
        /// Converters are one-way unless they override these; ProvideValue returns the same
        /// instance so the class can be written inline in bindings.
        /// </summary>
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotSupportedException(); }
        public override object ProvideValue(IServiceProvider serviceProvider) { return this; }
#pragma warning restore 1591
    }
}
