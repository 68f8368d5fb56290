using MelvaVik;
using System;
using System.Collections.Generic;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;

namespace RentaZa.DAQami.Hal
{
    /// <summary>
    /// Provides properties and methods for channel groups.
    /// </summary>
    public interface IHalChannelGroup : IReadOnlyList<IHalChannel>, IGalsarenSerializable
    {
        /// <summary>
        /// <para>
        /// Gets/sets the actual input scan rate in Hz for this channel group.
        /// If the actual input scan rate is unknown (e.g. the AnalogTriggerGroup), the value
        /// will be null.
        /// </para>
        /// <para>
        /// By default, MinInputScanRate = ActualInputScanRate = RequestedInputScanRate.
        /// </para>
        /// </summary>
        Nullable<Double> ActualInputScanRate { get; set; }

        /// <summary>
        /// Gets the ChannelGroupType of this IHalChannelGroup
        /// </summary>
        ChannelGroupType GroupType { get; }

        /// <summary>
        /// <para>
        /// Gets the maximum input scan rate in Hz for the channel group.
        /// </para>
        /// 
        /// <para>
        /// Some devices define max input scan rate as a range of possible scan rates.
        /// In this case MaxInputScanRate = MinInputScanRate.  The user shall set the
        /// RequestedInputScanRate and the driver will determine the closest supported
        /// ActualInputScanRate when the acquisition runs and fire an event to update the
        /// ActualInputScanRate.
        /// </para>
        /// </summary>
        Double MaxInputScanRate { get; }

        /// <summary>
        /// <para>
        /// Gets the minimum input scan rate in Hz for the channel group.
        /// </para>
        /// </summary>
        Double MinInputScanRate { get; }

        /// <summary>
        /// <para>
        /// Gets/sets the user defined input scan rate in Hz.  This is the input scan rate
        /// that the user desires, not necessarily the actual scan rate being used.  They are
        /// different because some devices support discrete input scan rates, so the driver
        /// must pick the supported input scan rate that is closest to this value.
        /// </para>
        /// 
        /// <para>
        /// RequestedInputScanRate starts by default at MinInputScanRate and can only be set
        /// when a user selects the IHalDevice and IHalChannel objects in the UI.
        /// </para>
        /// 
        /// </summary>
        Double RequestedInputScanRate { get; set; }

        /// <summary>
        /// Gets or sets the InputStartTime of the channel group. This value represents
        /// the system time when the input (acquisition) started.
        /// </summary>
        DateTime InputStartTime { get; set; }

        /// <summary>
        /// Gets or sets the InputEndTime of the channel group. This value represents
        /// the system time when the input (acquisition) ended.
        /// </summary>
        DateTime InputEndTime { get; set; }

        /// <summary>
        /// Gets or sets the OutputStartTime of the channel group. This value represents
        /// the system time when the output (DAQO) started.
        /// </summary>
        DateTime OutputStartTime { get; set; }

        /// <summary>
        /// Gets or sets the OutputEndTime of the channel group. This value represents
        /// the system time when the output (DAQO) ended.
        /// </summary>
        DateTime OutputEndTime { get; set; }
    }
}
