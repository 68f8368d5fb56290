/*
 * Gathers the choice lists a display settings view offers: colour swatches, the light and dark
 * themes, and three localized x-axis modes.
 */
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Resources;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace RentaZa.DAQami.ViewModels.Displays.Settings
{
    public class DisplaySettingsResources
    {
        public List<SolidColorBrush> Swatches { get; private set; }
        public List<DisplayTheme> Themes { get; private set; }
        public List<string> XAxisModes { get; private set; }

        public DisplaySettingsResources()
        {
            // ToList copies the swatches into a new list for each instance, so adding to or
            // removing from it leaves ColorSwatches.AllSwatches unchanged.
            Swatches = ColorSwatches.AllSwatches.ToList();
            Themes = new List<DisplayTheme>() { DisplayThemes.LightTheme, DisplayThemes.DarkTheme };
            XAxisModes = new List<string>()
            {
                LocalizedDisplaySettingsProperties.DisplayMode_RelativeTime,
                LocalizedDisplaySettingsProperties.DisplayMode_AbsoluteTime,
                LocalizedDisplaySettingsProperties.DisplayMode_Samples
            };
        }
    }
}
