/*
 * Holds one serializable object as a tree node, built either from an XML element when loading or
 * from a live object when saving. When loading, the constructor copies the element's attributes,
 * builds child nodes for recognised child elements, creates the object through a constructor that
 * receives this node, and then notifies each child of its new parent. When saving, the object's
 * properties are split into child nodes and attributes. GetObjectElement then rebuilds XML from
 * those two dictionaries, using elements already produced for the children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using MelvaVik.Exceptions;
using RentaZa.DAQami.Shared.Collections;

namespace MelvaVik.ObjectNodes
{
    class GalsarenSerializableObjectNode : ObjectNode
    {
        TwoWayDictionary<string, Type> _typeMap;
        IGalsarenSerializable _obj;
        /// <summary>
        /// Keyed by property name: nested nodes go here, and plain values go in _attributes.
        /// </summary>
        readonly Dictionary<string, ObjectNode> _childObjects = new Dictionary<string, ObjectNode>();
        readonly Dictionary<string, object> _attributes = new Dictionary<string, object>(); 

        public GalsarenSerializableObjectNode(XElement element, XElement configRoot, IDictionary<string, ConstructorInfo> _typeConstructors, 
            TwoWayDictionary<string, Type> typeMap, DeserializingNodeFactory factory, double fileVersion) : base(element)
        {
            foreach (var attribute in element.Attributes())
            {
                // RefId and IsRef are reference bookkeeping, so they are not passed to the object
                // as properties.
                if (attribute.Name == "RefId" || attribute.Name == "IsRef")
                    continue;

                _attributes.Add(attribute.Name.LocalName, attribute.Value);
            }

            foreach (var childElement in element.Elements())
            {
                // Child elements the factory cannot turn into nodes are skipped silently.
                if (factory.CanCreateNode(childElement.Name.LocalName))
                {
                    // The Key attribute gives the property name the child belongs to; a repeated
                    // key makes Add throw.
                    var key = childElement.Attribute("Key").Value;
                    var node = factory.GetNode(childElement, configRoot, fileVersion);
                    _childObjects.Add(key, node);
                }
            }

            ConstructorInfo constructor;
            if (!_typeConstructors.TryGetValue(element.Name.LocalName, out constructor))
                throw new SerializationException("Could not find constructor for " + element.Name.LocalName);

            // Children are built before the object, so its constructor can already reach them
            // through the DeserializationResult that wraps this node.
            _obj = (IGalsarenSerializable) constructor.Invoke(new object[] {new DeserializationResult(this, fileVersion)});

            // Runs only after _obj exists, because listeners receive the finished parent object.
            foreach (var node in _childObjects.Values)
                node.ParentDeserializationComplete(_obj, fileVersion);
        }

        /// <summary>
        /// The same parent object is passed down the whole subtree, so grandchildren can also react
        /// to it, but only when they list a matching type.
        /// </summary>
        public override void ParentDeserializationComplete(IGalsarenSerializable obj, double fileVersion)
        {
            foreach (var childObject in _childObjects.Values)
                childObject.ParentDeserializationComplete(obj, fileVersion);
            if (_obj is IParentNodeDeserializationListener)
            {
                var listener = (IParentNodeDeserializationListener) _obj;
                var parentNodes = listener.DeserializerParentNodeTypes;
                // Matching uses IsAssignableFrom, so a listed interface or base class matches any
                // parent that implements or derives from it.
                if (parentNodes != null && parentNodes.Any(type => type.IsAssignableFrom(obj.GetType())))
                {
                    listener.ParentNodeDeserializationComplete(obj, fileVersion);
                }
            }
        }

        public override string ToString()
        {
            return "GalsarenSerializableObjectNode " + _obj.GetType() + " = " + _obj;
        }

        public GalsarenSerializableObjectNode(int refId, IGalsarenSerializable obj, TwoWayDictionary<string, Type> typeMap, SerializingNodeFactory factory)
            : base(refId)
        {
            _obj = obj;
            _typeMap = typeMap;
            var props = obj.GetSerializableProperties();

            if (props != null)
            {
                foreach (var kvp in props)
                {
                    // Node-capable values take priority; a value is treated as an attribute only
                    // if it cannot become a node, and anything else throws.
                    if (SerializingNodeFactory.CanCreateNode(kvp.Value))
                    {
                        var node = factory.GetNode(kvp.Value);
                        _childObjects.Add(kvp.Key, node);
                    }
                    else if (SerializingNodeFactory.IsValidAttributeType(kvp.Value))
                    {
                        _attributes.Add(kvp.Key, kvp.Value);
                    }
                    else
                    {
                        throw new SerializationException("Unsupported type " + kvp.Value.GetType().FullName);
                    }
                }
            }
        }

        public IReadOnlyDictionary<string, object> Attributes
        {
            // The wrapper is a read-only view over the live dictionary, not a snapshot.
            get { return new ReadOnlyDictionary<string, object>(_attributes); }
        }

        public IReadOnlyDictionary<string, ObjectNode> ChildObjects
        {
            get { return new ReadOnlyDictionary<string, ObjectNode>(_childObjects); }
        }

        public override ObjectNode[] ChildNodes
        {
            get { return _childObjects.Values.ToArray(); }
        }

        public override string GetName()
        {
            string name;
            // The type map is looked up in reverse, from type to element name.
            if (!_typeMap.TryGetValue(_obj.GetType(), out name))
                throw new SerializationException("Unknown ISerializable type (" + _obj.GetType() + ") encountered");

            return name;
        }

        public override XElement GetObjectElement(Dictionary<ObjectNode, XElement> childNodeElements)
        {
            var element = new XElement(GetName());
            foreach (var kvp in _attributes)
            {
                // Null is written as an empty string, because SetAttributeValue with null removes
                // the attribute instead of writing it.
                if (kvp.Value == null)
                    element.SetAttributeValue(kvp.Key, string.Empty);
                else
                    element.SetAttributeValue(kvp.Key, kvp.Value);
            }

            foreach (var childObject in _childObjects)
            {
                // Every child node must already have an element in childNodeElements; the
                // default-pair check detects when none was found.
                var found = childNodeElements.FirstOrDefault(item => item.Key.Equals(childObject.Value));
                if (!found.Equals(default(KeyValuePair<ObjectNode, XElement>)))
                {
                    var element1 = found.Value;
                    // The child's element is edited in place to record which property it belongs
                    // to.
                    element1.SetAttributeValue("Key", childObject.Key);
                    element.Add(element1);
                }
                else
                {
                    throw new SerializationException("Unknown child element");
                }
            }

            return element;
        }

        public override object GetObject(Type type)
        {
            // The object is returned only if it can be used as the requested type.
            if (type.IsAssignableFrom(_obj.GetType()))
                return _obj;
            throw new InvalidCastException();
        }
    }
} 
