using MelvaVik;
using System;
using System.Collections.Generic;
using RentaZa.DAQami.Hal.Enums;
namespace RentaZa.DAQami.Hal
{
    /// <summary>
    /// Defines the range of an input or output voltage
    /// </summary>
    public class Range : IGalsarenSerializable
    {
        const Char PLUS_MINUS = '±';

        /// <summary>
        /// Constructor accepting min, max and units.
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="units"></param>
        public Range(Double min, Double max, Units units)
        {
            // Values are stored as given; the constructor does not require min to be less than
            // max.
            Min = min;
            Max = max;
            Units = units;
        }
        /// <summary>
        /// Deserializes the range via the deserialization results
        /// </summary>
        /// <param name="properties"></param>
        public Range(DeserializationResult properties)
        {
            // Reads the same three keys that GetSerializableProperties writes, so a key renamed in
            // SerializerKeys no longer matches profiles saved under the old name.
            Min = properties.GetValue<Double>(SerializerKeys.Min);
            Max = properties.GetValue<Double>(SerializerKeys.Max);
            Units = properties.GetValue<Units>(SerializerKeys.Units);
        }
        /// <summary>
        /// Returns a dictionary representing the serializeable layer.
        /// </summary>
        /// <returns></returns>
        public IDictionary<String, Object> GetSerializableProperties()
        {
            return new Dictionary<String, Object>() { { SerializerKeys.Min, Min }, { SerializerKeys.Max, Max }, { SerializerKeys.Units, Units } };
        }

        /// <summary>
        /// overrides the standard ToString
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            return "Range Min = " + Min + " Max = " + Max + " Units = " + Units;
        }

        /// <summary>
        /// Gets the minimum voltage
        /// </summary>
        public Double Min { get; private set; }

        /// <summary>
        /// Gets the maximum voltage
        /// </summary>
        public Double Max { get; private set; }

        /// <summary>
        /// Gets the units
        /// </summary>
        public Units Units { get; private set; }
        /// <summary>
        /// Overrides the standard GetHashCode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Equal ranges always hash alike, as Equals requires, because both use exactly Units,
            // Min and Max.
            return 13 + Units.GetHashCode() * 17 + Min.GetHashCode() * 17 + Max.GetHashCode() * 17;
        }
        /// <summary>
        /// Overrides the standard Equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Comparison is by value, so two separately built ranges with the same min, max and
            // units are equal.
            Range rObj = obj as Range;
            // Falls back to Object's reference equality, so a null or non-Range argument yields
            // false.
            if (rObj == null)
                return base.Equals(obj);

            // Doubles are compared exactly, so ranges that differ only by rounding are not equal.
            return Units == rObj.Units && Min == rObj.Min && Max == rObj.Max;
        }

        /// <summary>
        /// These strings are the key names inside profile documents.
        /// </summary>
        private static class SerializerKeys
        {
            public const String Min = "Min";
            public const String Max = "Max";
            public const String Units = "Units";
        }
    }
}
