using System.Xml.Linq;

namespace RentaZa.DAQami.Service.Preferences {

    // Definition of what interface the preference class in the service must provide 
    public interface IPreference {
        PreferenceCategory Category { get; }

        string Name { get; }

        /// <summary>
        /// Serialize writes the value into the given category element.
        /// </summary>
        void Serialize(XElement categoryElement);

        /// <summary>
        /// Deserialize receives both the category element and the value element.
        /// </summary>
        void Deserialize(XElement categoryElement, XElement valueElement);
    }
}
