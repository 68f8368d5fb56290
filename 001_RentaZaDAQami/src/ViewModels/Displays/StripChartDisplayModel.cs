/*
 * Shows channel data as a sliding time window: the window width in seconds is the current zoom
 * level, and its start is the scroll bar index. Zoom events, changes to the trace list and channel
 * data range updates all lead to the scroll bar bounds being recalculated or the fit-X command
 * being re-queried. Context menu items are kept in step with the Y axis scale mode and the X axis
 * range through weak property-change handlers. Init must run in each constructor before
 * ZoomLevelVm, ContextMenu or the fit-X command are used.
 */
using MelvaVik;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.ChannelModels.Data;
using RentaZa.DAQami.ViewModels.Displays.Zoom;
using RentaZa.DAQami.ViewModels.MenuItems;
using NationalInstruments.Controls;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Shared;
using Telerik.Windows.Controls;

namespace RentaZa.DAQami.ViewModels.Displays
{
    /// <summary> StripChart Display </summary>
    public class StripChartDisplayModel : GraphDisplayModel
    {
        #region Fields

        /// <summary>
        /// Time-based zoom model whose CurrentZoomLevel is the visible duration in seconds; it
        /// stays null until Init creates it.
        /// </summary>
        private TimeBasedZoomLevelViewModel _zoomLevelVm;
        /// <summary>
        /// Fit-X command, whose availability is re-queried after zooms, trace list changes and
        /// channel data range changes.
        /// </summary>
        private DelegateCommand _zoomFitXCommand;
        private IList<MenuItemViewModel> _contextMenu;
        /// <summary>
        /// Held so the two sync handlers can read and set its checked state against
        /// YAxis.ScaleMode.
        /// </summary>
        private CheckBoxMenuItemViewModel _lockAutoScaleYMenuItem;
        /// <summary>
        /// Held so OnXAxisRangeChanged can keep its CommandParameter equal to the current
        /// XAxis.Range.
        /// </summary>
        private CommandMenuItemViewModel _exportDisplayRangeMenuItem;

        #endregion

        #region Constructors

        /// <summary> Default constructor </summary>
        public StripChartDisplayModel()
        {
            Init();
        }

        /// <summary> Custom constructor </summary>
        public StripChartDisplayModel(DeserializationResult properties)
            : base(properties)
        {
            Init();
            // Restores the saved visible duration, falling back to 1.0 second when the key is
            // absent; Init has already created the zoom model.
            ZoomLevelVm.CurrentZoomLevel = properties.TryGetValue(SerializerKeys.Duration, 1.0);
        }

        #endregion

        #region Methods

        public override IDictionary<string, object> GetSerializableProperties()
        {
            IDictionary<string, object> properties = base.GetSerializableProperties();
            // Writes the visible duration so that the deserializing constructor can restore it.
            properties.Add(SerializerKeys.Duration, ZoomLevelVm.CurrentZoomLevel);
            return properties;
        }
        #endregion

        #region Protected/Internal Methods

        #region Constructor/Helper Methods

        private void Init()
        {
            _zoomLevelVm = new TimeBasedZoomLevelViewModel();
            _zoomFitXCommand = new DelegateCommand(DoZoomFitX, CanZoomFitX);
            // Weak handlers keep the zoom model from holding this display alive; zooming in and
            // zooming out both go to OnZoomed.
            WeakEventManager<ZoomLevelViewModel, ZoomEventArgs>.AddHandler(_zoomLevelVm, "ZoomedIn",
                                                                           OnZoomed);
            WeakEventManager<ZoomLevelViewModel, ZoomEventArgs>.AddHandler(_zoomLevelVm, "ZoomedOut",
                                                                           OnZoomed);
            // Adding or removing traces can change whether fit-X is available.
            CollectionChangedEventManager.AddHandler(Traces, OnTracesCollectionChanged);
            // Cursors start enabled only when the scroll bar is unlocked and at least one trace
            // exists.
            CursorsEnabled = !ScrollBarLocked && Traces.Any();
            // Built last because the menu uses the fit-X command and the zoom model's commands
            // created above.
            _contextMenu = BuildContextMenu();
        }

        #endregion

        protected override void ScrollIntoView(double x)
        {
            double range = ZoomLevelVm.CurrentZoomLevel;
            // Centers x in the window. For example, with a 10 s window and x = 25, the index
            // becomes 20, clamped to the scroll bar range.
            ScrollBarIndex = (x - range / 2.0).Clamp(ScrollBarMinimum, ScrollBarMaximum);
        }

