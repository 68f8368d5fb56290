using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MelvaVik;
using RentaZa.DAQami.Controls;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Service;
using Telerik.Windows.Controls;

namespace RentaZa.DAQami.ViewModels.Displays
{
    /// <summary>
    /// The corresponding VM class for <see cref="DisplayPanelView"/>.
    /// </summary>
    public class DisplayPanelViewModel : ViewModel, IGalsarenSerializable
    {
        #region Serialization

        private static class SerializerKeys
        {
            public const string Header = "Header";
            public const string DisplayRows = "DisplayRows";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayPanelViewModel"/> class from a deserialized settings collection.
        /// </summary>
        /// <param name="properties">The deserialized settings collection that contains the <see cref="DisplayPanelViewModel"/> state.</param>
        public DisplayPanelViewModel(DeserializationResult properties)
            : this()
        {
            // A missing header falls back to the same default the parameterless constructor sets.
            Header = properties.TryGetValue(SerializerKeys.Header, GetDefaultHeader());

            // Restore the displays grid
            var rows = properties.TryGetValue<IList<DisplayRowViewModel>>(SerializerKeys.DisplayRows);
            // Send priority runs the rows in ahead of other queued work, so the panel is populated
            // as soon as this constructor finishes on the UI thread.
            Util.InvokeOnUIThread(() =>
                                  {
                                      // The rows come from TryGetValue with no default, so a
                                      // settings collection without a display-rows entry is
                                      // treated as having no rows.
                                      foreach (var rowViewModel in rows ?? Enumerable.Empty<DisplayRowViewModel>())
                                      {
                                          // AddDisplayRow re-points each restored row's Container
                                          // at this panel, which replaces any owner it carried
                                          // before deserialization.
                                          AddDisplayRow(rowViewModel);
                                      }
                                  }, System.Windows.Threading.DispatcherPriority.Send);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayPanelViewModel"/> class.
        /// </summary>
        public DisplayPanelViewModel()
        {
            Header = GetDefaultHeader();

            // The backing collections are created on the UI thread so that bound views receive
            // their change notifications from the dispatcher thread.
            Util.InvokeOnUIThread(() =>
                                  {
                                      _displayRows = new ObservableCollection<DisplayRowViewModel>();
                                      _displayRowsAsReadOnly = new ReadOnlyObservableCollection<DisplayRowViewModel>(_displayRows);

                                      // Initialize design-time data.
                                      if (IsDesignTime)
                                      {
                                          // Both calls insert at index 0, so the second
                                          // design-time row ends up above the first.
                                          this.AddDisplayToNewRow(0, new ScalarViewDisplayModel());
                                          this.AddDisplayToNewRow(0, new ScalarViewDisplayModel());
                                      }
                                  }, System.Windows.Threading.DispatcherPriority.Send);

            // A weak subscription lets this panel be collected even though the acquisition service
            // outlives it.
            WeakEventManager<AcquisitionDataService, AcquisitionStateChangedEventArgs>.AddHandler(App.Services.AcquisitionDataService, "AcquisitionStateChanged", OnAcquisitionStateChanged);

            _showDeviceConfigPanel = new DelegateCommand(DoShowDeviceConfigurationPanel);

            // Removal is gated on the scan state, so the command has to be re-queried whenever
            // that state changes; see OnAcquisitionStateChanged.
            _removeDisplay = new DelegateCommand(DoRemoveDisplay, CanRemoveDisplay);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayPanelViewModel"/> class with the given header.
        /// </summary>
        /// <param name="header">The header.</param>
        public DisplayPanelViewModel(string header)
            : this()
        {
            Header = header;
        }

        /// <summary>
        /// Returns a dictionary of properties that should be serialized.
        /// </summary>
        /// <returns>
        /// A Dictionary of objects that needs to be serialized, that must not be null.
        /// </returns>
        public IDictionary<string, object> GetSerializableProperties()
        {
            // The rows are copied to an array so the serializer sees a snapshot that later edits
            // to the live collection cannot change.
            return new Dictionary<string, object>
                   {
                       { SerializerKeys.Header, Header },
                       { SerializerKeys.DisplayRows, _displayRows.ToArray() }
                   };
        }
        #endregion Serialization

        #region Commands

        #region ShowDeviceConfigurationPanel
        private readonly ICommand _showDeviceConfigPanel;

        public ICommand ShowDeviceConfigurationPanel
        {
            get { return _showDeviceConfigPanel; }
        }

        private void DoShowDeviceConfigurationPanel(object parameter)
        {
            MainWindowViewModel.ShowConfigurationPanel();
        }

        #endregion ShowDeviceConfigurationPanel

        #region RemoveDisplay

        private readonly DelegateCommand _removeDisplay;

        public ICommand RemoveDisplay
        {
            get { return _removeDisplay; }
        }

        private bool CanRemoveDisplay(object parameter)
        {
            // Displays can be removed only while no scan is running.
            return App.Services.AcquisitionDataService.State == ScanStatus.Idle;
        }

        private void DoRemoveDisplay(object parameter)
        {
            // Nothing is removed unless the user confirms with Yes.
            if (MessageBoxResult.Yes == DAQamiMessageBox.Show(LocalizedDialogs.MessageRemoveDisplay,
                                                              LocalizedDialogs.TitleRemoveDisplay,
                                                              MessageBoxButton.YesNo, MessageBoxImage.Warning))
            {
                // The command parameter must be a DisplayModel; any other type makes this cast
                // throw.
                var displayModel = (DisplayModel)parameter;
                // A display that is not in any row yields null here, and the command then does
                // nothing.
                var displayRow = this.FindDisplayRow(displayModel);

                if (displayRow != null)
                {
                    displayRow.Remove(displayModel);

                    // if there are no views in the row, remove the row
                    if (displayRow.IsEmpty)
                    {
                        this.RemoveRow(displayRow);
                    }
                }
            }
        }
        #endregion RemoveDisplay

        #endregion Commands

        #region Properties

        #region DisplayRows

        private ObservableCollection<DisplayRowViewModel> _displayRows;

        private ReadOnlyObservableCollection<DisplayRowViewModel> _displayRowsAsReadOnly;

        public ReadOnlyObservableCollection<DisplayRowViewModel> DisplayRows
        {
            get { return _displayRowsAsReadOnly; }
        }
        #endregion DisplayRows

        #region Header

        private string _header;

        public string Header
        {
            get { return _header; }
            set
            {
                if (_header != value)
                {
                    _header = value;
                    OnPropertyChanged("Header");
                }
            }
        }
        #endregion Header
        private static string GetDefaultHeader()
        {
            // The default header is the localized tab name formatted with 0.
            return string.Format(LocalizedDisplayTabs.DefaultName, 0);
        }

        #endregion Properties

        #region Private Methods


        /// <summary>
        /// Callback to act on change of acquisition status.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="AcquisitionStateChangedEventArgs"/> instance containing the event data.</param>
        private void OnAcquisitionStateChanged(object sender, AcquisitionStateChangedEventArgs args)
        {
            // This makes bound controls re-evaluate CanRemoveDisplay for the new scan state.
            _removeDisplay.InvalidateCanExecute();
        }

        #endregion Private Methods

        #region Internal Methods

        /// <summary>
        /// Adds the display row.
        /// </summary>
        /// <param name="row">The row.</param>
        public void AddDisplayRow(DisplayRowViewModel row)
        {
            // Setting the Container first means the row already knows its owning panel when
            // listeners react to the Add.
            row.Container = this;
            _displayRows.Add(row);
        }

        /// <summary>
        /// Inserts the display row.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="row">The row.</param>
        public void InsertDisplayRow(int index, DisplayRowViewModel row)
        {
            row.Container = this;
            _displayRows.Insert(index, row);
        }

        /// <summary>
        /// Adds a display view into a new row
        /// </summary>
        /// <param name="rowIndex">Index of the row.</param>
        /// <param name="displayModel">The display view.</param>
        public void AddDisplayToNewRow(int rowIndex, DisplayModel displayModel)
        {
            // A new row is constructed with this panel and then given the same Container again, as
            // in the other add paths.
            var displayRow = new DisplayRowViewModel(this);
            displayRow.Insert(0, displayModel);
            displayRow.Container = this;
            _displayRows.Insert(rowIndex, displayRow);
        }

        /// <summary>
        /// Adds a display view into the specified row
        /// </summary>
        /// <param name="rowIndex">Index of the row.</param>
        /// <param name="columnIndex">Index of the column.</param>
        /// <param name="displayModel">The display view.</param>
        internal void AddDisplayToRow(int rowIndex, int columnIndex, DisplayModel displayModel)
        {
            // A negative column asks for a new row. So does a row index past the end, and in that
            // case the index is passed to Insert, which accepts Count and appends there.
            if (columnIndex < 0 || rowIndex >= _displayRows.Count)
            {
                AddDisplayToNewRow(rowIndex, displayModel);
                return;
            }

            var displayRow = _displayRows[rowIndex];
            displayRow.Insert(columnIndex, displayModel);
        }

        /// <summary>
        /// Moves the display view
        /// </summary>
        /// <param name="newRowIndex">New index of the row.</param>
        /// <param name="newColumnIndex">New index of the column.</param>
        /// <param name="displayModel">The display view.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the row specified is out of range</exception>
        /// <exception cref="IndexOutOfRangeException">Thrown when the column specified is out of range</exception>
        public void MoveDisplay(int newRowIndex, int newColumnIndex, DisplayModel displayModel)
        {
            // Count itself is a valid target and means a new last row.
            if (newRowIndex < 0 || newRowIndex > _displayRows.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Both indices are -1 when the display is not yet in any row, so a move also works as
            // a plain add.
            GetRowAndColumnIndex(displayModel, out int currentRowIndex, out int currentColumnIndex);
            DisplayRowViewModel currentRow = null;
            
            if (currentRowIndex > -1)
            {
                currentRow = _displayRows[currentRowIndex];
            }

            // Moving to a new row
            if (newColumnIndex < 0)
            {
                // The new row is inserted before the old copy is removed. If the display's old row
                // sits at or after newRowIndex, its index shifts up by one, which is why
                // currentRow was captured as an object rather than an index.
                var newRow = new DisplayRowViewModel(this);
                newRow.Add(displayModel);

                _displayRows.Insert(newRowIndex, newRow);

                if (currentRow != null)
                {
                    currentRow.Remove(displayModel);
                }
            }
            // Moving to a new empty (last) row
            else if (newRowIndex >= _displayRows.Count)
            {
                var newRow = new DisplayRowViewModel(this);
                newRow.Add(displayModel);

                _displayRows.Add(newRow);

                if (currentRow != null)
                {
                    currentRow.Remove(displayModel);
                }
            }
            // Moving from one row to another
            else if (newRowIndex != currentRowIndex)
            {
                // The display is placed in the target row before it is taken out of its old row,
                // so for a moment it is in two rows.
                var row = _displayRows[newRowIndex];
                row.Insert(newColumnIndex, displayModel);

                if (currentRow != null)
                {
                    currentRow.Remove(displayModel);
                }
            }
            // Moving in the same row
            else if (currentColumnIndex != newColumnIndex)
            {
                var row = _displayRows[currentRowIndex];

                // A column equal to Count is still allowed and means the end of the row.
                if (newColumnIndex > row.Count)
                {
                    throw new IndexOutOfRangeException();
                }

                row.MoveDisplay(newColumnIndex, displayModel);
            }

            // Whichever branch ran, a source row left without any displays is removed from the
            // panel.
            if (currentRow != null && currentRow.IsEmpty)
            {

                _displayRows.Remove(currentRow);
                
            }
        
        }
        /// <summary>
        /// Gets the row and column indices associated with the display view.
        /// </summary>
        /// <param name="displayModel">The display view.</param>
        /// <param name="rowIndex">Index of the row associated with the display view.</param>
        /// <param name="columnIndex">Index of the column associated with the display view.</param>
        public void GetRowAndColumnIndex(DisplayModel displayModel, out int rowIndex, out int columnIndex)
        {
            var index = 0;

            foreach (var row in this.DisplayRows)
            {
                // Rows are searched in order and the first row that contains the display wins, so
                // the indices are never both -1 for a display that is present.
                columnIndex = row.IndexOf(displayModel);
                if (columnIndex > -1)
                {
                    rowIndex = index;
                    return;
                }

                index++;
            }

            rowIndex = -1;
            columnIndex = -1;
        }

        /// <summary>
        /// Gets the row associated with the display view.
        /// </summary>
        /// <param name="displayModel">The display view.</param>
        /// <returns>The row index</returns>
        public int GetRowIndex(DisplayModel displayModel)
        {
            var index = 0;

            foreach (var row in this.DisplayRows)
            {
                if (row.Contains(displayModel))
                    return index;
                
                index++;
            }

            return -1;
        }

        /// <summary>
        /// Gets the row associated with the display view
        /// </summary>
        /// <param name="displayModel">The display view.</param>
        /// <returns>The row</returns>
        public DisplayRowViewModel GetRow(DisplayModel displayModel)
        {
            foreach (var row in this.DisplayRows)
            {
                if (row.Contains(displayModel))
                    return row;
            }

            return null;
        }

        /// <summary>
        /// Clears all display views from all rows.
        /// </summary>
        public void ClearAllDisplays()
        {
            // Each row is detached from this panel before the collection is cleared, so no cleared
            // row keeps a reference back to its old owner.
            foreach (var row in this.DisplayRows)
            {
                row.Clear();
                row.Container = null;
            }

            _displayRows.Clear();
        }

        public void RemoveRow(DisplayRowViewModel displayRowViewModel)
        {
            // Container is cleared before the row leaves the collection, mirroring the order used
            // when rows are added.
            displayRowViewModel.Container = null;
            _displayRows.Remove(displayRowViewModel);
        }

        /// <summary>
        /// Finds the row that contains the display view.
        /// </summary>
        /// <param name="displayModel">The display view.</param>
        /// <returns>The row.</returns>
        public DisplayRowViewModel FindDisplayRow(DisplayModel displayModel)
        {
            // A null display short-circuits to null instead of being searched for in each row.
            if (displayModel == null)
                return null;

            foreach (var row in this.DisplayRows)
            {
                if (row.Contains(displayModel))
                    return row;
            }

            return null;
        }

        #endregion Internal Methods
    }
}
