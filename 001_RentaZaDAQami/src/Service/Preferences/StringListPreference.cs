/*
 * A list preference of plain strings, used by MruCfg and MruDat, whose items are stored exactly as
 * given.
 */
namespace RentaZa.DAQami.Service.Preferences
{
    public class StringListPreference : ListPreference<string>
    {
        public StringListPreference(PreferenceCategory category, string countName, string itemName)
            : base(category, countName, itemName)
        {
        }

        protected override string SerializeItem(string item)
        {
            return item;
        }

        /// <summary>
        /// Returns the attribute text itself, which is never null, so the list's null check drops
        /// no loaded item.
        /// </summary>
        protected override string DeserializeItem(string itemValueString)
        {
            return itemValueString;
        }
    }
}
