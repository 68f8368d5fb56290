using MelvaVik;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.Scan;
using RentaZa.DAQami.Hal.Triggers;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RentaZa.DAQami.Hal
{
    /// <summary>
    /// Serves as an abstract DeviceManager for a plugin.
    /// </summary>
    public interface IPluginDeviceManager : IGalsarenSerializable
    {
        /// <summary>
        /// This event occurs after a device is configured.
        /// </summary>
        event EventHandler<DeviceConfigChangedEventArgs> DeviceConfigured;

        /// <summary>
        /// This event occurs after a device is unconfigured.
        /// </summary>
        event EventHandler<DeviceConfigChangedEventArgs> DeviceUnconfigured;

        /// <summary>
        /// Configure a device using specific parameters.
        /// </summary>
        /// <param name="boardNum">The BoardNum to assign the device.</param>
        /// <param name="deviceInfo">The corresponding IHALDeviceInfo object for the device that is being configured.</param>
        /// <returns>An IHALDevice object that implements the device specified.</returns>
        IHalDevice ConfigureDevice(int boardNum, IHalDeviceInfo deviceInfo);

        /// <summary>
        /// Unconfigure a configured device.
        /// </summary>
        /// <param name="device">The IHALDevice object to unconfigure.</param>
        void UnconfigureDevice(IHalDevice device);

        /// <summary>
        /// Returns an array of IHALDevice objects that have previously been configured.
        /// </summary>
        IHalDevice[] ConfiguredDevices { get; }

        /// <summary>
        /// Retrieves a list of available devices on the machine.
        /// </summary>
        /// <param name="type">The InterfaceType of the devices you would like a list of.</param>
        /// <returns>An array containing available devices.</returns>
        IHalDeviceInfo[] GetAvailableDevices(InterfaceType type);

        /// <summary>
        /// Returns true or false depending on whether the HAL Device will host the HAL DeviceInfo specified.
        /// </summary>
        /// <param name="deviceInfo">The IHalDeviceInfo properties to investigate.</param>
        /// <returns>true if the specified IHalDeviceInfo will run on this interface; otherwise, false.</returns>
        bool SupportsDevice(IHalDeviceInfo deviceInfo);

        /// <summary>
        /// Returns true or false depending on whether the HAL Device will host the HAL Device specified.
        /// </summary>
        /// <param name="device">The IHalDevice properties to investigate.</param>
        /// <returns>true if the specified IHalDevice will run on this interface; otherwise, false.</returns>
        bool SupportsDevice(IHalDevice device);

        /// <summary>
        /// Prepare the board for any channel operations, including analog, digital, counter, analog out, etc.
        /// </summary>
        /// <param name="progress">Represents an object that provides method calls that are used to
        /// notify us of the progress of any triggering that is going on</param>
        /// <param name="acqCancelToken">Represents an object that allows scanning operations to be cancelled.</param>
        /// <param name="startTrigger">The trigger that will be used to start the analog-in scan.</param>
        /// <param name="stopTrigger">The trigger that will be used to stop the analog-in scan.</param>
        /// <returns></returns>
        Task PrepAcq(IProgress<ScanProgress> progress, CancellationTokenSource acqCancelToken, Trigger startTrigger, Trigger stopTrigger);

        /// <summary>
        /// Start the acquisition.
        /// </summary>
        Task StartAcq();
    }
}
