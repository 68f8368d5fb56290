using System;
using System.Collections.Generic;
using MelvaVik;
namespace RentaZa.DAQami.Hal.Triggers
{
    /// <summary>
    /// Provides a base class for all triggers.
    /// </summary>
    public abstract class Trigger : IGalsarenSerializable
    {
        /// <summary>
        /// Returns a key value pair for all properties to be serialized when defining a profile.
        /// </summary>
        /// <returns></returns>
        public abstract IDictionary<String, Object> GetSerializableProperties();


        /// <summary>
        /// Creates a trigger.
        /// </summary>
        public Trigger()
        {
        }

        /// <summary>
        /// Serializes a trigger from an xml configuration file.
        /// </summary>
        public Trigger(DeserializationResult properties) {}

        /// <summary>
        /// Overrides the standard ToString and returns the name of the class.
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            // Gives the runtime type name, so a ManualTrigger shows as "ManualTrigger".
            // DeviceTrigger appends the device text when a device is set.
            return GetType().Name;
        }
    }
}
