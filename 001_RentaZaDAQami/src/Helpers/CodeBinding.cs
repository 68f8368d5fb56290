using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RentaZa.DAQami.Helpers
{
    /// <summary>
    /// A binding made in code to one property path (dots allowed) of one source object. The
    /// multi-item controls keep one per selected item to read and write the shared member and to
    /// hear when an item changes it. Reading goes through a WPF binding, so read-only members work
    /// too; writing sets the member at the end of the path.
    /// </summary>
    public class CodeBinding : DependencyObject
    {
        private static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof(object), typeof(CodeBinding), new PropertyMetadata(null, OnValueChanged));

        private readonly object _source;
        private readonly string _propertyPath;

        public CodeBinding(object source, string propertyPath)
        {
            _source = source;
            _propertyPath = propertyPath;

            var binding = new Binding(propertyPath)
            {
                Source = source,
                Mode = BindingMode.OneWay
            };
            BindingOperations.SetBinding(this, ValueProperty, binding);
        }

        /// <summary>
        /// Raised whenever the value at the path changes, also after <see cref="SetValue"/> when
        /// the source reports the change.
        /// </summary>
        public event EventHandler ValueChanged = delegate { };

        public object GetValue()
        {
            return GetValue(ValueProperty);
        }

        /// <summary>
        /// Writes the value to the member at the end of the path, converted to its type (a double
        /// from a numeric box becomes an int member's value, for example).
        /// </summary>
        public void SetValue(object value)
        {
            string[] parts = _propertyPath.Split('.');
            object target = _source;
            for (int i = 0; i < parts.Length - 1 && target != null; i++)
                target = TypeDescriptor.GetProperties(target)[parts[i]].GetValue(target);
            if (target == null)
                return;

            PropertyDescriptor property = TypeDescriptor.GetProperties(target)[parts[parts.Length - 1]];
            property.SetValue(target, ConvertTo(value, property.PropertyType));
        }

        private static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;

            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying.IsEnum)
                return Enum.ToObject(underlying, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying))
                return System.Convert.ChangeType(value, underlying, CultureInfo.CurrentCulture);

            return TypeDescriptor.GetConverter(underlying).ConvertFrom(value);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var codeBinding = (CodeBinding)d;
            codeBinding.ValueChanged(codeBinding, EventArgs.Empty);
        }
    }
}
