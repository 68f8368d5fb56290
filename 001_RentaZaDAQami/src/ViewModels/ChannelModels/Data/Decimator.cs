/*
 * Reduces long sample runs held in CircularBuffer<Double> to a plot-sized set of points while
 * keeping their peaks. There are two paths. Fixed-count bins (DecimateData, DecimateDigitalData)
 * return values only. Time bins (the Timestamped methods) binary-search a timestamp buffer, which
 * must be ascending, to find where each bin ends, and return values with matching times. Analog
 * bins yield their min and max in the order they occurred, using GetMinMax. Digital samples are
 * first reduced to one port by masking and shifting, and each bin yields a pair of 0/1 levels
 * showing whether the port changed inside it.
 */
using System;
using System.Collections.Generic;
using RentaZa.DAQami.Shared;
using RentaZa.DAQami.Shared.Collections;

namespace RentaZa.DAQami.ViewModels.ChannelModels.Data
{

    public static class Decimator
    {
        /// <summary>
        /// Splits the span from startTime to endTime into equal time bins and emits up to two
        /// points per bin. Both buffers are read with the same index, so undecimatedData[k] must
        /// belong to undecimatedTimestamps[k].
        /// </summary>
        public static void DecimateTimestampedData(Int32 targetCount,
                                                   CircularBuffer<Double> undecimatedData,
                                                   CircularBuffer<Double> undecimatedTimestamps,
                                                   double startTime,
                                                   double endTime,
                                                   out List<Double> resultData,
                                                   out List<Double> resultTimestamps)
        {
            int undecimatedStartIndex = undecimatedTimestamps.BinarySearch(startTime, false);
            int undecimatedEndIndex = undecimatedTimestamps.BinarySearch(endTime, true);

            // When the searches find no span wider than one sample, a one-point result taken at
            // the start index is returned rather than an empty list.
            if (undecimatedStartIndex >= undecimatedEndIndex)
            {
                resultData = new List<Double> { undecimatedData[undecimatedStartIndex] };
                resultTimestamps = new List<Double> { undecimatedTimestamps[undecimatedStartIndex] };
                return;
            }

            // Each bin is twice the even share of the span, because a bin can add two points. For
            // a 10 s span and targetCount 1000, bins are 0.02 s wide, giving 500 bins and at most
            // about 1000 points.
            Double samplePeriod = (endTime - startTime) * 2.0 / targetCount;

            resultData = new List<Double>();
            resultTimestamps = new List<Double>();

            for (Int32 i = undecimatedStartIndex, j = 1; i <= undecimatedEndIndex;)
            {
                Double ignore = undecimatedTimestamps[i];

                // Bin edges are measured from the first found sample's time, not from startTime.
                // Each edge is computed as a multiple of j, not as a running sum, so rounding does
                // not pile up from bin to bin.
                Double nextSampleTime = undecimatedTimestamps[undecimatedStartIndex] + samplePeriod * j;

                int nextDecimatedIndex = undecimatedTimestamps.BinarySearch(nextSampleTime, false);

                // When the edge search lands just before i, the bin holds no samples: nothing is
                // added and only j advances, so the next, later edge is tried.
                if (i <= nextDecimatedIndex)
                {
                    int len = nextDecimatedIndex - i + 1;
                    if (len == 1)
                    {
                        resultData.Add(undecimatedData[i]);
                        resultTimestamps.Add(undecimatedTimestamps[i]);
                    }
                    else
                    {
                        Double minValue;
                        Int32 minIndex;
                        Double maxValue;
                        Int32 maxIndex;

                        GetMinMax(undecimatedData, i, len, out minValue, out minIndex, out maxValue, out maxIndex);

                        // Min and max are added in index order so the line keeps the rise or fall
                        // seen in the raw data. For example, samples 5, 9, 1 put the max at index
                        // 1 and the min at index 2, so 9 is added before 1.
                        if (minIndex < maxIndex)
                        {
                            resultData.Add(minValue);
                            resultTimestamps.Add(undecimatedTimestamps[minIndex]);
                            resultData.Add(maxValue);
                            resultTimestamps.Add(undecimatedTimestamps[maxIndex]);
                        }
                        else
                        {
                            resultData.Add(maxValue);
                            resultTimestamps.Add(undecimatedTimestamps[maxIndex]);
                            resultData.Add(minValue);
                            resultTimestamps.Add(undecimatedTimestamps[minIndex]);
                        }
                    }
                }

                // The next bin starts just after this bin's last sample, so no sample falls into
                // two bins.
                i = nextDecimatedIndex + 1;
                j++;
            }
        }

