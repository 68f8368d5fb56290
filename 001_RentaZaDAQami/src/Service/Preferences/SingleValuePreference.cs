/*
 * Writes a one-value preference as an element named after the preference, with its text in a Value
 * attribute, and reads it back from that attribute. Subclasses supply only the conversion between
 * the value and that text.
 */
using System.Xml.Linq;

namespace RentaZa.DAQami.Service.Preferences
{
    public abstract class SingleValuePreference<T> : Preference<T>
    {
        public SingleValuePreference(PreferenceCategory category, string name, T defaultValue)
            : base(category, name, defaultValue)
        {
        }

        public override void Serialize(XElement categoryElement)
        {
            string valueString = Serialize();
            XElement valueElement = new XElement(this.Name);
            // A null string removes the attribute instead of writing an empty one.
            valueElement.SetAttributeValue("Value", valueString);
            categoryElement.Add(valueElement);
        }
        protected abstract string Serialize();

        public override void Deserialize(XElement categoryElement, XElement valueElement)
        {
            var attr = valueElement.Attribute("Value");
            // Without the attribute the current value, normally the default, stays unchanged.
            if (attr != null)
            {
                Deserialize(attr.Value);
            }
        }
        protected abstract void Deserialize(string value);
    }
}
