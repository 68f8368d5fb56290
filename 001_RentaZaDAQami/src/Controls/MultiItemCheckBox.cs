/*
 * A WPF content control that shows one three-state check value for all the items currently
 * selected in a Selector. It keeps one CodeBinding per selected item, keyed by the item and built
 * from IsCheckedPath. The set of bindings is rebuilt when the control loads, when the selector
 * changes or when the path changes, and it is patched item by item on selection changes. Any
 * change in a binding recomputes IsChecked, while setting IsChecked to true or false writes that
 * value back through every binding. Unloading detaches and drops all bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RentaZa.DAQami.Helpers;

namespace RentaZa.DAQami.Controls
{
    public class MultiItemCheckBox : ContentControl
    {
        /// <summary>
        /// Filled from the PART_CheckBox template part when the template is applied.
        /// </summary>
        private CheckBox _checkBox;

        /// <summary>
        /// Changing the path rebuilds every binding, because each CodeBinding is created with the
        /// path current at that moment.
        /// </summary>
        public static DependencyProperty IsCheckedPathProperty = DependencyProperty.Register("IsCheckedPath", typeof(string), typeof(MultiItemCheckBox),
            new PropertyMetadata(OnIsCheckedPathChanged));

        public static DependencyProperty SelectorProperty = DependencyProperty.Register("Selector", typeof(Selector), typeof(MultiItemCheckBox),
            new PropertyMetadata(OnSelectorChanged));

        /// <summary>
        /// Null stands for an empty selection, a mixed selection or a value that is not a bool;
        /// only a true or false value is pushed back to the items.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = 
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(MultiItemCheckBox), 
            new FrameworkPropertyMetadata(OnIsCheckedChanged));

        static MultiItemCheckBox() => DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiItemCheckBox), new FrameworkPropertyMetadata(typeof(MultiItemCheckBox)));
        
        /// <summary>
        /// Keyed by the selected item object, so adding an item that is already present makes
        /// Dictionary.Add throw an ArgumentException.
        /// </summary>
        private readonly Dictionary<object, CodeBinding> _codeBindings = new Dictionary<object, CodeBinding>();

        public MultiItemCheckBox()
        {
            // The wrapper itself is skipped in tab navigation.
            IsTabStop = false;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }
        
        /// <summary>
        /// IsChecked is not recomputed here, so it keeps its last value until OnLoaded rebuilds the
        /// bindings.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            foreach(var codeBinding in _codeBindings.Values)
            {
                codeBinding.ValueChanged -= OnBindingValueChanged;
            }

            _codeBindings.Clear();
        }

        /// <summary>
        /// Restores the bindings that OnUnloaded cleared, since a control can be loaded again after
        /// being unloaded.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ResetCodeBindings(Selector);
        }

        public string IsCheckedPath
        {
            get => (string)GetValue(IsCheckedPathProperty);
            set => SetValue(IsCheckedPathProperty, value);
        }

        private static void OnIsCheckedPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MultiItemCheckBox)d;
            control.ResetCodeBindings(control.Selector);
        }

        public Selector Selector
        {
            get
            {
                return (Selector)GetValue(SelectorProperty);
            }
            set
            {
                SetValue(SelectorProperty, value);
            }
        }

        private static void OnSelectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MultiItemCheckBox)d;
            var oldSelector = e.OldValue as Selector;
            var newSelector = e.NewValue as Selector;
            control.OnSelectorChanged(oldSelector, newSelector);
        }

        /// <summary>
        /// A weak subscription means the selector's event does not keep this control alive; the old
        /// selector is detached first so its selection changes stop arriving.
        /// </summary>
        private void OnSelectorChanged(Selector oldSelector, Selector newSelector)
        {
            if (oldSelector != null)
            {
                WeakEventManager<Selector, SelectionChangedEventArgs>.RemoveHandler(oldSelector, nameof(Selector.SelectionChanged), OnSelectionChanged);
            }

            if (newSelector != null)
            {
                WeakEventManager<Selector, SelectionChangedEventArgs>.AddHandler(newSelector, nameof(Selector.SelectionChanged), OnSelectionChanged);
            }

            ResetCodeBindings(newSelector);
        }

        /// <summary>
        /// Stale bindings are detached before clearing so they can no longer trigger recomputation.
        /// A null item list leaves the dictionary empty, which makes IsChecked null.
        /// </summary>
        private void ResetCodeBindings(Selector selector)
        {
            foreach (var codeBinding in _codeBindings.Values)
            {
                codeBinding.ValueChanged -= OnBindingValueChanged;
            }
            _codeBindings.Clear();
            
            var items = MultiItemUtils.GetSelectedItems(selector);
            if (items != null)
            {
                foreach (var item in items)
                {
                    var codeBinding = new CodeBinding(item, IsCheckedPath);
                    codeBinding.ValueChanged += OnBindingValueChanged;
                    _codeBindings.Add(item, codeBinding);
                }
            }
            
            UpdateCombinedValue();
        }

        private void OnBindingValueChanged(object sender, EventArgs e)
        {
            UpdateCombinedValue();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event and can bubble up from selectors nested inside
            // the bound one; only changes raised by the bound selector itself are applied.
            if (e.OriginalSource == Selector)
            {
                if (e.RemovedItems != null)
                {
                    foreach (var item in e.RemovedItems)
                    {
                        // Items that were never tracked are ignored instead of raising an error.
                        if (_codeBindings.TryGetValue(item, out CodeBinding codeBinding))
                        {
                            codeBinding.ValueChanged -= OnBindingValueChanged;
                            _codeBindings.Remove(item);
                        }
                    }
                }
                     
                if (e.AddedItems != null)
                {
                    foreach (var item in e.AddedItems)
                    {
                        var codeBinding = new CodeBinding(item, IsCheckedPath);
                        codeBinding.ValueChanged += OnBindingValueChanged;
                        _codeBindings.Add(item, codeBinding);
                    }
                }

                UpdateCombinedValue();
            }
        }
        
        /// <summary>
        /// With values true, true, false the first value is true and the loop meets false, so
        /// IsChecked becomes null. With true, true, true it becomes true, and any non-bool value
        /// such as a string gives null. The loop checks the first binding again, which is harmless.
        /// </summary>
        private void UpdateCombinedValue()
        {
            var codeBindings = _codeBindings.Values;
            if (codeBindings.Count > 0)
            {
                var first = codeBindings.First().GetValue();
                if (first == null || !(first is bool))
                {
                    IsChecked = null;
                    return;
                }

                bool yesNo = (bool)first;
                foreach (var codeBinding in codeBindings)
                {
                    var value = codeBinding.GetValue();
                    if (value == null || !(value is bool))
                    {
                        IsChecked = null;
                        return;
                    }

                    if (yesNo != (bool)value)
                    {
                        IsChecked = null;
                        return;
                    }
                }

                IsChecked = yesNo;
            }
            else
            {
                IsChecked = null;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A missing part yields null; a part that is not a CheckBox makes the cast throw
            // InvalidCastException.
            _checkBox = (CheckBox)GetTemplateChild("PART_CheckBox");
        }

        private static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MultiItemCheckBox)d;
            bool? oldValue = (bool?)e.OldValue;
            bool? newValue = (bool?)e.NewValue;
            control.OnIsCheckedChanged(oldValue, newValue);
        }
                
        /// <summary>
        /// A null value is ignored so that a mixed state never overwrites the items. The handler is
        /// detached around each write: otherwise, if SetValue raised ValueChanged,
        /// UpdateCombinedValue would run between items, see a mix of values and reset IsChecked to
        /// null partway through the loop.
        /// </summary>
        private void OnIsCheckedChanged(bool? oldValue, bool? newValue)
        {
            if (newValue.HasValue)
            {
                foreach (var kv in _codeBindings)
                {
                    var codeBinding = kv.Value;
                    codeBinding.ValueChanged -= OnBindingValueChanged;
                    codeBinding.SetValue(newValue.Value);
                    codeBinding.ValueChanged += OnBindingValueChanged;
                }
            }
        }

        public bool? IsChecked
        {
            get
            {
                return (bool?)GetValue(IsCheckedProperty);
            }
            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }
    }
}
