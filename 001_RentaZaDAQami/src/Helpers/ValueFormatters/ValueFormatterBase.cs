using System;
using System.ComponentModel;
using NationalInstruments.Controls.Primitives;

namespace RentaZa.DAQami.Helpers.ValueFormatters
{
    /// <summary>
    /// A graph value formatter whose text comes from a delegate. Invalidate tells the controls that
    /// show the formatted values to format them again, for example after the reference time of the
    /// delegate has changed.
    /// </summary>
    public class ValueFormatterBase : GeneralValueFormatter, INotifyPropertyChanged
    {
        private Func<object, string> _formatter;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetFormatter(Func<object, string> formatter)
        {
            _formatter = formatter;
            Invalidate();
        }

        /// <summary>
        /// Raises Changed, which makes the graph format its values again. Time information changes
        /// arrive on acquisition threads, so the change is raised on the formatter's own thread.
        /// </summary>
        public void Invalidate()
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(Invalidate));
                return;
            }

            WritePreamble();
            WritePostscript();
        }

        protected override string FormatCore<TData>(TData value, ValuePresenterArgs args)
        {
            if (_formatter == null)
                return base.FormatCore(value, args);

            return _formatter(value);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
