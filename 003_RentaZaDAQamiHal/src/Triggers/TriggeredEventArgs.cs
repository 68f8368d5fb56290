using System;
namespace RentaZa.DAQami.Hal.Triggers
{
    /// <summary>
    /// Provides data for the Triggered event.
    /// </summary>
    public class TriggeredEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the TriggeredEventArgs class with the specified time.
        /// </summary>
        /// <param name="triggerTime">The time the trigger event occurred.</param>
        public TriggeredEventArgs(DateTime triggerTime)
        {
            // Stores whatever time the raiser passes; no clock is read here.
            TriggerTime = triggerTime;
        }

        /// <summary>
		/// Gets the trigger time.
        /// </summary>
        public DateTime TriggerTime { get; private set; }
    }
}
