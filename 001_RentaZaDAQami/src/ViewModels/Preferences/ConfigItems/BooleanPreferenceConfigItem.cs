using RentaZa.DAQami.Service.Preferences;
namespace RentaZa.DAQami.ViewModels.Preferences.ConfigItems
{
    /// <summary>
    /// A <see cref="PreferenceConfigItem{T}"/> that handles a preference that uses a boolean data type
    /// as its underlying data.
    /// </summary>
    public class BooleanPreferenceConfigItem : PreferenceConfigItem<bool>
    {
        /// <summary>
        /// Holds the same preference as the base class; nothing in this class reads it.
        /// </summary>
        private BooleanPreference _pref;

        /// <summary>
        /// Initializes a new instance of the <see cref="BooleanPreferenceConfigItem"/> class.
        /// </summary>
        /// <param name="label">The user friendly label that will be displayed for this preference</param>
        /// <param name="description">The user friendly description of the preference that will be displayed
        /// as a tool tip.</param>
        public BooleanPreferenceConfigItem(BooleanPreference pref, string label, string description) : base(pref, label, description)
        {
            _pref = pref;
        }
    }
}
