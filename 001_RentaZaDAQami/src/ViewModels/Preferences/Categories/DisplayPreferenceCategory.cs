using System.Collections.Generic;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.ViewModels.Displays;
using RentaZa.DAQami.ViewModels.Preferences.ConfigItems;
using RentaZa.DAQami.Helpers;

namespace RentaZa.DAQami.ViewModels.Preferences.Categories
{
    /// <summary>
    /// Represents preferences specific to display chart windows.
    /// </summary>
    public class DisplayPreferenceCategory : PreferenceCategoryViewModel
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DisplayPreferenceCategory"/> class.
        /// </summary>
        public DisplayPreferenceCategory() : base(BuildConfigItems())
        {

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the config items.
        /// </summary>
        private static IList<IPreferenceConfigItem> BuildConfigItems()
        {
            // Items appear in the dialog in the order they are added here, so the theme choice is
            // listed above the x-axis mode.
            var items = new List<IPreferenceConfigItem>();

            // Only these two themes are offered in the dialog; a theme left out of this array
            // cannot be chosen even if the preference supports it.
            var availableThemes = new[] { DisplayThemes.LightTheme, DisplayThemes.DarkTheme };
            items.Add(new MappedPreferenceConfigItem<DisplayTheme>(App.Services.Preferences.DefaultDisplayTheme,
                LocalizedPreferences.PrefDisplayTheme, LocalizedPreferences.DescDisplayTheme, availableThemes));

            // The choices for the x-axis mode come from every member of XAxisDisplayModes, so
            // adding an enum member adds it to the dialog.
            items.Add(new EnumPreferenceConfigItem<XAxisDisplayModes>(App.Services.Preferences.XAxisDisplayMode,
                LocalizedPreferences.PrefXAxisDisplayMode, LocalizedPreferences.DescXAxisDisplayMode));

            return items;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Gets the name of the category.
        /// </summary>
        public override string Name
        {
            get
            {
                return LocalizedPreferenceCategory.Display;
            }
        }

        #endregion
    }
}
