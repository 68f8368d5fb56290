/*
 * Registers an attached boolean named IsRadioButton for menu items, defaulting to false, with
 * typed get and set accessors so XAML and code can set the flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace RentaZa.DAQami.Helpers.Extensions
{
    public static class MenuItemExtensions
    {
        public static readonly DependencyProperty IsRadioButtonProperty = DependencyProperty.RegisterAttached("IsRadioButton", typeof(bool),
            typeof(MenuItemExtensions), new UIPropertyMetadata(false));

        public static void SetIsRadioButton(MenuItem target, bool value)
        {
            target.SetValue(IsRadioButtonProperty, value);
        }

        public static bool GetIsRadioButton(MenuItem target)
        {
            // Unboxing to bool works because the property is registered as bool with a default of
            // false.
            return (bool)target.GetValue(IsRadioButtonProperty);
        }
    }
}
