/*
 * Backs a dialog offering automatic or manual creation of a new configuration. Both commands can
 * run only while the acquisition service is idle and no creation is in progress, and they are
 * re-evaluated whenever the acquisition state changes or CreatingConfig flips. Each command sets
 * CreatingConfig, awaits ConfigManager.NewConfig with true or false as its first argument, sets
 * DialogResult to true on success and then clears the flag. At design time no handler or commands
 * are created, so AutoConfig and ManualConfig return null.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.Views;
using Telerik.Windows.Controls;
using Util=RentaZa.DAQami.Helpers.Util;

namespace RentaZa.DAQami.ViewModels
{
    public class NewConfigOptionsViewModel : ViewModel
    {
        private readonly DelegateCommand _autoConfigCommand;
        private readonly DelegateCommand _manualConfigCommand;

        public NewConfigOptionsViewModel()
        {
            if (!IsDesignTime)
            {
                // A weak subscription lets the service raise the event without holding this view
                // model alive.
                WeakEventManager<AcquisitionDataService, AcquisitionStateChangedEventArgs>.AddHandler(
                    App.Services.AcquisitionDataService, "AcquisitionStateChanged", OnAcquisitionStateChanged);

                _autoConfigCommand = new DelegateCommand(DoCreateAutoConfig, CanCreateAutoConfig);
                _manualConfigCommand = new DelegateCommand(DoCreateManualConfig, CanCreateManualConfig);
            }
        }

        private void OnAcquisitionStateChanged(object sender, AcquisitionStateChangedEventArgs e)
        {
            _autoConfigCommand.InvalidateCanExecute();
            _manualConfigCommand.InvalidateCanExecute();
        }

        private async void DoCreateAutoConfig(object parameter)
        {
            // Raising the flag before the await disables both commands while the configuration is
            // being created, so a second click cannot start another.
            CreatingConfig = true;
            var result = await App.Services.ConfigManager.NewConfig(true, true);
            if (result)
                DialogResult = true;
            // Cleared after either outcome, re-enabling the commands if the dialog stays open
            // after a failed creation.
            CreatingConfig = false;
        }

        private bool _creatingConfig;
        private bool CreatingConfig
        {
            get { return _creatingConfig; }
            set
            {
                if (_creatingConfig != value)
                {
                    _creatingConfig = value;
                    // CanExecute of both commands reads this flag, so they must be re-queried
                    // whenever it changes.
                    _autoConfigCommand.InvalidateCanExecute();
                    _manualConfigCommand.InvalidateCanExecute();
                }
            }
        }

        private bool CanCreateAutoConfig(object parameter)
        {
            // Example: with state Idle and no creation running this returns true; once
            // CreatingConfig is set it returns false until the await completes.
            return (!CreatingConfig && (App.Services.AcquisitionDataService.State == ScanStatus.Idle));
        }

        private async void DoCreateManualConfig(object parameter)
        {
            CreatingConfig = true;
            var result = await App.Services.ConfigManager.NewConfig(false, true);
            if (result)
                DialogResult = true;
            CreatingConfig = false;
        }

        private bool CanCreateManualConfig(object parameter)
        {
            return (!CreatingConfig && (App.Services.AcquisitionDataService.State == ScanStatus.Idle));
        }

        public ICommand AutoConfig { get { return _autoConfigCommand; }}
        public ICommand ManualConfig { get { return _manualConfigCommand; } }

        /// <summary>
        /// Private member for <see cref="DialogResult"/>.
        /// </summary>
        private bool? _dialogResult;

        /// <summary>
        /// Gets/sets whether the attached view was the result of a dialog window being confirmed.
        /// </summary>
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                if (_dialogResult != value)
                {
                    _dialogResult = value;
                    this.OnPropertyChanged(() => this.DialogResult);
                }
            }
        }
    }
}
