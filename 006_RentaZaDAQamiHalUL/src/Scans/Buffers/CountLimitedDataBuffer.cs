/*
 * Stores per-channel sample streams and their timestamps in circular buffers that keep at most
 * maxDataCount points. Count is the total number of points ever appended. StartIndexOffset is the
 * absolute index of the oldest point still held. Every read converts an absolute index to a local
 * one by subtracting that offset, and the binary search adds it back. For example, with a limit of
 * 100 and 101 points appended, the offset is 1, and absolute index 50 is read from local slot 49.
 */
namespace RentaZa.DAQami.Hal.UL.Scans.Buffers
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Shared.Collections;

  internal class CountLimitedDataBuffer : IDataBuffer
  {
    readonly IList<CircularBuffer<double>> _data;
    readonly CircularBuffer<double> _timeStamps;
    int _count;
    int _maxAvailableCount;
    int _startIndexOffset;

    public CountLimitedDataBuffer(int channelCount, int maxDataCount)
    {
      _maxAvailableCount = maxDataCount;
      _timeStamps = new CircularBuffer<double>(maxDataCount);

      _data = new CircularBuffer<double>[channelCount];
      for (var i = 0; i < channelCount; i++)
      {
        _data[i] = new CircularBuffer<double>(maxDataCount);
      }
    }

    public long Count
    {
      get { return _count; }
    }

    public long StartIndexOffset
    {
      get { return _startIndexOffset; }
    }

    public int MaxAvailableCount
    {
      get { return _maxAvailableCount; }
    }

    public void AppendData(double timeStamp, IList<double> addedData)
    {
      // The per-sample append drops the oldest timestamp and the oldest value of each channel once
      // the limit is reached, so each buffer stays at maxDataCount entries.
      var dequeue = _count >= _maxAvailableCount;
      if (dequeue)
      {
        _startIndexOffset++;
      }

      if (dequeue)
      {
        _timeStamps.Dequeue();
      }
      _timeStamps.Enqueue(timeStamp);

      for (var i = 0; i < _data.Count; i++)
      {
        if (dequeue)
        {
          _data[i].Dequeue();
        }
        _data[i].Enqueue(addedData[i]);
      }

      _count++;
    }

    public void AppendData(IList<IList<double>> addedData)
    {
      var numPointsAdded = addedData[0].Count;

      // A batch at least as large as the limit replaces everything. With 250 new points and a
      // limit of 100, skipAmount is 150. The offset moves past all old points plus the first 150
      // new ones, and only the last 100 are kept.
      if (numPointsAdded >= MaxAvailableCount)
      {
        var skipAmount = numPointsAdded - MaxAvailableCount;
        _startIndexOffset += _data[0].Count + skipAmount;
        _count += numPointsAdded;
        for (var i = 0; i < _data.Count; i++)
        {
          _data[i].Clear();
          _data[i].EnqueueAll(addedData[i].Skip(skipAmount));
        }
      }
      else
      {
        int toThrowAwayCount;
        if (Count >= MaxAvailableCount)
        {
          toThrowAwayCount = numPointsAdded;
        }
        else
        {
          // The number of points that must be dropped is the overflow beyond the free space. With
          // Count 80, a limit of 100 and 30 new points, 20 points fit, so 10 are thrown away and
          // the offset grows by 10.
          var capacityRemaining = MaxAvailableCount - Count;
          toThrowAwayCount = (int)(numPointsAdded - capacityRemaining);
        }

        _count += numPointsAdded;
        if (toThrowAwayCount > 0)
        {
          _startIndexOffset += toThrowAwayCount;

          for (var i = 0; i < _data.Count; i++)
          {
            _data[i].DequeueAllThrowAway(toThrowAwayCount);
            _data[i].EnqueueAll(addedData[i]);
          }
        }
        else
        {
          for (var i = 0; i < _data.Count; i++)
          {
            _data[i].EnqueueAll(addedData[i]);
          }
        }
      }
    }

    /// <summary>
    /// startIndex is absolute; each returned timestamp is shifted by subtracting startTimeDiff.
    /// </summary>
    public IList<double> GetTimestamps(long startIndex, int numPoints, double startTimeDiff)
    {
      var values = new double[numPoints];
      var localStart = (int)(startIndex - StartIndexOffset);

      for (var i = 0; i < numPoints; i++)
      {
        values[i] = _timeStamps[i + localStart] - startTimeDiff;
      }

      return values;
    }

    public IList<IList<double>> GetData(long startIndex, int numPoints)
    {
      var values = new IList<double>[_data.Count];

      for (var i = 0; i < _data.Count; i++)
      {
        values[i] = _data[i].GetRange((int)(startIndex - StartIndexOffset), numPoints);
      }

      return values;
    }

    public double GetTimestamp(long index)
    {
      return _timeStamps[(int)(index - StartIndexOffset)];
    }

    public long BinarySearchTimeStamps(double startTriggerTimeDiff, bool roundUp)
    {
      return _timeStamps.BinarySearch(startTriggerTimeDiff, roundUp) + StartIndexOffset;
    }
  }
}
