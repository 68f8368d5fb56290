using RentaZa.DAQami.Service.Preferences;

namespace RentaZa.DAQami.ViewModels.Preferences.ConfigItems
{
    /// <summary>
    /// A <see cref="PreferenceConfigItem{T}"/> that handles <see cref="StringPreference"/> instances.
    /// </summary>
    public class StringPreferenceConfigItem : PreferenceConfigItem<string>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StringPreferenceConfigItem"/> class.
        /// </summary>
        /// <param name="label">The user friendly label that will be displayed for this preference.</param>
        /// <param name="description">The user friendly description of the preference that will be displayed
        /// as a tool tip.</param>
        public StringPreferenceConfigItem(StringPreference pref, string label, string description) : base(pref, label, description)
        {

        }
    }
}
