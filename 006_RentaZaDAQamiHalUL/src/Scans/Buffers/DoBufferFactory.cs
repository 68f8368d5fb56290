/*
 * Creates and fills uint digital output buffers. Each buffer has BufferEntryCount rows of
 * bufferSize samples. FillBuffer walks the active output ports and lets each channel's signal
 * write into a row, called a segment. A port set for port-wide IO shares one row among all its
 * channels. A port used channel by channel gives one row to each channel that has a signal.
 */
namespace RentaZa.DAQami.Hal.UL.Scans.Buffers
{
  using System.Collections.Generic;
  using Hal.Channels;

  /// <summary>
  /// A factory to create and fill digital output buffers of <see cref="uint"/>s with a maximum capacity of \p capacity.
  /// </summary>
  internal class DoBufferFactory : OutputBufferFactory
  {
    readonly IDictionary<IHalChannel, IOutputSignal> _signals;
    readonly int _bufferSize;
    readonly float _scanRate;
    readonly UL.ChannelGroups.ULDigitalChannelGroup _digitalChannelGroup;

    /// <summary>
    /// Initializes a new instance of the <see cref="DoBufferFactory" /> class.
    /// </summary>
    /// <param name="capacity">The maximum capacity.</param>
    /// <exception cref="System.ArgumentOutOfRangeException">capacity</exception>
    public DoBufferFactory(UL.ChannelGroups.ULDigitalChannelGroup digitalChannelGroup, IDictionary<IHalChannel, IOutputSignal> signals, int capacity, float scanRate, int bufferSize)
      : base(capacity)
    {
      _bufferSize = bufferSize;
      _signals = signals;
      _scanRate = scanRate;
      _digitalChannelGroup = digitalChannelGroup;
    }

    protected override object CreateEmptyBuffer()
    {
      // The row count comes from the channel group and must match the number of segments
      // FillBuffer produces.
      return new uint[_digitalChannelGroup.BufferEntryCount, _bufferSize];
    }

    protected override void FillBuffer(object buffer)
    {      
      var doSegment = 0;
      foreach (var port in _digitalChannelGroup.ActiveOutputPorts)
      {
        var setPortIO = _digitalChannelGroup.UsePortIO(port);
        if (setPortIO)
        {
          // In port-wide mode every channel writes into the same segment and passes its position i
          // within the port.
          for (var i = 0; i < port.Count; ++i)
          {
            var channel = port[i];
            if (_signals.ContainsKey(channel))
            {
              var sig = _signals[channel];
              ((OutputSignals.Digital.DigitalOutputSignal)sig).FillDataBuffer<uint>(doSegment, (uint[,])buffer, _scanRate, i);
            }
          }
          // The segment advances once per port-wide port, even if none of its channels had a
          // signal.
          ++doSegment;
        }
        else
        {
          foreach (var channel in port)
          {
            if (_signals.ContainsKey(channel))
            {
              var sig = _signals[channel];
              ((OutputSignals.Digital.DigitalOutputSignal)sig).FillDataBuffer<uint>(doSegment, (uint[,])buffer, _scanRate, 0);
              // The segment advances only when a channel actually has a signal, so the rows stay
              // packed with no gaps.
              ++doSegment;
            }
          }
        }
      }
    }
  }
}
