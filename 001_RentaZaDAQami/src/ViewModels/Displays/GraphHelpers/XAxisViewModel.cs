using NationalInstruments.Controls;

namespace RentaZa.DAQami.ViewModels.Displays.GraphHelpers
{
    /// <summary>
    /// ViewModel for the GraphParameters class that contains all of the x axis parameters.
    /// </summary>
    public class XAxisViewModel : ViewModel
    {
        /// <summary>
        /// Default number of divisions shown on the xaxis.
        /// </summary>
        public const int XAXIS_MAJOR_DIVISIONS = 9;

        /// <summary>
        /// Minor divisions.
        /// </summary>
        public const int XAXIS_MINOR_DIVISIONS = 5;

        // data fields
        private bool _hideValues;
        /// <summary>
        /// Held in sync with the XAxisDisplayMode preference; a direct set lasts only until that
        /// preference next changes.
        /// </summary>
        private XAxisDisplayModes _displayMode;
        /// <summary>
        /// Shared by every instance, so all x axes split their range into the same count of
        /// divisions.
        /// </summary>
        private static readonly RangeDivisionsMode _rangeModeMajor = RangeDivisionsMode.CreateCountMode(XAXIS_MAJOR_DIVISIONS);
        private static readonly RangeDivisionsMode _rangeModeMinor = RangeDivisionsMode.CreateCountMode(XAXIS_MINOR_DIVISIONS);

        /// <summary>
        /// Mode used in Range major divisions.
        /// </summary>
        public static RangeDivisionsMode RangeModeMajor { get { return _rangeModeMajor; } }

        /// <summary>
        /// Default for minor divisions.
        /// </summary>
        public static RangeDivisionsMode RangeModeMinor { get { return _rangeModeMinor; } }

        /// <summary>
        /// Constructor initializes the display mode from the preferences and tracks its changes.
        /// </summary>
        public XAxisViewModel()
        {
            // Takes the current preference first, so a new axis is correct before any change event
            // arrives.
            DisplayMode = App.Services.Preferences.XAxisDisplayMode.Value;
            // The weak event manager keeps the long-lived preference from holding this view model
            // alive; only changes to "Value" are forwarded.
            System.ComponentModel.PropertyChangedEventManager.AddHandler(App.Services.Preferences.XAxisDisplayMode, OnXAxisDisplayModePreferenceChanged, "Value");
        }
        private void OnXAxisDisplayModePreferenceChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            DisplayMode = App.Services.Preferences.XAxisDisplayMode.Value;
        }

        /// <summary>
        /// X-axis display mode.
        /// </summary>
        public XAxisDisplayModes DisplayMode
        {
            get { return _displayMode; }
            set
            {
                if (_displayMode != value)
                {
                    _displayMode = value;
                    OnPropertyChanged("DisplayMode");
                }
            }
        }

        #region axis label
        /// <summary>
        /// Starts from the localized default title and can be overwritten per graph.
        /// </summary>
        private string _label = LocalizedResources.LocalizedLabels.XAxisLabel;

        /// <summary>
        /// X axis title.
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
        #endregion

        #region precision
        /// <summary>
        /// Starts at 3 until a caller sets it.
        /// </summary>
        private int _precision = 3;

        public int Precision
        {
            get { return _precision; }
            set
            {
                if (_precision != value)
                {
                    _precision = value;
                    OnPropertyChanged("Precision");
                }
            }
        }
        #endregion

        #region hide values
        /// <summary>
        /// Hide values on the axis.
        /// </summary>
        public bool HideValues
        {
            get { return _hideValues; }
            set
            {
                if (_hideValues != value)
                {
                    _hideValues = value;
                    OnPropertyChanged("HideValues");
                }
            }
        }
        #endregion

        #region range

        /// <summary>
        /// Default span is 0 to 1, which is why the width field below starts at 1.
        /// </summary>
        private NationalInstruments.Controls.Range<double> _range = new NationalInstruments.Controls.Range<double>(0, 1);

        /// <summary>
        /// The range of the x-axis.
        /// </summary>
        public NationalInstruments.Controls.Range<double> Range
        {
            get { return _range; }
            set
            {
                if (_range != value)
                {
                    _range = value;
                    OnPropertyChanged("Range");
                    // Runs after the Range notification, so listeners to Range may briefly see the
                    // old width. Example: a range of 2 to 7 gives a width of 5.
                    RangeWidth = value.Maximum - value.Minimum;
                }
            }
        }

        /// <summary>
        /// Set only through Range, so it always matches the current range maximum minus minimum.
        /// </summary>
        private double _rangeWidth = 1;

        /// <summary>
        /// Take the range maximum - minimum to get the width.
        /// </summary>
        public double RangeWidth
        {
            get { return _rangeWidth; }
            private set{
                if (_rangeWidth!=value)
                {
                    _rangeWidth = value;
                    OnPropertyChanged("RangeWidth");
                }
            }
        }
        #endregion
    }
}
