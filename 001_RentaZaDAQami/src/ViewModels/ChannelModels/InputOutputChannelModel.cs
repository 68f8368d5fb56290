/*
 * Serves as the base for channels whose hardware channel can be set to input or output. Direction
 * and the supported directions are read from and written to that hardware channel. When
 * PreviousDirection is Input, the acquisition start and end times come from the base class.
 * Otherwise they come from the channel group's output times. Derived classes supply the output
 * signal list, the selected signal and the command that sets the signal type.
 */
using System;
using System.Collections.Generic;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.ViewModels.DeviceModels;
using RentaZa.DAQami.ViewModels.ChannelModels.OutputSignals;
using RentaZa.DAQami.Service;
using System.Windows.Input;
using System.Windows.Media;
using MelvaVik;
using RentaZa.DAQami.Helpers;
using NationalInstruments;
using System.Linq.Expressions;

namespace RentaZa.DAQami.ViewModels.ChannelModels
{
    public abstract class InputOutputChannelModel : InputChannelModel, IInputChannelModel, IOutputChannelModel
    {
        #region Constructors

        public InputOutputChannelModel(DeviceModel parentDevice, 
                                        IHalInputOutputChannel halChannel,
                                        ULChannelGroup channelGroup,
                                        System.Windows.Media.SolidColorBrush color)
            : base(parentDevice, halChannel, channelGroup, color)
        {
        }

        public InputOutputChannelModel(DeserializationResult properties) : base(properties)
        {
        }

        #endregion // Constructors

        #region Abstract Properties

        public abstract ICommand SetSignalTypeCommand { get; }
        public abstract IList<OutputSignalViewModel> AvailableSignals { get; }
        public abstract OutputSignalViewModel SelectedSignal { get; set; }

        #endregion // Abstract Properties

        #region ChannelModel Overrides

        /// <summary>
        /// DateTime.MinValue and DateTime.MaxValue are not converted. They are mapped to
        /// PrecisionDateTime.MinValue and PrecisionDateTime.MaxValue, and any other time is
        /// converted with FromDateTime.
        /// </summary>
        public override PrecisionDateTime AcquisitionStartTime
        {
            get
            {
                // Every direction other than Input falls through to the group's output timing.
                if (PreviousDirection == IODirection.Input)
                {
                    return base.AcquisitionStartTime;
                }

                DateTime outputStartTime = _channelGroup.OutputStartTime;

                if (outputStartTime == DateTime.MinValue) 
                {
                    return PrecisionDateTime.MinValue;
                }
                else if (outputStartTime == DateTime.MaxValue)
                {
                    return PrecisionDateTime.MaxValue;
                }
                
                return PrecisionDateTime.FromDateTime(outputStartTime);
            }
        }

        /// <summary>
        /// The end time follows the same bound mapping as the start time, with one exception. If
        /// the end is still either bound while the channel is active and the acquisition service is
        /// Running, the current time is reported instead.
        /// </summary>
        public override PrecisionDateTime AcquisitionEndTime
        {
            get
            {
                if (PreviousDirection == IODirection.Input)
                {
                    return base.AcquisitionEndTime;
                }

                DateTime outputEndTime = _channelGroup.OutputEndTime;

                if (outputEndTime == DateTime.MinValue || outputEndTime == DateTime.MaxValue)
                {
                    // For example, if OutputEndTime is MaxValue while this active channel is
                    // running, the result is PrecisionDateTime.Now. If the same channel is idle,
                    // the result is PrecisionDateTime.MaxValue.
                    if (IsActive && App.Services.AcquisitionDataService.State == ScanStatus.Running)
                    {
                        return PrecisionDateTime.Now;
                    }
                    else if (outputEndTime == DateTime.MinValue)
                    {
                        return PrecisionDateTime.MinValue;
                    }
                    else if (outputEndTime == DateTime.MaxValue)
                    {
                        return PrecisionDateTime.MaxValue;
                    }
                }

                return PrecisionDateTime.FromDateTime(outputEndTime);
            }
        }

        /// <summary>
        /// The members below dereference this cast directly, so HalChannel must implement
        /// IHalInputOutputChannel.
        /// </summary>
        protected IHalInputOutputChannel IOChannel
        {
            get { return HalChannel as IHalInputOutputChannel; }
        }

        public override IList<IODirection> SupportedDirections
        {
            get { return IOChannel.SupportedDirections; }
        }

        public override IODirection Direction
        {
            get
            {
                return IOChannel.Direction;
            }

            set
            {
                // The hardware channel is written and the change announced only when the direction
                // actually differs.
                if (IOChannel.Direction != value)
                {
                    IOChannel.Direction = value;
                    OnPropertyChanged(() => Direction);
                }
            }
        }

        #endregion // ChannelModel Overrides


    }
}
