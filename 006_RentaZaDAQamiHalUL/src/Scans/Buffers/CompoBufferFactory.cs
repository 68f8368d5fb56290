/*
 * Builds and fills the buffers for a composite output scan that drives analog outputs and digital
 * output ports together. The constructor picks the active analog channels and the digital ports
 * that hold at least one active output channel, and it counts both. CreateEmptyBuffer uses those
 * counts and the samples per channel to size a CompoBuffer. FillBuffer then asks each channel's
 * signal to write its samples into that buffer, analog data first and digital data second.
 */
namespace RentaZa.DAQami.Hal.UL.Scans.Buffers
{
  using System.Collections.Generic;
  using System.Linq;
  using Hal.Channels;
  using Hal.Enums;
  using UL.ChannelGroups;

  internal class CompoBufferFactory : OutputBufferFactory
  {
    /// <summary>
    /// Maps each channel to the signal that supplies its output samples; a channel with no entry
    /// has nothing written for it.
    /// </summary>
    readonly IDictionary<IHalChannel, IOutputSignal> _signals;
    readonly int _samplesPerChannel;
    readonly float _scanRate;
    readonly CompositeOutChannelGroup _channelGroup;
    readonly IEnumerable<IHalChannel> _activeAoChannels;
    readonly IEnumerable<IDigitalPort> _activeDoPorts;
    readonly int _aoChannelCount;
    readonly int _doPortCount;

    /// <summary>
    /// Initializes a new instance of the <see cref="CompoBufferFactory" /> class.
    /// </summary>
    /// <param name="channelGroup">The channel group.</param>
    /// <param name="signals">The signals.</param>
    /// <param name="capacity">The capacity.</param>
    /// <param name="scanRate">The scan rate.</param>
    /// <param name="samplesPerChannel">The samples per channel.</param>
    /// <exception cref="System.ArgumentOutOfRangeException">capacity</exception>
    public CompoBufferFactory(CompositeOutChannelGroup channelGroup,
                                                IDictionary<IHalChannel, IOutputSignal> signals,
                                                int capacity,
                                                float scanRate,
                                                int samplesPerChannel)
        : base(capacity)
    {
      // Where is deferred, so this query runs again each time FillBuffer walks it, while the count
      // on the next line is taken only once, here.
      _activeAoChannels = Enumerable.Where<IHalChannel>(channelGroup.AoChannelGroup, channel => channel.IsActive);
      _aoChannelCount = _activeAoChannels.Count();

      // A port counts only if Any of its channels is both an output and active, so ports that are
      // input-only or idle get no segment.
      _activeDoPorts = Enumerable.Where<IDigitalPort>(channelGroup.DigitalChannelGroup.Ports, port => port.Any(channel => (channel.Direction == IODirection.Output) && channel.IsActive));

      _doPortCount = _activeDoPorts.Count();

      _channelGroup = channelGroup;
      _samplesPerChannel = samplesPerChannel;
      _signals = signals;
      _scanRate = scanRate;
    }

    /// <summary>
    /// Creates the <see cref="CompoBuffer" />.
    /// </summary>
    /// <returns>the empty <see cref="CompoBuffer" /></returns>
    protected override object CreateEmptyBuffer()
    {
      // The buffer is sized from the counts taken at construction, not from a fresh look at the
      // channels.
      var aoCount = _aoChannelCount;
      var doCount = _doPortCount;
      var sampCount = _samplesPerChannel;

      return new CompoBuffer(aoCount, doCount, sampCount);
    }

    /// <summary>
    /// Fills the <see cref="CompoBuffer" />.
    /// </summary>
    /// <param name="buffer">The <see cref="CompoBuffer" />.</param>
    protected override void FillBuffer(object buffer)
    {
      var compoBuffer = (CompoBuffer)buffer;

      var aoChannel = 0;
      IOutputSignal sig;
      // aoChannel is the channel's position among the active analog channels, and it is the slot
      // the signal writes into within AoData.
      foreach (var channel in _activeAoChannels)
      {
        if (_signals.TryGetValue(channel, out sig))
        {

          ((OutputSignals.Analog.AnalogOutputSignal)sig).FillDataBuffer(aoChannel, compoBuffer.AoData, _scanRate);
        }
        // The index advances even when the channel has no signal, so later channels keep their
        // slots: with three active channels and a signal only on the third, that signal still
        // writes slot 2.
        aoChannel++;
      }

      var doSeg = 0;
      foreach (var port in _activeDoPorts)
      {
        // ch is the channel's position within its port and is passed to the digital signal
        // together with the port's segment index.
        for (var ch = 0; ch < port.Count; ch++)
        {
          var channel = port[ch];
          if (_signals.ContainsKey(channel))
          {
            var sig2 = _signals[channel];

            ((OutputSignals.Digital.DigitalOutputSignal)sig2).FillDataBuffer<double>(doSeg, compoBuffer.DoData, _scanRate, ch);
          }
        }
        // Each selected port takes one segment whether or not any of its channels had a signal.
        doSeg++;
      }
    }
  }
}
