/*
 * Defines the abstract base for analog output signals: subclasses write their samples into a
 * two-dimensional double buffer at a given scan rate, and both constructors defer entirely to
 * OutputSignal.
 */
using MelvaVik;
using RentaZa.DAQami.Hal.Channels;
using System;

namespace RentaZa.DAQami.Hal.UL.OutputSignals.Analog
{
    public abstract class AnalogOutputSignal : OutputSignal
    {
        /// <summary>
        /// Each subclass supplies its own samples; this class never writes to the buffer itself.
        /// </summary>
        public abstract void FillDataBuffer(int bufferIndex, Double[,] buffer, Double scanRate);

        public AnalogOutputSignal(MelvaVik.DeserializationResult properties) : base(properties)
        {
        }

        public AnalogOutputSignal(ULDevice device, IHalOutputChannel channel) 
            : base(device, channel)
        {
        }
    }
}
