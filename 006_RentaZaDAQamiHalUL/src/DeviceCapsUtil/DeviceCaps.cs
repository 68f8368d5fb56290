/*
 * Builds a snapshot of one DAQ board's capabilities, either by querying the driver through UlApi
 * and DaqDevInfoApi or by restoring a previously serialized copy. The live path reads the board
 * type and enumerates the driver's resource list. When the AI mode is set for the whole device, it
 * enumerates again for each other supported AI mode. AI entries are kept apart, the rest are
 * sorted by ULResourceType into channel lists and other resources, and everything is passed to
 * eight per-subsystem caps objects. Those objects are built in a fixed order because Ci, Di and
 * Compo read results from ones built before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems;
using RentaZa.DAQami.Hal.UL.Enums;
using RentaZa.DAQami.Hal.UL.Interop;
using MelvaVik;
using ULx;
using static ULx.GalsarenDaq;

namespace RentaZa.DAQami.Hal.UL.DeviceCapsUtil
{
    /// <summary>
    /// Holds one caps object per subsystem plus device-level resources that no subsystem takes; all
    /// members have only private setters or getter-only access, so an instance does not change
    /// after construction.
    /// </summary>
    public class DeviceCaps : IGalsarenSerializable
    {
        /// <summary>
        /// These string values are the keys written by GetSerializableProperties and read back by
        /// the DeserializationResult constructor, so changing one means data saved earlier is no
        /// longer found under it.
        /// </summary>
        private static class SerializerKeys
        {
            public const string ProductId = "ProductId";
            public const string AiSubsystem = "AiSubsystem";
            public const string AoSubsystem = "AoSubsystem";
            public const string DiSubsystem = "DiSubsystem";
            public const string DoSubsystem = "DoSubsystem";
            public const string CiSubsystem = "CiSubsystem";
            public const string CoSubsystem = "CoSubsystem";
            public const string CompiSubsystem = "CompiSubsystem";
            public const string CompoSubsystem = "CompoSubsystem";
            public const string OtherResourceInfo = "OtherResourceInfo";
        }

        //the following list of resource types includes the channel types
        // for which we do not already track information in polymorphic information.
        private static readonly ULResourceType[] _otherResourceTypes = new ULResourceType[]
        {
            ULResourceType.Device,
            ULResourceType.CompositeTrigger,
            ULResourceType.TriggerSource,
            ULResourceType.TrigRange
        };
        /// <summary>
        /// Filled only with the _otherResourceTypes entries the board actually reports. When an old
        /// file is loaded it stays as this empty initializer dictionary, because the version check
        /// returns before it is overwritten.
        /// </summary>
        private readonly Dictionary<ULResourceType, IList<ULResourceInfo>> _otherResourceInfo = new Dictionary<ULResourceType, IList<ULResourceInfo>>();

        /// <summary>
        /// True after the live constructor, and after loading a file of version 3.0 or later; false
        /// for older files, in which case ProductId is 0 and every subsystem getter returns null.
        /// </summary>
        public bool IsUpToDate { get; private set; }
        /// <summary>
        /// Board type as reported by UlApi's BIBOARDTYPE config item, cast from int to uint.
        /// </summary>
        public uint ProductId { get; private set; }


        private AiCapsSubsystem _aiSubsystem;
        public AiCapsSubsystem Ai
        {
            get { return _aiSubsystem; } 
        }

        private AoCapsSubsystem _aoSubsystem;
        public AoCapsSubsystem Ao
        {
            get { return _aoSubsystem; }
        }

        private DiCapsSubsystem _diSubsystem;
        public DiCapsSubsystem Di
        {
            get { return _diSubsystem; }
        }

        private DoCapsSubsystem _doSubsystem;
        public DoCapsSubsystem Do
        {
            get { return _doSubsystem; }
        }

        private CiCapsSubsystem _ciSubsystem;
        public CiCapsSubsystem Ci
        {
            get { return _ciSubsystem; }
        }

        private CoCapsSubsystem _coSubsystem;
        public CoCapsSubsystem Co
        {
            get { return _coSubsystem; }
        }

        private CompiCapsSubsystem _compiSubsystem;
        public CompiCapsSubsystem Compi
        {
            get { return _compiSubsystem; }
        }

        private CompoCapsSubsystem _compoSubsystem;
        public CompoCapsSubsystem Compo
        {
            get { return _compoSubsystem; }
        }

        /// <summary>
        /// Queries the board live. Calls on DaqDevInfoApi.Instance go through a lock on that
        /// instance, so they do not interleave with other threads that lock the same instance.
        /// </summary>
        public DeviceCaps(int boardNum)
        {
            // The third argument is the device/channel slot of GetConfigInt, which BOARDINFO
            // queries here do not use, so 0 is passed.
            ProductId = (uint)UlApi.GetConfigInt(UlApi.InfoType.BOARDINFO, boardNum, /*not used*/0, UlApi.ConfigItem.BIBOARDTYPE);

            FunctionInfo aiFunctionInfo;
            // GetNumberOfResources is called and FunctionInfo is built for the AI function inside
            // one lock, so no other locked use of the shared instance can run between them.
            lock(DaqDevInfoApi.Instance)
            {
                DaqDevInfoApi.Instance.GetNumberOfResources(true);
                aiFunctionInfo = new FunctionInfo(boardNum, FunctionType.AiFunction);
            }

            //AI Mode stuff
            var supportedChannelModes = GetSupportedChannelModes(aiFunctionInfo);
            Dictionary<ChannelMode, IList<ResourceInfo>> rawAiResources;
            IList<ResourceInfo> rawResources;
            // This may switch the board's AI channel mode while it enumerates resources; it
            // restores the mode it started with before returning.
            GetDeviceResources(boardNum, out rawAiResources, out rawResources, supportedChannelModes, aiFunctionInfo.IndividualChannelConfigSupport);
            Dictionary<ULResourceType, IList<ULChannelInfo>> channelInfo;
            Dictionary<ULResourceType, IList<ULResourceInfo>> resourceInfo;
            // Only non-AI resources reach this call; AI entries stay in rawAiResources and go
            // straight to AiCapsSubsystem.
            BuildChannelAndResourceInfo(rawResources, out channelInfo, out resourceInfo);
            // Types the board does not report are left out instead of being stored as empty lists.
            foreach (var type in _otherResourceTypes)
            {
                IList<ULResourceInfo> resources;
                if (resourceInfo.TryGetValue(type, out resources))
                {
                    _otherResourceInfo.Add(type, resources);
                }
            }

            lock(DaqDevInfoApi.Instance)
            {
                // Built first because DiCapsSubsystem reads its IsPacerSupported flag further
                // down.
                _aiSubsystem = new AiCapsSubsystem(boardNum, ProductId, aiFunctionInfo, rawAiResources);
                //the following initialization order matters! They depend on each other

                IList<ULChannelInfo> aoChannelInfoList;
                // TryGetValue sets the out variable to null when the type is absent, so any of
                // these lists may reach a subsystem constructor as null.
                channelInfo.TryGetValue(ULResourceType.AoChannel, out aoChannelInfoList);

                IList<ULChannelInfo> diPortChannelInfoList;
                channelInfo.TryGetValue(ULResourceType.DiPort, out diPortChannelInfoList);
                IList<ULChannelInfo> diChannelInfoList;
                channelInfo.TryGetValue(ULResourceType.DiChannel, out diChannelInfoList);

                IList<ULChannelInfo> doPortChannelInfoList;
                channelInfo.TryGetValue(ULResourceType.DoPort, out doPortChannelInfoList);
                IList<ULChannelInfo> doChannelInfoList;
                channelInfo.TryGetValue(ULResourceType.DoChannel, out doChannelInfoList);

                IList<ULChannelInfo> ciChannelInfoList;
                channelInfo.TryGetValue(ULResourceType.CiChannel, out ciChannelInfoList);

                IList<ULChannelInfo> coChannelInfoList;
                channelInfo.TryGetValue(ULResourceType.CoChannel, out coChannelInfoList);

                IList<ULChannelInfo> compChannelInfoList;
                channelInfo.TryGetValue(ULResourceType.CompositeChannel, out compChannelInfoList);

                IList<ULResourceInfo> aoRangeInfoList;
                IList<ULResourceInfo> diRangeInfoList;
                IList<ULResourceInfo> doRangeInfoList;
                IList<ULResourceInfo> ciRangeInfoList;

                resourceInfo.TryGetValue(ULResourceType.AoRange, out aoRangeInfoList);
                resourceInfo.TryGetValue(ULResourceType.DiRange, out diRangeInfoList);
                resourceInfo.TryGetValue(ULResourceType.DoRange, out doRangeInfoList);
                resourceInfo.TryGetValue(ULResourceType.CiRange, out ciRangeInfoList);

                // Ao and Do depend only on their own lists, so their place in the order is free.
                _aoSubsystem = new AoCapsSubsystem(boardNum, ProductId, aoChannelInfoList, aoRangeInfoList);
                _doSubsystem = new DoCapsSubsystem(boardNum, ProductId, doPortChannelInfoList, doChannelInfoList, doRangeInfoList);

                // A null or empty DI channel list counts as no DI. The result is passed to Ci,
                // which is built before Di so that Di can read Ci's IsPacerSupported.
                var hasDi = diChannelInfoList != null && diChannelInfoList.Count > 0;
                _ciSubsystem = new CiCapsSubsystem(boardNum, ProductId, ciChannelInfoList, ciRangeInfoList, hasDi);
                var hasCi = ciChannelInfoList != null && ciChannelInfoList.Count > 0;
                // Needs Ci and Ai already constructed, because it reads the pacer flags of both.
                _diSubsystem = new DiCapsSubsystem(boardNum, ProductId, diPortChannelInfoList, diChannelInfoList, diRangeInfoList,
                    hasCi, _ciSubsystem.IsPacerSupported, _aiSubsystem.IsPacerSupported);

                _coSubsystem = new CoCapsSubsystem(boardNum, ProductId, coChannelInfoList);

                // The composite input subsystem receives the raw AI resources, the DI port list
                // and the CI channel list together with the composite channels.
                _compiSubsystem = new CompiCapsSubsystem(boardNum, ProductId, compChannelInfoList, rawAiResources, diPortChannelInfoList, ciChannelInfoList);
                // Takes the finished composite input subsystem, so it must come after the line
                // above.
                _compoSubsystem = new CompoCapsSubsystem(boardNum, ProductId, compChannelInfoList, _compiSubsystem);
            }

            IsUpToDate = true;
        }

        /// <summary>
        /// Restores a snapshot written by GetSerializableProperties; each value is looked up by the
        /// same SerializerKeys name it was stored under.
        /// </summary>
        public DeviceCaps(DeserializationResult properties)
        {
            // Files older than version 3.0 are not read at all. The object is left marked as not
            // up to date, with null subsystems and an empty _otherResourceInfo.
            if (properties.FileVersion < 3.0)
            {
                IsUpToDate = false;
                return;
            }
            ProductId = properties.GetValue<uint>(SerializerKeys.ProductId);
            _aiSubsystem = properties.GetValue<RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems.AiCapsSubsystem>(SerializerKeys.AiSubsystem);
            _aoSubsystem = properties.GetValue<RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems.AoCapsSubsystem>(SerializerKeys.AoSubsystem);
            _diSubsystem = properties.GetValue<RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems.DiCapsSubsystem>(SerializerKeys.DiSubsystem);
            _doSubsystem = properties.GetValue<RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems.DoCapsSubsystem>(SerializerKeys.DoSubsystem);
            _ciSubsystem = properties.GetValue<RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems.CiCapsSubsystem>(SerializerKeys.CiSubsystem);
            _coSubsystem = properties.GetValue<RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems.CoCapsSubsystem>(SerializerKeys.CoSubsystem);
            _compiSubsystem = properties.GetValue<RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems.CompiCapsSubsystem>(SerializerKeys.CompiSubsystem);
            _compoSubsystem = properties.GetValue<RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems.CompoCapsSubsystem>(SerializerKeys.CompoSubsystem);
            // Replaces the empty dictionary created by the field initializer with the stored one.
            _otherResourceInfo = properties.GetValue<Dictionary<ULResourceType, IList<ULResourceInfo>>>(SerializerKeys.OtherResourceInfo);

            IsUpToDate = true;
        }


        /// <summary>
        /// Writes every field except IsUpToDate, which is not stored; the loading constructor sets
        /// it from the file version. Insertion order does not matter because values are read back
        /// by key.
        /// </summary>
        public IDictionary<string, object> GetSerializableProperties()
        {
            var props = new Dictionary<string, object>();
            props.Add(SerializerKeys.ProductId, ProductId);
            props.Add(SerializerKeys.AiSubsystem, _aiSubsystem);
            props.Add(SerializerKeys.DiSubsystem, _diSubsystem);
            props.Add(SerializerKeys.CiSubsystem, _ciSubsystem);
            props.Add(SerializerKeys.AoSubsystem, _aoSubsystem);
            props.Add(SerializerKeys.DoSubsystem, _doSubsystem);
            props.Add(SerializerKeys.CoSubsystem, _coSubsystem);
            props.Add(SerializerKeys.CompiSubsystem, _compiSubsystem);
            props.Add(SerializerKeys.CompoSubsystem, _compoSubsystem);

            props.Add(SerializerKeys.OtherResourceInfo, _otherResourceInfo);

            return props;
        }

        #region Static private methods

        /// <summary>
        /// Always returns at least one mode. For example, a device reporting both kinds gives
        /// Differential then SingleEnded, one reporting neither gives Differential alone, and one
        /// reporting only SingleEnded gives SingleEnded alone.
        /// </summary>
        private static ChannelMode[] GetSupportedChannelModes(FunctionInfo aiFunctionInfo)
        {
            var modes = new List<ChannelMode>();
            if (!aiFunctionInfo.SupportsDifferential && !aiFunctionInfo.SupportsSingleEnded)
            {
                modes.Add(ChannelMode.Differential);  //Default for devices that do not support single ended input
            }
            else
            {
                if (aiFunctionInfo.SupportsDifferential)
                {
                    modes.Add(ChannelMode.Differential);
                }

                if (aiFunctionInfo.SupportsSingleEnded)
                {
                    modes.Add(ChannelMode.SingleEnded);
                }
            }

            return modes.ToArray();
        }

        /// <summary>
        /// Returns every resource the driver currently lists, for all boards, so callers must
        /// filter by deviceID. A count of zero or below yields an empty array.
        /// </summary>
        private static ResourceInfo[] GetAllResources()
        {

            int resourceCount = -1;
            ResourceInfo[] resourceInfoArray;
            lock(DaqDevInfoApi.Instance)
            {
                // The count and the per-index reads share one lock, so the indices 0 to count-1
                // refer to the same enumeration.
                resourceCount = DaqDevInfoApi.Instance.GetNumberOfResources(true);

                if (resourceCount > 0)
                {
                    resourceInfoArray = new ResourceInfo[resourceCount];
                    if (resourceInfoArray != null)
                    {
                        for (int resourceIndex = 0; resourceIndex < resourceCount; resourceIndex++)
                        {
                            DaqDevInfoApi.Instance.GetResourceInfo(resourceIndex, ref resourceInfoArray[resourceIndex]);
                        }
                    }
                }
                else
                {
                    resourceInfoArray = new ResourceInfo[0];
                }
            }
            return resourceInfoArray;
        }

        /// <summary>
        /// AI resources go into rawAiResources under the channel mode they were enumerated in; all
        /// other resources for the board are collected once into rawResources.
        /// </summary>
        private static void GetDeviceResources(int boardNum, out Dictionary<ChannelMode, IList<ResourceInfo>> rawAiResources, out IList<ResourceInfo> rawResources, ChannelMode[] supportedChannelModes, bool supportsIndividualChannelModeConfig)
        {
            rawAiResources = new Dictionary<ChannelMode, IList<ResourceInfo>>();
            rawResources = new List<ResourceInfo>();
            //
            // Initialize AI resource lists
            //

            ChannelMode curChannelMode = ChannelMode.Differential;
            // With several modes and no per-channel mode setting, the mode is device-wide, so the
            // board's current mode is read. Otherwise the first supported mode is used;
            // Differential remains only if the array is empty.
            if (supportedChannelModes.Length > 1 && !supportsIndividualChannelModeConfig)
            {
                curChannelMode = ULUtils.GetAiChannelMode(boardNum);
            }
            else if (supportedChannelModes.Length > 0)
            {
                curChannelMode = supportedChannelModes[0];
            }

            // Only the current mode's list exists at this point; lists for other modes are added
            // in the loop below.
            rawAiResources[curChannelMode] = new List<ResourceInfo>();

            ResourceInfo[] resourceInfoArray = GetAllResources();

            // Entries belonging to other boards are skipped, since GetAllResources returns the
            // driver's full list.
            foreach (ResourceInfo info in resourceInfoArray)
            {
                if (info.deviceID != boardNum)
                {
                    continue;
                }
                if (IsAiResource(info.type))
                {
                    rawAiResources[curChannelMode].Add(info);
                }
                else
                {
                    rawResources.Add(info);
                }
            }

            // Adjust config if the device has more than 1 AI mode
            if (supportedChannelModes.Length > 1 && !supportsIndividualChannelModeConfig)
            {
                //Iterate over remaining chan modes and capture resources
                foreach (ChannelMode chanMode in supportedChannelModes)
                {
                    // Example: modes [Differential, SingleEnded] with the board currently in
                    // SingleEnded. Only Differential is visited here; the board is switched to it,
                    // re-enumerated and its AI entries kept.
                    if (chanMode != curChannelMode)
                    {
                        rawAiResources[chanMode] = new List<ResourceInfo>();

                        // The driver's resource list reflects the mode just set, so it is
                        // enumerated again; non-AI entries from this pass are dropped because
                        // rawResources was already filled in the first pass.
                        ULUtils.SetAiChannelMode(boardNum, chanMode);
                        resourceInfoArray = GetAllResources();
                        foreach (ResourceInfo info in resourceInfoArray)
                        {
                            if (info.deviceID != boardNum)
                            {
                                continue;
                            }
                            if (IsAiResource(info.type))
                            {
                                rawAiResources[chanMode].Add(info);
                            }
                        }
                    }
                }

                // Puts the board back in the mode it was in before the extra enumerations.
                ULUtils.SetAiChannelMode(boardNum, curChannelMode);  //Restore the set chan mode
            }
        }

        /// <summary>
        /// These four types are the ones kept per AI channel mode; every other type is treated as
        /// mode-independent.
        /// </summary>
        private static bool IsAiResource(ResourceType resourceType)
        {
            switch (resourceType)
            {
            case ResourceType.ATRIG_RANGE:
            case ResourceType.AD_CHAN:
            case ResourceType.AD_RANGE:
            case ResourceType.ATRIG_CHAN:
                return true;
            }
            return false;
        }

        /// <summary>
        /// The HAL-side counterpart of the ResourceType overload below, covering channel and port
        /// types including TiChannel.
        /// </summary>
        private static bool IsChannelInfo(ULResourceType resourceType)
        {
            switch (resourceType)
            {
            case ULResourceType.DiChannel:
            case ULResourceType.CiChannel:
            case ULResourceType.AiChannel:
            case ULResourceType.AoChannel:
            case ULResourceType.DoChannel:
            case ULResourceType.CoChannel:
            case ULResourceType.DiPort:
            case ULResourceType.DoPort:
            case ULResourceType.TiChannel:
            case ULResourceType.CompositeChannel:
                return true;
            }
            return false;
        }

        /// <summary>
        /// Chooses which output dictionary of BuildChannelAndResourceInfo a raw entry goes to. Only
        /// the two counter types take their index from the resource name.
        /// </summary>
        private static bool IsChannelInfo(ResourceType resourceType)
        {
            switch (resourceType)
            {
            case ResourceType.DI_CHAN:
            case ResourceType.DI_PORT:
            case ResourceType.AD_CHAN:
            case ResourceType.ATRIG_CHAN:
            case ResourceType.AO_CHAN:
            case ResourceType.DIO_CHAN:
            case ResourceType.DIO_PORT:
            case ResourceType.COMPOSITE:
            case ResourceType.CEVENTCOUNTER:
            case ResourceType.CCOUNTER_CHAN:
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Channel and port entries become ULChannelInfo with an index. Any other entry becomes
        /// ULResourceInfo, with no index. Both kinds are grouped by their converted ULResourceType.
        /// </summary>
        private static void BuildChannelAndResourceInfo(IList<ResourceInfo> resourceInfoList, out Dictionary<ULResourceType, IList<ULChannelInfo>> channelInfo, out Dictionary<ULResourceType, IList<ULResourceInfo>> resourceInfo)
        {
            // Keyed by the raw ResourceType, so each raw type numbers its entries 0, 1, 2 in
            // enumeration order.
            Dictionary<ResourceType, int> channelCounters = new Dictionary<ResourceType, int>();

            channelInfo = new Dictionary<ULResourceType, IList<ULChannelInfo>>();
            resourceInfo = new Dictionary<ULResourceType, IList<ULResourceInfo>>();

            foreach (ResourceInfo rawInfo in resourceInfoList)
            {
                ResourceType type = rawInfo.type;
                // The converted type is the dictionary key, while the raw type still decides
                // channel versus resource and the index rule.
                ULResourceType hal_type = ULTypeConverter.ConvertFromMccDaqResourceType(type);

                if (IsChannelInfo(type))
                {
                    IList<ULChannelInfo> list;

                    if (!channelInfo.TryGetValue(hal_type, out list))
                    {
                        list = new List<ULChannelInfo>();
                        channelInfo.Add(hal_type, list);
                    }

                    int index;
                    if (type == ResourceType.CEVENTCOUNTER || type == ResourceType.CCOUNTER_CHAN)
                    {
                        string name = rawInfo.name;
                        // Takes the text from three characters past the first '/'. For example,
                        // "C#2/C@2" has '/' at index 3, so Substring(6) gives "2" and the index is
                        // 2. A name too short for that offset, or a non-numeric remainder, throws.
                        string indexStr = name.Substring(name.IndexOf('/') + 3);  //split C#N/C@N  ->  N
                        index = int.Parse(indexStr);
                    }
                    else
                    {
                        // A type seen for the first time starts at 0; the counter is then bumped
                        // so the next entry of that type gets 1.
                        if (!channelCounters.TryGetValue(type, out index))
                        {
                            channelCounters[type] = index = 0;
                        }
                        channelCounters[type]++;
                    }
                    list.Add(new ULChannelInfo(index, rawInfo));
                }
                else
                {
                    // Non-channel entries such as ranges and trigger sources collect here. The
                    // constructor passes the range lists to subsystems and copies the
                    // _otherResourceTypes entries into _otherResourceInfo.
                    IList<ULResourceInfo> list;
                    if (!resourceInfo.TryGetValue(hal_type, out list))
                    {
                        list = new List<ULResourceInfo>();
                        resourceInfo.Add(hal_type, list);
                    }

                    list.Add(new ULResourceInfo(rawInfo));
                }
            }
        }
        #endregion

    }
}
