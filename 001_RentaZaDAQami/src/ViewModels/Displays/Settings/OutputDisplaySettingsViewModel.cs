/*
 * Output displays use the base settings behaviour unchanged, and the constructor only forwards the
 * output display model.
 */
using Telerik.Windows.Controls;

namespace RentaZa.DAQami.ViewModels.Displays.Settings
{
    public class OutputDisplaySettingsViewModel : SettingsViewModel
    {
        public OutputDisplaySettingsViewModel(OutputDisplayModel outputDisplayModel) : base(outputDisplayModel)
        {
        }
    }
}
