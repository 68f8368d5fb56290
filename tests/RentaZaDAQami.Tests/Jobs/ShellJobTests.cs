using System;
using System.Linq;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.Triggers;
using RentaZa.DAQami.Hal.UL;
using RentaZa.DAQami.Hal.UL.DeviceInfo;
using Xunit;
using static RentaZaDAQami.Tests.HalRun;

namespace RentaZaDAQami.Tests.Jobs
{
    /// <summary>
    /// The shell jobs (device edits, old configurations) down to the HAL, built as App builds it
    /// (HalBase with ULPlugin) on the driver stand-in. The view models above these calls derive
    /// from a WPF base and cannot be created under Mono. Boards 30-39 only.
    /// </summary>
    public class ShellJobTests
    {
        /// <summary>
        /// Opening an old configuration (LegacyConfigurationFileLoader.CreateHal): the device is
        /// built from its caps without the driver and added by the plug-in; the triggers the loader
        /// then picks with First(...) must be offered.
        /// </summary>
        [Fact]
        public void OldConfigurationDevice_AddedByThePlugin_OffersTheTriggersTheLoaderPicks()
        {
            // The caps of a stand-in board, standing in for the static caps table of the product.
            var source = NewHal();
            var sourceInfo = source.DeviceManager.GetAvailableDevices(InterfaceType.Software).First(info => info is ULSimulatedDeviceInfo);
            var caps = ((ULDevice)source.DeviceManager.ConfigureDevice(32, sourceInfo)).Caps;
            Unconfigure(source);

            var plugin = new ULPlugin();
            var hal = new HalBase(new HalPlugin[] { plugin });
            var legacyInfo = new ULSimulatedDeviceInfo(0) { Name = "Old setup" };
            var device = new ULDevice(legacyInfo, caps, ChannelMode.SingleEnded, false, plugin.ULDeviceManager);
            plugin.ULDeviceManager.AddConfiguredDevice(device);

            Assert.Same(device, hal.DeviceManager.GetConfiguredDevices().Single());
            Assert.Contains(hal.DeviceManager.AvailableStartTriggers, trigger => trigger is ManualTrigger);
            var stop = (SampleCountStopTrigger)hal.DeviceManager.AvailableStopTriggers.First(trigger => trigger is SampleCountStopTrigger);
            stop.SampleCount = 500;
            hal.DeviceManager.StopTrigger = stop;
            Assert.Same(stop, hal.DeviceManager.StopTrigger);
            Assert.IsType<ManualTrigger>(hal.DeviceManager.StartTrigger);
        }

        /// <summary>
        /// Device panel: renaming (DeviceModel.Name writes the HAL device info) and removing the
        /// device (DeviceManager.UnconfigureDevice), which also takes its triggers away. (No board
        /// of the stand-in offers a second channel mode.)
        /// </summary>
        [Fact]
        public void ConfiguredDevice_RenamedAndRemoved()
        {
            var hal = NewHal();
            var info = hal.DeviceManager.GetAvailableDevices(InterfaceType.Software).First(candidate => candidate is ULSimulatedDeviceInfo);
            try
            {
                var device = (ULDevice)hal.DeviceManager.ConfigureDevice(33, info);
                device.DeviceInfo.Name = "Bench rig";
                Assert.Equal("Bench rig", hal.DeviceManager.GetConfiguredDevices().Single().DeviceInfo.Name);
                Assert.NotEmpty(hal.DeviceManager.AvailableStartTriggers);

                hal.DeviceManager.UnconfigureDevice(device);
                Assert.Empty(hal.DeviceManager.GetConfiguredDevices());
                Assert.Empty(hal.DeviceManager.AvailableStartTriggers);
                Assert.Null(hal.DeviceManager.StartTrigger);
            }
            finally
            {
                Unconfigure(hal);
            }
        }
    }
}
