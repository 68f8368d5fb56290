/*
 * Persists a list preference as a count element plus one sibling element per item, all inside the
 * same category element. Serialize writes the count under Name and each item under ItemName plus a
 * zero-based index. Deserialize is handed the count element and looks the items up among its
 * siblings, so writing and reading must use the same two names. Subclasses only convert single
 * items to and from strings.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace RentaZa.DAQami.Service.Preferences
{
    public abstract class ListPreference<T> : Preference<List<T>>
    {
        /// <summary>
        /// Prefix for the item element names; the item's index is appended to it.
        /// </summary>
        private string _itemName;

        public ListPreference(PreferenceCategory category, string countName, string itemName)
            : base(category, countName, new List<T>())
        {
            this._itemName = itemName;
        }
        public string ItemName
        {
            get
            {
                return this._itemName;
            }
        }

        public override void Serialize(XElement categoryElement)
        {
            // Works on a copy, so the count written matches the number of item elements written.
            List<T> values = new List<T>(this.Value);

            XElement valueElement = new XElement(this.Name);
            valueElement.SetAttributeValue("Value", values.Count);
            categoryElement.Add(valueElement);

            for (int i = 0; i < values.Count; i++)
            {
                T item = values[i];
                string itemValueString = SerializeItem(item);
                // For MruCfg holding two paths this writes MRU_Cfg_Name_0 and MRU_Cfg_Name_1
                // beside an MRU-spc-CFG-spc-Count element whose Value is 2.
                XElement itemElement = new XElement(_itemName + i);
                itemElement.SetAttributeValue("Value", itemValueString);
                categoryElement.Add(itemElement);
            }
        }
        protected abstract string SerializeItem(T item);

        public override void Deserialize(XElement categoryElement, XElement countElement)
        {
            var count = countElement.Attribute("Value");
            int parsedCount;
            // A missing or non-numeric count leaves the current list untouched, unlike
            // single-value preferences, which fall back to their default.
            if (count != null && int.TryParse(count.Value, out parsedCount))
            {
                List<T> fileCollection = new List<T>();
                for (int i = 0; i < parsedCount; i++)
                {
                    // Items that are missing, have no Value attribute or convert to null are
                    // skipped, so the loaded list can be shorter than the stored count.
                    XElement itemElement = categoryElement.Element(ItemName + i);
                    if (itemElement != null)
                    {
                        XAttribute itemAttr = itemElement.Attribute("Value");
                        if (itemAttr != null)
                        {
                            T item = DeserializeItem(itemAttr.Value);
                            if (item != null)
                            {
                                fileCollection.Add(item);
                            }
                        }
                    }
                }

                this.Value = fileCollection;
            }
        }

        protected abstract T DeserializeItem(string itemValueString);
    }
}
