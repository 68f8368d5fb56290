  /*
   * Display model whose traces are meant to be output channels only. It offers an edit-and-remove
   * context menu and a remove-channel command, hides the cursor and zoom controls, and opens its
   * own settings dialog. Before a drop, CanAddTraces and CanAddTrace check on the UI thread that
   * acquisition is idle, that no channel is a digital port or a non-output, and that something new
   * would be added. The insert overrides filter again, and a Direction listener on each trace
   * removes it once it stops being an output.
   */
  using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using MelvaVik;
using RentaZa.DAQami.Hal.Enums;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.Displays.Settings;
using RentaZa.DAQami.ViewModels.Displays.Zoom;
using RentaZa.DAQami.ViewModels.MenuItems;
using RentaZa.DAQami.Views.Displays.Settings;
using Telerik.Windows.Controls;

namespace RentaZa.DAQami.ViewModels.Displays
{
  public class OutputDisplayModel : DisplayModel
  {
    #region Constructors/Destructor

    public OutputDisplayModel()
    {
      Init();
    }

    public OutputDisplayModel(DeserializationResult properties)
      : base(properties)
    {
      Init();
    }

    #endregion Constructors/Destructor

    #region Methods

    /// <summary>
    /// Shared by both constructors. It builds the command and a two-item context menu: one item
    /// edits the display through ShowSettingsCommand, and the other reuses the base class's
    /// RemoveDisplayMenuItem.
    /// </summary>
    private void Init()
    {
      _removeChannelCommand = new DelegateCommand(DoRemoveChannelCommand);

      _contextMenu = new List<MenuItemViewModel>();
      ContextMenu.Add(new CommandMenuItemViewModel(LocalizedMenuItems.EditDisplay, ShowSettingsCommand));
      ContextMenu.Add(RemoveDisplayMenuItem);
    }

    /// <summary>
    /// A null parameter, or one that is not a ChannelModel, does nothing.
    /// </summary>
    private void DoRemoveChannelCommand(object obj)
    {
      var channelModel = obj as ChannelModel;
      if (channelModel != null)
      {
        RemoveTrace(channelModel);
      }
    }

    protected override void DoShowSettings(object parameter)
    {
      var model = new OutputDisplaySettingsViewModel(this);
      // The settings view model receives this display, and the main window's DataContext is passed
      // to the dialog manager.
      DialogManager.ShowDialog<OutputDisplaySettings>(Application.Current.MainWindow.DataContext, model);
    }

    #endregion Methods

    #region Members

    private DelegateCommand _removeChannelCommand;
    private IList<MenuItemViewModel> _contextMenu;

    #endregion Members

    #region Properties

    public override IList<MenuItemViewModel> ContextMenu
    {
      get { return _contextMenu; }
    }

    /// <summary>
    /// Fixed minimum container size of 200 by 150.
    /// </summary>
    public override double MinContainerWidth
    {
      get { return 200; }
    }

    public override double MinContainerHeight
    {
      get { return 150; }
    }

    public override DisplayType DisplayType
    {
      get { return DisplayTypes.Output; }
    }

    public override bool ShowCursorButtons
    {
      get { return false; }
    }

    public override bool ShowZoomButtons
    {
      get { return false; }
    }

    public override ZoomLevelViewModel ZoomLevelVm
    {
      get { return null; }
    }

    public ICommand RemoveChannelCommand
    {
      get { return _removeChannelCommand; }
    }

    #endregion Properties

