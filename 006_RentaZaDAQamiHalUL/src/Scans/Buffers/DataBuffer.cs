/*
 * Stores per-channel samples and timestamps in growing lists that never drop data, so absolute
 * indices are the list positions and no offset is needed. Its members are virtual so that a
 * subclass can replace the storage behaviour.
 */
namespace RentaZa.DAQami.Hal.UL.Scans.Buffers
{
  using System.Collections.Generic;
  using Shared.Collections;

  internal class DataBuffer : IDataBuffer
  {
    readonly IList<List<double>> _data;
    readonly List<double> _timeStamps;

    int _count;

    public DataBuffer(int channelCount)
    {
      _timeStamps = new List<double>();

      _data = new List<double>[channelCount];
      for (var i = 0; i < channelCount; i++)
      {
        _data[i] = new List<double>();
      }
    }

    public long Count { get { return _count; } }

    public virtual void AppendData(double timeStamp, IList<double> addedData)
    {
      // The per-sample overload records the timestamp and one value per channel from addedData.
      _timeStamps.Add(timeStamp);
      for (var i = 0; i < _data.Count; i++)
      {
        _data[i].Add(addedData[i]);
      }
      _count++;
    }

    public virtual void AppendData(IList<IList<double>> addedData)
    {
        for (var i = 0; i < _data.Count; i++)
        {
            _data[i].AddRange(addedData[i]);
        }
        // Count advances by the length of the first channel's batch; each channel's batch is
        // expected to have that same length.
        _count += addedData[0].Count;    
    }

    /// <summary>
    /// Each returned value is the stored timestamp minus startTimeDiff, which turns stored times
    /// into times relative to that reference.
    /// </summary>
    public virtual IList<double> GetTimestamps(long startIndex, int numPoints, double startTimeDiff)
    {
      var values = new double[numPoints];
      for (var i = 0; i < numPoints; i++)
      {
        values[i] = _timeStamps[(int) (i + startIndex)] - startTimeDiff;
      }
      return values;
    }

    public virtual IList<IList<double>> GetData(long startIndex, int numPoints)
    {
      // The data is copied into new arrays, so callers never hold the internal lists. List.CopyTo
      // throws if startIndex plus numPoints runs past the stored data.
      var values = new double[_data.Count][];
      for (var i = 0; i < _data.Count; i++)
      {
        values[i] = new double[numPoints];
        _data[i].CopyTo((int) startIndex, values[i], 0, numPoints);
      }

      return values;
    }

    public virtual double GetTimestamp(long index)
    {
      return _timeStamps[(int)index];
    }

    public virtual long BinarySearchTimeStamps(double startTriggerTimeDiff, bool roundUp)
    {
      return _timeStamps.BinarySearch(startTriggerTimeDiff, roundUp);
    }
  }
}
