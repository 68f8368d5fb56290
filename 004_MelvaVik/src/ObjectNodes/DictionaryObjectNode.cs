/*
 * Represents a dictionary in the node tree, both when writing XML and when reading it back. The
 * serializing constructor walks a live IDictionary: keys and values that can be nodes become child
 * nodes through the shared factory, while null, strings, enums and primitives stay raw.
 * GetObjectElement writes each pair as a KeyValuePair element with Key and Value children. The
 * deserializing constructor reads that shape, and leaf keys and values come back as strings.
 * GetObject converts the stored content into a typed Dictionary on request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using MelvaVik.Exceptions;
using RentaZa.DAQami.Shared.Collections;

namespace MelvaVik.ObjectNodes
{
    class DictionaryObjectNode : ObjectNode
    {
        public const string NAME = "Dictionary";

        /// <summary>
        /// Identical objects reached from several places get the same node from the factory, which
        /// is what lets ItemRoot detect shared references.
        /// </summary>
        public DictionaryObjectNode(int refId, IDictionary dictionary, SerializingNodeFactory factory)
            : base(refId)
        {
            _obj = dictionary;

            foreach (var key in dictionary.Keys)
            {
                var value = dictionary[key];
                object childKey;
                ObjectNode keyChildNode;
                // Strings are excluded by CanCreateNode, so a string key is stored raw even though
                // it is also a valid attribute type.
                if (SerializingNodeFactory.CanCreateNode(key))
                {
                    keyChildNode = factory.GetNode(key);
                    childKey = keyChildNode;
                    _childNodes.Add(keyChildNode);
                }
                else if (SerializingNodeFactory.IsValidAttributeType(key))
                {
                    childKey = key;
                }
                else
                {
                    throw new SerializationException("Unsupported type");
                }

                ObjectNode valueChildNode;
                object childValue;
                if (SerializingNodeFactory.CanCreateNode(value))
                {
                    valueChildNode = factory.GetNode(value);
                    childValue = valueChildNode;
                    _childNodes.Add(valueChildNode);
                }
                else if (SerializingNodeFactory.IsValidAttributeType(value))
                {
                    childValue = value;
                }
                else
                {
                    throw new SerializationException("Unsupported type");
                }
                // Node keys are stored as the node itself, so GetObjectElement can map them to
                // their generated XML through childNodeElements.
                _allChildren.Add(childKey, childValue);
            }
        }

        /// <summary>
        /// Raw keys and values need no notification, so only child nodes are told that the parent
        /// has finished deserializing.
        /// </summary>
        public override void ParentDeserializationComplete(IGalsarenSerializable obj, double fileVersion)
        {
            foreach (var child in _childNodes)
            {
                child.ParentDeserializationComplete(obj, fileVersion);
            }
        }

        /// <summary>
        /// When serializing, this is the dictionary that was passed in. When deserializing, it is a
        /// Dictionary&lt;object, object&gt; whose keys and values are either strings or ObjectNode
        /// instances.
        /// </summary>
        private IDictionary _obj;

        /// <summary>
        /// Every pair in insertion order of processing, holding nodes where a key or value became a
        /// node and raw values otherwise. GetObjectElement writes its output from this field.
        /// </summary>
        private readonly Dictionary<object, object> _allChildren = new Dictionary<object, object>();
        /// <summary>
        /// Only the node-valued keys and values, exposed through ChildNodes for reference counting
        /// and for forwarding ParentDeserializationComplete.
        /// </summary>
        private readonly List<ObjectNode> _childNodes = new List<ObjectNode>();

        public DictionaryObjectNode(XElement element, XElement configRoot, DeserializingNodeFactory factory, double configVersion)
            : base(element)
        {
            IDictionary dictionary = new Dictionary<object, object>();

            foreach (var keyValuePair in element.Elements())
            {
                if (keyValuePair.Name.LocalName != "KeyValuePair")
                {
                    throw new SerializationException("Dictionary child that is not a KeyValuePair found");
                }

                object key;
                var keyElement = keyValuePair.Element("Key");
                // A Key with a child element holds a nested node, and only its first child element
                // is read. A Key without one holds plain text.
                if (keyElement.HasElements)
                {
                    var childKeyElement = keyElement.Elements().First();
                    if (!factory.CanCreateNode(childKeyElement.Name.LocalName))
                    {
                        throw new SerializationException("Unknown element type " + childKeyElement.Name.LocalName + " in dictionary key");
                    }

                    var keyChildNode = factory.GetNode(childKeyElement, configRoot, configVersion);
                    key = keyChildNode;
                    _childNodes.Add(keyChildNode);
                }
                else
                {
                    var keyValue = keyElement.Value;
                    // An empty Key text is rejected, so a null or empty string key can't be
                    // written and read back as a valid pair.
                    if (string.IsNullOrEmpty(keyValue))
                    {
                        throw new SerializationException("Dictionary key cannot be empty");
                    }
                    key = keyValue;
                }

                object value;
                var valueElement = keyValuePair.Element("Value");
                if (valueElement.HasElements)
                {
                    var childValueElement = valueElement.Elements().First();
                    if (!factory.CanCreateNode(childValueElement.Name.LocalName))
                    {
                        throw new SerializationException("Unknown element type " + childValueElement.Name.LocalName + " in dictionary value");
                    }

                    var valueChildNode = factory.GetNode(childValueElement, configRoot, configVersion);
                    value = valueChildNode;
                    _childNodes.Add(valueChildNode);
                }
                else
                {
                    // An empty Value element yields "", and GetObject later turns that into
                    // string.Empty for string values or null for other types. This is how a null
                    // value written by the serializing side reads back.
                    var valueString = valueElement.Value;
                    value = valueString;
                }
                _allChildren.Add(key, value);
                // The same pair goes into both collections, so the node-valued parts stay
                // reachable through _allChildren and ChildNodes as well as through _obj.
                dictionary.Add(key, value);
            }

            _obj = dictionary;
        }

        public override string GetName()
        {
            return NAME;
        }

        public override ObjectNode[] ChildNodes
        {
            get { return _childNodes.ToArray(); }
        }

        public override XElement GetObjectElement(Dictionary<ObjectNode, XElement> childNodeElements)
        {
            // Each node key or value is replaced by the XElement already built for it, which is
            // either its full element or an IsRef placeholder chosen by ItemRoot.
            var element = new XElement(GetName());
            foreach (var childPair in _allChildren)
            {
                var keyValuePair = new XElement("KeyValuePair");

                var childKey = childPair.Key;
                var childValue = childPair.Value;

                var keyElement = new XElement("Key");
                if (childKey is ObjectNode)
                {
                    XElement childElement;
                    if (!childNodeElements.TryGetValue((ObjectNode)childKey, out childElement))
                    {
                        throw new SerializationException("Dictionary reference element not found!");
                    }
                    keyElement.Add(childElement);
                }
                else
                {
                    // Raw keys and values are added as text content. For example, int 5 becomes
                    // "5", and null adds nothing, which leaves an empty Key or Value element.
                    keyElement.Add(childKey);
                }
                keyValuePair.Add(keyElement);

                var valueElement = new XElement("Value");
                if (childValue is ObjectNode)
                {
                    XElement childElement;
                    if (!childNodeElements.TryGetValue((ObjectNode)childValue, out childElement))
                    {
                        throw new SerializationException("Dictionary reference element not found!");
                    }
                    valueElement.Add(childElement);
                }
                else
                {
                    valueElement.Add(childValue);
                }
                keyValuePair.Add(valueElement);

                element.Add(keyValuePair);
            }

            return element;
        }

        public override object GetObject(Type type)
        {
            // Only Dictionary<,> and IDictionary<,> can be requested. Any other type, including a
            // non-generic one, ends in the InvalidCastException below.
            if (type.IsGenericType)
            {
                var genericType = type.GetGenericTypeDefinition();
                if (genericType == typeof(Dictionary<,>) || genericType == typeof(IDictionary<,>))
                {
                    var args = type.GetGenericArguments();
                    var keyType = args[0];
                    var valueType = args[1];

                    // A new Dictionary<K, V> is built on every call, so callers get independent
                    // copies of the stored content.
                    var listType = typeof(Dictionary<,>).MakeGenericType(new[] { keyType, valueType });
                    var result = (IDictionary)Activator.CreateInstance(listType);
                    foreach (var key in _obj.Keys)
                    {
                        var value = _obj[key];

                        // Each key and value is converted separately. For example, with
                        // Dictionary<int, string> requested, the stored key "5" becomes 5, and a
                        // nested node value is turned into the requested type by its own
                        // GetObject.
                        result.Add(TryChangeInternalObjectType(key, keyType), TryChangeInternalObjectType(value, valueType));
                    }
                    return result;
                }
            }
            throw new InvalidCastException();
        }
    }
}
