/*
 * Describes a measurement unit: short and long display names looked up from localized resources by
 * the Units value's name, a default slope per unit type, and an intercept. Each is editable, with
 * change notification only when a value actually differs. Custom and None are shared static
 * instances, and equality and hashing use the unit type and short name.
 */
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.LocalizedResources;

namespace RentaZa.DAQami.ViewModels.ChannelModels
{
    public class UnitsItem : DAQamiViewModelBase
    {
        public static readonly UnitsItem Custom = new UnitsItem(Units.Custom);

        private double _intercept;
        private double _slope;
        private string _name;
        private Units _unitsType;
        private string _longName;
        private static readonly UnitsItem _noUnitsItem = new UnitsItem(Units.None);
        private int _hashCode = 0;

        public UnitsItem(Units unitsType)
        {
            // _unitsType must be set before Name, since the Name setter checks UnitsType; for
            // Custom it copies the short name into LongName, which the next line then overwrites
            // with the long-name resource.
            _unitsType = unitsType;
            Name = LocalizedUnits.ResourceManager.GetString(unitsType.ToString());
            LongName = LocalizedLongUnits.ResourceManager.GetString(unitsType.ToString());
            // Intercept keeps its default of 0.
            _slope = GetDefaultSlope(unitsType);
        }

        /// <summary>
        /// Get a default slope value per the units type.
        /// </summary>
        /// <param name="unitsType"></param>
        private static double GetDefaultSlope(Units unitsType)
        {
            switch (unitsType)
            {
                case Units.MilliVolts:
                case Units.MilliAmps:
                    // Default scale factors from the base unit, as the HAL scales the readings.
                    // For example, mV gives 1000 and kHz gives 0.001. Unlisted types use 1.
                    return 1000;
                // Micro units scale a further factor of 1000 beyond milli.
                case Units.MicroVolts:
                case Units.MicroAmps:
                    return 1000000;
                case Units.MegaHertz:
                    return 0.000001;
                case Units.KiloHertz:
                    return 0.001;
                default:
                    return 1;
            }
        }

        public static UnitsItem None { get { return _noUnitsItem; } }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            var other = obj as UnitsItem;
            // A null or non-UnitsItem argument falls back to the base class Equals.
            if (other == null)
                return base.Equals(obj);

            // Slope, intercept and long name take no part, so two Custom items with the same name
            // are equal even with different slopes.
            return other._name == _name && other._unitsType == _unitsType;
        }

        public override int GetHashCode()
        {
            // Computed on the first call and cached, with 0 marking not yet computed; a null name
            // adds nothing, leaving 13 plus the enum's hash.
            if (_hashCode == 0)
            {
                _hashCode = 13 + _unitsType.GetHashCode();
                if (_name != null)
                    _hashCode += _name.GetHashCode();
            }
            return _hashCode;
        }
    
        public string Name
        {
            get { return _name; }
            set 
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(() => Name);
                    // For Custom units, renaming also sets LongName, so both texts match.
                    if (UnitsType == Units.Custom)
                        LongName = value;
                }
            }
        }
        public string LongName
        {
            get { return _longName; }
            set 
            {
                if (_longName != value)
                {
                    _longName = value;
                    OnPropertyChanged(() => LongName);
                }
            }
        }
        public Units UnitsType { get { return _unitsType; } }
        public double Intercept 
        { 
            get { return _intercept; } 
            set 
            { 
                if (_intercept != value)
                {
                    _intercept = value;
                    OnPropertyChanged(() => Intercept);
                }
            } 
        }
        public double Slope 
        { 
            get { return _slope; } 
            set 
            {
                if (_slope != value)
                {
                    _slope = value;
                    OnPropertyChanged(() => Slope);
                }
            }
        }
    }
}
