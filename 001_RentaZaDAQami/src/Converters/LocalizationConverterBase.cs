using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace RentaZa.DAQami.Converters
{
    /// <summary>
    /// Looks up a localized string of one assembly. The key is written "ResourceClass.Name", for
    /// example "CompanyInfo.Phone", and is taken from the converter parameter or, without one, from
    /// the bound value. The resource class is found under the base namespace given by the subclass.
    /// </summary>
    public abstract class LocalizationConverterBase : ValueConverterBase
    {
        private readonly Assembly _assembly;
        private readonly string _baseNamespace;
        private readonly Dictionary<string, ResourceManager> _resourceManagers = new Dictionary<string, ResourceManager>();

        protected LocalizationConverterBase(Assembly assembly, string baseNamespace)
        {
            _assembly = assembly;
            _baseNamespace = baseNamespace;
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string key = (parameter ?? value) as string;
            if (string.IsNullOrEmpty(key))
                return null;

            int separator = key.LastIndexOf('.');
            if (separator <= 0)
                return key;

            string resourceClass = key.Substring(0, separator);
            string name = key.Substring(separator + 1);

            ResourceManager resourceManager;
            if (!_resourceManagers.TryGetValue(resourceClass, out resourceManager))
            {
                resourceManager = new ResourceManager(_baseNamespace + "." + resourceClass, _assembly);
                _resourceManagers.Add(resourceClass, resourceManager);
            }

            // The UI culture decides the language, as it does for the generated resource classes.
            return resourceManager.GetString(name, CultureInfo.CurrentUICulture) ?? key;
        }
    }
}
