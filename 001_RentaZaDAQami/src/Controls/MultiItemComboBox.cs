/*
 * Lets one combo box edit a property shared by all items currently selected in another Selector.
 * It listens to that Selector's SelectionChanged and keeps two CodeBinding objects for each
 * selected item, keyed by the item. One binding reads the ItemsSourcePath value and the other
 * reads the SelectedItemPath value. When any binding reports a change, the list values are
 * intersected into ItemsSource, and the scalar values are compared so that SelectedItem shows
 * their shared value or null. Setting SelectedItem writes the value back through every item's
 * binding. Bindings are rebuilt on Loaded and on Selector or path changes, and dropped on
 * Unloaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RentaZa.DAQami.Helpers;


namespace RentaZa.DAQami.Controls {
    public class MultiItemComboBox : Control {

        #region Data
        /// <summary>
        /// Assigned from the PART_ComboBox template part in OnApplyTemplate; it stays null until a
        /// template is applied, so callers check it first.
        /// </summary>
        private ComboBox _comboBox;
        /// <summary>
        /// Keyed by the selected item object itself, so removing an item on deselection depends on
        /// that item's Equals and GetHashCode; each binding reads SelectedItemPath from its item.
        /// </summary>
        private readonly Dictionary<object, CodeBinding> _selectedItemCodeBindings = new Dictionary<object, CodeBinding>();
        /// <summary>
        /// Same keying as the map above, but each binding reads ItemsSourcePath; both maps hold the
        /// same set of items after every reset or selection change.
        /// </summary>
        private readonly Dictionary<object, CodeBinding> _itemsSourceCodeBindings = new Dictionary<object, CodeBinding>();
        #endregion


        #region Constructors
        /// <summary>
        /// Only ItemsSourcePath, SelectedItemPath, Selector and SelectedItem get change callbacks.
        /// ItemTemplate, ItemTemplateSelector and ItemsSource only store values for the template to
        /// bind to. ItemsSourcePath defaults to an empty string, while SelectedItemPath has no
        /// explicit default and starts as null.
        /// </summary>
        static MultiItemComboBox() {
            ItemsSourcePathProperty = DependencyProperty.Register(
                "ItemsSourcePath", typeof(string), typeof(MultiItemComboBox),
                new FrameworkPropertyMetadata(string.Empty, OnItemsSourcePathChanged));
            SelectedItemPathProperty = DependencyProperty.Register(
                "SelectedItemPath", typeof(string), typeof(MultiItemComboBox),
                new PropertyMetadata(OnSelectedItemPathChanged));
            SelectorProperty = DependencyProperty.Register(
                "Selector", typeof(Selector), typeof(MultiItemComboBox),
                new PropertyMetadata(OnSelectorChanged));
            ItemTemplateProperty = DependencyProperty.Register(
                "ItemTemplate", typeof(DataTemplate), typeof(MultiItemComboBox));
            ItemTemplateSelectorProperty = DependencyProperty.Register(
                "ItemTemplateSelector", typeof(DataTemplateSelector), typeof(MultiItemComboBox));
            ItemsSourceProperty = DependencyProperty.Register(
                "ItemsSource", typeof(IEnumerable), typeof(MultiItemComboBox),
                new FrameworkPropertyMetadata());
            SelectedItemProperty = DependencyProperty.Register(
                "SelectedItem", typeof(object), typeof(MultiItemComboBox),
                new FrameworkPropertyMetadata(OnSelectedItemChanged));
            // Makes the default style key this type, so the theme style that supplies
            // PART_ComboBox is looked up by this class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiItemComboBox), new FrameworkPropertyMetadata(typeof(MultiItemComboBox)));
        }


        public MultiItemComboBox() {
            // With IsTabStop off, keyboard Tab navigation skips the wrapper control itself.
            IsTabStop = false;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }


        /// <summary>
        /// Unhooks each handler before clearing, so bindings left behind no longer call back into
        /// this control; ItemsSource and SelectedItem keep their last values.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e) {
            foreach (CodeBinding binding in _selectedItemCodeBindings.Values)
                binding.ValueChanged -= OnSelectedItemBindingValueChanged;
            _selectedItemCodeBindings.Clear();
            foreach (CodeBinding binding in _itemsSourceCodeBindings.Values)
                binding.ValueChanged -= OnItemsSourceBindingValueChanged;
            _itemsSourceCodeBindings.Clear();
        }


        /// <summary>
        /// Rebuilds what OnUnloaded tore down. With no Selector, both maps end up empty, so
        /// ItemsSource and SelectedItem are both set to null.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e) {
            IList selectedItems = null;
            if (Selector != null)
                selectedItems = MultiItemUtils.GetSelectedItems(Selector);
            ResetSelectedItemCodeBindings(selectedItems);
            ResetItemsSourceCodeBindings(selectedItems);
        }
        #endregion


        #region ItemsSourcePath

        public string ItemsSourcePath {
            get { return (string)GetValue(ItemsSourcePathProperty); }
            set { SetValue(ItemsSourcePathProperty, value); }
        }
        public static readonly DependencyProperty ItemsSourcePathProperty;


        private static void OnItemsSourcePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            MultiItemComboBox multiItemComboBox = (MultiItemComboBox)d;
            multiItemComboBox.ResetItemsSourceCodeBindings(MultiItemUtils.GetSelectedItems(multiItemComboBox.Selector));
            // After the items list changes, the inner combo box re-evaluates its own SelectedItem
            // against the new list.
            if (multiItemComboBox._comboBox != null)
                multiItemComboBox._comboBox.InvalidateProperty(Selector.SelectedItemProperty);
        }


        /// <summary>
        /// Old bindings are unhooked before the map is cleared, so they stop raising updates. Then
        /// one binding is made per selected item and the combined list is recomputed once.
        /// </summary>
        private void ResetItemsSourceCodeBindings(IList selectedItems) {
            foreach (CodeBinding binding in _itemsSourceCodeBindings.Values)
                binding.ValueChanged -= OnItemsSourceBindingValueChanged;
            _itemsSourceCodeBindings.Clear();
            CodeBinding codeBinding;
            if (selectedItems != null) {
                foreach (object item in selectedItems) {
                    codeBinding = new CodeBinding(item, ItemsSourcePath);
                    codeBinding.ValueChanged += OnItemsSourceBindingValueChanged;
                    _itemsSourceCodeBindings.Add(item, codeBinding);
                }
            }
            UpdateCombinedItemsSource();
        }


        private void OnItemsSourceBindingValueChanged(object sender, EventArgs e) {
            UpdateCombinedItemsSource();
        }


        /// <summary>
        /// Example: item A yields [1,2,3] and item B yields [2,3,4]. The target starts as A's list,
        /// and intersecting it with itself returns it unchanged. Intersecting with B then gives
        /// [2,3]. If any value is null or not an IList, ItemsSource becomes null. With no selected
        /// items, it is also null.
        /// </summary>
        private void UpdateCombinedItemsSource() {
            Dictionary<object, CodeBinding>.ValueCollection bindings = _itemsSourceCodeBindings.Values;
            if (bindings.Count > 0) {
                // set the initial value
                object obj = bindings.First().GetValue();
                if (obj == null || !(obj is IList)) {
                    ItemsSource = null;
                    return;
                }
                IList target = (IList)obj;
                // intersect the lists
                foreach (CodeBinding binding in bindings) {
                    obj = binding.GetValue();
                    if (obj == null || !(obj is IList)) {
                        ItemsSource = null;
                        break;
                    }
                    target = Intersect(target, (IList)obj);
                    // Assigned on every pass, so once the loop ends it holds the intersection of
                    // all lists seen.
                    ItemsSource = target;
                }
            }
            else
                ItemsSource = null;
        }
        #endregion


        #region SelectedItemPath

        public string SelectedItemPath {
            get { return (string)GetValue(SelectedItemPathProperty); }
            set { SetValue(SelectedItemPathProperty, value); }
        }
        public static DependencyProperty SelectedItemPathProperty;


        private static void OnSelectedItemPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            MultiItemComboBox multiItemComboBox = (MultiItemComboBox)d;
            multiItemComboBox.ResetSelectedItemCodeBindings(MultiItemUtils.GetSelectedItems(multiItemComboBox.Selector));
        }


        /// <summary>
        /// Mirrors ResetItemsSourceCodeBindings for SelectedItemPath: it unhooks and clears, binds
        /// each selected item, then recomputes SelectedItem once.
        /// </summary>
        private void ResetSelectedItemCodeBindings(IList selectedItems) {
            foreach (CodeBinding binding in _selectedItemCodeBindings.Values)
                binding.ValueChanged -= OnSelectedItemBindingValueChanged;
            _selectedItemCodeBindings.Clear();
            CodeBinding codeBinding;
            if (selectedItems != null) {
                foreach (object item in selectedItems) {
                    codeBinding = new CodeBinding(item, SelectedItemPath);
                    codeBinding.ValueChanged += OnSelectedItemBindingValueChanged;
                    _selectedItemCodeBindings.Add(item, codeBinding);
                }
            }
            UpdateCombinedSelectedItem();
        }


        private void OnSelectedItemBindingValueChanged(object sender, EventArgs e) {
            UpdateCombinedSelectedItem();
        }


        /// <summary>
        /// Example: values "5","5" give "5"; values "5","5","7" give null. A null first value gives
        /// null even if the others agree with each other.
        /// </summary>
        private void UpdateCombinedSelectedItem() {
            Dictionary<object, CodeBinding>.ValueCollection bindings = _selectedItemCodeBindings.Values;
            if (bindings.Count > 0) {
                // set the initial value
                object firstValue = bindings.First().GetValue();
                if (firstValue == null) {
                    SelectedItem = null;
                    return;
                }
                // check for any differences
                if (bindings.Any(binding => !firstValue.Equals(binding.GetValue()))) {
                    SelectedItem = null;
                    return;
                }
                SelectedItem = firstValue;
            }
            else
                SelectedItem = null;
        }
        #endregion


        #region Selector

        public Selector Selector {
            get { return (Selector)GetValue(SelectorProperty); }
            set { SetValue(SelectorProperty, value); }
        }
        public static DependencyProperty SelectorProperty;


        private static void OnSelectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            MultiItemComboBox multiItemComboBox = (MultiItemComboBox)d;
            Selector oldSelector = e.OldValue as Selector;
            Selector newSelector = e.NewValue as Selector;
            multiItemComboBox.OnSelectorChanged(oldSelector, newSelector);
        }


        /// <summary>
        /// The weak event manager keeps the Selector's event from holding this control alive.
        /// Detaching from the old Selector before attaching to the new one means only the current
        /// Selector drives updates. Both maps are then rebuilt from the new Selector's selection.
        /// </summary>
        private void OnSelectorChanged(Selector oldSelector, Selector newSelector) {
            if (oldSelector != null) {
                WeakEventManager<Selector, SelectionChangedEventArgs>.RemoveHandler(
                    oldSelector, "SelectionChanged", OnSelectionChanged);
            }
            if (newSelector != null) {
                WeakEventManager<Selector, SelectionChangedEventArgs>.AddHandler(
                    newSelector, "SelectionChanged", OnSelectionChanged);
            }
            IList selectedItems = MultiItemUtils.GetSelectedItems(newSelector);
            ResetItemsSourceCodeBindings(selectedItems);
            ResetSelectedItemCodeBindings(selectedItems);
        }


        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
            // SelectionChanged is a routed event, so selectors nested inside the Selector also
            // raise it here; comparing OriginalSource keeps only the Selector's own changes.
            if (e.OriginalSource == Selector) {
                CodeBinding binding;
                // Removed items lose both bindings; TryGetValue skips items that were never
                // tracked.
                if (e.RemovedItems != null) {
                    foreach (object item in e.RemovedItems) {
                        if (_itemsSourceCodeBindings.TryGetValue(item, out binding)) {
                            binding.ValueChanged -= OnItemsSourceBindingValueChanged;
                            _itemsSourceCodeBindings.Remove(item);
                        }
                        if (_selectedItemCodeBindings.TryGetValue(item, out binding)) {
                            binding.ValueChanged -= OnSelectedItemBindingValueChanged;
                            _selectedItemCodeBindings.Remove(item);
                        }
                    }
                }
                if (e.AddedItems != null) {
                    // Dictionary.Add throws on a key already present, so each added item must not
                    // already be in either map.
                    foreach (object item in e.AddedItems) {
                        // add a binding for the added item
                        CodeBinding itemsSourceBinding = new CodeBinding(item, ItemsSourcePath);
                        itemsSourceBinding.ValueChanged += OnItemsSourceBindingValueChanged;
                        _itemsSourceCodeBindings.Add(item, itemsSourceBinding);
                        CodeBinding selectedItemBinding = new CodeBinding(item, SelectedItemPath);
                        selectedItemBinding.ValueChanged += OnSelectedItemBindingValueChanged;
                        _selectedItemCodeBindings.Add(item, selectedItemBinding);
                    }
                }
                // Recomputed once after all removals and additions, not once per item.
                UpdateCombinedItemsSource();
                UpdateCombinedSelectedItem();
            }
        }
        #endregion


        #region OnApplyTemplate

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            // Null when the template has no PART_ComboBox; a part of another type makes the cast
            // throw InvalidCastException.
            _comboBox = (ComboBox)GetTemplateChild("PART_ComboBox");
        }
        #endregion


        #region ItemTemplate
        public DataTemplate ItemTemplate {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }
        public static readonly DependencyProperty ItemTemplateProperty;
        #endregion


        #region ItemTemplateSelector
        public DataTemplateSelector ItemTemplateSelector {
            get { return (DataTemplateSelector)GetValue(ItemTemplateSelectorProperty); }
            set { SetValue(ItemTemplateSelectorProperty, value); }
        }
        public static readonly DependencyProperty ItemTemplateSelectorProperty;
        #endregion


        #region ItemsSource

        public IEnumerable ItemsSource {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        public static readonly DependencyProperty ItemsSourceProperty;
        #endregion


        #region Helpers
        /// <summary>
        /// When both arguments are the same reference, it returns list1 itself. Otherwise it walks
        /// the shorter list (list2 on a tie) and keeps each element found by Contains in the other
        /// list, preserving that order and its duplicates. For example, [1,2,2] and [2,3,4,5] give
        /// [2,2] as a new List&lt;object&gt;.
        /// </summary>
        private static IList Intersect(IList list1, IList list2) {
            if (list1 == list2)
                return list1;
            List<object> list = new List<object>();
            if (list1.Count < list2.Count) {
                foreach (object item in list1) {
                    if (list2.Contains(item))
                        list.Add(item);
                }
            }
            else {
                foreach (object item in list2) {
                    if (list1.Contains(item))
                        list.Add(item);
                }
            }
            return list;
        }
        #endregion


        #region SelectedItem
        public object SelectedItem {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
        public static readonly DependencyProperty SelectedItemProperty;

        /// <summary>
        /// Forwards the old and new values to the instance method, which only acts on the new
        /// value.
        /// </summary>
        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            MultiItemComboBox multiItemComboBox = (MultiItemComboBox)d;
            object oldSelectedItem = e.OldValue;
            object newSelectedItem = e.NewValue;
            multiItemComboBox.OnSelectedItemChanged(oldSelectedItem, newSelectedItem);
        }


        /// <summary>
        /// Pushes the new value into every selected item's property. Each binding's handler is
        /// removed during its SetValue, so the write does not trigger a recompute per item. A null
        /// value is never written, so when items disagree and SelectedItem becomes null, the items
        /// keep their own values.
        /// </summary>
        private void OnSelectedItemChanged(object oldSelectedItem, object newSelectedItem) {
            if (newSelectedItem != null) {
                Dictionary<object, CodeBinding>.ValueCollection bindings = _selectedItemCodeBindings.Values;
                foreach (CodeBinding binding in bindings) {
                    binding.ValueChanged -= OnSelectedItemBindingValueChanged;
                    binding.SetValue(newSelectedItem);
                    binding.ValueChanged += OnSelectedItemBindingValueChanged;
                }
            }
        }
        #endregion
    }
}
