using System;

namespace RentaZa.DAQami.Hal.UL.Exceptions
{
    /// <summary>
    /// Represents an error that occurrs if Trigger.Subsystem is set to
    /// TriggerSubsystem.None
    /// </summary>
    public class InvalidTriggerSubsystemSelectedException : Exception
    {
        /// <summary>
        /// Thrown when Trigger.Subsystem is set to TriggerSubsystem.None.
        /// </summary>
        public InvalidTriggerSubsystemSelectedException()
        {

        }
    }
}
