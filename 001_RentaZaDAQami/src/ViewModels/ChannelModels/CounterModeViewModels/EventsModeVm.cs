/*
 * Exposes the settings of an event-counting mode. Each property caches its value, raises
 * PropertyChanged, and then writes the value into ULEventCounterMeasurementSettings. The
 * constructor copies the current settings into these properties through their setters, after the
 * base constructor has loaded units and starting edge from the same settings object.
 */
namespace RentaZa.DAQami.ViewModels.ChannelModels.CounterModeViewModels
{
    using System.Collections.Generic;
    using Hal.UL.Channels;
    using Hal.Enums;
    using Helpers;
    using Hal;

    using RentaZa.DAQami.LocalizedResources;

    public class EventsModeVm : CounterModeVmBase
    {
        #region Private Fields

        private ulong _rangeLimitMin;
        private ulong _rangeLimitMax;
        private bool _rangeLimit;
        private bool _clearOnRead;
        private bool _recycle;
        private ulong _initialCount;
        private readonly IList<CounterCountDirection> _supportedCountDirections;
        private CounterCountDirection _countDirection;
        /// <summary>
        /// The base keeps its own private reference to the same object. This typed reference gives
        /// access to the event-counter members.
        /// </summary>
        private ULEventCounterMeasurementSettings _settings;
        private bool _gateInvert;
        private IList<CounterGateFunction> _supportedGateFunctions;
        private CounterGateFunction _gateFunction;

        #endregion

        #region Constructors

        public EventsModeVm(ULEventCounterMeasurementSettings settings)
            : base(settings)
        {
            _settings = settings;
            // Each setter acts only when the value differs from the field's current one, which
            // starts at its default. For example, an InitialCount of 0 in the settings raises
            // nothing and writes nothing, while 100 is stored, announced and written back
            // unchanged.
            GateInvert = _settings.GateInvert;
            // The supported lists are read once here. Nothing raises a change for them, so they
            // stay fixed for the instance's life.
            _supportedCountDirections = settings.SupportedCountDirections;
            CountDirection = settings.CountDirection;

            RangeLimitMin = _settings.RangeMinimum;
            RangeLimitMax = _settings.RangeMaximum;
            RangeLimit = _settings.RangeLimit;
            ClearOnRead = _settings.ClearOnRead;
            Recycle = _settings.Recycle;
            InitialCount = _settings.InitialCount;

            // Gate functions are loaded last. The chosen gate function is pushed back through its
            // setter only when it differs from the enum's default.
            _supportedGateFunctions = settings.SupportedGateFunctions;
            GateFunction = settings.GateFunction;

        }

        #endregion

        #region Properties

        public IList<CounterGateFunction> SupportedGateFunctions
        {
            get { return _supportedGateFunctions; }
        }

        public CounterGateFunction GateFunction
        {
            get { return _gateFunction; }
            set
            {
                if (_gateFunction != value)
                {
                    _gateFunction = value;
                    // As with the other properties here, the event is raised before the settings
                    // object receives the value.
                    OnPropertyChanged("GateFunction");
                    _settings.GateFunction = value;
                }
            }
        }

        public override string Name
        {
            get
            {
                // The mode's display name comes from localized resources, so it depends on the
                // current UI culture.
                return LocalizedCounterMeasurementSubType.Events;
            }
        }

        public IList<CounterCountDirection> SupportedCountDirections
        {
            get { return _supportedCountDirections; }
        }

        public CounterCountDirection CountDirection
        {
            get { return _countDirection; }
            set 
            {
                if (_countDirection != value)
                {
                    _countDirection = value;
                    OnPropertyChanged("CountDirection");
                    _settings.CountDirection = value;
                }
            }
        }

        public ulong InitialCount
        {
            get { return _initialCount; }
            set
            {
                if (_initialCount != value)
                {
                    _initialCount = value;
                    OnPropertyChanged("InitialCount");
                    _settings.InitialCount = value;
                }
            }
        }

        public bool Recycle
        {
            get { return _recycle; }
            set
            {
                if (_recycle != value)
                {
                    _recycle = value;
                    OnPropertyChanged("Recycle");
                    _settings.Recycle = value;
                }
            }
        }

        public bool ClearOnRead
        {
            get { return _clearOnRead; }
            set
            {
                if (_clearOnRead != value)
                {
                    _clearOnRead = value;
                    OnPropertyChanged("ClearOnRead");
                    _settings.ClearOnRead = value;
                }
            }
        }

        public bool RangeLimit
        {
            get { return _rangeLimit; }
            set
            {
                if (_rangeLimit != value)
                {
                    _rangeLimit = value;
                    OnPropertyChanged("RangeLimit");
                    _settings.RangeLimit = value;
                }
            }
        }

        /// <summary>
        /// This maps to the settings' RangeMinimum. Minimum and maximum are written independently,
        /// each when its own value changes.
        /// </summary>
        public ulong RangeLimitMin
        {
            get { return _rangeLimitMin; }
            set
            {
                if (_rangeLimitMin != value)
                {
                    _rangeLimitMin = value;
                    OnPropertyChanged("RangeLimitMin");
                    _settings.RangeMinimum = value;
                }
            }
        }

        /// <summary>
        /// This maps to the settings' RangeMaximum.
        /// </summary>
        public ulong RangeLimitMax
        {
            get { return _rangeLimitMax; }
            set
            {
                if (_rangeLimitMax != value)
                {
                    _rangeLimitMax = value;
                    OnPropertyChanged("RangeLimitMax");
                    _settings.RangeMaximum = value;
                }
            }
        }

        public bool GateInvert
        {
            get { return _gateInvert; }
            set
            {
                if (_gateInvert != value)
                {
                    // The inversion flag is cached and announced before being written to the
                    // settings, like every other setter in this class.
                    _gateInvert = value;
                    OnPropertyChanged("GateInvert");
                    _settings.GateInvert = value;
                }
            }
        }
        #endregion
    }
}
