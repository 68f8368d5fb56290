/*
 * Describes the UL driver to the HAL: a fixed name, the company name from shared constants, the
 * driver library's file version read from disk, and one device manager handed out both through the
 * HAL interface and as its concrete type. Saving writes that manager under a single key, and the
 * deserializing constructor reads it back from the same key, so the two must keep using
 * SerializerKeys.DeviceManager. The static GetSerializerTypes table gives the serializer the names
 * of the plug-in, its manager, devices, device infos, channel groups, channels, signals and
 * capability records.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using MelvaVik;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.UL.Channels;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems;
using RentaZa.DAQami.Hal.UL.DeviceInfo;
using RentaZa.DAQami.Hal.UL.OutputSignals.Analog;
using RentaZa.DAQami.Hal.UL.OutputSignals.Counter;
using RentaZa.DAQami.Hal.UL.OutputSignals.Digital;
using RentaZa.DAQami.Shared;
using RentaZa.DAQami.Shared.Collections;

namespace RentaZa.DAQami.Hal.UL
{
    /// <summary>
    /// The HAL plug-in for the UL driver. It owns one <see cref="ULDeviceManager"/>,
    /// which is saved with it so that the HAL's device manager and the plug-in share it after a
    /// load.
    /// </summary>
    public class ULPlugin : HalPlugin, IGalsarenSerializable
    {
        /// <summary>
        /// The key text is written into saved data and looked up again on load, so changing it
        /// means data saved under the old text is no longer found by this key.
        /// </summary>
        private static class SerializerKeys
        {
            public const string DeviceManager = "DeviceManager";
        }

        private readonly ULDeviceManager _deviceManager;

        public ULPlugin()
        {
            _deviceManager = new ULDeviceManager();
        }

        public ULPlugin(DeserializationResult properties)
        {
            // Takes the manager the deserializer has already rebuilt instead of creating a new
            // one, so the configured devices it restored stay with the plug-in.
            _deviceManager = properties.GetValue<ULDeviceManager>(SerializerKeys.DeviceManager);
        }

        public IDictionary<string, object> GetSerializableProperties()
        {
            // Stores the manager object itself under the key; the deserializing constructor reads
            // the same object back.
            return new Dictionary<string, object>
            {
                {SerializerKeys.DeviceManager, _deviceManager}
            };
        }

        public override string Name
        {
            get { return "UL"; }
        }

        public override string CompanyName
        {
            get { return SharedConstants.CompanyInfo.SHORT_COMPANY_NAME; }
        }

        /// <summary>
        /// The file version of the installed driver library; empty when the library is not
        /// installed in the folder the registry names.
        /// </summary>
        public override string DriverVersion
        {
            get
            {
                string ulPath = ULUtils.GetULPath();
                if (string.IsNullOrEmpty(ulPath))
                    return string.Empty;

                // The file name follows the bitness of the running process, not of Windows: a
                // 32-bit process on 64-bit Windows looks for cbw32.dll.
                string driverFile = Path.Combine(ulPath, Environment.Is64BitProcess ? "cbw64.dll" : "cbw32.dll");
                // Checking first keeps FileVersionInfo.GetVersionInfo from throwing
                // FileNotFoundException for a missing file.
                if (!File.Exists(driverFile))
                    return string.Empty;

                // FileVersion is null when the file carries no version resource, so a caller can
                // get null here as well as an empty string.
                return FileVersionInfo.GetVersionInfo(driverFile).FileVersion;
            }
        }

        /// <summary>
        /// Returns the same instance as ULDeviceManager below, so configured devices and events
        /// seen through the HAL interface and through the typed property are one and the same.
        /// </summary>
        public override IPluginDeviceManager DeviceManager
        {
            get { return _deviceManager; }
        }

        /// <summary>
        /// Typed access for callers that need members beyond IPluginDeviceManager, such as
        /// AddConfiguredDevice.
        /// </summary>
        public ULDeviceManager ULDeviceManager
        {
            get { return _deviceManager; }
        }

        /// <summary>
        /// Maps saved type names to the serializable types of this plug-in; the names are the
        /// class names.
        /// </summary>
        public static IDictionary<string, Type> GetSerializerTypes()
        {
            // Built as a TwoWayDictionary, so a type can also be mapped back to its name. Every
            // entry uses the class name as its key, and a new serializable type of this plug-in
            // needs its own entry here too.
            return new TwoWayDictionary<string, Type>
            {
                {"ULPlugin", typeof(ULPlugin)},
                {"ULDeviceManager", typeof(ULDeviceManager)},
                {"ULDevice", typeof(ULDevice)},
                {"ULPhysicalDeviceInfo", typeof(ULPhysicalDeviceInfo)},
                {"ULNetworkDeviceInfo", typeof(ULNetworkDeviceInfo)},
                {"ULSimulatedDeviceInfo", typeof(ULSimulatedDeviceInfo)},
                {"ULAiChannelGroup", typeof(ULAiChannelGroup)},
                {"ULAoChannelGroup", typeof(ULAoChannelGroup)},
                {"ULCiChannelGroup", typeof(ULCiChannelGroup)},
                {"ULCoChannelGroup", typeof(ULCoChannelGroup)},
                {"ULDigitalChannelGroup", typeof(ULDigitalChannelGroup)},
                {"CompositeInChannelGroup", typeof(CompositeInChannelGroup)},
                {"CompositeOutChannelGroup", typeof(CompositeOutChannelGroup)},
                {"ULVoltageInputChannel", typeof(ULVoltageInputChannel)},
                {"ULTemperatureChannel", typeof(ULTemperatureChannel)},
                {"ULVoltageTemperatureChannel", typeof(ULVoltageTemperatureChannel)},
                {"ULAnalogOutputChannel", typeof(ULAnalogOutputChannel)},
                {"ULCiChannel", typeof(ULCiChannel)},
                {"ULCoChannel", typeof(ULCoChannel)},
                {"ULDigitalChannel", typeof(ULDigitalChannel)},
                {"ULDigitalPort", typeof(ULDigitalPort)},
                {"ULEventCounterMeasurementSettings", typeof(ULEventCounterMeasurementSettings)},
                {"ULFrequencyCounterMeasurementSettings", typeof(ULFrequencyCounterMeasurementSettings)},
                {"ULPeriodCounterMeasurementSettings", typeof(ULPeriodCounterMeasurementSettings)},
                {"ULPulseCounterMeasurementSettings", typeof(ULPulseCounterMeasurementSettings)},
                {"ULTimingCounterMeasurementSettings", typeof(ULTimingCounterMeasurementSettings)},
                {"DCSignal", typeof(DCSignal)},
                {"WaveformSignal", typeof(WaveformSignal)},
                {"BooleanSignal", typeof(BooleanSignal)},
                {"SquareWaveSignal", typeof(SquareWaveSignal)},
                {"TimerSignal", typeof(TimerSignal)},
                {"DeviceCaps", typeof(DeviceCaps)},
                {"FunctionInfo", typeof(FunctionInfo)},
                {"CounterOutputClockInfo", typeof(CounterOutputClockInfo)},
                {"ULChannelInfo", typeof(ULChannelInfo)},
                {"ULResourceInfo", typeof(ULResourceInfo)},
                {"AiCapsSubsystem", typeof(AiCapsSubsystem)},
                {"AoCapsSubsystem", typeof(AoCapsSubsystem)},
                {"DiCapsSubsystem", typeof(DiCapsSubsystem)},
                {"DoCapsSubsystem", typeof(DoCapsSubsystem)},
                {"CiCapsSubsystem", typeof(CiCapsSubsystem)},
                {"CoCapsSubsystem", typeof(CoCapsSubsystem)},
                {"CompiCapsSubsystem", typeof(CompiCapsSubsystem)},
                {"CompoCapsSubsystem", typeof(CompoCapsSubsystem)}
            };
        }
    }
}
