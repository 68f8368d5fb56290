// Stand-in for Telerik.Windows.Controls.StyleManager (Telerik UI for WPF): the inherited attached
// Theme property. Setting it restyles nothing; it is read back by GetTheme.
using System.Windows;

namespace Telerik.Windows.Controls
{
    public static class StyleManager
    {
        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.RegisterAttached("Theme", typeof(Theme), typeof(StyleManager),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static Theme GetTheme(DependencyObject element)
        {
            return (Theme)element.GetValue(ThemeProperty);
        }

        public static void SetTheme(DependencyObject element, Theme value)
        {
            element.SetValue(ThemeProperty, value);
        }
    }
}
