// Stand-in for Telerik.Windows.Controls.Office_BlueTheme (Telerik UI for WPF). It changes no
// styles; it only marks an element as using that theme.
namespace Telerik.Windows.Controls
{
    public class Office_BlueTheme : Theme
    {
    }
}
