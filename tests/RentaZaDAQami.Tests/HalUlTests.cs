/*
 * Exercises the HAL with the UL plug-in end to end: listing and configuring boards, and acquiring
 * analog, digital, counter and composite input. It also drives outputs while a scan runs,
 * configures a network board, saves and loads the configuration, and checks that a missing board
 * or a trigger without its AI channels is refused. Each test builds its own HAL with HalRun, uses
 * board numbers of its own, and unconfigures in a finally block so that a failed assert still
 * releases the boards. Output tests read back what reached the board through AI0 (which reads
 * AO0), through the port latch via ReadPort, and by polling the driver's timer items.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelvaVik;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.Exceptions;
using RentaZa.DAQami.Hal.Scan;
using RentaZa.DAQami.Hal.Triggers;
using RentaZa.DAQami.Hal.UL;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.UL.Channels;
using RentaZa.DAQami.Hal.UL.DeviceCapsUtil;
using RentaZa.DAQami.Hal.UL.DeviceInfo;
using RentaZa.DAQami.Hal.UL.Enums;
using RentaZa.DAQami.Hal.UL.Exceptions;
using RentaZa.DAQami.Hal.UL.Interop;
using RentaZa.DAQami.Hal.UL.OutputSignals.Analog;
using RentaZa.DAQami.Hal.UL.OutputSignals.Counter;
using RentaZa.DAQami.Hal.UL.OutputSignals.Digital;
using RentaZa.DAQami.Shared.Collections;
using ULx;
using Xunit;
using static RentaZaDAQami.Tests.HalRun;

namespace RentaZaDAQami.Tests
{
    /// <summary>
    /// The HAL with the UL plug-in, started as the program starts it, on the driver stand-in
    /// (boards: the simulated device, pid 45; SIM-COMBO, composite; SIM-MULTI, with a timer; the
    /// network board on localhost). Devices here get board numbers 4 and up, away from the boards
    /// 0 and 1 the ULx tests use; one class, so these tests run one after the other.
    /// </summary>
    public class HalUlTests
    {
        /// <summary>
        /// The indexer gives null for a group the board lacks, which the CompositeIn check below
        /// relies on.
        /// </summary>
        private static HalChannelGroup Group(ULDevice device, ChannelGroupType type)
        {
            return device.ChannelGroups[type];
        }

        [Fact]
        public void AvailableDevices_ListTheStandInBoards_AndAConfiguredBoardHasItsGroupsAndCaps()
        {
            var hal = NewHal();
            var all = hal.DeviceManager.GetAvailableDevices(InterfaceType.Software);
            // The list holds the simulated board with product id 45 and SIM-MULTI, which reports
            // USB and is a physical device.
            Assert.Contains(all, info => info is ULSimulatedDeviceInfo && info.ProductId == 45);
            Assert.Contains(all, info => info.Name == "SIM-MULTI" && info.InterfaceType == InterfaceType.Usb && info is ULPhysicalDeviceInfo);
            // Filtering by USB leaves the simulated board out.
            Assert.DoesNotContain(hal.DeviceManager.GetAvailableDevices(InterfaceType.Usb), info => info is ULSimulatedDeviceInfo);

            var device = ConfigureSimulated(hal, 4);
            try
            {
                Assert.Same(device, hal.DeviceManager.GetConfiguredDevices().Single());
                Assert.Equal(4, device.BoardNum);
                // The simulated board has 8 AI, 2 AO, 2 counter inputs and 16 digital lines, and
                // no composite group.
                Assert.Equal(8, Group(device, ChannelGroupType.AnalogIn).Count);
                Assert.Equal(2, Group(device, ChannelGroupType.AnalogOut).Count);
                Assert.Equal(2, Group(device, ChannelGroupType.CounterIn).Count);
                Assert.Equal(16, Group(device, ChannelGroupType.DigitalIn).Count);
                Assert.Null(Group(device, ChannelGroupType.CompositeIn));
                // The caps resources are absent, so the caps were read from the driver.
                DeviceCaps staticCaps;
                // No static caps exist for product id 45, so the pacer support checked next comes
                // from the driver query.
                Assert.False(StaticDeviceCaps.TryGet(45, false, out staticCaps));
                Assert.True(device.Caps.Ai.IsPacerSupported);
                // A channel that measures voltage or temperature offers voltage units in voltage mode.
                var shared = new ULVoltageTemperatureChannel(device.Caps.Ai.GetAiChannelInfo(ChannelMode.SingleEnded).First(), device, ChannelMode.SingleEnded);
                Assert.Equal(new[] { Units.Volts, Units.MilliVolts, Units.MicroVolts, Units.Custom }, shared.SupportedUnits);
                Assert.NotEmpty(device.DeviceInfo.FirmwareVersions);
                Assert.Contains(typeof(ManualTrigger), device.SupportedStartTriggerTypes);
                Assert.Contains(typeof(SampleCountStopTrigger), device.SupportedStopTriggerTypes);
                // The same physical device is handed back instead of being opened twice.
                Assert.Same(device, hal.DeviceManager.ConfigureDevice(5, device.DeviceInfo));
            }
            finally
            {
                Unconfigure(hal);
            }
            // The list is empty after Unconfigure; because board 5 was handed back as the same
            // object, nothing extra stayed configured.
            Assert.Empty(hal.DeviceManager.GetConfiguredDevices());
        }

        [Fact]
        public void AiAcquisition_DeliversTheSineOnChannel5_AndStopsAtTheSampleCount()
        {
            var hal = NewHal();
            var device = ConfigureSimulated(hal, 5);
            try
            {
                var ai = Group(device, ChannelGroupType.AnalogIn);
                // At 1000 S/s with a stop at 500 samples, the scan lasts about half a second and
                // ends on its own.
                ai.RequestedInputScanRate = 1000;
                var channel5 = ai.Single(channel => channel.ChannelNumber == 5);
                channel5.IsActive = true;
                var values = Record(channel5);
                StopAfterSamples(hal, 500, ChannelGroupType.AnalogIn);

                // The sample-count trigger ends the scan, so Run does not wait here.
                Run(hal, TimeSpan.Zero);

                // Exactly 500 values arrive, no more than the count.
                Assert.Equal(500, values.Count);
                // A maximum near +5 V and a minimum near -5 V show a full sine swing on channel 5.
                Assert.InRange(values.Max(), 4.5, 5.1);
                Assert.InRange(values.Min(), -5.1, -4.5);
                // The board runs at the requested rate unchanged.
                Assert.Equal(1000.0, ai.ActualInputScanRate);
            }
            finally
            {
                Unconfigure(hal);
            }
        }

        [Fact]
        public void DigitalCounterAndCompositeInputs_DeliverData()
        {
            var hal = NewHal();
            var simulated = ConfigureSimulated(hal, 6);
            // Two boards in one run: board 6 for plain digital and counter input, and board 7 for
            // the composite group.
            var combo = Configure(hal, 7, info => info.Name == "SIM-COMBO");
            try
            {
                var bit = Group(simulated, ChannelGroupType.DigitalIn).First();
                bit.IsActive = true;
                var bits = Record(bit);
                var counter = Group(simulated, ChannelGroupType.CounterIn).First();
                counter.IsActive = true;
                var counts = Record(counter);

                var composite = (CompositeInChannelGroup)Group(combo, ChannelGroupType.CompositeIn);
                Assert.Equal(InputPacerType.Composite, composite.PacerType);
                var ai2 = composite.AiChannelGroup.Single(channel => channel.ChannelNumber == 2);
                ai2.IsActive = true;
                var compositeVolts = Record(ai2);
                var compositeCounter = composite.CiChannelGroup.First();
                compositeCounter.IsActive = true;
                var compositeCounts = Record(compositeCounter);

                // Run waits the second only if the stop trigger in effect is a ManualTrigger; this
                // test chooses none.
                Run(hal, TimeSpan.FromSeconds(1));

                Assert.NotEmpty(bits);
                Assert.True(counts.Count > 2);
                // The counter's last value must be higher than its first.
                Assert.True(counts.Last() > counts.First(), "the counter does not count up");
                Assert.NotEmpty(compositeVolts);
                // AI2 of the composite group averages 1 V within 0.1 V.
                Assert.InRange(compositeVolts.Average(), 0.9, 1.1);
                Assert.True(compositeCounts.Last() > compositeCounts.First(), "the composite counter does not count up");
            }
            finally
            {
                Unconfigure(hal);
            }
        }

        [Fact]
        public void Outputs_AoDc_DoBooleanAndSquareWave_AndTheCoTimer_ReachTheBoard()
        {
            var hal = NewHal();
            var device = Configure(hal, 8, info => info.Name == "SIM-MULTI");
            try
            {
                var ao0 = (ULAnalogOutputChannel)Group(device, ChannelGroupType.AnalogOut).First();
                ao0.IsActive = true;
                ((DCSignal)ao0.SelectedSignal).Value = 2.5;

                var port11 = ((ULDigitalChannelGroup)Group(device, ChannelGroupType.DigitalIn)).Ports.Last();
                var bit0 = (ULDigitalChannel)port11[0];
                // Bit 0 of the last port is made an output and given the Boolean signal, set to
                // true.
                bit0.Direction = IODirection.Output;
                bit0.IsActive = true;
                bit0.SelectedSignal = bit0.AvailableSignals.OfType<BooleanSignal>().Single();
                ((BooleanSignal)bit0.SelectedSignal).Value = true;

                var co0 = (IHalOutputChannel)Group(device, ChannelGroupType.CounterOut).Single();
                co0.IsActive = true;
                ((TimerSignal)co0.SelectedSignal).Frequency = 1000;

                // AI0 reads back AO0 on the stand-in.
                var ai = Group(device, ChannelGroupType.AnalogIn);
                ai.RequestedInputScanRate = 1000;
                var ai0 = ai.Single(channel => channel.ChannelNumber == 0);
                ai0.IsActive = true;
                var volts = Record(ai0);
                // 1000 samples at 1000 S/s keep the scan running about a second, while
                // whileRunning checks the timer.
                StopAfterSamples(hal, 1000, ChannelGroupType.AnalogIn);

                int timerHz = 0, timerDuty = 0, changedHz = 0;
                Run(hal, TimeSpan.Zero, () =>
                {
                    // Waits until the timer reads a non-zero frequency, that is, until it has
                    // started.
                    timerHz = WaitForTimer(8, value => value != 0);
                    timerDuty = UlApi.GetConfigInt(UlApi.InfoType.BOARDINFO, 8, 0, BITIMERDUTY);
                    // A change while the timer runs reaches the board.
                    ((TimerSignal)co0.SelectedSignal).Frequency = 2000;
                    changedHz = WaitForTimer(8, value => value == 2000);
                });

                // The timer ran at 1000 Hz and 50 % duty, then at the changed 2000 Hz.
                Assert.Equal(1000, timerHz);
                Assert.Equal(50, timerDuty);
                Assert.Equal(2000, changedHz);
                // A frequency of 0 after the run shows the timer stopped with the scan.
                Assert.Equal(0, UlApi.GetConfigInt(UlApi.InfoType.BOARDINFO, 8, 0, BITIMERFREQ));
                // The last AI0 sample reads the 2.5 V DC on AO0.
                Assert.InRange(volts.Last(), 2.4, 2.6);
                // Bit 0 of port 11 holds the true written to it.
                Assert.Equal(1u, ReadPort(8, 11) & 1);

                // Square wave on the same bit: the port latch toggles while it runs.
                bit0.SelectedSignal = bit0.AvailableSignals.OfType<SquareWaveSignal>().Single();
                ((SquareWaveSignal)bit0.SelectedSignal).Frequency = 10;
                // AO0 and the timer are left out of the second run, which drives only the square
                // wave.
                ao0.IsActive = false;
                co0.IsActive = false;
                // A manual stop with runFor zero makes Run cancel as soon as whileRunning returns.
                UseManualStop(hal);
                var seen = new HashSet<uint>();
                Run(hal, TimeSpan.Zero, () =>
                {
                    // 40 reads 15 ms apart span about 600 ms, six periods of the 10 Hz wave, so
                    // both levels should be read.
                    for (int i = 0; i < 40; i++)
                    {
                        seen.Add(ReadPort(8, 11) & 1);
                        Thread.Sleep(15);
                    }
                });
                // Both 0 and 1 were read, so the latch toggled.
                Assert.Equal(2, seen.Count);
            }
            finally
            {
                Unconfigure(hal);
            }
        }

        [Fact]
        public void AoWaveform_OnABoardWithAnAoPacer_ReachesTheBoardAsASine()
        {
            var hal = NewHal();
            var device = Configure(hal, 13, info => info.Name == "SIM-MULTI");
            try
            {
                var ao0 = (ULAnalogOutputChannel)Group(device, ChannelGroupType.AnalogOut).First();
                ao0.IsActive = true;
                ao0.SelectedSignal = ao0.AvailableSignals.OfType<WaveformSignal>().Single();
                var sine = (WaveformSignal)ao0.SelectedSignal;
                sine.WaveformType = WaveformType.Sine;
                sine.Frequency = 5;
                sine.Amplitude = 4;

                // AI0 reads back AO0 on the stand-in: one second of it.
                var ai = Group(device, ChannelGroupType.AnalogIn);
                ai.RequestedInputScanRate = 1000;
                var ai0 = ai.Single(channel => channel.ChannelNumber == 0);
                ai0.IsActive = true;
                var volts = Record(ai0);
                // 1000 samples at 1000 S/s give one second, or five periods of the sine.
                StopAfterSamples(hal, 1000, ChannelGroupType.AnalogIn);

                Run(hal, TimeSpan.Zero);

                Assert.InRange(volts.Max(), 3.8, 4.1);
                Assert.InRange(volts.Min(), -4.1, -3.8);
                // A 5 Hz sine crosses zero ten times a second (fewer if the output starts late).
                int crossings = 0, sign = 0;
                // Samples within ±1 V are skipped so that noise near zero cannot add crossings,
                // and each sign change among the rest counts as one crossing. A full second at 5
                // Hz gives 10; the lower bound allows for a late start.
                foreach (double value in volts.Where(value => Math.Abs(value) > 1))
                {
                    if (sign != 0 && Math.Sign(value) != sign)
                        crossings++;
                    sign = Math.Sign(value);
                }
                Assert.InRange(crossings, 6, 11);

                // Switched to DC while the scan runs, the board takes the DC value.
                sine.Amplitude = 1;
                var dc = ao0.AvailableSignals.OfType<DCSignal>().Single();
                dc.Value = 2.5;
                // whileRunning switches to DC after 300 ms, then Run waits another 300 ms before
                // cancelling, so the DC value has that long to reach AI0.
                UseManualStop(hal);
                Run(hal, TimeSpan.FromMilliseconds(300), () =>
                {
                    Thread.Sleep(300);
                    ao0.SelectedSignal = dc;
                });
                // volts holds samples from both runs, and its last one comes from the end of the
                // second run, after the switch.
                Assert.InRange(volts.Last(), 2.4, 2.6);
            }
            finally
            {
                Unconfigure(hal);
            }
        }

        // Stand-in read-back items: frequency (Hz) and duty cycle (%) of a running timer.
        private const int BITIMERFREQ = 0x409;
        private const int BITIMERDUTY = 0x40A;

        /// <summary>
        /// Polls the timer frequency every 5 ms, at most 100 times (about half a second), and
        /// returns the last value read even if until never held. until is first checked on the
        /// starting 0, so a condition that is true for 0 returns at once without reading.
        /// </summary>
        private static int WaitForTimer(int boardNum, Func<int, bool> until)
        {
            int value = 0;
            for (int i = 0; i < 100 && !until(value); i++)
            {
                Thread.Sleep(5);
                value = UlApi.GetConfigInt(UlApi.InfoType.BOARDINFO, boardNum, 0, BITIMERFREQ);
            }
            return value;
        }

        [Fact]
        public void ManualNetworkBoard_OnLocalhostConfigures_AndAnotherHostIsRefused()
        {
            var hal = NewHal();
            try
            {
                // A manual network board needs only its host, and localhost is found.
                var local = new ULNetworkDeviceInfo { Host = "localhost" };
                var device = (ULDevice)hal.DeviceManager.ConfigureDevice(9, local);
                Assert.Equal(0x7F04u, device.DeviceInfo.ProductId);
                // Configuring fills in a unique id for the board.
                Assert.False(string.IsNullOrEmpty(((ULDeviceInfo)device.DeviceInfo).UniqueId));

                var other = new ULNetworkDeviceInfo { Host = "daq.example" };
                // Another host fails with DeviceNotDetectedException and adds nothing, so one
                // board stays configured.
                Assert.Throws<DeviceNotDetectedException>(() => hal.DeviceManager.ConfigureDevice(10, other));
                Assert.Single(hal.DeviceManager.GetConfiguredDevices());
            }
            finally
            {
                Unconfigure(hal);
            }
        }

        [Fact]
        public void DeviceConfiguration_SavedAndLoaded_GivesTheSameChannelsAndSettings()
        {
            var hal = NewHal();
            var device = ConfigureSimulated(hal, 11);
            try
            {
                var ai = Group(device, ChannelGroupType.AnalogIn);
                ai.RequestedInputScanRate = 250;
                ai[3].IsActive = true;
                ai[3].Name = "Pressure";
                var ao1 = (ULAnalogOutputChannel)Group(device, ChannelGroupType.AnalogOut)[1];
                ((DCSignal)ao1.SelectedSignal).Value = -1.5;
                StopAfterSamples(hal, 1234, ChannelGroupType.AnalogIn);

                // The serializer needs a name-to-type map, built from the HAL's types and the
                // plug-in's types.
                var typeMap = new TwoWayDictionary<string, Type>();
                typeMap.AddRange(HalBase.GetSerializerTypes());
                typeMap.AddRange(ULPlugin.GetSerializerTypes());
                // Every concrete serializable type of the plug-in has a name in the map (001 checks this at start).
                Assert.Empty(typeof(ULPlugin).Assembly.GetTypes().Where(type => typeof(IGalsarenSerializable).IsAssignableFrom(type)
                    && !type.IsAbstract && !type.IsInterface && !typeMap.Contains(type)));
                // Saved and loaded with the same map and version 4.1.
                var serializer = new GalsarenXmlSerializer(typeMap);
                string xml = serializer.Serialize(hal, "Hal", 4.1);
                var loaded = (HalBase)serializer.DeserializeXml(xml, typeof(HalBase), 4.1);

                var plugin = (ULPlugin)loaded.Plugins.Single();
                // In the loaded plug-in, the generic and the UL device managers are one object.
                Assert.Same(plugin.DeviceManager, plugin.ULDeviceManager);
                var copy = (ULDevice)loaded.DeviceManager.GetConfiguredDevices().Single();
                Assert.Same(copy, plugin.ULDeviceManager.ConfiguredDevices.Single());
                // The copy is a new object that stands for the same physical board.
                Assert.True(device.IsSamePhysicalDevice(copy));
                foreach (var type in device.ChannelGroups.Keys)
                {
                    // For each group type, either both devices have the group or neither does;
                    // channels are compared by name and active state, in order.
                    var before = device.ChannelGroups[type];
                    var after = copy.ChannelGroups[type];
                    Assert.Equal(before == null, after == null);
                    if (before != null)
                        Assert.Equal(before.Select(channel => channel.Name + channel.IsActive), after.Select(channel => channel.Name + channel.IsActive));
                }
                Assert.Equal(250.0, Group(copy, ChannelGroupType.AnalogIn).RequestedInputScanRate);
                Assert.Equal("Pressure", Group(copy, ChannelGroupType.AnalogIn)[3].Name);
                Assert.Equal(-1.5, ((DCSignal)((ULAnalogOutputChannel)Group(copy, ChannelGroupType.AnalogOut)[1]).SelectedSignal).Value);
                var stop = (SampleCountStopTrigger)loaded.DeviceManager.StopTrigger;
                Assert.Equal(1234, stop.SampleCount);
                // The loaded stop trigger points at the loaded device, not at the original.
                Assert.Same(copy, stop.Device);
            }
            finally
            {
                Unconfigure(hal);
            }
        }

        [Fact]
        public void ErrorPaths_DeviceGone_AndATriggerThatNeedsChannelsEnabled()
        {
            var hal = NewHal();
            // A USB board the driver does not list (gone since it was detected).
            var gone = new ULPhysicalDeviceInfo("SIM-MULTI", InterfaceType.Usb, 0x7F03, "DEADBEEF");
            // The driver does not list this SIM-MULTI id, so configuring it fails and leaves
            // nothing configured; board 12 is then free for the listed SIM-MULTI below.
            Assert.Throws<DeviceNotDetectedException>(() => hal.DeviceManager.ConfigureDevice(12, gone));
            Assert.Empty(hal.DeviceManager.GetConfiguredDevices());

            var device = Configure(hal, 12, info => info.Name == "SIM-MULTI");
            try
            {
                // A digital start trigger is carried by the AI scan of this board, so AI channels
                // must be enabled.
                hal.DeviceManager.StartTrigger = hal.DeviceManager.AvailableStartTriggers.First(trigger => trigger is DigitalTrigger);
                // Only a counter channel is active, and no AI channel.
                Group(device, ChannelGroupType.CounterIn).First().IsActive = true;
                // Prep's failure comes through Wait as an AggregateException.
                var error = Assert.Throws<AggregateException>(() =>
                    hal.PrepAcquisition(new Progress<ScanProgress>(), new CancellationTokenSource()).Wait(TimeSpan.FromSeconds(20)));
                Assert.IsType<TriggerRequiresAiChannelsEnabledException>(error.InnerException);
                // The exception is a BoardNumException that names board 12.
                Assert.Equal(12, ((BoardNumException)error.InnerException).BoardNum);
            }
            finally
            {
                Unconfigure(hal);
            }
        }
    }
}
