using System;
using System.Collections.Generic;
using NationalInstruments;
using NationalInstruments.Controls;
using RentaZa.DAQami.ViewModels;
using System.Threading.Tasks;
using RentaZa.DAQami.ViewModels.ChannelModels;
using System.Windows;
using System.Windows.Controls;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.ViewModels.Displays;
using RentaZa.DAQami.ViewModels.Displays.GraphHelpers;
using System.Collections;
using RentaZa.DAQami.Hal.Enums;
using System.Linq;
using System.Security.Permissions;
using RentaZa.DAQami.Hal;

namespace RentaZa.DAQami.ViewModels.Displays.GraphHelpers
{
    /// <summary>
    /// Turns channel samples into point lists for the graph, cutting each channel down to at most
    /// DECIMATION_COUNT values over the visible range.
    /// </summary>
    public static class DataSourceBuilder
    {
        /// <summary>
        /// NaN as Y makes this point draw nothing.
        /// </summary>
        private static readonly Point _primingBufferPoint = new Point(0, Double.NaN);

        private const int DECIMATION_COUNT = 1000;

        /// <summary>
        /// Gets a new instance of the initial display buffer, sized for the specified number
        /// of channels.
        /// </summary>
        /// <returns>
        /// Null when <paramref name="channelCount"/> is zero, otherwise a list list for each channel
        /// holding a list of a single point with an infinite value which will render nothing
        /// </returns>
        public static List<Point>[] GetPrimingBuffer(int channelCount)
        {
            // Zero channels gives null instead of an empty array, so callers must check for null.
            if (channelCount == 0)
            {
                return null;
            }

            var points = new List<Point>[channelCount];
            for (int i = 0; i < channelCount; ++i)
            {
                points[i] = new List<Point> {_primingBufferPoint};
            }

            return points;
        }

