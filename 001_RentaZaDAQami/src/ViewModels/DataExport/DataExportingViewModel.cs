/*
 * Base view model for export dialogs: a subclass supplies the settings through GetCurrentOptions,
 * and the Export command checks them, runs a CSV export through the main window's busy queue and
 * reports the outcome. The command disables itself while it runs. Once the exporter's preparation
 * succeeds, it sets DialogResult to true on the UI thread, before the data itself is written.
 * After a successful export, the export location and then the format settings are saved to
 * preferences and a completion message is shown. Any exception is shown in an error dialog and the
 * command's result is false.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using RentaZa.DAQami.Commands;
using RentaZa.DAQami.Controls;
using RentaZa.DAQami.DataExporters;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Service.Preferences;

namespace RentaZa.DAQami.ViewModels.DataExport
{
    public abstract class DataExportingViewModel : ViewModel
    {
        /// <summary>
        /// Created once in the constructor with this instance, so every execution reads options and
        /// paths from the same view model.
        /// </summary>
        private readonly ExportCommand _exportCommand;
        private bool? _dialogResult;
        private string _exportPath;

        public DataExportingViewModel(string exportPath)
        {
            ExportPath = exportPath;
            _exportCommand = new ExportCommand(this);
        }

        /// <summary>
        /// Called once per execution, before validation, so the check, the export and the saved
        /// preferences all use the same snapshot even if the dialog changes afterwards.
        /// </summary>
        protected abstract ExportOptions GetCurrentOptions();

        public ICommand Export
        {
            get { return _exportCommand; }
        }

        private class ExportCommand : AsyncCommand
        {
            private readonly DataExportingViewModel _exportWindowViewModel;
            private bool _executing;

            public ExportCommand(DataExportingViewModel exportWindowViewModel)
            {
                _exportWindowViewModel = exportWindowViewModel;
            }

            public override bool CanExecute(object parameter)
            {
                // While an export is running the command reports false, which stops a bound button
                // from starting a second export at the same time.
                return !Executing;
            }

            public bool Executing
            {
                get
                {
                    return _executing;
                }
                set
                {
                    // CanExecuteChanged is raised only on a real change, so bound controls
                    // re-query just when the flag flips.
                    if (_executing != value)
                    {
                        _executing = value;
                        FireCanExecuteChangedEvent();
                    }
                }
            }

            protected override async Task<object> DoExecuteAsync(object parameter)
            {
                Executing = true;
                var success = false;
                var options = _exportWindowViewModel.GetCurrentOptions();
                try
                {
                    if (!_exportWindowViewModel.CheckOptions(options))
                    {
                        return false;
                    }

                    // The awaited bool is whatever the lambda returns: false if preparation or
                    // writing fails, true only after the data is written and the location is
                    // saved.
                    success = await MainWindowViewModel.BusyQueue.StartOperationAsync(LocalizedBusyReasons.ExportingData,
                        (progress, cancelToken) =>
                        {
                            var exporter = new CSVDataExporter(_exportWindowViewModel.ExportPath, options);

                            // PrepExport should finish quickly, but other than that, the UI thread should not do more work than necessary
                            if (!exporter.PrepExport()) return false;

                            // The dialog can be closed, now that we know PrepExport has succeeded, and the cancel button will no longer be present
                            Util.InvokeOnUIThread(() =>
                            {
                                // Send priority puts this ahead of other queued dispatcher work,
                                // so the dialog closes before the long ExportData call begins.
                                _exportWindowViewModel.DialogResult = true;
                            }, System.Windows.Threading.DispatcherPriority.Send);

                            if (!exporter.ExportData(progress, cancelToken)) return false;

                            // The location is stored only after ExportData succeeds; the format
                            // preferences are saved later, in OnSuccessfulExport.
                            App.Services.Preferences.ExportLocation.Value = _exportWindowViewModel.ExportPath;

                            return true;
                        });
                }
                catch (NoDataAvailableException)
                {
                    // This handler must come before the general Exception handler, which would
                    // otherwise catch the no-data case with the generic message.
                    ErrorDialog.Show(LocalizedErrorMessages.Error_DataNotLoaded);
                }
                catch (Exception ex)
                {
                    ErrorDialog.Show(LocalizedErrorMessages.Error_ExportException + @" " + ex.Message);
                }
                finally
                {
                    // Reset in finally, so the command is enabled again after an exception or
                    // after the early return for invalid options.
                    Executing = false;
                }

                // success is still false if validation failed, either exporter step returned
                // false, or an exception was caught.
                if (success)
                {
                    DAQamiMessageBox.Show(LocalizedDataExport.ExportCompletedSuccessfully, @"DAQami", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    _exportWindowViewModel.OnSuccessfulExport(options);
                    return true;
                }

                return false;
            }

            protected MainWindowViewModel MainWindowViewModel
            {
                // Looked up on each access; the as cast gives null if the main window's
                // DataContext is some other type.
                get { return System.Windows.Application.Current.MainWindow.DataContext as MainWindowViewModel; }
            }
        }

        public string ExportPath
        {
            get { return _exportPath; }
            set
            {
                if (_exportPath != value)
                {
                    _exportPath = value;
                    OnPropertyChanged("ExportPath");
                }
            }
        }

        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                if (_dialogResult != value)
                {
                    _dialogResult = value;
                    OnPropertyChanged("DialogResult");
                }
            }
        }

        /// <summary>
        /// Example: LimitRange true with start 5.0 and end 5.0 is rejected, because equal times
        /// also fail the check. When LimitRange is false the times are not compared at all.
        /// </summary>
        protected bool CheckOptions(ExportOptions options)
        {
            // There are some conditions when we want don't want to export data.
            // For example, if min export limit exceeds the max export limit.
            if (options.LimitRange && options.RelativeStartTime >= options.RelativeEndTime)
            {
                DAQamiMessageBox.Show(LocalizedErrorMessages.Error_ExportRangeMinExceedsMax, LocalizedErrorMessages.Error,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the five format settings are stored here; the time range is not stored in
        /// preferences.
        /// </summary>
        protected void OnSuccessfulExport(ExportOptions options)
        {
            // save settings after the dialog has been accepted
            PreferencesService preferences = App.Services.Preferences;
            preferences.ExportPrecision.Value = options.Precision;
            preferences.ExportUseRelativeTime.Value = options.UseRelativeTime;
            preferences.ExportSeparator.Value = options.Separator;
            preferences.ExportDecimalSeparator.Value = options.DecimalFormat;
            preferences.ExportDoubleQuotesAroundValues.Value = options.DoubleQuotesAroundValues;
        }
    }
}
