// Stand-in for Telerik.Windows.Controls.Theme (Telerik UI for WPF). Themes are not rebuilt: a
// theme object is only carried by StyleManager so callers can copy it from one element to another.
namespace Telerik.Windows.Controls
{
    public class Theme
    {
    }
}
