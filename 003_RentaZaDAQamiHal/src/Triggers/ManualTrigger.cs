using System;
using System.Collections.Generic;
using MelvaVik;

namespace RentaZa.DAQami.Hal.Triggers
{
    /// <summary>
    /// Provides properties and methods for manual trigger configuration.
    /// </summary>
    public class ManualTrigger : Trigger
    {
        /// <summary>
        /// Creates a ManualTrigger object.
        /// </summary>
        public ManualTrigger()
        {
        }

        /// <summary>
        /// Creates a ManualTrigger object and deserializes it from the profile document.
        /// </summary>
        /// <param name="properties">The deserialization results for this ManualTrigger object.</param>
        public ManualTrigger(DeserializationResult properties) : base(properties) {}

        /// <summary>
        /// Returns a key value pair for which properties are to be serialized when defining a profile.
        /// </summary>
        /// <returns></returns>
        public override IDictionary<String, Object> GetSerializableProperties()
        {
            // Returns null, not an empty dictionary, because a manual trigger has no device or
            // settings to save. Callers must handle null.
            return null;
        }
    }
}
