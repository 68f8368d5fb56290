/*
 * Base view model that mirrors the ShowToolTips preference into a bindable property and gives
 * access to the main window's view model and the application services.
 */
using System.ComponentModel;
using System.Windows;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.Service;
using static RentaZa.DAQami.Service.DeviceManager;
using RentaZa.DAQami.ViewModels.DeviceModels;
using System.Runtime.CompilerServices;

namespace RentaZa.DAQami.ViewModels
{
  public abstract class ViewModel : DAQamiViewModelBase, INotifyPropertyChanged
  {
    private bool _showToolTips;

    public ViewModel()
    {
      // At design time the preference service is never touched, so ShowToolTips stays false.
      if (!IsDesignTime)
      {
        ShowToolTips = App.Services.Preferences.ShowToolTips.Value;

        // Hook up to any changes to the preference
        PropertyChangedEventManager.AddHandler(App.Services.Preferences.ShowToolTips, OnShowToolTipsPreferenceChanged, "Value");
      }
    }

    private void OnShowToolTipsPreferenceChanged(object sender, PropertyChangedEventArgs e)
    {
      ShowToolTips = App.Services.Preferences.ShowToolTips.Value;
    }

    public MainWindowViewModel MainWindowViewModel
    {
      get
      {
        // Returns null when the main window's DataContext is not a MainWindowViewModel.
        return Application.Current.MainWindow.DataContext as MainWindowViewModel;
      }
    }

    public ServiceContainer Services
    {
      get
      {
        return App.Services;
      }
    }

    public bool ShowToolTips
    {
      get
      {
        return _showToolTips;
      }
      private set
      {
        if (value != _showToolTips)
        {
          _showToolTips = value;
          OnPropertyChanged(() => ShowToolTips);
        }
      }
    }
  }
}
