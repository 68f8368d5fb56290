/*
 * Drives the trial reminder dialog. It reads the trial end time from the licensing service once,
 * then recomputes the remaining time at construction and on every one-second dispatcher timer
 * tick, never going below zero. The OK command sets DialogResult to true. The enter-key command
 * opens the key entry dialog and sets DialogResult to true only when that dialog returns true. The
 * purchase command launches the purchase page.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Telerik.Windows.Controls;

using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.Views.Licensing;
using RentaZa.DAQami.ViewModels.DeviceModels;


namespace RentaZa.DAQami.ViewModels.LicensingViewModels
{
    public class TrialNagViewModel: ViewModel
    {
        #region Private Fields

        private DispatcherTimer _updateTimer;
        /// <summary>
        /// Captured once in the constructor; each tick measures against this value.
        /// </summary>
        private DateTime _trialEndTime;

        private TimeSpan _remainingTrialTime;

        private ICommand _okButtonCommand;
        private ICommand _enterKeyCommand;
        private ICommand _purchaseButtonCommand;

        private bool? _dialogResult;

        #endregion


        #region Constructors...

        /// <summary>
        /// Initializes a new instance of the TrialNagViewModel class.
        /// </summary>
        public TrialNagViewModel()
        {
            _okButtonCommand = new DelegateCommand(DoOkButtonCommand);
            _enterKeyCommand = new DelegateCommand(DoEnterKeyCommand);
            _purchaseButtonCommand = new DelegateCommand(DoPurchaseCommand);

            _trialEndTime = App.Services.Licensing.TrialEndDate;

            // Computed before the timer starts, so the value is current before the first
            // one-second tick.
            UpdateRemainingTrialTime();

            _updateTimer = new DispatcherTimer();
            _updateTimer.Interval = new TimeSpan(0, 0, 1);
            // A weak subscription, so the timer's Tick event holds no strong reference to this
            // view model.
            WeakEventManager<DispatcherTimer, EventArgs>.AddHandler(_updateTimer, "Tick", OnUpdateTimerTick);

            _updateTimer.Start();
        }

        #endregion


        #region Public Commands

        public ICommand PurchaseButtonCommand
        {
            get { return _purchaseButtonCommand; }
        }

        #endregion

        #region Private Command Handlers

        private void DoPurchaseCommand(object obj)
        {
            LicensingService.LaunchPurchasePage();
        }

        private void DoEnterKeyCommand(object obj)
        {
            // Any result other than true leaves DialogResult unchanged.
            var result = DialogManager.ShowDialog<KeyEntry>(this, null);

            if(result == true)
            {
                DialogResult = true;
            }
        }

        private void DoOkButtonCommand(object obj)
        {
            DialogResult = true;
        }

        #endregion


        #region Private Event Handlers

        private void OnUpdateTimerTick(object sender, EventArgs e)
        {
            UpdateRemainingTrialTime();
        }

        #endregion


        #region Private Methods...

        /// <summary>
        /// Subtracts the local current time from the end time and clamps at zero. Example: an end
        /// of 10:00:00 and a current time of 09:58:30 give 00:01:30. Once the current time passes
        /// 10:00:00 the value stays TimeSpan.Zero, so no negative time is shown.
        /// </summary>
        private void UpdateRemainingTrialTime()
        {
            var time = _trialEndTime.Subtract(DateTime.Now);

            if (time <= TimeSpan.Zero)
            {
                RemainingTrialTime = TimeSpan.Zero;
            }
            else
            {
                RemainingTrialTime = time;
            }
        }

        #endregion


        #region Public Properties...

        public ICommand OkButtonCommand
        {
            get
            {
                return _okButtonCommand;
            }

            private set
            {
                if (_okButtonCommand != value)
                {
                    _okButtonCommand = value;

                    OnPropertyChanged("OkButtonCommand");
                }
            }
        }

        public ICommand EnterKeyCommand
        {
            get
            {
                return _enterKeyCommand;
            }

            private set
            {
                if (_enterKeyCommand != value)
                {
                    _enterKeyCommand = value;

                    OnPropertyChanged("EnterKeyCommand");
                }
            }
        }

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

                    OnPropertyChanged(() => DialogResult);
                }
            }
        }

        public TimeSpan RemainingTrialTime
        {
            get
            {
                return _remainingTrialTime;
            }

            set
            {
                // Because of the change check, listeners are notified once per tick while time
                // remains, and not at all once the value is pinned at zero.
                if (_remainingTrialTime != value)
                {
                    _remainingTrialTime = value;

                    OnPropertyChanged("RemainingTrialTime");
                }
            }
        }

        #endregion
    }
}
