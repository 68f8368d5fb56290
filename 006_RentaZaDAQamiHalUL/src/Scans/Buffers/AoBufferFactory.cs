/*
 * Produces two-dimensional analog output buffers with one row per channel from lowChan to
 * highChan. Each row is filled from that channel's signal at the scan rate.
 */
using System.Collections.Generic;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.UL.OutputSignals.Analog;

namespace RentaZa.DAQami.Hal.UL.Scans.Buffers
{
    class AoBufferFactory : OutputBufferFactory
    {
        private readonly IDictionary<IHalChannel, IOutputSignal> _signals;
        private readonly int _samplesPerChannel;
        private readonly float _scanRate;
        private int _highChan;
        private int _lowChan;
        private ULChannelGroup _channelGroup;

        public AoBufferFactory(int highChan, int lowChan, ULChannelGroup channelGroup, IDictionary<IHalChannel, IOutputSignal> signals, int capacity, float scanRate, int samplesPerChannel)
            : base(capacity)
        {
            _highChan = highChan;
            _lowChan = lowChan;
            _channelGroup = channelGroup;
            _samplesPerChannel = samplesPerChannel;
            _signals = signals;
            _scanRate = scanRate;
        }

        protected override object CreateEmptyBuffer()
        {
            // Rows span the inclusive channel range, so lowChan 2 and highChan 5 give 4 rows of
            // samplesPerChannel columns.
            return new double[this._highChan - this._lowChan + 1, _samplesPerChannel];
        }

        protected override void FillBuffer(object buffer)
        {
            var buff = (double[,]) buffer;

            for (var channelIndex = 0; channelIndex < buff.GetLength(0); channelIndex++)
            {
                // Adding lowChan to the row index gives the channel number; with lowChan 2, row 0
                // is channel 2.
                var channelNumber = channelIndex + this._lowChan;                
                var channel = _channelGroup[channelNumber];

                IOutputSignal signal;
                // Channels without a signal are skipped, so in a recycled buffer that row keeps
                // its earlier contents.
                if (_signals.TryGetValue(channel, out signal))
                {
                    ((AnalogOutputSignal)signal).FillDataBuffer(channelIndex, (double[,])buffer, this._scanRate);                    
                }
            }
        }
    }
}
