/*
 * Base for the application's view models, built on Telerik's ViewModelBase. It adds caller-name
 * property notification, a UI-thread dispatch helper, access to the shared event aggregator and a
 * cached design-mode flag.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Hal.UL;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.Views;
using Telerik.Windows.Controls;
using System.Windows.Threading;

namespace RentaZa.DAQami.ViewModels
{
  public class DAQamiViewModelBase : ViewModelBase
  {
    /// <summary>
    /// Evaluated once, when the class is first used, from a throwaway DependencyObject, so every
    /// instance shares the same answer.
    /// </summary>
    private static readonly bool _isDesignTime = DesignerProperties.GetIsInDesignMode(new DependencyObject());

    /// <summary>
    /// CallerMemberName lets a property setter call OnPropertyChanged() with no argument and still
    /// report its own name.
    /// </summary>
    protected override void OnPropertyChanged([CallerMemberName]string propertyName = "")
    {
      base.OnPropertyChanged(propertyName);
    }

    public static void InvokeOnUIThread(Action action)
    {
      // Runs the action at Send, the highest dispatcher priority.
      Helpers.Util.InvokeOnUIThread(action, DispatcherPriority.Send);
    }

    /// <summary>
    /// The application's event aggregator; every view model gets the same events from it.
    /// </summary>
    protected CompositeEventAggregator CompositeEventAggregator
    {
      get { return CompositeEventAggregator.Instance; }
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
