/*
 * Abstract display view model that accepts only input channels as traces and drives a horizontal
 * scroll bar from the acquisition state and the traces' data. The CanAdd checks run on the UI
 * thread and reject drops while an acquisition isn't idle, output channels, digital ports with no
 * active input bit, and channels already shown. Each trace insert, removal or clear, each
 * data-range change on a trace and each acquisition state change ends in UpdateScrollBarEnabled.
 * During an acquisition the lock pins the thumb to ScrollBarMaximum and disables the bar; back at
 * Idle the lock is cleared and the bar is enabled only if some trace holds data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using MelvaVik;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Helpers.Extensions;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.ChannelModels.Data;
using NationalInstruments;

namespace RentaZa.DAQami.ViewModels.Displays
{
    /// <summary>
    /// Input display is a DisplayModel with support for scroll bars and input channels.
    /// </summary>
    public abstract class InputDisplayModel : DisplayModel
    {
        /// <summary>
        /// -1 is the starting thumb position; OnAcquisitionStateChanged resets it to 0 when a scan
        /// begins.
        /// </summary>
        private double _scrollBarIndex = -1;
        private bool _scrollBarEnabled;
        private bool _scrollBarLocked;
        private double _scrollBarMaximum;
        private double _scrollBarMinimum;
        private bool _scrollBarLockEnabled;

        #region Constructor

        public InputDisplayModel(DeserializationResult properties)
            : base(properties)
        {
            Init();
        }

        public InputDisplayModel()
        {
            Init();
        }

        /// <summary>
        /// Both constructors run this so the bar's enabled state matches the acquisition state and
        /// traces as soon as the model exists.
        /// </summary>
        private void Init()
        {
            // Reads App.Services.AcquisitionDataService.State, so that service must be available
            // before any input display is constructed.
            UpdateScrollBarEnabled();
        }
        #endregion

        #region Properties

        public override bool ShowZoomButtons
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Tests a batch drop on the UI thread at Send priority and reports the first failing rule
        /// in order, so a non-idle drop that also holds an output channel reports the acquisition
        /// error.
        /// </summary>
        public override bool CanAddTraces(IEnumerable<ChannelModel> channels, out string errorText)
        {
            // An out parameter can't be used inside the lambda, so the message goes through this
            // local and is copied out after the call returns.
            string errorTextInternal = string.Empty;
            bool canAdd = Util.InvokeOnUIThread(() =>
            {
                // Can't add traces during an acquisition
                if (App.Services.AcquisitionDataService.State != ScanStatus.Idle)
                {
                    errorTextInternal = LocalizedErrorMessages.Error_CannotAddOrMoveChannelsDuringAcquisition;
                    return false;
                }

                // Can't add output channel to input display
                if (channels.Any(channel => !(channel is DigitalPortModel) && channel.Direction != IODirection.Input))
                {
                    errorTextInternal = LocalizedErrorMessages.Error_CannotAddOutputChannelsToInputDisplay;
                    return false;
                }

                // Can't add digital port to input display if the port contains no active input bit
                var ports = channels.Where(channel => channel is DigitalPortModel);
                // Each port must have at least one bit that is both active and an input; a single
                // port whose bits are all outputs or inactive fails the whole batch.
                if (ports.Any(channel =>
                    {
                        var port = (DigitalPortModel)channel;
                        return !port.Channels.Any(bit => bit.IsActive && bit.Direction == IODirection.Input);
                    }))
                {
                    errorTextInternal = LocalizedErrorMessages.Error_CannotAddOutputChannelsToInputDisplay;
                    return false;
                }

                // The batch passes if at least one channel isn't already a trace. Example:
                // dropping A and B onto a display showing A succeeds, dropping only A fails, and
                // an empty batch also fails because traceIsNew stays false.
                bool traceIsNew = false;
                foreach (var channelModel in channels)
                {
                    var channelModel1 = channelModel;
                    if (Traces.FirstOrDefault(cm => cm == channelModel1) == null)
                    {
                        traceIsNew = true;
                        break;
                    }
                }

                if (!traceIsNew)
                {
                    errorTextInternal = LocalizedErrorMessages.Error_DropAllChannelsInDisplay;
                    return false;
                }

                return true;
            }, DispatcherPriority.Send);
            errorText = errorTextInternal;
            return canAdd;
        }

        /// <summary>
        /// Single-channel version of CanAddTraces with the same UI-thread dispatch and
        /// out-parameter handoff; here a channel already shown is rejected outright.
        /// </summary>
        public override bool CanAddTrace(ChannelModel channel, out string errorText)
        {
            string errorTextInternal = string.Empty;
            bool canAdd = Util.InvokeOnUIThread(() =>
            {
                // Can't add traces during an acquisition
                if (App.Services.AcquisitionDataService.State != ScanStatus.Idle)
                {
                    errorTextInternal = LocalizedErrorMessages.Error_CannotAddOrMoveChannelsDuringAcquisition;
                    return false;
                }

                // Can only add input channels
                if (channel is DigitalPortModel)
                {
                    // Can't add digital port to input display if the port contains no active input bit
                    var port = (DigitalPortModel)channel;
                    if (!port.Channels.Any(bit => bit.IsActive && bit.Direction == IODirection.Input))
                    {
                        errorTextInternal = LocalizedErrorMessages.Error_CannotAddOutputChannelsToInputDisplay;
                        return false;
                    }
                }
                else if (channel.Direction != IODirection.Input)
                {
                    errorTextInternal = LocalizedErrorMessages.Error_CannotAddOutputChannelsToInputDisplay;
                    return false;
                }

                // Make sure the channel can be added
                if (Traces.Count == 0)
                {
                    // An empty display accepts any channel that passed the direction checks above.
                    return true;
                }
                else if (Traces.Contains(channel))
                {
                    errorTextInternal = LocalizedErrorMessages.Error_DropChannelInDisplay;
                    return false;
                }
                else
                {
                    return true;
                }
            }, DispatcherPriority.Send);
            errorText = errorTextInternal;
            return canAdd;
        }

        public override void InsertTraces(int index, IEnumerable<ChannelModel> traces)
        {
            // Non-input channels are dropped silently rather than rejected, so only
            // IInputChannelModel items reach the base insert and the event subscriptions that cast
            // to that interface.
            base.InsertTraces(index, traces.Where(channel => channel is IInputChannelModel));
            // The trace set changed, so the bar's enabled state is recomputed; RemoveTrace and
            // ClearTraces below do the same.
            UpdateScrollBarEnabled();
        }

        public override void InsertTrace(int index, ChannelModel cm)
        {
            // A channel that isn't an IInputChannelModel is ignored with no error and no scroll
            // bar update.
            if (cm is IInputChannelModel)
            {
                base.InsertTrace(index, cm);
                UpdateScrollBarEnabled();
            }
        }

        public override void RemoveTrace(ChannelModel cm)
        {
            base.RemoveTrace(cm);
            UpdateScrollBarEnabled();
        }

        public override void ClearTraces()
        {
            base.ClearTraces();
            UpdateScrollBarEnabled();
        }

        protected override void SubscribeChannelEvents(ChannelModel cm)
        {
            base.SubscribeChannelEvents(cm);

            // The cast relies on the insert overrides having admitted only IInputChannelModel
            // traces; the data-range handler keeps the scroll bar in step with incoming samples.
            WeakEventHandlers.AddWeakAvailableDataRangeChangedHandler(((IInputChannelModel)cm).Data, OnChannelDataRangeChanged);
            // PropertyChangedEventManager is a WPF weak event manager, so this listens only to
            // Direction changes without the channel holding a strong reference to the display.
            PropertyChangedEventManager.AddHandler(cm, OnChannelIODirectionChanged, "Direction");
        }

        protected override void UnsubscribeChannelEvents(ChannelModel cm)
        {
            base.UnsubscribeChannelEvents(cm);
            
            // Must mirror the subscription with the same handler and the same "Direction" name,
            // otherwise the removal doesn't match the added handler.
            WeakEventHandlers.RemoveWeakAvailableDataRangeChangedHandler(((IInputChannelModel)cm).Data, OnChannelDataRangeChanged);
            PropertyChangedEventManager.RemoveHandler(cm, OnChannelIODirectionChanged, "Direction");
        }

        private void OnChannelIODirectionChanged(object sender, PropertyChangedEventArgs e)
        {
            ChannelModel cm = (ChannelModel)sender;
            // A channel switched away from Input is taken off the display through the RemoveTrace
            // override, which also refreshes the scroll bar.
            if (cm.Direction != IODirection.Input)
            {
                RemoveTrace(cm);
            }
        }

        // Indicates whether or not the horizontal scroll bar should be enabled
        public bool ScrollBarEnabled
        {
            get
            {
                return _scrollBarEnabled;
            }
            protected set
            {
                if (_scrollBarEnabled != value)
                {
                    _scrollBarEnabled = value;
                    OnPropertyChanged("ScrollBarEnabled");
                }
            }
        }

        // Indicates the position of the scroll bar thumb
        public virtual double ScrollBarIndex
        {
            get
            {
                return _scrollBarIndex;
            }
            set
            {
                if (_scrollBarIndex != value)
                {
                    _scrollBarIndex = value;
                    OnPropertyChanged("ScrollBarIndex");
                }
            }
        }

        // Indicates the maximum range for the scroll bar's thumb
        public virtual double ScrollBarMaximum
        {
            get
            {
                return _scrollBarMaximum;
            }
            set
            {
                if (_scrollBarMaximum != value)
                {
                    _scrollBarMaximum = value;
                    OnPropertyChanged("ScrollBarMaximum");
                }
            }
        }

        // Indicates the minimum range for the scroll bar's thumb
        public virtual double ScrollBarMinimum
        {
            get
            {
                return _scrollBarMinimum;
            }
            set
            {
                if (_scrollBarMinimum != value)
                {
                    _scrollBarMinimum = value;
                    OnPropertyChanged("ScrollBarMinimum");
                }
            }
        }

        public virtual bool ScrollBarLockEnabled
        {
            get
            {
                return _scrollBarLockEnabled;
            }
            protected set
            {
                if (_scrollBarLockEnabled != value)
                {
                    _scrollBarLockEnabled = value;
                    OnPropertyChanged("ScrollBarLockEnabled");
                    // Changing lock availability also sets the lock itself, so enabling it at scan
                    // start locks the bar and disabling it at Idle unlocks it.
                    ScrollBarLocked = value;
                }
            }
        }

        public virtual bool ScrollBarLocked
        {
            get { return _scrollBarLocked; }
            // Unlike the other setters there is no equality check, so assigning the current value
            // still raises the notification and reapplies the side effects below;
            // OnAcquisitionStateChanged relies on that.
            protected set
            {
                _scrollBarLocked = value;
                OnPropertyChanged("ScrollBarLocked");

                // Locking disables the bar; unlocking enables it until UpdateScrollBarEnabled next
                // recomputes it.
                ScrollBarEnabled = !value;
                if (value)
                {
                    // On lock the thumb jumps to whatever ScrollBarMaximum holds at that moment.
                    ScrollBarIndex = ScrollBarMaximum;
                }
            }
        }

        #endregion

        #region Methods

        // Updates the scroll bar when any of the traces has new data
        protected virtual void OnChannelDataRangeChanged(object sender, AvailableDataRangeChangedEventArgs args)
        {
            UpdateScrollBarEnabled();
        }

        // Update the scroll bar enable based on acquisition state and whether or not there is
        // any data that scrolling can show
        protected void UpdateScrollBarEnabled()
        {
            // StartRequested leaves the bar as it is, and any state not listed here also leaves it
            // unchanged.
            switch (App.Services.AcquisitionDataService.State)
            {
                case ScanStatus.Idle:
                    // At Idle the bar is enabled only when some trace holds samples; e.g. traces
                    // with Data.Count 0 and 120 enable it, while two empty traces or no traces
                    // disable it.
                    if (Traces.Count > 0)
                    {
                        bool hasData = false;
                        // The explicit cast in the loop relies on traces being input channels
                        // only.
                        foreach (IInputChannelModel trace in Traces)
                        {
                            if (trace.Data.Count > 0)
                            {
                                hasData = true;
                                break;
                            }
                        }
                        ScrollBarEnabled = hasData;                        
                    }
                    else
                    {
                        ScrollBarEnabled = false;
                    }
                    break;
                case ScanStatus.StartRequested:
                    break;
                case ScanStatus.StopRequested:
                case ScanStatus.Armed:
                case ScanStatus.Running:
                    // While a scan is armed, running or stopping, enablement is just the inverse
                    // of the lock.
                    ScrollBarEnabled = !ScrollBarLocked;
                    break;
            }
        }

        protected override void OnAcquisitionStateChanged(object sender, AcquisitionStateChangedEventArgs args)
        {
            // The base handler runs first, before any scroll bar state changes here.
            base.OnAcquisitionStateChanged(sender, args);
            switch (App.Services.AcquisitionDataService.State)
            {
                case ScanStatus.Idle:
                    // Clearing lock availability also unlocks through the setter cascade;
                    // UpdateScrollBarEnabled below then decides enablement from the data.
                    ScrollBarLockEnabled = false;
                    break;
                // A stop request keeps the current thumb position and lock.
                case ScanStatus.StopRequested:
                    break;
                default:
                    // Trace: from Idle to StartRequested the index goes to 0, the lock becomes
                    // available and locked, and the thumb jumps to ScrollBarMaximum; on a later
                    // Armed or Running the index goes to 0 and returns to the maximum only if
                    // still locked.
                    ScrollBarIndex = 0;
                    ScrollBarLockEnabled = true;
                    // Re-applies the current lock so a locked thumb returns to ScrollBarMaximum.
                    ScrollBarLocked = ScrollBarLocked;
                    break;
            }
            UpdateScrollBarEnabled();
        }

        /// <summary>
        /// Gets the min data range time, in seconds, across all of the traces
        /// </summary>
        public double GetDataRangeMinSeconds()
        {
            // Works on a snapshot array; with no traces the minimum is 0.
            var traces = Traces.ToArray();
            if (traces.Length == 0)
            {
                return 0;
            }

            return (traces.Min(trace =>
                                   {
                                       ChannelDataBase data = ((IInputChannelModel)trace).Data;
                                       // Each trace contributes the relative time at its
                                       // StartIndexOffset, and the smallest across traces is
                                       // returned.
                                       return data.RelativeTimeFromIndex(data.StartIndexOffset).TotalSeconds;
                                   }));
        }

        /// <summary>
        /// Gets the max data range time, in seconds, across all of the traces
        /// </summary>
        protected double GetDataRangeMaxSeconds()
        {
            var traces = Traces.ToArray();

            if(traces.Length < 1)
            {
                return 0;
            }

            // Latest EndTime among all traces.
            var maxEndTime = traces.Max(channel => ((IInputChannelModel)channel).Data.EndTime);

            // We need to return the difference between the acquisition start time and the end of the last trace.
            // If the acquisition start time is valid, then they max end time should also be...
            // but just in case, I'll check both values and return 0 if either of them are invalid.
            var acquisitionStartTime = Util.GetAcquisitionStartTime();
            // Returns 0 when IsMinOrMax flags either time.
            if(maxEndTime.IsMinOrMax() || acquisitionStartTime.IsMinOrMax())
            {
                return 0;
            }

            // Example: an acquisition start of 10:00:00 and a latest end of 10:00:12.5 gives 12.5
            // seconds.
            return maxEndTime.Subtract(acquisitionStartTime).TotalSeconds;
        }

        #endregion
    }
}
