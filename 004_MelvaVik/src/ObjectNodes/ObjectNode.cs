/*
 * Base for the tree nodes that stand between objects and XML: serializable objects, dictionaries
 * and lists. Each node exposes its child nodes for reference counting, builds its own element from
 * the elements prepared for its children, and converts its stored content to a requested type.
 * TryChangeInternalObjectType is the shared conversion rule that collection nodes apply to each
 * stored key, value or item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace MelvaVik.ObjectNodes
{
    abstract class ObjectNode
    {
        protected ObjectNode(int refId)
        {
            RefId = refId;
        }

        public ObjectNode(XElement element)
        {
            // Elements without a RefId attribute, which are inline elements, get -1.
            RefId = (int?)element.Attribute("RefId") ?? -1;
        }

        public int RefId { get; private set; }

        /// <summary>
        /// The cast fails if the node's GetObject returns something that isn't a T.
        /// </summary>
        public T GetObject<T>()
        {
            return (T)GetObject(typeof(T));
        }

        public abstract ObjectNode[] ChildNodes { get; }

        public abstract string GetName();
        public abstract XElement GetObjectElement(Dictionary<ObjectNode, XElement> childNodeElements);
        public abstract object GetObject(Type type);
        public abstract void ParentDeserializationComplete(IGalsarenSerializable obj, double fileVersion);

        /// <summary>
        /// Applied to entries that are either child nodes or raw values, which after
        /// deserialization are strings. Child nodes convert recursively. Raw values are tried in a
        /// fixed order: already assignable, then enum parse, then IConvertible conversion.
        /// </summary>
        protected static object TryChangeInternalObjectType(object objToConvert, Type resultType)
        {
            if (objToConvert is ObjectNode)
            {
                return ((ObjectNode)objToConvert).GetObject(resultType);
            }
            else
            {
                // This returns the object unchanged when the requested type is assignable from its
                // type, that is, the object already is a requested type.
                if (resultType.IsAssignableFrom(objToConvert.GetType()))
                {
                    return objToConvert;
                }
                else if (resultType.IsEnum)
                {
                    // Parses by name or number from the value's text. For example, "Blue" becomes
                    // the enum member named Blue.
                    return Enum.Parse(resultType, objToConvert.ToString());
                }
                else if (objToConvert is IConvertible)
                {
                    if (objToConvert is string && string.IsNullOrEmpty((string)objToConvert))
                    {
                        // An empty string becomes string.Empty when a string is requested and null
                        // otherwise, which matches how null raw values are written as empty
                        // elements.
                        return resultType == typeof(string) ? string.Empty : null;
                    }
                    // The invariant culture makes "3.5" read back as 3.5 whatever the current
                    // culture is.
                    return Convert.ChangeType(objToConvert, resultType, CultureInfo.InvariantCulture);
                }
                throw new InvalidCastException();
            }
        }
    }
}
