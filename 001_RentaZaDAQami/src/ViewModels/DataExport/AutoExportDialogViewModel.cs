/*
 * Edits the automatic export preferences. The constructor copies six values from the preferences
 * service into bindable properties: export mode, precision, relative-time flag, quoting flag,
 * value separator and decimal format. The view changes these properties with change notifications.
 * SaveSettings writes all six back. Until SaveSettings is called, edits stay in this object and
 * the preferences are untouched. Each choice list holds every value of its enum.
 */
using System.Collections.Generic;
using RentaZa.DAQami.DataExporters;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.Service.Preferences;

namespace RentaZa.DAQami.ViewModels.DataExport
{
    public class AutoExportDialogViewModel : ViewModel
    {
        #region Fields

        private AutoExportMode _selectedExportMode;
        private bool _useRelativeTime;
        private int _dataPrecision;
        private SeparatorType _separator;
        private DecimalFormat _decimalFormat;
        private bool _doubleQuotesAroundValues;

        /// <summary>
        /// Enum.GetValues returns every declared value, ordered by underlying value, so the cast to
        /// the typed array holds. The three lists are built once for each instance.
        /// </summary>
        private readonly IList<AutoExportMode> _availableExportModes = (AutoExportMode[])
            System.Enum.GetValues(typeof(AutoExportMode));

        private readonly IList<SeparatorType> _availableSeparators = (SeparatorType[])
            System.Enum.GetValues(typeof(SeparatorType));

        private readonly IList<DecimalFormat> _availableDecimalFormats = (DecimalFormat[])
            System.Enum.GetValues(typeof(DecimalFormat));
        #endregion

        #region Constructors

        public AutoExportDialogViewModel()
            : base()
        {
            // At design time nothing is read from App.Services. Every property keeps its zero or
            // false default.
            if (!IsDesignTime)
            {
                PreferencesService preferences = App.Services.Preferences;

                // Each assignment goes through its setter, so a value that differs from the
                // default raises a change notification.
                this.SelectedExportMode = preferences.AutoExport.Value;
                this.DataPrecision = preferences.AutoExportPrecision.Value;
                this.UseRelativeTime = preferences.AutoExportUseRelativeTime.Value;
                this.DoubleQuotesAroundValues = preferences.AutoExportDoubleQuotesAroundValues.Value;
                this.Separator = preferences.AutoExportValueSeparator.Value;
                this.DecimalFormat = preferences.AutoExportDecimalSeparator.Value;
            }
        }
        #endregion

        #region Public Methods

        public IList<AutoExportMode> AvailableExportModes
        {
            get { return _availableExportModes; }
        }

        public AutoExportMode SelectedExportMode
        {
            get { return _selectedExportMode; }
            set
            {
                if (_selectedExportMode != value)
                {
                    _selectedExportMode = value;
                    OnPropertyChanged("SelectedExportMode");
                }
            }
        }


        public bool UseRelativeTime
        {
            get { return _useRelativeTime; }
            set
            {
                if (_useRelativeTime != value)
                {
                    _useRelativeTime = value;
                    OnPropertyChanged("UseRelativeTime");
                }
            }
        }

        public bool DoubleQuotesAroundValues
        {
            get { return _doubleQuotesAroundValues; }
            set
            {
                if (_doubleQuotesAroundValues != value)
                {
                    _doubleQuotesAroundValues = value;
                    OnPropertyChanged("DoubleQuotesAroundValues");
                }
            }
        }

        public IList<DecimalFormat> AvailableDecimalFormats
        {
            get { return _availableDecimalFormats; }
        }

        public DecimalFormat DecimalFormat
        {
            get { return _decimalFormat; }
            set
            {
                if (_decimalFormat != value)
                {
                    _decimalFormat = value;
                    OnPropertyChanged("DecimalFormat");
                }
            }
        }

        public IList<SeparatorType> AvailableSeparators 
        {
            get { return _availableSeparators; }
        }

        public SeparatorType Separator
        {
            get { return _separator; }
            set
            {
                if (_separator != value)
                {
                    _separator = value;
                    OnPropertyChanged("Separator");
                }
            }
        }

        /// <summary>
        /// Any int is stored and later saved as given. This class applies no range to it.
        /// </summary>
        public int DataPrecision
        {
            get { return _dataPrecision; }
            set
            {
                if (_dataPrecision != value)
                {
                    _dataPrecision = value;
                    OnPropertyChanged("DataPrecision");
                }
            }
        }

        /// <summary>
        /// Copies each property to the preference entry it was loaded from. DecimalFormat goes to
        /// AutoExportDecimalSeparator, and Separator goes to AutoExportValueSeparator.
        /// </summary>
        public void SaveSettings()
        {
            PreferencesService preferences = App.Services.Preferences;

            preferences.AutoExport.Value = this.SelectedExportMode;
            preferences.AutoExportPrecision.Value = this.DataPrecision;
            preferences.AutoExportUseRelativeTime.Value = this.UseRelativeTime;
            preferences.AutoExportDoubleQuotesAroundValues.Value = this.DoubleQuotesAroundValues;
            preferences.AutoExportDecimalSeparator.Value = this.DecimalFormat;
            preferences.AutoExportValueSeparator.Value = this.Separator;
        }
         
        #endregion 
    }
}
