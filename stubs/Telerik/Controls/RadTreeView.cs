// Stand-in for Telerik.Windows.Controls.RadTreeView (Telerik UI for WPF): a tree of
// RadTreeViewItem containers with multi-selection held in SelectedItems. Selection changes are
// raised as the routed Selector.SelectionChanged event so enclosing lists see them bubble up.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// This stub changes the selection only through mouse clicks on item headers; Telerik's
    /// RadTreeView also moves and extends the selection with the keyboard.
    /// </summary>
    public class RadTreeView : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(RadTreeView),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        /// <summary>
        /// Single (default): a click selects one item. Multiple: a click toggles an item.
        /// Extended: a click selects one item, Ctrl+click toggles, Shift+click adds.
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty =
            DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(RadTreeView), new PropertyMetadata(SelectionMode.Single));

        private readonly ObservableCollection<object> _selectedItems = new ObservableCollection<object>();
        private List<object> _lastSelection = new List<object>();
        private bool _updatingSelection;

        static RadTreeView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadTreeView), new FrameworkPropertyMetadata(typeof(RadTreeView)));
        }

        public RadTreeView()
        {
            _selectedItems.CollectionChanged += OnSelectedItemsChanged;
        }

        public event SelectionChangedEventHandler SelectionChanged
        {
            add { AddHandler(Selector.SelectionChangedEvent, value); }
            remove { RemoveHandler(Selector.SelectionChangedEvent, value); }
        }

        /// <summary>
        /// The selected data items (not containers), in selection order.
        /// </summary>
        public ObservableCollection<object> SelectedItems
        {
            get { return _selectedItems; }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadTreeViewItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            RadTreeViewItem container = element as RadTreeViewItem;
            if (container != null)
            {
                container.IsSelected = _selectedItems.Contains(item);
            }
        }

        /// <summary>
        /// Applies a mouse click on an item's header according to SelectionMode and the modifier
        /// keys held.
        /// </summary>
        internal void SelectFromClick(object item, bool deferSingle)
        {
            bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;

            if (SelectionMode == SelectionMode.Multiple || (SelectionMode == SelectionMode.Extended && ctrl))
            {
                if (_selectedItems.Contains(item))
                {
                    _selectedItems.Remove(item);
                }
                else
                {
                    _selectedItems.Add(item);
                }
            }
            else if (SelectionMode == SelectionMode.Extended && shift)
            {
                // In this stub, Shift+click in Extended mode only adds the clicked item. Telerik's
                // RadTreeView selects the whole range of items between the previously clicked item
                // and this one, as WPF list controls do.
                if (!_selectedItems.Contains(item))
                {
                    _selectedItems.Add(item);
                }
            }
            else if (!deferSingle || !_selectedItems.Contains(item))
            {
                SelectOnly(item);
            }
        }

        internal void SelectOnly(object item)
        {
            if (_selectedItems.Count == 1 && Equals(_selectedItems[0], item))
            {
                return;
            }

            _updatingSelection = true;
            try
            {
                _selectedItems.Clear();
            }
            finally
            {
                _updatingSelection = false;
            }

            _selectedItems.Add(item);
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadTreeView tree = (RadTreeView)d;
            if (tree._updatingSelection)
            {
                return;
            }

            if (e.NewValue == null)
            {
                tree._selectedItems.Clear();
            }
            else if (!tree._selectedItems.Contains(e.NewValue))
            {
                tree.SelectOnly(e.NewValue);
            }
        }

        private void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_updatingSelection)
            {
                // The Clear of a SelectOnly; the Add that follows reports both halves.
                return;
            }

            List<object> current = _selectedItems.ToList();
            List<object> removed = _lastSelection.Where(item => !current.Contains(item)).ToList();
            List<object> added = current.Where(item => !_lastSelection.Contains(item)).ToList();
            _lastSelection = current;

            UpdateContainers(this);

            _updatingSelection = true;
            try
            {
                SelectedItem = current.Count > 0 ? current[current.Count - 1] : null;
            }
            finally
            {
                _updatingSelection = false;
            }

            if (removed.Count > 0 || added.Count > 0)
            {
                RaiseEvent(new SelectionChangedEventArgs(Selector.SelectionChangedEvent, (IList)removed, (IList)added));
            }
        }

        /// <summary>
        /// Sets IsSelected on every realized container below the given items control.
        /// </summary>
        private void UpdateContainers(ItemsControl parent)
        {
            foreach (object item in parent.Items)
            {
                RadTreeViewItem container = parent.ItemContainerGenerator.ContainerFromItem(item) as RadTreeViewItem;
                if (container != null)
                {
                    container.IsSelected = _selectedItems.Contains(item);
                    UpdateContainers(container);
                }
            }
        }
    }
}
