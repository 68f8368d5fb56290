/*
 * Top-level hardware abstraction object that holds an array of HalPlugin instances and one
 * HalDeviceManager built from them, and that saves and restores both through the Galsaren
 * serializer. A new instance builds the device manager by collecting each plugin's DeviceManager.
 * A deserialized instance either rebuilds it the same way or reads it back, depending on the saved
 * file version. Acquisition calls pass straight through to the device manager, and
 * GetSerializerTypes supplies a two-way table of names and types for the serializable types.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MelvaVik;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Scan;
using RentaZa.DAQami.Hal.Triggers;
using RentaZa.DAQami.Hal.UL.DeviceInfo;
using RentaZa.DAQami.Shared.Collections;

namespace RentaZa.DAQami.Hal
{
    public class HalBase : IGalsarenSerializable
    {
        private readonly HalPlugin[] _plugins;
        private readonly HalDeviceManager _deviceManager;

        private static class SerializerKeys
        {
            public static string Plugins = "Plugins";
            public static string DeviceManager = "DeviceManager";
        }

        public HalBase(HalPlugin[] plugins)
        {
            _plugins = plugins;

            _deviceManager = CreateDeviceManager(_plugins);
        }

        public HalBase(DeserializationResult properties)
        {
            _plugins = properties.GetValue<HalPlugin[]>(SerializerKeys.Plugins);

            // For files below version 3.1 any stored DeviceManager entry is ignored and the
            // manager is rebuilt from the plugins; 3.0 rebuilds it, while 3.1 and later read it
            // back.
            if (properties.FileVersion < 3.1)
                _deviceManager = CreateDeviceManager(_plugins);
            else
                _deviceManager = properties.GetValue<HalDeviceManager>(SerializerKeys.DeviceManager);
        }

        public IDictionary<string, object> GetSerializableProperties()
        {
            return new Dictionary<string, object>()
                   {
                       {SerializerKeys.Plugins, Plugins},
                       {SerializerKeys.DeviceManager, DeviceManager}
                   };
        }

        private HalDeviceManager CreateDeviceManager(HalPlugin[] plugins)
        {
            List<IPluginDeviceManager> deviceManagers = new List<IPluginDeviceManager>();
            // Device managers keep the plugin array's order; a null plugin array throws here.
            foreach (HalPlugin t in plugins)
                deviceManagers.Add(t.DeviceManager);

            return new HalDeviceManager(deviceManagers.ToArray());
        }

        public HalDeviceManager DeviceManager
        {
            get { return _deviceManager; }
        }

        public async Task PrepAcquisition(IProgress<ScanProgress> progress, CancellationTokenSource acqCancelToken)
        {
            await DeviceManager.PrepAcq(progress, acqCancelToken);
        }

        public async Task StartAcquisition()
        {
            await DeviceManager.StartAcq();
        }

        public HalPlugin[] Plugins
        {
            get { return _plugins; }
        }

        public static IDictionary<string, System.Type> GetSerializerTypes()
        {
            // The keys do not have to match the class names: "ImmediateTrigger" maps to
            // ManualTrigger.
            return new TwoWayDictionary<string, System.Type>
            {
                {"Hal", typeof (HalBase)},
                {"HalDeviceManager", typeof (HalDeviceManager)},
                {"Range", typeof (Range)},
                {"AnalogTrigger", typeof (AnalogTrigger)},
                {"DigitalTrigger", typeof(DigitalTrigger)},
                {"ImmediateTrigger", typeof (ManualTrigger)},
                {"SampleCountStopTrigger", typeof (SampleCountStopTrigger)},
                {"FirmwareVersionInfo", typeof (FirmwareVersionInfo)}
            };
        }
    }
}
