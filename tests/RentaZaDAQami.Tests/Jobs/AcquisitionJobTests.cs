using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.Scan;
using RentaZa.DAQami.Hal.Triggers;
using RentaZa.DAQami.Hal.UL;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.UL.Channels;
using RentaZa.DAQami.Hal.UL.DeviceInfo;
using RentaZa.DAQami.Hal.UL.Enums;
using RentaZa.DAQami.Hal.UL.Exceptions;
using RentaZa.DAQami.Hal.UL.OutputSignals.Analog;
using RentaZa.DAQami.Hal.UL.OutputSignals.Counter;
using RentaZa.DAQami.Hal.UL.OutputSignals.Digital;
using ULx;
using Xunit;
using static RentaZaDAQami.Tests.HalRun;

namespace RentaZaDAQami.Tests.Jobs
{
    /// <summary>
    /// The acquisition jobs of the program (channels tab, channel set-up, rates, triggers,
    /// start/stop, status bar) at the deepest layer Mono reaches: the HAL
    /// that App builds (HalBase with ULPlugin) on the driver stand-in, driven with the values the
    /// channel, trigger and toolbar view models write into it. Boards 40 to 49.
    /// </summary>
    public class AcquisitionJobTests
    {
        /// <summary>What the start command's Progress sees (ScanRunning moves the state to Armed/Running).</summary>
        private class ProgressLog : IProgress<ScanProgress>
        {
            public readonly ConcurrentQueue<ScanProgress> Reports = new ConcurrentQueue<ScanProgress>();

            public void Report(ScanProgress value)
            {
                Reports.Enqueue(value);
            }
        }

        // Job 9: the Active check box of a bit's row sets IsActive on the HAL channel; the port
        // is active while one of its bits is, and the channel models follow IsActiveChanged.
        [Fact]
        public void ChannelsTab_EnablingAPortEnablesItsBits_AndThePortStaysOnWhileABitIsOn()
        {
            var hal = NewHal();
            var device = ConfigureSimulated(hal, 40);
            try
            {
                var port = ((ULDigitalChannelGroup)device.ChannelGroups[ChannelGroupType.DigitalIn]).Ports.First();
                var raised = new List<bool>();
                foreach (IDigitalChannel bit in port)
                    bit.IsActiveChanged += (sender, e) => raised.Add(e.NewValue);

                port.IsActive = true;
                Assert.True(port.All(bit => bit.IsActive));
                Assert.Equal(port.Count, raised.Count(value => value));

                for (int i = 0; i < port.Count - 1; i++)
                    port[i].IsActive = false;
                Assert.True(port.IsActive);
                port[port.Count - 1].IsActive = false;
                Assert.False(port.IsActive);
            }
            finally
            {
                Unconfigure(hal);
            }
        }

        // Job 10: units, custom units (slope, intercept) and the temperature settings of the AI pane
        // are written to the HAL channel, which scales the samples.
        [Fact]
        public void AnalogInput_CustomUnitsAndFahrenheitScaleTheSamples()
        {
            var hal = NewHal();
            var device = ConfigureSimulated(hal, 41);
            try
            {
                var ai = device.ChannelGroups[ChannelGroupType.AnalogIn];
                ai.RequestedInputScanRate = 1000;
                var ai3 = ai.Single(channel => channel.ChannelNumber == 3);     // 1.5 V on the stand-in
                ai3.IsActive = true;
                ai3.SelectedUnits = Units.Custom;
                ai3.CustomSlope = 2;
                ai3.CustomIntercept = 1;
                ai3.CustomUnitsLabel = "bar";
                var values = Record(ai3);
                StopAfterSamples(hal, 100, ChannelGroupType.AnalogIn);

                Run(hal, TimeSpan.Zero);

                Assert.NotEmpty(values);
                Assert.All(values, value => Assert.InRange(value, 3.99, 4.01));
            }
            finally
            {
                Unconfigure(hal);
            }

            hal = NewHal();
            device = Configure(hal, 41, info => info.Name == "SIM-TEMP");
            try
            {
                var tc2 = (ITemperatureChannel)device.ChannelGroups[ChannelGroupType.AnalogIn].Single(channel => channel.ChannelNumber == 2);
                tc2.SelectedTCType = ThermocoupleType.K;
                tc2.SelectedUnits = Units.DegreesFahrenheit;
                tc2.IsActive = true;
                var values = Record(tc2);
                UseManualStop(hal);

                Run(hal, TimeSpan.FromMilliseconds(500));

                // 23 °C (±0.2) on channel 2.
                Assert.NotEmpty(values);
                Assert.All(values, value => Assert.InRange(value, 73.0, 73.8));
            }
            finally
            {
                Unconfigure(hal);
            }
        }

