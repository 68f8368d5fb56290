/*
 * Opens the export options dialog. The command is enabled only while acquisition is idle and at
 * least one active input channel holds samples. That condition depends on devices, channels,
 * loaded history files and configuration, so a change from any of those sources re-raises
 * CanExecuteChanged through weak handlers. Executing reads an optional range from the parameter
 * and passes it to the dialog's view model, and no dialog is shown while features are locked.
 */
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.DataExport;
using RentaZa.DAQami.Views;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace RentaZa.DAQami.Commands
{
    public class OpenExportWindowCommand : AcqIdleCommand
    {
        private MultiDeviceHelper _multiDeviceHelper;
        public OpenExportWindowCommand()
        {
            _multiDeviceHelper = new MultiDeviceHelper();

            CollectionChangedEventManager.AddHandler(
                App.Services.DeviceManager.ConfiguredDevices, OnConfiguredDevicesChanged);
            // Channel activation changes can make data appear or disappear without any device
            // being added or removed.
            _multiDeviceHelper.AddWeakActiveChannelsChangedHandler(OnActiveChannelsChanged);

            WeakEventHandlers.AddWeakFileInfoChangedHandler(App.Services.HistoryDataService, OnFileInfoChanged);
            WeakEventHandlers.AddWeakFileLoadCompleteHandler(App.Services.HistoryDataService, OnFileLoaded);
            WeakEventHandlers.AddWeakConfigChangedHandler(App.Services.ConfigManager, OnConfigChanged);
        }
        private void OnConfigChanged(object sender, ConfigChangedEventArgs e)
        {
            this.FireCanExecuteChangedEvent();
        }

        private void OnFileLoaded(object sender, EventArgs e)
        {
            this.FireCanExecuteChangedEvent();
        }

        private void OnFileInfoChanged(object sender, FileInfoChangedEventArgs e)
        {
            this.FireCanExecuteChangedEvent();
        }

        private void OnConfiguredDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            FireCanExecuteChangedEvent();
        }

        private void OnActiveChannelsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            FireCanExecuteChangedEvent();
        }
  

        protected override Task<object> DoExecuteAsync(object parameter)
        {
            // Stays null when features are locked, so the caller gets no dialog result.
            bool? result = null;
            if (App.Services.Licensing.FeaturesUnlocked)
            {
                // Infinite bounds stand for an unbounded export when the parameter is not a range;
                // a Range of 2.0 to 5.0 gives rangeMin 2.0 and rangeMax 5.0.
                double rangeMin = double.NegativeInfinity,
                       rangeMax = double.PositiveInfinity;
                // The range is read on the UI thread at Send priority, and the lambda writes the
                // captured locals that the view model is built from.
                Util.InvokeOnUIThread(() =>
                {
                    if (parameter is NationalInstruments.Controls.Range<double>)
                    {
                        var range = (NationalInstruments.Controls.Range<double>)parameter;
                        rangeMin = range.Minimum;
                        rangeMax = range.Maximum;
                    }
                }, DispatcherPriority.Send);

                ExportOptionsWindowViewModel viewModel = new ExportOptionsWindowViewModel(rangeMin, rangeMax);
                result = DialogManager.ShowDialog<ExportOptionsWindow>(Application.Current.MainWindow.DataContext, viewModel);
            }
            return Task.FromResult<object>(result);
        }

        public override bool CanExecute(object parameter)
        {
            if (base.CanExecute(parameter))
            {
                // check for an active input channel that holds data
                var cd = App.Services.DeviceManager.ConfiguredDevices.ToArray();

                foreach (var device in cd)
                {
                    foreach (var ch in device.ActiveChannels)
                    {
                        // Output channels and input channels with empty Data are skipped.
                        if (ch is IInputChannelModel && (ch as IInputChannelModel).Data.Count > 0)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
