/*
 * Decides whether a board supports composite input, based on the device's composite input type or
 * on composite flags on its AI, DI and counter channels, and records the result for saving and
 * restoring. The device constructor needs the other subsystems' resource lists, so those must be
 * gathered before it runs. CompoCapsSubsystem then copies IsSupported from an instance of this
 * class.
 */
using System.Collections.Generic;
using System.Linq;
using RentaZa.DAQami.Hal.Enums;
using MelvaVik;
using ULx;

namespace RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems
{
    /// <summary>
    /// CompiCaps, Composite Input Type ai caps.
    /// </summary>
    public class CompiCapsSubsystem : CapsSubsystem
    {
        private readonly IList<ULChannelInfo> _channelInfo;

        public CompiCapsSubsystem(int boardNum, uint pid, IList<ULChannelInfo> compiChannelInfo,
                                    Dictionary<ChannelMode, IList<GalsarenDaq.ResourceInfo>> rawAiResources,
                                    IList<ULChannelInfo> diPortInfo,
                                    IList<ULChannelInfo> ciChannelInfo)
            : base(boardNum, pid, GalsarenDaq.FunctionType.Compi)
        {
            _channelInfo = compiChannelInfo;

            // The type must be known before the support check, because a nonzero type decides it
            // on its own.
            CompositeInputType = GetCompositeInputTypeFromDevice(pid);
            IsSupported = GetIsSupportedFromDevice(CompositeInputType, rawAiResources, diPortInfo, ciChannelInfo);
        }

        public CompiCapsSubsystem(DeserializationResult properties) : base(properties)
        {
            _channelInfo = properties.GetValue<IList<ULChannelInfo>>(SerializerKeys.ChannelInfo);
            // A saved set without these keys reads as type 0 and unsupported.
            CompositeInputType = properties.TryGetValue(SerializerKeys.CompositeInputType, 0);
            IsSupported = properties.TryGetValue(SerializerKeys.IsSupported, false);
        }

        public override IDictionary<string, object> GetSerializableProperties()
        {
            IDictionary<string, object> props = base.GetSerializableProperties();
            props.Add(SerializerKeys.ChannelInfo, _channelInfo);
            props.Add(SerializerKeys.CompositeInputType, CompositeInputType);
            props.Add(SerializerKeys.IsSupported, IsSupported);
            return props;
        }

        #region Serializer Keys
        private static class SerializerKeys
        {
            public const string ChannelInfo = "ChannelInfo";
            public const string IsSupported = "IsSupported";
            public const string CompositeInputType = "CompositeInputType";
        }
        #endregion

        /// <summary>
        /// Uses the same lock object as CiCapsSubsystem, so queries to the shared instance do not
        /// overlap.
        /// </summary>
        private int GetCompositeInputTypeFromDevice(uint pid)
        {
            lock (DaqDevInfoApi.Instance)
            {
                return DaqDevInfoApi.Instance.GetCompositeInputType((int) pid);
            }
        }

        /// <summary>
        /// Checks in order and returns at the first hit: a nonzero composite type, then any raw AI
        /// resource, DI port or counter channel flagged composite. Null lists are skipped rather
        /// than treated as errors. Example: type 0 with one DI port flagged composite gives true,
        /// and type 0 with no flags anywhere gives false.
        /// </summary>
        private bool GetIsSupportedFromDevice(int compositeInputType,
                                                 Dictionary<ChannelMode, IList<GalsarenDaq.ResourceInfo>> rawAiResources,
                                                 IList<ULChannelInfo> diPortInfo,
                                                 IList<ULChannelInfo> ciChannelInfo)
        {
            // supporting the emulated single point alone.
            if (compositeInputType != 0) // != 0 = no_composite_input_type
                return true;

            // supporting port-specific composite channels
            if ((rawAiResources != null) && (rawAiResources.Any(
                kvp => kvp.Value.Any(info => info.compositeChannel == true))))
                return true;

            // supporting DI bit-specific composite channels
            if ((diPortInfo != null) && (diPortInfo.Any(info => info.CompositeChannel == true)))
                return true;

            // supporting CTR-specific composite channels
            if ((ciChannelInfo != null) && (ciChannelInfo.Any(info => info.CompositeChannel == true)))
                return true;

            return false;
        }

        public bool IsSupported { get; private set; }

        public int CompositeInputType { get; private set; }

        /// <summary>
        /// True exactly when CompositeInputType is 0, which is the case in which
        /// GetIsSupportedFromDevice goes on to the channel flag checks.
        /// </summary>
        public bool EmulatedAiSinglePoint
        {
            get { return CompositeInputType == 0; } // == 0 = no_composite_input_type
        }

    }
}
