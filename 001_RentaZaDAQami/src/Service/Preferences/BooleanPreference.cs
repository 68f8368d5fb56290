/*
 * Stores a true/false preference as the text from bool.ToString and reads it back, falling back to
 * the default when the text cannot be parsed.
 */
namespace RentaZa.DAQami.Service.Preferences
{
    public class BooleanPreference : SingleValuePreference<bool>
    {
        public BooleanPreference(PreferenceCategory category, string name, bool defaultValue)
            : base(category, name, defaultValue)
        {
        }

        protected override string Serialize()
        {
            return this.Value.ToString();
        }

        protected override void Deserialize(string value)
        {
            bool parsedValue;
            // bool.TryParse ignores case and surrounding whitespace, so "True" and " true " both
            // load; anything else, such as "yes", restores DefaultValue.
            if (bool.TryParse(value, out parsedValue))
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
