/*
 * Wraps hardware trigger objects for the trigger configuration panel. TriggerViewModel keeps the
 * underlying trigger and shows its Name as text. DeviceTriggerViewModel adds a device selection,
 * limited to configured devices that list the trigger's runtime type among their supported start
 * or stop trigger types, and keeps the selected DeviceModel in step with the trigger's own device.
 * The factory picks the view model class from the trigger's type.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;

using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Hal.Triggers;
using RentaZa.DAQami.ViewModels.DeviceModels;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Helpers.ObservableCollection;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Trigger = RentaZa.DAQami.Hal.Triggers.Trigger;

namespace RentaZa.DAQami.ViewModels.ConfigPanel.Triggers
{
  public abstract class TriggerViewModel : ViewModel
  {
    private readonly Trigger _halTrigger;

    public TriggerViewModel(Trigger halTrigger)
    {
      _halTrigger = halTrigger;
    }

    public Trigger HalTrigger
    {
      get
      {
        return _halTrigger;
      }
    }

    /// <summary>
    /// Returns Name so controls that display the object as text show the trigger's name.
    /// </summary>
    public override string ToString()
    {
      return Name;
    }

    public abstract string Name { get; }
    public abstract Type TriggerType { get; }
    public abstract int SortingValue { get; }
  }

  public abstract class DeviceTriggerViewModel : TriggerViewModel
  {
    private DeviceModel _device;
    private DeviceTrigger _trigger;
    private ObservableCollectionFilter<DeviceModel, ReadOnlyObservableCollection<DeviceModel>> _availableDevices;
    private bool _isStartTrigger;

    public DeviceTriggerViewModel(DeviceTrigger trigger, bool isStartTrigger)
      : base(trigger)
    {
      _trigger = trigger;
      _isStartTrigger = isStartTrigger;

      _availableDevices = new ObservableCollectionFilter<DeviceModel, ReadOnlyObservableCollection<DeviceModel>>(
        App.Services.DeviceManager.ConfiguredDevices,
        (device) => { return _isStartTrigger ? device.HalDevice.SupportedStartTriggerTypes.Contains(_trigger.GetType()) : device.HalDevice.SupportedStopTriggerTypes.Contains(_trigger.GetType()); });

      // Set _device based on the passed in halDevice, and invoke OnPropertyChanged("Device");
      //  Do not set _trigger.Device again, in the virtual setter method Device, because this may cause the device to be changed,
      //  and it seems like this method is being called from within the constructor of the derived class
      UpdateDevice();

      // Hook up to any changes to the observable collection ConfiguredDevices
      CollectionChangedEventManager.AddHandler(App.Services.DeviceManager.ConfiguredDevices, OnConfiguredDevicesChanged);

      // Hook up to changes in the trigger's device
      WeakEventManager<DeviceTrigger, EventArgs>.AddHandler(_trigger, "DeviceChanged", OnTriggerDeviceChanged);
    }

    private void UpdateDevice()
    {
      // Finds the configured device that wraps the trigger's current hardware device. If none
      // does, Device becomes null and the trigger's device is left unchanged, because the setter
      // writes through only non-null values.
      Device = App.Services.DeviceManager.ConfiguredDevices.FirstOrDefault(device => device.HalDevice == _trigger.Device);
    }

    private void OnTriggerDeviceChanged(object sender, EventArgs e)
    {
      // The lookup and its property-change notification are run on the UI thread at Send priority.
      Helpers.Util.InvokeOnUIThread(() =>
        {
          UpdateDevice();
        }, DispatcherPriority.Send);
    }

    private void OnConfiguredDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Any add, remove or reset of the configured devices reruns the lookup, so removing the
      // device clears the selection and adding a matching one selects it.
      UpdateDevice();
    }

    public IList<DeviceModel> AvailableDevices
    {
      get
      {
        return _availableDevices.FilteredCollection;
      }
    }

    /// <summary>
    /// The currently selected device in the DeviceTriggerViewModel
    /// </summary>
    public virtual DeviceModel Device
    {
      get
      {
        return _device;
      }

      set
      {
        if (_device != value)
        {
          _device = value;

          OnPropertyChanged("Device");

          // A null selection is kept only in the view model; the trigger keeps its previous
          // hardware device.
          if (value != null)
          {
            _trigger.Device = value.HalDevice;
          }
        }
      }
    }
  }

  public static class TriggerViewModelFactory
  {
    /// <summary>
    /// The checks run in order and the first matching type wins. ManualTrigger ignores
    /// isStartTrigger, and any other trigger type throws InvalidOperationException.
    /// </summary>
    public static TriggerViewModel CreateTriggerViewModel(Trigger trigger, bool isStartTrigger)
    {
      if (trigger is AnalogTrigger)
      {
        return new AnalogTriggerViewModel((AnalogTrigger)trigger, isStartTrigger);
      }
      else if (trigger is DigitalTrigger)
      {
        return new DigitalTriggerViewModel((DigitalTrigger)trigger, isStartTrigger);
      }
      else if (trigger is ManualTrigger)
      {
        return new ManualTriggerViewModel((ManualTrigger)trigger);
      }
      else if (trigger is SampleCountStopTrigger)
      {
        return new SampleCountStopTriggerViewModel((SampleCountStopTrigger)trigger, isStartTrigger);
      }
      else
      {
        throw new InvalidOperationException("Unknown Trigger");
      }
    }
  }
}
