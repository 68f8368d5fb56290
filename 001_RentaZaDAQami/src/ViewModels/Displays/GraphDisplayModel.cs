/*
 * Abstract view model behind an oscilloscope-style graph of input channel data; subclasses supply
 * the visible X range and the scrolling. Adding or removing traces subscribes to or drops each
 * channel's StartTime, ScanRate and available-data-range changes, and those events, scroll changes
 * and acquisition state changes only set a dirty flag. A timer running about every 33 ms checks
 * that flag, rebuilds the point lists for all traces with DataSourceBuilder on the timer thread,
 * and posts the result to the UI thread as DataSource together with the matching X range. The
 * class also owns the axes, the cursor A/B commands and the cursor delta readout, and it stores
 * axis settings and grid lines in the serialized layout, with defaults when they are absent.
 */
namespace RentaZa.DAQami.ViewModels.Displays
{
    #region Namespaces

    using System;
    using ViewModels.ChannelModels;
    using ViewModels.ChannelModels.Data;
    using Telerik.Windows.Controls;
    using System.Windows.Input;
    using NationalInstruments;
    using System.Collections.Generic;
    using System.Windows;
    using ViewModels.Displays.GraphHelpers;
    using Helpers.Extensions;
    using Commands;
    using Helpers;
    using System.Timers;
    using Service;
    using ViewModels.Displays.Settings;
    using Views.Displays.Settings;
    using Zoom;
    using System.Linq.Expressions;
    using NationalInstruments.Controls;
    using MelvaVik;
    using LocalizedResources;
    using System.Threading;
    using System.Windows.Threading;
    using System.ComponentModel;
    using System.Linq;
    using Timer = System.Timers.Timer;

    #endregion

    /// <summary>
    /// The interface for a 'oscilloscope' style graph used to display input data.
    /// </summary>
    public abstract class GraphDisplayModel : InputDisplayModel
    {
        /// <summary>
        /// Stored as a fraction, so 30 / 100 in double arithmetic gives 0.3 of the space reserved
        /// for gaps.
        /// </summary>
        public const double DIGITAL_WHITE_SPACE_PERCENT = 30.0 / 100;      // 30% blank space between digital lines

        private const string DELTA_SYMBOL = "∆";
        private const int MAX_FPS = 30;
        /// <summary>
        /// Integer division gives 1000 / 30 = 33, so the frame timer fires every 33 ms, which is
        /// about 30 frames per second.
        /// </summary>
        private const long MIN_MS_BETWEEN_FRAMES = 1000 / MAX_FPS;

        #region Private Fields

        /// <summary>
        /// Built once for the type from the localized cursor label, then the delta symbol, a colon
        /// and two spaces, and shared by every instance.
        /// </summary>
        private static readonly string _cursorDeltaLabel = string.Format("{0} {1}:  ", LocalizedLabels.Cursor, DELTA_SYMBOL);
        /// <summary>
        /// Both axes are created once and never replaced, because the zoom command and the
        /// property-change handlers set up in Init keep references to these exact instances.
        /// </summary>
        private readonly GraphHelpers.XAxisViewModel _xAxis = new GraphHelpers.XAxisViewModel();
        private readonly GraphHelpers.YAxisViewModel _yAxis = new GraphHelpers.YAxisViewModel();
        private bool _showGridLines;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on thread-pool threads, so OnFrameTimerElapsed and
        /// the buffer build run off the UI thread.
        /// </summary>
        private readonly Timer _frameTimer = new Timer(MIN_MS_BETWEEN_FRAMES);
        /// <summary>
        /// The most recent DataSource update posted to the UI thread; UpdateBuffer builds nothing
        /// new until this one has completed, unless it is forced.
        /// </summary>
        private DispatcherOperation _lastLiveBufferChange;
        /// <summary>
        /// Volatile because event handlers set it on various threads while the timer thread reads
        /// and clears it.
        /// </summary>
        protected volatile bool _isDirty;
        /// <summary>
        /// Holds 0 or 1 and is switched with Interlocked, so at most one timer callback builds a
        /// frame at a time.
        /// </summary>
        private volatile int _graphUpdating;
        private readonly ICommand _exportRangeCommand = new OpenExportWindowCommand();
        private bool _isScrolling;
        /// <summary>
        /// The last scroll bar refresh posted by OnAvailableDataRangeChanged; a new one is posted
        /// only once this one has completed.
        /// </summary>
        private DispatcherOperation _previousScrollbarUpdate;
        private IList<List<Point>> _dataSource;
        private Zoom.ZoomFitYCommand _zoomFitYCommand;
        private ICommand _cursorAArrowCommand;
        private ICommand _cursorBArrowCommand;
        #endregion

