/*
 * Rebuilds object nodes from XML elements during deserialization, choosing the node kind from the
 * element name. An element marked IsRef is only a placeholder. Its RefId is looked up among the
 * top-level elements of configRoot, that element is built once, and the node is cached so every
 * placeholder with that id shares one node. Dictionary, list and serializable-object nodes receive
 * this factory and call GetNode for their own child elements, so the cache covers the whole
 * document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using MelvaVik.Exceptions;
using RentaZa.DAQami.Shared.Collections;

namespace MelvaVik.ObjectNodes
{
    class DeserializingNodeFactory
    {
        private IDictionary<string, ConstructorInfo> _typeConstructors;
        private TwoWayDictionary<string, Type> _typeMap;
        /// <summary>
        /// Nodes built for referenced elements, keyed by RefId. ItemRoot creates a fresh factory
        /// for each document, so a cache never outlives one deserialization.
        /// </summary>
        private IDictionary<int, ObjectNode> _refNodes = new Dictionary<int, ObjectNode>();

        public DeserializingNodeFactory(IDictionary<string, ConstructorInfo> typeConstructors, TwoWayDictionary<string, Type> typeMap)
        {
            _typeConstructors = typeConstructors;
            _typeMap = typeMap;
        }

        public ObjectNode GetNode(XElement element, XElement configRoot, double configVersion)
        {
            // A missing IsRef attribute counts as false, so ordinary inline elements go straight
            // to CreateSpecificNode.
            if ((bool?)element.Attribute("IsRef") ?? false)
            {
                // A placeholder without a RefId attribute is treated as id 0.
                var refId = (int?)element.Attribute("RefId") ?? 0;

                ObjectNode refNode;
                if (!_refNodes.TryGetValue(refId, out refNode))
                {
                    // Only direct children of configRoot are searched. Elements without a RefId
                    // compare as -1, so inline elements never match a written id such as 0 or 3.
                    var refElement = configRoot.Elements().FirstOrDefault(item => ((int?)item.Attribute("RefId") ?? -1) == refId);
                    if (refElement == null)
                    {
                        throw new SerializationException("Object element for reference Id " + refId + " not found.");
                    }
                    // The referenced element itself may contain further placeholders, which
                    // resolve recursively through GetNode before this node is cached.
                    refNode = CreateSpecificNode(refElement, configRoot, configVersion);
                    _refNodes.Add(refId, refNode);
                }

                return refNode;
            }

            return CreateSpecificNode(element, configRoot, configVersion);
        }

        private ObjectNode CreateSpecificNode(XElement element, XElement configRoot, double configVersion)
        {
            // The names Dictionary and List are checked before the type map, so those two names
            // always give collection nodes even if the type map also uses them as keys.
            if ("Dictionary" == element.Name.LocalName)
            {
                return new DictionaryObjectNode(element, configRoot, this, configVersion);
            }
            else if ("List" == element.Name.LocalName)
            {
                return new ListObjectNode(element, configRoot, this, configVersion);
            }
            else if (_typeConstructors.ContainsKey(element.Name.LocalName))
            {
                return new GalsarenSerializableObjectNode(element, configRoot, _typeConstructors, _typeMap, this, configVersion);
            }

            throw new SerializationException("Unknown element type encountered");
        }

        /// <summary>
        /// Name-only check that collection nodes make before calling GetNode. It ignores IsRef,
        /// which works because a placeholder carries the same element name as the node it refers
        /// to.
        /// </summary>
        public bool CanCreateNode(string name)
        {
            if (_typeConstructors.ContainsKey(name))
            {
                return true;
            }
            if (("Dictionary" == name) || ("List" == name))
            {
                return true;
            }
            return false;
        }
    }
}
