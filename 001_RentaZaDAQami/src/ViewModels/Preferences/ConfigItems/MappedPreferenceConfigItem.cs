using System.Collections.Generic;
using RentaZa.DAQami.Service.Preferences;

namespace RentaZa.DAQami.ViewModels.Preferences.ConfigItems
{
    /// <summary>
    /// A <see cref="PreferenceConfigItem{T}"/> that handles preferences that use a <see cref="MappedValuePreference{T}"/>
    /// as their underlying data type, where <see cref="MappedValuePreference{T}"/> refers to a preference that maps data type T
    /// to an array containing required values set based upon the preference value.
    /// </summary>
    /// <typeparam name="T">The underlying data type of the preference being represented by this instance.</typeparam>
    public class MappedPreferenceConfigItem<T> : PreferenceConfigItem<T> 
    {
        /// <summary>
        /// The caller supplies the choices and this list is stored by reference, so changes the
        /// caller makes later show up in the dialog.
        /// </summary>
        private IList<T> _availableValues;

        /// <summary>
        /// Initializes a new instance of the <see cref="MappedPreferenceConfigItem{T}"/> class.
        /// </summary>
        /// <param name="pref">The preferene</param>
        public MappedPreferenceConfigItem(MappedValuePreference<T> pref, string label, string description, IList<T> availableValues) 
            : base(pref, label, description)
        {
            // No check is made that the preference's current value is one of these choices.
            _availableValues = availableValues;
        }

       /// <summary>
        /// Gets the list of available values corresponding to the mapped preferences.
        /// </summary>
        public IList<T> AvailableValues
        {
            get
            {
                return _availableValues;
            }
        }
    }
}