        #region Abstract Members

        /// <summary>
        /// Indicator whether cursors should only be shown for the visible part of the graph.
        /// </summary>
        public abstract bool LimitCursorsToVisibleRange { get; }

        /// <summary>
        /// Scrolls the DisplayPanel such that the given X axis value is visible.
        /// </summary>
        /// <param name="x"></param>
        protected abstract void ScrollIntoView(double x);

        /// <summary>
        /// Gets the range of X-axis values that are currently displayed.
        /// </summary>
        /// <returns></returns>
        protected abstract Range<double> GetDisplayRange();

        #endregion

        #region Serialization-Related

        /// <summary>
        /// These strings are the keys in saved layouts, and the constructor reads back exactly what
        /// GetSerializableProperties writes, so renaming a key loses that setting in existing
        /// layouts.
        /// </summary>
        private static class SerializerKeys
        {
            public const string YAxisScaleMode = "YAxisScaleMode";
            public const string YAxisLabel = "YAxisLabel";
            public const string XAxisLabel = "XAxisLabel";
            public const string YAxisMin = "YAxisMin";
            public const string YAxisMax = "YAxisMax";
            public const string ShowGridLines = "ShowGridLines";
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Runs only Init; channel handlers are attached later, as traces arrive through
        /// InsertTrace or InsertTraces.
        /// </summary>
        public GraphDisplayModel()
        {
            Init();
        }

        /// <summary>
        /// Restores a saved graph. Each missing key falls back to the default shown: no grid lines,
        /// the localized axis labels, Auto Y scaling and a Y range of -10 to 10.
        /// </summary>
        public GraphDisplayModel(DeserializationResult properties)
            : base(properties)
        {
            // Init runs before the axis values are applied so the zoom command, cursor handlers
            // and frame timer exist whatever else is restored.
            Init();
            ShowGridLines = properties.TryGetValue(SerializerKeys.ShowGridLines, false);
            XAxis.Label = properties.TryGetValue(SerializerKeys.XAxisLabel, LocalizedLabels.XAxisLabel);
            YAxis.ScaleMode = properties.TryGetValue(SerializerKeys.YAxisScaleMode, YAxisScaleEnum.Auto);
            YAxis.Label = properties.TryGetValue(SerializerKeys.YAxisLabel, LocalizedLabels.YAxisLabel);
            double min = properties.TryGetValue(SerializerKeys.YAxisMin, -10.0);
            double max = properties.TryGetValue(SerializerKeys.YAxisMax, 10.0);
            YAxis.Range = new Range<double>(min, max);

            // The traces restored by the base constructor get the same three subscriptions that
            // InsertTrace adds; the foreach cast throws if any trace is not an IInputChannelModel.
            foreach (IInputChannelModel cm in Traces)
            {
                PropertyChangedEventManager.AddHandler(cm.Data, OnChannelModelTimeInfoChanged, "StartTime");
                PropertyChangedEventManager.AddHandler(cm.Data, OnChannelModelTimeInfoChanged, "ScanRate");
                Helpers.WeakEventHandlers.AddWeakAvailableDataRangeChangedHandler(cm.Data, OnAvailableDataRangeChanged);
            }
            UpdateCursorsEnabled();
            UpdateScrollBarMinMax();
            UpdateAnalogYAxisIsVisible();
            // Marks the display dirty, so the first timer tick after construction builds the
            // buffer.
            _isDirty = true;
        }

