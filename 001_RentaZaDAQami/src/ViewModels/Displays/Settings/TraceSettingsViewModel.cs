using System.Windows.Media;
using RentaZa.DAQami.ViewModels.ChannelModels;


namespace RentaZa.DAQami.ViewModels.Displays.Settings
{
    /// <summary>
    /// Represents the view model for an individual <see cref="TraceViewModel"/> within a
    /// <see cref="PlotSettingsViewModel"/>. Used to configure all of the settings for a single
    /// <see cref="ChannelModel"/> within the plot.
    /// </summary>
    public class TraceSettingsViewModel : ViewModel
    {
        #region Data

        private string _name;
        private ChannelModel _cm;
        private SolidColorBrush _color;
        /// <summary>
        /// This view model only records the flag; removing the trace is left to whatever reads it.
        /// </summary>
        private bool _remove;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TraceSettingsViewModel"/> class.
        /// </summary>
        /// <param name="cm">The <see cref="ChannelModel"/> that this instance will be representing.</param>
        public TraceSettingsViewModel(ChannelModel cm)
        {
            // Name and color are copied, so edits stay here until SaveSettings; discarding this
            // object leaves the channel as it was.
            _cm = cm;
            Name = cm.Name;
            Color = cm.Color;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the name of the <see cref="ChannelModel"/>.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(() => this.Name);
                }
            }
        }

        /// <summary>
        /// Gets or sets the color that will be used to display the channel on the plot.
        /// </summary>
        public SolidColorBrush Color
        {
            get
            {
                return _color;
            }
            set
            {
                // Reference comparison: a new brush of the same color still counts as a change.
                if (_color != value)
                {
                    _color = value;
                    OnPropertyChanged(() => this.Color);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the channel should be removed from the plot.
        /// </summary>
        public bool Remove
        {
            get
            {
                return _remove;
            }
            set
            {
                if (_remove != value)
                {
                    _remove = value;
                    OnPropertyChanged(() => Remove);
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Transfers the cached settings from the instance into the underlying
        /// <see cref="ChannelModel"/> that the instance represents.
        /// </summary>
        public void SaveSettings()
        {
            _cm.Name = this.Name;
            // The channel gets the same brush instance held here, not a copy.
            _cm.Color = this.Color;
        }

        /// <summary>
        /// Gets the underlying <see cref="ChannelModel"/> that this instance represents.
        /// </summary>
        public ChannelModel ChannelModel
        {
            get
            {
                return _cm;
            }
        }

        #endregion
    }
}