        // Job 11: a bit set to output (the Direction column) leaves the port's input mask, so the
        // port row shows only its input bits while the output bit drives the line.
        [Fact]
        public void Digital_AnOutputBitIsMaskedOutOfThePortReading_AndDrivesTheLine()
        {
            var hal = NewHal();
            var device = Configure(hal, 42, info => info.Name == "SIM-MULTI");
            try
            {
                var port = ((ULDigitalChannelGroup)device.ChannelGroups[ChannelGroupType.DigitalIn]).Ports.Last();
                port.IsActive = true;
                var bit0 = (ULDigitalChannel)port[0];
                Assert.Contains(IODirection.Output, bit0.SupportedDirections);
                bit0.Direction = IODirection.Output;
                bit0.SelectedSignal = bit0.AvailableSignals.OfType<BooleanSignal>().Single();
                ((BooleanSignal)bit0.SelectedSignal).Value = true;
                var portValues = Record(port);
                var bit1Values = Record(port[1]);
                UseManualStop(hal);

                Run(hal, TimeSpan.FromMilliseconds(500));

                Assert.NotEmpty(portValues);
                Assert.All(portValues, value => Assert.Equal(0.0, value));
                Assert.NotEmpty(bit1Values);
                Assert.Equal(1u, ReadPort(42, ((ULDigitalPort)port).Code) & 1);
            }
            finally
            {
                Unconfigure(hal);
            }
        }

        // Job 12: the counter pane offers the counter's measurement modes, and the units list of a
        // mode holds the custom entry (CounterModeVmBase offers it only for Units.Custom); a unit
        // typed there is written into the HAL channel as custom units, which scale the counts.
        [Fact]
        public void CounterInput_APlainCounterOffersEventsOnly_AndACustomUnitScalesTheCounts()
        {
            var hal = NewHal();
            var device = ConfigureSimulated(hal, 43);
            try
            {
                var ci = device.ChannelGroups[ChannelGroupType.CounterIn];
                ci.RequestedInputScanRate = 100;
                var counter0 = (ULCiChannel)ci.First();
                Assert.Equal(new[] { CounterMeasurementSubType.Events }, counter0.SupportedCounterMeasurementSubTypes);
                counter0.SelectedCounterMeasurementSubType = CounterMeasurementSubType.Events;
                var settings = counter0.SelectedCounterMeasurementSettings;
                Assert.Contains(Units.Custom, settings.SupportedUnits);
                // What CounterModeVmBase.SelectedUnits writes for the item the pane makes of a typed unit.
                settings.SelectedUnits = Units.Custom;
                settings.CustomSlope = 0.001;   // counts (1 kHz on counter 0) to seconds
                settings.CustomIntercept = 0;
                counter0.IsActive = true;
                var values = Record(counter0);
                UseManualStop(hal);

                Run(hal, TimeSpan.FromMilliseconds(600));

                var list = values.ToList();
                Assert.True(list.Count > 5);
                double perSample = (list.Last() - list.First()) / (list.Count - 1);
                // 10 ms a sample: 10 counts raw, 0.01 scaled.
                Assert.InRange(perSample, 0.002, 0.05);
            }
            finally
            {
                Unconfigure(hal);
            }
        }

        // Job 13: the signal types the AO, DO and CO panes offer come from the HAL channel's
        // AvailableSignals; a waveform needs an AO pacer.
        [Fact]
        public void OutputSetUp_SignalChoicesFollowTheBoard_WaveformOnlyWithAnAoPacer()
        {
            var hal = NewHal();
            var device = ConfigureSimulated(hal, 44);
            try
            {
                var ao0 = (IHalOutputChannel)device.ChannelGroups[ChannelGroupType.AnalogOut].First();
                Assert.Equal(new[] { typeof(DCSignal) }, ao0.AvailableSignals.Select(signal => signal.GetType()));
                var co0 = (IHalOutputChannel)device.ChannelGroups[ChannelGroupType.CounterOut].Single();
                Assert.IsType<TimerSignal>(co0.SelectedSignal);
            }
            finally
            {
                Unconfigure(hal);
            }

            hal = NewHal();
            device = Configure(hal, 44, info => info.Name == "SIM-MULTI");
            try
            {
                var ao0 = (IHalOutputChannel)device.ChannelGroups[ChannelGroupType.AnalogOut].First();
                Assert.Contains(ao0.AvailableSignals, signal => signal is WaveformSignal);
                Assert.IsType<DCSignal>(ao0.SelectedSignal);
                var bit = (ULDigitalChannel)((ULDigitalChannelGroup)device.ChannelGroups[ChannelGroupType.DigitalIn]).Ports.Last()[0];
                Assert.Contains(IODirection.Output, bit.SupportedDirections);
                bit.Direction = IODirection.Output;
                Assert.Equal(new[] { typeof(BooleanSignal), typeof(SquareWaveSignal) },
                    bit.AvailableSignals.Select(signal => signal.GetType()).OrderBy(type => type.Name));
            }
            finally
            {
                Unconfigure(hal);
            }
        }