        private void OnZoomed(object sender, ZoomEventArgs e)
        {
            // Passing the zoom arguments lets the window be recentered on its old center point.
            UpdateScrollBarMinMax(e);
            _zoomFitXCommand.InvalidateCanExecute();
            // Sets the inherited dirty flag after the visible window changes.
            _isDirty = true;
        }

        private IList<MenuItemViewModel> BuildContextMenu()
        {
            List<MenuItemViewModel> contextMenu = new List<MenuItemViewModel>();
            contextMenu.Add(new CommandMenuItemViewModel(LocalizedMenuItems.EditDisplay, ShowSettingsCommand));
            contextMenu.Add(
                new ParentMenuItemViewModel(LocalizedMenuItems.Zoom,
                                            new[]
                                                {
                                                    new CommandMenuItemViewModel(LocalizedMenuItems.ZoomIn,
                                                                                 ZoomLevelVm.ZoomInCommand),
                                                    new CommandMenuItemViewModel(LocalizedMenuItems.ZoomOut,
                                                                                 ZoomLevelVm.ZoomOutCommand)
                                                }));

            // The check starts out reflecting whether the Y axis is currently in Auto scale mode.
            _lockAutoScaleYMenuItem = new CheckBoxMenuItemViewModel(LocalizedMenuItems.LockAutoScaleY,
                                                                    YAxis.ScaleMode == YAxisScaleEnum.Auto);
            // Two-way link: the Y axis scale mode drives the check, and the handler registered
            // below drives the scale mode from the check.
            PropertyChangedEventManager.AddHandler(YAxis, OnYAxisScaleModeChanged, "ScaleMode");
            PropertyChangedEventManager.AddHandler(_lockAutoScaleYMenuItem, OnLockAutoScaleYMenuItemIsCheckedChanged, "IsChecked");
            contextMenu.Add(
                new ParentMenuItemViewModel(LocalizedMenuItems.AutoScale,
                                            new MenuItemViewModel[]
                                                {
                                                    new CommandMenuItemViewModel(LocalizedMenuItems.AutoScaleX,
                                                                                 _zoomFitXCommand),
                                                    new CommandMenuItemViewModel(LocalizedMenuItems.AutoScaleY,
                                                                                 ZoomFitYCommand),
                                                    _lockAutoScaleYMenuItem
                                                }));

            _exportDisplayRangeMenuItem = new CommandMenuItemViewModel(LocalizedMenuItems.ExportDisplayRange,
                                                                       ExportRangeCommand)
                                              { CommandParameter = XAxis.Range };
            PropertyChangedEventManager.AddHandler(XAxis, OnXAxisRangeChanged, "Range");
            contextMenu.Add(_exportDisplayRangeMenuItem);

            contextMenu.Add(RemoveDisplayMenuItem);
            return contextMenu;
        }

        private void OnTracesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _zoomFitXCommand.InvalidateCanExecute();
        }

        private void OnXAxisRangeChanged(object sender, PropertyChangedEventArgs e)
        {
            _exportDisplayRangeMenuItem.CommandParameter = XAxis.Range;
        }

        #region Event Handlers

        private void OnLockAutoScaleYMenuItemIsCheckedChanged(object sender, PropertyChangedEventArgs e)
        {
            // Checked maps to Auto and unchecked maps to Fixed.
            YAxis.ScaleMode = _lockAutoScaleYMenuItem.IsChecked ? YAxisScaleEnum.Auto : YAxisScaleEnum.Fixed;
        }

        private void OnYAxisScaleModeChanged(object sender, PropertyChangedEventArgs e)
        {
            _lockAutoScaleYMenuItem.IsChecked = YAxis.ScaleMode == YAxisScaleEnum.Auto;
        }

        #endregion

        #endregion

        #region Public Properties

        public override DisplayType DisplayType
        {
            get { return DisplayTypes.Strip; }
        }

        public override IList<MenuItemViewModel> ContextMenu
        {
            get { return _contextMenu; }
        }

        public override ZoomLevelViewModel ZoomLevelVm
        {
            get { return _zoomLevelVm; }
        }

        #endregion

        #region Protected Methods

