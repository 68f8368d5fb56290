/*
 * Builds the two status bar texts. StatusText reflects the acquisition service's scan state, and
 * AcqInfoText lists the actual scan rates of the configured devices. The constructor subscribes
 * through weak event managers to changes in the configured device collection and in acquisition
 * state. It also subscribes to each device's ChannelGroups property and to the ActualScanRate of
 * each rate-capable group. Every device collection change and every rate change rebuilds
 * AcqInfoText from scratch, and each state change rebuilds StatusText. At design time nothing is
 * subscribed or computed.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Windows;

using RentaZa.DAQami.Hal.UL.Enums;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.ViewModels.DeviceModels;
using RentaZa.DAQami.ViewModels.ChannelGroups;


namespace RentaZa.DAQami.ViewModels.StatusBar
{
    public class StatusBarViewModel
        : ViewModel
    {
        #region Private Constant Fields

        /// <summary>
        /// A custom numeric format with at least one integer digit and up to five decimals,
        /// trailing zeros dropped. Examples: 1000 shows as 1000, 2.5 as 2.5, and 0.1234567 as
        /// 0.12346.
        /// </summary>
        private const string RATE_FORMAT_STRING = "#0.#####";
        /// <summary>
        /// Indent for device headings, or for rate lines when only one device is configured. TAB2
        /// indents rate lines under a device heading.
        /// </summary>
        private const string TAB = "    ";
        private const string TAB2 = "        ";

        #endregion


        #region Private Fields

        /// <summary>
        /// Starts empty so bindings see a non-null string before the first rebuild.
        /// </summary>
        private string _acqInfoText = string.Empty;
        private string _statusText;

        #endregion

        
        #region Constructors...

        public StatusBarViewModel()
        {
            // In a designer no services are touched and both texts keep their initial values.
            if (!IsDesignTime)
            {
                var configuredDevices = App.Services.DeviceManager.ConfiguredDevices;

                CollectionChangedEventManager.AddHandler(configuredDevices, OnConfiguredDevicesChanged);

                WeakEventManager<AcquisitionDataService, AcquisitionStateChangedEventArgs>
                    .AddHandler(App.Services.AcquisitionDataService, "AcquisitionStateChanged", OnAcqStateChanged);

                // Devices already present are hooked directly, because the collection handler only
                // sees later changes.
                foreach (DeviceModel deviceModel in configuredDevices)
                {
                    AddConfiguredDevice(deviceModel);
                }

                // Both texts are built once here so the status bar is filled before any event
                // arrives.
                UpdateStatusText();
                UpdateAcqInfoText();
            }
        }

        #endregion


        #region Public Properties...

        public string AcqInfoText
        {
            get
            {
                return _acqInfoText;
            }

            private set
            {
                if (_acqInfoText != value)
                {
                    _acqInfoText = value;

                    OnPropertyChanged("AcqInfoText");
                }
            }
        }

        /// <summary>
        /// Only StatusText depends on the scan state. AcqInfoText is left to device and rate
        /// events.
        /// </summary>
        private void OnAcqStateChanged(object sender, AcquisitionStateChangedEventArgs e)
        {
            UpdateStatusText();
        }

        public bool ShowWriteBufferUsage
        {
            get
            {
                return false;
            }

            set
            {
            }
        }

        public double WriteBufferUsageValue
        {
            get
            {
                return 0.0;
            }

            set
            {
            }
        }

        #endregion


        #region Private Methods...

        /// <summary>
        /// Rebuilds the whole text on each call. With one device, rate lines read as TAB, label,
        /// rate and the hertz unit, with no device heading. With several devices, each device that
        /// has any rate gets a heading line "Name (Device N)" at TAB, and its rate lines are
        /// indented with TAB2. Devices with no rate add nothing.
        /// </summary>
        private void UpdateAcqInfoText()
        {
            var builder = new StringBuilder();
            var configuredDevices = App.Services.DeviceManager.ConfiguredDevices;

            if (configuredDevices.Count > 0)
            {
                // The header line is added only when some device has a non-null rate on its
                // analog, digital or counter group. The composite group is not part of this check.
                if (configuredDevices.Any(device =>
                        {
                            ChannelGroupCollectionViewModel channelGroups = device.ChannelGroups;

                            if (channelGroups.Analog is IScannableChannelGroup && channelGroups.Analog.ActualScanRate != null) return true;
                            if (channelGroups.Digital is IScannableChannelGroup && channelGroups.Digital.ActualScanRate != null) return true;
                            if (channelGroups.Counter is IScannableChannelGroup && channelGroups.Counter.ActualScanRate != null) return true;

                            return false;
                        }))
                {
                    builder.AppendLine(LocalizedAcquisitionStatus.ActualRates);
                }
            }

            foreach (DeviceModel device in configuredDevices)
            {
                ChannelGroupCollectionViewModel channelGroups = device.ChannelGroups;

                // When the composite group is a shared clock with Composite pacing, this device
                // gets one shared-clock line and its separate group rates are not listed.
                if (channelGroups.Composite is ISharedClockGroup && channelGroups.Composite.PacerType == InputPacerType.Composite)
                {
                    double? rate = channelGroups.Composite.ActualScanRate;

                    if (rate.HasValue)
                    {
                        if (configuredDevices.Count > 1)
                        {
                            builder.Append(TAB);
                            builder.Append(device.Name);
                            builder.Append(" (");
                            builder.Append(LocalizedLabels.Device);
                            builder.Append(" ");
                            builder.Append(device.BoardNum);
                            builder.AppendLine(")");
                        }

                        if (configuredDevices.Count > 1)
                        {
                            builder.Append(TAB2);
                        }
                        else
                        {
                            builder.Append(TAB);
                        }

                        builder.Append(LocalizedAcquisitionStatus.SharedInputClock);
                        builder.Append(" ");
                        builder.Append(rate.Value.ToString(RATE_FORMAT_STRING));
                        builder.Append(" ");
                        builder.AppendLine(LocalizedUnits.Hertz);
                    }
                }
                else
                {
                    // Each rate stays null unless its group is scannable and reports a rate. A
                    // null rate skips its line.
                    double? analogRate = null;
                    double? digitalRate = null;
                    double? counterRate = null;

                    if (channelGroups.Analog is IScannableChannelGroup)
                    {
                        analogRate = channelGroups.Analog.ActualScanRate;
                    }

                    if (channelGroups.Digital is IScannableChannelGroup)
                    {
                        digitalRate = channelGroups.Digital.ActualScanRate;
                    }

                    if (channelGroups.Counter is IScannableChannelGroup)
                    {
                        counterRate = channelGroups.Counter.ActualScanRate;
                    }

                    // The device heading is written only when at least one rate line will follow
                    // it.
                    if (analogRate != null || digitalRate != null || counterRate != null)
                    {
                        if (configuredDevices.Count > 1)
                        {
                            builder.Append(TAB);
                            builder.Append(device.Name);
                            builder.Append(" (");
                            builder.Append(LocalizedLabels.Device);
                            builder.Append(" ");
                            builder.Append(device.BoardNum);
                            builder.AppendLine(")");
                        }

                        if (analogRate != null)
                        {
                            if (configuredDevices.Count > 1)
                            {
                                builder.Append(TAB2);
                            }
                            else
                            {
                                builder.Append(TAB);
                            }

                            builder.Append(LocalizedAcquisitionStatus.AnalogInput);
                            builder.Append(" ");
                            builder.Append(analogRate.Value.ToString(RATE_FORMAT_STRING));
                            builder.Append(" ");
                            builder.AppendLine(LocalizedUnits.Hertz);
                        }

                        if (digitalRate != null)
                        {
                            if (configuredDevices.Count > 1)
                            {
                                builder.Append(TAB2);
                            }
                            else
                            {
                                builder.Append(TAB);
                            }

                            builder.Append(LocalizedAcquisitionStatus.DigitalInput);
                            builder.Append(" ");
                            builder.Append(digitalRate.Value.ToString(RATE_FORMAT_STRING));
                            builder.Append(" ");
                            builder.AppendLine(LocalizedUnits.Hertz);
                        }

                        if (counterRate != null)
                        {
                            if (configuredDevices.Count > 1)
                            {
                                builder.Append(TAB2);
                            }
                            else
                            {
                                builder.Append(TAB);
                            }

                            builder.Append(LocalizedAcquisitionStatus.CounterInput);
                            builder.Append(" ");
                            builder.Append(counterRate.Value.ToString(RATE_FORMAT_STRING));
                            builder.Append(" ");
                            builder.AppendLine(LocalizedUnits.Hertz);
                        }
                    }
                }
            }

            // TrimEnd removes the newline left by the last AppendLine. If nothing was appended,
            // the text becomes an empty string.
            AcqInfoText = builder.ToString().TrimEnd();
        }

        /// <summary>
        /// StartRequested, StopRequested and any unknown state clear the status text instead of
        /// keeping the last message.
        /// </summary>
        private void UpdateStatusText()
        {
            ScanStatus status = App.Services.AcquisitionDataService.State;

            switch (status)
            {
                case ScanStatus.Idle:
                    StatusText = LocalizedAcquisitionStatus.Acquisition_Idle;
                    break;

                case ScanStatus.Armed:
                    StatusText = LocalizedAcquisitionStatus.Acquisition_Armed;
                    break;

                case ScanStatus.Running:
                    StatusText = LocalizedAcquisitionStatus.Acquisition_Running;
                    break;

                case ScanStatus.StopRequested:
                case ScanStatus.StartRequested:
                default:
                    StatusText = string.Empty;
                    break;
            }
        }

        public string StatusText
        {
            get
            {
                return _statusText;
            }

            private set
            {
                if (_statusText != value)
                {
                    _statusText = value;

                    OnPropertyChanged("StatusText");
                }
            }
        }

        /// <summary>
        /// Add hooks the new device and Remove unhooks the old one. Replace unhooks the old device
        /// before hooking the new one. Every action, Move and Reset included, ends with a rebuild
        /// of AcqInfoText.
        /// </summary>
        private void OnConfiguredDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    var addedDevice = (DeviceModel)e.NewItems[0];

                    AddConfiguredDevice(addedDevice);
                    break;
                }

                case NotifyCollectionChangedAction.Remove:
                {
                    var removedDevice = (DeviceModel)e.OldItems[0];

                    RemoveConfiguredDevice(removedDevice);
                    break;
                }

                case NotifyCollectionChangedAction.Replace:
                {
                    var addedDevice = (DeviceModel)e.NewItems[0];
                    var removedDevice = (DeviceModel)e.OldItems[0];

                    RemoveConfiguredDevice(removedDevice);
                    AddConfiguredDevice(addedDevice);
                    break;
                }

                case NotifyCollectionChangedAction.Move:
                    break;

                case NotifyCollectionChangedAction.Reset:
                    break;
            }

            UpdateAcqInfoText();
        }


        /// <summary>
        /// Uses the same interface checks as AddConfiguredDevice to remove the handlers, so a
        /// removed device no longer triggers rebuilds.
        /// </summary>
        private void RemoveConfiguredDevice(DeviceModel deviceModel)
        {
            PropertyChangedEventManager.RemoveHandler(deviceModel, OnDeviceChannelGroupsChanged, "ChannelGroups");

            ChannelGroupCollectionViewModel channelGroups = deviceModel.ChannelGroups;

            if (channelGroups.Composite is ISharedClockGroup)
            {
                PropertyChangedEventManager.RemoveHandler(channelGroups.Composite, OnActualScanRateChanged, "ActualScanRate");
            }

            if (channelGroups.Analog is IScannableChannelGroup)
            {
                PropertyChangedEventManager.RemoveHandler(channelGroups.Analog, OnActualScanRateChanged, "ActualScanRate");
            }

            if (channelGroups.Digital is IScannableChannelGroup)
            {
                PropertyChangedEventManager.RemoveHandler(channelGroups.Digital, OnActualScanRateChanged, "ActualScanRate");
            }

            if (channelGroups.Counter is IScannableChannelGroup)
            {
                PropertyChangedEventManager.RemoveHandler(channelGroups.Counter, OnActualScanRateChanged, "ActualScanRate");
            }
        }

        /// <summary>
        /// The property-name filters mean only ChannelGroups and ActualScanRate changes reach the
        /// handlers, not other property changes on the device or its groups.
        /// </summary>
        private void AddConfiguredDevice(DeviceModel deviceModel)
        {
            PropertyChangedEventManager.AddHandler(deviceModel, OnDeviceChannelGroupsChanged, "ChannelGroups");

            ChannelGroupCollectionViewModel channelGroups = deviceModel.ChannelGroups;

            if (channelGroups.Composite is ISharedClockGroup)
            {
                PropertyChangedEventManager.AddHandler(channelGroups.Composite, OnActualScanRateChanged, "ActualScanRate");
            }

            if (channelGroups.Analog is IScannableChannelGroup)
            {
                PropertyChangedEventManager.AddHandler(channelGroups.Analog, OnActualScanRateChanged, "ActualScanRate");
            }
            
            if (channelGroups.Digital is IScannableChannelGroup)
            {
                PropertyChangedEventManager.AddHandler(channelGroups.Digital, OnActualScanRateChanged, "ActualScanRate");
            }

            if (channelGroups.Counter is IScannableChannelGroup)
            {
                PropertyChangedEventManager.AddHandler(channelGroups.Counter, OnActualScanRateChanged, "ActualScanRate");
            }
        }

        /// <summary>
        /// Runs when a device raises a change for ChannelGroups. The groups now held by the device
        /// get ActualScanRate handlers, using the same interface checks as AddConfiguredDevice.
        /// </summary>
        private void OnDeviceChannelGroupsChanged(object sender, PropertyChangedEventArgs e)
        {
            var device = (DeviceModel)sender;
            ChannelGroupCollectionViewModel channelGroups = device.ChannelGroups;

            if (channelGroups.Composite is ISharedClockGroup)
            {
                PropertyChangedEventManager.AddHandler(channelGroups.Composite, OnActualScanRateChanged, "ActualScanRate");
            }

            if (channelGroups.Analog is IScannableChannelGroup)
            {
                PropertyChangedEventManager.AddHandler(channelGroups.Analog, OnActualScanRateChanged, "ActualScanRate");
            }
            
            if (channelGroups.Digital is IScannableChannelGroup)
            {
                PropertyChangedEventManager.AddHandler(channelGroups.Digital, OnActualScanRateChanged, "ActualScanRate");
            }

            if (channelGroups.Counter is IScannableChannelGroup)
            {
                PropertyChangedEventManager.AddHandler(channelGroups.Counter, OnActualScanRateChanged, "ActualScanRate");
            }
        }

        /// <summary>
        /// Any single rate change rebuilds the full text for all devices rather than patching one
        /// line.
        /// </summary>
        private void OnActualScanRateChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateAcqInfoText();
        }

        #endregion
    }
}