        /// <summary>
        /// Adds the axis and grid settings to the base class's dictionary, using the same keys the
        /// deserializing constructor reads.
        /// </summary>
        public override IDictionary<string, object> GetSerializableProperties()
        {
            IDictionary<string, object> properties = base.GetSerializableProperties();
            properties.Add(SerializerKeys.YAxisScaleMode, YAxis.ScaleMode);
            properties.Add(SerializerKeys.XAxisLabel, XAxis.Label);
            properties.Add(SerializerKeys.YAxisLabel, YAxis.Label);
            properties.Add(SerializerKeys.YAxisMin, YAxis.Range.Minimum);
            properties.Add(SerializerKeys.YAxisMax, YAxis.Range.Maximum);
            properties.Add(SerializerKeys.ShowGridLines, ShowGridLines);
            return properties;
        }
        /// <summary>
        /// Since there are multiple constructors, but they need to initialize the same stuff, we have a common method for doing it.
        /// </summary>
        private void Init()
        {
            // The zoom command keeps the axes and the live Traces collection, so it always fits Y
            // to the current traces.
            _zoomFitYCommand = new Zoom.ZoomFitYCommand(YAxis, XAxis, Traces);
            // Weak subscription: after a history file finishes loading, the scroll bar is
            // refreshed and a redraw is requested.
            Helpers.WeakEventHandlers.AddWeakFileLoadCompleteHandler(App.Services.HistoryDataService, OnFileLoadComplete);
            _cursorAArrowCommand = new DelegateCommand(DoCursorAArrowCommand);
            _cursorBArrowCommand = new DelegateCommand(DoCursorBArrowCommand);
            // The title-bar cursor buttons switch the cursors on and off.
            EnableCursorACommand = new DelegateCommand(obj => CursorA.Checked = !CursorA.Checked);
            EnableCursorBCommand = new DelegateCommand(obj => CursorB.Checked = !CursorB.Checked);
            // The cursor delta follows the cursors, the X display mode, the precision and the
            // selected trace.
            PropertyChangedEventManager.AddHandler(CursorA, OnCursorDeltaSourceChanged, "X");
            PropertyChangedEventManager.AddHandler(CursorB, OnCursorDeltaSourceChanged, "X");
            PropertyChangedEventManager.AddHandler(XAxis, OnCursorDeltaSourceChanged, "DisplayMode");
            PropertyChangedEventManager.AddHandler(XAxis, OnCursorDeltaSourceChanged, "Precision");
            PropertyChangedEventManager.AddHandler(this, OnCursorDeltaSourceChanged, "SelectedTrace");

            // The weak event manager attaches the handler without the timer holding this model
            // strongly; the timer then ticks from construction until Dispose stops it.
            WeakEventManager<Timer, ElapsedEventArgs>.AddHandler(_frameTimer, "Elapsed", OnFrameTimerElapsed);
            _frameTimer.Start();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Gets a value indicating whether this display shows move cursor buttons.
        /// </summary>
        /// <value></value>
        public override bool ShowCursorButtons
        {
            get { return true; }
        }

        public string CursorDeltaLabel
        {
            get
            {
                return _cursorDeltaLabel;
            }
        }

        /// <summary>
        /// The X distance from cursor A to cursor B: the signed number of samples of the selected
        /// trace in the sample-count mode, otherwise formatted as the cursor readouts are (a time
        /// span in the absolute-time mode).
        /// </summary>
        public string CursorDelta
        {
            get
            {
                // In sample-count mode the delta is a count of samples, positive when cursor B is
                // right of cursor A and negative otherwise.
                if (XAxis.DisplayMode == XAxisDisplayModes.SampleCount)
                {
                    IInputChannelModel trace = SelectedTrace as IInputChannelModel;
                    // With no selected trace, or a selected trace that is not an input channel, no
                    // scan rate exists, so the count is "0".
                    if (trace == null)
                    {
                        return "0";
                    }
                    ChannelDataBase data = trace.Data;
                    if (!data.IsIrregularTiming)
                    {
                        // Evenly timed data turns the X difference into samples through the scan
                        // rate: A at 0.5 s, B at 0.75 s and 1000 S/s give round(0.25 × 1000) =
                        // "250".
                        return Math.Round((CursorB.X - CursorA.X) * data.ScanRate).ToString("0");
                    }
                    // Time-stamped samples are counted by their indices, from the channel's own start.
                    PrecisionDateTime acqStart = Util.GetAcquisitionStartTime();
                    // Cursor X values count from the acquisition start, so the channel's own start
                    // offset is subtracted before indexing; if the channel starts 2 s after the
                    // acquisition, a cursor at 5 s is 3 s into the channel. An unset acquisition
                    // start (min or max) uses an offset of 0.
                    double start = acqStart.IsMinOrMax() ? 0 : data.StartTime.Subtract(acqStart).TotalSeconds;
                    return (data.IndexFromRelativeTime(CursorB.X - start) - data.IndexFromRelativeTime(CursorA.X - start)).ToString("0");
                }
                // Every other mode reuses the cursor readout formatter. Absolute time is replaced
                // by relative time so the difference appears as a time span instead of a date.
                var formatter = new CursorXAxisFormatter
                {
                    Value = CursorB.X - CursorA.X,
                    XAxisDisplayMode = XAxis.DisplayMode == XAxisDisplayModes.AbsoluteTime ? XAxisDisplayModes.RelativeTime : XAxis.DisplayMode,
                    Precision = XAxis.Precision,
                    SelectedChannel = SelectedTrace
                };
                return formatter.Format(formatter.Value, null);
            }
        }

        /// <summary>
        /// Raised for cursor X moves, X display mode and precision changes, and selection changes,
        /// so the bound delta text is recomputed whenever any of its inputs changes.
        /// </summary>
        private void OnCursorDeltaSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged(() => CursorDelta);
        }

