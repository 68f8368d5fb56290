/*
 * Base for input channel view models that fill a ChannelDataBase from two sources: live
 * acquisition packets from the hardware channel, and packets replayed from history files. Live
 * packets are received only while the channel is active. A packet with StartIndex 0 resets the
 * store using the channel group's start time and actual scan rate. File packets for this channel
 * reset the store on the first packet and are stored only while the channel is active. The
 * DataCleared and DataAdded hooks let subclasses follow each change to the store. Arming clears
 * the store, and going idle stops adding.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.ViewModels.ChannelModels.Data;
using RentaZa.DAQami.ViewModels.DeviceModels;
using MelvaVik;
using NationalInstruments;
using RentaZa.DAQami.Hal;

namespace RentaZa.DAQami.ViewModels.ChannelModels
{
	public abstract class InputChannelModel : ChannelModel, IInputChannelModel
	{
		protected ChannelDataBase _data;

		public InputChannelModel(DeviceModel parentDevice, IHalInputChannel halChannel, ULChannelGroup channelGroup, SolidColorBrush color)
			: base(parentDevice, halChannel, channelGroup, color)
		{
			Init();
		}

		public InputChannelModel(DeserializationResult properties)
			: base(properties)
		{
			Init();
		}

		/// <summary>
		/// The subscription to the history service is weak, and Dispose removes it.
		/// </summary>
		private void Init()
		{
			WeakEventHandlers.AddWeakFileLoadProgressChangedHandler(App.Services.HistoryDataService, OnFileLoadProgressChanged);
		}

		public override PrecisionDateTime AcquisitionStartTime
		{
			get { return _data.StartTime; }
		}

		public override PrecisionDateTime AcquisitionEndTime
		{
			get { return _data.EndTime; }
		}


		private IHalInputChannel HalInputChannel
		{
			get { return (IHalInputChannel)_halChannel; }
		}

		public override bool IsActive
		{
			get { return base.IsActive; }
			// The handler is attached or detached only on a real change, so it is never added
			// twice.
			set
			{
				if (base.IsActive != value)
				{
					base.IsActive = value;
					if (value)
					{
						HalInputChannel.NewDataAvailable += OnNewDataAvailable;
					}
					else
					{
						HalInputChannel.NewDataAvailable -= OnNewDataAvailable;
					}
				}
			}
		}

		public ChannelDataBase Data
		{
			get { return _data; }
		}

		/// <summary>
		/// Packets are matched to this channel by comparing against the hardware channel reference.
		/// An inactive channel still clears its store on the first packet but stores no data.
		/// </summary>
		protected virtual void OnFileLoadProgressChanged(object sender, FileLoadProgressChangedEventArgs e)
		{
			if (e.Channel == _halChannel)
			{
				if (e.IsFirstPacket)
				{
					if (this.IsActive)
					{
						_data.Reset(new PrecisionDateTime(e.StartTime), e.ScanRate, e.IsIrregularTiming, e.StartIndex);
						_data.StartAddingData();
					}
					else
					{
						_data.Clear();
					}

					DataCleared();
				}
				if (this.IsActive)
				{
					if (e.IsIrregularTiming)
					{
						_data.AddData(e.Data, e.TimeStamps);
						DataAdded(e.Data, e.TimeStamps);
					}
					else
					{
						_data.AddData(e.Data);
						DataAdded(e.Data);
					}
				}
			}
		}

		protected override void OnFileLoadComplete(object sender, EventArgs e)
		{
			base.OnFileLoadComplete(sender, e);
			_data.StopAddingData();
		}
		
		protected virtual void DataCleared()
		{
		}
		
		protected virtual void DataAdded(IList<double> data)
		{
		}
		
		protected virtual void DataAdded(IList<double> data, IList<double> timeStamps)
		{
		}

		/// <summary>
		/// StartIndex 0 marks a new acquisition: the store is reset with offset 0 and the hooks are
		/// told before the packet is added.
		/// </summary>
		private void OnNewDataAvailable(object sender, NewDataAvailableEventArgs args)
		{
			if (Direction == IODirection.Input)
			{
				bool isTimed = args.IsIrregularTiming;
				if (args.StartIndex == 0)
				{
					_data.Reset(new PrecisionDateTime(_channelGroup.InputStartTime), _channelGroup.ActualInputScanRate.Value, isTimed, 0);
					
					DataCleared();
				
					_data.StartAddingData();
				}
				if (isTimed)
				{
					_data.AddData(args.NewData, args.TimeStamps);
					DataAdded(args.NewData, args.TimeStamps);
				}
				else
				{
					_data.AddData(args.NewData);
					DataAdded(args.NewData);
				}
			}
		}

		protected override void OnAcquisitionStateChanged(object sender, AcquisitionStateChangedEventArgs e)
		{
			base.OnAcquisitionStateChanged(sender, e);
			switch (e.NewState)
			{
				case ScanStatus.Idle:
					if (this.IsActive)
					{
						_data.StopAddingData();
					}
					break;
			}
			// Armed clears the store whether or not the channel is active, before the next run's
			// packets arrive.
			if (e.NewState == ScanStatus.Armed)
			{
				_data.Clear();
				DataCleared();
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				HalInputChannel.NewDataAvailable -= OnNewDataAvailable;
				WeakEventHandlers.RemoveWeakFileLoadProgressChangedHandler(App.Services.HistoryDataService, OnFileLoadProgressChanged);

				_data.Clear();

				DataCleared();

			}
		}

		/// <summary>
		/// Only Input is offered; the Direction setter rejects any other value with
		/// InvalidOperationException.
		/// </summary>
		private static readonly IList<IODirection> SUPPORTED_DIRECTIONS = new IODirection[] { IODirection.Input };

		public override IList<IODirection> SupportedDirections
		{
			get { return SUPPORTED_DIRECTIONS; }
		}

		#region IHalIOChannelProvider Members

		public override IODirection Direction
		{
			get
			{
				return IODirection.Input;
			}
			set
			{
				if (value != IODirection.Input)
				{
					throw new InvalidOperationException("Only input supported on this channel type");
				}
			}
		}

		#endregion
	}
}