        // Job 14: the pacing choice of the sample-rates tab is the composite group's PacerType; a
        // hardware pacer whose subsystem has no active channel is refused at start, software
        // pacing runs the same channels.
        [Fact]
        public void Pacing_AHardwarePacerWithoutItsChannelsIsRefused_SoftwarePacingRuns()
        {
            var hal = NewHal();
            var combo = Configure(hal, 45, info => info.Name == "SIM-COMBO");
            try
            {
                var composite = (CompositeInChannelGroup)combo.ChannelGroups[ChannelGroupType.CompositeIn];
                var counter = composite.CiChannelGroup.First();
                counter.IsActive = true;
                composite.PacerType = InputPacerType.AnalogHardware;

                var error = Assert.Throws<AggregateException>(() =>
                    hal.PrepAcquisition(new Progress<ScanProgress>(), new CancellationTokenSource()).Wait(TimeSpan.FromSeconds(20)));
                Assert.IsType<InvalidPacerTypeException>(error.InnerException);
                Assert.Equal(45, ((InvalidPacerTypeException)error.InnerException).BoardNum);

                composite.PacerType = InputPacerType.Software;
                var counts = Record(counter);
                UseManualStop(hal);
                Run(hal, TimeSpan.FromMilliseconds(500));
                Assert.True(counts.Count > 2);
            }
            finally
            {
                Unconfigure(hal);
            }
        }

        // Job 15: the start-trigger list holds the analog trigger of a board that lists analog
        // trigger types; each mode the analog trigger pane offers (AnalogTriggerViewModel.SupportsMode)
        // arms the AI scan through the driver's trigger, and the scan then delivers data.
        [Fact]
        public void Triggers_EachAnalogModeThePaneOffersStartsTheScan()
        {
            var hal = NewHal();
            var device = Configure(hal, 46, info => info.Name == "SIM-MULTI");
            try
            {
                var analog = (AnalogTrigger)hal.DeviceManager.AvailableStartTriggers.First(trigger => trigger is AnalogTrigger);
                var offered = device.SupportedAnalogStartTriggerModes
                    .Where(RentaZa.DAQami.ViewModels.ConfigPanel.Triggers.AnalogTriggerViewModel.SupportsMode).ToArray();
                Assert.Equal<AnalogTriggerMode>(new[] { AnalogTriggerMode.TrigAbove, AnalogTriggerMode.TrigBelow, AnalogTriggerMode.TrigRising, AnalogTriggerMode.TrigFalling },
                    offered);
                hal.DeviceManager.StartTrigger = analog;

                var ai = device.ChannelGroups[ChannelGroupType.AnalogIn];
                ai.RequestedInputScanRate = 1000;
                var ai5 = ai.Single(channel => channel.ChannelNumber == 5);
                ai5.IsActive = true;
                var values = Record(ai5);
                StopAfterSamples(hal, 200, ChannelGroupType.AnalogIn);
                foreach (AnalogTriggerMode mode in offered)
                {
                    analog.SelectedMode = mode;
                    while (values.TryDequeue(out _)) { }

                    Run(hal, TimeSpan.Zero);

                    Assert.Equal(200, values.Count);
                }
            }
            finally
            {
                Unconfigure(hal);
            }
        }

