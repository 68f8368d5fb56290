using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.ViewModels.StatusBar;
using RentaZa.DAQami.Views;
using Telerik.Windows.Controls;

namespace RentaZa.DAQami.ViewModels
{
    /// <summary>
    /// The main toolbar: the gear, device and display menus, the start (preview or log) and stop
    /// buttons, the button that flips between the displays and the configuration panel, and the
    /// acquisition time. The status bar view models are created here too, beside the toolbar.
    /// </summary>
    public class MainToolbarViewModel : ViewModel
    {
        /// <summary>
        /// How often the acquisition time is refreshed while a scan runs.
        /// </summary>
        private static readonly TimeSpan TIME_UPDATE_INTERVAL = TimeSpan.FromMilliseconds(200);

        private readonly GearMenuViewModel _gearMenu;
        private readonly DeviceMenuViewModel _deviceMenu;
        private readonly DisplayMenuViewModel _displayMenu;
        private readonly StatusBarViewModel _statusBar;
        private readonly OpenTcWarningViewModel _openTcWarning;
        private readonly LoggingDisabledWarningViewModel _loggingDisabledWarning;

        private readonly ICommand _startPreviewCommand;
        private readonly ICommand _startLogCommand;
        private readonly ICommand _stopCommand;
        private readonly ICommand _showConfigurationPanelCommand;
        private readonly ICommand _showDisplayTabsCommand;

        private DispatcherTimer _timeUpdateTimer;
        private bool _showConfigurationFlipButton = true;
        private ScanStatus _acquisitionState;
        private bool _isLogging;
        private double _acquisitionTime;

        public MainToolbarViewModel(HalBase hal)
        {
            _startPreviewCommand = new DelegateCommand(obj => StartAcquisition(false));
            _startLogCommand = new DelegateCommand(obj => StartAcquisition(true));
            _stopCommand = new DelegateCommand(obj => App.Services.AcquisitionDataService.StopAllAcquisitions());
            _showConfigurationPanelCommand = new DelegateCommand(obj => MainWindowViewModel.ShowConfigurationPanel());
            _showDisplayTabsCommand = new DelegateCommand(obj => MainWindowViewModel.ShowDisplayTabs());

            // In the designer no services exist, so the menus and status bar are not built.
            if (!IsDesignTime)
            {
                _gearMenu = new GearMenuViewModel(hal);
                _deviceMenu = new DeviceMenuViewModel();
                _displayMenu = new DisplayMenuViewModel();
                _statusBar = new StatusBarViewModel();
                _openTcWarning = new OpenTcWarningViewModel();
                _loggingDisabledWarning = new LoggingDisabledWarningViewModel();

                // Opening the device menu also opens the device panel.
                PropertyChangedEventManager.AddHandler(_deviceMenu, OnDeviceMenuIsOpenChanged, "IsOpen");

                AcquisitionDataService acquisitionService = App.Services.AcquisitionDataService;
                AcquisitionState = acquisitionService.State;
                IsLogging = acquisitionService.Logging;
                WeakEventManager<AcquisitionDataService, AcquisitionStateChangedEventArgs>.AddHandler(acquisitionService, "AcquisitionStateChanged", OnAcquisitionStateChanged);
                PropertyChangedEventManager.AddHandler(acquisitionService, OnLoggingChanged, "Logging");

                // A configuration is deserialized off the UI thread, so the timer is tied to the
                // UI dispatcher explicitly; a timer of that worker thread would never tick.
                _timeUpdateTimer = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher) { Interval = TIME_UPDATE_INTERVAL };
                _timeUpdateTimer.Tick += OnTimeUpdateTimerTick;
            }
        }

        #region Menus and status bar

        public GearMenuViewModel GearMenu
        {
            get { return _gearMenu; }
        }

        public DeviceMenuViewModel DeviceMenu
        {
            get { return _deviceMenu; }
        }

        public DisplayMenuViewModel DisplayMenu
        {
            get { return _displayMenu; }
        }

        public StatusBarViewModel StatusBar
        {
            get { return _statusBar; }
        }

        public OpenTcWarningViewModel OpenTcWarning
        {
            get { return _openTcWarning; }
        }

        public LoggingDisabledWarningViewModel LoggingDisabledWarning
        {
            get { return _loggingDisabledWarning; }
        }

        #endregion

        #region Commands

        public ICommand StartPreviewCommand
        {
            get { return _startPreviewCommand; }
        }

        public ICommand StartLogCommand
        {
            get { return _startLogCommand; }
        }

        public ICommand StopCommand
        {
            get { return _stopCommand; }
        }

        public ICommand ShowConfigurationPanelCommand
        {
            get { return _showConfigurationPanelCommand; }
        }

        public ICommand ShowDisplayTabsCommand
        {
            get { return _showDisplayTabsCommand; }
        }

        #endregion

        #region State

        /// <summary>
        /// True while the displays are shown (the button offers the configuration panel), false
        /// while the configuration panel is shown (the button offers the displays).
        /// </summary>
        public bool ShowConfigurationFlipButton
        {
            get { return _showConfigurationFlipButton; }
            set
            {
                if (_showConfigurationFlipButton != value)
                {
                    _showConfigurationFlipButton = value;
                    OnPropertyChanged("ShowConfigurationFlipButton");
                }
            }
        }

        public ScanStatus AcquisitionState
        {
            get { return _acquisitionState; }
            private set
            {
                if (_acquisitionState != value)
                {
                    _acquisitionState = value;
                    OnPropertyChanged("AcquisitionState");
                }
            }
        }

        public bool IsLogging
        {
            get { return _isLogging; }
            private set
            {
                if (_isLogging != value)
                {
                    _isLogging = value;
                    OnPropertyChanged("IsLogging");
                }
            }
        }

        /// <summary>
        /// Length of the current (or last) acquisition in seconds.
        /// </summary>
        public double AcquisitionTime
        {
            get { return _acquisitionTime; }
            private set
            {
                if (_acquisitionTime != value)
                {
                    _acquisitionTime = value;
                    OnPropertyChanged("AcquisitionTime");
                }
            }
        }

        #endregion

        #region Event handlers

        private async void StartAcquisition(bool logging)
        {
            // StartAllAcquisitions reports its own errors and returns once the scan has ended.
            await App.Services.AcquisitionDataService.StartAllAcquisitions(logging);
        }

        private void OnAcquisitionStateChanged(object sender, AcquisitionStateChangedEventArgs e)
        {
            Util.InvokeOnUIThread(() =>
            {
                AcquisitionState = e.NewState;
                UpdateAcquisitionTime();

                // The time runs only while a scan is active.
                if (e.NewState == ScanStatus.Idle)
                    _timeUpdateTimer.Stop();
                else
                    _timeUpdateTimer.Start();
            });
        }

        private void OnLoggingChanged(object sender, PropertyChangedEventArgs e)
        {
            Util.InvokeOnUIThread(() => IsLogging = App.Services.AcquisitionDataService.Logging);
        }

        private void OnTimeUpdateTimerTick(object sender, EventArgs e)
        {
            UpdateAcquisitionTime();
        }

        private void UpdateAcquisitionTime()
        {
            AcquisitionTime = Util.GetTotalAcquisitionTime().TotalSeconds;
        }

        private void OnDeviceMenuIsOpenChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_deviceMenu.IsOpen)
                CompositeEventAggregator.GetEvent<DeviceMenuClickedEvent>().Publish(null);
        }

        #endregion
    }
}
