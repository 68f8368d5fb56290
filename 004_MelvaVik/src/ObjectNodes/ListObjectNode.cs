/*
 * Represents a list or array in the node tree, both when writing XML and when reading it back. The
 * serializing constructor walks an IList. Items that can be nodes become child nodes through the
 * shared factory, while null, strings, enums and primitives stay raw and are later written as
 * Value elements. Reading back, Value elements become strings and any other recognised element
 * becomes a child node, in the original order. GetObject builds a typed List or array from that
 * content, converting each entry.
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
    class ListObjectNode : ObjectNode
    {
        public const string NAME = "List";

        /// <summary>
        /// When serializing, this is the list that was passed in. When deserializing, it is a
        /// List&lt;object&gt; of strings and ObjectNode instances in document order.
        /// </summary>
        private IList _obj;
        /// <summary>
        /// Every item in order, holding the node where the item became one and the raw value
        /// otherwise. GetObjectElement writes its output from this field.
        /// </summary>
        private readonly List<object> _allChildren = new List<object>();
        private readonly List<ObjectNode> _childNodes = new List<ObjectNode>();

        public ListObjectNode(int refId, IList list, SerializingNodeFactory factory)
            : base(refId)
        {
            _obj = list;

            foreach (var item in list)
            {
                ObjectNode childNode;
                object childObj;
                // CanCreateNode rejects strings, so string items are always stored raw.
                if (SerializingNodeFactory.CanCreateNode(item))
                {
                    childNode = factory.GetNode(item);
                    childObj = childNode;
                    _childNodes.Add(childNode);
                }
                else if (SerializingNodeFactory.IsValidAttributeType(item))
                {
                    childObj = item;
                }
                else
                {
                    throw new SerializationException("Unsupported type");
                }
                _allChildren.Add(childObj);
            }
        }

        public ListObjectNode(XElement element, XElement configRoot, DeserializingNodeFactory factory, double configVersion)
            : base(element)
        {
            var list = new List<object>();

            foreach (var child in element.Elements())
            {
                object obj;
                // A Value element is always a leaf string, and an empty one yields "". Any other
                // name must be a node kind the factory recognises, or reading fails.
                if (child.Name.LocalName == "Value")
                {
                    obj = child.Value;
                }
                else if (factory.CanCreateNode(child.Name.LocalName))
                {
                    var childNode = factory.GetNode(child, configRoot, configVersion);
                    obj = childNode;
                    // Only node entries are tracked here, for reference counting and for
                    // forwarding ParentDeserializationComplete.
                    _childNodes.Add(childNode);
                }
                else
                {
                    throw new SerializationException("Unexpected list element type");
                }
                list.Add(obj);
            }
            _obj = list;
        }

        public override void ParentDeserializationComplete(IGalsarenSerializable obj, double fileVersion)
        {
            foreach (var child in _childNodes)
            {
                child.ParentDeserializationComplete(obj, fileVersion);
            }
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
            var element = new XElement(GetName());
            foreach (var child in _allChildren)
            {
                // A node item is written as the element ItemRoot built for it, either inline or as
                // an IsRef placeholder.
                if (child is ObjectNode)
                {
                    XElement childElement;
                    if (!childNodeElements.TryGetValue((ObjectNode)child, out childElement))
                    {
                        throw new SerializationException("List reference element not found!");
                    }
                    element.Add(childElement);
                }
                else
                {
                    // Raw items are written as text. A null item produces an empty Value element,
                    // which reads back as "".
                    element.Add(new XElement("Value", child));
                }
            }

            return element;
        }

        public override object GetObject(Type type)
        {
            if (type.IsGenericType)
            {
                var genericType = type.GetGenericTypeDefinition();
                // List<> and IList<> both produce a new List<T>, so each call returns an
                // independent copy.
                if (genericType == typeof(List<>) || genericType == typeof(IList<>))
                {
                    var valueType = type.GetGenericArguments()[0];
                    var listType = typeof(List<>).MakeGenericType(new[] { valueType });
                    var result = (IList)Activator.CreateInstance(listType);
                    foreach (var item in _obj)
                    {
                        result.Add(TryChangeInternalObjectType(item, valueType));
                    }
                    return result;
                }
            }
            // Arrays are sized from the stored count. For example, stored entries "1" and "2"
            // requested as int[] give an array of length 2 holding 1 and 2.
            if (type.IsArray)
            {
                var elementType = type.GetElementType();
                var result = Array.CreateInstance(elementType, _obj.Count);
                for (int i = 0; i < result.Length; i++)
                {
                    result.SetValue(TryChangeInternalObjectType(_obj[i], elementType), i);
                }
                return result;
            }

            throw new InvalidCastException();
        }
    }
}
