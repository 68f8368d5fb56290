/*
 * Builds the HAL used by the hardware tests, configures boards from the software device list, and
 * runs an acquisition. A run preps with a cancellation source, starts, does optional work while
 * running, cancels when the stop is manual, and then waits a bounded time for the end. Record
 * collects a channel's samples from NewDataAvailable. StopAfterSamples and UseManualStop choose
 * the stop trigger before Run. ReadPort reads a digital port directly through DiDaqController.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.Scan;
using RentaZa.DAQami.Hal.Triggers;
using RentaZa.DAQami.Hal.UL;
using RentaZa.DAQami.Hal.UL.DeviceInfo;
using ULx;
using Xunit;

namespace RentaZaDAQami.Tests
{
    /// <summary>
    /// The HAL as the program builds it (HalBase with ULPlugin) on the driver stand-in, and an
    /// acquisition run the way AcquisitionDataService.StartAllAcquisitions runs it.
    /// </summary>
    internal static class HalRun
    {
        public static HalBase NewHal()
        {
            return new HalBase(new HalPlugin[] { new ULPlugin() });
        }

        public static ULDevice Configure(HalBase hal, int boardNum, Func<IHalDeviceInfo, bool> which)
        {
            // Only the Software list is searched, and First throws if no board matches which.
            var info = hal.DeviceManager.GetAvailableDevices(InterfaceType.Software).First(which);
            // The cast holds because this HAL has the ULPlugin as its only plug-in.
            return (ULDevice)hal.DeviceManager.ConfigureDevice(boardNum, info);
        }

        public static ULDevice ConfigureSimulated(HalBase hal, int boardNum)
        {
            return Configure(hal, boardNum, info => info is ULSimulatedDeviceInfo);
        }

        public static void Unconfigure(HalBase hal)
        {
            foreach (IHalDevice device in hal.DeviceManager.GetConfiguredDevices())
                hal.DeviceManager.UnconfigureDevice(device);
        }

        public static ConcurrentQueue<double> Record(IHalChannel channel)
        {
            // A ConcurrentQueue is used because the handler runs while the scan delivers data,
            // apart from the test thread that reads it.
            var values = new ConcurrentQueue<double>();
            ((IHalInputChannel)channel).NewDataAvailable += (sender, e) =>
            {
                foreach (double value in e.NewData)
                    values.Enqueue(value);
            };
            return values;
        }

        public static void StopAfterSamples(HalBase hal, int count, ChannelGroupType subsystem)
        {
            // Sets up the SampleCountStopTrigger the device manager offers, so the scan ends once
            // count samples of subsystem have arrived.
            var stop = (SampleCountStopTrigger)hal.DeviceManager.AvailableStopTriggers.First(trigger => trigger is SampleCountStopTrigger);
            stop.SampleCount = count;
            stop.Subsystem = subsystem;
            hal.DeviceManager.StopTrigger = stop;
        }

        public static void UseManualStop(HalBase hal)
        {
            hal.DeviceManager.StopTrigger = hal.DeviceManager.AvailableStopTriggers.First(trigger => trigger is ManualTrigger);
        }

        /// <summary>
        /// Prep and start; with a manual stop trigger the cancel (the toolbar's Stop) comes after
        /// runFor. A scan that ends itself (sample count reached) cancels too, so a cancelled end
        /// is a normal end.
        /// </summary>
        public static void Run(HalBase hal, TimeSpan runFor, Action whileRunning = null)
        {
            var cancel = new CancellationTokenSource();
            // Prep must end within 20 s. It gets the same source that later stops the run.
            Assert.True(hal.PrepAcquisition(new Progress<ScanProgress>(), cancel).Wait(TimeSpan.FromSeconds(20)), "the prep did not end");
            Task run = hal.StartAcquisition();
            if (whileRunning != null)
                whileRunning();
            // Only a manual stop waits runFor and then cancels; any other trigger ends the scan
            // itself, and runFor goes unused.
            if (hal.DeviceManager.StopTrigger is ManualTrigger)
            {
                Thread.Sleep(runFor);
                cancel.Cancel();
            }
            // A cancel shows up as an AggregateException of OperationCanceledExceptions and counts
            // as a normal end, while any other failure propagates. A run still going after 20 s
            // fails the next assert.
            try { run.Wait(TimeSpan.FromSeconds(20)); }
            catch (AggregateException e) when (e.InnerExceptions.All(inner => inner is OperationCanceledException)) { }
            Assert.True(run.IsCompleted, "the acquisition did not stop");
        }

        /// <summary>The port's lines as the driver reads them (output bits read back their latch).</summary>
        public static uint ReadPort(int boardNum, int portCode)
        {
            var controller = new DiDaqController(boardNum);
            // One DI_PORT channel with all eight bits in the mask; portCode serves as both the
            // channel number and part of the name.
            controller.AddChannel(new GalsarenDaq.ChannelInfo { Name = "Port" + portCode, Channel = portCode, DeviceID = boardNum, Mask = 0xFF, Scale = 1, Valid = true, Type = GalsarenDaq.ResourceType.DI_PORT });
            controller.ProcessChannels();
            var value = new uint[1];
            bool timedOut;
            // One read with a 5000 ms timeout; the port value is the first element.
            controller.SingleIO(value, 5000, out timedOut);
            return value[0];
        }
    }
}
