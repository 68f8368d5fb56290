using MelvaVik;
using System;
using System.Collections.Generic;
using RentaZa.DAQami.Hal.Enums;

namespace RentaZa.DAQami.Hal.Triggers
{
    /// <summary>
    /// Provides properties and methods for sample count stop trigger configuration.
    /// </summary>
    public class SampleCountStopTrigger : DeviceTrigger
    {
        /// <summary>
        /// Must not reuse the base key "Device", because all keys go into one dictionary.
        /// </summary>
        private static class SerializerKeys
        {
            public const String SampleCount = "SampleCount";
            public const String Subsystem = "Subsystem";
        }

        /// <summary>
        /// Used only by the device constructor; loaded triggers take the count from the profile.
        /// </summary>
        private const Int32 DEFAULT_SAMPLE_COUNT = 1000000;

        /// <summary>
        /// Creates a SampleCountStopTrigger object accepting a device as a parameter.
        /// The default sample count is one million.
        /// </summary>
        /// <param name="device">The <see cref="IHalDevice"/> instance to specify.</param>
		public SampleCountStopTrigger(IHalDevice device) : base(device) 
        {
            SampleCount = DEFAULT_SAMPLE_COUNT;
            Subsystem = ChannelGroupType.AnalogIn;
        }

        /// <summary>
        /// Creates a SampleCountStopTrigger object and deserializes itself from a profile document.
        /// </summary>
        /// <param name="properties">The deserialization results for this SampleCountStopTrigger object.</param>
        public SampleCountStopTrigger(DeserializationResult properties)
            : base(properties)
        {
            // Read for every file version, unlike Subsystem below.
            SampleCount = properties.GetValue<Int32>(SerializerKeys.SampleCount);

            // Profiles of file version 3.0 or earlier carry no Subsystem entry, so they load as
            // AnalogIn, the same as a new trigger. For example, 3.0 gives AnalogIn and 3.1 reads
            // the saved value.
            if (properties.FileVersion > 3.0)

                Subsystem = properties.GetValue<ChannelGroupType>(SerializerKeys.Subsystem);

            else

                Subsystem = ChannelGroupType.AnalogIn;
        }

        /// <summary>
        /// Returns a key value pair for which properties are to be serialized when defining a profile.
        /// </summary>
        /// <returns></returns>
        public override IDictionary<String, Object> GetSerializableProperties()
        {
            IDictionary<String, Object> keyValuePairs = base.GetSerializableProperties();
            keyValuePairs.Add(SerializerKeys.SampleCount, SampleCount);
            // Always written, so a profile saved now holds Subsystem even when it is AnalogIn.
            keyValuePairs.Add(SerializerKeys.Subsystem, Subsystem);
            return keyValuePairs;
        }

        /// <summary>
        /// Gets/Sets the number of samples for this SampleCountStopTrigger.
        /// </summary>
        public Int32 SampleCount { get; set; }

        /// <summary>
        /// Gets/Sets the subsystem on which to detect the sample counts
        /// </summary>
        public ChannelGroupType Subsystem { get; set; }
    }
}
