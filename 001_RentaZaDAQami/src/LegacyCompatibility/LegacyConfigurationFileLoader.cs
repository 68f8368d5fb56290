/*
 * Rebuilds a running project from a legacy XML configuration file: it builds a HAL with one UL
 * device and its analog channels, wraps it in a fresh main window view model, and recreates the
 * display rows and charts. GUIDs from the file link the parts. CreateHal first maps each input
 * element's GUID to a HAL channel. DeserializeProject then maps the same GUIDs to channel models
 * and channel numbers, and CreateDisplay uses that map to attach plot traces. At the end the new
 * view model replaces the window's DataContext and the serializer objects are handed to
 * App.Services, both on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Media;
using RentaZa.DAQami.Hal.Channels;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Hal.UL.Interop;
using RentaZa.DAQami.Hal.UL.ChannelGroups;
using RentaZa.DAQami.Hal.UL.DeviceInfo;
using RentaZa.DAQami.Hal.Triggers;
using RentaZa.DAQami.Hal.UL;
using RentaZa.DAQami.Hal.UL.Channels;
using RentaZa.DAQami.ViewModels;
using RentaZa.DAQami.Hal.UL.Enums;
using RentaZa.DAQami.ViewModels.DeviceModels;
using System.Windows.Threading;
using RentaZa.DAQami.Shared.Collections;
using MelvaVik;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.ViewModels.Displays;
using RentaZa.DAQami.Resources;
using RentaZa.DAQami.Service;

namespace RentaZa.DAQami.LegacyCompatibility
{
    public static class LegacyConfigurationFileLoader
    {
        private const ushort MCC_USB_VID = 0x09DB;

        /// <summary>
        /// Element and attribute names read from the legacy file, plus the attribute values the
        /// loader compares against, such as True, Dark Theme, Horizontal, Auto, Manual and the
        /// digital trigger modes.
        /// </summary>
        private static class Keys
        {
            public const string Configuration = "Configuration";
            public const string UIConfiguration = "UIConfiguration";
            public const string ClientUI = "ClientUI";
            public const string HardwareResources = "CeaHardwareResources";
            public const string Devices = "Devices";
            public const string SimulatedDevice = "Simulated-spc-Device";
            public const string SIM = "SIM";
            public const string E1608 = "E-1608";
            public const string DisplayName = "ceaDisplayName";
            public const string InputWiringMode = "InputWiringMode";
            public const string DeviceInfo = "DeviceInfo";
            public const string DeviceType = "DeviceType";
            public const string SerialNumber = "SerialNumber";
            public const string FirmwareVersion = "FirmwareVersion";
            public const string Inputs = "Inputs";
            public const string PropertySpecs = "PropertySpecs";
            public const string ChannelLabel = "Channel-spc-Label";
            public const string Value = "Value";
            public const string Active = "Active";
            public const string Units = "Units";
            public const string UnitsLabel = "Units-spc-Label";
            public const string UnitsScaleValue = "Units-spc-Scale-spc-Value-spc--lprn-m-rprn-";
            public const string UnitsOffsetValue = "Units-spc-Offset-spc-Value-spc--lprn-b-rprn-";
            public const string ThermocoupleType = "Thermocouple-spc-Type";
            public const string InputRange = "Input-spc-Range";
            public const string DisplayRows = "DisplayRows";
            public const string Height = "Height";
            public const string ChartType = "ChartType";
            public const string ID = "ID";
            public const string ChannelModelUIInfo = "ChannelModelUIInfo";
            public const string ChannelID = "ChannelID";
            public const string ChannelModelColor = "ChannelModelColor";
            public const string MeasurementType = "MeasurementType";
            public const string UserInterface = "UserInterface";
            public const string Plots = "Plots";
            public const string Axes = "Axes";
            public const string ShowGridLines = "ShowGridLines";
            public const string Orientation = "Orientation";
            public const string Horizontal = "Horizontal";
            public const string DisplayDuration = "DisplayDuration";
            public const string AxisLabel = "AxisLabel";
            public const string AxisMinimum = "AxisMinimum";
            public const string AxisMaximum = "AxisMaximum";
            public const string DisplayTheme = "DisplayTheme";
            public const string DarkTheme = "Dark Theme";
            public const string True = "True";
            public const string Width = "Width";
            public const string Acqs = "Acqs";
            public const string ScaleMode = "ScaleMode";
            public const string Auto = "Auto";
            public const string SelectedStart = "SelectedStart";
            public const string SelectedStop = "SelectedStop";
            public const string TriggerSource = "TriggerSource";
            public const string DigitalLine = "DigitalLine";
            public const string DigitalLineRising = "DigitalLineRising";
            public const string DigitalLineFalling = "DigitalLineFalling";
            public const string DigitalLineHigh = "DigitalLineHigh";
            public const string DigitalLineLow = "DigitalLineLow";
            public const string TriggerMode = "TriggerMode";
            public const string Level1 = "Level1";
            public const string ScanRate = "ScanRate";
            public const string NetworkDetectionType = "NetworkDetectionType";
            public const string Manual = "Manual";
            public const string ConnectionCode = "ConnectionCode";
            public const string NetworkHost = "NetworkHost";
            public const string NetworkPortNumber = "NetworkPortNumber";
            public const string MACAddress = "MACAddress";
        }

        /// <summary>
        /// Builds the HAL before the view model, because MainWindowViewModel takes the HAL and the
        /// device is read back from it. Only the first device element in the UI section and the
        /// first configured device are used. Accessing .Value on a missing element or attribute
        /// throws a NullReferenceException, so a file lacking any required node fails here rather
        /// than loading partially.
        /// </summary>
        public static LegacyConfigFileInfo DeserializeProject(XDocument document)
        {
            XElement rootElement = document.Element(Keys.Configuration);

            // The ClientUI attribute holds a second XML document as escaped text, so it is parsed
            // on its own. Its UserInterface element supplies the device colors and the display
            // rows.
            var uiElement = XDocument.Parse(rootElement.Element(Keys.UIConfiguration).Attribute(Keys.ClientUI).Value).Element(Keys.UserInterface);
            
            // Each map is keyed by the channel GUID from the file. CreateHal fills the HAL channel
            // map, and the loop below fills the other two for analog input channels only.
            TwoWayDictionary<Guid, IHalChannel> channelIdsToHalChannelsDict = new TwoWayDictionary<Guid, IHalChannel>();
            TwoWayDictionary<Guid, ChannelModel> channelIdsToChannelModelsDict = new TwoWayDictionary<Guid, ChannelModel>();
            TwoWayDictionary<Guid, int> channelIdsToChannelNumberDict = new TwoWayDictionary<Guid, int>();

            HalBase hal = CreateHal(rootElement, channelIdsToHalChannelsDict);
            MainWindowViewModel mwvm = new MainWindowViewModel(hal);
            IList<IGalsarenSerializable> serviceSerializerObjects = new List<IGalsarenSerializable>();

            var deviceModels = new List<DeviceModel>();

            XElement devicesElement = uiElement.Element(Keys.Devices);
            XElement deviceElement = devicesElement.Elements().First();
            // Relies on CreateHal having registered exactly one ULDevice with the plugin's device
            // manager, so index 0 is that device.
            ULDevice device = (ULDevice)hal.DeviceManager.GetConfiguredDevices()[0];
            // Colors are keyed by channel GUID and come from the UI section's ChannelModelUIInfo
            // of the first device element.
            var channelColors = GetColorDictionary(deviceElement);
            IDictionary<int, IHalInputChannel> conversionTable = new Dictionary<int, IHalInputChannel>();

            DeviceModel deviceModel;
            
            // Network devices, such as the one GetULNetworkDeviceInfo builds for E-1608 entries,
            // get a NetworkDeviceModel, and every other device gets a plain DeviceModel.
            if(device.DeviceInfo is ULNetworkDeviceInfo)
            {
                deviceModel = new NetworkDeviceModel(device, hal);

            }
            else
            {
                deviceModel = new DeviceModel(device, hal);
            }

            foreach (ChannelModel channelModel in deviceModel.Channels)
            {
                // The two-way map is queried from the HAL-channel side, so only analog input
                // channels that CreateHal paired with an input element are handled. Channels left
                // unpaired get no color, no conversion entry and no plot.
                if ((channelModel is AiChannelModel) && (channelIdsToHalChannelsDict.ContainsKey(channelModel.HalChannel)))
                {
                    // Reverse lookup from HAL channel to the GUID used in the file. A GUID without
                    // a matching color entry makes channelColors[channelId] throw
                    // KeyNotFoundException.
                    Guid channelId = channelIdsToHalChannelsDict[channelModel.HalChannel];

                    // Color is a UI-bound property, so it is set through the dispatcher at Send
                    // priority.
                    Util.InvokeOnUIThread(() =>
                    {
                        channelModel.Color = ColorSwatches.GetColorFromSwatch(channelColors[channelId]);
                    }, DispatcherPriority.Send);

                    // Conversion-table keys are the hardware channel numbers, the numbers the
                    // legacy data reader reports (from channelIdsToChannelNumberDict).
                    conversionTable.Add(channelModel.ChannelNumber, (IHalInputChannel)channelModel.HalChannel);

                    // These two maps feed CreateDisplay and the returned LegacyConfigFileInfo
                    // respectively.
                    channelIdsToChannelModelsDict.Add(channelId, channelModel);
                    channelIdsToChannelNumberDict.Add(channelId, channelModel.ChannelNumber);
                }
            }

            deviceModels.Add(deviceModel);

            // The order in which these serializer objects are added is the order placed into
            // App.Services.SerializerObjects below.
            serviceSerializerObjects.Add(new DeviceManagerSerializerObject(deviceModels, hal));
            serviceSerializerObjects.Add(new HistoryDataServiceSerializerObject(conversionTable));
            serviceSerializerObjects.Add(hal);

            // Reads back the rate SetAnalogChannelGroupSettings copied from the Acqs ScanRate
            // attribute. CreateDisplay multiplies it into horizontal axis durations.
            var scanRate = device.ChannelGroups[ChannelGroupType.AnalogIn].RequestedInputScanRate;

            //Create Displays
            DisplayTabsViewModel displayGroup = mwvm.DisplayTabs;

            // All loaded rows go into the first display tab, so an empty tab collection gets one
            // panel first.
            if (displayGroup.Count < 1)
            {
                displayGroup.Add(new DisplayPanelViewModel());
            }

            XElement displaysElement = uiElement.Element(Keys.DisplayRows);

            foreach (XElement displayRow in displaysElement.Elements())
            {
                // Rows are fixed-height: auto sizing is turned off and the explicit double cast
                // throws if the Height attribute is missing or not numeric.
                DisplayRowViewModel displayRowVM = new DisplayRowViewModel(displayGroup[0]);
                displayRowVM.IsAutoSizing = false;
                displayRowVM.Height = (double)displayRow.Attribute(Keys.Height);

                foreach (XElement displayElement in displayRow.Elements())
                {
                    // Display elements become displays in document order within their row.
                    DisplayModel display = CreateDisplay(displayElement, scanRate, channelIdsToChannelModelsDict);
                    displayRowVM.Add(display);
                }
                displayGroup[0].AddDisplayRow(displayRowVM);
            }

            // properly dispose of the original MainWindowViewModel and replace it
            Util.InvokeOnUIThread(() => 
            {
                // The new view model is installed first, and the old one is disposed only when it
                // exists and differs from the new one. Its BusyQueue is carried over so the busy
                // state stays on the same queue.
                MainWindowViewModel oldMwvm = System.Windows.Application.Current.MainWindow.DataContext as MainWindowViewModel;
                System.Windows.Application.Current.MainWindow.DataContext = mwvm;
                if (null != oldMwvm && oldMwvm != System.Windows.Application.Current.MainWindow.DataContext)
                {
                    if (null != oldMwvm && null != mwvm)
                    {
                        mwvm.BusyQueue = oldMwvm.BusyQueue;
                    }
                    oldMwvm.Dispose();
                }
                // Set inside the same UI-thread call, so the serializer objects become visible
                // together with the new DataContext.
                App.Services.SerializerObjects = serviceSerializerObjects;
            }, DispatcherPriority.Send);

            // The caller gets only the GUID-to-channel-number map, which links legacy channel
            // identifiers to hardware channel numbers.
            return new LegacyConfigFileInfo(channelIdsToChannelNumberDict);
        }

        /// <summary>
        /// XDocument.Load throws on an unreadable path or malformed XML before any HAL or view
        /// model is created.
        /// </summary>
        public static LegacyConfigFileInfo DeserializeProject(string path)
        {
            var xDocument = XDocument.Load(path);
            return DeserializeProject(xDocument);
        }

        /// <summary>
        /// Each child of ChannelModelUIInfo must carry a parseable ChannelID GUID and a color
        /// string accepted by the WPF ColorConverter, for example "#FF0000FF" or a named color. A
        /// repeated GUID makes Dictionary.Add throw ArgumentException.
        /// </summary>
        private static IDictionary<Guid, Color> GetColorDictionary(XElement deviceElement)
        {
            Dictionary<Guid, Color> colorDictionary = new Dictionary<Guid, Color>();

            var channelModelUIInfo = deviceElement.Element(Keys.ChannelModelUIInfo);

            foreach (var channelModelToUITreeInfo in channelModelUIInfo.Elements() )
            {
                Guid channelID = new Guid(channelModelToUITreeInfo.Attribute(Keys.ChannelID).Value);
                Color channelModelColor = (Color) (ColorConverter.ConvertFromString(channelModelToUITreeInfo.Attribute(Keys.ChannelModelColor).Value));
                colorDictionary.Add(channelID, channelModelColor);
            }

            return colorDictionary;
        }

        /// <summary>
        /// ChartType must match a DisplayTypeEnum name exactly, or Enum.Parse throws
        /// ArgumentException. The display comes from the DisplayTypes factory and is then filled
        /// from the element.
        /// </summary>
        private static DisplayModel CreateDisplay(XElement displayElement, double scanRate, TwoWayDictionary<Guid, ChannelModel> channelModelDictionary)
        {
            string displayType = displayElement.Attribute(Keys.ChartType).Value;
            DisplayTypeEnum displayEnum = (DisplayTypeEnum)DisplayTypeEnum.Parse(typeof(DisplayTypeEnum), displayType);
            DisplayModel createdDisplay = DisplayTypes.CreateDisplay(displayEnum);

            List<ChannelModel> pointList = new List<ChannelModel>();
            XElement plotsElement = displayElement.Element(Keys.Plots);

            // Plots referring to GUIDs absent from the map, such as non-analog channels, are
            // silently skipped, so a display can end up with fewer traces than plots in the file.
            foreach (XElement plotElement in plotsElement.Elements())
            {
                var channelModelID = new Guid(plotElement.Attribute(Keys.ChannelID).Value);
                if (channelModelDictionary.ContainsKey(channelModelID))
                {
                    pointList.Add(channelModelDictionary[channelModelID]);
                }
            }
            createdDisplay.AddTraces(pointList);

            // Only the exact string "Dark Theme" selects the dark theme, and any other value gives
            // the light theme.
            createdDisplay.DisplayTheme = (displayElement.Attribute(Keys.DisplayTheme).Value == Keys.DarkTheme) ? 
                DisplayThemes.DarkTheme : DisplayThemes.LightTheme;
            createdDisplay.Width = (double)displayElement.Attribute(Keys.Width);

            if (createdDisplay is GraphDisplayModel)
            {
                var graphDisplay = (GraphDisplayModel)createdDisplay;
                var plotPanel = displayElement.Element(Keys.Axes);

                graphDisplay.ShowGridLines = plotPanel.Attribute(Keys.ShowGridLines).Value == Keys.True;

                // Each child of Axes is an axis. Orientation "Horizontal" configures the X axis,
                // and every other orientation value configures the Y axis.
                foreach (XElement axisElement in plotPanel.Elements())
                {
                    string orientation = axisElement.Attribute(Keys.Orientation).Value;
                    if (orientation == Keys.Horizontal)
                    {
                        // The duration is in samples, computed as DisplayDuration × scan rate,
                        // with 1000 used when the attribute is absent. For example,
                        // DisplayDuration 5 at 1000 Hz gives 5000. At 100 Hz with no attribute it
                        // gives 1000 × 100 = 100000. A scan rate of zero or less yields 1.0
                        // without reading the attribute.
                        var duration = ((scanRate > 0.0) ? ((int?)axisElement.Attribute(Keys.DisplayDuration) ?? 1000) * scanRate : 1.0);

                        // Block charts take the value as block size. Any other graph display is
                        // cast to StripChartDisplayModel and takes it as zoom level.
                        if (graphDisplay is BlockChartDisplayModel)
                        {
                            var blockChartDisplay = (BlockChartDisplayModel)graphDisplay;
                            blockChartDisplay.BlockSize = duration;
                        }
                        else
                        {
                            var stripChartDisplayVm = (StripChartDisplayModel)graphDisplay;
                            stripChartDisplayVm.ZoomLevelVm.CurrentZoomLevel = duration;
                        }

                        graphDisplay.XAxis.Label = axisElement.Attribute(Keys.AxisLabel).Value;
                    }
                    else
                    {
                        graphDisplay.YAxis.Label = axisElement.Attribute(Keys.AxisLabel).Value;
                        // ScaleMode "Auto" leaves the range alone. Any other value fixes the Y
                        // axis to AxisMinimum and AxisMaximum, both parsed as doubles.
                        if (axisElement.Attribute(Keys.ScaleMode).Value == Keys.Auto)
                        {
                            graphDisplay.YAxis.ScaleMode = YAxisScaleEnum.Auto;
                        }
                        else
                        {
                            graphDisplay.YAxis.ScaleMode = YAxisScaleEnum.Fixed;
                            double minimum = (double)axisElement.Attribute(Keys.AxisMinimum);
                            double maximum = (double)axisElement.Attribute(Keys.AxisMaximum);
                            graphDisplay.YAxis.Range = new NationalInstruments.Controls.Range<double>(minimum, maximum);
                        }
                    }
                }
            }
        
            return createdDisplay;

        }

        /// <summary>
        /// One ULPlugin backs the HAL, and only the first Acqs child and first Devices child of the
        /// hardware resources element are read. The device is registered with the plugin before
        /// SetTriggers so the HAL device manager can offer its start and stop triggers.
        /// </summary>
        private static HalBase CreateHal(XElement rootElement, TwoWayDictionary<Guid, IHalChannel> channelDictionary)
        {
            // UL Plugin
            var plugin = new ULPlugin();
            var hal = new HalBase(new HalPlugin[] { plugin });

            var hardwareResourcesElement = rootElement.Element(Keys.HardwareResources);

            var acqElement = hardwareResourcesElement.Element(Keys.Acqs).Elements().First();
            var deviceElement = hardwareResourcesElement.Element(Keys.Devices).Elements().First();

            //turns all of the channelmodels into halchannels through CreateULDevice
            var device = CreateULDevice(hal, deviceElement, acqElement, plugin, channelDictionary);
            plugin.ULDeviceManager.AddConfiguredDevice(device);

            SetTriggers(hal, device, acqElement);

            return hal;

        }

        /// <summary>
        /// The XML element name picks the device info. Simulated names get a ULSimulatedDeviceInfo
        /// named from ceaDisplayName. E-1608 gets network info read from DeviceInfo and the device
        /// element's network attributes. Any other name is treated as a physical device found
        /// through its DeviceInfo type string.
        /// </summary>
        private static ULDevice CreateULDevice(HalBase hal,
            XElement deviceElement, XElement acqElement,
            ULPlugin plugin, TwoWayDictionary<Guid, IHalChannel> channelDictionary)
        {
            ULDeviceInfo deviceInfo;
            var inputsElement = deviceElement.Element(Keys.Inputs);
            

            //the conditional is true if it is pre-installed devices or simulated
            string name = deviceElement.Attribute(Keys.DisplayName).Value;
            bool isPreinstalledDevice = (deviceElement.Name == Keys.SimulatedDevice || deviceElement.Name == Keys.SIM || deviceElement.Name == Keys.E1608);
            if (isPreinstalledDevice)
            {
                if (deviceElement.Name == Keys.SimulatedDevice || deviceElement.Name == Keys.SIM)
                {
                    deviceInfo = new ULSimulatedDeviceInfo(0);
                    deviceInfo.Name = name;
                }
                else
                {
                    XElement deviceInfoElement = deviceElement.Element(Keys.DeviceInfo);
                    deviceInfo = GetULNetworkDeviceInfo(deviceElement, deviceInfoElement, name, plugin);
                }
            }
            else
            {
                XElement deviceInfoElement = deviceElement.Element(Keys.DeviceInfo);
                deviceInfo = GetULPhysicalDeviceInfo(deviceInfoElement, name, plugin);
            }

            // Enum.TryParse accepts any ChannelMode name, or a numeric string, and any other
            // wiring mode value falls back to single-ended.
            var inputMode = ChannelMode.SingleEnded;
            if (!Enum.TryParse(deviceElement.Attribute(Keys.InputWiringMode).Value, out inputMode))
            {
                inputMode = ChannelMode.SingleEnded;
            }

            // For these two product ids the number of input elements in the file decides the
            // low-range variant, where exactly 64 inputs means low range. The flag is passed to
            // both the capability lookup and the ULDevice.
            bool isLowRange = false;
            if (deviceInfo.ProductId == 208u || deviceInfo.ProductId == 209u)
            {
                isLowRange = inputsElement.Elements().Count() == 64;
            }

            Hal.UL.DeviceCapsUtil.DeviceCaps caps;
            // Products without a static capabilities entry cannot be loaded, and the whole load
            // stops with InvalidOperationException.
            if (!Hal.UL.DeviceCapsUtil.StaticDeviceCaps.TryGet(deviceInfo.ProductId, isLowRange, out caps))
            {
                throw new InvalidOperationException("No static device caps found for PID " + deviceInfo.ProductId);
            }

            var ulDevice = new ULDevice(deviceInfo, caps, inputMode, isLowRange, plugin.ULDeviceManager);

            var aiGroup = (ULAiChannelGroup) ulDevice.ChannelGroups[ChannelGroupType.AnalogIn];
            // The capabilities decide whether analog ranges are set through the InstaCal path or
            // directly on the channel.
            SetAnalogChannelGroupSettings(aiGroup, acqElement, inputsElement, channelDictionary, caps.Ai.IsRangeConfiguredInInstaCal);

            return ulDevice;
        }

        private static void SetAnalogChannelGroupSettings(ULAiChannelGroup aiChannelGroup,
            XElement acqElement, XElement inputsElement, TwoWayDictionary<Guid, IHalChannel> channelDictionary, bool isRangeConfiguredInInstaCal)
        {
            // HAL channels and input elements are paired by position, first with first. The loop
            // stops at whichever runs out first, so extra HAL channels keep their defaults and
            // extra input elements are ignored.
            var inputChannelEnumeratorUIData = inputsElement.Elements().GetEnumerator();
            foreach (IHalChannel inputChannel in aiChannelGroup)
            {
                if (!inputChannelEnumeratorUIData.MoveNext())
                {
                    break;
                }
                XElement uiInputElement = inputChannelEnumeratorUIData.Current;

                XElement propertySpecs = uiInputElement.Element(Keys.PropertySpecs);
                var uiChannelID = new Guid(uiInputElement.Attribute(Keys.ID).Value);

                // This pairing is what DeserializeProject later reverses to find each channel's
                // GUID.
                channelDictionary.Add(uiChannelID, inputChannel);

                // Name, active flag, units and custom scaling apply to every channel before the
                // type-specific settings.
                UpdateStandardChannelSettings((ULInputChannel) inputChannel, propertySpecs);

                if (inputChannel is ULTemperatureChannel)
                {
                    UpdateTempChannelSettings((ITemperatureChannel) inputChannel, propertySpecs);
                }
                else if (inputChannel is ULVoltageInputChannel)
                {
                    UpdateVoltageChannelSettings(((ULVoltageInputChannel) inputChannel), propertySpecs, isRangeConfiguredInInstaCal);
                }
                else if (inputChannel is ULVoltageTemperatureChannel)
                {
                    // Channels that can measure either quantity have the file's measurement type
                    // selected before their range or thermocouple type is applied, so the settings
                    // go to the chosen mode.
                    var measurementType = GetSelectedMeasurementType(uiInputElement);
                    if (measurementType == MeasurementType.Temperature)
                    {
                        inputChannel.SelectedMeasurementType = MeasurementType.Temperature;
                        UpdateTempChannelSettings((ITemperatureChannel)inputChannel, propertySpecs);
                    }
                    else
                    {
                        inputChannel.SelectedMeasurementType = MeasurementType.Voltage;
                        UpdateVoltageChannelSettings(inputChannel, propertySpecs, isRangeConfiguredInInstaCal);
                    }
                }
            }

            //scan rate
            var scanRate = (double)acqElement.Attribute(Keys.ScanRate);
            // Requested and actual rates are both set to the file value, with no device
            // negotiation at load time.
            aiChannelGroup.ActualInputScanRate = aiChannelGroup.RequestedInputScanRate = scanRate;
        }

        /// <summary>
        /// If the type is voltage, return voltage. If the type is temperature, return temperature.
        /// </summary>
        private static MeasurementType GetSelectedMeasurementType(XElement channelElement)
        {
            // Any value other than MT_VOLTS or MT_TEMPERATURE, including an unexpected case, falls
            // back to voltage.
            var measurementType = channelElement.Attribute(Keys.MeasurementType).Value;
            switch (measurementType)
            {
                case "MT_VOLTS":
                    return MeasurementType.Voltage;
                case "MT_TEMPERATURE":
                    return MeasurementType.Temperature;
            }
            return MeasurementType.Voltage;
        }

        /// <summary>
        /// Each setting sits in a child element of PropertySpecs under its Value attribute. Active
        /// is true only for the exact string "True", and unrecognized units become volts. The
        /// explicit double casts throw FormatException on non-numeric scale or offset values.
        /// </summary>
        private static void UpdateStandardChannelSettings(ULInputChannel channel, XElement propertySpecs)
        {
            channel.Name = propertySpecs.Element(Keys.ChannelLabel).Attribute(Keys.Value).Value;
            channel.IsActive = propertySpecs.Element(Keys.Active).Attribute(Keys.Value).Value == Keys.True;
            channel.SelectedUnits = GetSelectedUnits(propertySpecs, Units.Volts);
            channel.CustomUnitsLabel = propertySpecs.Element(Keys.UnitsLabel).Attribute(Keys.Value).Value;
            channel.CustomSlope = (double)propertySpecs.Element(Keys.UnitsScaleValue).Attribute(Keys.Value);
            channel.CustomIntercept = (double)propertySpecs.Element(Keys.UnitsOffsetValue).Attribute(Keys.Value);
        }

        private static void UpdateVoltageChannelSettings(IHalChannel channel, XElement propertySpecs, bool isRangeConfiguredInInstaCal)
        {
            // When the device's ranges are set in InstaCal, the range is recorded through
            // SetInstaCalSelectedRange and not assigned as SelectedRange.
            if (isRangeConfiguredInInstaCal)
            {
                ((ULVoltageInputChannel) channel).SetInstaCalSelectedRange(GetSelectedRange(propertySpecs));
            }
            else
            {
                ((IVoltageInChannel)channel).SelectedRange = GetSelectedRange(propertySpecs);
            }
        }

        private static void UpdateTempChannelSettings(ITemperatureChannel channel, XElement propertySpecs)
        {
            channel.SelectedTCType = GetSelectedTcType(propertySpecs);
        }

        /// <summary>
        /// The Input Range value must be a UlApi.EnumADRanges name. Anything unparseable becomes
        /// BIP10V before conversion to the HAL range type.
        /// </summary>
        private static Hal.Range GetSelectedRange(XElement propertySpecs)
        {
            string rangeString = propertySpecs.Element(Keys.InputRange).Attribute(Keys.Value).Value;
            UlApi.EnumADRanges ulRange;
            if (!Enum.TryParse<UlApi.EnumADRanges>(rangeString, out ulRange))
            {
                ulRange = UlApi.EnumADRanges.BIP10V;
            }
            return ULTypeConverter.ConvertFromULRange(ulRange);
        }

        /// <summary>
        /// A start source of DigitalLine selects the first available DigitalTrigger in the file's
        /// edge or level mode. Any other source selects the first ManualTrigger. The stop trigger
        /// is always the first SampleCountStopTrigger, set to the Level1 count. First() throws
        /// InvalidOperationException when the device offers no trigger of the needed type.
        /// </summary>
        private static void SetTriggers(HalBase hal, ULDevice device, XElement acqElement)
        {
            XElement startElement = acqElement.Element(Keys.SelectedStart);
            var triggerSource = startElement.Attribute(Keys.TriggerSource).Value;
            DigitalTriggerMode? digitalTriggerMode = null;
            if (triggerSource == Keys.DigitalLine)
            {
                string mode = startElement.Attribute(Keys.TriggerMode).Value;
                switch (mode)
                {
                    case Keys.DigitalLineRising:
                        digitalTriggerMode = DigitalTriggerMode.PositiveEdge;
                        break;
                    case Keys.DigitalLineFalling:
                        digitalTriggerMode = DigitalTriggerMode.NegativeEdge;
                        break;
                    case Keys.DigitalLineHigh:
                        digitalTriggerMode = DigitalTriggerMode.High;
                        break;
                    case Keys.DigitalLineLow:
                        digitalTriggerMode = DigitalTriggerMode.Low;
                        break;
                    // A DigitalLine source with an unrecognized mode aborts the load instead of
                    // falling back to a manual start.
                    default:
                        throw new MelvaVik.Exceptions.SerializationException("Invalid TriggerMode encountered");
                }
            }

            if (digitalTriggerMode != null)
            {
                //I REFUSE TO BELIEVE that a UL or InstaCal setup can specify two trigger types...
                var availableStartTriggers = hal.DeviceManager.AvailableStartTriggers;
                var digitalTrigger = (DigitalTrigger)availableStartTriggers.First(triggerToCheck => triggerToCheck is DigitalTrigger);
                digitalTrigger.SelectedMode = digitalTriggerMode.Value;
                hal.DeviceManager.StartTrigger = digitalTrigger;
            }
            else
            {
                hal.DeviceManager.StartTrigger = hal.DeviceManager.AvailableStartTriggers.First(triggerToCheck => triggerToCheck is ManualTrigger);
            }

            XElement selectedStopElement = acqElement.Element(Keys.SelectedStop);
            int sampleCount = (int)selectedStopElement.Attribute(Keys.Level1);
            var availableStopTriggers = hal.DeviceManager.AvailableStopTriggers;
            var sampleTrigger = (SampleCountStopTrigger)availableStopTriggers.First(triggerToCheck => triggerToCheck is SampleCountStopTrigger);
            sampleTrigger.SampleCount = sampleCount;
            hal.DeviceManager.StopTrigger = sampleTrigger;
        }

        /// <summary>
        /// The product id is looked up from the DeviceType string. The firmware string is recorded
        /// as a single Main firmware entry, and the device reports DeviceType as its product name.
        /// </summary>
        private static ULPhysicalDeviceInfo GetULPhysicalDeviceInfo(XElement deviceInfoElement, string name, ULPlugin plugin)
        {
            var deviceType = deviceInfoElement.Attribute(Keys.DeviceType).Value;

            uint pid = plugin.ULDeviceManager.GetPid(deviceType);

            var serialNumber = deviceInfoElement.Attribute(Keys.SerialNumber).Value;
            var firmware = deviceInfoElement.Attribute(Keys.FirmwareVersion).Value;
            var fwVersionInfo = new FirmwareVersionInfo[] { new FirmwareVersionInfo(firmware, FirmwareType.Main) };
            var deviceInfo = new ULPhysicalDeviceInfo(name, fwVersionInfo, pid, serialNumber);
            deviceInfo.UseProductName = true;
            deviceInfo.ProductName = deviceType;
            return deviceInfo;
        }

        /// <summary>
        /// Builds the same identity fields as the physical case, plus the MAC address, detection
        /// mode, host, port and connection code.
        /// </summary>
        private static ULDeviceInfo GetULNetworkDeviceInfo(
            XElement deviceElement, XElement deviceInfoElement, string name, ULPlugin plugin)
        {
            string deviceType = deviceInfoElement.Attribute(Keys.DeviceType).Value;

            uint pid = plugin.ULDeviceManager.GetPid(deviceType);

            string serialNumber = deviceInfoElement.Attribute(Keys.SerialNumber).Value;
            string firmware = deviceInfoElement.Attribute(Keys.FirmwareVersion).Value;
            var fwVersionInfo = new FirmwareVersionInfo[] { new FirmwareVersionInfo(firmware, FirmwareType.Main) };

            string macAddress = deviceInfoElement.Attribute(Keys.MACAddress).Value;

            var detectionType = EnetDeviceDetectionType.Auto;
            // Auto-detect uses an empty host and the default port. Host and port are read from the file
            // only in Manual mode.
            string networkHost = string.Empty;
            int port = ULNetworkDeviceInfo.DEFAULT_PORT;

            var detectionTypeString = deviceElement.Attribute(Keys.NetworkDetectionType).Value;
            if (detectionTypeString == Keys.Manual)
            {
                detectionType = EnetDeviceDetectionType.Manual;
                networkHost = deviceElement.Attribute(Keys.NetworkHost).Value;
                // In Manual mode both NetworkHost and NetworkPortNumber must be present. The int
                // cast throws if the port is missing or not an integer.
                port = (int) deviceElement.Attribute(Keys.NetworkPortNumber);
            }

            // ConnectionCode is required in both detection modes.
            int connectionCode = (int) deviceElement.Attribute(Keys.ConnectionCode);

            var deviceInfo = new ULNetworkDeviceInfo(name, fwVersionInfo, pid, serialNumber, macAddress,
                detectionType, networkHost, port, connectionCode);
            deviceInfo.UseProductName = true;
            deviceInfo.ProductName = deviceType;
            return deviceInfo;
        }

        private static ThermocoupleType GetSelectedTcType(XElement propertySpecs)
        {
            var type = propertySpecs.Element(Keys.ThermocoupleType).Attribute(Keys.Value).Value;
            ThermocoupleType tcEnum;
            // Unparseable thermocouple type names fall back to type J.
            if (!Enum.TryParse<ThermocoupleType>(type, out tcEnum))
            {
                tcEnum = ThermocoupleType.J;
            }
            return tcEnum;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so for example "v" or "Volts" returns
        /// defaultValue.
        /// </summary>
        private static Units GetSelectedUnits(XElement propertySpecs, Units defaultValue)
        {
            string units = propertySpecs.Element("Units").Attribute(Keys.Value).Value;

            switch (units)
            {
                case "V":
                    return Units.Volts;
                case "mV":
                    return Units.MilliVolts;
                case "uV":
                    return Units.MicroVolts;
                case "DEGREES_CELSIUS":
                    return Units.DegreesCelsius;
                case "KELVIN":
                    return Units.Kelvin;
                case "Custom":
                    return Units.Custom;
                case "DEGREES_FAHRENHEIT":
                    return Units.DegreesFahrenheit;
                default:
                    return defaultValue;
            }
        }


        /// <summary>
        /// Packs a "major.minor" string into one ushort, with major in the high byte and minor in
        /// the low byte. For example, "2.5" gives (2 &lt;&lt; 8) + 5 = 517. Each part is masked to
        /// 8 bits, so "3.300" gives (3 &lt;&lt; 8) + 44 = 812. A string without exactly one dot
        /// returns 0, and a part that fails to parse counts as 0.
        /// </summary>
        private static ushort VersionFromString(string str)
        {
            var split = str.Split('.');
            if (split.Length != 2)
            {
                return 0;
            }

            int minor;
            int.TryParse(split[1], out minor);
            int major;
            int.TryParse(split[0], out major);

            return (ushort)((minor & 0x00FF) + ((major & 0x00FF) << 8));
        }

    }
}
