/*
 * Drives digital output for a digital channel group through a DoDaqController. CreateController
 * builds the controller under the shared DaqDevInfoApi lock and adds either whole ports or single
 * bits. It then runs ProcessChannels and ResolveDIOMethod, checking each, and forces pacer
 * override when hardware-paced output is not possible. GetScanRate derives a clamped rate from the
 * signals. SingleIO packs boolean signals into one uint per port or per bit, and scans pass a
 * uint[,] buffer from DoBufferFactory to the controller.
 */
namespace RentaZa.DAQami.Hal.UL.Scans
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using RentaZa.DAQami.Hal;
	using RentaZa.DAQami.Hal.Channels;
	using RentaZa.DAQami.Hal.Enums;
	using RentaZa.DAQami.Hal.UL.Channels;
	using RentaZa.DAQami.Hal.UL.ChannelGroups;
	using RentaZa.DAQami.Hal.UL.OutputSignals;
	using RentaZa.DAQami.Hal.UL.Scans.Buffers;
	using RentaZa.DAQami.Shared;
	using static ULx.GalsarenDaq;
	using DoDaqController = ULx.DoDaqController;
	using DaqDevInfoApi = ULx.DaqDevInfoApi;

	internal class DoScan : OutputScan
	{
		private readonly ULDevice _device;

		/// <summary>
		/// Initializes a new instance of the <see cref="DoScan"/> class.
		/// </summary>
		public DoScan(ULDigitalChannelGroup channelGroup) : base(channelGroup)
		{
			// Cached for BoardNum and caps; the ChannelInfo builders read the base Device property
			// instead.
			_device = channelGroup.Device;
		}

		protected override ULx.GalsarenDaqController CreateController()
		{
			DoDaqController result;
			lock (DaqDevInfoApi.Instance)
			{
				result = new DoDaqController(_device.BoardNum);
			}
			// Order matters: channels go in before ProcessChannels, and ResolveDIOMethod runs only
			// on processed channels, each step checked.
			AddChannels(result);
			result.ProcessChannels();
			CheckError(result, false);
			result.ResolveDIOMethod();
			CheckError(result, false);
			if (DigitalChannelGroup.HardwarePacedOutputScanPossible == false)
			{
				// Set only when hardware pacing is impossible; otherwise the controller's own
				// default stays.
				result.PacerOverride = true;
			}
			return result;
		}

		private ULDigitalChannelGroup DigitalChannelGroup
		{
			get { return ChannelGroup as ULDigitalChannelGroup; }
		}

		private void AddChannels(ULx.GalsarenDaqController controller)
		{
			var digitalChannelGroup = DigitalChannelGroup;

			// A port qualifies if at least one channel is an active output, though it may also
			// hold input or inactive channels.
			var activeDigitalPorts =
				digitalChannelGroup.Ports.Where(port => port.Any(
					channel => channel.IsActive && channel.Direction == IODirection.Output)).ToArray();

			foreach (var activeDigitalPort in activeDigitalPorts)
			{
				// Port IO adds one Dout entry for the whole port, while bit IO adds one DigitalBit
				// entry per active output channel. SingleIO packs its values by the same rule.
				if (digitalChannelGroup.UsePortIO(activeDigitalPort))
				{
					controller.AddChannel(CreateMccDaqChannelInfo((ULDigitalPort)activeDigitalPort, controller));
					CheckError(controller, false);
				}
				else
				{
					foreach (var digitalChannel in activeDigitalPort)
					{
						if (digitalChannel.IsActive && digitalChannel.Direction == IODirection.Output)
						{
							controller.AddChannel(CreateMccDaqChannelInfo((ULDigitalChannel)digitalChannel, controller));
							CheckError(controller, false);
						}
					}
				}
			}
		}

		private ChannelInfo CreateMccDaqChannelInfo(ULDigitalPort port, ULx.GalsarenDaqController controller)
		{
			var info = new ChannelInfo
			{
				Name = port.OutputChannelInfo.Name,
				Channel = port.OutputChannelInfo.Code,
				DeviceID = Device.BoardNum,
				GroupNumber = 0,
				Mask = (int)port.OutputChannelInfo.Mask,
				Scale = 1,
				Valid = true,
				Type = ResourceType.Dout,
				ControllerRef = controller
			};
			return info;
		}

		private ChannelInfo CreateMccDaqChannelInfo(ULDigitalChannel channel, ULx.GalsarenDaqController controller)
		{
			var info = new ChannelInfo
			{
				Name = channel.OutputChannelInfo.Name,
				Channel = channel.OutputChannelInfo.Code,
				DeviceID = Device.BoardNum,
				GroupNumber = 0,
				Mask = (int)channel.OutputChannelInfo.Mask,
				Scale = 1,
				Valid = true,
				Type = ResourceType.DigitalBit,
				ControllerRef = controller
			};
			return info;
		}

		protected override bool SetupHardwareStartTrigger(ScanTriggers.ScanTrigger startTrigger)
		{
			// Returns false without setting up a hardware start trigger.
			return false;
		}

		protected override bool SetupHardwareStopTrigger(ScanTriggers.ScanTrigger stopTrigger)
		{
			// Returns false without setting up a hardware stop trigger.
			return false;
		}

		protected override int PacketSize
		{
			get { return _device.Caps.Do.PacketSize; }
		}

		protected override double GetScanRate(IEnumerable<IOutputSignal> signals)
		{
			// The lower clamp bound depends on whether hardware pacing is possible.
			var minScanRate = DigitalChannelGroup.HardwarePacedOutputScanPossible ? _device.Caps.Do.MinHardwarePacedScanRate : _device.Caps.Do.MinSoftwarePacedScanRate;
			double suggestedScanRate;
			// Example: one signal with IdealScanRate 50 gives 50; signals at 50 and 20 give 50 ×
			// 10 = 500, clamped to [minScanRate, MaxOutputScanRate]. Signals that are not scan
			// based count as 10.
			if (signals.Count() == 1)
			{
				var signal = signals.First();
				suggestedScanRate = signal is IScanBasedSignal ? ((IScanBasedSignal)signal).IdealScanRate : 10.0;
			}
			else
			{
				var maxScanRate = signals.Max(
					(signal) => (signal is IScanBasedSignal ? ((IScanBasedSignal)signal).IdealScanRate : 10.0));
				suggestedScanRate = maxScanRate * 10.0;
			}
			return MathUtils.Clamp(suggestedScanRate, minScanRate, ChannelGroup.MaxOutputScanRate);
		}

		protected override void SingleIO(IReadOnlyDictionary<IHalChannel, IOutputSignal> signals)
		{
			// Entries start at zero, so bits with no signal are written as 0.
			var values = new uint[DigitalChannelGroup.BufferEntryCount];

			var currentEntry = 0;
			foreach (var activeDigitalPort in DigitalChannelGroup.ActiveOutputPorts)
			{
				var usePortIO = DigitalChannelGroup.UsePortIO(activeDigitalPort);
				if (usePortIO)
				{
					// In port mode each channel with a signal sets bit channelIndex of the port's
					// word, and the entry advances once per port.
					for (var channelIndex = 0; channelIndex < activeDigitalPort.Count; channelIndex++)
					{
						var channel = activeDigitalPort[channelIndex];
						if (signals.ContainsKey(channel))
						{
							values[currentEntry] = ((Hal.UL.OutputSignals.Digital.BooleanSignal) signals[channel]).SetBitToValue(
								values[currentEntry],
								channelIndex);
						}
					}
					currentEntry++;
				}
				else
				{
					// In bit mode the entry advances only for channels that have a signal, each
					// written as 1 or 0.
					foreach (var activeDigitalChannel in activeDigitalPort)
					{
						if (signals.ContainsKey(activeDigitalChannel))
						{
							var signal = signals[activeDigitalChannel];
							values[currentEntry] = (uint) (((Hal.UL.OutputSignals.Digital.BooleanSignal) signal).Value ? 1 : 0);
							currentEntry++;
						}
					}
				}
			}

			bool timedOut;
			// Waits 5000 for the write and turns a timeout into TimeoutException.
			Controller.SingleIO(values, 5000.0, out timedOut);

			if (timedOut) throw new TimeoutException();
		}

		protected override void SetNextScanData(
			object buffer,
			out bool timedOut,
			out bool underRun,
			out long numberOfSamplesWritten)
		{
			// Expects the buffer as uint[,], waits 10000, and passes the timeout, underrun and
			// written-count results straight back to the caller.
			Controller.SetNextScanData(
				(uint[,])buffer,
				10000.0,
				out timedOut,
				out underRun,
				out numberOfSamplesWritten);
		}

		protected override OutputBufferFactory CreateBufferFactory(
			IDictionary<IHalChannel, IOutputSignal> signals,
			int capacity,
			float scanRate,
			int bufferSize)
		{
			return new DoBufferFactory(DigitalChannelGroup, signals, capacity, scanRate, bufferSize);
		}
	}
}
