namespace RentaZa.DAQami.ViewModels.Displays
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Collections.Specialized;
    using System.Windows.Threading;
    using Helpers;
    using LocalizedResources;
    using MelvaVik;
    using NationalInstruments.Controls;
    using Service;
    using Shared;
    using Telerik.Windows.Controls;
    using ViewModels.ChannelModels;
    using ViewModels.ChannelModels.Data;
    using ViewModels.Displays.Zoom;
    using ViewModels.MenuItems;

    /// <summary>
    /// Block Chart display model
    /// </summary>
    public class BlockChartDisplayModel : GraphDisplayModel
    {
        /// <summary>
        /// Zoom multipliers run from 1/256 to 256 times the block size, so the visible window is
        /// always BlockSize times the current zoom level.
        /// </summary>
        private const double MIN_ZOOM_FACTOR = 1.0 / 256.0;
        private const double MAX_ZOOM_FACTOR = 256.0;

        //cached members
        private IList<MenuItemViewModel> _contextMenu;
        private CheckBoxMenuItemViewModel _lockAutoScaleYMenuItem;
        private CommandMenuItemViewModel _exportDisplayRangeMenuItem;

        private DelegateCommand _zoomFitXCommand;

        private double _blockSize = 1.0;

        private ZoomLevelViewModel _zoomLevelVm = new MultiplierBasedZoomLevelViewModel(MIN_ZOOM_FACTOR, MAX_ZOOM_FACTOR, false);

        /// <summary>
        /// Gets the property keys
        /// </summary>
        private static class SerializerKeys
        {
            /// <summary>
            /// property key for BlockSize
            /// </summary>
            public const string Duration = "Duration";
        }

        public BlockChartDisplayModel()
        {
            Init();
        }

        /// <summary>
        /// Init must run before BlockSize is set, so the setter's scroll bar update and dirty flag
        /// act on a fully wired model.
        /// </summary>
        public BlockChartDisplayModel(DeserializationResult properties) : base(properties)
        {
            Init();
            // The serialized key is "Duration" while the property is BlockSize, and
            // GetSerializableProperties writes under the same key, so renaming the key breaks
            // reading saved displays.
            BlockSize = properties.GetValue<double>(SerializerKeys.Duration);
        }

        public override IDictionary<string, object> GetSerializableProperties()
        {
            IDictionary<string, object> properties = base.GetSerializableProperties();
            properties.Add(SerializerKeys.Duration, BlockSize);

            return properties;
        }

        // called from both constructors
        private void Init()
        {
            _zoomFitXCommand = new DelegateCommand(DoZoomFitX, CanZoomFitX);
            // Weak event managers are used so the zoom model, trace collection and axes do not
            // keep this display alive through their handlers.
            PropertyChangedEventManager.AddHandler(ZoomLevelVm, OnCurrentZoomLevelChanged, "CurrentZoomLevel");
            CollectionChangedEventManager.AddHandler(Traces, OnTracesCollectionChanged);
            // Cursors are only enabled while at least one trace exists; every trace insert, remove
            // and clear below keeps this rule.
            CursorsEnabled = Traces.Any();

            _contextMenu = BuildContextMenu();
        }

        /// <summary>
        /// Example: a block of 2 s at zoom 4 gives an 8 s window, so x = 10 sets the scroll index
        /// to 6 before clamping.
        /// </summary>
        protected override void ScrollIntoView(double x)
        {
            // center the window on the desired location, clamped to the scroll bar bounds
            double block = BlockSize;
            double windowWidth = block * ZoomLevelVm.CurrentZoomLevel;
            ScrollBarIndex = MathUtils.Clamp(x - (windowWidth / 2.0), ScrollBarMinimum, ScrollBarMaximum);
        }

        protected override void OnAcquisitionStateChanged(object sender, AcquisitionStateChangedEventArgs args)
        {
            base.OnAcquisitionStateChanged(sender, args);
            if (args.NewState == ScanStatus.Idle)
            {
                // Once acquisition stops, the display range switches from block steps to whole
                // window steps, so the view has to be redrawn.
                _isDirty = true;
            }
        }

        private void OnTracesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // make sure we can zoom-fit x
            _zoomFitXCommand.InvalidateCanExecute();
        }

        private void DoZoomFitX(object obj)
        {
            double dataRange = GetDataRangeMaxSeconds() - GetDataRangeMinSeconds();
            double blockSize = BlockSize;
            var levels = ZoomLevelVm.StandardZoomLevels;
            // Picks the smallest standard zoom whose window is wider than the data, falling back
            // to the last level. Example: with 1 s blocks, 5.5 s of data and levels 1, 2, 4, 8,
            // this gives 8.
            double zoomLevel = levels.First(level => level == levels.Last() || level * blockSize > dataRange);
            ZoomLevelVm.CurrentZoomLevel = zoomLevel;
        }

        private bool CanZoomFitX(object obj)
        {
            // Zoom fit X stays disabled until some data has been recorded past time zero.
            return GetDataRangeMaxSeconds() > 0;
        }

        protected override void OnChannelDataRangeChanged(object sender, AvailableDataRangeChangedEventArgs args)
        {
            base.OnChannelDataRangeChanged(sender, args);
            // Data range changes may be raised off the UI thread, so the command refresh is posted
            // to the dispatcher.
            Util.BeginInvokeOnUIThread(() => _zoomFitXCommand.InvalidateCanExecute(), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Construct a new Chart display context menu based upon the associated data model
        /// </summary>
        /// <returns>
        /// An <see cref="IList{MenuItemViewModel}"/> that contains a set of menu items that define
        /// the context menu associated with a Chart display
        /// </returns>
        private IList<MenuItemViewModel> BuildContextMenu()
        {
            var newMenuItems = new List<MenuItemViewModel>();

            //
            // Edit Display menu item...
            //
            newMenuItems.Add(new CommandMenuItemViewModel(LocalizedMenuItems.EditDisplay, ShowSettingsCommand));

            //
            // Zoom menu item (and associated sub-menu items)...
            //
            newMenuItems.Add(new ParentMenuItemViewModel(
                LocalizedMenuItems.Zoom,
                new MenuItemViewModel[]
                    {
                        new CommandMenuItemViewModel(LocalizedMenuItems.ZoomIn, ZoomLevelVm.ZoomInCommand),
                        new CommandMenuItemViewModel(LocalizedMenuItems.ZoomOut, ZoomLevelVm.ZoomOutCommand)
                    }));

            //
            // Auto Scale menu (and associated sub-menu) items...
            //
            _lockAutoScaleYMenuItem = new CheckBoxMenuItemViewModel(LocalizedMenuItems.LockAutoScaleY, (YAxis.ScaleMode == YAxisScaleEnum.Auto));
            // Scale mode and the lock menu item are kept in step both ways; each handler only sets
            // the other side, and the loop stops because those setters are expected to raise
            // change events only on a real change.
            PropertyChangedEventManager.AddHandler(YAxis, OnYAxisScaleModeChanged, "ScaleMode");
            PropertyChangedEventManager.AddHandler(_lockAutoScaleYMenuItem, OnLockAutoScaleYMenuItemIsCheckedChanged, "IsChecked");

            newMenuItems.Add(new ParentMenuItemViewModel(
                LocalizedMenuItems.AutoScale,
                new MenuItemViewModel[]
                    {
                        new CommandMenuItemViewModel(LocalizedMenuItems.AutoScaleX, _zoomFitXCommand),
                        new CommandMenuItemViewModel(LocalizedMenuItems.AutoScaleY, ZoomFitYCommand),
                        _lockAutoScaleYMenuItem
                    }));

            //
            // Export Data menu item...
            //
            _exportDisplayRangeMenuItem = new CommandMenuItemViewModel(LocalizedMenuItems.ExportDisplayRange, ExportRangeCommand);
            // The export command receives the current X range as its parameter, and
            // OnXAxisRangeChanged keeps it current as the view pages.
            _exportDisplayRangeMenuItem.CommandParameter = XAxis.Range;
            PropertyChangedEventManager.AddHandler(XAxis, OnXAxisRangeChanged, "Range");

            newMenuItems.Add(_exportDisplayRangeMenuItem);

            //
            // Remove Display menu item...
            //
            newMenuItems.Add(RemoveDisplayMenuItem);

            //
            // return the combined list of menu items
            //
            return newMenuItems;
        }

        private void OnXAxisRangeChanged(object sender, PropertyChangedEventArgs e)
        {
            _exportDisplayRangeMenuItem.CommandParameter = XAxis.Range;
        }

        /// <summary>
        /// Handles when the "Lock Autoscale Y" context menu item is checked
        /// </summary>
        /// <param name="sender">The instance of the View Model that raised this event state change</param>
        /// <param name="e">Information about the event</param>
        private void OnLockAutoScaleYMenuItemIsCheckedChanged(object sender, PropertyChangedEventArgs e)
        {
            YAxis.ScaleMode = (_lockAutoScaleYMenuItem.IsChecked ? YAxisScaleEnum.Auto : YAxisScaleEnum.Fixed);
        }

        /// <summary>
        /// Handles when the YAxisScaleMode is changed
        /// </summary>
        /// <param name="sender">The instance of the View Model that raised this event state change</param>
        /// <param name="e">Information about the event</param>
        private void OnYAxisScaleModeChanged(object sender, PropertyChangedEventArgs e)
        {
            _lockAutoScaleYMenuItem.IsChecked = (YAxis.ScaleMode == YAxisScaleEnum.Auto);
        }

        /// <summary>
        /// Gets right click context menu
        /// </summary>
        public override IList<MenuItemViewModel> ContextMenu
        {
            get { return _contextMenu; }
        }

        /// <summary>
        /// Gets the zoom level view model of this display
        /// </summary>        
        public override ZoomLevelViewModel ZoomLevelVm
        {
            get { return _zoomLevelVm; }
        }

        public override DisplayType DisplayType
        {
            get { return DisplayTypes.Block; }
        }

        /// <summary>
        /// Gets whether this display's X value is constrained by the visible range.
        /// </summary>
        public override bool LimitCursorsToVisibleRange
        {
            get { return true; }
        }

        private void OnCurrentZoomLevelChanged(object sender, PropertyChangedEventArgs e)
        {
            // The scroll bar limits depend on the window width, so they are recomputed on every
            // zoom change.
            UpdateScrollBarMinMax();
            _isDirty = true;
        }

        public double BlockSize
        {
            get { return _blockSize; }
            set
            {
                if (_blockSize != value)
                {
                    _blockSize = value;
                    OnPropertyChanged("BlockSize");
                    // this must happen after the above property change event is raised.
                    UpdateScrollBarMinMax();
                    _isDirty = true;
                }
            }
        }

        public override void ClearTraces()
        {
            base.ClearTraces();

            // trigger update on Cursor availability
            CursorsEnabled = false;
        }

        public override void InsertTrace(int index, ChannelModel cm)
        {
            base.InsertTrace(index, cm);
            
            // trigger update on Cursor availability
            CursorsEnabled = Traces.Any();
        }

        public override void InsertTraces(int index, IEnumerable<ChannelModel> traces)
        {
            base.InsertTraces(index, traces);

            // trigger update on Cursor availability
            CursorsEnabled = Traces.Any();
        }

        public override void RemoveTrace(ChannelModel cm)
        {
            base.RemoveTrace(cm);
            
            // trigger update on Cursor availability
            CursorsEnabled = Traces.Any();
        }

        /// <summary>
        /// Pages the view in fixed steps rather than scrolling freely, so blocks always line up
        /// with their boundaries.
        /// </summary>
        protected override Range<double> GetDisplayRange()
        {
            double blockSize = BlockSize;
            double windowWidth = blockSize * ZoomLevelVm.CurrentZoomLevel;
            double dataRangeMax = GetDataRangeMaxSeconds();

            // When the data is shorter than one window, the scroll index is ignored and the range
            // ends at the first step at or past the data end. Example: a 4 s window with 5 s of
            // data gives 4 to 8 when stopped.
            if (dataRangeMax < windowWidth)
            {
                // window exceeds data show last complete windowWidth
                double currentX = 0;
                // With no data, currentX stays 0 and the range is minus windowWidth to 0.
                if (App.Services.AcquisitionDataService.State == ScanStatus.Idle)
                {
                    while (currentX < dataRangeMax)
                    {
                        currentX += windowWidth;
                    }
                }
                else
                {
                    // acquisition active: step by block size so a zoomed out chart doesn't show an empty area when the data rolls in.
                    while (currentX + blockSize < dataRangeMax)
                    {
                        currentX += blockSize;
                    }
                }

                return new Range<double>(currentX - windowWidth, currentX);
            }

            // window is contained within data range
            double windowBlockRatio = windowWidth / blockSize;

            // A window wider than one block snaps its start to a block boundary; a narrower one
            // snaps to a multiple of its own width, so zoomed in pages tile the block.
            if (windowBlockRatio > 1)
            {
                double sbi = RoundToNearest(ScrollBarIndex, blockSize);
                return new Range<double>(sbi, sbi + windowWidth);
            }

            // windowblock ratio is <= 1
            double s = RoundToNearest(ScrollBarIndex, windowWidth);
            return new Range<double>(s, s + windowWidth);
        }

        /// <summary>
        /// Rounds value to the nearest (factor)
        /// </summary>
        /// <param name="value">value to round</param>
        /// <param name="factor">number to round to nearest of</param>
        /// <returns>the rounded value</returns>
        private static double RoundToNearest(double value, double factor)
        {
            // Example: value 3.4 with factor 2 gives round(1.7) = 2, times 2 = 4. A factor of zero
            // would give infinity or NaN, so block size and zoom must stay positive.
            return Math.Round(1.0 / factor * value, MidpointRounding.AwayFromZero) * factor;
        }

        protected override void UpdateScrollBarMinMax()
        {
            ScrollBarMinimum = GetDataRangeMinSeconds();
            double maxSeconds = GetDataRangeMaxSeconds();
            // Min and max must be set before clamping the index against them.
            ScrollBarMaximum = GetScrollBarMax(maxSeconds);

            // clamp scroll bar index inside min/max
            ScrollBarIndex = MathUtils.Clamp(ScrollBarIndex, ScrollBarMinimum, ScrollBarMaximum);
            
            // if locked, override clamped value with max
            if (ScrollBarLocked)
            {
                // A locked scroll bar follows the newest data by pinning to the maximum after
                // clamping.
                ScrollBarIndex = ScrollBarMaximum;
            }

            base.UpdateScrollBarMinMax();
        }

        /// <summary>
        /// Stopped example: 10 s of data, 1 s blocks, zoom 4 gives steps 0 to 6, since 5 + 4 &lt;
        /// 10 and 6 + 4 reaches 10. At zoom 1 or less the steps are whole windows.
        /// </summary>
        private double GetScrollBarMax(double maxSeconds)
        {
            double zoomLevel = ZoomLevelVm.CurrentZoomLevel;
            double windowSize = BlockSize * zoomLevel;
            double blockSize = BlockSize;
            
            // If the data is shorter than one window, the loops never run and the maximum stays 0.
            double scrollMax = 0;

            if (App.Services.AcquisitionDataService.State == ScanStatus.Idle)
            {
                // when acquisition is not running, clamp scroll max on factor of window size
                if (zoomLevel > 1.0)
                {
                    while (scrollMax + windowSize < maxSeconds)
                    {
                        scrollMax += blockSize;
                    }
                }
                else
                {
                    while (scrollMax + windowSize <= maxSeconds)
                    {
                        scrollMax += windowSize;
                    }
                }
            }
            else
            {
                // when acquisition is running, allow scroll max to be clamped by main block boundaries. To keep scene intact, have to force extra blockSize past left side of window. 
                // As acquisition rolls in that extra blockSize is where the new data will be displayed.
                if (zoomLevel > 1.0)
                {
                    // Running example: the same data also gives 6, since 5 + 4 + 1 reaches 10 and
                    // 6 + 4 + 1 passes it. With 10.5 s it gives 6 where the stopped case gives 7.
                    while (scrollMax + windowSize + blockSize <= maxSeconds)
                    {
                        scrollMax += blockSize;
                    }
                }
                else
                {
                    // Zoomed in while running keeps one spare window instead of one block.
                    while (scrollMax + windowSize * 2 <= maxSeconds)
                    {
                        scrollMax += windowSize;
                    }
                }
            }
            return scrollMax;
        }

    }
}
