/*
 * Shows and edits one numeric value shared by all items currently selected in a Selector, reading
 * and writing each item's property at ValuePath. Changing the selection, ValuePath or the Selector
 * rebuilds a dictionary of CodeBinding objects, one per selected item. Each change recomputes the
 * combined Value, which is the common number when all items agree and NaN otherwise. Setting Value
 * to a number writes it back through every binding. Loading re-creates the bindings and unloading
 * detaches them, so item subscriptions exist only while the control is loaded.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RentaZa.DAQami.Helpers;

namespace RentaZa.DAQami.Controls {
    public class MultiItemNumericTextBox : Control {
        /// <summary>
        /// Identifies the <see cref="DataType"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DataTypeProperty = DependencyProperty.Register("DataType",
            typeof(TextBoxDataType), typeof(MultiItemNumericTextBox), new FrameworkPropertyMetadata());

        /// <summary>
        /// Identifies the <see cref="Minimum"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", 
            typeof(double), typeof(MultiItemNumericTextBox), new FrameworkPropertyMetadata(double.NegativeInfinity));

        /// <summary>
        /// Identifies the <see cref="Maximum"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum",
            typeof (double), typeof (MultiItemNumericTextBox), new FrameworkPropertyMetadata(double.PositiveInfinity));

        /// <summary>
        /// Identifies the <see cref="ValuePath"/> dependency property.
        /// </summary>
        public static DependencyProperty ValuePathProperty = DependencyProperty.Register("ValuePath", typeof(string),
            typeof(MultiItemCheckBox), new PropertyMetadata(OnValuePathChanged));

        /// <summary>
        /// Identifies the <see cref="Selector"/> dependency property.
        /// </summary>
        public static DependencyProperty SelectorProperty = DependencyProperty.Register("Selector", typeof(Selector),
            typeof(MultiItemNumericTextBox), new PropertyMetadata(OnSelectorChanged));

        /// <summary>
        /// Identifies the <see cref="Value"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof (double), typeof (MultiItemNumericTextBox),
            new FrameworkPropertyMetadata(double.NaN, OnValueChanged));

        static MultiItemNumericTextBox() {
            // Points the default style lookup at this type, so the template that provides
            // PART_NumericTextBox is found.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiItemNumericTextBox),
                new FrameworkPropertyMetadata(typeof(MultiItemNumericTextBox)));
        }

        /// <summary>
        /// Maps each selected item to the binding that watches its ValuePath property; every
        /// binding stored here is subscribed to OnBindingValueChanged, and entries are unsubscribed
        /// before they are removed.
        /// </summary>
        private readonly Dictionary<object, CodeBinding> _codeBindings = new Dictionary<object, CodeBinding>();

        public MultiItemNumericTextBox() {
            // Keyboard focus skips this wrapper and goes to the text box inside its template.
            IsTabStop = false;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Set in OnApplyTemplate; stays null until the template is applied, or if the template has
        /// no such part.
        /// </summary>
        private NumericTextBox _numericTextBox;

        private void OnUnloaded(object sender, RoutedEventArgs e) {
            if (_numericTextBox != null) {
                // Runs before the bindings are detached, so any value the text box commits here
                // still reaches the selected items.
                _numericTextBox.UpdateValue();
            }
            foreach (var codeBinding in _codeBindings.Values) {
                codeBinding.ValueChanged -= OnBindingValueChanged;
            }
            _codeBindings.Clear();
        }

        private void OnLoaded(object sender, RoutedEventArgs e) {
            // OnUnloaded dropped the bindings, so a reload rebuilds them from the current
            // selection.
            ResetCodeBindings(Selector);
        }

        public TextBoxDataType DataType {
            get { return (TextBoxDataType)GetValue(DataTypeProperty); }
            set { SetValue(DataTypeProperty, value); }
        }

        public double Minimum {
            get { return (double) GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum {
            get { return (double) GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public string ValuePath {
            get { return (string)GetValue(ValuePathProperty); }
            set { SetValue(ValuePathProperty, value); }
        }

        private static void OnValuePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var instance = (MultiItemNumericTextBox)d;
            // Existing bindings read the old path, so all of them are rebuilt for the new one.
            instance.ResetCodeBindings(instance.Selector);
        }

        public Selector Selector {
            get { return (Selector)GetValue(SelectorProperty); }
            set { SetValue(SelectorProperty, value); }
        }

        private static void OnSelectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var instance = (MultiItemNumericTextBox)d;
            var oldSelector = e.OldValue as Selector;
            var newSelector = e.NewValue as Selector;
            instance.OnSelectorChanged(oldSelector, newSelector);
        }

        private void OnSelectorChanged(Selector oldSelector, Selector newSelector) {
            if (oldSelector != null) {
                // Weak subscription, so the selector's event does not keep this control alive.
                WeakEventManager<Selector, SelectionChangedEventArgs>.RemoveHandler(
                    oldSelector, "SelectionChanged", OnSelectionChanged);
            }
            if (newSelector != null) {
                WeakEventManager<Selector, SelectionChangedEventArgs>.AddHandler(
                    newSelector, "SelectionChanged", OnSelectionChanged);
            }
            ResetCodeBindings(newSelector);
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
            // SelectionChanged is a routed event and also bubbles up from nested selectors, such
            // as a combo box inside an item template; only changes from the bound selector itself
            // are used.
            if (e.OriginalSource == Selector) {
                if (e.RemovedItems != null) {
                    foreach (var removedItem in e.RemovedItems) {
                        CodeBinding binding;
                        // Removed items that have no binding are ignored.
                        if (_codeBindings.TryGetValue(removedItem, out binding)) {
                            binding.ValueChanged -= OnBindingValueChanged;
                            _codeBindings.Remove(removedItem);
                        }
                    }
                }
                if (e.AddedItems != null) {
                    foreach (var addedItem in e.AddedItems) {
                        var binding = new CodeBinding(addedItem, ValuePath);
                        binding.ValueChanged += OnBindingValueChanged;
                        _codeBindings.Add(addedItem, binding);
                    }
                }
                // For example, with two items at 5 selected, adding a third at 7 turns Value into
                // NaN.
                UpdateCombinedValue();
            }
        }

        private void ResetCodeBindings(Selector selector) {
            foreach (var codeBinding in _codeBindings.Values) {
                codeBinding.ValueChanged -= OnBindingValueChanged;
            }
            _codeBindings.Clear();
            {
                IList selectedItems = null;
                if (selector != null) {
                    // Throws for selector types other than ListBox and MultiSelector.
                    selectedItems = MultiItemUtils.GetSelectedItems(selector);
                    foreach (var selectedItem in selectedItems) {
                        var binding = new CodeBinding(selectedItem, ValuePath);
                        binding.ValueChanged += OnBindingValueChanged;
                        _codeBindings.Add(selectedItem, binding);
                    }
                }
                UpdateCombinedValue();
            }
        }

        private void OnBindingValueChanged(object sender, System.EventArgs e) {
            UpdateCombinedValue();
        }

        /// <summary>
        /// Folds all bound values into one. The first value is converted and kept as d, and then
        /// each binding, including the first, must be non-null, convertible and equal to d. Values
        /// 2.5 and 2.5 give 2.5, while 2.5 and 3, or 2.5 and null, give NaN, and no bindings also
        /// gives NaN. Numbers are compared after conversion, so an int 3 and a double 3.0 agree.
        /// </summary>
        private void UpdateCombinedValue() {

            Dictionary<object, CodeBinding>.ValueCollection bindings = _codeBindings.Values;
            if (bindings.Count > 0) {
                object value = bindings.First().GetValue();
                double d;
                try {
                    d = System.Convert.ToDouble(value);
                } catch (System.InvalidCastException) {
                    Value = double.NaN;
                    return;
                }
                foreach (var binding in bindings) {
                    value = binding.GetValue();
                    if (value == null) {
                        Value = double.NaN;
                        return;
                    }
                    double p;
                    try {
                        p = System.Convert.ToDouble(value);
                    } catch (System.InvalidCastException) {
                        Value = double.NaN;
                        return;
                    }
                    // Exact comparison: values that differ only by rounding still make the result
                    // NaN.
                    if (p != d) {
                        Value = double.NaN;
                        return;
                    }
                }
                // When this changes Value, OnValueChanged writes the same d back to every binding.
                Value = d;
            } else {
                Value = double.NaN;
            }
        }

        public double Value {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var instance = (MultiItemNumericTextBox) d;
            var value = (double) e.NewValue;
            instance.OnValueChanged(value);
        }

        private void OnValueChanged(double newValue) {
            // NaN stands for mixed or unknown values and is never written, so the items keep their
            // own values.
            if (!double.IsNaN(newValue)) {
                Dictionary<object, CodeBinding>.ValueCollection bindings = _codeBindings.Values;
                foreach (var binding in bindings) {
                    // Unsubscribed around the write, so the binding's own change notification does
                    // not re-enter UpdateCombinedValue while other items still hold their old
                    // values.
                    binding.ValueChanged -= OnBindingValueChanged;
                    binding.SetValue(newValue);
                    binding.ValueChanged += OnBindingValueChanged;
                }
            }
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            // The direct cast throws if the part exists but is not a NumericTextBox; a missing
            // part leaves the field null.
            _numericTextBox = (NumericTextBox)GetTemplateChild("PART_NumericTextBox");
        }
    }
}
