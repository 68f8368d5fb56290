/*
 * Provides the base view model for a counter measurement mode. It wraps a ULCiMeasurementSettings
 * object, loads the units list and starting edge from it, and writes each user choice straight
 * back into it. Selecting units subscribes weakly to the chosen UnitsItem, so later edits to its
 * slope, intercept or name reach the settings while the units are Custom. Subclasses add
 * mode-specific settings and supply Name, which ToString returns.
 */
namespace RentaZa.DAQami.ViewModels.ChannelModels.CounterModeViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using Helpers;
    using Hal.Enums;
    using Hal.UL.Channels;
    using LocalizedResources;

    public abstract class CounterModeVmBase : ViewModel
    {
        #region Private Fields

        /// <summary>
        /// This is the mutable store. Only the read-only wrapper is exposed through SupportedUnits.
        /// </summary>
        private ObservableCollection<UnitsItem> _supportedUnits;
        private ReadOnlyObservableCollection<UnitsItem> _supportedUnitsAsReadOnly;
        private UnitsItem _selectedUnits;

        private readonly IList<CounterStartEdgeDetection> _supportedStartingEdges;
        private CounterStartEdgeDetection _startingEdge;

        /// <summary>
        /// Every setter here writes into this shared settings object, so a mode view model and its
        /// settings stay paired for the life of the instance.
        /// </summary>
        private ULCiMeasurementSettings _settings;

        #endregion

        #region Constructors

        public CounterModeVmBase(ULCiMeasurementSettings settings)
        {
            _settings = settings;

            // The collections are created on the UI thread at Send priority.
            // UpdateUnitsItemsFromHal fills them immediately after, relying on them existing once
            // the invoke returns.
            Util.InvokeOnUIThread(() =>
                {
                    _supportedUnits = new ObservableCollection<UnitsItem>();
                    _supportedUnitsAsReadOnly = new ReadOnlyObservableCollection<UnitsItem>(_supportedUnits);
                },
                DispatcherPriority.Send);
            UpdateUnitsItemsFromHal();

            _supportedStartingEdges = settings.SupportedEdgeDetections;
            // This goes through the setter, so the value is written back to the settings and
            // announced, but only when it differs from the enum's default.
            StartingEdge = settings.StartingEdge;
        }

        #endregion

        #region Units

        /// <summary>
        /// Only meant to be called after switching modes.
        /// </summary>
        private void UpdateUnitsItemsFromHal()
        {
            // Each supported unit maps to a UnitsItem, with Units.Custom mapping to the shared
            // placeholder. If the settings are already on Custom, a new item carrying their label,
            // slope and intercept is appended and selected. Otherwise the first matching item is
            // selected, or null if none matches.
            IList<Units> halSupportedUnits = _settings.SupportedUnits;
            List<UnitsItem> viewModelSupportedUnits = new List<UnitsItem>();
            foreach (Units unit in halSupportedUnits)
            {
                if (unit == Units.Custom)
                {
                    viewModelSupportedUnits.Add(UnitsItem.Custom);
                }
                else
                {
                    UnitsItem item = new UnitsItem(unit);
                    viewModelSupportedUnits.Add(item);
                }
            }

            Units halSelectedUnits = _settings.SelectedUnits;

            if (halSelectedUnits == Units.Custom)
            {
                UnitsItem item = new UnitsItem(Units.Custom);
                item.Name = _settings.CustomUnitsLabel;
                item.Slope = _settings.CustomSlope;
                item.Intercept = _settings.CustomIntercept;
                viewModelSupportedUnits.Add(item);

                // The list is cleared and refilled in place so the read-only wrapper stays valid
                // for bound views.
                _supportedUnits.Clear();
                foreach (UnitsItem guy in viewModelSupportedUnits)
                {
                    _supportedUnits.Add(guy);
                }

                SelectedUnits = item;
            }
            else
            {
                _supportedUnits.Clear();
                foreach (UnitsItem guy in viewModelSupportedUnits)
                {
                    _supportedUnits.Add(guy);
                }

                SelectedUnits = SupportedUnits.FirstOrDefault(item => item.UnitsType == halSelectedUnits);
            }
        }

        public ReadOnlyObservableCollection<UnitsItem> SupportedUnits
        {
            get
            {
                return _supportedUnitsAsReadOnly;
            }
        }

        public UnitsItem SelectedUnits
        {
            get
            {
                return _selectedUnits;
            }
            set
            {
                // Here slope, intercept and label are copied into the settings for every units
                // type, and all three handlers are attached to every selected item. The handlers
                // themselves forward edits only while the units are Custom.
                if (_selectedUnits != value)
                {
                    UnitsItem oldVal = _selectedUnits;
                    if (oldVal != null)
                    {
                        PropertyChangedEventManager.RemoveHandler(oldVal, OnSelectedUnitsSlopeChanged, "Slope");
                        PropertyChangedEventManager.RemoveHandler(oldVal, OnSelectedUnitsInterceptChanged, "Intercept");
                        PropertyChangedEventManager.RemoveHandler(oldVal, OnSelectedUnitsNameChanged, "Name");
                    }

                    if (value != null)
                    {
                        _settings.SelectedUnits = value.UnitsType;
                        _settings.CustomSlope = value.Slope;
                        PropertyChangedEventManager.AddHandler(value, OnSelectedUnitsSlopeChanged, "Slope");
                        _settings.CustomIntercept = value.Intercept;
                        PropertyChangedEventManager.AddHandler(value, OnSelectedUnitsInterceptChanged, "Intercept");
                        _settings.CustomUnitsLabel = value.Name;
                        PropertyChangedEventManager.AddHandler(value, OnSelectedUnitsNameChanged, "Name");

                        // User-defined custom units will have a UnitType of Custom. There can only be one such unit in this list, however. LC_DAQAMI-497
                        // Their units will be defined by the custom units controls that go with a channel.
                        if (value.UnitsType == Units.Custom && value != UnitsItem.Custom && !SupportedUnits.Contains(value))
                        {
                            // The item is added only when it is a Custom item, not the shared
                            // placeholder, and not already listed.
                            _supportedUnits.Add(value);
                        }
                    }

                    // The field and the event are updated after the settings have been written.
                    _selectedUnits = value;
                    OnPropertyChanged("SelectedUnits");
                }
            }
        }

        private void OnSelectedUnitsInterceptChanged(object sender, PropertyChangedEventArgs e)
        {
            if (SelectedUnits.UnitsType == Units.Custom)
            {
                _settings.CustomIntercept = SelectedUnits.Intercept;
            }
        }

        private void OnSelectedUnitsNameChanged(object sender, PropertyChangedEventArgs e)
        {
            // Unlike the analog-input model, the name handler here also requires Custom units
            // before forwarding.
            if (SelectedUnits.UnitsType == Units.Custom)
            {
                _settings.CustomUnitsLabel = SelectedUnits.Name;
            }
        }

        private void OnSelectedUnitsSlopeChanged(object sender, PropertyChangedEventArgs e)
        {
            if (SelectedUnits.UnitsType == Units.Custom)
            {
                _settings.CustomSlope = SelectedUnits.Slope;
            }
        }

        #endregion

        public IList<CounterStartEdgeDetection> SupportedStartingEdges
        {
            get { return _supportedStartingEdges; }
        }

        public CounterStartEdgeDetection StartingEdge
        {
            get { return _startingEdge; }
            set
            {
                if (_startingEdge != value)
                {
                    // The change is announced before the value is written to the settings.
                    _startingEdge = value;
                    OnPropertyChanged("StartingEdge");
                    _settings.StartingEdge = value;
                }
            }
        }

        /// <summary>
        /// ToString returns this, so any text display of a mode shows its name.
        /// </summary>
        public abstract string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
