using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Hal.Devices.EventArgs;
using RentaZa.DAQami.Hal.UL;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.Service.DAQamiHal;
using RentaZa.DAQami.Service.TelerikExport;
using RentaZa.DAQami.Util.FileSystem;
using Telerik.Windows.Controls;
using RentaZa.DAQami.Service.DialogService;
using System.Windows.Threading;

namespace RentaZa.DAQami.ViewModels
{
  /// <summary>
  /// Common base for the view models. It adds UI-thread dispatching and a design-time flag.
  /// </summary>
  public class DAQamiViewModelBase : ViewModelBase
  {
    /// <summary>
    /// Evaluated once per process. It is true only inside a designer, where App.Services is not
    /// available.
    /// </summary>
    private static readonly bool _isDesignTime = DesignerProperties.GetIsInDesignMode(new DependencyObject());

    protected override void OnPropertyChanged([CallerMemberName]string propertyName = "")
    {
      base.OnPropertyChanged(propertyName);
    }

    public static void InvokeOnUIThread(Action action)
    {
      // Send is the highest dispatcher priority, so the action runs ahead of other queued work.
      Helpers.Util.InvokeOnUIThread(action, DispatcherPriority.Send);
    }

    public static bool IsZennovik
    {
      get
      {
        return true;
      }
    }

    public static bool IsDesignTime
    {
      get
      {
        return _isDesignTime;
      }
    }
  }
}