        // Job 15: the stop pane's sample count counts on the device and subsystem it names, also
        // with a composite board beside it; a software-paced scan that reaches its count ends the
        // outputs that follow its stop, even while samples are still queued behind a slow listener.
        [Fact]
        public void Triggers_ASampleCountStopCountsOnItsOwnBoard_AndASoftwarePacedCountEndsTheOutputs()
        {
            var hal = NewHal();
            var simulated = ConfigureSimulated(hal, 49);
            var combo = Configure(hal, 40, info => info.Name == "SIM-COMBO");
            try
            {
                var composite = (CompositeInChannelGroup)combo.ChannelGroups[ChannelGroupType.CompositeIn];
                composite.CiChannelGroup.First().IsActive = true;
                var ai = simulated.ChannelGroups[ChannelGroupType.AnalogIn];
                ai.RequestedInputScanRate = 1000;
                var ai5 = ai.Single(channel => channel.ChannelNumber == 5);
                ai5.IsActive = true;
                var volts = Record(ai5);
                var stop = (SampleCountStopTrigger)hal.DeviceManager.AvailableStopTriggers.First(trigger => trigger is SampleCountStopTrigger);
                stop.Device = simulated;
                stop.SampleCount = 300;
                stop.Subsystem = ChannelGroupType.AnalogIn;
                hal.DeviceManager.StopTrigger = stop;

                Run(hal, TimeSpan.Zero);

                Assert.Equal(300, volts.Count);

                hal.DeviceManager.UnconfigureDevice(combo);
                ai5.IsActive = false;
                var digital = simulated.ChannelGroups[ChannelGroupType.DigitalIn];
                digital.RequestedInputScanRate = 100;
                var bit = digital.First();
                bit.IsActive = true;
                var bits = Record(bit);
                ((IHalInputChannel)bit).NewDataAvailable += (sender, e) => Thread.Sleep(20);
                simulated.ChannelGroups[ChannelGroupType.AnalogOut].First().IsActive = true;
                stop.SampleCount = 30;
                stop.Subsystem = ChannelGroupType.DigitalIn;

                Run(hal, TimeSpan.Zero);

                Assert.Equal(30, bits.Count);
            }
            finally
            {
                Unconfigure(hal);
            }
        }

        // Job 16: the toolbar's Preview/Log runs StartAllAcquisitions: prep (ScanRunning reports
        // move the state to Armed and Running), start; Stop cancels, and the run ends with the
        // cancellation the service treats as a normal stop. A second start works again.
        [Fact]
        public void StartStop_ScanRunningIsReported_StopEndsTheRunByCancellation_AndItStartsAgain()
        {
            var hal = NewHal();
            var device = ConfigureSimulated(hal, 47);
            try
            {
                var ai = device.ChannelGroups[ChannelGroupType.AnalogIn];
                ai.RequestedInputScanRate = 1000;
                var ai2 = ai.Single(channel => channel.ChannelNumber == 2);
                ai2.IsActive = true;
                var values = Record(ai2);
                UseManualStop(hal);

                for (int run = 0; run < 2; run++)
                {
                    var progress = new ProgressLog();
                    var cancel = new CancellationTokenSource();
                    Assert.True(hal.PrepAcquisition(progress, cancel).Wait(TimeSpan.FromSeconds(20)), "the prep did not end");
                    int before = values.Count;
                    Task acquisition = hal.StartAcquisition();
                    SpinWait.SpinUntil(() => values.Count > before + 50, TimeSpan.FromSeconds(10));
                    Assert.Contains(progress.Reports, report => report is ScanRunning);

                    cancel.Cancel();
                    var end = Assert.Throws<AggregateException>(() => acquisition.Wait(TimeSpan.FromSeconds(20)));
                    Assert.All(end.InnerExceptions, inner => Assert.IsAssignableFrom<OperationCanceledException>(inner));
                    Assert.True(values.Count > before + 50);
                }
                Assert.All(values, value => Assert.InRange(value, 0.99, 1.01));
            }
            finally
            {
                Unconfigure(hal);
            }
        }

        // Job 19: the status bar's rate line is the group's ActualScanRate, which the channel
        // group view model re-reads on the HAL group's ActualInputRateChanged.
        [Fact]
        public void StatusBar_TheActualRateIsAnnouncedAtStart()
        {
            var hal = NewHal();
            var device = ConfigureSimulated(hal, 48);
            try
            {
                var digital = device.ChannelGroups[ChannelGroupType.DigitalIn];
                digital.RequestedInputScanRate = 50;
                digital.First().IsActive = true;
                var announced = new ConcurrentQueue<double?>();
                digital.ActualInputRateChanged += (sender, e) => announced.Enqueue(digital.ActualInputScanRate);
                UseManualStop(hal);

                Run(hal, TimeSpan.FromMilliseconds(300));

                Assert.NotEmpty(announced);
                Assert.Contains(50.0, announced);
            }
            finally
            {
                Unconfigure(hal);
            }
        }
    }
}
