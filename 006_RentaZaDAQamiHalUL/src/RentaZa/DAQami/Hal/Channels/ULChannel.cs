/*
 * Base state shared by UL channels: name, channel number, activity, measurement type, units, a
 * custom linear scale and the owning device. Activity changes are announced through
 * IsActiveChanged, and choosing a measurement type can reset the units and the custom scale.
 * GetSerializableProperties writes the properties to a dictionary, and the deserialization
 * constructor reads them back. That constructor leaves Device unset until the parent ULDevice
 * reports through ParentNodeDeserializationComplete.
 */
using System;
using System.Collections.Generic;
using MelvaVik;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL;
using RentaZa.DAQami.Hal.UL.Channels;

namespace RentaZa.DAQami.Hal.Channels
{
    public abstract class ULChannel : IULChannel, IParentNodeDeserializationListener
    {
        private string _name;
        private bool _isActive;
        private MeasurementType _selectedMeasurementType;
        private Units _selectedUnits;

        /// <summary>
        /// Starts with an empty handler so the IsActive setter can raise it without a null check.
        /// </summary>
        public event EventHandler<IsActiveChangedEventArgs> IsActiveChanged = delegate { };

        public ULChannel(string name, int channelNum, ULDevice device)
        {
            ChannelNumber = channelNum;
            Device = device;
            Name = name;
            // A slope of 1 with the default intercept of 0 keeps custom scaling an identity until
            // it is changed.
            CustomSlope = 1.0;

            // The measurement type is chosen before the units because its setter may pick units;
            // SupportedUnits[0] then overrides that pick. Both lists come from the derived class's
            // overrides.
            if (SupportedMeasurementTypes.Count > 0)
            {
                SelectedMeasurementType = SupportedMeasurementTypes[0];
            }

            if (SupportedUnits.Count > 0)
            {
                SelectedUnits = SupportedUnits[0];
            }
        }

        public ULChannel(DeserializationResult properties)
        {
            ChannelNumber = properties.GetValue<int>(SerializerKeys.ChannelNumber);
            Name = properties.GetValue<string>(SerializerKeys.Name);
            // IsActive and CustomUnits are read with TryGetValue; the other keys are read with
            // GetValue.
            IsActive = properties.TryGetValue(SerializerKeys.IsActive, false);
            // Order matters: the measurement type is set first, so the stored units, slope and
            // intercept loaded after it overwrite anything its setter reset.
            SelectedMeasurementType = properties.GetValue<MeasurementType>(SerializerKeys.SelectedMeasurementType);
            SelectedUnits = properties.GetValue<Units>(SerializerKeys.SelectedUnits);
            CustomUnitsLabel = properties.TryGetValue<string>(SerializerKeys.CustomUnits);
            CustomSlope = properties.GetValue<double>(SerializerKeys.CustomSlope);
            CustomIntercept = properties.GetValue<double>(SerializerKeys.CustomIntercept);
        }

        /// <summary>
        /// Keys match those read by the deserialization constructor; Device is not included.
        /// </summary>
        public virtual IDictionary<string, object> GetSerializableProperties()
        {
            return new Dictionary<string, object>
                {
                    { SerializerKeys.ChannelNumber, ChannelNumber },
                    { SerializerKeys.Name, Name },
                    { SerializerKeys.IsActive, IsActive },
                    { SerializerKeys.SelectedMeasurementType, SelectedMeasurementType },
                    { SerializerKeys.SelectedUnits, SelectedUnits },
                    { SerializerKeys.CustomUnits, CustomUnitsLabel },
                    { SerializerKeys.CustomSlope, CustomSlope },
                    { SerializerKeys.CustomIntercept, CustomIntercept }
                };
        }

        public abstract IList<MeasurementType> SupportedMeasurementTypes { get; }

        public abstract IList<Units> SupportedUnits { get; }

        public int ChannelNumber { get; protected set; }

        public MeasurementType SelectedMeasurementType
        {
            get { return _selectedMeasurementType; }
            set
            {
                // Only a real change acts. Unless the units are Custom, Voltage, Current and
                // Temperature switch to Volts, Amps and DegreesCelsius, other types keep their
                // units, and the custom scale resets to 1 and 0. With Custom units, both the units
                // and the scale are kept.
                if (_selectedMeasurementType != value)
                {
                    _selectedMeasurementType = value;

                    if (SelectedUnits != Units.Custom)
                    {
                        switch (value)
                        {
                            case MeasurementType.Voltage:
                                SelectedUnits = Units.Volts;
                                break;

                            case MeasurementType.Current:
                                SelectedUnits = Units.Amps;
                                break;

                            case MeasurementType.Temperature:
                                SelectedUnits = Units.DegreesCelsius;
                                break;

                            default:
                                break;
                        }

                        CustomSlope = 1.0;
                        CustomIntercept = 0.0;
                    }
                }
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // The event fires only when the value changes, and it carries the new value.
                if (_isActive != value)
                {
                    _isActive = value;
                    IsActiveChanged(this, new IsActiveChangedEventArgs(value));
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public Units SelectedUnits
        {
            get { return _selectedUnits; }
            set
            {
                // Unlike IsActive, a change of units raises no event.
                if (_selectedUnits != value)
                {
                    _selectedUnits = value;
                }
            }
        }

        public string CustomUnitsLabel { get; set; }

        public double CustomSlope { get; set; }

        public double CustomIntercept { get; set; }

        public virtual void UpdateHardwareSettings()
        {
        }

        #region IParentNodeDeserializationListener Members

        /// <summary>
        /// ULDevice is the only parent type whose completed deserialization this channel listens
        /// for.
        /// </summary>
        private IList<Type> _parentNodeTypes = new[] { typeof(ULDevice) };

        public IList<Type> DeserializerParentNodeTypes
        {
            get { return _parentNodeTypes; }
        }

        /// <summary>
        /// Restores the device link that the deserialization constructor cannot set; notifications
        /// from any other parent object are ignored.
        /// </summary>
        public void ParentNodeDeserializationComplete(IGalsarenSerializable obj, double fileVersion)
        {
            if (obj is ULDevice)
            {
                Device = (ULDevice)obj;
            }
        }
        
        #endregion

        #region IULChannel Members

        /// <summary>
        /// Set by the regular constructor or, after deserialization, by
        /// ParentNodeDeserializationComplete.
        /// </summary>
        public virtual ULDevice Device { get; protected set; }

        #endregion

        #region Serializer

        private static class SerializerKeys
        {
            public const string ChannelNumber = "ChannelNumber";
            public const string Name = "Name";
            public const string IsActive = "IsActive";
            public const string SelectedMeasurementType = "SelectedMeasurementType";
            public const string SelectedUnits = "SelectedUnits";
            public const string CustomUnits = "CustomUnits";
            public const string CustomSlope = "CustomSlope";
            public const string CustomIntercept = "CustomIntercept";
        }

        #endregion
    }
}
