using RentaZa.DAQami.ViewModels.ChannelModels.OutputSignals;
using System.Collections.Generic;
using System.Windows.Input;

namespace RentaZa.DAQami.ViewModels.ChannelModels
{
    /// <summary>
    /// Represents a view model for a single analog output channel.
    /// </summary>
    /// <seealso cref="IChannelModel" />
    public interface IOutputChannelModel : IChannelModel {
        /// <summary>
        /// Gets a command object which sets the output signal.
        /// </summary>
        /// <value>
        /// The set signal type command.
        /// </value>
        ICommand SetSignalTypeCommand { get; }

        /// <summary>
        /// Gets a view model representing the available output signals.
        /// </summary>
        /// <value>
        /// The available signals.
        /// </value>
        IList<OutputSignalViewModel> AvailableSignals { get; }

        /// <summary>
        /// Gets or sets the selected signal.
        /// </summary>
        /// <value>
        /// The type of the signal.
        /// </value>
        OutputSignalViewModel SelectedSignal { get; set; }
    }
}
