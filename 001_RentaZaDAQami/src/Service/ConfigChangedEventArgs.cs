using System;

namespace RentaZa.DAQami.Service
{
    /// <summary>
    /// Used to provide information on a Config change on the server.
    /// </summary>
    public class ConfigChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigChangedEventArgs"/> class.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="type">The type.</param>
        public ConfigChangedEventArgs(string path, ConfigChangedEventType type)
        {
            // Path and type are stored as given, with no null check.
            Path = path;
            Type = type;
        }

        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public string Path { get; private set; }
        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public ConfigChangedEventType Type { get; private set; }
    }
}
