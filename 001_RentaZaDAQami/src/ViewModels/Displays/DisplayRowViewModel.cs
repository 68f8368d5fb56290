/*
 * Represents one row of displays in a display panel. It owns the row's display list and height,
 * keeps the height at or above the tallest minimum any display needs, and, when auto-sizing is on,
 * splits the row width evenly among its displays. Add, Insert, Remove, RemoveAt and MoveDisplay
 * each recompute the minimum height and then re-run auto-sizing; Clear only recomputes the
 * minimum. The row width comes from UpdateAutoSize(double), and until it is called _rowWidth is 0.
 * Height, displays and the auto-size flag round-trip through GetSerializableProperties and the
 * deserializing constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RentaZa.DAQami.ViewModels;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.ViewModels.Displays;
using System.Collections;
using System.Windows;
using MelvaVik;

namespace RentaZa.DAQami.ViewModels.Displays
{
    public class DisplayRowViewModel : ViewModel, IGalsarenSerializable
    {
        /// <summary>
        /// Used by the first constructor and as the fallback when saved properties lack a height.
        /// </summary>
        public static double DEFAULT_HEIGHT = 305;
        
        private ObservableCollection<DisplayModel> _displays;
        private ReadOnlyObservableCollection<DisplayModel> _displaysAsReadOnly;
        private double _height;
        private bool _isAutoSizing;
        private double _rowWidth;

        private double _minHeight = 1; // actual minimum; will at least be set by the first display added

        /// <summary>
        /// Keys of the saved property dictionary; changing one makes previously saved rows fall
        /// back to the TryGetValue defaults.
        /// </summary>
        private class SerializerKeys
        {
            public const string Height = "Height";
            public const string Displays = "Displays";
            public const string IsAutoSizing = "IsAutoSizing";
        }

        /// <summary>
        /// Only this constructor sets Container; after deserialization the caller must set it.
        /// MinHeight is still 1 here, so DEFAULT_HEIGHT is kept as given.
        /// </summary>
        public DisplayRowViewModel(DisplayPanelViewModel container)
        {
            Util.InvokeOnUIThread(() =>
            {
                Container = container;
                _displays = new ObservableCollection<DisplayModel>();
                _displaysAsReadOnly = new ReadOnlyObservableCollection<DisplayModel>(_displays);
                Height = DEFAULT_HEIGHT;
                IsAutoSizing = true;
            }, System.Windows.Threading.DispatcherPriority.Send);
        }

        public DisplayRowViewModel(DeserializationResult properties)
        {
            // Each value has a fallback, so a partial record still loads: 305 high, no displays,
            // auto-sizing on.
            double height = properties.TryGetValue(SerializerKeys.Height, DEFAULT_HEIGHT);
            DisplayModel[] displays = properties.TryGetValue(SerializerKeys.Displays, new DisplayModel[] { });
            bool isAutoSizing = properties.TryGetValue(SerializerKeys.IsAutoSizing, true);

            DAQamiViewModelBase.InvokeOnUIThread(() =>
                {
                    _displays = new ObservableCollection<DisplayModel>();
                    _displaysAsReadOnly = new ReadOnlyObservableCollection<DisplayModel>(_displays);
                    // Height is set before displays are added; UpdateMinHeight then raises it if
                    // needed, e.g. a saved 200 with a display needing 250 ends at 250.
                    Height = height;
                    foreach (var d in displays)
                    {
                        _displays.Add(d);
                    }
                    UpdateMinHeight();
                    // Set last so that, with the field starting false, a true value triggers
                    // UpdateAutoSize over the loaded displays.
                    IsAutoSizing = isAutoSizing;
                });
        }

        public IDictionary<string, object> GetSerializableProperties()
        {
            return new Dictionary<string, object>()
                {
                    { SerializerKeys.Height, Height },
                    { SerializerKeys.Displays, Displays.ToArray() },
                    { SerializerKeys.IsAutoSizing, IsAutoSizing }
                };
        }

        #region Public Properties
        public bool IsAutoSizing
        {
            get { return _isAutoSizing; }

            set
            {
                if (_isAutoSizing != value)
                {
                    _isAutoSizing = value;
                    OnPropertyChanged(() => IsAutoSizing);
                    // Turning auto-sizing off leaves the current widths in place.
                    if (value)
                    {
                        UpdateAutoSize();
                    }
                }
            }
        }

        public ReadOnlyObservableCollection<DisplayModel> Displays
        {
            get { return _displaysAsReadOnly; }
        }

        public DisplayPanelViewModel Container { get; set; }

        public double Height
        {
            get { return _height; }
            set
            {
                // Clamped rather than rejected: with MinHeight 120, setting 80 stores 120.
                if (value < MinHeight)
                {
                    value = MinHeight;
                }

                if (_height != value)
                {
                    _height = value;
                    OnPropertyChanged(() => Height);
                }
            }
        }

        public double MinHeight
        {
            get { return _minHeight; }
            set
            {
                if (_minHeight != value)
                {
                    _minHeight = value;
                    OnPropertyChanged("MinHeight");
                    // Raising the minimum pushes Height up; lowering it leaves Height alone.
                    if (Height < value)
                    {
                        Height = value;
                    }
                }
            }
        }
        #endregion

        private void UpdateMinHeight()
        {
            // Floor of 1 keeps MinHeight positive even for an empty row.
            double min = 1;
            foreach (DisplayModel displayModel in _displays)
            {
                if (displayModel.MinContainerHeight > min)
                {
                    min = displayModel.MinContainerHeight;
                }
            }

            MinHeight = min;
        }
      
        public bool Contains(DisplayModel displayModel)
        {
            return _displays.Contains(displayModel);
        }
      
        public void RemoveAt(int index)
        {
            _displays.RemoveAt(index);
            UpdateMinHeight();
            UpdateAutoSize();
        }

        private void UpdateAutoSize()
        {
            if (IsAutoSizing)
            {
                int displayCount = Displays.Count;
                foreach (DisplayModel displayModel in Displays)
                {
                    // Subtracts 10 per display, then divides evenly: row width 1000 with 3
                    // displays gives (1000 - 30) / 3 ≈ 323.33 each. With no displays the loop body
                    // never runs, so there is no division by zero.
                    displayModel.Width = (_rowWidth - (displayCount * 10)) / displayCount;
                }
            }
        }

        public bool Remove(DisplayModel displayModel)
        {
            bool result = _displays.Remove(displayModel);
            if (result)
            {
                UpdateMinHeight();
                UpdateAutoSize();
            }

            return result;
        }

        public void Add(DisplayModel displayModel)
        {
            _displays.Add(displayModel);
            UpdateMinHeight();
            UpdateAutoSize();
        }

        public void Insert(int index, DisplayModel displayModel)
        {
            _displays.Insert(index, displayModel);
            UpdateMinHeight();
            UpdateAutoSize();
        }

        public void Clear()
        {
            _displays.Clear();
            // Unlike the other mutators, this skips auto-sizing; MinHeight drops to 1 and Height
            // stays where it was.
            UpdateMinHeight();
        }

        public bool IsEmpty
        {
            get { return _displays.Count() < 1; }
        }

        public int IndexOf(DisplayModel displayModel)
        {
            return _displays.IndexOf(displayModel);
        }

        public void MoveDisplay(int newIndex, DisplayModel displayModel)
        {
            int oldIndex = _displays.IndexOf(displayModel);
            if (oldIndex < 0)
            {
                // A display from another row must be removed there and added here;
                // ObservableCollection.Move also throws if newIndex is out of range.
                throw new ArgumentException("Display not found in row");
            }
            _displays.Move(oldIndex, newIndex);
            UpdateMinHeight();
            UpdateAutoSize();
        }

        public int Count 
        {
            get { return _displays.Count; }
        }

        public DisplayModel this[int index]
        {
            get { return _displays[index]; }
        }

        public void UpdateAutoSize(double rowWidth)
        {
            // Stored so later adds, removes and moves reuse this width.
            _rowWidth = rowWidth;
            UpdateAutoSize();
        }

    }
}
