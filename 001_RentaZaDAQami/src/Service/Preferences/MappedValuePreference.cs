/*
 * Stores a preference through a two-way string map, so values that are not plain text, such as
 * display themes, are written as fixed tokens.
 */
using RentaZa.DAQami.Shared.Collections;

namespace RentaZa.DAQami.Service.Preferences
{
    public class MappedValuePreference<T> : SingleValuePreference<T>
    {
        private TwoWayDictionary<string, T> _valueMap;

        public MappedValuePreference(PreferenceCategory category, string name, TwoWayDictionary<string, T> valueMap, T defaultValue)
            : base(category, name, defaultValue)
        {
            _valueMap = valueMap;
        }

        protected override string Serialize()
        {
            // Looks up the token for the current value; with the map built in PreferencesService,
            // DarkTheme is written as "ValDark".
            return _valueMap[this.Value];
        }

        protected override void Deserialize(string value)
        {
            // Tokens that are not in the map restore DefaultValue.
            if (_valueMap.ContainsKey(value))
            {
                this.Value = _valueMap[value];
            }
            else
            {
                this.Value = this.DefaultValue;
            }
        }
    }
}