        /// <summary>
        /// Creates the list of <see cref="Point"/>s to be graphed, one set of points per channel.
        /// </summary>
        /// <returns>List per channel, where each inner list contains the points for the channel graph</returns>
        public static IList<List<Point>> BuildDataSource(IList<ChannelModel> graphChannels, 
                                                         PrecisionDateTime startTime, 
                                                         Range<Double> range)
        {
            int numChans = graphChannels.Count;

            //for digital channel layout support, we need to pregenerate some values and hold off
            //on generating the points
            int numDigitalChans = 0;
            // Digital channels get a 0-based slot counted only among digital channels, so analog
            // channels between them leave no gaps in the stacking.
            int[] digitalChNums = new int[numChans];
            for (int i = 0; i < graphChannels.Count; i++)
            {
                // Every graph channel must be an input channel model, or the cast throws.
                var c = (IInputChannelModel) graphChannels[i];
                if (c is DigitalChannelModel)
                {
                    digitalChNums[i] = numDigitalChans++;
                }
            }

            double whiteSpaceOffset, channelHeight;
            if (numDigitalChans > 0)
            {
                // With digital channels, 30% of the height is white space and 70% is trace, shared
                // evenly. For example, 2 channels each get 0.15 white space and 0.35 of trace
                // height.
                whiteSpaceOffset = .3 / numDigitalChans;
                channelHeight = .7 / numDigitalChans;
            }
            else
            {
                whiteSpaceOffset = 0;
                channelHeight = 0;
            }

            // build data source one chart(channel) at a time in parallel
            var result = new List<Point>[numChans];
            // Each iteration writes only its own result index and reads only shared values, so the
            // channels can run in parallel.
            Parallel.For(0, numChans, (bufferIndex) =>
                {
                    IInputChannelModel channel = (IInputChannelModel) graphChannels[bufferIndex];

                    if (channel.Data.IsIrregularTiming)
                    {
                        // decimate data and get back start time, don't want the decimated
                        // time from decimation function
                        IList<Double> data;
                        IList<Double> timeStamps;
                        // The requested range starts at zero at the earliest, since there is no
                        // data before the start time.
                        channel.Data.GetDecimatedData(startTime.Add(new PrecisionTimeSpan(Math.Max(range.Minimum, 0))),
                            startTime.Add(new PrecisionTimeSpan(range.Maximum)),
                            DECIMATION_COUNT,
                            out data,
                            out timeStamps);
                        // Irregular timestamps are relative to the channel's own start, so they
                        // are shifted by its offset from the graph start.
                        Double startTimeOffset = channel.Data.StartTime.Subtract(startTime).TotalSeconds;

                        if (channel is DigitalChannelModel)
                        {
                            result[bufferIndex] = BuildIrregularDigitalPointsList(digitalChNums[bufferIndex], 
                                                                                    numDigitalChans, 
                                                                                    startTimeOffset, 
                                                                                    whiteSpaceOffset, 
                                                                                    channelHeight, 
                                                                                    data, 
                                                                                    timeStamps);
                        }
                        else
                        {
                            result[bufferIndex] = BuildIrregularAnalogPointsList(startTimeOffset, 
                                                                                    data,
                                                                                    timeStamps);
                        }
                    }
                    else
                    {
                        // decimate data and get back start time, don't want the decimated
                        // time from decimation function
                        Double unused;
                        Double actualStartTime;
                        IList<Double> data = channel.Data.GetDecimatedData(
                             startTime.Add(new PrecisionTimeSpan(Math.Max(range.Minimum, 0))),
                             startTime.Add(new PrecisionTimeSpan(range.Maximum)),
                             DECIMATION_COUNT,
                             out unused,
                             out actualStartTime);

                        double scanRate;
                        // Above 1, the decimation factor turns each group of samples into a min
                        // and a max point. For example, 1000 Hz decimated by 10 gives 2 * 1000 /
                        // 10 = 200 points per second.
                        if (unused > 1)
                        {
                            // multiply scan rate by 2 because of min/max decimation
                            scanRate = 2 * channel.Data.ScanRate/unused;
                        }
                        else
                        {
                            scanRate = channel.Data.ScanRate;
                        }

                        // actualStartTime is the requested start less the first returned sample's
                        // time, so this is that sample's time in seconds from the acquisition
                        // start, its X value.
                        Double startTimeOffset = Math.Max(range.Minimum, 0) - actualStartTime;

                        if (channel is DigitalChannelModel)
                        {
                            result[bufferIndex] = BuildDigitalPointsList(
                                digitalChNums[bufferIndex], 
                                numDigitalChans,
                                startTimeOffset,
                                scanRate, 
                                whiteSpaceOffset, 
                                channelHeight, 
                                data);
                        }
                        else
                        {
                            result[bufferIndex] = BuildAnalogPointsList(startTimeOffset, scanRate, data);
                        }
                    }
                });

            return result;
        }

        /// <summary>
        /// Constructs a list of <see cref="Point"/>s for a digital channel using the
        /// given region's settings.
        /// </summary>
        /// <param name="scanRate">The used for generating X values for the given data. Value represented in hertz (Hz)</param>
        /// <param name="digitalChNum">The 0-based number of this channel within its digital port</param>
        /// <param name="numDigitalChans">The total number of digital channels being displayed in the graph</param>
        /// <param name="startTimeOffset">The X value of the first sample: its time in seconds from the acquisition start.</param>
        /// <param name="whiteSpaceOffset">The whitespace offset.</param>
        /// <param name="channelHeight">Height of the channel.</param>
        /// <param name="data">The data to show</param>
        private static List<Point> BuildDigitalPointsList(int digitalChNum,
                                                            int numDigitalChans,
                                                            double startTimeOffset,
                                                            double scanRate,
                                                            double whiteSpaceOffset,
                                                            double channelHeight,
                                                            IList<double> data)
        {
            List<Point> pts = new List<Point>();
            // Channel 0 is placed at the top. For example, with 2 channels the first gets yOffset
            // 0.15*1.5 + 0.35*1 = 0.575 and the second 0.15*0.5 = 0.075.
            double yOffset = whiteSpaceOffset * (numDigitalChans - digitalChNum - .5)
                                + channelHeight * (numDigitalChans - digitalChNum - 1);

            // With a scan rate of zero the step becomes infinite.
            double step = 1 / scanRate;
            double currentStep = 0;
            // Each later sample adds two points at the same X, the old level and then the new one,
            // which draws a square step. n samples give 2n - 1 points.
            for (int i = 0; i < data.Count; ++i)
            {
                if (i == 0)
                {
                    pts.Add(new Point(startTimeOffset, yOffset + data[0]*channelHeight));
                }
                else
                {
                    pts.Add(new Point(startTimeOffset + currentStep, yOffset + data[i - 1]*channelHeight));
                    pts.Add(new Point(startTimeOffset + currentStep, yOffset + data[i]*channelHeight));
                }

                currentStep += step;
            }

            return pts;
        }


