/*
 * Sets up and reads analog and temperature input scans through a ULx controller. The constructor
 * hands the base class only the active channels and decides from the device caps whether the
 * channel list must be contiguous. CreateController picks a controller class from the device kind
 * and its channel info lists. AddChannelsToController then builds one ChannelInfo per channel,
 * adds each with an error check, and finishes with ProcessChannels. Data comes back either as a
 * channel-by-sample block from GetNextScanBlock or as one value per channel from GetSingleIO.
 */
using RentaZa.DAQami.Hal.UL.Channels;

namespace RentaZa.DAQami.Hal.UL.Scans
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using RentaZa.DAQami.Hal;
	using RentaZa.DAQami.Hal.UL.ChannelGroups;
	using RentaZa.DAQami.Hal.UL.DeviceCapsUtil.Subsystems;
	using RentaZa.DAQami.Hal.UL.DeviceInfo;
	using RentaZa.DAQami.Hal.UL.Scans.Buffers;
	using static ULx.GalsarenDaq;
	using AiDaqController = ULx.AiDaqController;
	using ViTiDaqController = ULx.ViTiDaqController;
	using TiDaqController = ULx.TiDaqController;
	using DaqDevInfoApi = ULx.DaqDevInfoApi;
	using ResourceType = ULx.GalsarenDaq.ResourceType;
	using ViDaqController = ULx.ViDaqController;
	using MccDaqController = ULx.GalsarenDaqController;

	internal class AiScan : InputScan
	{
		/// <summary>
		/// True when the device has no scale-queue support or its queue needs contiguous channels.
		/// In that case AddChannelsToController also adds the inactive channels that lie between
		/// the first and last active ones.
		/// </summary>
		private readonly bool _requiresContiguousChannels;

		/// <summary>
		/// Initializes a new instance of the <see cref="AiScan"/> class.
		/// </summary>
		public AiScan(ULAiChannelGroup channelGroup, TimedOperationManager softwareTimer, ScanManager scanManager, bool forceSoftwareTiming) :
			base(channelGroup, softwareTimer, channelGroup.Where(channel => channel.IsActive), scanManager, forceSoftwareTiming)
		{
			var aiCaps = Device.Caps.Ai;
			// Example: ScaleQueueSupport false gives true whatever the second flag is;
			// ScaleQueueSupport true with QueueRequiresContiguousChannels false gives false.
			_requiresContiguousChannels = !aiCaps.ScaleQueueSupport || aiCaps.QueueRequiresContiguousChannels;
		}

		protected override bool SupportsPrebufferring
		{
			get { return true; }
		}

		protected override MccDaqController CreateController()
		{
			var device = Device;
			var boardNum = device.BoardNum;
			var deviceCaps = device.Caps;
			var channelMode = device.SelectedChannelMode;
			var aIChannels = deviceCaps.Ai.GetAiChannelInfo(channelMode);
			var temperatureChannels = deviceCaps.Ai.GetTiChannelInfo(channelMode);
			MccDaqController result;
			// Controller construction holds a lock on the shared DaqDevInfoApi instance, so it
			// runs one at a time with other code locking that object, such as
			// DoScan.CreateController.
			lock (DaqDevInfoApi.Instance)
			{
				// Simulated devices get an AiDaqController whatever their channel lists hold.
				if (device.DeviceInfo is ULSimulatedDeviceInfo)
				{
					result = new AiDaqController(boardNum);
				}
				else if (aIChannels.Count > 0 && temperatureChannels.Count > 0)
				{
					// With both analog and temperature channel info present, shared channels
					// choose by pacer support, and unshared channels take the combined ViTi
					// controller.
					if (MccDaqController.IsSharedWithAnalogChannels(boardNum))
					{
						if (deviceCaps.Ai.IsPacerSupported)
						{
							result = new AiDaqController(boardNum);
						}
						else
						{
							result = new ViTiDaqController(boardNum);
						}
					}
					else
					{
						result = new ViTiDaqController(boardNum);
					}
				}
				else if (temperatureChannels.Count > 0)
				{
					result = new TiDaqController(boardNum);
				}
				else if (aIChannels.Count > 0)
				{
					// Only a MaxCount of exactly 16777215 together with no pacer support selects
					// ViDaqController; any other value selects AiDaqController.
					if ((deviceCaps.Ai.MaxCount == 16777215) && (!deviceCaps.Ai.IsPacerSupported))
					{
						result = new ViDaqController(boardNum);
					}
					else
					{
						result = new AiDaqController(boardNum);
					}
				}
				else
				{
					result = new AiDaqController(boardNum);
				} //This shouldn't be hit - if a voltage nor a temperature input is added to the in scan, we should have exited already.
			}
			return result;
		}

		protected override void AddChannelsToController(MccDaqController controller, bool isSoftwarePaced)
		{
			var device = Device;
			// ULVoltageTemperatureChannel counts toward both flags, and neither flag filters on
			// IsActive.
			var hasAnalogChannels = ChannelGroup.Any(channel => channel is ULVoltageInputChannel || channel is ULVoltageTemperatureChannel);
			var hasTempChannels = ChannelGroup.Any(channel => (channel is ULTemperatureChannel || channel is ULVoltageTemperatureChannel));
			var deviceCaps = device.Caps;
			var channelsToAdd = new List<ChannelInfo>();
			if (RequiresContiguousChannels)
			{
				// First and Last throw InvalidOperationException when no channel is active.
				var firstChannel = ChannelGroup.First(channel => channel.IsActive).ChannelNumber;
				var lastChannel = ChannelGroup.Last(channel => channel.IsActive).ChannelNumber;

				// Example: active channels 2 and 5 add channels 2, 3, 4 and 5; the group is
				// indexed by the channel number itself.
				for (var channelNumber = firstChannel; channelNumber < (lastChannel + 1); channelNumber++)
				{
					var channel = (ULInputChannel)ChannelGroup[channelNumber];
					channelsToAdd.Add(CreateMccDaqChannelInfo(channel, controller, hasAnalogChannels, hasTempChannels, device));
				}
			}
			else
			{
				foreach (ULInputChannel channel in ChannelGroup)
				{
					if (channel.IsActive)
					{
						channelsToAdd.Add(CreateMccDaqChannelInfo(channel, controller, hasAnalogChannels, hasTempChannels, device));
					}
				}
			}
			// Each AddChannel is checked before the next is added, and ProcessChannels runs only
			// once the whole list is in.
			foreach (var chan in channelsToAdd)
			{
				controller.AddChannel(chan);
				CheckError(controller, false);
			}
			controller.ProcessChannels();
			CheckError(controller, false);
		}

		protected override double GetMinHWRate()
		{
			return Device.Caps.Ai.MinHardwarePacedScanRate;
		}

		protected override bool RequiresContiguousChannels
		{
			get { return _requiresContiguousChannels; }
		}

		protected override double[][] GetNextScanBlock(int countToGet, MccDaqController controller, out bool bufferOverrun)
		{
			bufferOverrun = false;
			// One row per channel the controller holds, which includes contiguity filler channels,
			// and countToGet columns. The controller may set bufferOverrun through the ref
			// argument, and the 2-D result goes through ToJagged.
			var buffer = new double[controller.ChannelInfoList.Count, countToGet];
			controller.GetNextScanBlock(buffer, countToGet, ref bufferOverrun);
			return ToJagged(buffer);
		}

		protected override double[] GetSingleIO(MccDaqController controller)
		{
			var numUsedChannels = controller.ChannelInfoList.Count;
			var floatArray = new float[numUsedChannels];
			bool timedOut;
			// A timeout throws TimeoutException before CheckError runs, so controller errors are
			// not checked in that case.
			controller.SingleIO(floatArray, 5000.0, out timedOut);
			if (timedOut) throw new TimeoutException();
			CheckError(controller, true);
			var result = new double[floatArray.Length];
			// Widens each float reading to double, keeping the controller's channel order.
			for (var i = 0; i < floatArray.Length; i++)
			{
				result[i] = floatArray[i];
			}
			return result;
		}

		protected override int GetHighChan(HalChannelGroup channelGroup)
		{
			// Takes the last active channel in group order, not the largest number; it throws when
			// none is active.
			return channelGroup.Last(channel => channel.IsActive).ChannelNumber;
		}

		protected override int GetLowChan(HalChannelGroup channelGroup)
		{
			// Takes the first active channel in group order; it throws when none is active.
			return channelGroup.First(channel => channel.IsActive).ChannelNumber;
		}

		private static ChannelInfo CreateMccDaqChannelInfo(
			ULInputChannel channel,
			MccDaqController controller,
			bool hasAnalogChannels,
			bool hasTempChannels,
			ULDevice device)
		{
			var result = new ChannelInfo();
			//create channel info
			result.Name = channel.InternalName;
			result.Channel = channel.ChannelNumber;
			result.DeviceID = device.BoardNum;
			result.GroupNumber = 0;
			result.Mask = 0;
			// Scale is set to Celsius units for every channel, voltage channels included.
			result.Scale = Convert.ToInt32(ULx.TIUnits.CELSIUS);
			result.Valid = true;
			result.ControllerRef = controller;
			switch (channel.SelectedMeasurementType)
			{
				case Hal.Enums.MeasurementType.Temperature:
					// Exact type comparison, so subclasses and the Vi or ViTi controllers fall
					// through to the else branch.
					if (controller.GetType() == typeof(AiDaqController))
					{
						result.Type = ResourceType.TeAnalog;
					}
					else if (controller.GetType() == typeof(TiDaqController))
					{
						result.Type = ResourceType.TeTemperature;
					}
					else
					{
						// In that branch, shared hardware means temperature. Otherwise any group
						// with temperature channels gets TeTemperature, and an analog-only group
						// gets TeAnalog.
						if (device.Caps.Ai.TemperatureAndVoltageChannelsShared)
						{
							result.Type = ResourceType.TeTemperature;
						}
						else
						{
							if (hasTempChannels && hasAnalogChannels) //Both types of channels exist in the scan
							{
								result.Type = ResourceType.TeTemperature;
							}
							else if (hasAnalogChannels)
							{
								result.Type = ResourceType.TeAnalog;
							}
							else if (hasTempChannels)
							{
								result.Type = ResourceType.TeTemperature;
							}
							else
							{
								result.Type = ResourceType.TeAnalog;
							}
						}
					}
					result.ExtendedAioInfo.MeasurementType = ULx.AnalogMeasurementType.Temperature;
					break;
				case Hal.Enums.MeasurementType.Voltage:
					//note that Type always needs to be TE_ANALOG for Voltage measurements.
					result.Type = ResourceType.TeAnalog;

					var inputChannel = channel as Hal.Channels.IVoltageInChannel;

					var voltageRange = inputChannel.SelectedRange;
					result.ExtendedAioInfo.RequestedLowerLimit = Convert.ToSingle(voltageRange.Min);
					result.ExtendedAioInfo.RequestedUpperLimit = Convert.ToSingle(voltageRange.Max);

					var channelNum = 0;
					// Without individual scale support, a voltage channel that the controller
					// reports as one of its temperature channels is still measured as Temperature.
					if (!device.Caps.Ai.IndividualScaleSupport && controller.IsAiControllerTempChannel(channel.ChannelNumber, ref channelNum))
					{
						result.ExtendedAioInfo.MeasurementType = ULx.AnalogMeasurementType.Temperature;
					}
					else
					{
						result.ExtendedAioInfo.MeasurementType = ULx.AnalogMeasurementType.Voltage;
					}
					break;
				default:
					// Any measurement type other than Temperature or Voltage stops channel setup
					// with this exception.
					throw new InvalidOperationException("Unknown Measurement Type");
			}
			return result;
		}

		private ULAiChannelGroup AiChannelGroup
		{
			get { return ChannelGroup as ULAiChannelGroup; }
		}
	}
}
