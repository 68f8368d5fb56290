using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.ViewModels.ChannelModels.Data;
using NationalInstruments;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace RentaZa.DAQami.ViewModels.ChannelModels
{
    /// <summary>
    /// Represents a view model for a single channel.
    /// </summary>
    public interface IChannelModel 
    {
        /// <summary>
        /// Gets the index of the device channel.
        /// </summary>
        /// <value>
        /// The index of the device channel.
        /// </value>
        int ChannelNumber { get; }

        /// <summary>
        /// Gets or sets the color associated with this channel.
        /// </summary>
        /// <value>
        /// The color.
        /// </value>
        SolidColorBrush Color { get; set; }

        /// <summary>
        /// Gets or sets the previously selected units.
        /// </summary>
        /// <value>
        /// The previous units.
        /// </value>
        UnitsItem PreviousUnits { get; set; }

        /// <summary>
        /// Gets the underlying channel being wrapped by this view model.
        /// </summary>
        /// <value>
        /// The hal channel.
        /// </value>
        IHalChannel HalChannel { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the selected measurement.
        /// </summary>
        /// <value>
        /// The type of the selected measurement.
        /// </value>
        MeasurementType SelectedMeasurementType { get; set; }

        /// <summary>
        /// Gets or sets the selected units.
        /// </summary>
        /// <value>
        /// The selected units.
        /// </value>
        UnitsItem SelectedUnits { get; set; }

        /// <summary>
        /// Gets a list of measurement types the channel supports.
        /// </summary>
        /// <value>
        /// The supported measurement types.
        /// </value>
        IList<MeasurementType> SupportedMeasurementTypes { get; }

        /// <summary>
        /// Gets a list of available units for the channel.
        /// </summary>
        /// <value>
        /// The supported units.
        /// </value>
        ReadOnlyObservableCollection<UnitsItem> SupportedUnits { get; }

        /// <summary>
        /// Gets value (of type PrecisionDateTime) indicating time at start of scanning.
        /// This value is available here for exporting to a data file (csv, xls) and also for TDMS data file
        /// </summary>
        PrecisionDateTime AcquisitionStartTime { get; }

        /// <summary>
        /// Gets value (of type PrecisionDateTime) indicating time at end of scanning.
        /// This value is available here for exporting to a data file (csv, xls) and also for TDMS data file
        /// </summary>
        PrecisionDateTime AcquisitionEndTime { get; }
    }
}
