/*
 * Edits a display's settings in a dialog: its title, its theme and per-trace options. The
 * constructor takes the display model's name and theme and wraps each of its traces in a
 * TraceSettingsViewModel, so edits stay in this view model until the save command writes them
 * back. Saving copies the title and theme to the model, lets each trace save its own settings,
 * removes traces marked for removal and sets DialogResult to true. Grid selection changes reach
 * the trace grid's multi-select layer through SelectedChannelsChanged.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using System.Windows.Media;
using LocalizationResources = RentaZa.DAQami.LocalizedResources.LocalizedLabels;
using System.Linq;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.Helpers;
using System.Linq.Expressions;
using Telerik.Windows.Controls;

namespace RentaZa.DAQami.ViewModels.Displays.Settings
{
    /// <summary>
    /// Base view model for the displays settings property view.
    /// </summary>
    public class SettingsViewModel : ViewModel
    {
        DelegateCommand _saveSettingsCommand;        

        #region fields

        /// <summary>
        /// Source of the lists exposed by Themes and Swatches.
        /// </summary>
        private readonly DisplaySettingsResources _resources = new DisplaySettingsResources();
        private string _displayTitle;
        private DisplayModel _displayModel;
        /// <summary>
        /// Built once in the constructor from the display's traces at that moment. Traces added to
        /// or removed from the model later are not reflected here, including those removed on save.
        /// </summary>
        private readonly ReadOnlyObservableCollection<TraceSettingsViewModel> _tracesAsReadOnly;
        private DisplayTheme _selectedTheme;
        private MultiSelectGridViewModel _tracesGridViewModel;
        private bool? _dialogResult;
		
        #endregion fields

        #region constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public SettingsViewModel(DisplayModel displayModel)
        {
            _displayModel = displayModel;
            // The save command is created without a CanExecute check, so it is always enabled.
            _saveSettingsCommand = new DelegateCommand(OnSaveSettings);
            SelectedTheme = displayModel.DisplayTheme;
            DisplayTitle = displayModel.Name;

            // create view model layer for managing traces grid
            _tracesGridViewModel = new MultiSelectGridViewModel();
            // Registers the Color and Remove columns of TraceSettingsViewModel with the
            // multi-select grid layer.
            _tracesGridViewModel.AddColumnProperty<TraceSettingsViewModel>("Color");
            _tracesGridViewModel.AddColumnProperty<TraceSettingsViewModel>("Remove");

            ObservableCollection<TraceSettingsViewModel> traces = new ObservableCollection<TraceSettingsViewModel>();
            foreach (var trace in displayModel.Traces)
            {
                traces.Add(new TraceSettingsViewModel(trace));
            }
            _tracesAsReadOnly = new ReadOnlyObservableCollection<TraceSettingsViewModel>(traces);
        }

        #endregion constructors

        #region properties

        public ICommand SaveSettingsCommand { get { return _saveSettingsCommand; } }
        protected virtual void OnSaveSettings(object param)
        {
            _displayModel.Name = DisplayTitle;
            _displayModel.DisplayTheme = SelectedTheme;

            // Each trace saves its settings before any removal. A trace with Remove set is then
            // taken out of the display model by its ChannelModel, while its wrapper stays in
            // Traces.
            foreach (var trace in Traces)
            {
                trace.SaveSettings();
                if (trace.Remove)
                {
                    _displayModel.RemoveTrace(trace.ChannelModel);
                }
            }
            // A true DialogResult marks a completed save. The setter notifies only on change, so a
            // second save leaves it at true without another notification.
            DialogResult = true;
        }

        /// <summary>
        /// Gets read-only collection of channels.
        /// </summary>
        public ReadOnlyObservableCollection<TraceSettingsViewModel> Traces
        {
            get { return _tracesAsReadOnly; }
        }

        /// <summary>
        /// Gets list of available display themes.
        /// </summary>
        public List<DisplayTheme> Themes
        {
            get { return _resources.Themes; }
        }

        /// <summary>
        /// Gets list of color swatches to use in GUI.
        /// </summary>
        public List<SolidColorBrush> Swatches
        {
            get { return _resources.Swatches; }
        }

        public MultiSelectGridViewModel TracesGridViewModel
        {
            get
            {
                return _tracesGridViewModel;
            }
        }

        public DisplayTheme SelectedTheme
        {
            get { return _selectedTheme; }
            set
            {
                // Compares by reference, so assigning a different theme instance that looks equal
                // still counts as a change and notifies.
                if (ReferenceEquals(_selectedTheme, value) == false)
                {
                    _selectedTheme = value;
                    OnPropertyChanged<DisplayTheme>(() => SelectedTheme);
                }
            }
        }
        public string DisplayTitle
        {
            get { return _displayTitle; }
            set
            {
                if (_displayTitle != value) 
                {
                    _displayTitle = value;
                    OnPropertyChanged<string>(() => DisplayTitle);
                }
            }
        }
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                var field = _dialogResult;

                if (field != value)
                {
                    _dialogResult = value;
                    OnPropertyChanged(() => DialogResult);
                }
            }
        }
        #endregion properties

        #region public methods
        /// <summary>
        /// Notification that the selection of channels to be contained in display has changed.
        /// </summary>
        /// <param name="addedChannels">Selected traces to add.</param>
        /// <param name="removedChannels">Selected traces to remove.</param>
        /// <param name="viewModel">The view model raising the notification.</param>
        public void SelectedChannelsChanged(
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")] IEnumerable addedChannels,
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")] IEnumerable removedChannels, object viewModel)
        {
            // Cast is deferred, so an item that is not a TraceSettingsViewModel fails with
            // InvalidCastException only when the grid layer enumerates the sequence. A null
            // collection fails here with ArgumentNullException.
            var addTraces = addedChannels.Cast<TraceSettingsViewModel>();
            var removeTraces = removedChannels.Cast<TraceSettingsViewModel>();

            _tracesGridViewModel.SelectedItemsChanged(addTraces, removeTraces);
        }       
        #endregion public methods
    }
}
