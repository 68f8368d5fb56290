/*
 * Per-channel counter-output clock figures (base clock and minimum and maximum hardware-paced
 * rate), held as three parallel lists indexed by channel number. They are either copied from a UL
 * caps structure or restored from serialized values, and written back under the same three keys.
 */
using System.Collections.Generic;
using MelvaVik;

namespace RentaZa.DAQami.Hal.UL.DeviceCapsUtil
{
  public class CounterOutputClockInfo : IGalsarenSerializable
  {
    #region private members
    private readonly IList<float> _baseClockList;
    private readonly IList<float> _minHWPacedRateList;
    private readonly IList<float> _maxHWPacedRateList;

    #region Constructors
    /// <summary>
    /// Copies only the first channelCount entries of each source array; each one must hold at least
    /// that many, or the copy throws.
    /// </summary>
    public CounterOutputClockInfo(int channelCount, ULx.GalsarenDaq.CounterOutputClockInfo info)
    {
      _baseClockList = new float[channelCount];
      _minHWPacedRateList = new float[channelCount];
      _maxHWPacedRateList = new float[channelCount];
      for (int i = 0; i < channelCount; i++)
      {
        this._baseClockList[i] = info.coBaseClock[i];
        this._minHWPacedRateList[i] = info.coMinHWPacedRate[i];
        this._maxHWPacedRateList[i] = info.coMaxHWPacedRate[i];
      }
    }

    /// <summary>
    /// The base clock list must come back as a float array, while the two rate lists may be any
    /// IList&lt;float&gt;.
    /// </summary>
    public CounterOutputClockInfo(DeserializationResult properties)
    {
      _baseClockList = properties.GetValue<float[]>(SerializerKeys.BaseClock);
      _maxHWPacedRateList = properties.GetValue<IList<float>>(SerializerKeys.MaxHWPacedRate);
      _minHWPacedRateList = properties.GetValue<IList<float>>(SerializerKeys.MinHWPacedRate);
    }
    #endregion
    #endregion

    #region public members
    #region serialization

    private static class SerializerKeys
    {
      public static string BaseClock = "BaseClock";
      public static string MinHWPacedRate = "MinHWPacedRate";
      public static string MaxHWPacedRate = "MaxHWPacedRate";
    }

    public IDictionary<string, object> GetSerializableProperties()
    {
      return new Dictionary<string, object>() { 
   {SerializerKeys.BaseClock, _baseClockList},
   {SerializerKeys.MinHWPacedRate, _minHWPacedRateList},
   {SerializerKeys.MaxHWPacedRate, _maxHWPacedRateList},
  
  };
    }
    #endregion

    #region methods
    #region getters
    /// <summary>
    /// chNum is a zero-based index into these lists; a number at or past the channel count throws
    /// from the list.
    /// </summary>
    public float GetBaseClock(int chNum) { return this._baseClockList[chNum]; }
    public float GetMinHWPacedRate(int chNum) { return this._minHWPacedRateList[chNum]; }
    public float GetMaxHWPacedRate(int chNum) { return this._maxHWPacedRateList[chNum]; }
  }
  #endregion
  #endregion
  #endregion
}
