/*
 * Holds the counter-output (timer) capabilities of one board: its channel list and per-channel
 * clock limits, either fetched from the device or restored from saved properties. Clock limits are
 * fetched only when a channel list is given, and the timer-frequency getters read them.
 */
using System.Collections.Generic;
using System.Linq;
using MelvaVik;
using ULx;

namespace RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems
{
    public class CoCapsSubsystem : CapsSubsystem
    {
        private readonly IList<ULChannelInfo> _channelInfo;
        private readonly CounterOutputClockInfo _clockInfo;

        public CoCapsSubsystem(int boardNum, uint pid, IList<ULChannelInfo> channelInfo)
            : base(boardNum, pid, GalsarenDaq.FunctionType.Tmr)
        {
            _channelInfo = channelInfo;
            
            // Without channel info no clock query is made and _clockInfo stays null, so the
            // frequency getters need a subsystem built with channels.
            if (channelInfo != null)
            {
                GalsarenDaq.CounterOutputClockInfo ctrClockInfo = new GalsarenDaq.CounterOutputClockInfo();
                DaqDevInfoApi.Instance.GetCounterOutputClockInfo(boardNum, ref ctrClockInfo);
                // The native struct filled by the query is wrapped together with the channel
                // count.
                _clockInfo = new CounterOutputClockInfo(_channelInfo.Count, ctrClockInfo);
            }
        }

        public CoCapsSubsystem(DeserializationResult properties) : base(properties)
        {
            _channelInfo = properties.GetValue<IList<ULChannelInfo>>(SerializerKeys.ChannelInfo);
            _clockInfo = properties.GetValue<CounterOutputClockInfo>(SerializerKeys.ClockInfo);
        }

        public override IDictionary<string, object> GetSerializableProperties()
        {
            IDictionary<string, object> props = base.GetSerializableProperties();
            props.Add(SerializerKeys.ChannelInfo, _channelInfo);
            props.Add(SerializerKeys.ClockInfo, _clockInfo);
            return props;
        }

        #region Serializer Keys
        private static class SerializerKeys
        {
            public const string ChannelInfo = "ChannelInfo";
            public const string ClockInfo = "ClockInfo";
        }
        #endregion

        /// <summary>
        /// Delegates to the clock info built in the constructor or restored from the saved set.
        /// </summary>
        public double GetMaxTimerFrequency(int chNum)
        {
           return _clockInfo.GetMaxHWPacedRate(chNum);
        }

        public double GetMinTimerFrequency(int chNum)
        {          
            return _clockInfo.GetMinHWPacedRate(chNum);
        }

        public ULChannelInfo GetChannelInfo(int chNum)
        {
            // Returns the first channel whose number matches, or the type's default when none
            // does.
            return _channelInfo.FirstOrDefault(info => info.ChannelNumber == chNum);
        }

        public IList<ULChannelInfo> ChannelInfo
        {
            get { return _channelInfo; }
        }
    }
}
