/*
 * Abstract base for digital output signals: subclasses write samples into a per-channel buffer and
 * can use SetBit to change one bit of a sample of any convertible numeric type.
 */
using System;
using ST = System.Threading.Tasks;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.Enums;
using MelvaVik;
using System.Runtime.CompilerServices;

namespace RentaZa.DAQami.Hal.UL.OutputSignals.Digital
{
    public abstract class DigitalOutputSignal : OutputSignal
    {
        public abstract void FillDataBuffer<T>(int channelIndex, T[,] buffer, double scanRate, int shiftCount);
        
        public DigitalOutputSignal(ULDevice device, IHalOutputChannel channel) : base(device, channel) { }
        public DigitalOutputSignal(MelvaVik.DeserializationResult properties) : base(properties) { }
        
        protected T SetBit<T>(T originalValue, int bitNum, bool value)
        {
            // Works through uint, so the result must fit back into T, or Convert.ChangeType
            // throws.
            var returnValue = Convert.ToUInt32(originalValue);
            if (value)
                return (T) Convert.ChangeType(returnValue | (uint)(1 << bitNum),typeof(T));
            // For example, 5 with bitNum 0 gives 4.
            return (T) Convert.ChangeType(returnValue & ~(uint)(1 << bitNum),typeof(T));
        }
    }
}
