namespace RentaZa.DAQami.Hal.UL.ChannelGroups
{
    #region Using

    using System;
    using System.Collections.Generic;

    using MelvaVik;

    using RentaZa.DAQami.Hal.Enums;
    using RentaZa.DAQami.Hal.UL.Channels;
    using RentaZa.DAQami.Hal.UL.Enums;
    using RentaZa.DAQami.Hal.Channels;

    #endregion //Using

    /// <summary>
    /// Channel Group that serves as a base class for all UL channel groups.
    /// </summary>
    public abstract class ULChannelGroup : HalChannelGroup, IParentNodeDeserializationListener
    {
        #region Fields
        #region ParentNodeTypes
        /// <summary>
        /// Only a ULDevice parent is listened for, so deserialization reports back to
        /// ParentNodeDeserializationComplete just for that node type.
        /// </summary>
        private static readonly IList<Type> _parentNodeTypes = new Type[] { typeof(ULDevice) };
        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs the ULChannelGroup with the specified channel group
        /// type, a collection of channels, and a ULDevice reference
        /// </summary>
        /// <param name="type">The type of channel group</param>
        /// <param name="channels">The collection of channels to add the the group</param>
        /// <param name="device">A reference to the ULDevice that we are
        /// creating the ULChannelGroup for</param>
        public ULChannelGroup(ChannelGroupType type, IEnumerable<IHalChannel> channels, ULDevice device)
            : base(type, channels)
        {
            // The device is only set here or later from the deserialized parent, so a group built
            // from properties has no device until ParentNodeDeserializationComplete runs.
            this.Device = device;
        }

        /// <summary>
        /// Constructs the ULChannelGroup using deserialization properties.
        /// </summary>
        /// <param name="properties">The deserialization properties.</param>
        public ULChannelGroup(DeserializationResult properties)
            : base(properties)
        {
        }
        #endregion

        #region IParentNodeDeserializationListener
        /// <summary>
        /// Called when the parent node has been deserialized.
        /// </summary>
        /// <param name="obj">The deserialized parent object.</param>
        /// <param name="fileVersion">The file version.</param>
        public void ParentNodeDeserializationComplete(IGalsarenSerializable obj, double fileVersion)
        {
            if (obj is ULDevice)
            {
                // Setting Device goes through the virtual setter, so derived groups rebuild
                // anything that depends on the device, such as scan rate calculators.
                this.Device = (ULDevice)obj;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Calls Channel's UpdateHardwareSettings on all
        /// active channels to update the driver.
        /// </summary>
        public virtual void UpdateHardwareSettings()
        {
            foreach (var channel in this)
            {
                // Every channel in the group must implement IULChannel; any other channel type
                // throws an InvalidCastException here.
                var mccChannel = (IULChannel) channel;
                // Inactive channels are skipped so the driver is only configured for channels that
                // take part in the scan.
                if (mccChannel.IsActive)
                {
                    mccChannel.UpdateHardwareSettings();
                }
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        /// <value>
        /// The device.
        /// </value>
        public virtual ULDevice Device
        {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the deserializer parent node types.
        /// </summary>
        /// <value>
        /// The deserializer parent node types.
        /// </value>
        public IList<Type> DeserializerParentNodeTypes
        {
            get { return _parentNodeTypes; }
        }
        #endregion
    }
}
