/*
 * Builds a device's channel groups (analog input, analog output, counter output, counter input,
 * digital and composite) from the channel and port info lists in its capability data. Each builder
 * wraps every info entry in a channel object and returns null when the info list is missing or no
 * channels result, so callers must check for null. The composite builders take groups that are
 * already built and return a group only when the device reports composite support and the new
 * group has at least one channel. Digital groups are built in two steps: GetIOPortInfoList pairs
 * input and output ports by code, then CreateDigitalPort pairs their bits by channel number and
 * names them. HasDedicatedDigitalIO turns that pairing off for a fixed set of products, so inputs
 * and outputs stay separate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.Channels;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;
using RentaZa.DAQami.Hal.UL.DeviceInfo;

namespace RentaZa.DAQami.Hal.UL.ChannelGroups
{
    /// <summary>
    /// A factory class to create channel groups for data acquisition devices.
    /// </summary>
    public static class ChannelGroupFactory
    {
        #region Virtual Channel Group Factory Functions

        /// <summary>
        /// Builds the Composite Input ChannelGroup or returns null;
        /// </summary>
        /// <param name="aiChannelGroup">An analog input channel group</param>
        /// <param name="digitalChannelGroup">A digital channel group</param>
        /// <param name="ciChannelGroup">A Counter input channel group</param>
        /// <param name="device">The associated device</param>
        /// <returns>A CompositeInChannelGroup</returns>
        public static CompositeInChannelGroup BuildCompositeInChannelGroup(ULAiChannelGroup aiChannelGroup, ULDigitalChannelGroup digitalChannelGroup, ULCiChannelGroup ciChannelGroup, ULDevice device)
        {
            var compositeCaps = device.Caps.Compi;
            // Unlike the output builder, the groups passed in are not checked for null here; only
            // the capability flag decides whether construction is attempted.
            if (compositeCaps.IsSupported)
            {
                var compositeGroup = new CompositeInChannelGroup(aiChannelGroup, digitalChannelGroup, ciChannelGroup, device);
                // A supported device whose composite group comes out empty still gets null, so a
                // null result does not by itself mean the feature is unsupported.
                if (compositeGroup.Count > 0)
                    return compositeGroup;
            }

            return null;
        }

        /// <summary>
        /// Builds the AO composite channel group or returns null
        /// </summary>
        /// <param name="aoChannelGroup">An analog output channel group</param>
        /// <param name="digitalChannelGroup">A digital output channel group</param>
        /// <param name="device">The associated device</param>
        /// <returns>A CompositeOutChannelGroup or null</returns>
        public static CompositeOutChannelGroup BuildCompositeOutChannelGroup(ULAoChannelGroup aoChannelGroup, ULDigitalChannelGroup digitalChannelGroup, ULDevice device)
        {
            var compositeCaps = device.Caps.Compo;
            // Both the analog output and digital groups must exist, because the composite output
            // group is built from both of them.
            if (compositeCaps.IsSupported && aoChannelGroup != null && digitalChannelGroup != null)
            {
                var compositeGroup = new CompositeOutChannelGroup(aoChannelGroup, digitalChannelGroup, device);
                if (compositeGroup.Count > 0)
                    return compositeGroup;
            }
            return null;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Builds the analog input channel list and always returns a list, never null; it may be
        /// empty when the device reports no channel info or only CJC entries.
        /// </summary>
        public static IList<IHalChannel> GetAiChannels(ChannelMode mode, ULDevice device)
        {
            var devCaps = device.Caps;
            var deviceInfo = device.DeviceInfo;
            IList<ULChannelInfo> aiChannelInfoList = devCaps.Ai.GetAiChannelInfo(mode);
            IList<ULChannelInfo> tiChannelInfoList = devCaps.Ai.GetTiChannelInfo(mode);
            var channels = new List<IHalChannel>();

            if (aiChannelInfoList != null)
            {
                // The name test lowercases first, so a CJC entry is skipped whatever the case of
                // its name.
                foreach (var aiChannelInfo in aiChannelInfoList)
                {
                    // hide the CJC Channels since the user may 
                    // accidentally change them and need not do so.
                    if (aiChannelInfo.Name.ToLower().Contains("cjc"))
                        continue;

                    // Any mode other than the default yields plain voltage channels, and the
                    // temperature pairing below is bypassed for every entry.
                    if (mode != default(ChannelMode))
                    {
                        channels.Add(new ULVoltageInputChannel(aiChannelInfo, device, mode));
                        continue;
                    }
                    
                    // The test compares each entry's channel number with half the full list count,
                    // CJC entries included; with 16 entries the limit is 8, so channels numbered 0
                    // to 7 become temperature channels and 8 to 15 voltage channels.
                    if (devCaps.Ai.SupportsAiAndTiRanges)
                    {
                        if (aiChannelInfo.ChannelNumber < aiChannelInfoList.Count / 2)
                        {
                            // Temperature channels are first so add the Temp channel
                            channels.Add(new ULVoltageTemperatureChannel(aiChannelInfo, device, mode));
                        }
                        else
                        {
                            // The second half are the same channel numbers but in V mode
                            channels.Add(new ULVoltageInputChannel(aiChannelInfo, device, mode));
                        }
                    }
                    else if (devCaps.Ai.TemperatureAndVoltageChannelsShared)
                    {
                        // Find the V range corresponding to this temperature channel
                        var tiChannelInfo = tiChannelInfoList.FirstOrDefault(channel => channel.Code == aiChannelInfo.Code);
                        // The temperature entry is matched to the voltage entry by Code; without a
                        // match the channel is still kept, as voltage only.
                        if (tiChannelInfo != null)
                        {
                            // The V and T channels are shared so get the TC Info and add a temp channel
                            channels.Add(new ULVoltageTemperatureChannel(aiChannelInfo, tiChannelInfo, device, mode));
                        }
                        else
                        {
                            // something went wrong so just add the voltage channel
                            channels.Add(new ULVoltageInputChannel(aiChannelInfo, device, mode));
                        }
                    }
                    else
                    {
                        // No Temperature
                        channels.Add(new ULVoltageInputChannel(aiChannelInfo, device, mode));
                    }
                }
            }

            // add dedicated TC channels to the end of the list if necessary
            if (!(deviceInfo is ULSimulatedDeviceInfo))
            {
                // Dedicated temperature channels are appended only for devices that are not
                // simulated, whose temperature channels are not shared with voltage ones, and that
                // report a temperature list; each one receives the full analog entry count, CJC
                // entries included.
                if (!devCaps.Ai.TemperatureAndVoltageChannelsShared && tiChannelInfoList != null)
                {
                    foreach (ULChannelInfo ch in tiChannelInfoList)
                    {
                        if (ch.Name.ToLower().Contains("cjc"))
                            continue;

                        // dedicated temperature channel
                        channels.Add(new ULTemperatureChannel(aiChannelInfoList.Count, ch, device));
                    }
                }
            }

            // Voltage and shared channels come first, in device order, followed by any dedicated
            // temperature channels.
            return channels;
        }

        public static ULAiChannelGroup BuildAiChannelGroup(ChannelMode mode, ULDevice device)
        {
            IList<IHalChannel> channels = GetAiChannels(mode, device);
            // GetAiChannels never returns null, so an empty list is what turns into a null group
            // here.
            return channels.Count > 0 ? new ULAiChannelGroup(channels, device) : null;
        }

        public static ULAoChannelGroup BuildAoChannelGroup(ULDevice device)
        {
            var devCaps = device.Caps;
            // The device's analog output channel info list; each entry becomes one output channel.
            IList<ULChannelInfo> channelInfoList = devCaps.Ao.ChannelInfo;

            if (channelInfoList == null)
            {
                // No analog output info means the device has no analog output group.
                return null;
            }

            var channels = new List<IHalChannel>();

            foreach (ULChannelInfo channelInfo in channelInfoList)
            {
                channels.Add(new ULAnalogOutputChannel(channelInfo, device));
            }

            // An empty info list also yields null rather than an empty group.
            return channels.Count > 0 ? new ULAoChannelGroup(channels, device) : null;
        }

        public static ULCoChannelGroup BuildCoChannelGroup(ULDevice device)
        {
            var devCaps = device.Caps;
            // Counter output groups follow the same pattern as analog output: one channel per info
            // entry, and null when there is none.
            IList<ULChannelInfo> channelInfoList = devCaps.Co.ChannelInfo;

            if (channelInfoList == null)
            {
                return null;
            }

            var channels = new List<IHalChannel>();

            foreach (ULChannelInfo channelInfo in channelInfoList)
            {
                channels.Add(new ULCoChannel(channelInfo, device));
            }

            return channels.Count > 0 ? new ULCoChannelGroup(channels, device) : null;
        }


        /// <summary>
        /// Builds the Digital Channel group for the give UL Device.
        /// </summary>
        /// <param name="device">The UL Device.</param>
        /// <returns>The constructed UL Channel Group.</returns>
        public static ULDigitalChannelGroup BuildDigitalChannelGroup(ULDevice device)
        {
            // Port lists decide which ports exist, while the channel lists supply each port's
            // individual bits.
            var devCaps = device.Caps;
            IList<ULChannelInfo> diPortInfoList = devCaps.Di.PortInfo;
            IList<ULChannelInfo> doPortInfoList = devCaps.Do.PortInfo;
            IList<ULChannelInfo> diChannelInfoList = devCaps.Di.ChannelInfo;
            IList<ULChannelInfo> doChannelInfoList = devCaps.Do.ChannelInfo;

            IList<IOChannelInfo> ioPortInfoList = GetIOPortInfoList(diPortInfoList, doPortInfoList, device);

            // GetIOPortInfoList returns null only when both port lists are missing; one missing
            // list still gives ports from the other.
            if (ioPortInfoList == null)
            {
                return null;
            }

            var digitalPorts = new List<IDigitalPort>();

            foreach (IOChannelInfo portInfo in ioPortInfoList)
            {
                // Every port is added even when no bits match it, so a port can have an empty
                // channel list.
                digitalPorts.Add(CreateDigitalPort(portInfo, diChannelInfoList, doChannelInfoList, device));
            }

            return digitalPorts.Count > 0 ? new ULDigitalChannelGroup(digitalPorts, device) : null;
        }

        /// <summary>
        /// Merges input and output port info into one entry per port, keyed by port Code. Input
        /// ports are added first, in order; for most devices an output port whose code matches an
        /// existing entry shares it, otherwise it gets a new entry at the end. For example, input
        /// ports with codes 10 and 11 and an output port with code 10 give two entries, the first
        /// holding both input and output info and the second input only.
        /// </summary>
        private static IList<IOChannelInfo> GetIOPortInfoList(IList<ULChannelInfo> diPortInfoList,
                                                              IList<ULChannelInfo> doPortInfoList, ULDevice device)
        {
            var deviceInfo = device.DeviceInfo;
            if (diPortInfoList == null && doPortInfoList == null)
            {
                return null;
            }

            var ioPorts = new List<Tuple<int, IOChannelInfo>>();

            if (diPortInfoList != null)
            {
                foreach (ULChannelInfo diChannelInfo in diPortInfoList)
                {
                    var ioPortInfo = new IOChannelInfo {InputInfo = diChannelInfo};
                    ioPorts.Add(new Tuple<int, IOChannelInfo>(diChannelInfo.Code, ioPortInfo));
                }
            }

            if (doPortInfoList != null)
            {
                foreach (ULChannelInfo doPortInfo in doPortInfoList)
                {
                    IOChannelInfo ioPortInfo;

                    // On dedicated-IO products every output port gets its own entry even when an
                    // input port has the same code, so an entry never holds both directions.
                    if (HasDedicatedDigitalIO(deviceInfo.ProductId))
                    {
                        ioPortInfo = new IOChannelInfo();
                        ioPorts.Add(new Tuple<int, IOChannelInfo>(doPortInfo.Code, ioPortInfo));
                    }
                    else
                    {
                        // A linear search over the tuples; the first entry with the same code is
                        // reused.
                        var tuple = ioPorts.FirstOrDefault(tupleToCheck => tupleToCheck.Item1 == doPortInfo.Code);

                        if (tuple != null)
                        {
                            ioPortInfo = tuple.Item2;
                        }
                        else
                        {
                            ioPortInfo = new IOChannelInfo();
                            ioPorts.Add(new Tuple<int, IOChannelInfo>(doPortInfo.Code, ioPortInfo));
                        }
                    }

                    // When two output ports share a code on a non-dedicated device, the later one
                    // replaces the earlier OutputInfo in the shared entry.
                    ioPortInfo.OutputInfo = doPortInfo;
                }
            }

            var ioPortInfoList = new List<IOChannelInfo>();

            foreach (Tuple<int, IOChannelInfo> tuple in ioPorts)
            {
                ioPortInfoList.Add(tuple.Item2);
            }

            return ioPortInfoList;
        }

        /// <summary>
        /// Collects the bits of one port into a dictionary keyed by channel number, pairing input
        /// and output bits with the same number into one entry, then names and wraps each one.
        /// Dictionary.Add throws if two input bits of a port share a channel number.
        /// </summary>
        private static IDigitalPort CreateDigitalPort(IOChannelInfo portInfo,
                                                      IList<ULChannelInfo> diChannelInfoList,
                                                      IList<ULChannelInfo> doChannelInfoList,
                                                      ULDevice device)
        {
            var deviceInfo = device.DeviceInfo;
            var ioChannels = new Dictionary<int, IOChannelInfo>();

            if (portInfo.InputInfo != null && diChannelInfoList != null)
            {
                foreach (ULChannelInfo inputChannelInfo in diChannelInfoList)
                {
                    if (inputChannelInfo.Code == portInfo.InputInfo.Code)
                    {
                        var ioChannelInfo = new IOChannelInfo {InputInfo = inputChannelInfo};
                        ioChannels.Add(inputChannelInfo.ChannelNumber, ioChannelInfo);
                    }
                }
            }

            if (doChannelInfoList != null && portInfo.OutputInfo != null)
            {
                foreach (ULChannelInfo outputChannelInfo in doChannelInfoList)
                {
                    if (outputChannelInfo.Code == portInfo.OutputInfo.Code)
                    {
                        IOChannelInfo ioChannelInfo;

                        // No collision is possible on the key here, because a dedicated-IO port
                        // entry holds only one direction, so the input loop above added nothing.
                        if (HasDedicatedDigitalIO(deviceInfo.ProductId))
                        {
                            ioChannelInfo = new IOChannelInfo();
                            ioChannels.Add(outputChannelInfo.ChannelNumber, ioChannelInfo);
                        }
                        else
                        {
                            // On other devices an output bit joins the input bit with the same
                            // channel number, making that channel bidirectional.
                            if (!ioChannels.TryGetValue(outputChannelInfo.ChannelNumber, out ioChannelInfo))
                            {
                                ioChannelInfo = new IOChannelInfo();
                                ioChannels.Add(outputChannelInfo.ChannelNumber, ioChannelInfo);
                            }
                        }

                        ioChannelInfo.OutputInfo = outputChannelInfo;
                    }
                }
            }

            {
                // The suffix counts position in the dictionary's enumeration, not the device
                // channel number, so names run 0, 1, 2 even where channel numbers have gaps.
                var channelCount = 0;

                var channels = new List<ULDigitalChannel>();

                foreach (IOChannelInfo ioChannelInfo in ioChannels.Values)
                {
                    string name;

                    // With a port named P, dedicated-IO ports give names such as PI:0 or PO:0,
                    // other ports P:0; a bidirectional port is named after its input side.
                    if (HasDedicatedDigitalIO(deviceInfo.ProductId))
                    {
                        if (portInfo.InputInfo != null)
                        {
                            name = portInfo.InputInfo.Name + "I:" + (channelCount++);
                        }
                        else
                        {
                            // OutputInfo is set here, because every port entry carries at least
                            // one of the two infos.
                            name = portInfo.OutputInfo.Name + "O:" + (channelCount++);
                        }
                    }
                    else
                    {
                        if (portInfo.InputInfo != null)
                        {
                            name = portInfo.InputInfo.Name + ":" + (channelCount++);
                        }
                        else
                        {
                            name = portInfo.OutputInfo.Name + ":" + (channelCount++);
                        }
                    }

                    channels.Add(new ULDigitalChannel(name, ioChannelInfo, device));
                }

                return new ULDigitalPort(portInfo, channels, device);
            }
        }

        /// <summary>
        /// True only for the five product IDs listed; any other ID gets the merged input and output
        /// handling.
        /// </summary>
        public static bool HasDedicatedDigitalIO(uint pid)
        {
            switch (pid)
            {
                case (uint)Enums.ProductId.USB_PDISO8:
                case (uint)Enums.ProductId.USB_PDISO8_001:
                case (uint)Enums.ProductId.USB_PDISO8_40:
                case (uint)Enums.ProductId.USB_1608HS_2AO:
                case (uint)Enums.ProductId.USB_1608HS:
                    return true;
                default: return false;
            }
        }

        /// <summary>
        /// Counter input groups follow the same pattern: one channel per info entry, and null when
        /// the list is missing or empty.
        /// </summary>
        public static ULCiChannelGroup BuildCiChannelGroup(ULDevice device)
        {
            var devCaps = device.Caps;
            IList<ULChannelInfo> channelInfoList = devCaps.Ci.ChannelInfo;

            if (channelInfoList == null)
            {
                return null;
            }

            var channels = new List<IHalChannel>();

            foreach (ULChannelInfo channelInfo in channelInfoList)
            {
                channels.Add(new ULCiChannel(channelInfo, device));
            }

            return channels.Count > 0 ? new ULCiChannelGroup(channels, device) : null;
        }
        #endregion
    }
}
