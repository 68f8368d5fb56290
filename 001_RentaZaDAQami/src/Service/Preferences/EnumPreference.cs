/*
 * Stores an enum preference by its member name and reads it back with Enum.TryParse, resetting to
 * the default when parsing fails.
 */
using System;

namespace RentaZa.DAQami.Service.Preferences
{
    public class EnumPreference<T> : SingleValuePreference<T>
        where T : struct, IConvertible
    {
        public EnumPreference(PreferenceCategory category, string name, T defaultValue)
            : base(category, name, defaultValue)
        {
            // The struct, IConvertible constraint also admits types such as int, so anything that
            // is not an enum is rejected here at construction.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }
        }

        protected override string Serialize()
        {
            return this.Value.ToString();
        }

        protected override void Deserialize(string value)
        {
            T parsedValue;
            // This overload is case-sensitive and also accepts numeric text, so "7" loads as that
            // number even when no member has that value.
            if (Enum.TryParse<T>(value, out parsedValue))
            {
                this.Value = parsedValue;
            }
            else
            {
                this.Value = this.DefaultValue;
            }
        }
    }
}
