using System.Collections.Generic;
using System.Windows.Input;
using Telerik.Windows.Controls;
using RentaZa.DAQami.ViewModels.DeviceInfoModels;
using RentaZa.DAQami.ViewModels.DeviceModels;

namespace RentaZa.DAQami.ViewModels
{
    /// <summary>
    /// Represents the view model for the dialog that prompts the user to select from 
    /// a list of available replacement devices when the a configuration file is loaded
    /// and there are one or more missing devices. 
    /// </summary>
    public class ReplaceDeviceDialogViewModel : ViewModel
    {
        #region Data
        DeviceModel _missingDevice;
        IList<DeviceInfoModel> _availableReplacements;
        DeviceInfoModel _selectedReplacement;
        bool? _dialogResult;

        DelegateCommand _okButtonCommand;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ReplaceDeviceDialogViewModel"/> class.
        /// </summary>
        /// <param name="missingDevice">The missing device.</param>
        /// <param name="availableReplacements">The available replacements.</param>
        public ReplaceDeviceDialogViewModel(DeviceModel missingDevice, IList<DeviceInfoModel> availableReplacements)
        {
            _missingDevice = missingDevice;
            _availableReplacements = availableReplacements;

            // With an empty list nothing is preselected, so the OK command stays disabled until a
            // selection is made.
            if(availableReplacements.Count > 0)
            {
                _selectedReplacement = availableReplacements[0];
            }
            
            // The command's enabled state depends on SelectedReplacement; whatever changes the
            // selection must call InvalidateCanExecute or the button keeps its old state.
            _okButtonCommand = new DelegateCommand(DoOkButtonCommand, CanDoOkButtonCommand);
        }
        #endregion

        #region Private Methods
        bool CanDoOkButtonCommand(object obj)
        {
            return (SelectedReplacement != null);
        }

        void DoOkButtonCommand(object obj)
        {
            // The view closes the dialog when this becomes true; the chosen device is read from
            // SelectedReplacement.
            DialogResult = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the ok button command.
        /// </summary>
        public ICommand OkButtonCommand
        {
            get { return _okButtonCommand; }
        }

        /// <summary>
        /// Gets or sets the missing device.
        /// </summary>
        public DeviceModel MissingDevice
        {
            get
            {
                return _missingDevice;
            }

            set
            {
                if (_missingDevice != value)
                {
                    _missingDevice = value;
                    OnPropertyChanged("MissingDevice");
                }
            }
        }

        /// <summary>
        /// Gets or sets the available replacements.
        /// </summary>
        public IList<DeviceInfoModel> AvailableReplacements
        {
            get
            {
                return _availableReplacements;
            }

            set
            {
                // Replacing the list does not reset SelectedReplacement, which may then refer to
                // an item no longer in the list.
                if (_availableReplacements != value)
                {
                    _availableReplacements = value;
                    OnPropertyChanged("AvailableReplacements");
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected replacement.
        /// </summary>
        public DeviceInfoModel SelectedReplacement
        {
            get
            {
                return _selectedReplacement;
            }

            set
            {
                if (_selectedReplacement != value)
                {
                    _selectedReplacement = value;
                    OnPropertyChanged("SelectedReplacement");
                    // Re-evaluates CanDoOkButtonCommand so the OK button follows the new
                    // selection, including becoming disabled when it is cleared to null.
                    _okButtonCommand.InvalidateCanExecute();
                }
            }
        }

        /// <summary>
        /// Gets or sets the dialog result.
        /// </summary>
        public bool? DialogResult
        {
            get
            {
                return _dialogResult;
            }

            set
            {
                if (_dialogResult != value)
                {
                    _dialogResult = value;
                    OnPropertyChanged("DialogResult");
                }
            }
        }
        #endregion
    }
}
