/*
 * Event data for a finished TimedOperation, carrying either a result or an error: each constructor
 * sets exactly one of Result and Error and leaves the other null.
 */
using System;

namespace RentaZa.DAQami.Hal.UL
{
    public class OperationCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Success case, so Error is left null.
        /// </summary>
        public OperationCompletedEventArgs(TimedOperation operation, object result)
        {
            Operation = operation;
            Result = result;
            Error = null;
        }
        public OperationCompletedEventArgs(TimedOperation operation, Exception error)
        {
            Operation = operation;
            Result = null;
            Error = error;
        }

        public Exception Error { get; private set; }
        public object Result { get; private set; }
        public TimedOperation Operation { get; private set; }
    }
}
