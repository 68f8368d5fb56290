using System;
using System.Collections.Generic;
using MelvaVik;
using RentaZa.DAQami.Hal.Enums;

namespace RentaZa.DAQami.Hal.Channels
{
    /// <summary>
	/// Defines a channel
    /// </summary>
	public interface IHalChannel : IGalsarenSerializable
    {
        /// <summary>
        /// Occurs when the value of the IsActive property changes
        /// </summary>
        event EventHandler<IsActiveChangedEventArgs> IsActiveChanged;

        /// <summary>
        /// Gets the channel number as defined by the plugin
        /// </summary>
        Int32 ChannelNumber { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this channel is active
        /// </summary>
        Boolean IsActive { get; set; }

        /// <summary>
        /// Gets or sets the name defined for this channel
        /// </summary>
        String Name { get; set; }

        /// <summary>
        /// Gets or sets the MeasurementType for this channel from the MeasurementType Enumeration
        /// </summary>
        MeasurementType SelectedMeasurementType { get; set; }

        /// <summary>
        /// Returns a list of supported MeasurementTypes
        /// </summary>
        IList<MeasurementType> SupportedMeasurementTypes { get; }

        /// <summary>
        /// Gets or sets a value representing the units for this channel
        /// </summary>
        Units SelectedUnits { get; set; }

        /// <summary>
        /// Returns a list of supported units
        /// </summary>
        IList<Units> SupportedUnits { get; }

        /// <summary>
        /// Gets or sets the Intercept property of the custom slope/intercept formula.
        /// </summary>
        Double CustomIntercept { get; set; }

        /// <summary>
        /// Gets or sets the Slope property of the custom slope/intercept formula.
        /// </summary>
        Double CustomSlope { get; set; }

        /// <summary>
        /// Gets or sets the units label when Units is set to Custom.
        /// </summary>
        String CustomUnitsLabel { get; set; }
    }
}