    /// <summary>
    /// The checks run as a lambda at Send priority, so errorTextInternal carries the message out,
    /// because an out parameter cannot be assigned inside a lambda. The first failing check decides
    /// the message, so a set holding a digital port and an input channel reports the digital-port
    /// error.
    /// </summary>
    public override bool CanAddTraces(IEnumerable<ChannelModel> channels, out string errorText)
    {
      var errorTextInternal = string.Empty;

      var result = Util.InvokeOnUIThread(() =>
      {
        //if DAQ is running
        if (App.Services.AcquisitionDataService.State != Service.ScanStatus.Idle)
        {
          errorTextInternal = LocalizedErrorMessages.Error_CannotAddOrMoveChannelsDuringAcquisition;
          return false;
        }

        //if selected channels/cpost have dio channels or invalid direction for output display.
        if (channels.Any(channel => channel is DigitalPortModel))
        {
          errorTextInternal = LocalizedErrorMessages.Error_CannotAddDigitalPortsToOutputDisplay;
          return false;
        }
        if (channels.Any(channel => channel.Direction != IODirection.Output))
        {
          errorTextInternal = LocalizedErrorMessages.Error_CannotAddInputChannelsToOutputDisplay;
          return false;
        }

        //if drop channel/cpost to a display which already contains all it's channels
        bool hasValidChannels = false;
        // Passes as soon as one channel is not already a trace, so dropping A and B onto a display
        // holding A is allowed. An empty channel set never sets the flag and gets the
        // drop-all-channels error.
        foreach (var channelModel in channels)
        {
          if (Traces.FirstOrDefault(cm => cm == channelModel) == null)
          {
            hasValidChannels = true;
            break;
          }
        }
        if (!hasValidChannels)
        {
          errorTextInternal = LocalizedErrorMessages.Error_DropAllChannelsInDisplay;
          return false;
        }
        
        errorTextInternal = string.Empty;
        return true;

      }, DispatcherPriority.Send);

      errorText = errorTextInternal;
      return result;
    }

    /// <summary>
    /// Single-channel form of CanAddTraces, with the same check order, but duplicates are found
    /// with Traces.Contains and a different error message.
    /// </summary>
    public override bool CanAddTrace(ChannelModel channel, out string errorText)
    {
      var errorTextInternal = string.Empty;

      var result = Util.InvokeOnUIThread(() =>
      {
        //if DAQ is running
        if (App.Services.AcquisitionDataService.State != Service.ScanStatus.Idle)
        {
          errorTextInternal = LocalizedErrorMessages.Error_CannotAddOrMoveChannelsDuringAcquisition;
          return false;
        }

        //if selected channels/cpost have dio channels or invalid direction for output display.
        if (channel is DigitalPortModel)
        {
          errorTextInternal = LocalizedErrorMessages.Error_CannotAddDigitalPortsToOutputDisplay;
          return false;
        }
        if (channel.Direction != IODirection.Output)
        {
          errorTextInternal = LocalizedErrorMessages.Error_CannotAddInputChannelsToOutputDisplay;
          return false;
        }

        //if drop channel(s) to a display which already contains all it's channel(s)
        if (Traces.Count == 0)
        {
          errorTextInternal = string.Empty;
          return true;
        }
        if (Traces.Contains(channel))
        {
          errorTextInternal = LocalizedErrorMessages.Error_DropChannelInDisplay;
          return false;
        }

        errorTextInternal = string.Empty;
        return true;

      }, DispatcherPriority.Send);

      errorText = errorTextInternal;
      return result;
    }

    public override void InsertTraces(int index, IEnumerable<ChannelModel> traces)
    {
      // Channels whose Direction is not Output are dropped silently instead of failing, so the
      // others are still inserted at the index.
      base.InsertTraces(index, traces.Where(channel => channel.Direction == IODirection.Output));
    }

    public override void InsertTrace(int index, ChannelModel cm)
    {
      // This test uses the IOutputChannelModel type, not the Direction property, and any other
      // channel is ignored without an error.
      if (cm is IOutputChannelModel)
      {
        base.InsertTrace(index, cm);
      }
    }

    protected override void SubscribeChannelEvents(ChannelModel cm)
    {
      base.SubscribeChannelEvents(cm);
      // Subscribes through the weak PropertyChangedEventManager to the Direction property only.
      // UnsubscribeChannelEvents removes the same handler.
      PropertyChangedEventManager.AddHandler(cm, OnChannelIODirectionChanged, "Direction");
    }

    protected override void UnsubscribeChannelEvents(ChannelModel cm)
    {
      base.UnsubscribeChannelEvents(cm);
      PropertyChangedEventManager.RemoveHandler(cm, OnChannelIODirectionChanged, "Direction");
    }

    /// <summary>
    /// Casts the sender to ChannelModel. When a trace's direction changes to anything but Output,
    /// the trace is removed, which keeps the display holding only outputs after insertion.
    /// </summary>
    private void OnChannelIODirectionChanged(object sender, PropertyChangedEventArgs e)
    {
      var cm = (ChannelModel)sender;
      if (cm.Direction != IODirection.Output)
      {
        RemoveTrace(cm);
      }
    }
  }
}
