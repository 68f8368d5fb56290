/*
 * Holds a fixed rate value that prints with the localized hertz unit and compares by value.
 */
using RentaZa.DAQami.LocalizedResources;
using System;

namespace RentaZa.DAQami.ViewModels.ChannelModels
{
    public class DataRate
    {
        double _value;

        public DataRate(double value)
        {
            _value = value;
        }

        public double Value
        {
            get
            {
                return _value;
            }
        }

        public override String ToString()
        {
            return Value.ToString() + " " + LocalizedUnits.Hertz;
        }

        /// <summary>
        /// Only an object of exactly type DataRate can match, not a subclass, and the values must
        /// be exactly equal as doubles. GetHashCode is taken from the same double.
        /// </summary>
        public override Boolean Equals(object obj)
        {
            // Definitely not equal if not the same type of object
            if (obj == null || (obj.GetType() != typeof(DataRate)))
            {
                return false;
            }
            DataRate dataRate = (DataRate)obj;
            return (_value == dataRate._value);
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }
    }
}
