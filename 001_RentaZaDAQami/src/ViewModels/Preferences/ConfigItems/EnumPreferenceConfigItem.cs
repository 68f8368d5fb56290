using System;
using System.Collections.Generic;
using System.Linq;
using RentaZa.DAQami.Service.Preferences;

namespace RentaZa.DAQami.ViewModels.Preferences.ConfigItems
{
    /// <summary>
    /// A <see cref="PreferenceConfigItem{T}"/> that handles preferences that use an <see cref="EnumPreference{T}"/> 
    /// as their underlying data type.
    /// </summary>
    /// <typeparam name="T">The inderlying data type of the preference being represented by this instance.</typeparam>
    public class EnumPreferenceConfigItem<T> : PreferenceConfigItem<T> where T : struct, IConvertible
    {
        private IList<T> _availableValues;
        private EnumPreference<T> _pref;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumPreferenceConfigItem{T}"/> class.
        /// </summary>
        /// <param name="pref">The preference.</param>
        /// <param name="label">The user friendly label that will be displayed for this preference.</param>
        /// <param name="description">The user friendly description of the preference that will be displayed
        /// as a tool tip.</param>
        public EnumPreferenceConfigItem(EnumPreference<T> pref, string label, string description) : base(pref, label, description)
        {
            _pref = pref;

            // Enum.GetValues lists values sorted by their underlying numbers, so the dialog shows
            // them in that order, and members sharing a number each appear.
            var availVals = new List<T>();

            // The struct, IConvertible constraint also lets non-enum types through; for those,
            // Enum.GetValues throws ArgumentException when the item is built.
            foreach (T val in Enum.GetValues(typeof(T)).Cast<T>())
            {
                availVals.Add(val);
            }

            _availableValues = availVals;
        }

        /// <summary>
        /// Gets the list of available enum values that correspond to the preference.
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
