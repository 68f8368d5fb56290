using System;

namespace MelvaVik.Exceptions
{
    /// <summary>
    /// The exception that is thrown when an error occurs during Serialization/Deserialization
    /// </summary>
    public class SerializationException : Exception
    {
        /// <summary>
        /// Creates a new instance of a SerializationException with no message
        /// </summary>
        public SerializationException()
        {
        }
        /// <summary>
        /// Creates a new instance of a SerializationException with the specified message
        /// </summary>
        /// <param name="message">The message describing why the exception is being thrown</param>
        public SerializationException(string message) : base(message)
        {
        }
    }
} 
