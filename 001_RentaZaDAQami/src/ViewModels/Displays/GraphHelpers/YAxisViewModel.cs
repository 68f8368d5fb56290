/*
 * Holds the y-axis state a graph binds to: whether the analog axis is shown, its title, its value
 * range and its scale mode. Each setter raises a change notification only when the value actually
 * differs. Reset is the only behaviour beyond plain properties, returning the range to its default
 * unless the scale mode pins it.
 */
using NationalInstruments.Controls;

namespace RentaZa.DAQami.ViewModels.Displays.GraphHelpers
{
    public class YAxisViewModel : ViewModel
    {
        private YAxisScaleEnum _scaleMode;
        private bool _analogAxisVisible;
        public bool AnalogAxisVisible
        {
            get { return _analogAxisVisible; }
            set
            {
                if (_analogAxisVisible != value)
                {
                    _analogAxisVisible = value;
                    OnPropertyChanged("AnalogAxisVisible");
                }
            }
        }

        public Range<double> Range
        {
            get { return _range; }
            set
            {
                if (_range != value)
                {
                    _range = value;
                    OnPropertyChanged("Range");
                }
            }
        }
        /// <summary>
        /// Default range of -10 to 10. Reset builds a fresh range with the same bounds rather than
        /// reading this field.
        /// </summary>
        private Range<double> _range = new Range<double>(-10, 10); //Default Range
        private Range<double> _rangeFixedScale = new Range<double>(-10, 10); //Fixed Scale Range
        private string _label = LocalizedResources.LocalizedLabels.YAxisLabel;

        /// <summary>
        /// Y axis title
        /// </summary>
        public string Label
        {
            get { return _label; }
            set
            {
                if (_label != value)
                {
                    _label = value;
                    OnPropertyChanged("Label");
                }
            }
        }
        public YAxisScaleEnum ScaleMode
        {
            get { return _scaleMode; }
            set
            {
                if (_scaleMode != value)
                {
                    _scaleMode = value;
                    OnPropertyChanged("ScaleMode");
                }
            }
        }

        /// <summary>
        /// In Fixed scale mode the range is left alone, and any other mode gets -10 to 10 back.
        /// </summary>
        public void Reset()
        {
            if (ScaleMode != YAxisScaleEnum.Fixed)
            {
                Range = new Range<double>(-10, 10);
            }
        }
    }
}