        /// <summary>
        /// Constructs a list of <see cref="Point"/>s for a digital channel using the
        /// given region's settings.
        /// </summary>
        /// <param name="digitalChNum">The 0-based number of this channel within its digital port</param>
        /// <param name="numDigitalChans">The total number of digital channels being displayed in the graph</param>
        /// <param name="startTimeOffset">Added to each time stamp to give its X value: the time, in seconds from the acquisition start, that the time stamps count from.</param>
        /// <param name="whiteSpaceOffset">The whitespace offset.</param>
        /// <param name="channelHeight">Height of the channel.</param>
        /// <param name="data">The data to show</param>
        /// <param name="timeStamps">The time stamps for the data in seconds</param>
        private static List<Point> BuildIrregularDigitalPointsList(int digitalChNum,
                                                                    int numDigitalChans,
                                                                    double startTimeOffset,
                                                                    double whiteSpaceOffset,
                                                                    double channelHeight,
                                                                    IList<double> data,
                                                                    IList<double> timeStamps)
        {
            List<Point> pts = new List<Point>();
            double yOffset = whiteSpaceOffset * (numDigitalChans - digitalChNum - .5)
                                + channelHeight * (numDigitalChans - digitalChNum - 1);

            // Expects timeStamps to be at least as long as data.
            for (int i = 0; i < data.Count; ++i)
            {
                if (i == 0)
                {
                    pts.Add(new Point(startTimeOffset + timeStamps[0], yOffset + data[0] * channelHeight));
                }
                else
                {
                    pts.Add(new Point(startTimeOffset + timeStamps[i], yOffset + data[i - 1] * channelHeight));
                    pts.Add(new Point(startTimeOffset + timeStamps[i], yOffset + data[i] * channelHeight));
                }
            }

            return pts;
        }

        /// <summary>
        /// Constructs a list of <see cref="Point"/>s for an analog channel using the
        /// given region's settings.
        /// </summary>
        /// <param name="startTimeOffset">The X value of the first sample: its time in seconds from the acquisition start.</param>
        /// <param name="scanRate">The scan rate of the acquisition. Value represented in hertz (Hz)</param>
        /// <param name="data">The data to show</param>
        private static List<Point> BuildAnalogPointsList(double startTimeOffset, double scanRate, IList<double> data)
        {
            List<Point> pts = new List<Point>();

            // One sample per 1/scanRate seconds, beginning at startTimeOffset.
            double step = 1.0/scanRate;
            double currentStep = 0;
            for (int index = 0; index < data.Count; ++index)
            {
                var newPoint = new Point(startTimeOffset + currentStep, data[index]);
                pts.Add(newPoint);
                currentStep += step;
            }

            return pts;
        }

        /// <summary>
        /// Constructs a list of <see cref="Point"/>s for an analog channel using the
        /// given region's settings.
        /// </summary>
        /// <param name="startTimeOffset">Added to each time stamp to give its X value: the time, in seconds from the acquisition start, that the time stamps count from.</param>
        /// <param name="data">The data to show</param>
        /// <param name="timeStamps">The time stamps for the data in seconds</param>
        private static List<Point> BuildIrregularAnalogPointsList(double startTimeOffset, IList<double> data, IList<double> timeStamps)
        {
            List<Point> pts = new List<Point>();

            for (int index = 0; index < data.Count; ++index)
            {
                var newPoint = new Point(startTimeOffset + timeStamps[index], data[index]);
                pts.Add(newPoint);
            }

            return pts;
        }
    }
}
