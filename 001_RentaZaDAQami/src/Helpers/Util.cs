using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Helpers.Extensions;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.DeviceModels;
using NationalInstruments;
using NationalInstruments.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RentaZa.DAQami.Helpers
{
    /// <summary>
    /// Static helpers for acquisition timing, range scaling, assembly attributes and dispatching
    /// work to the WPF UI thread.
    /// </summary>
    public static class Util
    {

        #region PrecisionDateTime

        /// <summary>
        /// Returns an End Time in which all Channels are complete. If no Channels are provided PrecisionDateTime.MinValue is returned.
        /// </summary>
        /// <param name="channels"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static PrecisionDateTime GetEndTime(IEnumerable<ChannelModel> channels, bool useMaxEndTime)
        {
            // A null sequence throws here, from the LINQ Any call, before any time is computed.
            if (!channels.Any())
            {
                return PrecisionDateTime.MinValue;
            }

            PrecisionDateTime endTime;
            if (useMaxEndTime)
            {
                // returns the End Time of the Channel which takes the longest, as a normalized version of the given date
                endTime = channels.Max(channel =>
                {
                    var temp = channel.AcquisitionEndTime;
                    // MaxValue marks an unfinished channel; mapping it to MinValue keeps it from
                    // winning the Max, so the result is the latest real end time.
                    return temp == PrecisionDateTime.MaxValue ? PrecisionDateTime.MinValue : temp;
                });
            }
            else
            {
                // returns the End Time of the Channel which takes the shortest, as a normalized version of the given date
                endTime = channels.Min(channel =>
                {
                    var temp = channel.AcquisitionEndTime;
                    // MinValue marks a channel with no end time; mapping it to MaxValue keeps it
                    // from winning the Min. If every channel is unset, MaxValue comes back.
                    return temp == PrecisionDateTime.MinValue ? PrecisionDateTime.MaxValue : temp;
                });
            }

            return endTime;
        }

        /// <summary>
        /// Returns a Start Time used by all Channels. If no Channels are provided PrecisionDateTime.MinValue is returned.
        /// </summary>
        /// <param name="channels"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static PrecisionDateTime GetStartTime(IEnumerable<ChannelModel> channels)
        {
            if (!channels.Any())
            {
                return PrecisionDateTime.MinValue;
            }

            // returns the Start Time of the Channel which takes the least, as a normalized version of the given date
            return channels.Min(channel =>
            {
                var temp = channel.AcquisitionStartTime;
                // Unset start times become MaxValue so they lose the Min; if no channel has a
                // start time the result is MaxValue, not MinValue.
                return temp == PrecisionDateTime.MinValue ? PrecisionDateTime.MaxValue : temp;
            });
        }

        /// <summary>
        /// The Acquisition Start Time for the Previously Active Channels
        /// </summary>
        public static PrecisionDateTime GetAcquisitionStartTime()
        {
            return GetStartTime(GetPreviouslyActiveChannels());
        }

        /// <summary>
        /// Returns the Max End Time for the first Active Channels found
        /// subtracted from the Start Time of the first Active Channels found
        /// </summary>
        /// <returns></returns>
        public static PrecisionTimeSpan GetTotalAcquisitionTime()
        {
            var previousActiveChannels = GetPreviouslyActiveChannels();
            // Channels whose previous direction is Input are preferred; the null check only
            // matters if PreviousDirection is nullable.
            var channels = previousActiveChannels.Where(channel => channel.PreviousDirection == IODirection.Input && channel.PreviousDirection != null);
            PrecisionDateTime startTime;
            PrecisionDateTime endTime;
            if (channels.Any())
            {
                startTime = GetStartTime(channels);
                endTime = GetEndTime(channels, true);
            }
            else
            {
                // Falls back to all previously active channels when none match the preferred set.
                startTime = GetStartTime(previousActiveChannels);
                endTime = GetEndTime(previousActiveChannels, true);
            }

            // Either bound still at MinValue or MaxValue means no usable times, so zero is
            // returned instead of a huge or negative span.
            if (startTime.IsMinOrMax() || endTime.IsMinOrMax())
            {
                return PrecisionTimeSpan.Zero;
            }

            return endTime.Subtract(startTime);
        }

        /// <summary>
        /// Locates any Channels which were active during the previous acquisition
        /// </summary>
        /// <returns></returns>
        private static List<ChannelModel> GetPreviouslyActiveChannels()
        {
            var previousActiveChannels = new List<ChannelModel>();
            var deviceManager = App.Services.DeviceManager;
            // A snapshot copy, so the loop does not enumerate the live collection.
            var configuredDevices = deviceManager.ConfiguredDevices.ToArray();

            foreach (var device in configuredDevices)
            {
                // Only channels flagged active in the previous acquisition are considered.
                var channels = device.Channels.Where(channel => channel.PreviousIsActive);

                foreach (var channel in channels)
                {
                    // A digital port is expanded into its active sub-channels, and the port itself
                    // is never added, so times come from individual lines.
                    if (channel is DigitalPortModel)
                    {
                        foreach (var subChannel in ((DigitalPortModel)channel).Channels)
                        {
                            if (subChannel.PreviousIsActive)
                            {
                                previousActiveChannels.Add(subChannel);
                            }
                        }
                    }
                    else
                    {
                        previousActiveChannels.Add(channel);
                    }
                }
            }

            return previousActiveChannels;
        }
        #endregion PrecisionDateTime

        #region Range

        public static double TransformValue(double point, Range<double> rangeIn, Range<double> rangeOut)
        {
            var rangeOutMinimum = rangeOut.Minimum;
            var rangeOutMaximum = rangeOut.Maximum;

            var rangeInMinimum = rangeIn.Minimum;
            var rangeInMaximum = rangeIn.Maximum;

            // Linear map. Example: in 0..10, out 0..100 gives scale 10, offset 0, so 5 maps to 50.
            // Equal input bounds divide by zero, giving infinity or NaN.
            var scale = (rangeOutMaximum - rangeOutMinimum) / (rangeInMaximum - rangeInMinimum);
            // Offset makes rangeIn.Minimum map exactly onto rangeOut.Minimum.
            var offset = rangeOutMinimum - (scale * rangeInMinimum);
            // Points outside rangeIn are extrapolated, not clamped.
            return ((scale * point) + offset);
        }
        #endregion Range

        /// <summary>
        /// Gets the specified property from the AssemblyInfo class
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T GetAssemblyProperty<T>() where T : Attribute
        {
            // Use reflection to find the value of the specified attribute
            object[] attributes = typeof(Util).Assembly.GetCustomAttributes(false);

            // Locate an attribute of the type of value which was inputted
            foreach (var obj in attributes)
            {
                // The first attribute assignable to T wins, which includes subclasses of T.
                if (obj is T)
                {
                    return ((T)obj);
                }
            }

            // Null when the assembly carries no such attribute.
            return null;
        }

        /// <summary>
        /// Synchronously invoke the specified action on the dispatcher / UI thread, but only if we are not on that thread now 
        /// and the application is available and currently running; otherwise, just invoke the action on this thread.
        /// </summary>
        /// <param name="action">The method to invoke on the UI thread.</param>
        /// <param name="priority">An optional priority for the rendering. The default is synchronous (priority = DispatcherPriority.Send).</param>
        public static void InvokeOnUIThread(Action action, DispatcherPriority priority = DispatcherPriority.Send)
        {
            Application application = Application.Current;

            // With no WPF application, for example in tests, the action runs on the calling
            // thread.
            if (application == null)
            {
                action();
                return;
            }

            // Is the method being called on a different thread than the UI?
            if (application.Dispatcher.Thread != Thread.CurrentThread)
            {
                // Blocks the caller until the UI thread has run the action; exceptions from the
                // action come back to the caller.
                application.Dispatcher.Invoke(action, priority);
                return;
            }

            // Already on the UI thread, so it runs inline; dispatching synchronously from here
            // would not be needed.
            action();
        }

        /// <summary>
        /// Synchronously invoke the specified function on the dispatcher / UI thread, but only if we are not on 
        /// that thread now and the application is available and currently running; otherwise, just invoke the function on this thread.
        /// </summary>
        /// <typeparam name="T">The .NET type returned by the function invocation.</typeparam>
        /// <param name="function">The function to invoke on the UI thread.</param>
        /// <param name="priority">An optional priority for the rendering. The default is synchronous (priority = DispatcherPriority.Send).</param>
        /// <returns>
        /// The value computed by the given (function) delegate instance, after returning from the dispatcher/UI thread.
        /// </returns>
        public static T InvokeOnUIThread<T>(Func<T> function, DispatcherPriority priority = DispatcherPriority.Send)
        {
            var application = Application.Current;

            if (application == null)
            {
                return function();
            }

            // Are we already on the dispatch thread (UI); probably not, we're on the conductor or some modeler thread
            if (application.Dispatcher.Thread != Thread.CurrentThread)
            {
                // Invoke (synchronously) on the UI thread...
                return application.Dispatcher.Invoke(function, priority);
            }

            // Already on the UI thread, so the function runs inline.
            return function();
        }
        
        /// <summary>
        /// Asynchronously invoke the specified action on the dispatcher / UI thread using the dispatcher's invoke method.
        /// The idea is to not bog down the calling thread by invoking the task on the UI thread and not waiting for its completion.
        /// This is also useful in those case where items are being added to an observable collection by a background thread.
        /// </summary>
        /// <param name="action">The method to invoke on the UI thread.</param>
        /// <param name="priority">An optional priority for the rendering. The default is DispatcherPriority.Normal.</param>
        /// <returns>The DispatcherOperation returned by the Dispatcher.BeginInvoke.</returns>
        public static DispatcherOperation BeginInvokeOnUIThread(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            Application application = Application.Current;

            if (application == null)
            {
                // Asynchronously invoke the action
                action.BeginInvoke(null, null);
                // Callers must handle a null operation, since no dispatcher exists in this path.
                return null;
            }

            // Asynchronously invoke the given action...
            return application.Dispatcher.BeginInvoke(action, priority, new object[0]);
        }
    }
}
