/*
 * Abstract base for a typed group of hardware channels that exposes them through a get-only
 * indexer, a count and enumeration, and stores the group's scan-rate settings. Subclasses replace
 * the channel list through ResetChannelsInternal and publish rate limits through
 * SetInputScanRateLimits and SetOutputScanRateLimits. Each of these raises its own event after
 * updating state, and the input setter also clamps the requested input rate. The channel list,
 * group type, requested rate and, when present, the actual rate round-trip through the
 * serializer's property dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelvaVik;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Shared;

namespace RentaZa.DAQami.Hal
{
    public abstract class HalChannelGroup : IHalChannelGroup
    {
        protected readonly List<IHalChannel> _channels;

        public HalChannelGroup(ChannelGroupType groupType, IEnumerable<IHalChannel> channels)
        {
            // Copies the supplied sequence, so later changes to the caller's collection do not
            // affect the group; a null sequence throws.
            _channels = new List<IHalChannel>(channels);
            GroupType = groupType;
        }

        private static class SerializerKeys
        {
            public const string Channels = "Channels";
            public const string GroupType = "GroupType";

            public const string RequestedInputScanRate = "RequestedScanRate";
            public const string ActualInputScanRate = "ActualScanRate";
        }

        public HalChannelGroup(DeserializationResult properties)
        {
            _channels = properties.GetValue<List<IHalChannel>>(SerializerKeys.Channels);
            
            GroupType = properties.GetValue<ChannelGroupType>(SerializerKeys.GroupType);

            RequestedInputScanRate = properties.GetValue<double>(SerializerKeys.RequestedInputScanRate);

            // The actual rate is optional in saved data; when its key is absent the property stays
            // null and ActualInputRateChanged does not fire.
            double actualRate;
            if (properties.TryGetValue(SerializerKeys.ActualInputScanRate, out actualRate))
                ActualInputScanRate = actualRate;
        }

        public virtual IDictionary<string, object> GetSerializableProperties()
        {
            var propertyDictionary = new Dictionary<string, object>();

            propertyDictionary.Add(SerializerKeys.Channels, _channels);
            propertyDictionary.Add(SerializerKeys.GroupType, GroupType);
            propertyDictionary.Add(SerializerKeys.RequestedInputScanRate, RequestedInputScanRate);

            // A null actual rate leaves the key out entirely, which matches the optional read in
            // the deserializing constructor.
            double? actualRate = ActualInputScanRate;
            if (actualRate != null)
                propertyDictionary.Add(SerializerKeys.ActualInputScanRate, (double)actualRate);

            return propertyDictionary;
        }

        private double _requestedInputScanRate;
        /// <summary>
        /// Publicly settable with no range check; only SetInputScanRateLimits brings it back inside
        /// the limits.
        /// </summary>
        public double RequestedInputScanRate
        {
            get { return _requestedInputScanRate; }
            set { _requestedInputScanRate = value; }
        }

        /// <summary>
        /// Sets the minimum and maximum output scan rates.    
        /// </summary>
        protected void SetOutputScanRateLimits(double minOutputRate, double maxOutputRate)
        {
            MinOutputScanRate = minOutputRate;
            MaxOutputScanRate = maxOutputRate;
            // Raised after both limits are stored; unlike the input setter, no rate is clamped
            // here.
            OutputScanRateLimitsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets the minimum and maximum input scan rates.    
        /// </summary>
        protected void SetInputScanRateLimits(double minRate, double maxRate, double minSWPacedRate, double maxSWPacedRate, double minHWPacedRate, double maxHWPacedRate)
        {
            // Only minRate and maxRate bound the requested rate below; the SW-paced and HW-paced
            // pairs are stored but not applied to it.
            MinInputScanRate = minRate;
            MaxInputScanRate = maxRate;

            MinSWPacedInputScanRate = minSWPacedRate;
            MaxSWPacedInputScanRate = maxSWPacedRate;

            MinHWPacedInputScanRate = minHWPacedRate;
            MaxHWPacedInputScanRate = maxHWPacedRate;

            // Force the device's requested rate to a valid value
            RequestedInputScanRate = MathUtils.Clamp(RequestedInputScanRate, minRate, maxRate);

            // Fires after the requested rate has been adjusted, so handlers see the clamped value
            // along with the new limits.
            InputScanRateLimitsChanged(this, EventArgs.Empty);
        }

        public double MinSWPacedInputScanRate
        {
            get;
            private set;
        }

        public double MaxSWPacedInputScanRate
        {
            get;
            private set;
        }

        public double MinHWPacedInputScanRate
        {
            get;
            private set;
        }

        public double MaxHWPacedInputScanRate
        {
            get;
            private set;
        }

        public double MinInputScanRate
        {
            get;
            private set;
        }

        public double MaxInputScanRate
        {
            get;
            private set;
        }

        public double MinOutputScanRate
        {
            get;
            private set;
        }

        public double MaxOutputScanRate
        {
            get;
            private set;
        }

        private double? _actualInputScanRate = null;
        public virtual double? ActualInputScanRate
        {
            get { return _actualInputScanRate; }
            set
            {
                // Compares presence as well as value, so null to 0 counts as a change even though
                // GetValueOrDefault gives 0 for both; setting the same value again raises nothing.
                if (_actualInputScanRate.GetValueOrDefault() != value.GetValueOrDefault() || _actualInputScanRate.HasValue != value.HasValue)
                {
                    _actualInputScanRate = value;
                    ActualInputRateChanged(this, EventArgs.Empty);
                }
            } 
        }

        public virtual DateTime InputStartTime
        {
            get; set;
        }

        public virtual DateTime InputEndTime
        {
            get; set;
        }

        public virtual DateTime OutputStartTime
        {
            get; set;
        }

        public virtual DateTime OutputEndTime
        {
            get; set;
        }

        /// <summary>
        /// Each event starts with an empty delegate, so raising it with no subscribers does not
        /// throw.
        /// </summary>
        public event EventHandler<EventArgs> ActualInputRateChanged = delegate { };

        public event EventHandler<EventArgs> InputScanRateLimitsChanged = delegate { };

        public event EventHandler<EventArgs> OutputScanRateLimitsChanged = delegate { };

        public event EventHandler<EventArgs> ChannelsListChanged = delegate { };

        /// <summary>
        /// Refills the same list instance in place and then raises ChannelsListChanged; an
        /// enumeration still running over the group would throw on its next step.
        /// </summary>
        protected void ResetChannelsInternal(IEnumerable<IHalChannel> channels)
        {
            _channels.Clear();
            _channels.AddRange(channels);

            ChannelsListChanged(this, EventArgs.Empty);
        }

        public ChannelGroupType GroupType
        {
            get; 
            private set;
        }

        #region List interface

        public IHalChannel this[int index]
        {
            get { return _channels[index]; }
        }

        public int Count
        {
            get { return _channels.Count; }
        }

        public IEnumerator<IHalChannel> GetEnumerator()
        {
            // The enumerator walks the live list, not a snapshot.
            return _channels.AsEnumerable().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
