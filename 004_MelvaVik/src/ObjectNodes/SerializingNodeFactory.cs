/*
 * Builds object nodes from a live object graph while serializing, giving each distinct object one
 * node and a sequential RefId. Collection and serializable-object nodes call back into GetNode for
 * their contents, so identical objects reached from several places share a node. ItemRoot relies
 * on that sharing to decide which nodes to write as references. The static checks decide whether a
 * value becomes a child node, stays a raw value, or is rejected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelvaVik.Exceptions;
using RentaZa.DAQami.Shared.Collections;

namespace MelvaVik.ObjectNodes
{
    class SerializingNodeFactory
    {
        private int nextRefId;

        private TwoWayDictionary<string, Type> _typeMap;

        /// <summary>
        /// Keyed by the objects themselves, using their Equals and GetHashCode, so objects that
        /// compare equal map to one node.
        /// </summary>
        private Dictionary<object, ObjectNode> _allNodes = new Dictionary<object, ObjectNode>();

        public SerializingNodeFactory(TwoWayDictionary<string, Type> typeMap)
        {
            _typeMap = typeMap;
        }

        public ObjectNode GetNode(object obj)
        {
            ObjectNode node;
            if (!_allNodes.TryGetValue(obj, out node))
            {
                // The id is taken before the node is built, so a parent receives a lower id than
                // the children it creates. The first object requested gets 0.
                var refId = nextRefId++;
                node = CreateSpecificNode(refId, obj);
                _allNodes.Add(obj, node);
            }
            return node;
        }

        private ObjectNode CreateSpecificNode(int refId, object obj)
        {
            if (obj is IGalsarenSerializable)
            {
                return new GalsarenSerializableObjectNode(refId, (IGalsarenSerializable)obj, _typeMap, this);
            }
            else if (obj is IDictionary)
            {
                return new DictionaryObjectNode(refId, (IDictionary)obj, this);
            }
            else if (obj is IList)
            {
                return new ListObjectNode(refId, (IList)obj, this);
            }

            throw new InvalidOperationException("Unknown node type attempted to be created");
        }

        public static bool CanCreateNode(object value)
        {
            // Strings never become nodes and are stored as raw values instead.
            if (value is string)
            {
                return false;
            }
            return (value is IGalsarenSerializable) || (value is IDictionary) || (value is IList);
        }

        public static bool IsValidAttributeType(object value)
        {
            if (value == null)
            {
                return true;
            }
            if (value is string)
            {
                return true;
            }
            var objType = value.GetType();
            // Primitives such as bool, int, double and char are accepted. decimal and DateTime are
            // neither enums nor primitives, so collections holding them fail with "Unsupported
            // type".
            return objType.IsEnum || objType.IsPrimitive;
        }

        /// <summary>
        /// Returns a snapshot array, which later GetNode calls don't change.
        /// </summary>
        public ObjectNode[] GetAllNodes()
        {
            return _allNodes.Values.ToArray();
        }
    }
}
