/*
 * Edits one double through a text box. Typed and pasted text is rejected when
 * TextBoxFilter.FilterNumeric returns true for it. Enter, loss of keyboard focus or a call to
 * UpdateValue parse the text, clamp and perhaps round it, and write Value. Every change of Value,
 * whether from a binding or from UpdateValue, rewrites Text through ShowValue, so the text and the
 * value are kept in step in both directions.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RentaZa.DAQami.Helpers;

namespace RentaZa.DAQami.Controls {
    /// <summary>
    /// A text box for one number. Typed characters are filtered by <see cref="DataType"/>; the text
    /// becomes <see cref="Value"/>, limited to Minimum..Maximum, when Enter is pressed, when focus
    /// leaves, or when <see cref="UpdateValue"/> is called. NaN shows as empty text.
    /// </summary>
    public class NumericTextBox : TextBox {
        public static readonly DependencyProperty DataTypeProperty = DependencyProperty.Register("DataType",
            typeof(TextBoxDataType), typeof(NumericTextBox), new FrameworkPropertyMetadata(TextBoxDataType.Decimal));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum",
            typeof(double), typeof(NumericTextBox), new FrameworkPropertyMetadata(double.NegativeInfinity));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum",
            typeof(double), typeof(NumericTextBox), new FrameworkPropertyMetadata(double.PositiveInfinity));

        /// <summary>
        /// NaN is the default and shows as empty text; with two-way binding by default, a committed
        /// value flows back to the bound source.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof(double), typeof(NumericTextBox),
            new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public NumericTextBox() {
            // Pasting goes around OnPreviewTextInput, so pasted text is checked here with the same
            // filter.
            DataObject.AddPastingHandler(this, OnPaste);
        }

        public TextBoxDataType DataType {
            get { return (TextBoxDataType)GetValue(DataTypeProperty); }
            set { SetValue(DataTypeProperty, value); }
        }

        public double Minimum {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double Value {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Takes the text as the new value. Text that is not a number restores the current value.
        /// </summary>
        public void UpdateValue() {
            double parsed;
            // Parses with the current culture, the same one ShowValue formats with, so "1,5" under
            // a comma-decimal culture reads as 1.5; NumberStyles.Float allows a sign, a decimal
            // point and an exponent but no thousands separators.
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out parsed)) {
                // Clamps first, for example Minimum 0 and Maximum 10 turn "12.7" into 10.
                parsed = Math.Max(Minimum, Math.Min(Maximum, parsed));
                if (DataType == TextBoxDataType.Integer || DataType == TextBoxDataType.UnsignedInteger)
                    parsed = Math.Round(parsed);
                // Equals, unlike ==, treats NaN as equal to NaN, so parsing the culture's NaN
                // symbol while Value is already NaN changes nothing.
                if (!parsed.Equals(Value))
                    Value = parsed;
            }
            // When parsing fails or the value is unchanged, OnValueChanged does not fire, so this
            // call is what restores or normalizes the text, for example "007" back to "7".
            ShowValue();
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e) {
            // A true result from the filter means reject; marking the event handled keeps the
            // characters out of the text.
            if (TextBoxFilter.FilterNumeric(e.Text, DataType))
                e.Handled = true;
            base.OnPreviewTextInput(e);
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                UpdateValue();
                // Handled stops the Enter key event from bubbling on to parent elements once base
                // handling has run.
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e) {
            UpdateValue();
            base.OnLostKeyboardFocus(e);
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e) {
            var text = e.DataObject.GetData(typeof(string)) as string;
            // Non-text data or any rejected character cancels the whole paste; nothing is partly
            // inserted.
            if (text == null || TextBoxFilter.FilterNumeric(text, DataType))
                e.CancelCommand();
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ((NumericTextBox)d).ShowValue();
        }

        private void ShowValue() {
            Text = double.IsNaN(Value) ? string.Empty : Value.ToString(CultureInfo.CurrentCulture);
        }
    }
}