        /// <summary>
        /// Also called from UpdateBuffer on the UI thread, so CursorsEnabled follows data arriving
        /// during a live acquisition.
        /// </summary>
        private void UpdateCursorsEnabled()
        {
            // cursors are disabled while locked, or if there are no traces or no available data.
            CursorsEnabled = !ScrollBarLocked
                && Traces.Any(channel => (channel is IInputChannelModel) && ((IInputChannelModel)channel).Data.Any());
        }

        public ICommand CursorAArrowCommand
        {
            get { return _cursorAArrowCommand; }
        }

        /// <summary>
        /// The arrow buttons scroll the graph until the cursor's X value is in view; how that
        /// happens is up to the subclass's ScrollIntoView.
        /// </summary>
        private void DoCursorAArrowCommand(object obj)
        {
            ScrollIntoView(CursorA.X);
        }

        public ICommand CursorBArrowCommand
        {
            get { return _cursorBArrowCommand; }
        }

        private void DoCursorBArrowCommand(object obj)
        {
            ScrollIntoView(CursorB.X);
        }

        #endregion

        #region Scroll Bar Methods

        public override bool ScrollBarLocked
        {
            get
            {
                return base.ScrollBarLocked;
            }
            // Locking the scroll bar disables the cursors, so CursorsEnabled is recomputed each
            // time the lock changes.
            protected set
            {
                base.ScrollBarLocked = value;
                UpdateCursorsEnabled();
            }
        }

        public override bool ScrollBarLockEnabled
        {
            get
            {
                return base.ScrollBarLockEnabled;
            }
            protected set
            {
                // Only real changes act; turning the lock option off recomputes the scroll bar
                // limits and axis precision.
                if (base.ScrollBarLockEnabled != value)
                {
                    base.ScrollBarLockEnabled = value;
                    if (!value)
                    {
                        UpdateScrollBarMinMax();
                    }
                }
            }
        }

        public override double ScrollBarIndex
        {
            get
            {
                return base.ScrollBarIndex;
            }
            set
            {
                // Setting the same value again does nothing. A new position raises the change and
                // marks the display dirty, so the next frame is built for the new range.
                if (base.ScrollBarIndex != value)
                {
                    base.ScrollBarIndex = value;
                    this.OnPropertyChanged(() => ScrollBarIndex);
                    _isDirty = true;
                }
            }
        }

