/*
 * Persists a boolean preference as one of two fixed text tokens, true as the show token and false
 * as the hide token, and restores it by matching those tokens.
 */
using RentaZa.DAQami.Service.Preferences;

namespace RentaZa.DAQami.Service.Preferences
{
    /// <summary>
    /// A BooleanPreference which gets serialized as "ValShow" or "ValHide",
    /// depending on the value of the preference.
    /// </summary>
    public class ShowHidePreference : BooleanPreference
    {
        private const string HIDE = "ValHide";
        private const string SHOW = "ValShow";

        public ShowHidePreference(PreferenceCategory category, string name, bool defaultValue)
            : base(category, name, defaultValue)
        {
        }

        protected override string Serialize()
        {
            if (Value)
            {
                return SHOW;
            }
            else
            {
                return HIDE;
            }
        }

        protected override void Deserialize(string value)
        {
            if (value == SHOW)
            {
                Value = true;
                return;
            }

            if (value == HIDE)
            {
                Value = false;
                return;
            }

            // Any other text, including null or a token differing only in letter case (since ==
            // compares exactly), resets the value to the default instead of throwing.
            Value = DefaultValue;
        }
    }
}