        /// <summary>
        /// Groups undecimatedCount samples starting at startIndex into bins of interval samples and
        /// emits each bin's min and max in index order.
        /// </summary>
        public static IList<Double> DecimateData(Int32 interval, 
            CircularBuffer<Double> undecimatedData, 
            int startIndex, 
            int undecimatedCount)
        {
            // An interval of 2 or less would not shrink the data, since each bin can yield two
            // points, so the raw range is returned instead.
            if (interval <= 2)
            {
                return undecimatedData.GetRange(startIndex, undecimatedCount); 
            }
            List<Double> result = new List<Double>();

            // Integer division drops the trailing partial bin. For example, 10 samples with
            // interval 3 give 3 bins covering 9 samples and up to 6 points.
            Int32 resultCount = undecimatedCount / interval;
            Int32 index = startIndex;

            for (Int32 i = 0; i < resultCount; i++)
            {
                Double minValue;
                Int32 minIndex;
                Double maxValue;
                Int32 maxIndex;

                // len is the distance from index to the end of bin i. Because index grows by len
                // on each pass, len comes out equal to interval every time.
                int len = (i + 1) * interval - (index - startIndex);
                if (len <= 0)
                    continue;
                if (len == 1)
                {
                    result.Add(undecimatedData[index]);
                }
                else
                {
                    GetMinMax(undecimatedData, index, len, out minValue, out minIndex, out maxValue, out maxIndex);

                    if (minIndex < maxIndex)
                    {
                        result.Add(minValue);
                        result.Add(maxValue);
                    }
                    else
                    {
                        result.Add(maxValue);
                        result.Add(minValue);
                    }
                }
                index = index + len;
            }
            return result;
        }

        /// <summary>
        /// Scans count values from startIndex for the smallest and largest, recording where each
        /// first occurs. Ties keep the earlier index because both tests are strict.
        /// </summary>
        private static void GetMinMax(CircularBuffer<Double> values, Int32 startIndex, Int32 count, 
                                      out Double minValue, out Int32 minIndex,
                                      out Double maxValue, out Int32 maxIndex)
        {
            // An empty range or an empty buffer throws ArgumentException, so callers must pass at
            // least one sample.
            if (count == 0 || values.Count < 1)
            {
                throw new ArgumentException();
            }
            minIndex = 0;
            minValue = Double.MaxValue;

            maxIndex = 0;
            maxValue = Double.MinValue;

            for (Int32 i = startIndex; i < count + startIndex; i++)
            {
                if (values[i] < minValue)
                {
                    minValue = values[i];
                    minIndex = i;
                }
                if (values[i] > maxValue)
                {
                    maxValue = values[i];
                    maxIndex = i;
                }
            }
            // If all values are the same, the result of the search is indeterminate. For timestamped data, its possible that these values occurred at different times.
            if (maxValue == minValue)
            {
                // For example, three equal values from index 5 give minIndex 5 and maxIndex 7, so
                // callers emit that value at the first and last sample times.
                minIndex = startIndex;
                maxIndex = startIndex + count- 1;   // Always taking the extreme index results in less wierd interplay in time-decimated views, but is still temporally correct IMO. 
            }
        }

        // In the case of digital data, we're binning whole 32 bit samples, but we only care about one port. We need to do the 
        // decimation with just the port of interest.
        // We can use the factory-provided mask to isolate the port, and it's shift to bit normalize the result.
        internal static IList<Double> DecimateDigitalData(Int32 interval,
            CircularBuffer<Double> undecimatedData,
            int startIndex,
            int undecimatedCount,
            int mask,
            int portIndex)
        {
            List<Double> result = new List<Double>();

            // With an interval of 2 or less, every sample is returned, each masked and shifted
            // down to the port's own value.
            if (interval <= 2)
            {
                for (int i = 0; i < undecimatedCount; i++)
                {
                    // The double is cast to UInt32 to get the 32-bit sample word, then widened to
                    // Int64 before masking. With mask 0xFF00 and portIndex 8, a sample of 0x1234
                    // yields 0x12.
                    result.Add(((Int64)(UInt32)undecimatedData[i + startIndex] & mask) >> portIndex);
                }
                return result; 
            }

            // Binning follows DecimateData: whole bins of interval samples, with the trailing
            // partial bin dropped.
            Int32 resultCount = undecimatedCount / interval;
            Int32 index = startIndex;

            for (Int32 i = 0; i < resultCount; i++)
            {
                int len = (i + 1) * interval - (index - startIndex);
                if (len <= 0)
                    continue;
                if (len == 1)
                {
                    result.Add(undecimatedData[index]);
                }
                else
                {
                    // Only masked values are compared here, and a bin's level is 0 when its first
                    // masked value is zero and 1 otherwise, so a multi-bit port is reduced to zero
                    // versus non-zero.
                    Int64 firstValue = ((Int64)(UInt32)undecimatedData[index] & mask);
                    Boolean foundInconsistency = false;
                    for (int j = index + 1; j < len + index; j++)
                    {
                        if (((Int64)(UInt32)undecimatedData[j] & mask) != firstValue)
                        {
                            foundInconsistency = true;
                            break;
                        }
                    }
                    // A change inside the bin emits the first level and then its opposite, which
                    // draws an edge. A steady bin emits its level twice, so each full bin adds two
                    // points.
                    if (foundInconsistency)
                    {
                        if (firstValue == 0x00)
                        {
                            result.Add(0);
                            result.Add(1);
                        }
                        else
                        {
                            result.Add(1);
                            result.Add(0);
                        }
                    }
                    else
                    {
                        if (firstValue == 0x00)
                        {
                            result.Add(0);
                            result.Add(0);
                        }
                        else
                        {
                            result.Add(1);
                            result.Add(1);
                        }
                    }
                }
                index = index + len;
            }
            return result;
        }


