/*
 * Builds a name-to-type map once and checks that it covers every concrete serializable type in
 * three assemblies, then uses it to save and load project configurations as XML. Saving reads the
 * main window's view model on the UI thread, pairs it with the app's service serializer objects in
 * a DAQamiConfigRoot, and writes that root under a "Configuration" element tagged with
 * CONFIG_VERSION. Loading reads the document's Version attribute: below 1 goes to the legacy
 * loader, anything else is deserialized into a DAQamiConfigRoot. The file and string loads without
 * an out parameter then swap the window's data context and the app's serializer objects on the UI
 * thread, while the out-parameter overload only hands back the root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using MelvaVik;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.UL;
using RentaZa.DAQami.LegacyCompatibility;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.Shared.Collections;
using RentaZa.DAQami.ViewModels;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.ConfigPanel;
using RentaZa.DAQami.ViewModels.ConfigPanel.Tabs;
using RentaZa.DAQami.ViewModels.DeviceModels;
using RentaZa.DAQami.ViewModels.Displays;

namespace RentaZa.DAQami.Helpers
{
    public static class DAQamiProjectSerializer
    {
        #region Constants

        /// <summary>
        /// Written into every saved document and passed to the serializer on every load, whatever
        /// version the document itself carries.
        /// </summary>
        public const double CONFIG_VERSION = 4.1;
        private const string ROOT_ELEMENT_NAME = "Configuration";

        #endregion

        #region Fields

        /// <summary>
        /// Built once in the static constructor and shared by all save and load methods.
        /// </summary>
        private static readonly GalsarenXmlSerializer _serializer;

        #endregion

        #region Constructors

        /// <summary>
        /// Runs before the class is first used; if the type-map check below throws, the exception
        /// surfaces as a TypeInitializationException and every later call into this class fails as
        /// well.
        /// </summary>
        static DAQamiProjectSerializer()
        {
            // To unify the names between prism regions, UI handlers and serialized files
            var typeMap = new TwoWayDictionary<string, Type>
            {
                {"DAQamiConfigRoot", typeof (DAQamiConfigRoot)},
                {"MainWindow", typeof(MainWindowViewModel)},
                {"DisplayPanel", typeof(DisplayPanelViewModel)},
                {"BlockChart", typeof(BlockChartDisplayModel)},
                {"StripChart", typeof(StripChartDisplayModel)},
                {"ScalarChart", typeof(ScalarViewDisplayModel)},
                {"ScalarChannel", typeof(ScalarViewDisplayModel.ScalarChannelModel)},
                {"ScalarCiChannel", typeof(ScalarViewDisplayModel.ScalarCiChannelModel)},
                {"ScalarDigitalPort", typeof(ScalarViewDisplayModel.ScalarDigitalPortModel)},
                {"OutputDisplay", typeof(OutputDisplayModel)},
                {"DisplayRow", typeof(DisplayRowViewModel)},

                {"AiChannelModel", typeof(AiChannelModel)},
                {"AoChannelModel", typeof(AoChannelModel)},
                {"DigitalChannelModel", typeof(DigitalChannelModel)},
                {"DigitalPortModel", typeof(DigitalPortModel)},
                {"CounterChannelModel", typeof(CiChannelModel)},
                {"CoChannelModel", typeof(CoChannelModel)},

                {"DeviceModel", typeof(DeviceModel)},
                {"NetworkDeviceModel", typeof(NetworkDeviceModel)},

                {"Color", typeof(SerializableColor)},
                {"DisplayTabs", typeof(DisplayTabsViewModel)},
                {"DevicePanel", typeof(DevicePanelViewModel)},
                {"ConfigPanel", typeof(ConfigPanelViewModel)},
                {"TriggersConfigTab", typeof(TriggersConfigTabViewModel)},
                {"TriggerCollection", typeof(TriggersConfigTabViewModel.TriggerViewModelCollection)},

                {"DeviceManager", typeof(DeviceManagerSerializerObject)},
                {"HistoryDataService", typeof(HistoryDataServiceSerializerObject)},
            };
            // Merge in all HAL types
            typeMap.AddRange(HalBase.GetSerializerTypes());
            // The HAL and UL entries go into the same two-way map, so their names must not collide
            // with the names listed above.
            typeMap.AddRange(ULPlugin.GetSerializerTypes());

            // Check types we know about to ensure all IMelvaViks have type map entries so they may be serialized and deserialized                        
            var assemblySearchPaths = new[]
            {
                Assembly.GetExecutingAssembly(),
                Assembly.GetAssembly(typeof(HalBase)),
                Assembly.GetAssembly(typeof(ULPlugin)),
            };
            // Every concrete IGalsarenSerializable type in these three assemblies must have a type map
            // entry. A new serializable type must be added above or to the HAL/UL lists, or this
            // check fails.
            foreach (Assembly assembly in assemblySearchPaths)
            {
                // Check for all classes in the assembly that implement IMelvaVik
                foreach (Type type in
                    assembly.GetTypes().Where(type => typeof(IGalsarenSerializable).IsAssignableFrom(type)))
                {
                    // Ignore abstract classes
                    if (!type.IsAbstract && !type.IsInterface)
                    {
                        // Look for the serializer in the type map
                        if (!typeMap.Contains(type))
                        {
                            throw new InvalidOperationException("No entry for " + type + " in the type map.");
                        }
                    }
                }
            }

            // The serializer keeps this map and uses it to turn element names into types and types
            // back into names.
            _serializer = new GalsarenXmlSerializer(typeMap);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The view model is fetched through the UI thread at Send priority so background callers
        /// can save too; if the data context is not a MainWindowViewModel, the cast yields null and
        /// that null is placed in the root.
        /// </summary>
        public static void SerializeProject(string path)
        {
            var uiViewModel = Util.InvokeOnUIThread(() => Application.Current.MainWindow.DataContext as MainWindowViewModel, DispatcherPriority.Send);
            var configRoot = new DAQamiConfigRoot(uiViewModel, App.Services.SerializerObjects);

            _serializer.Serialize(path, configRoot, ROOT_ELEMENT_NAME, CONFIG_VERSION);
        }

        /// <summary>
        /// Same capture as the path overload, but the XML is returned as a string instead of
        /// written to a file.
        /// </summary>
        public static string SerializeProject()
        {
            var uiViewModel = Util.InvokeOnUIThread(() => Application.Current.MainWindow.DataContext as MainWindowViewModel, DispatcherPriority.Send);

            return _serializer.Serialize(new DAQamiConfigRoot(uiViewModel, App.Services.SerializerObjects), ROOT_ELEMENT_NAME, CONFIG_VERSION);
        }

        /// <summary>
        /// Serializes a root the caller already holds, without touching the UI or the app's
        /// services.
        /// </summary>
        public static string SerializeProject(DAQamiConfigRoot configRoot)
        {
            return _serializer.Serialize(configRoot, ROOT_ELEMENT_NAME, CONFIG_VERSION);
        }

        #region Deserialization Methods

        /// <summary>
        /// Handles legacy deserialization (version &lt; 1), but does not allow the caller to ask if the previous document had stale channel
        /// information.
        /// </summary>
        private static double Deserialize(XDocument document)
        {
            // A missing Version attribute reads as 0 and takes the legacy path; Version="4.1"
            // gives 4.1 and goes to the serializer.
            double version = (double?)document.Root.Attribute(SerializerKeys.Version) ?? 0d;
            if (version < 1)
            {
                LegacyConfigurationFileLoader.DeserializeProject(document);
            }
            else
            {
                // Deserialization runs on the calling thread; only the swap below is sent to the
                // UI thread.
                var configRoot = (DAQamiConfigRoot)_serializer.Deserialize(document, typeof(DAQamiConfigRoot), CONFIG_VERSION);

                // Replaces the live view model and services at Send priority, so the window and
                // the services are updated in the same dispatched step.
                Util.InvokeOnUIThread(() =>
                {
                    var oldViewModel = Application.Current.MainWindow.DataContext as MainWindowViewModel;
                    var newViewModel = configRoot.MainWindowViewModel;

                    // Set new data context
                    Application.Current.MainWindow.DataContext = newViewModel;

                    // Dispose of the old viewmodel & clean up
                    if (oldViewModel != null && oldViewModel != Application.Current.MainWindow.DataContext)
                    {
                        if (oldViewModel != null && newViewModel != null)
                        {
                            // The new view model takes over the old one's busy queue before the
                            // old one is disposed.
                            newViewModel.BusyQueue = oldViewModel.BusyQueue;
                        }
                        // The old view model is disposed only when the new one is a different
                        // instance, so loading the same instance leaves it intact.
                        oldViewModel.Dispose();
                    }

                    // The services list from the loaded document replaces the app's current
                    // serializer objects; a later SerializeProject call saves this list.
                    App.Services.SerializerObjects = configRoot.Services;

                }, DispatcherPriority.Send);
            }

            // Returns the version read from the document, not CONFIG_VERSION, so callers can tell
            // that a legacy file was loaded.
            return version;
        }

        /// <summary>
        /// Handles serializer deserialization (version >= 1), but does not actually set the current configuration.
        /// </summary>
        private static double Deserialize(XDocument document, out DAQamiConfigRoot configRoot)
        {
            double version = (double?)document.Root.Attribute(SerializerKeys.Version) ?? 0d;
            if (version < 1)
            {
                // The legacy loader produces no DAQamiConfigRoot, so versions below 1, including a
                // document with no Version attribute, are rejected here.
                throw new InvalidOperationException("Cannot call this method for legacy files");
            }

            configRoot = (DAQamiConfigRoot)_serializer.Deserialize(document, typeof (DAQamiConfigRoot), CONFIG_VERSION);

            return version;
        }

        /// <summary>
        /// Parses and deserializes without applying anything; the caller decides what to do with
        /// the returned root.
        /// </summary>
        public static double DeserializeProjectXml(string xml, out DAQamiConfigRoot configRoot)
        {
            var document = XDocument.Parse(xml);
            return Deserialize(document, out configRoot);
        }

        #region File Handling Versions

        /// <summary>
        /// Loads the file and applies it immediately through the legacy or serializer path.
        /// </summary>
        public static double DeserializeProjectFile(string path)
        {
            var document = XDocument.Load(path);
            return Deserialize(document);
        }

        /// <summary>
        /// Like DeserializeProjectFile, but takes XML text; the result is applied to the live
        /// window and services.
        /// </summary>
        public static double DeserializeProjectXml(string xml)
        {
            var document = XDocument.Parse(xml);
            return Deserialize(document);
        }

        #endregion

        #endregion

        #endregion

        #region Classes

        /// <summary>
        /// Top-level object written under the root element: the main window's view model plus the
        /// list of service serializer objects.
        /// </summary>
        public class DAQamiConfigRoot : IGalsarenSerializable
        {
            #region Constructors

            public DAQamiConfigRoot(MainWindowViewModel uiRoot, IList<IGalsarenSerializable> services)
            {
                MainWindowViewModel = uiRoot;
                Services = services;
            }

            /// <summary>
            /// Rebuilds the root from a DeserializationResult, reading the same two keys that
            /// GetSerializableProperties writes.
            /// </summary>
            public DAQamiConfigRoot(DeserializationResult properties)
            {
                MainWindowViewModel = properties.GetValue<MainWindowViewModel>(SerializerKeys.UI);
                Services = properties.GetValue<IList<IGalsarenSerializable>>(SerializerKeys.Services);
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// These keys must stay equal to the ones read by the DeserializationResult
            /// constructor, or saved projects will not load back.
            /// </summary>
            public IDictionary<string, object> GetSerializableProperties()
            {
                return new Dictionary<string, object>
                {
                    {SerializerKeys.UI, MainWindowViewModel},
                    {SerializerKeys.Services, Services},
                };
            }

            private static class SerializerKeys
            {
                public const string UI = "UI";
                public const string Services = "Services";
            }

            #endregion

            #region Properties

            public MainWindowViewModel MainWindowViewModel { get; private set; }

            public IList<IGalsarenSerializable> Services { get; private set; }

            #endregion
        }

        /// <summary>
        /// Name of the root attribute that both Deserialize overloads read the document's version
        /// from.
        /// </summary>
        private static class SerializerKeys
        {
            public const string Version = "Version";
        }

        #endregion
    }
}
