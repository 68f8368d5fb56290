using System.Windows.Controls;

namespace RentaZa.DAQami.Views.ConfigPanelViews
{
  /// <summary>
  /// Interaction logic for ConfigPanel.xaml
  /// </summary>
  public partial class ConfigPanel : UserControl
  {
    /// <summary>
    /// Hosts the device, channel, rate and trigger tabs; all behaviour lives in XAML.
    /// </summary>
    public ConfigPanel()
    {
      InitializeComponent();
    }
  }
}
