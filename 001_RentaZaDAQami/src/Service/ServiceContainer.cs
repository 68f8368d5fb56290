/*
 * Creates and holds the application's services around one HalBase instance and exposes them as
 * read-only properties. Preferences and licensing are built by field initializers, so they exist
 * even in design mode; the device, acquisition, history, config and logger services are built only
 * at run time. SerializerObjects lets a caller save and restore device manager, history and
 * HalBase state together, and Dispose saves preferences.
 */
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Service.Preferences;
using MelvaVik;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace RentaZa.DAQami.Service
{
    public class ServiceContainer : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the preferences file is read at
        /// construction, even in the designer.
        /// </summary>
        private readonly PreferencesService _preferences = new PreferencesService();
        private readonly DeviceManager _deviceManager;
        private readonly AcquisitionDataService _acquisitionDataService;
        private readonly ConfigManager _configManager;
        private readonly HistoryDataService _historyDataService;
        private readonly LicensingService _licensing = new LicensingService();

        private HalBase _hal;
        private DataLoggerService _dataLogger;

        public IList<IGalsarenSerializable> SerializerObjects
        {
            get
            {
                // Builds a new array on each get, ordered device manager, history, then HalBase.
                return new IGalsarenSerializable[]
                {
                    this.DeviceManager.SerializerObject,
                    this.HistoryDataService.SerializerObject,
                    this._hal
                };
            }
            set
            {
                // Items are matched by runtime type; unmatched types are ignored, and a later item
                // of the same type replaces an earlier one.
                foreach (IGalsarenSerializable i in value)
                {
                    if (i is DeviceManagerSerializerObject)
                    {
                        this.DeviceManager.SerializerObject = (DeviceManagerSerializerObject)i;
                    }
                    else if (i is HistoryDataServiceSerializerObject)
                    {
                        this.HistoryDataService.SerializerObject = (HistoryDataServiceSerializerObject)i;
                    }
                    else if (i is HalBase)
                    {
                        // A restored HalBase is also handed to the acquisition service and the
                        // data logger.
                        this._hal = (HalBase)i;
                        this.AcquisitionDataService.Hal = this._hal;
                        this.DataLogger.Hal = this._hal;
                    }
                }
            }
        }

        public LicensingService Licensing { get { return _licensing; } }
        public DataLoggerService DataLogger { get { return _dataLogger; } }
        public PreferencesService Preferences { get { return _preferences; } }
        public DeviceManager DeviceManager { get { return _deviceManager; } }
        public ConfigManager ConfigManager { get { return _configManager; } }
        public AcquisitionDataService AcquisitionDataService { get { return _acquisitionDataService; } }
        public HistoryDataService HistoryDataService { get { return _historyDataService; } }

        public ServiceContainer(HalBase hal) {
            _hal = hal;

            // In the designer these services stay null, so their properties return null.
            if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                _deviceManager = new DeviceManager(_hal);
                _acquisitionDataService = new AcquisitionDataService(_hal);
                _historyDataService = new HistoryDataService();
                _configManager = new ConfigManager();
                _dataLogger = new DataLoggerService(_hal);
                // Called after the other services exist, since it receives the whole container.
                _dataLogger.ServiceLoadingCompleted(this);

                this._licensing.ServiceLoadingCompleted(this);
            }
        }

        /// <summary>
        /// Only preferences are disposed, which writes them to the file.
        /// </summary>
        public void Dispose()
        {
            this.Preferences.Dispose();
        }
    }
}
