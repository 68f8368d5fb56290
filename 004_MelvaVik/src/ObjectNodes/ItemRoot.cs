/*
 * Holds the root object node and drives the conversion between an object graph and the XML layout.
 * For writing, it counts how often each node is referenced. Nodes referenced at most once are
 * written inline. Other nodes are written as IsRef placeholders, and their full element is
 * appended once, with a RefId, as a sibling of the root object element under the document root.
 * For reading, it finds the child element flagged IsConfigRoot and lets a DeserializingNodeFactory
 * rebuild the tree, resolving placeholders against those siblings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using RentaZa.DAQami.Shared.Collections;

namespace MelvaVik.ObjectNodes
{
    class ItemRoot
    {
        private GalsarenSerializableObjectNode _rootObject;

        public ItemRoot(IGalsarenSerializable rootObject, TwoWayDictionary<string, Type> typeMap)
        {
            var factory = new SerializingNodeFactory(typeMap);

            // The cast requires the root to be an IGalsarenSerializable. A dictionary or list root
            // yields a collection node and fails here.
            _rootObject = (GalsarenSerializableObjectNode)factory.GetNode(rootObject);
        }

        public ItemRoot(XElement configRoot, IDictionary<string, ConstructorInfo> typeConstructors, TwoWayDictionary<string, Type> typeMap, double configVersion)
        {
            var factory = new DeserializingNodeFactory(typeConstructors, typeMap);
            // Only the first element flagged IsConfigRoot is used. The sibling elements are
            // reached only through IsRef placeholders.
            var rootElement = configRoot.Elements().FirstOrDefault(item => (bool?)item.Attribute("IsConfigRoot") ?? false);
            _rootObject = (GalsarenSerializableObjectNode)factory.GetNode(rootElement, configRoot, configVersion);
        }

        /// <summary>
        /// Gets the object.
        /// </summary>
        /// <returns></returns>
        public IGalsarenSerializable GetObject()
        {
            return _rootObject.GetObject<IGalsarenSerializable>();
        }

        public XElement GetXElement(string rootName)
        {
            var referenceCounts = new Dictionary<ObjectNode, int>();
            // Counting finishes before any element is built, because whether a node is inlined
            // depends on its total count across the whole graph.
            GetReferenceCounts(_rootObject, new Dictionary<ObjectNode, List<ObjectNode>>(), referenceCounts);

            var root = new XElement(rootName);
            var rootObjectElement = GetXElementRecursive(_rootObject, root, referenceCounts, new Dictionary<ObjectNode, XElement>());
            // This flag is how the deserializing constructor above finds the root object among the
            // sibling reference elements.
            rootObjectElement.SetAttributeValue("IsConfigRoot", true);
            root.Add(rootObjectElement);
            return root;
        }

        /// <summary>
        /// Fills result with the number of times each node is listed as a child, counting each
        /// distinct parent only once. internalDictionary records which parents have already
        /// contributed for each child.
        /// </summary>
        private void GetReferenceCounts(ObjectNode currentNode, Dictionary<ObjectNode, List<ObjectNode>> internalDictionary, Dictionary<ObjectNode, int> result)
        {
            if (currentNode.ChildNodes != null)
            {
                foreach (var child in currentNode.ChildNodes)
                {
                    List<ObjectNode> referenceList;
                    if (!internalDictionary.TryGetValue(child, out referenceList))
                    {
                        internalDictionary[child] = referenceList = new List<ObjectNode>();
                    }
                    if (!referenceList.Contains(currentNode))
                    {
                        referenceList.Add(currentNode);
                        int count;
                        result.TryGetValue(child, out count);
                        // Occurrences within one parent are all added at once. For example, a
                        // parent P with children [X, X] and a parent Q with [X] give X a count of
                        // 2 + 1 = 3, and a later visit to P by another path adds nothing.
                        result[child] = count + currentNode.ChildNodes.Count(node => node == child);
                    }

                    // Recursion happens on every visit, including visits to already-counted
                    // children, so grandchildren reached through a shared node still get their
                    // parents registered.
                    GetReferenceCounts(child, internalDictionary, result);
                }
            }
        }

        private XElement CreateObjectElement(ObjectNode objNode, XElement rootElement, Dictionary<ObjectNode, int> referenceCounts, Dictionary<ObjectNode, XElement> nodesAddedToRoot)
        {
            // Holds one element per distinct child. A child listed twice maps to the element built
            // on its first occurrence.
            var dict = new Dictionary<ObjectNode, XElement>();
            if (objNode.ChildNodes != null)
            {
                foreach (var child in objNode.ChildNodes)
                {
                    var element = GetXElementRecursive(child, rootElement, referenceCounts, nodesAddedToRoot);
                    if (!dict.ContainsKey(child))
                    {
                        dict.Add(child, element);
                    }
                }
            }
            return objNode.GetObjectElement(dict);
        }

        private XElement GetXElementRecursive(ObjectNode objNode, XElement rootElement, Dictionary<ObjectNode, int> referenceCounts, Dictionary<ObjectNode, XElement> nodesAddedToRoot)
        {
            int count;
            if (!referenceCounts.TryGetValue(objNode, out count))
            {
                count = 0;
            }

            // A count of 0 (the root, which is never anyone's child) or 1 means the node is
            // written inline inside its parent.
            if (count <= 1)
            {
                return CreateObjectElement(objNode, rootElement, referenceCounts, nodesAddedToRoot);
            }

            // The placeholder uses the node's own element name, so the deserializing factory's
            // name check accepts it before resolving IsRef.
            var referenceElement = new XElement(objNode.GetName());
            referenceElement.SetAttributeValue("IsRef", true);
            referenceElement.SetAttributeValue("RefId", objNode.RefId);

            XElement objectElement;
            // nodesAddedToRoot ensures a shared node's full element is appended to the document
            // root only once, however many placeholders point to it.
            if (!nodesAddedToRoot.TryGetValue(objNode, out objectElement))
            {
                objectElement = CreateObjectElement(objNode, rootElement, referenceCounts, nodesAddedToRoot);
                objectElement.SetAttributeValue("RefId", objNode.RefId);
                rootElement.Add(objectElement);
                nodesAddedToRoot.Add(objNode, objectElement);
            }

            return referenceElement;
        }
    }
}
