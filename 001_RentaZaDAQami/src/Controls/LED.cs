/*
 * Shows a boolean Value by switching between the True and False visual states of the ValueStates
 * group in its template. Value changes move to the new state with transitions, and applying a
 * template sets the matching state without transitions so a fresh template shows the current value
 * at once.
 */
namespace RentaZa.DAQami.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    [TemplateVisualState(Name = "False", GroupName = "ValueStates")]
    [TemplateVisualState(Name = "True", GroupName = "ValueStates")]
    public class LED : ContentControl
    {
        public static readonly DependencyProperty ValueProperty;


        static LED()
        {
            ValueProperty = DependencyProperty.Register("Value", typeof(bool), typeof(LED), new FrameworkPropertyMetadata(false, OnValueChanged));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LED), new FrameworkPropertyMetadata(typeof(LED)));
        }


        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LED led = (LED)d;
            // WPF calls this only when the value really changes; with the default false, an LED
            // left false gets its state only from OnApplyTemplate.
            led.OnValueChanged((bool)e.NewValue);
        }


        private void OnValueChanged(bool newValue)
        {
            if (newValue)
                VisualStateManager.GoToState(this, "True", true);
            else
                VisualStateManager.GoToState(this, "False", true);
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            VisualStateManager.GoToState(this, Value ? "True" : "False", false);
        }


        public bool Value
        {
            get { return (bool)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