        /// <summary>
        /// While scrolling, the scroll bar index is being changed in a 
        /// way that might not be interpreted correctly by the graph.
        /// GraphDisplayModel does not set this underlying property in 
        /// the ScrollBarIndex getter/setter, however.
        /// </summary>
        public bool IsScrolling
        {
            get
            {
                return _isScrolling;
            }
            // When scrolling ends, the limit and enabled updates that OnAvailableDataRangeChanged
            // skipped during the drag are applied, and a redraw is requested.
            set
            {
                if (_isScrolling != value)
                {
                    _isScrolling = value;
                    this.OnPropertyChanged(() => IsScrolling);
                    if (!value)
                    {
                        UpdateScrollBarMinMax();
                        UpdateScrollBarEnabled();
                        _isDirty = true;
                    }
                }
            }
        }

        /// <summary>
        /// In this class the method only sets the X-axis label precision, to one more than
        /// GetRequiredAccuracy of the sample period (1 / ScanRate), taking the largest value over
        /// all traces. Subclasses override it to add their own scroll bar work. With no traces the
        /// precision is 0.
        /// </summary>
        protected virtual void UpdateScrollBarMinMax()
        {
            // Figure out the required precision for the graph's x-axis labels
            int precision = 0;
            foreach (IInputChannelModel trace in Traces)
            {
                int requiredDigits = DisplayModel.GetRequiredAccuracy((1 / trace.Data.ScanRate)) + 1;
                if (requiredDigits > precision)
                {
                    precision = requiredDigits;
                }
            }
            XAxis.Precision = precision;
        }

        #endregion

        /// <summary>
        /// Inserts a trace and does the UI stuff that used to be done in TraceAdded. (the only problem being
        /// that the list is not updated when it's called)
        /// </summary>
        /// <param name="cm">The cm.</param>
        public override void InsertTrace(int index, ChannelModel cm)
        {
            // The base insert runs first so Traces already contains the new channel when the
            // cursor, precision and Y-axis updates below read it. The cast throws for a channel
            // that is not an input channel.
            base.InsertTrace(index, cm);
            IInputChannelModel iicm = (IInputChannelModel)cm;
            PropertyChangedEventManager.AddHandler(iicm.Data, OnChannelModelTimeInfoChanged, "StartTime");
            PropertyChangedEventManager.AddHandler(iicm.Data, OnChannelModelTimeInfoChanged, "ScanRate");
            Helpers.WeakEventHandlers.AddWeakAvailableDataRangeChangedHandler(iicm.Data, OnAvailableDataRangeChanged);
            UpdateCursorsEnabled();
            UpdateScrollBarMinMax();
            UpdateAnalogYAxisIsVisible();
            _isDirty = true;
        }

        public override int MoveTrace(int newIndex, ChannelModel cm) 
        {
            // Moving a trace changes the order of the built point lists, so the display is marked
            // dirty.
            int index = base.MoveTrace(newIndex, cm);
            _isDirty = true;
            return index;
        }

        public override void InsertTraces(int index, IEnumerable<ChannelModel> traces)
        {
            base.InsertTraces(index, traces);
            foreach (ChannelModel c in traces)
            {
                IInputChannelModel iicm = (IInputChannelModel)c;
                // Handlers are attached only when the trace occurs exactly once after the insert,
                // so a trace that was already present does not get a second set of subscriptions.
                if (Traces.Count(t => t == iicm) == 1)
                {
                    PropertyChangedEventManager.AddHandler(iicm.Data, OnChannelModelTimeInfoChanged, "StartTime");
                    PropertyChangedEventManager.AddHandler(iicm.Data, OnChannelModelTimeInfoChanged, "ScanRate");
                    Helpers.WeakEventHandlers.AddWeakAvailableDataRangeChangedHandler(iicm.Data, OnAvailableDataRangeChanged);
                }
            }
            UpdateCursorsEnabled();
            UpdateScrollBarMinMax();
            UpdateAnalogYAxisIsVisible();
            _isDirty = true;
        }

