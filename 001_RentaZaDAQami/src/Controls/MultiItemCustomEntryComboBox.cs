/*
 * Edits one shared property across every item currently selected in an external Selector. For each
 * selected item it keeps two CodeBinding objects, one reading ItemsSourcePath and one reading
 * SelectedItemPath. The offered choices are the intersection of every item's list, and the shown
 * value is the value all items share, or null when they differ. Setting SelectedItem writes the
 * value back into each item. Selection changes add or drop bindings one item at a time, Loaded and
 * path or Selector changes rebuild them, Unloaded tears them down, and custom entries completed in
 * the templated inner combo box are re-raised as this control's own routed event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Shared;

namespace RentaZa.DAQami.Controls
{
    #region MultiItemCustomEntryComboBox Class

    //******************************************************************************

    public class MultiItemCustomEntryComboBox : Control
    {
        #region MultiItemCustomEntryComboBox Ctors...

        //******************************************************************************

        static MultiItemCustomEntryComboBox()
        {
            // Points the control at its theme style, whose template must supply the
            // PART_CustomEntryComboBox part fetched in OnApplyTemplate.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiItemCustomEntryComboBox),
                new FrameworkPropertyMetadata(typeof(MultiItemCustomEntryComboBox)));
        }

        public MultiItemCustomEntryComboBox()
        {
            // Focus is meant to land on the template's inner combo box, not on this outer control.
            IsTabStop = false;
            // Bindings are built on Loaded and dropped on Unloaded, so a control that re-enters
            // the visual tree rebuilds them from the current selection.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        #endregion Ctors
        #region MultiItemCustomEntryComboBox Fields and Consts...

        //******************************************************************************

        private readonly Dictionary<object, CodeBinding> _selectedItemCodeBindings = new Dictionary<object, CodeBinding>();
        /// <summary>
        /// Like the selected-item map above, this map is keyed by the selected item object itself
        /// and holds a binding on ItemsSourcePath. Dictionary.Add throws if the same item arrives
        /// twice.
        /// </summary>
        private readonly Dictionary<object, CodeBinding> _itemsSourceCodeBindings = new Dictionary<object, CodeBinding>();
        /// <summary>
        /// Null until OnApplyTemplate runs.
        /// </summary>
        private CustomEntryComboBox _customEntryComboBox;

        #endregion Fields and Consts

        #region MultiItemCustomEntryComboBox Event Handlers...

        //******************************************************************************

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Handlers are detached before clearing so the discarded bindings can no longer call
            // back into this control.
            foreach (CodeBinding b in _selectedItemCodeBindings.Values)
            {
                b.ValueChanged -= OnSelectedItemBindingValueChanged;
            }
            _selectedItemCodeBindings.Clear();

            foreach (CodeBinding b in _itemsSourceCodeBindings.Values)
            {
                b.ValueChanged -= OnItemsSourceBindingValueChanged;
            }
            _itemsSourceCodeBindings.Clear();
        }

        //******************************************************************************

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // With no Selector, null reaches both Reset methods, which leave the maps empty and
            // set ItemsSource and SelectedItem to null.
            IList selectedItems = null;
            if (Selector != null)
            {
                selectedItems = MultiItemUtils.GetSelectedItems(Selector);
            }

            ResetSelectedItemCodeBindings(selectedItems);
            ResetItemsSourceCodeBindings(selectedItems);
        }

        #endregion Event Handlers

        #region MultiItemCustomEntryComboBox Public Routed Events...

        //******************************************************************************

        public event RoutedEventHandler CustomEntryCompleted
        {
            add { AddHandler(CustomEntryCompletedEvent, value); }
            remove { RemoveHandler(CustomEntryCompletedEvent, value); }
        }

        /// <summary>
        /// Bubbles from this control whenever the inner combo box completes a custom entry; see
        /// OnCustomEntryCompleted for the relay.
        /// </summary>
        public static readonly RoutedEvent CustomEntryCompletedEvent =
            EventManager.RegisterRoutedEvent("CustomEntryCompleted", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(MultiItemCustomEntryComboBox));

        #endregion Public Routed Events

        #region MultiItemCustomEntryComboBox Public Properties...

        //******************************************************************************

        public static readonly DependencyProperty ItemsSourcePathProperty =
            DependencyProperty.Register("ItemsSourcePath", typeof(string), typeof(MultiItemCustomEntryComboBox),
                new FrameworkPropertyMetadata(string.Empty, OnItemsSourcePathChanged));

        public static DependencyProperty SelectedItemPathProperty =
            DependencyProperty.Register("SelectedItemPath", typeof(string), typeof(MultiItemCustomEntryComboBox),
                new PropertyMetadata(OnSelectedItemPathChanged));

        public static DependencyProperty SelectorProperty =
            DependencyProperty.Register("Selector", typeof(Selector), typeof(MultiItemCustomEntryComboBox),
                new PropertyMetadata(OnSelectorChanged));

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(MultiItemCustomEntryComboBox));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(MultiItemCustomEntryComboBox),
                new FrameworkPropertyMetadata(OnSelectedItemChanged));

        public static readonly DependencyProperty CustomPlaceholderItemProperty =
            DependencyProperty.Register("CustomPlaceholderItem", typeof(object), typeof(MultiItemCustomEntryComboBox));

        //******************************************************************************

        public string ItemsSourcePath
        {
            get { return (string)GetValue(ItemsSourcePathProperty); }
            set { SetValue(ItemsSourcePathProperty, value); }
        }

        private static void OnItemsSourcePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (MultiItemCustomEntryComboBox)d;
            // The inner combo box's SelectedItem is re-evaluated afterwards because its list of
            // choices may have changed with the new path.
            ctrl.ResetItemsSourceCodeBindings(MultiItemUtils.GetSelectedItems(ctrl.Selector));

            if (ctrl._customEntryComboBox != null)
                ctrl._customEntryComboBox.InvalidateProperty(CustomEntryComboBox.SelectedItemProperty);
        }

        private void ResetItemsSourceCodeBindings(IList selectedItems)
        {
            //Unhook listeners to the items that we are going to remove
            foreach (CodeBinding b in _itemsSourceCodeBindings.Values)
            {
                b.ValueChanged -= OnItemsSourceBindingValueChanged;
            }
            _itemsSourceCodeBindings.Clear(); //clear out the code bindings

            if (selectedItems != null)
            {
                foreach (object item in selectedItems)
                {
                    CodeBinding b = new CodeBinding(item, ItemsSourcePath);
                    b.ValueChanged += OnItemsSourceBindingValueChanged;
                    _itemsSourceCodeBindings.Add(item, b);
                }
            }

            // This runs even when no items are selected, and in that case it clears ItemsSource.
            UpdateCombinedItemsSource();
        }

        private void OnItemsSourceBindingValueChanged(object sender, EventArgs e)
        {
            UpdateCombinedItemsSource();
        }

        /// <summary>
        /// Example: item A's list is [1,2,3] and item B's is [2,3,4], so the result is [2,3]. If
        /// any item yields null or a non-IList, the whole ItemsSource becomes null, and with no
        /// bindings it is null too.
        /// </summary>
        private void UpdateCombinedItemsSource()
        {
            Dictionary<object, CodeBinding>.ValueCollection itemsSourceBindings = _itemsSourceCodeBindings.Values;
            if (itemsSourceBindings.Count > 0)
            {
                object value = itemsSourceBindings.First().GetValue();
                if (value == null || !(value is IList))
                {
                    ItemsSource = null;
                    return;
                }

                // The loop below starts by intersecting this list with the first binding's value
                // again; if GetValue returns the same instance, Intersect short-circuits and keeps
                // that list.
                IList combinedItemsSource = (IList)value;

                foreach (CodeBinding b in itemsSourceBindings)
                {
                    value = b.GetValue();
                    if (value == null || !(value is IList))
                    {
                        ItemsSource = null;
                        return;
                    }

                    // The order of the result follows whichever list is shorter; see Intersect.
                    combinedItemsSource = Intersect(combinedItemsSource, (IList)value);
                }

                ItemsSource = combinedItemsSource;
                return;
            }
            ItemsSource = null;
        }

        //******************************************************************************

        public string SelectedItemPath
        {
            get { return (string)GetValue(SelectedItemPathProperty); }
            set { SetValue(SelectedItemPathProperty, value); }
        }

        private static void OnSelectedItemPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (MultiItemCustomEntryComboBox)d;
            ctrl.ResetSelectedItemCodeBindings(MultiItemUtils.GetSelectedItems(ctrl.Selector));
        }

        private void ResetSelectedItemCodeBindings(IList selectedItems)
        {
            //Unhook listeners to the items that we are going to remove
            foreach (CodeBinding b in _selectedItemCodeBindings.Values)
            {
                b.ValueChanged -= OnSelectedItemBindingValueChanged;
            }
            _selectedItemCodeBindings.Clear(); //clear out the code bindings

            if (selectedItems != null)
            {
                foreach (object item in selectedItems)
                {
                    CodeBinding b = new CodeBinding(item, SelectedItemPath);
                    b.ValueChanged += OnSelectedItemBindingValueChanged;
                    _selectedItemCodeBindings.Add(item, b);
                }
            }

            UpdateCombinedSelectedItem();
        }

        private void OnSelectedItemBindingValueChanged(object sender, EventArgs e)
        {
            UpdateCombinedSelectedItem();
        }

        /// <summary>
        /// Example: item values "A" and "A" give "A", while "A" and "B" give null. A null first
        /// value yields null without comparing the others.
        /// </summary>
        private void UpdateCombinedSelectedItem()
        {
            Dictionary<object, CodeBinding>.ValueCollection selectedItemBindings = _selectedItemCodeBindings.Values;
            if (selectedItemBindings.Count > 0)
            {
                object value = selectedItemBindings.First().GetValue();

                if (value == null)
                {
                    SelectedItem = null;
                    return;
                }

                // The check also compares the first binding with itself, which costs one extra
                // GetValue call. Equality uses the first value's Equals.
                if (selectedItemBindings.Any(binding => !value.Equals(binding.GetValue())))
                {
                    SelectedItem = null;
                    return;
                }

                SelectedItem = value;
                return;
            }

            SelectedItem = null;
        }

        //******************************************************************************

        public Selector Selector
        {
            get { return (Selector)GetValue(SelectorProperty); }
            set { SetValue(SelectorProperty, value); }
        }

        private static void OnSelectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (MultiItemCustomEntryComboBox)d;

            Selector oldSelector = e.OldValue as Selector;
            Selector newSelector = e.NewValue as Selector;
            ctrl.OnSelectorChanged(oldSelector, newSelector);
        }

        private void OnSelectorChanged(Selector oldSelector, Selector newSelector)
        {
            if (oldSelector != null)
            {
                // Weak subscriptions keep the Selector's event list from holding this control
                // alive.
                WeakEventManager<Selector, SelectionChangedEventArgs>.RemoveHandler(oldSelector, "SelectionChanged", OnSelectionChanged);
            }

            if (newSelector != null)
            {
                WeakEventManager<Selector, SelectionChangedEventArgs>.AddHandler(newSelector, "SelectionChanged", OnSelectionChanged);
            }

            // A new Selector means a full rebuild; newSelector may be null, which clears
            // everything.
            IList selectedItems = MultiItemUtils.GetSelectedItems(newSelector);
            ResetItemsSourceCodeBindings(selectedItems);
            ResetSelectedItemCodeBindings(selectedItems);
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection events from selectors nested inside the Selector's items bubble up through
            // it, and this check ignores them.
            if (e.OriginalSource == (object)Selector)
            {
                if (e.RemovedItems != null)
                {
                    CodeBinding b;
                    foreach (object item in e.RemovedItems)
                    {
                        // Removed items that have no binding are skipped.
                        if (_itemsSourceCodeBindings.TryGetValue(item, out b))
                        {
                            b.ValueChanged -= OnItemsSourceBindingValueChanged;
                            _itemsSourceCodeBindings.Remove(item);
                        }

                        if (_selectedItemCodeBindings.TryGetValue(item, out b))
                        {
                            b.ValueChanged -= OnSelectedItemBindingValueChanged;
                            _selectedItemCodeBindings.Remove(item);
                        }
                    }
                }

                if (e.AddedItems != null)
                {
                    foreach (object item in e.AddedItems)
                    {
                        // If an added item already has a binding, Dictionary.Add throws an
                        // ArgumentException.
                        CodeBinding b = new CodeBinding(item, ItemsSourcePath);
                        b.ValueChanged += OnItemsSourceBindingValueChanged;
                        _itemsSourceCodeBindings.Add(item, b);

                        b = new CodeBinding(item, SelectedItemPath);
                        b.ValueChanged += OnSelectedItemBindingValueChanged;
                        _selectedItemCodeBindings.Add(item, b);
                    }
                }

                // Both combined values are recomputed once after the whole batch, not once per
                // item.
                UpdateCombinedItemsSource();
                UpdateCombinedSelectedItem();

            }
        }

        //******************************************************************************

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The direct cast throws if the part has the wrong type, and a missing part makes the
            // next line throw.
            _customEntryComboBox = (CustomEntryComboBox)GetTemplateChild("PART_CustomEntryComboBox");
            _customEntryComboBox.CustomEntryCompleted += OnCustomEntryCompleted;
        }

        private void OnCustomEntryCompleted(object sender, RoutedEventArgs e)
        {
            // The inner combo box must raise CustomEntryCompletedEventArgs. A new args object
            // carries this control's event so outside handlers see it come from this control.
            // Result and Handled are copied back so the inner combo box sees their decision.
            CustomEntryCompletedEventArgs args = (CustomEntryCompletedEventArgs)e;
            CustomEntryCompletedEventArgs relayed = new CustomEntryCompletedEventArgs(args.Value, CustomEntryCompletedEvent);
            RaiseEvent(relayed);
            args.Result = relayed.Result;
            args.Handled = relayed.Handled;
        }

        //******************************************************************************

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Returns list1 unchanged when both references are the same. Otherwise it walks the
        /// shorter list and keeps the items the other list contains. Example: [1,2] against [2,3,4]
        /// walks [1,2] and returns [2]. On equal counts it walks list2. Contains is linear, so the
        /// cost is roughly the product of the two counts.
        /// </summary>
        private static IList Intersect(IList list1, IList list2)
        {
            if (list1 == list2)
                return list1;

            var results = new List<object>();

            if (list1.Count < list2.Count)
            {
                foreach (object item in list1)
                {
                    if (list2.Contains(item))
                        results.Add(item);
                }
            }
            else
            {
                foreach (object item in list2)
                {
                    if (list1.Contains(item))
                        results.Add(item);
                }
            }

            return results;
        }
        //******************************************************************************

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (MultiItemCustomEntryComboBox)d;
            object oldSelectedItem = e.OldValue;
            object newSelectedItem = e.NewValue;
            ctrl.OnSelectedItemChanged(oldSelectedItem, newSelectedItem);
        }

        private void OnSelectedItemChanged(object oldSelectedItem, object newSelectedItem)
        {
            // A null value is never written back. When UpdateCombinedSelectedItem clears
            // SelectedItem because the items disagree, their own values stay intact. A value set
            // by UpdateCombinedSelectedItem also passes through here and is written again to items
            // that already hold it.
            if (newSelectedItem != null)
            {
                Dictionary<object, CodeBinding>.ValueCollection selectedItemCodeBindings = _selectedItemCodeBindings.Values;
                foreach (CodeBinding b in selectedItemCodeBindings)
                {
                    // Detaching around the write keeps any ValueChanged raised by SetValue from
                    // re-entering UpdateCombinedSelectedItem in the middle of the loop.
                    b.ValueChanged -= OnSelectedItemBindingValueChanged;
                    b.SetValue(newSelectedItem);
                    b.ValueChanged += OnSelectedItemBindingValueChanged;
                }
            }
        }

        //******************************************************************************

        public object CustomPlaceholderItem
        {
            // This property has no change callback, so it is only stored for the template or
            // bindings to read.
            get { return GetValue(CustomPlaceholderItemProperty); }
            set { SetValue(CustomPlaceholderItemProperty, value); }
        }

        #endregion Public Properties
    }

    #endregion MultiItemCustomEntryComboBox Class   
}
