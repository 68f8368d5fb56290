using System.Reflection;
using RentaZa.DAQami.Shared;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// Returns the specified value from the Shared resources
    /// </summary>
    public class SharedLocalizationConverter : LocalizationConverterBase
    {
        /// <summary>
        /// Initializes a new instance of the SharedLocalizationConverter class.
        /// </summary>
        public SharedLocalizationConverter()
            : base(typeof(SharedConstants).Assembly, "RentaZa.DAQami.Shared.LocalizedResources")
        {
        }
    }
}
