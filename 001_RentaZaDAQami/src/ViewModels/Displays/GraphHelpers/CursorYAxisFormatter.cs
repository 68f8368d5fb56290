/*
 * Produces the Y-axis text for a graph cursor from the Value and SelectedChannel properties, and
 * ignores the value argument. A digital channel shows Value as a whole number. A CiChannelModel
 * shows a whole number when its units are Ticks or None, and "0" when it has no units. Every other
 * case uses a decimal format with at least three decimals and more optional digits as the value
 * gets smaller.
 */
using RentaZa.DAQami.ViewModels.ChannelModels;
using NationalInstruments;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using System;
using System.Text;
using System.Windows;

namespace RentaZa.DAQami.ViewModels.Displays.GraphHelpers
{
    public class CursorYAxisFormatter : GeneralValueFormatter
    {
        #region members

        /// <summary>
        /// Entry n has three fixed decimals plus n optional ones, so trailing zeros past the third
        /// decimal are dropped.
        /// </summary>
        private static string[] _formats = { "0.000", "0.000#", "0.000##", "0.000###", "0.000####" };
        private const string Y_AXIS_DEFAULT_FORMAT = "0.000";

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(CursorYAxisFormatter));
        public static readonly DependencyProperty SelectedChannelProperty = DependencyProperty.Register("SelectedChannel", typeof(ChannelModel), typeof(CursorYAxisFormatter));

        #endregion members

        #region object overrides

        #endregion object overrides

        #region properties

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public ChannelModel SelectedChannel
        {
            get { return (ChannelModel)GetValue(SelectedChannelProperty); }
            set { SetValue(SelectedChannelProperty, value); }
        }

        #endregion properties

        #region constructors

        #endregion constructors

        #region methods

        #region public

        #endregion public

        #region protected


        protected override string FormatCore<TData>(TData value, ValuePresenterArgs args)
        {
            // A null SelectedChannel matches neither type test and takes the general decimal path
            // at the end.
            if (SelectedChannel is DigitalChannelModel)
            {
                return Value.ToString("0");
            }

            if (SelectedChannel is CiChannelModel)
            {
                UnitsItem unit = ((CiChannelModel)SelectedChannel).CurrentDataChannelModeUnits;
                if (unit == null)
                {
                    return "0";
                }

                if (unit.UnitsType == Hal.Enums.Units.Ticks || unit.UnitsType == Hal.Enums.Units.None)
                {
                    return Value.ToString("0");
                }

                // For example, 0.00042 gives an accuracy of 4, so the format is "0.000#" and the
                // text is "0.0004".
                int accuracy = GetRequiredAccuracy(Value);
                string formatString = GetFormatString(accuracy);

                return Value.ToString(formatString);
            }

            int accuracy2 = GetRequiredAccuracy(Value);
            string formatString2 = GetFormatString(accuracy2);

            return Value.ToString(formatString2);
        }

        #endregion protected

        #region helpers

        /// <summary>
        /// Accuracies from 3 to 7 map directly to table entries 0 to 4, and anything below 3 uses
        /// "0.000"; higher accuracies add (accuracy minus 5) extra '#' characters to the longest
        /// entry, so an accuracy of 8 adds three.
        /// </summary>
        private string GetFormatString(int accuracy)
        {
            if (accuracy >= 3)
            {
                if (accuracy < _formats.Length + 3)
                {
                    return _formats[accuracy - 3];
                }
                else
                {
                    StringBuilder format = new StringBuilder(_formats[_formats.Length - 1]);
                    for (int i = 0; i < (accuracy - _formats.Length); i++)
                    {
                        format.Append("#");
                    }
                    return format.ToString();
                }
            }
            return _formats[0];
        }

        /// <summary>
        /// Gives the number of decimal places needed to reach the value's first significant digit:
        /// ceil(log10(1/|value|)). For example, 0.0042 gives ceil(2.38) = 3; 0 and any magnitude of
        /// 1 or more give 0.
        /// </summary>
        private static int GetRequiredAccuracy(double value)
        {
            if (value == 0)
            {
                return 0;
            }
            double logValue = Math.Log10(1 / Math.Abs(value));
            if (logValue < 0)
            {
                return 0;
            }
            return (int)Math.Ceiling(logValue);
        }
        #endregion helpers
        #endregion methods
    }
}
