/*
 * Backs the export options dialog. At construction it scans all configured devices for input
 * channels that hold data, takes the earliest and latest sample times as absolute bounds, turns
 * them into seconds from acquisition start, and loads the format settings from saved preferences.
 * The range can be edited either as absolute date/times or as relative seconds. Each setter clamps
 * to the computed bounds and updates its partner, so both forms stay in step. GetCurrentOptions
 * packs the current state into ExportOptions, which is used by the inherited Export command and by
 * the preview window that DoOpenPreview opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using RentaZa.DAQami.Commands;
using RentaZa.DAQami.DataExporters;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.ChannelModels.Data;
using RentaZa.DAQami.ViewModels.DeviceModels;
using RentaZa.DAQami.Views;
using NationalInstruments;
using System.Windows.Input;
using System.Windows.Threading;
using Telerik.Windows.Controls;

using RentaZa.DAQami.Shared;

namespace RentaZa.DAQami.ViewModels.DataExport
{
    public class ExportOptionsWindowViewModel : DataExportingViewModel
    {
        #region Fields

        private readonly ICommand _openPreview;
        private readonly ICommand _browse;

        /// <summary>
        /// Each list holds every value of its enum in declaration order, to supply the dialog's
        /// choices.
        /// </summary>
        private readonly IList<SeparatorType> _availableSeparators = (SeparatorType[])Enum.GetValues(typeof(SeparatorType));
        private readonly IList<DecimalFormat> _availableDecimalFormats = (DecimalFormat[])Enum.GetValues(typeof(DecimalFormat));

        /// <summary>
        /// Origin for converting between absolute and relative times; InitOptions sets it before
        /// any range setter runs, because those setters add it or subtract it.
        /// </summary>
        private PrecisionDateTime _acqStartTime;

        private PrecisionDateTime _startDateTime;
        private PrecisionDateTime _minDateTime;
        private PrecisionDateTime _maxDateTime;
        private PrecisionDateTime _endDateTime;

        private double _minRelativeTime;
        private double _maxRelativeTime;

        private double _relativeStartTime;
        private double _relativeEndTime;

        private int _dataPrecision;
        private bool _useRelativeTime;
        private bool _limitRange;
        private SeparatorType _separator;
        private DecimalFormat _decimalFormat;
        private bool _doubleQuotesAroundValues;

        #endregion

        /// <summary>
        /// Computed from CurrentCulture once, when the class is first used, so a later culture
        /// change is not picked up. Static initializers run in text order, which is why
        /// DateTimePattern must stay below the two patterns it joins.
        /// </summary>
        public static string DatePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
        public static string TimePattern = TimeFormatter.GetPreciseTimeFormat(CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern, 3);
        public static string DateTimePattern = DatePattern + " " + TimePattern;

        /// <summary>
        /// Infinite bounds mean no range was given. LimitRange ends up false, and the clamps pin
        /// start and end to the full span of the data.
        /// </summary>
        public ExportOptionsWindowViewModel() : this(double.NegativeInfinity, double.PositiveInfinity) { }

        public ExportOptionsWindowViewModel(double rangeMin, double rangeMax)
            : base(App.Services.Preferences.ExportLocation.Value)
        {
            // Design mode returns before InitOptions, so both commands stay null and every option
            // keeps its default value.
            if (DAQamiViewModelBase.IsDesignTime)
            {
                // when we're in design mode, just set up enough stuff to make things work
                ExportPath = @"C:\Some\Fake\Path\";
                return;
            }

            InitOptions(rangeMin, rangeMax);

            _openPreview = new DelegateCommand(DoOpenPreview);
            _browse = new DelegateCommand(DoBrowse);
        }

        /// <summary>
        /// Validation runs before the preview is built, so an inverted limited range shows the
        /// error message and no preview window opens.
        /// </summary>
        public void DoOpenPreview(object parameter)
        {
            var options = GetCurrentOptions();
            // if validation fails, exit doing nothing
            if (!CheckOptions(options))
            {
                return;
            }

            // show preview window and if the user pressed OK, close this window too
            var previewWindowViewModel = new DataExportPreviewWindowViewModel(ExportPath, options);
            // ShowDialog gives a bool?; only true closes this dialog, while false or null leave it
            // open.
            if (RentaZa.DAQami.Helpers.DialogManager.ShowDialog<DataExportPreviewWindow>(this, previewWindowViewModel) == true)
            {
                DialogResult = true;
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

        public ICommand OpenPreview
        {
            get { return _openPreview; }
        }

        public ICommand Browse
        {
            get { return _browse; }
        }

        /// <summary>
        /// A null or blank result from the folder browser leaves ExportPath as it was.
        /// </summary>
        public void DoBrowse(object parameter)
        {
            var path = FileDialogs.BrowseFolder(ExportPath);
            if (!string.IsNullOrWhiteSpace(path))
            {
                ExportPath = path;
            }
        }

        /// <summary>
        /// Order matters: the bounds and _acqStartTime must be set before RelativeStartTime and
        /// RelativeEndTime, because those setters clamp to the bounds and convert using
        /// _acqStartTime.
        /// </summary>
        private void InitOptions(double rangeMin, double rangeMax)
        {
            // get a list of all channels in all devices with input and with data
            IList<IInputChannelModel> channelsWithData = GetChannelsWithData();
            // min date/time
            var minStartTime =
                channelsWithData.Min(channel =>
                {
                    // A channel's earliest exported time is its start time plus the relative time
                    // at StartIndexOffset. PrecisionDateTime is a value type, so Min throws
                    // InvalidOperationException if no channel has data.
                    var td = channel.Data;
                    return td.StartTime.Add(td.RelativeTimeFromIndex(td.StartIndexOffset));
                });
            // Rounding the minimum down and the maximum up keeps every sample inside the bounds: a
            // first sample at 12:00:00.5004 gives a MinDateTime of 12:00:00.500.
            MinDateTime = MillisecondsRounder.RoundDownMillisecondsP(minStartTime);
            // max date/time
            var maxEndTime =
                channelsWithData.Max(channel =>
                {
                    var td = channel.Data;
                    // Count - 1 is the index of the last sample, so the maximum comes from each
                    // channel's final sample.
                    return td.StartTime.Add(td.RelativeTimeFromIndex(td.Count - 1));
                });
            MaxDateTime = MillisecondsRounder.RoundUpMillisecondsP(maxEndTime);

            _acqStartTime = MillisecondsRounder.RoundDownMillisecondsP(Util.GetAcquisitionStartTime());

            // Example: acquisition starts at 12:00:00.000, MinDateTime is 12:00:00.500 and
            // MaxDateTime is 12:00:10.250, giving MinRelativeTime 0.5 and MaxRelativeTime 10.25.
            MinRelativeTime = MinDateTime.Subtract(_acqStartTime).TotalSeconds;
            MaxRelativeTime = MaxDateTime.Subtract(_acqStartTime).TotalSeconds;

            var preferences = App.Services.Preferences;
            DataPrecision = preferences.ExportPrecision.Value;
            UseRelativeTime = preferences.ExportUseRelativeTime.Value;
            Separator = preferences.ExportSeparator.Value;
            DecimalFormat = preferences.ExportDecimalSeparator.Value;
            DoubleQuotesAroundValues = preferences.ExportDoubleQuotesAroundValues.Value;

            // The range is limited only when both ends are finite. If just one end is infinite,
            // LimitRange is false, but the finite end is still applied through the clamps below.
            LimitRange = !double.IsInfinity(rangeMin) && !double.IsInfinity(rangeMax);
            // The setter clamps the value, so negative infinity becomes MinRelativeTime and
            // positive infinity becomes MaxRelativeTime.
            RelativeStartTime = rangeMin;
            RelativeEndTime = rangeMax;

            // If a clamped relative time equals the field's current value (for example 0), its
            // setter does nothing and never updates the date/time. These explicit assignments keep
            // the two forms in step.
            StartDateTime = _acqStartTime.AddSeconds(RelativeStartTime);
            EndDateTime = _acqStartTime.AddSeconds(RelativeEndTime);
        }

        protected override ExportOptions GetCurrentOptions()
        {
            return new ExportOptions(DataPrecision, UseRelativeTime, Separator, DecimalFormat, DoubleQuotesAroundValues, LimitRange, RelativeStartTime, RelativeEndTime);
        }

        private static IList<IInputChannelModel> GetChannelsWithData()
        {
            var channelsWithData = new List<IInputChannelModel>();

            // The device and channel collections are copied to arrays on the UI thread at Send
            // priority; the loops then walk the copies.
            var deviceModels = Util.InvokeOnUIThread(() => App.Services.DeviceManager.ConfiguredDevices.ToArray(), DispatcherPriority.Send);
            foreach (var device in deviceModels)
            {
                ChannelModel[] channels = Util.InvokeOnUIThread(() => device.Channels.ToArray(), DispatcherPriority.Send);
                foreach (ChannelModel channel in channels)
                {
                    // Only input channels are cast to IInputChannelModel; every other direction is
                    // skipped first.
                    if (channel.Direction != IODirection.Input)
                    {
                        continue;
                    }

                    var inputChannel = (IInputChannelModel)channel;
                    // Channels with no samples are left out, so every channel given to Min and Max
                    // has a first and a last sample.
                    if (inputChannel.Data.Any())
                    {
                        channelsWithData.Add(inputChannel);
                    }
                }
            }
            return channelsWithData;
        }

        public bool LimitRange
        {
            get { return _limitRange; }
            set
            {
                if (_limitRange != value)
                {
                    _limitRange = value;
                    OnPropertyChanged("LimitRange");
                }
            }
        }

        public PrecisionDateTime MinDateTime
        {
            get { return _minDateTime; }
            set
            {
                if (_minDateTime != value)
                {
                    _minDateTime = value;
                    OnPropertyChanged("MinDateTime");
                }
            }
        }

        public PrecisionDateTime MaxDateTime
        {
            get { return _maxDateTime; }
            set
            {
                if (_maxDateTime != value)
                {
                    _maxDateTime = value;
                    OnPropertyChanged("MaxDateTime");
                }
            }
        }

        public PrecisionDateTime? StartDateTime
        {
            get { return _startDateTime; }
            set
            {
                // A null value, such as a cleared date picker, is ignored and keeps the stored
                // time.
                if (!value.HasValue) return;

                // After clamping, the relative setter is called and in turn sets StartDateTime.
                // That second call finds an equal value and stops, so the two updates settle
                // without looping.
                var startTime = MathUtils.Clamp(value.Value, MinDateTime, MaxDateTime);
                if (_startDateTime != startTime)
                {
                    _startDateTime = startTime;
                    OnPropertyChanged("StartDateTime");
                    // update relative time from datetime
                    RelativeStartTime = startTime.Subtract(_acqStartTime).TotalSeconds;
                }
            }
        }

        public PrecisionDateTime? EndDateTime
        {
            get { return _endDateTime; }
            set
            {
                if (!value.HasValue) return;

                // The start and end are clamped separately, so end can fall before start.
                // CheckOptions rejects that case when LimitRange is on.
                var endTime = MathUtils.Clamp(value.Value, MinDateTime, MaxDateTime);
                if (_endDateTime != endTime)
                {
                    _endDateTime = endTime;
                    OnPropertyChanged("EndDateTime");
                    // update relative time from datetime
                    RelativeEndTime = endTime.Subtract(_acqStartTime).TotalSeconds;
                }
            }
        }

        public double MinRelativeTime
        {
            get { return _minRelativeTime; }
            set
            {
                if (_minRelativeTime != value)
                {
                    _minRelativeTime = value;
                    OnPropertyChanged("MinRelativeTime");
                }
            }
        }

        public double MaxRelativeTime
        {
            get { return _maxRelativeTime; }
            set
            {
                if (_maxRelativeTime != value)
                {
                    _maxRelativeTime = value;
                    OnPropertyChanged("MaxRelativeTime");
                }
            }
        }

        public double RelativeStartTime
        {
            get { return _relativeStartTime; }
            set
            {
                // Example: a value of 12 with MaxRelativeTime 10.25 is pinned to 10.25, and
                // StartDateTime becomes the acquisition start plus 10.25 s.
                var pinnedTime = MathUtils.Clamp(value, MinRelativeTime, MaxRelativeTime);
                if (_relativeStartTime != pinnedTime)
                {
                    _relativeStartTime = pinnedTime;
                    OnPropertyChanged("RelativeStartTime");
                    // update datetime from relative time
                    StartDateTime = _acqStartTime.AddSeconds(pinnedTime);
                }
            }
        }

        public double RelativeEndTime
        {
            get { return _relativeEndTime; }
            set
            {
                // Same clamp-and-sync rule as RelativeStartTime, which keeps EndDateTime equal to
                // _acqStartTime plus this value.
                var pinnedTime = MathUtils.Clamp(value, MinRelativeTime, MaxRelativeTime);
                if (_relativeEndTime != pinnedTime)
                {
                    _relativeEndTime = pinnedTime;
                    OnPropertyChanged("RelativeEndTime");
                    // update datetime from relative time
                    EndDateTime = _acqStartTime.AddSeconds(pinnedTime);
                }
            }
        }
    }
}