        /// <summary>
        /// Removes a trace and does the UI stuff that used to be done in TraceRemoved.
        /// </summary>
        /// <param name="cm">The cm.</param>
        public override void RemoveTrace(ChannelModel cm)
        {
            base.RemoveTrace(cm);
            // Forces a rebuild right away, even while an earlier UI update is pending, so the
            // removed trace's points leave the display at once.
            UpdateBuffer(true);
            IInputChannelModel iicm = (IInputChannelModel)cm;
            // A trace can be in the list more than once, so its handlers are removed only when no
            // copy is left. A selection that pointed to it moves to the first remaining trace, or
            // to null.
            if (!Traces.Contains(cm))
            {
                Helpers.WeakEventHandlers.RemoveWeakAvailableDataRangeChangedHandler(iicm.Data, OnAvailableDataRangeChanged);
                PropertyChangedEventManager.RemoveHandler(iicm.Data, OnChannelModelTimeInfoChanged, "StartTime");
                PropertyChangedEventManager.RemoveHandler(iicm.Data, OnChannelModelTimeInfoChanged, "ScanRate");
                if (cm == SelectedTrace)
                {
                    if (Traces.Count > 0)
                        SelectedTrace = Traces[0];
                    else
                        SelectedTrace = null;
                }
            }
            UpdateCursorsEnabled();
            UpdateScrollBarMinMax();
            UpdateAnalogYAxisIsVisible();
            _isDirty = true;
        }
        public override void ClearTraces()
        {
            // The displayed data is dropped first, and the handlers are removed while Traces still
            // lists the channels, since base.ClearTraces empties it.
            DataSource = null;
            foreach (IInputChannelModel cm in Traces)
            {
                Helpers.WeakEventHandlers.RemoveWeakAvailableDataRangeChangedHandler(cm.Data, OnAvailableDataRangeChanged);
                PropertyChangedEventManager.RemoveHandler(cm.Data, OnChannelModelTimeInfoChanged, "StartTime");
                PropertyChangedEventManager.RemoveHandler(cm.Data, OnChannelModelTimeInfoChanged, "ScanRate");
            }
            base.ClearTraces();
            // With no traces left the cursors are always disabled, so this is set directly instead
            // of calling UpdateCursorsEnabled.
            CursorsEnabled = false;
            UpdateScrollBarMinMax();
            UpdateAnalogYAxisIsVisible();
            _isDirty = true;
        }

        #region UI Properties

        /// <summary>
        /// Gets the x axis.
        /// </summary>
        /// <value>
        /// The x axis.
        /// </value>
        public GraphHelpers.XAxisViewModel XAxis
        {
            get { return _xAxis; }
        }

        /// <summary>
        /// Gets the y axis.
        /// </summary>
        /// <value>
        /// The y axis.
        /// </value>
        public GraphHelpers.YAxisViewModel YAxis
        {
            get { return _yAxis; }
        }