        protected override void OnChannelDataRangeChanged(object sender, AvailableDataRangeChangedEventArgs args)
        {
            base.OnChannelDataRangeChanged(sender, args);
            // The re-query is posted through Util.BeginInvokeOnUIThread at Normal priority after
            // the base handling runs.
            Util.BeginInvokeOnUIThread(() => _zoomFitXCommand.InvalidateCanExecute(),
                                       DispatcherPriority.Normal);
        }

        private bool CanZoomFitX(object obj)
        {
            // Fit-X becomes available once the data reaches past zero seconds.
            return GetDataRangeMaxSeconds() > 0.0;
        }

        private void DoZoomFitX(object obj)
        {
            // Window width becomes the full data span. For example, data from 2 to 32 s gives a 30
            // s window.
            ZoomLevelVm.CurrentZoomLevel = GetDataRangeMaxSeconds() - GetDataRangeMinSeconds();
            UpdateScrollBarMinMax();
            _isDirty = true;
        }

        protected override Range<double> GetDisplayRange()
        {
            double visibleRange = ZoomLevelVm.CurrentZoomLevel;
            double recentVisibleLimit = GetDataRangeMaxSeconds();
            // Too little data: the window ends at the newest data and starts before it. For
            // example, a 10 s window with 4 s of data gives -6 to 4, so the data sits at the right
            // edge.
            if (recentVisibleLimit < visibleRange)
            {
                //We don't have enough data, yet...
                return new Range<double>(recentVisibleLimit - visibleRange, recentVisibleLimit);
            }
            // Otherwise the window starts at the scroll index and spans the zoom duration.
            double min = ScrollBarIndex;
            return new Range<double>(min, min + visibleRange);
        }

        public override bool LimitCursorsToVisibleRange
        {
            // Cursors may be placed outside the visible window.
            get { return false; }
        }

        protected override void UpdateScrollBarMinMax()
        {
            UpdateScrollBarMinMax(null);
        }

        private void UpdateScrollBarMinMax(ZoomEventArgs zoomEventArgs)
        {
            // Guards against a call made before Init has created the zoom model, defaulting to 1.0
            // second.
            double displayedDuration = ZoomLevelVm != null ? ZoomLevelVm.CurrentZoomLevel : 1.0;
            double end = GetDataRangeMaxSeconds();
            // Data shorter than the window leaves nothing to scroll, so all three values collapse
            // to zero.
            if (end < displayedDuration)
            {
                //We don't have enough data, yet...
                ScrollBarIndex = ScrollBarMaximum = ScrollBarMinimum = 0.0;
            }
            else
            {
                // The index is read before the bounds change because the recentering below needs
                // the old position.
                double index0 = ScrollBarIndex;
                ScrollBarMinimum = GetDataRangeMinSeconds();
                ScrollBarMaximum = end - displayedDuration;
                if (zoomEventArgs != null && !ScrollBarLocked)
                {
                    // Keeps the old center in place. For example, old index 20 and old zoom 10
                    // give center 25; a new 4 s zoom then gives index 23.
                    double centerPoint = index0 + zoomEventArgs.OldZoomLevel / 2.0;
                    ScrollBarIndex = centerPoint - displayedDuration / 2.0;
                }
                // Clamp to the lower bound first; the checks below can still move the index.
                if (ScrollBarIndex < ScrollBarMinimum)
                {
                    ScrollBarIndex = ScrollBarMinimum;
                }
                // A negative index is raised to zero when the data is longer than the window;
                // otherwise an index beyond the maximum is pulled back to end minus duration,
                // which equals ScrollBarMaximum.
                if (end > displayedDuration && ScrollBarIndex < 0.0)
                {
                    ScrollBarIndex = 0.0;
                }
                else if (ScrollBarIndex > ScrollBarMaximum)
                {
                    ScrollBarIndex = end - displayedDuration;
                }
                // A locked scroll bar follows the newest data by pinning to the maximum,
                // overriding any recentering done above.
                if (ScrollBarLocked)
                {
                    ScrollBarIndex = ScrollBarMaximum;
                }
            }
            // Base processing runs only after this method has set the minimum, maximum and index.
            base.UpdateScrollBarMinMax();
        }

        #endregion

        #region Private Classes

        /// <remarks>
        /// Serializer keys: Must NEVER be changed to maintain format compatibility
        /// </remarks>
        private static class SerializerKeys
        {
            /// <summary>
            /// Key under which CurrentZoomLevel is written by GetSerializableProperties and read
            /// back by the deserializing constructor.
            /// </summary>
            public const string Duration = "Duration";
        }
        #endregion
    }
}
