using RentaZa.DAQami.Service.Preferences;
namespace RentaZa.DAQami.ViewModels.Preferences.ConfigItems
{
    /// <summary>
    /// An abstract class used to load and cache a preference value for display. Used to aid
    /// in building dialogs that prompt the user for input.
    /// </summary>
    /// <typeparam name="T">The underlying data type of the related <see cref="Preference{T}"/></typeparam>
    public abstract class PreferenceConfigItem<T> : ViewModel, IPreferenceConfigItem
    {
        #region Data

        /// <summary>
        /// The preference is written only by Save, so edits stay local until then and a cancelled
        /// dialog leaves the stored preference untouched.
        /// </summary>
        private Preference<T> _pref;
        private T _value;
        private string _label;
        private string _description;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PreferenceConfigItem{T}"/> class.
        /// </summary>
        /// <param name="pref">The <see cref="Preference{T}"/> that this instance will display.</param>
        /// <param name="label">The label that will displayed in the GUI for this preference.</param>
        /// <param name="description">The description to be used as a tool tip for the GUI representation
        /// of this preference.</param>
        public PreferenceConfigItem(Preference<T> pref, string label, string description)
        {
            _pref = pref;
            // Goes through the setter, which raises PropertyChanged during construction whenever
            // the stored value is not null or default.
            Value = pref.Value;
            _label = label;
            _description = description;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the description of the preference.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
        }

        /// <summary>
        /// Gets the user friendly name that will be displayed for this preference.
        /// </summary>
        public string Label
        {
            get
            {
                return _label;
            }
        }
        
        /// <summary>
        /// Gets which category the preference belongs to.
        /// </summary>
        public PreferenceCategory Category
        {
            get
            {
                return _pref.Category;
            }
        }

        /// <summary>
        /// A cached representaiton of the preference's value.
        /// </summary>
        public T Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Raises PropertyChanged only on a real change; a null value and a null field
                // count as equal, and the non-null side is the one asked for Equals so the check
                // never calls a method on null.
                if((value == null && _value != null) || (value != null && !value.Equals(_value)))
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Saves the local data for the preference. This needs to be called on each preference independently in order
        /// to save the preference's data.
        /// </summary>
        public void Save()
        {
            // Writes back the cached value even if it never changed.
            _pref.Value = this.Value;
        }

        #endregion
    }
}
