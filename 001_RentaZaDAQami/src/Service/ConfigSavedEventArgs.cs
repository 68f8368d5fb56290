using System;

namespace RentaZa.DAQami.Service
{
    /// <summary>
    /// Used by a Config to indicate that it has been saved.
    /// </summary>
    public class ConfigSavedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigSavedEventArgs"/> class.
        /// </summary>
        /// <param name="path">The path of the config.</param>
        public ConfigSavedEventArgs(string path)
        {
            // Path is stored as given, with no null check.
            Path = path;
        }

        /// <summary>
        /// Gets the path of the config.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public string Path { get; private set; }
    }
}
