using System.Collections.Generic;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.ViewModels.Preferences.ConfigItems;

namespace RentaZa.DAQami.ViewModels.Preferences.Categories
{
    /// <summary>
    /// Represents preferences related to the GUI, device behavior, and project settings.
    /// </summary>
    public class GeneralPreferenceCategory : PreferenceCategoryViewModel
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralPreferenceCategory"/> class.
        /// </summary>
        public GeneralPreferenceCategory() : base(BuildConfigItems())
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Built once per category instance; each item copies the current preference value when it
        /// is constructed, so a new dialog shows the values saved at that moment.
        /// </summary>
        private static IList<IPreferenceConfigItem> BuildConfigItems()
        {
            // The tooltip switch is listed before the default config folder.
            return new List<IPreferenceConfigItem>
            {
                new BooleanPreferenceConfigItem(App.Services.Preferences.ShowToolTips,
                LocalizedPreferences.PrefShowTooltips, LocalizedPreferences.DescShowToolTipsDescription),

                new FolderPathPreferenceConfigItem(App.Services.Preferences.DefaultConfigFilePath,
                LocalizedPreferences.PrefDefaultConfigFilePath, LocalizedPreferences.DescDefaultConfigFilePath)
            };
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
                return LocalizedPreferenceCategory.General;
            }
        }

        #endregion
    }
}
