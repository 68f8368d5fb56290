using System;
using System.Collections.Generic;
using System.Linq;
using MelvaVik.ObjectNodes;

namespace MelvaVik
{
    /// <summary>
    /// Indicates that a class can be serialized/deserialized using MelvaVik
    /// </summary>
    public interface IGalsarenSerializable
    {
        /// <summary>
        /// Gets the properties of the object that will be serialized
        /// </summary>
        /// <returns>An IDictionary in which the Keys are the string that will be used to refer to the object
        /// when serializing, and the Values are either other objects that implement IGalsarenSerializable
        /// or values that can be written as attributes.
        /// </returns>
        IDictionary<string, object> GetSerializableProperties();
    }
    /// <summary>
    /// Interface for allowing an IGalsarenSerializable to take action after deserialization has been completed on another node
    /// </summary>
    public interface IParentNodeDeserializationListener : IGalsarenSerializable
    {
        /// <summary>
        /// Gets the a list of types that will result in ParentNodeDeserializationComplete being called.  If
        /// the parent node deserialized successfully from one of these types, ParentNodeDeserializationComplete
        /// will be called.  Types can be at any level of the hierarchy (so can include interfaces).
        /// If null is returned, ParentNodeDeserializationComplete will not be called.
        /// </summary>
        IList<Type> DeserializerParentNodeTypes { get; }

        /// <summary>
        /// Called after the parent has been deserialized from an XElement.
        /// </summary>
        /// <param name="obj">The parent object that was deserialized</param>
        /// <param name="fileVersion">The Meta-Version number of the serialized data being loaded</param>
        void ParentNodeDeserializationComplete(IGalsarenSerializable obj, double fileVersion);
    }
} 
