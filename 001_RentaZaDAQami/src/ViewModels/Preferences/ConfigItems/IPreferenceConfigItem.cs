using RentaZa.DAQami.Service.Preferences;

namespace RentaZa.DAQami.ViewModels.Preferences.ConfigItems {

    // Definition of what the preference config class in the UI must provide. 
    public interface IPreferenceConfigItem {

        /// <summary>
        /// Save writes this item's settings, grouped under the category given here.
        /// </summary>
        PreferenceCategory Category { get; }

        void Save();
    }
}
