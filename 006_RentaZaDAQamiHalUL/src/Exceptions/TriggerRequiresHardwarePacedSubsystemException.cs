using System;

namespace RentaZa.DAQami.Hal.UL.Exceptions
{    
    /// <summary>
    /// Represents an error that occurrs if Trigger.Subsystem is set to
    /// TriggerSubsystem.WhateverPacedSubsystem but the scan used on
    /// that subsystem does not have Pacer.Paced set to true
    /// </summary>
    public class TriggerRequiresHardwarePacedSubsystemException : Exception
    {
        /// <summary>
        /// Thrown when a trigger names a paced subsystem whose scan is not hardware paced.
        /// </summary>
        public TriggerRequiresHardwarePacedSubsystemException()
        {

        }       
    }
}
