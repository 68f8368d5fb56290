/*
 * Stores a string preference as-is, with no validation and no fallback.
 */
namespace RentaZa.DAQami.Service.Preferences
{
    public class StringPreference : SingleValuePreference<string>
    {
        public StringPreference(PreferenceCategory category, string name, string defaultValue)
            : base(category, name, defaultValue)
        {
        }

        protected override string Serialize()
        {
            return this.Value;
        }

        /// <summary>
        /// An empty attribute loads as an empty string, not as the default.
        /// </summary>
        protected override void Deserialize(string value)
        {
            this.Value = value;
        }
    }
}
