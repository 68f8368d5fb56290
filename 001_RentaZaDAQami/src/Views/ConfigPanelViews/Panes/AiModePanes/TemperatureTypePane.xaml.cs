using System.Windows;
using System.Windows.Controls;
using RentaZa.DAQami.ViewModels.ConfigPanel.Panes;
using RentaZa.DAQami.ViewModels.ConfigPanel.Panes.AiModePanes;
using RentaZa.DAQami.Models.ConfigPanel;
using HAL;
using HALAI = HAL.Library.AiModule;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Panes.AiModePanes
{
    /// <summary>
    /// Interaction logic for TemperatureTypePane.xaml
    /// </summary>
    public partial class TemperatureTypePane : AiModePane
    {
        public TemperatureTypePane()
        {
            // Creates the units combo box, which accepts custom entries.
            InitializeComponent();
        }
    }
}