        /// <summary>
        /// Time-binned form of the digital path: bins are found as in DecimateTimestampedData, and
        /// every returned value is reduced to the port of interest.
        /// </summary>
        public static void DecimateTimestampedDigitalData(Int32 targetCount,
                                                          CircularBuffer<Double> undecimatedData,
                                                          CircularBuffer<Double> undecimatedTimestamps,
                                                          double startTime,
                                                          double endTime,
                                                          int mask,
                                                          int portIndex,
                                                          out List<Double> resultData,
                                                          out List<Double> resultTimestamps)
        {
            int undecimatedStartIndex = undecimatedTimestamps.BinarySearch(startTime, false);
            int undecimatedEndIndex = undecimatedTimestamps.BinarySearch(endTime, true);

            // When there is no usable span, one masked and shifted sample is returned with its
            // time.
            if (undecimatedStartIndex >= undecimatedEndIndex)
            {
                resultData = new List<Double> { ((Int64)(UInt32)undecimatedData[undecimatedStartIndex] & mask) >> portIndex }; 
                resultTimestamps = new List<Double> { undecimatedTimestamps[undecimatedStartIndex] };
                return;
            }

            // Bins are sized as in the analog form: twice the even share of the span, since each
            // bin can add two points.
            Double samplePeriod = (endTime - startTime) * 2.0 / targetCount;

            resultData = new List<Double>();
            resultTimestamps = new List<Double>();

            for (Int32 i = undecimatedStartIndex, j = 1; i <= undecimatedEndIndex;)
            {
                Double ignore = undecimatedTimestamps[i];

                Double nextSampleTime = undecimatedTimestamps[undecimatedStartIndex] + samplePeriod * j;

                int nextDecimatedIndex = undecimatedTimestamps.BinarySearch(nextSampleTime, false);

                if (i <= nextDecimatedIndex)
                {
                    int len = nextDecimatedIndex - i + 1;
                    if (len == 1)
                    {
                        resultData.Add(((Int64)(UInt32)undecimatedData[i] & mask) >> portIndex); 
                        resultTimestamps.Add(undecimatedTimestamps[i]);
                    }
                    else
                    {
                        // A multi-sample bin is scanned for the first sample whose masked port
                        // value differs from that of the bin's first sample.
                        Int64 firstValue = ((Int64)(UInt32)undecimatedData[i] & mask);
                        Int32 index = -1;
                        for (int j1 = i + 1; j1 < len + i; j1++)
                        {
                            if (((Int64)(UInt32)undecimatedData[j1] & mask) != firstValue)
                            {
                                index = j1;
                                break;
                            }
                        }
                        // The second point is stamped with the time of the first differing sample,
                        // so the edge lands at the real transition. For example, masked values 0,
                        // 0, 4 at times 1.0, 1.1, 1.2 give the points (1.0, 0) and (1.2, 1).
                        if (index != -1)
                        {
                            if (firstValue == 0x00)
                            {
                                resultData.Add(0);
                                resultData.Add(1);
                                resultTimestamps.Add(undecimatedTimestamps[i]);
                                resultTimestamps.Add(undecimatedTimestamps[index]);
                            }
                            else
                            {
                                resultData.Add(1);
                                resultData.Add(0);
                                resultTimestamps.Add(undecimatedTimestamps[i]);
                                resultTimestamps.Add(undecimatedTimestamps[index]);
                            }
                        }
                        else
                        {
                            // A steady bin is drawn from its first to its last sample time at a
                            // single level.
                            if (firstValue == 0x00)
                            {
                                resultData.Add(0);
                                resultData.Add(0);
                                resultTimestamps.Add(undecimatedTimestamps[i]);
                                resultTimestamps.Add(undecimatedTimestamps[nextDecimatedIndex]);
                            }
                            else
                            {
                                resultData.Add(1);
                                resultData.Add(1);
                                resultTimestamps.Add(undecimatedTimestamps[i]);
                                resultTimestamps.Add(undecimatedTimestamps[nextDecimatedIndex]);
                            }
                        }
                    }
                }

                i = nextDecimatedIndex + 1;
                j++;
            }
        }
    }
}
