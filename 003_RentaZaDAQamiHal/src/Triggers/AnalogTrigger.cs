using MelvaVik;
using System;
using System.Collections.Generic;
using System.Linq;
using RentaZa.DAQami.Hal.Enums;

namespace RentaZa.DAQami.Hal.Triggers
{
    /// <summary>
    /// Provides properties and methods for analog trigger configuration.
    /// </summary>
    public class AnalogTrigger : DeviceTrigger
    {
        /// <summary>
        /// Must not reuse the base key "Device", because both sets of keys go into one dictionary.
        /// </summary>
        private static class SerializerKeys
        {
            public const String SelectedMode = "SelectedMode";
            public const String Level1 = "Level1";
            public const String Level2 = "Level2";
        }

        /// <summary>
        /// Creates an AnalogTrigger object with the specified device.
        /// </summary>
        /// <param name="device">The <see cref="IHalDevice"/> instance to specify.</param>
		public AnalogTrigger(IHalDevice device) : base(device) {}

        /// <summary>
        /// Creates an AnalogTrigger object and deserializes it from the profile document.
        /// </summary>
        /// <param name="properties">The deserialization results for this AnalogTrigger object.</param>
        public AnalogTrigger(DeserializationResult properties)
            : base(properties)
        {
            // Runs after the base constructor has set Device, so the saved mode replaces any
            // fallback mode picked by the Device setter.
            SelectedMode = properties.GetValue<AnalogTriggerMode>(SerializerKeys.SelectedMode);
            Level1 = properties.GetValue<Double>(SerializerKeys.Level1);
            Level2 = properties.GetValue<Double>(SerializerKeys.Level2);
        }

        /// <summary>
        /// Returns a key value pair for which properties are to be serialized when defining a profile.
        /// </summary>
        /// <returns></returns>
        public override IDictionary<String, Object> GetSerializableProperties()
        {
            // Starts from the base dictionary, so the device is saved along with the mode and
            // levels.
            IDictionary<String, Object> keyValuePairs = base.GetSerializableProperties();
            keyValuePairs.Add(SerializerKeys.SelectedMode, SelectedMode);
            keyValuePairs.Add(SerializerKeys.Level1, Level1);
            keyValuePairs.Add(SerializerKeys.Level2, Level2);
            return keyValuePairs;
        }

        /// <summary>
        /// Gets or sets the device (IHalDevice object) connected to the trigger.
        /// </summary>
        public override IHalDevice Device
        {
            get { return base.Device; }

            set
            {
                // Reassigning the same device leaves SelectedMode untouched.
                if (base.Device != value)
                {
                    // Set the base first, so DeviceChanged fires before SelectedMode may change.
                    base.Device = value;

                    // If the new device lacks the current mode, fall back to its first supported
                    // mode. An empty list gives default(AnalogTriggerMode), which is GateNegHys.
                    // Setting null keeps the current mode.
                    if ((value != null) && (!value.SupportedAnalogStartTriggerModes.Contains(SelectedMode)))
                        SelectedMode = value.SupportedAnalogStartTriggerModes.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected AnalogTriggerMode.
        /// </summary>
        public AnalogTriggerMode SelectedMode { get; set; }

        /// <summary>
        /// Gets or sets the trigger level 1 voltage.
        /// </summary>
        public Double Level1 { get; set; }

        /// <summary>
        /// Gets or sets the trigger level 2 voltage.
        /// </summary>
        public Double Level2 { get; set; }

        /// <summary>
        /// Gets the minimum fixed trigger level.
        /// </summary>
        public Double MinFixedLevel { get { return -10.0; } }

        /// <summary>
        /// Gets the maximum fixed trigger level.
        /// </summary>
        public Double MaxFixedLevel { get { return 10.0; } }
    }
}
