using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using MelvaVik.ObjectNodes;
using MelvaVik.Exceptions;
using RentaZa.DAQami.Shared.Collections;

namespace MelvaVik
{
    /// <summary>
    /// Provides serialization of MelvaVik.GalsarenSerializableObjects to XML.
    /// </summary>
    public class GalsarenXmlSerializer
    {
        /// <summary>
        /// Bidirectional map between the identifier written as an element name and the Type it
        /// stands for; the same map is handed to every node factory.
        /// </summary>
        private readonly TwoWayDictionary<string, Type> _typeMap;
        /// <summary>
        /// Entitize keeps newlines inside attribute values as character references, so multi-line
        /// strings survive a round trip instead of being normalized to spaces on load.
        /// </summary>
        private readonly XmlWriterSettings _writerSettings = new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize };
        private readonly IDictionary<string, ConstructorInfo> _typeConstructors = new Dictionary<string, ConstructorInfo>();
        /// <summary>
        /// Every mapped type must expose a public constructor taking a single
        /// DeserializationResult; the constructor below rejects any type that lacks one.
        /// </summary>
        private static readonly Type[] _constructorArgTypes = new[] { typeof(DeserializationResult) };
        /// <summary>
        /// DTDs are skipped and no resolver is set, so loading a file never fetches external
        /// entities; whitespace is dropped so only elements and text reach the node tree.
        /// </summary>
        private static readonly XmlReaderSettings _readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null, IgnoreWhitespace = true };

        private static class Keys
        {
            public const string Id = "Id";
            public const string Child = "Child";
            public const string Key = "Key";
            public const string Type = "Type";
            public const string Version = "Version";
            /// <summary>
            /// Names the serializer writes itself as attributes or elements; a type key equal to
            /// one of these would collide with that structure.
            /// </summary>
            public static readonly string[] Reserved = new[] { Id, Child, Type, Key };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalsarenXmlSerializer"/> class.
        /// </summary>
        /// <param name="typeMap">A mapping of unique string identifiers to Types.</param>
        public GalsarenXmlSerializer(TwoWayDictionary<string, Type> typeMap)
        {
            _typeMap = typeMap;

            // Validation runs up front so a bad type map fails at construction, not halfway
            // through reading a file.
            foreach (var keyType in typeMap)
            {
                if (IsReservedAttributeKey(keyType.Key))
                {
                    throw new InvalidOperationException(keyType.Key + " is a reserved key and cannot be used as a serialization property");
                }

                // Constructors are cached by key so deserialization only looks them up and never
                // reflects per element.
                var constructeInfo = keyType.Value.GetConstructor(_constructorArgTypes);
                if (constructeInfo == null)
                {
                    throw new InvalidOperationException("Could not find a constructor for type " + keyType.Value.FullName + " with the required arguments.");
                }
                _typeConstructors.Add(keyType.Key, constructeInfo);
            }
        }

        /// <summary>
        /// Serializes the specified GalsarenSerializableObject to an XML file.
        /// </summary>
        /// <param name="path">The path to save the file.</param>
        /// <param name="item">The item to serialize to XML.</param>
        /// <param name="rootElementName">Name of the root XML element.</param>
        /// <param name="version">The serialization version of the file.</param>
        public void Serialize(string path, IGalsarenSerializable item, string rootElementName, double version)
        {
            // GetDirectoryName returns empty for a bare file name, meaning the current directory,
            // which needs no creation.
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            XmlWriter writer = XmlWriter.Create(path, _writerSettings);
            // The inner overload already closes the writer; the second Close here is a no-op on a
            // closed XmlWriter.
            Serialize(writer, item, rootElementName, version);
            writer.Close();
        }

        /// <summary>
        /// Serializes the specified GalsarenSerializableObject to a string containing XML data.
        /// </summary>
        /// <param name="item">The item to serializer.</param>
        /// <param name="rootElementName">Name of the root element.</param>
        /// <param name="version">The version of the file to write.</param>
        /// <returns></returns>
        public string Serialize(IGalsarenSerializable item, string rootElementName, double version)
        {
            var builder = new StringBuilder();
            // The writer must be closed before reading the builder, or buffered output is missing;
            // the inner Serialize closes it.
            XmlWriter writer = XmlWriter.Create(builder, _writerSettings);
            Serialize(writer, item, rootElementName, version);
            return builder.ToString();
        }

        private void Serialize(XmlWriter writer, IGalsarenSerializable item, string rootElementName, double version)
        {
            // Building ItemRoot walks the whole object graph and assigns reference ids before any
            // XML is produced.
            ItemRoot itemRoot = new ItemRoot(item, _typeMap);

            var root = itemRoot.GetXElement(rootElementName);
            // The version goes on the outer root element, which is where the Deserialize methods
            // read it back.
            root.SetAttributeValue(Keys.Version, version);
            root.WriteTo(writer);
            writer.Close();
        }

        private bool IsReservedAttributeKey(string key)
        {
            return Keys.Reserved.Contains(key);
        }

        /// <summary>
        /// Deserializes the specified document.
        /// </summary>
        /// <param name="document">The document to deserialize from.</param>
        /// <param name="baseElementType">Type of the base element.</param>
        /// <param name="maxVersion">The maximum file version this serializer can understand.</param>
        /// <returns>The deserialized document.</returns>
        /// <exception cref="MelvaVik.Exceptions.InvalidSerializationVersionException"></exception>
        public IGalsarenSerializable Deserialize(XDocument document, Type baseElementType, double maxVersion)
        {
            // A missing Version attribute becomes positive infinity, so a file with no version is
            // rejected by any finite maxVersion rather than read as an old file.
            var version = (double?)document.Root.Attribute(Keys.Version) ?? double.PositiveInfinity;
            if (version > maxVersion)
            {
                throw new InvalidSerializationVersionException();
            }
            // The version passed on is the file's own, letting objects adapt to older layouts
            // after loading.
            ItemRoot root = new ItemRoot(document.Root, _typeConstructors, _typeMap, version);

            return root.GetObject();
        }

        /// <summary>
        /// Deserializes the specified path.
        /// </summary>
        /// <param name="path">The path to the file to deserialize from.</param>
        /// <param name="baseElementType">Type of the base element.</param>
        /// <param name="maxVersion">The maximum file version this serializer can understand.</param>
        /// <returns>The deserialized document.</returns>
        /// <exception cref="MelvaVik.Exceptions.InvalidSerializationVersionException"></exception>
        public object DeserializeFile(string path, Type baseElementType, double maxVersion)
        {
            XElement root;
            using (var reader = XmlReader.Create(path, _readerSettings))
            {
                root = XElement.Load(reader);
            }

            // Same rule as Deserialize: no Version attribute means infinity and is refused.
            var version = (double?)root.Attribute(Keys.Version) ?? double.PositiveInfinity;
            if (version > maxVersion)
            {
                throw new InvalidSerializationVersionException();
            }
            var itemRoot = new ItemRoot(root, _typeConstructors, _typeMap, version);

            return itemRoot.GetObject();
        }

        /// <summary>
        /// Deserializes from the specified xml string.
        /// </summary>
        /// <param name="xml">The xml.</param>
        /// <param name="baseElementType">Type of the base element.</param>
        /// <param name="maxVersion">The maximum file version this serializer can understand.</param>
        /// <returns>The deserialized data contained in the xml string.</returns>
        /// <exception cref="MelvaVik.Exceptions.InvalidSerializationVersionException"></exception>
        public object DeserializeXml(string xml, Type baseElementType, double maxVersion)
        {
            XElement root;
            using (var reader = XmlReader.Create(new StringReader(xml), _readerSettings))
            {
                root = XElement.Load(reader);
            }

            // Same rule as Deserialize: no Version attribute means infinity and is refused.
            var version = (double?)root.Attribute(Keys.Version) ?? double.PositiveInfinity;
            if (version > maxVersion)
            {
                throw new InvalidSerializationVersionException();
            }
            var itemRoot = new ItemRoot(root, _typeConstructors, _typeMap, version);

            return itemRoot.GetObject();
        }
    }
}
