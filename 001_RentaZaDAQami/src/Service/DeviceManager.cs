/*
 * Maintains two UI-bound lists: devices detected through the HAL, and devices configured as
 * numbered boards. Callers get read-only wrappers, and the collections are created and changed
 * through Util.InvokeOnUIThread at Send priority. Refreshing compares the HAL's available devices
 * with the detected list by physical identity and appends a network entry when none is present.
 * Configuring gives each device a BoardNum equal to its index, and unconfiguring renumbers the
 * rest. Auto config clears the configured list, picks one device and activates up to four channels
 * of a single kind.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.Exceptions;
using RentaZa.DAQami.Hal.UL;
using RentaZa.DAQami.Hal.UL.DeviceInfo;
using RentaZa.DAQami.Hal.UL.Enums;
using RentaZa.DAQami.Hal.UL.Exceptions;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.DeviceInfoModels;
using RentaZa.DAQami.ViewModels.DeviceModels;
using Util = RentaZa.DAQami.Helpers.Util;
using Microsoft.Win32;
using System.Windows;

namespace RentaZa.DAQami.Service
{
	public class DeviceManager
	{
		#region Serializer Keys
		private static class SerializerKeys
		{
			public const string Devices = "Devices";
		}
		#endregion

		#region Fields

		/// <summary>
		/// Backing flag for RefreshingDeviceLists; RefreshDetectedDeviceList reads and sets it only
		/// while holding _refreshLock.
		/// </summary>
		private bool _refreshingDeviceList;

		private readonly object _refreshLock = new object();

		/// <summary>
		/// The SerializerObject setter replaces this, so later HAL calls use the loaded instance.
		/// </summary>
		private HalBase _hal; //needed for serialization

		#endregion

		#region ctors

		/// <summary>
		/// Each read-only wrapper views the backing collection created here, so those backing
		/// fields must not be reassigned later or bindings would keep showing the old lists.
		/// </summary>
		public DeviceManager(HalBase hal)
		{
			_hal = hal;

			//let the UI bindings update already so we already have a populated list when the user clicks on the refresh button
			Util.InvokeOnUIThread(() =>
			{
				_configuredDevices = new ObservableCollection<DeviceModel>();
				_configuredDevicesReadOnly = new ReadOnlyObservableCollection<DeviceModel>(_configuredDevices);

				_detectedDevices = new ObservableCollection<DeviceInfoModel>();
				_detectedDevicesReadOnly = new ReadOnlyObservableCollection<DeviceInfoModel>(_detectedDevices);
			}, System.Windows.Threading.DispatcherPriority.Send);
		}

		#endregion

		#region Events

		public event EventHandler<RefreshingDeviceListChangedEventArgs> RefreshingDeviceListChanged
		{
			add { _refreshingDeviceListChanged += value; }
			remove { _refreshingDeviceListChanged -= value; }
		}

		/// <summary>
		/// Starts as an empty delegate so raising it needs no null check, even with no subscribers.
		/// </summary>
		private EventHandler<RefreshingDeviceListChangedEventArgs> _refreshingDeviceListChanged = delegate { };

		#endregion

		#region Properties

		public bool RefreshedOnce { get; private set; }

		/// <summary>
		/// Raises the changed event only on a real transition, carrying the new value.
		/// </summary>
		public bool RefreshingDeviceLists
		{
			get { return _refreshingDeviceList; }
			private set
			{
				if (_refreshingDeviceList != value)
				{
					_refreshingDeviceList = value;
					_refreshingDeviceListChanged(this, new RefreshingDeviceListChangedEventArgs(value));
				}
			}
		}

		#region Detected Devices

		public ReadOnlyObservableCollection<DeviceInfoModel> DetectedDevices { get { return _detectedDevicesReadOnly; } }

		private ObservableCollection<DeviceInfoModel> _detectedDevices;

		private ReadOnlyObservableCollection<DeviceInfoModel> _detectedDevicesReadOnly;

		#endregion

		#region Configured Devices

		public ReadOnlyObservableCollection<DeviceModel> ConfiguredDevices { get { return _configuredDevicesReadOnly; } }

		private ObservableCollection<DeviceModel> _configuredDevices;

		private ReadOnlyObservableCollection<DeviceModel> _configuredDevicesReadOnly;

		#endregion

		#endregion

		#region Public Methods

		/// <summary>
		/// Only one refresh runs at a time: a caller that finds the flag already set returns at
		/// once without waiting. The flag is cleared at the end.
		/// </summary>
		public void RefreshDetectedDeviceList()
		{
			lock (_refreshLock)
			{
				if (RefreshingDeviceLists)
					return;

				RefreshingDeviceLists = true;
			}

			RefreshedOnce = true;

			// When DoWork returns false, the detected list is left unchanged and only the flag is
			// reset.
			if (Win81RegUpdater.DoWork())
			{
				var availableDevices = _hal.DeviceManager.GetAvailableDevices(InterfaceType.Software);

				IList<IHalDeviceInfo> toAdd = null;
				IList<DeviceInfoModel> toRemove = null;

				// Matching uses IsSamePhysicalDevice, not reference equality, so a device still
				// present keeps its existing model. For example, detected [A,B] against available
				// [B,C] gives toRemove [A] and toAdd [C]. The second call reads these arrays.
				Util.InvokeOnUIThread(() =>
				{
					toRemove = _detectedDevices.Where(detectedDevice => !availableDevices.Any(availableDevice => detectedDevice.IsSamePhysicalDevice(availableDevice))).ToArray();
					toAdd = availableDevices.Where(availableDevice => !_detectedDevices.Any(detectedDevice => detectedDevice.IsSamePhysicalDevice(availableDevice))).ToArray();
				}, System.Windows.Threading.DispatcherPriority.Send);

				Util.InvokeOnUIThread(() =>
				{
					foreach (var deviceInfoModel in toRemove) { _detectedDevices.Remove(deviceInfoModel); }
					// Each new entry is cast to ULDeviceInfo, so every available device must be of
					// that type.
					foreach (var deviceInfo in toAdd) { _detectedDevices.Add(new DeviceInfoModel((ULDeviceInfo)deviceInfo, _hal)); }

					// A network entry built from a fresh ULNetworkDeviceInfo is appended after the
					// diff whenever the list holds no NetworkDeviceInfoModel.
					if (!_detectedDevices.Any(device => device is NetworkDeviceInfoModel)) { _detectedDevices.Add(new NetworkDeviceInfoModel(new ULNetworkDeviceInfo(), _hal)); }

				}, System.Windows.Threading.DispatcherPriority.Send);
			}

			lock (_refreshLock)
			{
				RefreshingDeviceLists = false;
			}
		}

		public DeviceModel DoAutoConfig()
		{
			DeviceModel lastDevice = null;
			DeviceInfoModel chosenDeviceInfo = null;

			// ToArray takes a snapshot because UnconfigureDevice removes items from the collection
			// being enumerated.
			foreach (var d in ConfiguredDevices.ToArray())
				UnconfigureDevice(d);

			RefreshDetectedDeviceList();

			Util.InvokeOnUIThread(() =>
			{
				// Prefers the first device that is neither simulated nor a network entry, and
				// otherwise the first simulated one. If none matches, nothing is configured and
				// null is returned after the final refresh.
				chosenDeviceInfo =
					DetectedDevices.FirstOrDefault(device => device.Type != DeviceType.Simulated && !(device is NetworkDeviceInfoModel)) ??
					DetectedDevices.FirstOrDefault(device => device.Type == DeviceType.Simulated);

			}, System.Windows.Threading.DispatcherPriority.Send);

			if (chosenDeviceInfo != null)
			{
				lastDevice = ConfigureDevice(chosenDeviceInfo);

				// ConfigureDevice has already shown an error dialog, so this returns without the
				// final refresh.
				if (lastDevice == null)
					return null;

				// Only the first kind present, checked in the order AI, AO, CI, digital, is
				// activated. For example, a device with 8 AI and 2 AO channels ends with the first
				// 4 AI active and the other 4 AI and both AO inactive.
				var channels = lastDevice.Channels;

				// Activate all the AI channels up to the maximum of 4
				if (channels.Any(channel => channel is AiChannelModel))
				{
					int aiChanCount = 0;
					foreach (var channel in channels)
					{
						// Every channel is assigned, so channels of other kinds and those past the
						// fourth are explicitly turned off.
						bool toActivate = channel is AiChannelModel && aiChanCount < 4;

						channel.IsActive = toActivate;

						if (toActivate)
							aiChanCount++;
					}
				}

				// Activate all the AO channels up to the maximum of 4
				else if (channels.Any(channel => channel is AoChannelModel))
				{
					int aoChanCount = 0;
					foreach (var channel in channels)
					{
						bool toActivate = channel is AoChannelModel && aoChanCount < 4;

						channel.IsActive = toActivate;

						if (toActivate)
							aoChanCount++;
					}
				}

				// Activate all the CI channels up to the maximum of 4
				else if (channels.Any(channel => channel is CiChannelModel))
				{
					int ciChanCount = 0;
					foreach (var channel in channels)
					{
						bool toActivate = channel is CiChannelModel && ciChanCount < 4;

						channel.IsActive = toActivate;

						if (toActivate)
							ciChanCount++;
					}
				}

				// Activate the Digital Input bit channels up to the maximum of 4
				else if (channels.Any(channel => channel is DigitalPortModel))
				{
					// The count is shared across ports, so with two 8-bit ports only the first
					// four bits of the first port are active. Channels that are not ports keep
					// their current IsActive.
					int digChanCount = 0;
					foreach (var channel in channels)
					{
						if (channel is DigitalPortModel)
						{
							foreach (var subChannel in ((DigitalPortModel)channel).Channels)
							{
								bool toActivate = subChannel != null && digChanCount < 4;

								subChannel.IsActive = toActivate;

								if (toActivate)
									digChanCount++;
							}
						}
					}
				}

				// Deactivate all the channels on this device
				else
				{
					// Reached when the device has no channel of any of the four kinds.
					foreach (var channel in channels)
					{
						channel.IsActive = false;
					}
				}

			}
			RefreshDetectedDeviceList();
			return lastDevice;
		}

		/// <summary>
		/// Unconfigures and disposes every configured device, then clears the list in one UI call.
		/// Unlike UnconfigureDevice, this neither renumbers nor refreshes the detected list.
		/// </summary>
		public void DoManualConfig()
		{
			foreach (var device in ConfiguredDevices.ToList())
			{
				device.BoardNum = -1;
				_hal.DeviceManager.UnconfigureDevice(device.HalDevice);
				device.Dispose();
			}

			Util.InvokeOnUIThread(() =>
			{
				_configuredDevices.Clear();
			}, System.Windows.Threading.DispatcherPriority.Send);
		}

		/// <summary>
		/// The getter wraps the current list and HAL in a new object on each read. The setter
		/// adopts the loaded HAL, sets each old device's BoardNum to -1 without unconfiguring or
		/// disposing it, and numbers the loaded devices 0, 1, 2 in their given order.
		/// </summary>
		public DeviceManagerSerializerObject SerializerObject
		{
			get { return new DeviceManagerSerializerObject((ConfiguredDevices), _hal); }
			set
			{
				_hal = value.Hal;
				Util.InvokeOnUIThread(() =>
				{
					foreach (var device in _configuredDevices) { device.BoardNum = -1; }
					_configuredDevices.Clear();

					foreach (var device in value.ConfiguredDevices)
					{
						device.BoardNum = _configuredDevices.Count;
						_configuredDevices.Add(device);
					}

				}, System.Windows.Threading.DispatcherPriority.Send);
			}
		}

		/// <summary>
		/// Releases the device in the HAL first, then removes it and renumbers so BoardNum stays
		/// equal to the index. For example, removing board 1 of boards 0, 1, 2 turns the former 2
		/// into 1. The device is disposed only after removal.
		/// </summary>
		public void UnconfigureDevice(DeviceModel device)
		{
			_hal.DeviceManager.UnconfigureDevice(device.HalDevice);

			Util.InvokeOnUIThread(() =>
			{
				device.BoardNum = -1;
				_configuredDevices.Remove(device);

				//update board #s
				for (int i = 0; i < _configuredDevices.Count; i++)
				{
					_configuredDevices[i].BoardNum = i;
				}
			}, System.Windows.Threading.DispatcherPriority.Send);

			device.Dispose();

			RefreshDetectedDeviceList();
		}

		/// <summary>
		/// Unlike the other mutators, this changes the detected list directly rather than through
		/// Util.InvokeOnUIThread.
		/// </summary>
		public void RemoveDetectedDevice(DeviceInfoModel deviceInfo)
		{
			_detectedDevices.Remove(deviceInfo);
		}

		/// <summary>
		/// Works on a snapshot of the configured list. If the physical device is already
		/// configured, its model is returned with no new board and no refresh.
		/// </summary>
		public DeviceModel ConfigureDevice(DeviceInfoModel deviceInfo)
		{
			IList<DeviceModel> configuredDevices = null;

			Util.InvokeOnUIThread(() => configuredDevices = _configuredDevices.ToArray(), System.Windows.Threading.DispatcherPriority.Send);

			DeviceModel result;

			//if the user has selected an already configured device, return it
			if (deviceInfo != null && (result = configuredDevices.FirstOrDefault(otherDevice => otherDevice.IsSamePhysicalDevice(deviceInfo))) != null)
			{
				return result;
			}

			result = null;

			// The HAL receives the current ConfiguredDevices.Count as the board number, the same
			// value later stored in BoardNum, so the first device gets 0. A null deviceInfo skips
			// the HAL and ends in an error dialog.
			try
			{
				// ConfigureDevice must be run in here, to defeat threading switch
				IHalDevice halDevice = deviceInfo == null ? null : Util.InvokeOnUIThread(() => _hal.DeviceManager.ConfigureDevice(ConfiguredDevices.Count, deviceInfo.HalDeviceInfo), System.Windows.Threading.DispatcherPriority.Send);

				// A network info yields a NetworkDeviceModel. Either way the HAL device is cast to
				// ULDevice.
				if (deviceInfo is NetworkDeviceInfoModel)
					result = new NetworkDeviceModel((ULDevice)halDevice, _hal);
				else if (deviceInfo != null)
					result = new DeviceModel((ULDevice)halDevice, _hal);
				else
				{
					ErrorDialog.Show(LocalizedResources.LocalizedErrorMessages.Error_UnableToConfigureDevice);
					return null;
				}

				Util.InvokeOnUIThread(() =>
				{
					result.BoardNum = _configuredDevices.Count;
					_configuredDevices.Add(result);
				}, System.Windows.Threading.DispatcherPriority.Send);
			}
			//handle scenario where someone changes their device configuration in another application after the app was opened
			catch (DeviceNotDetectedException)
			{
				// Each failure path refreshes the detected list, since the set of available
				// devices may have changed. It then shows a dialog and returns null, leaving the
				// configured list unchanged.
				RefreshDetectedDeviceList();

				ErrorDialog.Show(LocalizedResources.LocalizedErrorMessages.Error_UnableToConfigureDevice);
				return null;
			}
			catch (TooManyBoardsException)
			{
				RefreshDetectedDeviceList();

				ErrorDialog.Show(LocalizedResources.LocalizedErrorMessages.Error_UnableToConfigureDevice);
				return null;
			}
			catch (ULException e)
			{
				RefreshDetectedDeviceList();

				// ULException error codes map to specific messages, and the two connection-code
				// errors share one. Any other code gets the general configure error.
				switch (e.ErrorCode)
				{
					case (int)ULErrorCode.ALREADYACTIVE:
						ErrorDialog.Show(LocalizedResources.LocalizedErrorMessages.Error_AlreadyActive);
						break;

					case (int)ULErrorCode.INVALIDCONNECTIONCODE:
					case (int)ULErrorCode.CONNECTIONCODEIGNORED:
						ErrorDialog.Show(LocalizedResources.LocalizedErrorMessages.Error_NetDeviceInvalidConnectionCode);
						break;

					case (int)ULErrorCode.NETDEVINUSE:
						ErrorDialog.Show(LocalizedResources.LocalizedErrorMessages.Error_NetDeviceInUseByApp);
						break;

					case (int)ULErrorCode.NETDEVINUSEBYANOTHERPROC:
						ErrorDialog.Show(LocalizedResources.LocalizedErrorMessages.Error_NetDeviceInUseByProc);
						break;

					default:
						ErrorDialog.Show(LocalizedResources.LocalizedErrorMessages.Error_UnableToConfigureDevice);
						break;
				}


				return null;
			}

			// On success the detected list is refreshed before the new model is returned.
			RefreshDetectedDeviceList();
			return result;
		}
		#endregion
	}
}
