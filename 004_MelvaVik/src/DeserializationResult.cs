using System;
using System.Collections.Generic;
using System.Globalization;
using MelvaVik.ObjectNodes;

namespace MelvaVik
{
    /// <summary>
    /// String-based access to configuration values.
    /// </summary>
    /// <example>
    /// If all serializable objects are configured to use the specialized GetValue methods once,
    /// there will be no issues with missing values in the configuration file. Once settings are
    /// added, if an existing custom configuration file is opened, the new value will resolve to
    /// the default value set at the point of the call to GetValue()
    /// </example>
    public class DeserializationResult
    {
        /// <summary>
        /// Attribute values are plain data keyed by name; child entries are nested object nodes,
        /// checked first when a key exists in both.
        /// </summary>
        private IReadOnlyDictionary<string, object> _attributes;
        private IReadOnlyDictionary<string, ObjectNode> _children;

        private readonly double _fileVersion;

        internal DeserializationResult(GalsarenSerializableObjectNode objectNode, double fileVersion)
        {
            _attributes = objectNode.Attributes;
            _children = objectNode.ChildObjects;
            _fileVersion = fileVersion;
        }

        /// <summary>
        /// Gets the file version.
        /// </summary>
        /// <value>The file version.</value>
        public double FileVersion
        {
            get { return _fileVersion; }
        }

        /// <summary>
        /// Retrieves the value identified by the key.
        /// </summary>
        /// <typeparam name="T">The type of value to convert the object to</typeparam>
        /// <param name="key">The name of the configuration attribute or child item</param>
        /// <returns></returns>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">The key was not found in the configuration file.</exception>
        /// <exception cref="System.InvalidCastException">The object identified by the key could not be converted to a type T</exception>
        public T GetValue<T>(string key)
        {
            var requestedType = typeof(T);

            ObjectNode child;
            // A child object wins over an attribute of the same key.
            if (_children.TryGetValue(key, out child))
            {
                return child.GetObject<T>();
            }

            object attribute;
            if (_attributes.TryGetValue(key, out attribute))
            {
                // Enums are parsed from the stored text, so a renamed enum member makes the read
                // fail.
                if (requestedType.IsEnum)
                {
                    return (T)Enum.Parse(requestedType, attribute.ToString());
                }
                else if (attribute is IConvertible)
                {
                    // An empty string attribute yields default(T), for example 0 for int or null
                    // for string.
                    if (attribute is string && string.IsNullOrEmpty((string)attribute))
                    {
                        return default(T);
                    }
                    // Invariant culture matches how values are written, so "1.5" parses the same
                    // everywhere.
                    return (T)Convert.ChangeType(attribute, typeof(T), CultureInfo.InvariantCulture);
                }
                else if (requestedType.IsAssignableFrom(attribute.GetType()))
                {
                    return (T)attribute;
                }
                throw new InvalidCastException();
            }
            throw new KeyNotFoundException(key);
        }

        /// <summary>
        /// Retrieves the value identified by the key.
        /// If there is a problem with the retrieved value (missing key, type not castable from string, etc.)
        /// the resulting value will be the defaultValue parameter instead. A bool is returned indicating
        /// success or failure.
        /// </summary>
        /// <typeparam name="T">The type of value to convert the object to</typeparam>
        /// <param name="key">The name of the configuration attribute or child item</param>
        /// <returns>true if the key was found and it can be converted to the specified type. 
        /// false if the key does not exist or the value cannot be converted to the specified type
        /// </returns>
        public bool TryGetValue<T>(string key, out T result, T defaultValue)
        {
            // Any exception from conversion or a child node becomes a false result with the
            // fallback value.
            try
            {
                var requestedType = typeof(T);

                ObjectNode child;
                if (_children.TryGetValue(key, out child))
                {
                    result = child.GetObject<T>();
                    return true;
                }

                object attribute;
                if (_attributes.TryGetValue(key, out attribute))
                {
                    if (requestedType.IsEnum)
                    {
                        result = (T)Enum.Parse(requestedType, attribute.ToString());
                        return true;
                    }
                    else if (attribute is IConvertible)
                    {
                        if (attribute is string && string.IsNullOrEmpty((string)attribute))
                        {
                            // An empty stored value counts as success with default(T), not as a
                            // failure that would use defaultValue.
                            result = default(T);
                            return true;
                        }
                        result = (T)Convert.ChangeType(attribute, typeof(T), CultureInfo.InvariantCulture);
                        return true;
                    }
                    else if (requestedType.IsAssignableFrom(attribute.GetType()))
                    {
                        result = (T)attribute;
                        return true;
                    }
                    result = defaultValue;
                    return false;
                }
                result = defaultValue;
                return false;
            }
            catch
            {
                result = defaultValue;
                return false;
            }
        }

        /// <summary>
        /// Retrieves the specified value.
        /// If there is a problem with the retrieved value (missing key, type not castable from string, etc.)
        /// the resulting value will be the defaultValue parameter instead
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">The name of the configuration attribute or child item</param>
        /// <param name="defaultValue">The value to return if there is a problem with the retrieved value</param>
        /// <returns></returns>
        public T TryGetValue<T>(string key, T defaultValue)
        {
            T attribute;
            // The success flag is dropped; missing or unconvertible values simply become
            // defaultValue.
            TryGetValue(key, out attribute, defaultValue);
            return attribute;
        }

        /// <summary>
        /// Retrieves the value identified by the key.
        /// If there is a problem with the retrieved value (missing key, type not castable from string, etc.)
        /// the resulting value will be the default value for the specified type instead. A bool is returned indicating
        /// success or failure.
        /// </summary>
        /// <typeparam name="T">The type of value to convert the object to</typeparam>
        /// <param name="key">The name of the configuration attribute or child item</param>
        /// <returns>true if the key was found and it can be converted to the specified type. 
        /// false if the key does not exist or the value cannot be converted to the specified type
        /// </returns>
        public bool TryGetValue<T>(string key, out T result)
        {
            return TryGetValue(key, out result, default(T));
        }

        /// <summary>
        /// Retrieves the specified value.
        /// If there is a problem with the retrieved value (missing key, type not castable from string, etc.)
        /// the resulting value will be the default value for the specified type instead
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">The name of the configuration attribute or child item</param>
        /// <returns></returns>
        public T TryGetValue<T>(string key)
        {
            return TryGetValue(key, default(T));
        }
    }
}
