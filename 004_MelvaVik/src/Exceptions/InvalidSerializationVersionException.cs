using System;


namespace MelvaVik.Exceptions
{
    /// <summary>
    /// The exception that is thrown when GalsarenXmlSerializer.Deserialize is unable to 
    /// deserialize a file that has a higher version number than the serializer 
    /// is configured to deserialize.
    /// </summary>
    public class InvalidSerializationVersionException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidSerializationVersionException"/> class.
        /// </summary>
        public InvalidSerializationVersionException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidSerializationVersionException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public InvalidSerializationVersionException(string message) : base(message) { }
    }
}
