/*
 * Stores a primitive value as culture-invariant text and falls back to the default when the text
 * cannot be converted.
 */
using System;
using System.Globalization;

namespace RentaZa.DAQami.Service.Preferences
{
    public class PrimitivePreference<T> : SingleValuePreference<T>
        where T : struct, IConvertible
    {
        public PrimitivePreference(PreferenceCategory category, string name, T defaultValue)
            : base(category, name, defaultValue)
        {
            // IsPrimitive excludes decimal and DateTime, which the struct, IConvertible constraint
            // would otherwise admit.
            if (!typeof(T).IsPrimitive)
            {
                throw new ArgumentException("T must be a primitive type");
            }
        }

        protected override string Serialize()
        {
            // Invariant culture makes the saved text independent of the user's locale, so 2.5 is
            // written with a dot.
            return this.Value.ToString(CultureInfo.InvariantCulture);
        }

        protected override void Deserialize(string value)
        {
            try
            {
                // Format and overflow errors, such as "abc" or "99999999999" for int, restore
                // DefaultValue.
                this.Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                this.Value = this.DefaultValue;
            }
        }
    }
}