        private void UpdateAnalogYAxisIsVisible()
        {
            // The analog Y axis is shown only while at least one analog input, counter input or
            // digital port trace is present.
            YAxis.AnalogAxisVisible = Traces.Any(cm => (cm is AiChannelModel) || (cm is CiChannelModel) || (cm is DigitalPortModel));
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance shows grid lines.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance shows grid lines; otherwise, <c>false</c>.
        /// </value>
        public bool ShowGridLines
        {
            get
            {
                return _showGridLines;
            }
            set
            {
                if (_showGridLines != value)
                {
                    _showGridLines = value;
                    this.OnPropertyChanged(() => ShowGridLines);
                }
            }
        }

        protected ICommand ExportRangeCommand
        {
            get { return _exportRangeCommand; }
        }

        protected ICommand ZoomFitYCommand
        {
            get { return _zoomFitYCommand; }
        }

        #endregion

        public override double MinContainerWidth
        {
            get { return 410; }
        }

        public override double MinContainerHeight
        {
            get { return 234; }
        }

        /// <summary>
        /// Rebuilds the displayed buffer once per frame when the data has changed.
        /// </summary>
        private void OnFrameTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Exchange returns the previous value. Only a tick that finds 0 does the work; a tick
            // that overlaps a running build is dropped instead of queued.
            if (Interlocked.Exchange(ref _graphUpdating, 1) == 0)
            {
                try
                {
                    // The handler is detached while the frame is built and reattached in finally,
                    // so it returns even if UpdateBuffer throws; _graphUpdating is reset last.
                    WeakEventManager<Timer, ElapsedEventArgs>.RemoveHandler(_frameTimer, "Elapsed", OnFrameTimerElapsed);
                    if (_isDirty)
                    {
                        // The flag is cleared before the build, so changes that arrive during the
                        // build set it again and are drawn on the next tick.
                        _isDirty = false;
                        if (!UpdateBuffer(false))
                        {
                            // False means the previous UI update is still pending, so the flag is
                            // restored and the build is retried about 33 ms later.
                            _isDirty = true;
                        }
                    }
                }
                finally
                {
                    WeakEventManager<Timer, ElapsedEventArgs>.AddHandler(_frameTimer, "Elapsed", OnFrameTimerElapsed);
                    _graphUpdating = 0;
                }
            }
        }

        /// <summary>
        /// Updates the buffer used in the data view.
        /// </summary>
        /// <returns>false if no update is necessary</returns>
        private bool UpdateBuffer(bool force)
        {
            // Builds when forced or when no earlier UI update is pending; this caps posted updates
            // at one outstanding, except for forced ones.
            if (force
                || (_lastLiveBufferChange == null || _lastLiveBufferChange.Status == DispatcherOperationStatus.Completed))
            {
                // A copied array, so a trace list changed on the UI thread cannot alter the list
                // while the buffer is built.
                IList<ChannelModel> traces = Traces.ToArray();
                PrecisionDateTime startTime = Util.GetAcquisitionStartTime();
                int count = traces.Count;
                // There may be nudges of data in the buffers before the startTime is properly set (temporarily MinValue or MaxValue)
                if (count == 0 || startTime.IsMinOrMax())
                {
                    // Before the acquisition start is known, or with no traces, a priming buffer
                    // with one entry per trace is shown and the X values are hidden.
                    List<Point>[] primingBuffer = GraphHelpers.DataSourceBuilder.GetPrimingBuffer(count);
                    _lastLiveBufferChange = Util.BeginInvokeOnUIThread(() =>
                    {
                        XAxis.HideValues = true;
                        DataSource = primingBuffer;
                    }, DispatcherPriority.Normal);
                    return true;
                }

                // The range is read once and used both for building the buffer and for setting the
                // X axis, so the axis labels match the plotted points.
                var range = GetDisplayRange();
                IList<List<Point>> buffer = GraphHelpers.DataSourceBuilder.BuildDataSource(traces, startTime, range);

                // Cursors, axis range and data are updated together on the UI thread at normal
                // priority; the operation is stored so the next frame can check whether it has
                // completed.
                _lastLiveBufferChange = Util.BeginInvokeOnUIThread(() => 
                {
                    UpdateCursorsEnabled();
                    XAxis.Range = range;
                    XAxis.HideValues = false;
                    DataSource = buffer;
                }, DispatcherPriority.Normal);
                return true;
            }
            return false;
        }

        #region Event Handler Methods

        private void OnFileLoadComplete(object sender, EventArgs args)
        {
            // A newly loaded history file changes the available data, so the scroll bar and
            // precision are refreshed and a redraw is requested.
            UpdateScrollBarEnabled();
            UpdateScrollBarMinMax();
            _isDirty = true;
        }

