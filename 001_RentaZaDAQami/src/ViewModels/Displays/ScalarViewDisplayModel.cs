/*
 * Shows one live numeric value per input channel and keeps those values in step with a time
 * position chosen on a scroll bar. The display model owns a parallel list of per-channel row
 * models that mirrors its Traces list through insert, move, remove and clear, and edits to that
 * list are made through Util.InvokeOnUIThread. A dispatcher timer re-reads every row's value about
 * fifteen times a second, and moving the scroll bar index re-reads them at once. Zoom level,
 * channel start time, scan rate and available data range all feed UpdateScrollBarMinMax, which
 * fits a window of the zoomed width inside the data range. Nested row models add hex display for
 * counter channels and LED row layouts for digital ports.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using MelvaVik;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Helpers.Extensions;
using RentaZa.DAQami.Helpers.ValueFormatters;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.ChannelModels.Data;
using RentaZa.DAQami.ViewModels.Displays.Settings;
using RentaZa.DAQami.ViewModels.Displays.Zoom;
using RentaZa.DAQami.ViewModels.MenuItems;
using RentaZa.DAQami.Views.Displays.Settings;
using Telerik.Windows.Controls;

namespace RentaZa.DAQami.ViewModels.Displays
{
    /// <summary>
    /// Holds the scroll window, the x-axis label formatters, the context menu and the rows, and
    /// persists font size and rows through GetSerializableProperties and the DeserializationResult
    /// constructor.
    /// </summary>
    public class ScalarViewDisplayModel : InputDisplayModel
    {
        #region Constants

        private const int VERSION = 256;

        private const int MAX_FPS = 15;
        /// <summary>
        /// Integer division gives 1000 / 15 = 66 ms, which becomes the update timer's interval.
        /// </summary>
        private const int MIN_MS_BETWEEN_FRAMES = 1000 / MAX_FPS;

        private const double MIN_ZOOM_FACTOR = 1;
        /// <summary>
        /// Zoom factors run from 1, the whole data range, to 256, where the scroll window is 1/256
        /// of the range wide.
        /// </summary>
        private const double MAX_ZOOM_FACTOR = 256;

        /// <summary>
        /// These strings are the keys written into saved displays, so changing one would stop
        /// TryGetValue/GetValue from finding values saved under the old key.
        /// </summary>
        private static class SerializerKeys
        {
            public const string ValueFontSize = "ValueFontSize";
            public const string ScalarChannels = "ScalarChannels";
        }

        #endregion

        #region Instance Members

        /// <summary>
        /// The value font size starts at 24, the same default the deserializing constructor uses
        /// when the key is absent.
        /// </summary>
        private int _valueFontSize = 24;
        private int _unitsFontSize = 14;
        private double _dataRangeSeconds;

        private MultiplierBasedZoomLevelViewModel _zoomLevelVm = new MultiplierBasedZoomLevelViewModel(MIN_ZOOM_FACTOR, MAX_ZOOM_FACTOR, true);
        private ValueFormatter<double> _xAxisValueFormatter;
        /// <summary>
        /// One formatter per x-axis mode; SetXAxisValueFormatter copies one of these into
        /// XAxisValueFormatter, so they must exist before a mode is applied.
        /// </summary>
        private ValueFormatter<double> AbsoluteTimeFormatter;
        private ValueFormatter<double> RelativeTimeFormatter;
        private ValueFormatter<double> SampleCountFormatter;

        private DispatcherTimer _updateTimer;

        /// <summary>
        /// The writable list stays private, and bindings only see the read-only wrapper exposed by
        /// ScalarChannels; both are created on the UI thread.
        /// </summary>
        private ObservableCollection<ScalarChannelModel> _scalarChannels;
        private ReadOnlyObservableCollection<ScalarChannelModel> _scalarChannelsAsReadOnly;

        private bool _isScrolling;
        private XAxisDisplayModes _xAxisDisplayMode;
        private IList<MenuItemViewModel> _contextMenu;

        #endregion

        /// <summary>
        /// The designer path builds one sample row: a red channel in volts with the three points
        /// 10, 100 and 1000. Timers, handlers and preferences set up by Init are skipped there.
        /// </summary>
        public ScalarViewDisplayModel()
        {
            if (IsDesignTime)
            {
                _scalarChannels = new ObservableCollection<ScalarChannelModel>();
                _scalarChannelsAsReadOnly = new ReadOnlyObservableCollection<ScalarChannelModel>(_scalarChannels);

                AiChannelModel cm = new AiChannelModel();
                cm.Color = System.Windows.Media.Brushes.Red;
                cm.SelectedUnits = cm.SupportedUnits.First(item => { return item.UnitsType == Units.Volts; });
                cm.Data.Reset(NationalInstruments.PrecisionDateTime.Now, 1, false, 0);
                cm.Data.StartAddingData();
                cm.Data.AddData(new double[] { 10, 100, 1000 });
                cm.Data.StopAddingData();

                _scalarChannels.Add(new ScalarChannelModel(cm, this));
            }
            else
            {
                // Init runs before the row list exists, so nothing it starts may touch
                // _scalarChannels until the invoke below has created it.
                Init();

                // Create scalar channels
                Util.InvokeOnUIThread(() =>
                {
                    _scalarChannels = new ObservableCollection<ScalarChannelModel>();
                    _scalarChannelsAsReadOnly = new ReadOnlyObservableCollection<ScalarChannelModel>(_scalarChannels);
                }, DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// Files newer than version 3 store the rows themselves. Older files have no rows, so they
        /// are rebuilt from Traces in their order.
        /// </summary>
        public ScalarViewDisplayModel(DeserializationResult properties)
            : base(properties)
        {
            Init();

            if (properties.FileVersion > 3)
            {
                // Restored rows get back their display reference later through
                // ParentNodeDeserializationComplete, not through this constructor.
                IList<ScalarChannelModel> scalarChannels = properties.GetValue<IList<ScalarChannelModel>>(SerializerKeys.ScalarChannels);
                Util.InvokeOnUIThread(() =>
                {
                    _scalarChannels = new ObservableCollection<ScalarChannelModel>(scalarChannels);
                    _scalarChannelsAsReadOnly = new ReadOnlyObservableCollection<ScalarChannelModel>(_scalarChannels);
                }, DispatcherPriority.Send);

                // Add channel model weak time info/data range changed handlers
                foreach (ScalarChannelModel scm in scalarChannels)
                {
                    IInputChannelModel cm = scm.ChannelModel;
                    // Restored rows did not pass through InsertScalarChannel, so the time-info and
                    // data-range handlers it would have added are attached here instead.
                    PropertyChangedEventManager.AddHandler(cm.Data, OnChannelModelTimeInfoChanged, "StartTime");
                    PropertyChangedEventManager.AddHandler(cm.Data, OnChannelModelTimeInfoChanged, "ScanRate");

                    WeakEventHandlers.AddWeakAvailableDataRangeChangedHandler(cm.Data, OnAvailableDataRangeChanged);
                    // Each restored row gets a value for the current index at once instead of
                    // waiting for the first timer tick.
                    scm.UpdateValue(ScrollBarIndex, Util.GetAcquisitionStartTime());
                }

                UpdateScrollBarMinMax();
            }
            else
            {
                Util.InvokeOnUIThread(() =>
                {
                    _scalarChannels = new ObservableCollection<ScalarChannelModel>();
                    _scalarChannelsAsReadOnly = new ReadOnlyObservableCollection<ScalarChannelModel>(_scalarChannels);

                    for (int i = 0; i < Traces.Count; i++)
                    {
                        ChannelModel traceCm = Traces[i];
                        // InsertScalarChannel also attaches the data handlers for each rebuilt
                        // row.
                        InsertScalarChannel(i, (IInputChannelModel)traceCm);
                    }
                }, DispatcherPriority.Send);
            }

            UpdateScrollBarEnabled();

            // Added value font size in add'l properties. Fine to leave as optional.
            int valueFontSize = properties.TryGetValue<int>(SerializerKeys.ValueFontSize, 24);
            // A missing ValueFontSize key falls back to 24, so files saved without it still load.
            Util.InvokeOnUIThread(() => { ValueFontSize = valueFontSize; }, DispatcherPriority.Send);
        }

        /// <summary>
        /// Adds font size and the row list to the base properties; each row then writes its own
        /// channel and extras through its own GetSerializableProperties.
        /// </summary>
        public override IDictionary<string, object> GetSerializableProperties()
        {
            IDictionary<string, object> properties = base.GetSerializableProperties();
            properties.Add(SerializerKeys.ValueFontSize, ValueFontSize);
            properties.Add(SerializerKeys.ScalarChannels, ScalarChannels);

            return properties;
        }

        /// <summary>
        /// Shared setup for both runtime constructors: formatters, zoom and file-load handlers,
        /// x-axis mode from preferences, the context menu and the update timer.
        /// </summary>
        private void Init()
        {
            // NOTE: Value formatters must be initialized before zoom level or x-axis value formatter changed event handlers are registered.
            // Otherwise, OnCurrentZoomLevelChanged()/OnXAxisDisplayModePreferenceChanged()
            // will call methods that reference unset (null) value formatter property.
            CreateValueFormatters();

            PropertyChangedEventManager.AddHandler(ZoomLevelVm, OnCurrentZoomLevelChanged, "CurrentZoomLevel");
            WeakEventHandlers.AddWeakFileLoadCompleteHandler(App.Services.HistoryDataService, OnFileLoadComplete);

            // Add xaxis display weak handler
            XAxisDisplayMode = App.Services.Preferences.XAxisDisplayMode.Value;
            PropertyChangedEventManager.AddHandler(App.Services.Preferences.XAxisDisplayMode, OnXAxisDisplayModePreferenceChanged, "Value");

            _contextMenu = new List<MenuItemViewModel>();
            // The menu holds Edit Display, a Zoom submenu wired to the zoom view model's commands,
            // and the shared remove-display item, in that order.
            ContextMenu.Add(new CommandMenuItemViewModel(LocalizedMenuItems.EditDisplay, ShowSettingsCommand));

            var zoomMenuItem = new ParentMenuItemViewModel(
                LocalizedMenuItems.Zoom,
                new MenuItemViewModel[]
                {
                    new CommandMenuItemViewModel(LocalizedMenuItems.ZoomIn, ZoomLevelVm.ZoomInCommand),
                    new CommandMenuItemViewModel(LocalizedMenuItems.ZoomOut, ZoomLevelVm.ZoomOutCommand)
                });

            ContextMenu.Add(zoomMenuItem);
            ContextMenu.Add(RemoveDisplayMenuItem);

            // Create and start updating timer
            Util.InvokeOnUIThread(() =>
            {
                _updateTimer = new DispatcherTimer();
                // The Tick handler is attached through WeakEventManager, which does not hold a
                // strong reference to this model.
                WeakEventManager<DispatcherTimer, EventArgs>.AddHandler(_updateTimer, "Tick", OnUpdateTimerTick);
                _updateTimer.Interval = new TimeSpan(0, 0, 0, 0, MIN_MS_BETWEEN_FRAMES);
                _updateTimer.Start();
            }, DispatcherPriority.Send);
        }

        #region Overrides

        // Zoom

        public override ZoomLevelViewModel ZoomLevelVm { get { return _zoomLevelVm; } }

        /// <summary>
        /// Changing the zoom level changes the window width, so the scroll bar bounds are
        /// recomputed.
        /// </summary>
        private void OnCurrentZoomLevelChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateScrollBarMinMax();
        }

        /// <summary>
        /// The collection of scalar channels, for binding
        /// </summary>
        public ReadOnlyObservableCollection<ScalarChannelModel> ScalarChannels { get { return _scalarChannelsAsReadOnly; } }

        /// <summary>
        /// The sample-count formatter reads SelectedTrace, so its labels are invalidated whenever
        /// the selection changes.
        /// </summary>
        public override ChannelModel SelectedTrace
        {
            get
            {
                return base.SelectedTrace;
            }
            set
            {
                if (base.SelectedTrace != value)
                {
                    base.SelectedTrace = value;

                    if (XAxisValueFormatter != null)
                    {
                        XAxisValueFormatter.Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Adds the trace, then a matching row at the same index so rows and Traces stay in the
        /// same order.
        /// </summary>
        public override void InsertTrace(int index, ChannelModel cm)
        {
            base.InsertTrace(index, cm);
            IInputChannelModel iCm = (IInputChannelModel)cm;
            InsertScalarChannel(index, iCm);
            UpdateScrollBarEnabled();
        }

        public override void InsertTraces(int index, IEnumerable<ChannelModel> traces)
        {
            base.InsertTraces(index, traces);

            Util.GetAcquisitionStartTime();

            // Inserting in reverse at one fixed index keeps the given order: for A, B, C at index
            // 2, C goes in first, then B pushes it to 3, then A pushes both, giving A, B, C.
            foreach (IInputChannelModel iCm in traces.Reverse())
            {
                InsertScalarChannel(index, iCm);
            }

            UpdateScrollBarEnabled();
        }

        /// <summary>
        /// The base call returns the trace's old index, and the row at that index is moved the same
        /// way so the two lists stay aligned.
        /// </summary>
        public override int MoveTrace(int newIndex, ChannelModel cm)
        {
            int oldIndex = base.MoveTrace(newIndex, cm);

            _scalarChannels.Move(oldIndex, newIndex);

            return oldIndex;
        }

        public override void RemoveTrace(ChannelModel cm)
        {
            base.RemoveTrace(cm);
            RemoveScalarChannel(cm);

            UpdateScrollBarEnabled();
        }

        /// <summary>
        /// Rows are removed while Traces still lists the channels, before the base call runs.
        /// </summary>
        public override void ClearTraces()
        {
            foreach (ChannelModel cm in Traces)
            {
                RemoveScalarChannel(cm);
            }

            base.ClearTraces();

            UpdateScrollBarEnabled();
        }

        /// <summary>
        /// Removes every row whose channel is cm; duplicates are caught, and a null row list
        /// (before creation) is skipped.
        /// </summary>
        private void RemoveScalarChannel(ChannelModel cm)
        {
            if (_scalarChannels != null)
            {
                Util.InvokeOnUIThread(() =>
                {
                    // Matches are collected first because removing from an ObservableCollection
                    // while a foreach enumerates it throws InvalidOperationException.
                    IList<ScalarChannelModel> removeList = new List<ScalarChannelModel>();

                    foreach (ScalarChannelModel scm in _scalarChannels)
                    {
                        if (scm.ChannelModel == cm)
                        {
                            removeList.Add(scm);
                        }
                    }

                    foreach (ScalarChannelModel scm in removeList)
                    {
                        _scalarChannels.Remove(scm);
                    }
                }, DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// Creates the row type that matches the channel and inserts it, unless a row for the same
        /// channel already exists, which makes repeated inserts harmless.
        /// </summary>
        private void InsertScalarChannel(int index, IInputChannelModel cm)
        {
            bool alreadyAdded = false;

            Util.InvokeOnUIThread(delegate ()
            {
                // The duplicate check runs on the UI thread, and the flag is read right after the
                // call, so it depends on the delegate having finished by then.
                alreadyAdded = _scalarChannels.FirstOrDefault(scm => scm.ChannelModel == cm) != null;
            }, DispatcherPriority.Send);

            if (!alreadyAdded)
            {
                ScalarChannelModel scm;

                // Add weak handler for StartTime and ScanRate changed
                PropertyChangedEventManager.AddHandler(cm.Data, OnChannelModelTimeInfoChanged, "StartTime");
                PropertyChangedEventManager.AddHandler(cm.Data, OnChannelModelTimeInfoChanged, "ScanRate");
                WeakEventHandlers.AddWeakAvailableDataRangeChangedHandler(cm.Data, OnAvailableDataRangeChanged); 

                // Digital ports and counter channels get subclasses with extra display state;
                // every other input channel gets the plain row.
                if (cm is DigitalPortModel)
                {
                    scm = new ScalarDigitalPortModel((DigitalPortModel)cm, this);
                }
                else if (cm is CiChannelModel)
                {
                    scm = new ScalarCiChannelModel((CiChannelModel)cm, this);
                }
                else
                {
                    scm = new ScalarChannelModel(cm, this);
                }

                // The row gets its first value from the current scroll index before it is
                // inserted.
                scm.UpdateValue(ScrollBarIndex, Util.GetAcquisitionStartTime());

                Util.InvokeOnUIThread(() =>
                {
                    _scalarChannels.Insert(index, scm);

                    // Bounds are only recomputed when the new channel already holds samples, as an
                    // empty channel adds nothing to the range.
                    if (cm.Data.Count > 0)
                    {
                        UpdateScrollBarMinMax();
                    }
                }, DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// Called from each timer tick; reads the acquisition start time once per row and pushes
        /// the current scroll index into every row.
        /// </summary>
        private void UpdateChannelValues()
        {
            foreach (ScalarChannelModel scm in ScalarChannels)
            {
                scm.UpdateValue(ScrollBarIndex, Util.GetAcquisitionStartTime());
            }
        }

        /// <summary>
        /// While true, data-range changes leave the scroll bounds alone, so the bar does not move
        /// under the user. Releasing it during a running scan recomputes the bounds once.
        /// </summary>
        public bool IsScrolling
        {
            get { return _isScrolling; }
            set
            {
                if (_isScrolling != value)
                {
                    _isScrolling = value;
                    OnPropertyChanged(() => IsScrolling);

                    if (!value && App.Services.AcquisitionDataService.State != ScanStatus.Idle)
                    {
                        UpdateScrollBarMinMax();
                    }
                }
            }
        }

        /// <summary>
        /// Any change of index re-reads every row's value at once, using one acquisition start time
        /// for all rows.
        /// </summary>
        public override double ScrollBarIndex
        {
            get
            {
                return base.ScrollBarIndex;
            }
            set
            {
                if (base.ScrollBarIndex != value)
                {
                    base.ScrollBarIndex = value;

                    NationalInstruments.PrecisionDateTime acquisitionStartTime = Util.GetAcquisitionStartTime();

                    foreach (ScalarChannelModel scm in ScalarChannels)
                    {
                        scm.UpdateValue(value, acquisitionStartTime);
                    }
                }
            }
        }

        public double DataRangeSeconds
        {
            get { return _dataRangeSeconds; }
            set
            {
                if (_dataRangeSeconds != value)
                {
                    _dataRangeSeconds = value;
                    OnPropertyChanged(() => DataRangeSeconds);
                }
            }
        }

        /// <summary>
        /// Fits a window of (high - low) / zoom seconds around the index, clamped to the data
        /// range. With low 0, high 100 and zoom 4 the window is 25: index 95 gives 75..100, index 5
        /// gives 0..25, and index 50 gives 37.5..62.5.
        /// </summary>
        private void UpdateScrollBarMinMax()
        {
            double low = GetDataRangeMinSeconds();
            double high = GetDataRangeMaxSeconds();
            double dataRangeSeconds = (high - low) / ZoomLevelVm.CurrentZoomLevel;
            double halfDataRange = dataRangeSeconds / 2;

            // The upper edge is tested first, so when the window reaches both edges (zoom 1) it is
            // pinned to end at high.
            if (ScrollBarIndex + halfDataRange >= high)
            {
                ScrollBarMinimum = high - dataRangeSeconds;
                ScrollBarMaximum = high;
            }
            else if (ScrollBarIndex - halfDataRange <= low)
            {
                ScrollBarMinimum = low;
                ScrollBarMaximum = low + dataRangeSeconds;
            }
            else
            {
                ScrollBarMinimum = ScrollBarIndex - halfDataRange;
                ScrollBarMaximum = ScrollBarIndex + halfDataRange;
            }
        }

        /// <summary>
        /// Mirrors the preference value; a change also swaps in the formatter for the new mode.
        /// </summary>
        public XAxisDisplayModes XAxisDisplayMode
        {
            get { return _xAxisDisplayMode; }
            set
            {
                if (_xAxisDisplayMode != value)
                {
                    _xAxisDisplayMode = value;
                    OnPropertyChanged("XAxisDisplayMode");

                    SetXAxisValueFormatter(value);
                }
            }
        }

        /// <summary>
        /// Modes other than the three listed leave the current formatter in place.
        /// </summary>
        private void SetXAxisValueFormatter(XAxisDisplayModes displayMode)
        {
            switch (displayMode)
            {
                case XAxisDisplayModes.AbsoluteTime:
                    XAxisValueFormatter = AbsoluteTimeFormatter;
                    break;
                case XAxisDisplayModes.RelativeTime:
                    XAxisValueFormatter = RelativeTimeFormatter;
                    break;
                case XAxisDisplayModes.SampleCount:
                    XAxisValueFormatter = SampleCountFormatter;
                    break;
            }
        }

        /// <summary>
        /// Setting the same formatter again raises no change notification.
        /// </summary>
        public ValueFormatter<double> XAxisValueFormatter
        {
            get { return _xAxisValueFormatter; }
            set
            {
                if (_xAxisValueFormatter != value)
                {
                    _xAxisValueFormatter = value;
                    OnPropertyChanged("XAxisValueFormatter");
                }
            }
        }

        private void OnXAxisDisplayModePreferenceChanged(object sender, PropertyChangedEventArgs e)
        {
            XAxisDisplayMode = App.Services.Preferences.XAxisDisplayMode.Value;
        }

        public override IList<MenuItemViewModel> ContextMenu
        {
            get { return _contextMenu; }
        }

        public override double MinContainerWidth { get { return 300; } }
        public override double MinContainerHeight { get { return 177; } }

        /// <summary>
        /// Raised as channel data grows. If the scroll bar is locked, the index follows the new
        /// maximum, so the newest values stay shown.
        /// </summary>
        private void OnAvailableDataRangeChanged(object sender, AvailableDataRangeChangedEventArgs args)
        {
            if (!IsScrolling)
            {
                UpdateScrollBarMinMax();
            }

            if (ScrollBarLocked)
            {
                ScrollBarIndex = ScrollBarMaximum;
            }
        }

        /// <summary>
        /// All three formatters read Traces and SelectedTrace when they run, not when they are
        /// built, so they reflect the channels present at display time.
        /// </summary>
        private void CreateValueFormatters()
        {
            AbsoluteTimeFormatter = new ValueFormatter<double>((value) =>
            {
                if (Traces.Count > 0 && value >= 0)
                {
                    // Channels with no samples count as double.MinValue, so only channels holding
                    // data set the rate. The Traces.Count check above keeps Max from throwing on
                    // an empty sequence.
                    double maxScanRate = Traces.Max(channel => { return ((IInputChannelModel)channel).Data.Count > 0 ? ((IInputChannelModel)channel).Data.ScanRate : double.MinValue; });

                    // Every channel is empty, so no scan rate is known and the placeholder text is
                    // returned.
                    if (maxScanRate == double.MinValue)
                    {
                        return DateTime.MinValue.ToString();
                    }

                    NationalInstruments.PrecisionDateTime acquisitionStartTime = Util.GetAcquisitionStartTime();

                    if (!acquisitionStartTime.IsMinOrMax())
                    {
                        // The decimal places come from one sample period of the fastest channel
                        // plus one more digit; at 1000 S/s the period passed in is 0.001 s.
                        int requiredAccuracy = GetRequiredAccuracy(1.0 / maxScanRate);
                        int accuracy = requiredAccuracy + 1;

                        // The axis value is seconds since acquisition start, so it is added to
                        // that start time to get the absolute time shown.
                        NationalInstruments.PrecisionDateTime pdt = acquisitionStartTime.Add(new NationalInstruments.PrecisionTimeSpan(value));
                        return TimeFormatter.ToString(pdt, _dateTimeFormat, accuracy);
                    }

                    return DateTime.MinValue.ToString();
                }

                return DateTime.MinValue.ToString();
            });

            RelativeTimeFormatter = new ValueFormatter<double>((value) =>
            {
                if (Traces.Count > 0 && value >= 0)
                {
                    // Same fastest-rate rule as the absolute formatter, but the label is an
                    // elapsed time with no start time needed.
                    double maxScanRate = Traces.Max(channel => { return ((IInputChannelModel)channel).Data.Count > 0 ? ((IInputChannelModel)channel).Data.ScanRate : double.MinValue; });

                    if (maxScanRate == double.MinValue)
                    {
                        return "0";
                    }

                    int requiredAccuracy = GetRequiredAccuracy(1.0 / maxScanRate);
                    int accuracy = requiredAccuracy + 1;

                    NationalInstruments.PrecisionTimeSpan pts = NationalInstruments.PrecisionTimeSpan.FromSeconds(value);
                    // The format string is chosen from the length of the span itself, so short
                    // spans do not carry unused larger time units.
                    String format = TimeFormatter.GetShortestTimeSpanFormatString(pts);
                    return TimeFormatter.ToString(pts, format, accuracy);
                }

                return "0";
            });

            SampleCountFormatter = new ValueFormatter<double>((value) =>
            {
                if (Traces.Count > 0 && SelectedTrace != null)
                {
                    // The axis seconds are turned into a sample index of the selected trace, with
                    // no rounding to the nearest of other traces.
                    long sampleCount = ((IInputChannelModel)SelectedTrace).Data.IndexFromRelativeTime(value, false);
                    return string.Format("{0:F0}", sampleCount);
                }

                return "0";
            });

            // Set initial x-axis value-formatter
            SetXAxisValueFormatter(XAxisDisplayMode);
        }

        /// <summary>
        /// Removes the time-info handlers attached per row, disposes each row, and detaches the
        /// timer tick before the base dispose runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (ScalarChannelModel channel in ScalarChannels)
                {
                    PropertyChangedEventManager.RemoveHandler(channel.ChannelModel.Data, OnChannelModelTimeInfoChanged, "StartTime");
                    PropertyChangedEventManager.RemoveHandler(channel.ChannelModel.Data, OnChannelModelTimeInfoChanged, "ScanRate");
                    channel.Dispose();
                }

                _updateTimer.Tick -= OnUpdateTimerTick;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// A new start time or scan rate changes how axis seconds map to labels and to the data
        /// range, so labels are invalidated and bounds recomputed.
        /// </summary>
        private void OnChannelModelTimeInfoChanged(object sender, PropertyChangedEventArgs args)
        {
            // Update x-axis value-formatter reference start time
            if (XAxisValueFormatter != null)
            {
                XAxisValueFormatter.Invalidate();
            }

            UpdateScrollBarMinMax();
        }


        /// <summary>
        /// Opens the settings dialog with the main window's data context as owner context and a
        /// settings view model bound to this display.
        /// </summary>
        protected override void DoShowSettings(object parameter)
        {
            ScalarDisplaySettingsViewModel settingsVm = new ScalarDisplaySettingsViewModel(this);

            DialogManager.ShowDialog<ScalarDisplaySettings>(System.Windows.Application.Current.MainWindow.DataContext, settingsVm);
        }

        /// <summary>
        /// Always false: this display has no cursors.
        /// </summary>
        public override bool ShowCursorButtons
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// ScrollBarLocked is read before the base handler runs, so the lock state from before the
        /// change decides whether the index jumps to the end when the scan goes idle.
        /// </summary>
        protected override void OnAcquisitionStateChanged(object sender, AcquisitionStateChangedEventArgs args)
        {
            bool scroll = ScrollBarLocked;
            base.OnAcquisitionStateChanged(sender, args);
            if (args.NewState == ScanStatus.Idle)
            {
                UpdateScrollBarMinMax();
                if (scroll)
                {
                    ScrollBarIndex = ScrollBarMaximum;
                }
            }
        }

        private void OnUpdateTimerTick(object sender, EventArgs e)
        {
            UpdateChannelValues();
        }

        /// <summary>
        /// A loaded file starts at index 0; bounds and enabled state are then recomputed for the
        /// loaded data.
        /// </summary>
        private void OnFileLoadComplete(object sender, EventArgs args)
        {
            ScrollBarIndex = 0;
            UpdateScrollBarMinMax();
            UpdateScrollBarEnabled();
        }

        #endregion

        #region ScalarViewDisplayModel

        public override DisplayType DisplayType { get { return DisplayTypes.Scalar; } }

        public int UnitsFontSize
        {
            get { return _unitsFontSize; }
            set
            {
                if (_unitsFontSize != value)
                {
                    _unitsFontSize = value;
                    OnPropertyChanged(() => UnitsFontSize);
                }
            }
        }

        /// <summary>
        /// Persisted under the ValueFontSize key; the units font size is not saved.
        /// </summary>
        public int ValueFontSize
        {
            get { return _valueFontSize; }
            set
            {
                if (_valueFontSize != value)
                {
                    _valueFontSize = value;
                    OnPropertyChanged(() => ValueFontSize);
                }
            }
        }

        /// <summary>
        /// One row of the display: wraps an input channel, holds its value at the current scroll
        /// time, and can remove its own trace from the owning display.
        /// </summary>
        public class ScalarChannelModel : ViewModel, IParentNodeDeserializationListener, IGalsarenSerializable
        {
            private static class SerializerKeys
            {
                public const string ChannelModel = "ChannelModel";
            }
            /// <summary>
            /// Tells the deserializer which parent type should call
            /// ParentNodeDeserializationComplete for this row.
            /// </summary>
            private static Type[] _parentNodeTypes = new Type[] { typeof(ScalarViewDisplayModel) };

            // Model
            private IInputChannelModel _channelModel;

            /// <summary>
            /// NaN means no value is available, for example before the channel has a start time.
            /// </summary>
            private double _currentValue = double.NaN;

            private ScalarViewDisplayModel _scalarDisplay;

            private DelegateCommand _removeCommand;

            public ScalarChannelModel(IInputChannelModel cm, ScalarViewDisplayModel scalarDisplay)
            {
                _scalarDisplay = scalarDisplay;
                _channelModel = cm;
                _removeCommand = new DelegateCommand(DoRemove);
            }

            /// <summary>
            /// The display reference stays null here until the parent display finishes loading and
            /// calls back.
            /// </summary>
            public ScalarChannelModel(DeserializationResult properties)
            {
                _channelModel = properties.GetValue<IInputChannelModel>(SerializerKeys.ChannelModel);
                _removeCommand = new DelegateCommand(DoRemove);
            }

            public IList<Type> DeserializerParentNodeTypes
            {
                get { return _parentNodeTypes; }
            }

            /// <summary>
            /// Sets the back-reference once the owning display is built; parents of other types are
            /// ignored.
            /// </summary>
            public void ParentNodeDeserializationComplete(IGalsarenSerializable obj, double fileVersion)
            {
                if (obj is ScalarViewDisplayModel)
                {
                    _scalarDisplay = (ScalarViewDisplayModel)obj;
                }
            }

            /// <summary>
            /// Virtual, so subclasses add their own keys to this dictionary before it is saved.
            /// </summary>
            public virtual IDictionary<string, object> GetSerializableProperties()
            {
                return new Dictionary<string, object>()
                {
                    {SerializerKeys.ChannelModel, _channelModel}
                };
            }

            /// <summary>
            /// Removal goes through the display's RemoveTrace, which also removes this row via
            /// RemoveScalarChannel.
            /// </summary>
            private void DoRemove(object obj)
            {
                _scalarDisplay.RemoveTrace((ChannelModel)ChannelModel);
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
            }

            public IInputChannelModel ChannelModel { get { return _channelModel; } }

            public ICommand RemoveCommand { get { return _removeCommand; } }

            /// <summary>
            /// Converts a time relative to acquisition start into a time relative to this channel's
            /// own start and reads that sample. If the channel started 2 s after acquisition and
            /// relativeTime is 5, the point at 3 s into the channel's data is read.
            /// </summary>
            public virtual void UpdateValue(double relativeTime, NationalInstruments.PrecisionDateTime acquisitionStartTime)
            {
                ChannelDataBase data = _channelModel.Data;
                NationalInstruments.PrecisionDateTime cmStartTime = data.StartTime;
                // A min or max start time means the channel has no real timing yet, so the value
                // becomes NaN without any index lookup.
                if (cmStartTime.IsMinOrMax())
                {
                    CurrentValue = double.NaN;
                    return;
                }
                double startTimeRelativeToAcquisitionStart = cmStartTime.Subtract(acquisitionStartTime).TotalSeconds;
                long newIndex = data.IndexFromRelativeTime(relativeTime - startTimeRelativeToAcquisitionStart, false);
                CurrentValue = data.GetDataPoint(newIndex);
            }

            public double CurrentValue
            {
                get
                {
                    return _currentValue;
                }
                private set
                {
                    // NaN != NaN is true, so the extra check keeps a value that stays NaN from
                    // raising a change notice on every update.
                    if (_currentValue != value && !(double.IsNaN(_currentValue) && double.IsNaN(value)))
                    {
                        _currentValue = value;
                        OnPropertyChanged(() => CurrentValue);
                    }
                }
            }

            protected ScalarViewDisplayModel ScalarDisplay
            {
                get { return _scalarDisplay; }
            }
        }

        /// <summary>
        /// Row for a counter channel that adds a hex display flag, saved with the row and cleared
        /// when the channel's units leave Ticks.
        /// </summary>
        public class ScalarCiChannelModel : ScalarChannelModel, IGalsarenSerializable
        {
            private static class SerializerKeys
            {
                public const string IsHexDisplay = "IsHexDisplay";
            }

            public ScalarCiChannelModel(CiChannelModel cm, ScalarViewDisplayModel scalarDisplay)
                : base(cm, scalarDisplay)
            {
                // Both constructors finish with Init so the units handler exists whichever way the
                // row was made.
                Init();
            }

            public ScalarCiChannelModel(DeserializationResult properties)
                : base(properties)
            {
                // Files without the key load with hex display off.
                IsHexDisplay = properties.TryGetValue<bool>(SerializerKeys.IsHexDisplay, false);
                Init();
            }

            public override IDictionary<string, object> GetSerializableProperties()
            {
                IDictionary<string, object> properties = base.GetSerializableProperties();
                properties.Add(SerializerKeys.IsHexDisplay, IsHexDisplay);
                return properties;
            }

            private void Init()
            {
                // The handler watches the counter channel's CurrentDataChannelModeUnits property,
                // the only place hex display is switched off automatically.
                PropertyChangedEventManager.AddHandler(CiChannelModel, OnChannelModelUnitsTypeChanged, "CurrentDataChannelModeUnits");
            }

            private void OnChannelModelUnitsTypeChanged(Object sender, EventArgs e)
            {
                // Reset hex view if units are changed and not in Hex Units
                if (CiChannelModel.CurrentDataChannelModeUnits != null && CiChannelModel.CurrentDataChannelModeUnits.UnitsType != Units.Ticks)
                {
                    // Hex display is only kept in Ticks units; a change to other units turns it
                    // off, and a null units value leaves it as it is.
                    IsHexDisplay = false;
                }
            }

            CiChannelModel CiChannelModel { get { return (CiChannelModel)ChannelModel; } }

            bool _isHexDisplay;
            public bool IsHexDisplay
            {
                get { return _isHexDisplay; }
                set
                {
                    if (_isHexDisplay != value)
                    {
                        _isHexDisplay = value;
                        OnPropertyChanged("IsHexDisplay");
                    }
                }
            }
        }

        /// <summary>
        /// Row for a digital port that can show its active input lines as one or two rows of LEDs,
        /// or as a single number.
        /// </summary>
        public class ScalarDigitalPortModel : ScalarChannelModel, IGalsarenSerializable
        {
            public enum DiPortDisplayType
            {
                OneRowLED,
                TwoRowsLED,
                Decimal,
                Hexadecimal
            }

            private static class SerializerKeys
            {
                public const string IsSingleRow = "IsSingleRow";
                public const string DisplayType = "DisplayType";
            }

            /// <summary>
            /// The two row lists are rebuilt by UpdateChannelsLists; bindings see them through the
            /// read-only wrappers below.
            /// </summary>
            private ObservableCollection<DigitalChannelModel> _topRowChannels;

            private ObservableCollection<DigitalChannelModel> _bottomRowChannels;

            private ReadOnlyObservableCollection<DigitalChannelModel> _topRowChannelsAsReadOnly;

            private ReadOnlyObservableCollection<DigitalChannelModel> _bottomRowChannelsAsReadOnly;

            DiPortDisplayType _displayType;

            /// <summary>
            /// Init must run before UpdateChannelsLists, because the row lists it creates are
            /// cleared and filled there.
            /// </summary>
            public ScalarDigitalPortModel(DigitalPortModel portModel, ScalarViewDisplayModel scalarDisplay)
                : base(portModel, scalarDisplay)
            {
                Init();

                UpdateChannelsLists();
            }

            /// <summary>
            /// Older files store IsSingleRow, which wins if present; otherwise DisplayType is read,
            /// and TwoRowsLED is the fallback when neither is found.
            /// </summary>
            public ScalarDigitalPortModel(DeserializationResult properties)
                : base(properties)
            {
                Init();

                DiPortDisplayType displayType;
                bool wasRowLayout;
                if (properties.TryGetValue<bool>(SerializerKeys.IsSingleRow, out wasRowLayout))
                {
                    displayType = wasRowLayout ? DiPortDisplayType.OneRowLED : DiPortDisplayType.TwoRowsLED;
                }
                else if (!properties.TryGetValue(SerializerKeys.DisplayType, out displayType))
                {
                    displayType = DiPortDisplayType.TwoRowsLED;
                }

                DisplayType = displayType;

                // The DisplayType setter only rebuilds on a change; the field starts as OneRowLED,
                // so a loaded OneRowLED needs this explicit call.
                UpdateChannelsLists();
            }

            private void Init()
            {
                _topRowChannels = new ObservableCollection<DigitalChannelModel>();
                _topRowChannelsAsReadOnly = new ReadOnlyObservableCollection<DigitalChannelModel>(_topRowChannels);

                _bottomRowChannels = new ObservableCollection<DigitalChannelModel>();
                _bottomRowChannelsAsReadOnly = new ReadOnlyObservableCollection<DigitalChannelModel>(_bottomRowChannels);

                // Each line's IsActive and Direction changes trigger a rebuild, as both decide
                // which lines are shown.
                foreach (DigitalChannelModel channel in PortModel.Channels)
                {
                    PropertyChangedEventManager.AddHandler(channel, OnChannelIsActiveChanged, "IsActive");
                    PropertyChangedEventManager.AddHandler(channel, OnChannelDirectionChanged, "Direction");
                }
            }

            private void OnChannelIsActiveChanged(object sender, PropertyChangedEventArgs e)
            {
                UpdateChannelsLists();
            }

            private void OnChannelDirectionChanged(object sender, PropertyChangedEventArgs e)
            {
                UpdateChannelsLists();
            }

            /// <summary>
            /// Only the DisplayType key is written, so files saved now no longer carry IsSingleRow.
            /// </summary>
            public override IDictionary<string, object> GetSerializableProperties()
            {
                IDictionary<string, object> properties = base.GetSerializableProperties();
                properties.Add(SerializerKeys.DisplayType, DisplayType);
                return properties;
            }

            public DiPortDisplayType DisplayType
            {
                get
                {
                    return _displayType;
                }
                set
                {
                    if (_displayType != value)
                    {
                        _displayType = value;
                        OnPropertyChanged("DisplayType");
                        UpdateChannelsLists();
                    }
                }
            }

            public DigitalPortModel PortModel { get { return ChannelModel as DigitalPortModel; } }

            /// <summary>
            /// Orders active input lines from the highest index down. In the two-row layout the
            /// upper half goes to the top row: with 5 lines, indices 4, 3 and 2 go on top and 1 and
            /// 0 at the bottom, and with one line the top row holds it alone. Decimal and
            /// Hexadecimal return before any change, leaving the rows as they were.
            /// </summary>
            private void UpdateChannelsLists()
            {
                // Handle rest
                if (DisplayType != DiPortDisplayType.OneRowLED && DisplayType != DiPortDisplayType.TwoRowsLED)
                {
                    return;
                }

                List<DigitalChannelModel> activeInputChannels = PortModel.Channels.Where(channel =>
                {
                    return channel.IsActive && channel.Direction == IODirection.Input;
                }).ToList();

                int channelCount = activeInputChannels.Count;

                // With no active input lines left there is nothing to show, so a port already
                // listed in the display removes its own trace. The early return skips clearing the rows.
                if (channelCount == 0)
                {
                    bool isListed = false;
                    if (ScalarDisplay != null && ScalarDisplay.ScalarChannels != null)
                    {
                        // Membership is checked only when the display and its row list exist,
                        // which a freshly loaded row may not have yet.
                        Util.InvokeOnUIThread(() => { isListed = ScalarDisplay.ScalarChannels.Contains(this); }, DispatcherPriority.Send);
                    }

                    // Remove me
                    if (isListed)
                    {
                        ScalarDisplay.RemoveTrace((ChannelModel)ChannelModel);
                    }
                    return;
                }

                _topRowChannels.Clear();
                _bottomRowChannels.Clear();

                if (DisplayType == DiPortDisplayType.OneRowLED)
                {
                    // The one-row layout puts every active line in the top row, the highest index
                    // first.
                    for (int i = channelCount - 1; i >= 0; i--)
                    {
                        _topRowChannels.Add(activeInputChannels[i]);
                    }
                }
                else
                {
                    int i = channelCount - 1;
                    // The loop variable is shared, so the second loop starts where the first
                    // stopped, at channelCount / 2 - 1 rounded down.
                    for (; i >= channelCount / 2; i--)
                    {
                        _topRowChannels.Add(activeInputChannels[i]);
                    }

                    for (; i >= 0; i--)
                    {
                        _bottomRowChannels.Add(activeInputChannels[i]);
                    }
                }
            }

            /// <summary>
            /// Read-only views bound by the LED layout; both are empty in the Decimal and
            /// Hexadecimal layouts only if they were never filled before.
            /// </summary>
            public ReadOnlyObservableCollection<DigitalChannelModel> TopRowChannels { get { return _topRowChannelsAsReadOnly; } }

            public ReadOnlyObservableCollection<DigitalChannelModel> BottomRowChannels { get { return _bottomRowChannelsAsReadOnly; } }
        }
    }

    #endregion
}
