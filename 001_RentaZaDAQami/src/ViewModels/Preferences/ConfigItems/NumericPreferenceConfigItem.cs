using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Service.Preferences;
using RentaZa.DAQami.Shared;
namespace RentaZa.DAQami.ViewModels.Preferences.ConfigItems
{
    /// <summary>
    /// A <see cref="PreferenceConfigItem{T}"/> that deals with preferences that have numeric data types as
    /// their underlying data.
    /// </summary>
    /// <typeparam name="T">The underlying data type of the preference being represented by this instance.
    /// T must be an arithmetic type.</typeparam>
    public class NumericPreferenceConfigItem<T> : PreferenceConfigItem<T> where T : struct, System.IConvertible
    {
        /// <summary>
        /// Limits are stored as double whatever T is, so one item type can carry bounds for int,
        /// hex or floating-point preferences.
        /// </summary>
        private double _maximum;
        private double _minimum;
        private TextBoxDataType _dataType;

        /// <summary>
        /// Initializes a new instance of the <see cref="NumericPreferenceConfigItem{T}"/> class.
        /// </summary>
        /// <param name="pref">The preference.</param>
        /// <param name="minimum">The minimum value that the user can assign to the preference.</param>
        /// <param name="maximum">The maximum value that the user can assign to the preference.</param>
        /// <param name="dataType">Indicates that acceptable inputs from the user, such as hexadecimal/double/int etc.</param>
        /// <param name="label">The user friendly label that will be displayed for this preference.</param>
        /// <param name="description">The user friendly description of the preference that will be displayed
        /// as a tool tip.</param>
        public NumericPreferenceConfigItem(PrimitivePreference<T> pref, double minimum, double maximum, TextBoxDataType dataType, string label, string description)
            : base(pref, label, description)
        {
            // Checked at run time because the generic constraint cannot restrict T to numeric
            // types; it runs after the base constructor has already cached the value.
            if (!MathUtils.IsNumericType<T>(false))
            {
                throw new System.ArgumentException("T must be a numeric type");
            }

            // No check is made that minimum is not above maximum, nor that the current value lies
            // within them.
            this.Minimum = minimum;
            this.Maximum = maximum;
            this.DataType = dataType;
        }

        /// <summary>
        /// Gets or sets the data type.
        /// </summary>
        public TextBoxDataType DataType
        {
            get
            {
                return _dataType;
            }
            set
            {
                if (_dataType != value)
                {
                    _dataType = value;
                    OnPropertyChanged(() => this.DataType);
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        public double Minimum
        {
            get
            {
                return _minimum;
            }
            set
            {
                if (_minimum != value)
                {
                    _minimum = value;
                    OnPropertyChanged(() => this.Minimum);
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        public double Maximum
        {
            get
            {
                return _maximum;
            }
            set
            {
                if (_maximum != value)
                {
                    _maximum = value;
                    OnPropertyChanged(() => this.Maximum);
                }
            }
        }
    }
}
