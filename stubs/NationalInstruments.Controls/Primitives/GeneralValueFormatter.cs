// Stand-in for NationalInstruments.Controls.Primitives.GeneralValueFormatter (National Instruments
// Measurement Studio): turns a value into the text a graph shows (axis values, cursor readouts).
// It is a Freezable so formatters declared in XAML can carry bindings; a change of any of its
// dependency properties raises Changed, which makes the graph format its texts again.
using System;
using System.Globalization;
using System.Windows;

namespace NationalInstruments.Controls.Primitives
{
    public class GeneralValueFormatter : Freezable
    {
        public string Format<TData>(TData value, ValuePresenterArgs args)
        {
            return FormatCore(value, args);
        }

        /// <summary>
        /// Default text: the value's own ToString with the current culture.
        /// </summary>
        protected virtual string FormatCore<TData>(TData value, ValuePresenterArgs args)
        {
            object boxed = value;
            if (boxed == null)
            {
                return string.Empty;
            }

            IFormattable formattable = boxed as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.CurrentCulture) : boxed.ToString();
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }
}
