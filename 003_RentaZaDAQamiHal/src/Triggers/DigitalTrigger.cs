using MelvaVik;
using System;
using System.Collections.Generic;
using System.Linq;
using RentaZa.DAQami.Hal.Enums;

namespace RentaZa.DAQami.Hal.Triggers
{
    /// <summary>
    /// Provides properties and methods for digital trigger configuration.
    /// </summary>
    public class DigitalTrigger : DeviceTrigger
    {
        /// <summary>
        /// Must not reuse the base key "Device", because both sets of keys share one dictionary.
        /// </summary>
        private static class SerializerKeys
        {
            public const String SelectedMode = "SelectedMode";
        }

        /// <summary>
        /// Creates a DigitalTrigger object accepting a device as a parameter.
        /// </summary>
        /// <param name="device">The <see cref="IHalDevice"/> instance to specify.</param>
		public DigitalTrigger(IHalDevice device) : base(device) {}

        /// <summary>
        /// Creates a DigitalTrigger object and deserializes itself from the profile.
        /// </summary>
        /// <param name="properties">The deserialization results for this DigitalTrigger object.</param>
        public DigitalTrigger(DeserializationResult properties)
            : base(properties)
        {
            // Runs after the base constructor set Device, so the saved mode overrides any fallback
            // chosen by the setter.
            SelectedMode = properties.GetValue<DigitalTriggerMode>(SerializerKeys.SelectedMode);
        }

        /// <summary>
        /// Returns a key value pair for which properties are to be serialized when defining a profile.
        /// </summary>
        /// <returns></returns>
        public override IDictionary<String, Object> GetSerializableProperties()
        {
            // Starts from the base dictionary, so the device is saved with the mode.
            IDictionary<String, Object> keyValuePairs = base.GetSerializableProperties();
            keyValuePairs.Add(SerializerKeys.SelectedMode, SelectedMode);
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
                // Reassigning the same device keeps SelectedMode.
                if (base.Device != value)
                {
                    base.Device = value;

                    // If the new device lacks the current mode, use its first supported mode. An
                    // empty list gives PositiveEdge, the enum default. Null keeps the mode.
                    if ((value != null) && (!value.SupportedDigitalStartTriggerModes.Contains(SelectedMode)))
                        SelectedMode = value.SupportedDigitalStartTriggerModes.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected DigitalTriggerMode.
        /// </summary>
        public DigitalTriggerMode SelectedMode { get; set; }
    }
}
