/*
 * Keeps an ordered list of display panel tabs and the current selection, and offers commands to
 * add, remove, move and rename tabs. Every list operation goes through one private observable
 * collection. Its change events re-query the remove and move commands and are raised again as this
 * object's CollectionChanged. Each command's can-execute check requires the acquisition service to
 * be Idle, and any acquisition state change re-queries all five commands. State is saved under two
 * keys and read back by the deserializing constructor, which must assign the collection before
 * Init attaches handlers to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Linq;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using Telerik.Windows.Controls;
using MelvaVik;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.Controls;
using System.Windows;
using RentaZa.DAQami.Views.Displays;

namespace RentaZa.DAQami.ViewModels.Displays
{
    public class DisplayTabsViewModel : ViewModel, IList<DisplayPanelViewModel>, INotifyCollectionChanged, IGalsarenSerializable
    {
        #region MccSerializable Key Names
        /// <summary>
        /// These key strings are written by GetSerializableProperties and read by the deserializing
        /// constructor, so renaming one stops saved tabs or the selection from loading; the class
        /// hides a base member of the same name.
        /// </summary>
        private new static class SerializerKeys
        {
            public const string SelectedTab = "SelectedTab";
            public const string Tabs = "Tabs";
        }
        #endregion

        #region Member Variables
        /// <summary>
        /// Every IList member delegates to this collection. Only its events drive command re-query
        /// and CollectionChanged, so tabs must never be changed by any other path.
        /// </summary>
        private ObservableCollection<DisplayPanelViewModel> _tabs;
        private DisplayPanelViewModel _selectedTab;
        private DelegateCommand _removeTabCommand;
        private DelegateCommand _addTabCommand;
        private DelegateCommand _moveTabLeftCommand;
        private DelegateCommand _moveTabRightCommand;
        private DelegateCommand _renameTabCommand;
        #endregion

        #region Constructors
        public DisplayTabsViewModel()
        {
            _tabs = new ObservableCollection<DisplayPanelViewModel>();
            Init();
        }

        /// <summary>
        /// Init subscribes to _tabs, so the collection has to be assigned before Init runs. The
        /// selection is restored last because the SelectedTab setter calls the move commands that
        /// Init creates.
        /// </summary>
        public DisplayTabsViewModel(DeserializationResult properties)
        {
            // Restore tabs
            {
                IList<DisplayPanelViewModel> tabs = properties.GetValue<IList<DisplayPanelViewModel>>(SerializerKeys.Tabs);
                Util.InvokeOnUIThread(() =>
                {
                    // The ObservableCollection constructor copies the restored list, so later tab
                    // edits leave the deserialized list unchanged.
                    _tabs = new ObservableCollection<DisplayPanelViewModel>(tabs);
                }, System.Windows.Threading.DispatcherPriority.Send);
            }

            // init
            Init();

            // Restore selected tab (after Init: the setter re-queries the move commands)
            SelectedTab = properties.GetValue<DisplayPanelViewModel>(SerializerKeys.SelectedTab);
        }

        /// <summary>
        /// This must run once, after _tabs is set and before SelectedTab is first assigned, because
        /// the setter would otherwise call methods on command fields that are still null. The
        /// acquisition service subscription goes through WeakEventManager, so the service does not
        /// keep this view model alive.
        /// </summary>
        private void Init()
        {
            // init tabs collection
            _tabs.CollectionChanged += OnTabsCollectionChanged;
            ((INotifyPropertyChanged)_tabs).PropertyChanged += OnTabsPropertyChanged;

            // init commands
            _addTabCommand = new DelegateCommand(DoAddTab, CanAddTab);
            _removeTabCommand = new DelegateCommand(DoRemoveTab, CanRemoveTab);
            _moveTabLeftCommand = new DelegateCommand(DoMoveTabLeft, CanMoveTabLeft);
            _moveTabRightCommand = new DelegateCommand(DoMoveTabRight, CanMoveTabRight);
            _renameTabCommand = new DelegateCommand(DoRenameTab, CanRenameTab);

            // listen for state changed
            WeakEventManager<AcquisitionDataService, AcquisitionStateChangedEventArgs>.AddHandler(App.Services.AcquisitionDataService, "AcquisitionStateChanged", OnAcquisitionStateChanged);
        }

        /// <summary>
        /// Each can-execute check depends on the Idle state, so every command is re-queried.
        /// </summary>
        private void OnAcquisitionStateChanged(object sender, AcquisitionStateChangedEventArgs e)
        {
            _addTabCommand.InvalidateCanExecute();
            _removeTabCommand.InvalidateCanExecute();
            _moveTabLeftCommand.InvalidateCanExecute();
            _moveTabRightCommand.InvalidateCanExecute();
            _renameTabCommand.InvalidateCanExecute();
        }

        #endregion

        #region IGalsarenSerializable
        /// <summary>
        /// Returns the live collection and selection rather than copies; the constructor that takes
        /// DeserializationResult reads them back.
        /// </summary>
        public IDictionary<string, object> GetSerializableProperties()
        {
            return new Dictionary<string, object>() 
            {
                {SerializerKeys.Tabs, _tabs },
                {SerializerKeys.SelectedTab, SelectedTab }
            };
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// ObservableCollection raises PropertyChanged for Count and Item[], and this handler
        /// passes those names on, so bindings to this object's Count refresh.
        /// </summary>
        private void OnTabsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged(e.PropertyName);
        }

        #endregion

        #region Commands
        public ICommand AddTabCommand
        {
            get { return _addTabCommand; }
        }

        private bool CanAddTab(object obj)
        {
            return App.Services.AcquisitionDataService.State == ScanStatus.Idle;
        }

        /// <summary>
        /// Add already selects the new tab, so the assignment that follows only confirms it,
        /// because the setter ignores an unchanged value.
        /// </summary>
        private void DoAddTab(object obj)
        {
            DisplayPanelViewModel tabToAdd = new DisplayPanelViewModel(GetUniqueHeaderName());
            Add(tabToAdd);
            SelectedTab = tabToAdd;
        }

        /// <summary>
        /// Tries counters 0, 1, 2 and so on until the formatted name matches no existing header.
        /// For example, if the names built from 0 and 1 are taken, the name built from 2 is
        /// returned.
        /// </summary>
        private string GetUniqueHeaderName()
        {   
            string name;
            int counter = 0;
            do
            {
                name = string.Format(LocalizedResources.LocalizedDisplayTabs.DefaultName, counter);
                counter++;
            } while (this.Any(tab => tab.Header.Equals(name)));

            return name;
        }

        public ICommand RenameTabCommand
        {
            get { return _renameTabCommand; }
        }

        private bool CanRenameTab(object obj)
        {
            return App.Services.AcquisitionDataService.State == ScanStatus.Idle;
        }

        private void DoRenameTab(object obj)
        {
            // The command parameter must be a DisplayPanelViewModel; any other type makes this
            // cast throw.
            DisplayPanelViewModel tabToEdit = (DisplayPanelViewModel)obj;
            DialogManager.ShowDialog<RenameTabDialog>(this.MainWindowViewModel, new RenameTabDialogViewModel(tabToEdit));
        }

        public ICommand RemoveTabCommand
        {
            get { return _removeTabCommand; }
        }

        /// <summary>
        /// At least one tab must always remain. With a single tab this returns false, and it is
        /// re-queried after each collection change.
        /// </summary>
        private bool CanRemoveTab(object obj)
        {
            return _tabs.Count > 1 && 
                App.Services.AcquisitionDataService.State == ScanStatus.Idle;
        }

        private void DoRemoveTab(object obj)
        {
            // The selection is switched to the target only for the confirmation prompt. On No, the
            // earlier tab is selected again; on Yes, the tab is removed and the selection is not
            // reassigned here.
            DisplayPanelViewModel previousSelectedTab = this.SelectedTab;
            // set the selected tab to the one being removed, so the user can see which one they are choosing to delete
            DisplayPanelViewModel tabToRemove = (DisplayPanelViewModel)obj;
            this.SelectedTab = tabToRemove;

            // ask the user to confirm the removal
            MessageBoxResult userChoice = DAQamiMessageBox.Show(LocalizedResources.LocalizedDisplayTabs.ConfirmRemoveMessage, "DAQami", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (MessageBoxResult.Yes == userChoice)
            {
                Remove(tabToRemove);
            }
            else
            {
                this.SelectedTab = previousSelectedTab;
            }
        }

        public ICommand MoveTabLeftCommand
        {
            get { return _moveTabLeftCommand; }
        }

        private bool CanMoveTabLeft(object obj)
        {
			if(App.Services.AcquisitionDataService.State != ScanStatus.Idle)
                return false;
			
			if (obj is DisplayPanelViewModel)
            {
                // IndexOf returns -1 for a tab not in the list and 0 for the first tab, so both
                // cases disable the command.
                return _tabs.IndexOf((DisplayPanelViewModel)obj) > 0;
            }

            return false;
        }

        private void DoMoveTabLeft(object obj)
        {
            if (obj is DisplayPanelViewModel)
            {
                int idx = this._tabs.IndexOf((DisplayPanelViewModel)obj);
                if (idx > 0)
                {
                    // Move raises a Move collection change, so OnTabsCollectionChanged runs as
                    // well. For example, with A,B,C, moving C from index 2 gives A,C,B.
                    this._tabs.Move(idx, idx - 1);
                    _moveTabLeftCommand.InvalidateCanExecute();
                }
            }
        }

        public ICommand MoveTabRightCommand
        {
            get { return _moveTabRightCommand; }
        }

        private bool CanMoveTabRight(object obj)
        {
			if(App.Services.AcquisitionDataService.State != ScanStatus.Idle)
                return false;
			
			if (obj is DisplayPanelViewModel)
            {
                int idx = _tabs.IndexOf((DisplayPanelViewModel)obj);
                // With three tabs, index 2 is the last one and returns false; -1 (a tab not in the
                // list) also returns false.
                return idx >= 0 && idx < _tabs.Count - 1;
            }
            
			return false;
        }

        private void DoMoveTabRight(object obj)
        {
            if (obj is DisplayPanelViewModel)
            {
                int idx = _tabs.IndexOf((DisplayPanelViewModel)obj);
                if (idx >= 0 && idx < _tabs.Count - 1)
                {
                    // For example, with A,B,C, moving A from index 0 gives B,A,C.
                    _tabs.Move(idx, idx + 1);
                    _moveTabRightCommand.InvalidateCanExecute();
                }
            }
        }
        #endregion

        #region Collection Changed
        /// <summary>
        /// Commands are re-queried first, then the event is raised again with this object as the
        /// sender, so listeners see updated command states.
        /// </summary>
        private void OnTabsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // update commands that remove and move tabs
            this._removeTabCommand.InvalidateCanExecute();
            this._moveTabLeftCommand.InvalidateCanExecute();
            this._moveTabRightCommand.InvalidateCanExecute();

            CollectionChanged(this, e);
        }
        
        /// <summary>
        /// Starts with an empty delegate, so the call in OnTabsCollectionChanged never meets a null
        /// event even with no subscribers.
        /// </summary>
        public virtual event NotifyCollectionChangedEventHandler CollectionChanged = delegate { };
        #endregion

        #region SelectedTab
        /// <summary>
        /// Setting the same tab again does nothing. A real change notifies bindings and re-queries
        /// both move commands, whose enabled state comes from the given tab's position.
        /// </summary>
        public DisplayPanelViewModel SelectedTab
        {
            get
            {
                return _selectedTab;
            }
            set
            {
                if (_selectedTab != value)
                {
                    _selectedTab = value;
                    OnPropertyChanged("SelectedTab");
                    _moveTabLeftCommand.InvalidateCanExecute();
                    _moveTabRightCommand.InvalidateCanExecute();
                }
            }
        }

        #endregion

        #region IList Interface
        /// <summary>
        /// Add and Insert select the new tab. Clear, Remove, RemoveAt and the indexer setter leave
        /// SelectedTab unchanged, even when it points at a tab that has been removed.
        /// </summary>
        public void Add(DisplayPanelViewModel item)
        {
            _tabs.Add(item);
            this.SelectedTab = item;
        }

        public void Clear()
        {
            _tabs.Clear();
        }

        public bool Contains(DisplayPanelViewModel item)
        {
            return _tabs.Contains(item);
        }

        public void CopyTo(DisplayPanelViewModel[] array, int arrayIndex)
        {
            _tabs.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _tabs.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(DisplayPanelViewModel item)
        {
            return this._tabs.Remove(item);
        }

        public IEnumerator<DisplayPanelViewModel> GetEnumerator()
        {
            return _tabs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _tabs.GetEnumerator();
        }

        public int IndexOf(DisplayPanelViewModel item)
        {
            return _tabs.IndexOf(item);
        }

        public void Insert(int index, DisplayPanelViewModel item)
        {
            _tabs.Insert(index, item);
            this.SelectedTab = item;
        }

        public void RemoveAt(int index)
        {
            _tabs.RemoveAt(index);
        }

        /// <summary>
        /// The setter replaces the tab in place, raising a Replace change through the collection,
        /// and does not change the selection.
        /// </summary>
        public DisplayPanelViewModel this[int index]
        {
            get
            {
                return _tabs[index];
            }
            set
            {
                _tabs[index] = value;
            }
        }
        #endregion
    }
}