        protected override void OnAcquisitionStateChanged(object sender, AcquisitionStateChangedEventArgs args)
        {
            switch (args.NewState)
            {
                case ScanStatus.StartRequested:
                    // A new acquisition resets the Y axis and scrolls back to the start before any
                    // data arrives.
                    ResetDisplay();
                    ScrollBarIndex = 0;

                    // above code may not cause a reset buffer.
                    _isDirty = true;
                    break;
                case ScanStatus.Idle:
                    break;
                case ScanStatus.Armed:
                    break;
                case ScanStatus.Running:
                    break;
                case ScanStatus.StopRequested:
                    break;
            }
            // For every state, including those with no case of their own, the scroll bar is
            // refreshed before the base class handles the change.
            UpdateScrollBarEnabled();
            UpdateScrollBarMinMax();
            base.OnAcquisitionStateChanged(sender, args);
        }

        protected virtual void OnChannelModelTimeInfoChanged(object sender, PropertyChangedEventArgs args)
        {
            // A changed start time or scan rate moves the data on the time axis, so the next frame
            // rebuilds it.
            _isDirty = true;
        }

        protected override void DoShowSettings(object parameter)
        {
            var settingsViewModel = new GraphDisplaySettingsViewModel(this);
            // The settings view model works on this graph, and the dialog is shown with the main
            // window's data context.
            DialogManager.ShowDialog<GraphDisplaySettings>(Application.Current.MainWindow.DataContext, settingsViewModel);
        }

        #endregion

        private void OnAvailableDataRangeChanged(object sender, AvailableDataRangeChangedEventArgs args)
        {
            // Called on each change in available data, possibly faster than the UI can keep up;
            // the redraw itself is left to the frame timer.
            _isDirty = true; // need to have new data displayed
            // Since there doesn't seem to be any way to tell how many outstanding requests there are, and we can possibly get them
            // faster than the UI can handle them, we only allow ourselves to have one outstanding at a time.
            if (_previousScrollbarUpdate == null ||
                (_previousScrollbarUpdate.Status == DispatcherOperationStatus.Completed))
            {
                // ContextIdle priority lets the scroll bar update wait until the dispatcher has
                // finished more urgent work. While the user is scrolling it does nothing, and
                // IsScrolling catches up when the drag ends.
                _previousScrollbarUpdate = Util.BeginInvokeOnUIThread(() =>
                {
                    if (!IsScrolling)
                    {
                        UpdateScrollBarMinMax();
                        UpdateScrollBarEnabled();
                    }
                }, DispatcherPriority.ContextIdle);
            }
        }

        #region UI-Bound Properties

        public IList<List<Point>> DataSource
        {
            get
            {
                return _dataSource;
            }
            set
            {
                // The change is raised only for a new list reference; UpdateBuffer and the priming
                // path always assign a new list, so each frame notifies the view.
                if (_dataSource != value)
                {
                    _dataSource = value;
                    this.OnPropertyChanged(() => DataSource);
                }
            }
        }

        #endregion

        /// <summary>
        /// Resets the Y axis and recomputes the scroll bar limits and X precision;
        /// OnAcquisitionStateChanged calls it when a scan starts.
        /// </summary>
        protected void ResetDisplay()
        {
            YAxis.Reset();
            UpdateScrollBarMinMax();
        }

        #region Nested Types

        /// <summary>
        /// An immutable pair of an index and a count, set once in the constructor, whose ToString
        /// prints both for display.
        /// </summary>
        protected class DecimationInfo
        {
            public DecimationInfo(int index, int count)
            {
                Index = index;
                Count = count;
            }

            public int Count { get; private set; }

            public int Index { get; private set; }

            public override string ToString()
            {
                return "DecimationInfo: " + "Count = " + Count + " Index = " + Index;
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // The time-info handlers are removed and the timer stopped and detached before the
            // base class releases its own resources, so no frame starts on a disposed model.
            foreach (IInputChannelModel cm in Traces)
            {
                PropertyChangedEventManager.RemoveHandler(cm.Data, OnChannelModelTimeInfoChanged, "StartTime");
                PropertyChangedEventManager.RemoveHandler(cm.Data, OnChannelModelTimeInfoChanged, "ScanRate");
            }
            _frameTimer.Stop();
            WeakEventManager<Timer, ElapsedEventArgs>.RemoveHandler(_frameTimer, "Elapsed", OnFrameTimerElapsed);
            base.Dispose(disposing);
        }
    }
}
