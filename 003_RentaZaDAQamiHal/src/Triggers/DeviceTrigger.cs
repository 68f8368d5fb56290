using System;
using System.Collections.Generic;
using MelvaVik;

namespace RentaZa.DAQami.Hal.Triggers
{
    /// <summary>
    /// Provides a base class for triggers that need a specified HAL Device to operate.
    /// </summary>
    public abstract class DeviceTrigger : Trigger
    {
        private static readonly IList<Type> _parentNodeTypes = new Type[]
        {
            typeof(IHalDevice)
        };

        /// <summary>
        /// Changed only through the Device property, so every change raises DeviceChanged.
        /// </summary>
        private IHalDevice _device;
        private static class SerializerKeys
        {
            public const String Device = "Device";
        }

        /// <summary>
        /// Occurs when the trigger's device is changed.
        /// </summary>
        public event EventHandler DeviceChanged = delegate { };

        /// <summary>
        /// Creates a DeviceTrigger object with the specified device.
        /// </summary>
        /// <param name="device">The <see cref="IHalDevice"/> instance to specify.</param>
		public DeviceTrigger(IHalDevice device)
        {
            // Goes through the virtual Device setter, so a derived override runs here, before the
            // derived constructor body.
            Device = device;
        }

        /// <summary>
        /// Creates a DeviceTrigger object and deserializes for the profile document.
        /// </summary>
        /// <param name="properties">The deserialization results for this DeviceTrigger object.</param>
        public DeviceTrigger(DeserializationResult properties)
            : base(properties)
        {
            // Also goes through the virtual setter. Derived constructors then read their own
            // values, which replace anything the setter chose.
            Device = properties.TryGetValue<IHalDevice>(SerializerKeys.Device);   
        }

        /// <summary>
        /// Returns a key value pair for which properties are to be serialized when defining a profile.
        /// </summary>
        /// <returns></returns>
        public override IDictionary<String, Object> GetSerializableProperties()
        {
            // Derived triggers add their keys to this same dictionary. Dictionary.Add throws on a
            // duplicate key, so key names must differ across levels.
            return new Dictionary<String, Object>() { { SerializerKeys.Device, Device } };
        }

        /// <summary>
        /// Returns the name of the IHalDevice object connected to this trigger.
        /// </summary>
        /// <returns>The full device name of the device connected to this trigger.</returns>
        public override String ToString()
        {
            // For example "AnalogTrigger - " followed by the device's own ToString text.
            if (Device != null)
                return GetType().Name + " - " + Device;
            else
                return base.ToString();
        }

        /// <summary>
        /// Gets or sets the device connected to the trigger.  Raises the DeviceChanged event when Device is changed.
        /// </summary>
        public virtual IHalDevice Device
        {
            get { return _device; }
            set 
            {
                // Assigning the same device again raises no event; the comparison is by reference.
                if (_device != value)
                {
                    _device = value;
                    // The event starts with an empty delegate, so it is never null here.
                    DeviceChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
