/*
 * Describes a repeating job: a period DT in seconds, a callback that receives elapsed seconds, and
 * the token whose cancellation ends the job.
 */
using System;
using System.Threading;

namespace RentaZa.DAQami.Hal.UL
{
    public class TimedOperation
    {
        public TimedOperation(
            double dtSeconds,
            Action<double> operation,
            CancellationToken cancelToken)
        {
            DT = dtSeconds;
            DoOperation = operation;
            CancelToken = cancelToken;
        }

        public Action<double> DoOperation { get; private set; }
        /// <summary>
        /// The period in seconds, converted to Stopwatch ticks and rounded up when scheduled.
        /// </summary>
        public double DT { get; private set; }
        public CancellationToken CancelToken { get; private set; }
    }
}
