// Stand-in for Telerik.Windows.Controls.RadTreeViewItem (Telerik UI for WPF): the expandable item
// container of RadTreeView (template in Themes/Generic.xaml).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    public class RadTreeViewItem : HeaderedItemsControl
    {
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(RadTreeViewItem),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(RadTreeViewItem), new PropertyMetadata(false));

        /// <summary>
        /// Set when a press lands on an item that is already part of a multiple selection: the
        /// selection is narrowed to this item only on release, so the press can start a drag of
        /// the whole selection.
        /// </summary>
        private bool _selectOnRelease;

        static RadTreeViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadTreeViewItem), new FrameworkPropertyMetadata(typeof(RadTreeViewItem)));
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// The tree this item belongs to, or null while it is not in one.
        /// </summary>
        internal RadTreeView ParentTreeView
        {
            get { return this.ParentOfType<RadTreeView>(); }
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
            RadTreeView tree = ParentTreeView;
            if (container != null && tree != null)
            {
                container.IsSelected = tree.SelectedItems.Contains(item);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.Handled)
            {
                return;
            }

            RadTreeView tree = ParentTreeView;
            if (tree != null)
            {
                object item = DataItem;
                _selectOnRelease = Keyboard.Modifiers == ModifierKeys.None && tree.SelectedItems.Count > 1 && tree.SelectedItems.Contains(item);
                tree.SelectFromClick(item, true);
                Focus();
                e.Handled = true;
            }

            if (e.ClickCount == 2 && HasItems)
            {
                IsExpanded = !IsExpanded;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (_selectOnRelease)
            {
                _selectOnRelease = false;
                RadTreeView tree = ParentTreeView;
                if (tree != null && tree.SelectionMode != SelectionMode.Multiple)
                {
                    tree.SelectOnly(DataItem);
                }
            }
        }

        /// <summary>
        /// The data item this container shows (the container itself when it was declared
        /// directly).
        /// </summary>
        private object DataItem
        {
            get
            {
                ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(this);
                if (owner == null)
                {
                    return this;
                }

                object item = owner.ItemContainerGenerator.ItemFromContainer(this);
                return item == DependencyProperty.UnsetValue ? this : item;
            }
        }
    }
}
