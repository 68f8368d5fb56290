/*
 * Hosts the configured-device list and lets the user add a device by dragging a DeviceInfoModel
 * onto the panel. Drag handlers are attached through Telerik's DragDropManager when the panel
 * loads and removed when it unloads. Drag enter and drag over set the effect and show or hide the
 * InsertionIndicator, drag leave hides it, and drop runs the device's configure step. Selection
 * changes that bubble up from the device list and from each device's channel tree are kept in
 * step.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.DragDrop.Behaviors;
using Telerik.Windows.DragDrop;
using RentaZa.DAQami.ViewModels;
using Telerik.Windows.Controls;
using RentaZa.DAQami.Controls;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.ViewModels.DeviceInfoModels;

namespace RentaZa.DAQami.Views.DevicePanel2Views
{
    /// <summary>
    /// Interaction logic for DevicePanel2.xaml
    /// </summary>
    public partial class DevicePanel2 : UserControl
    {
        #region Construction

        public DevicePanel2()
        {
            this.InitializeComponent();
        }

        #endregion
        #region Properties

        private DevicePanelViewModel ViewModel
        {
            get
            {
                return this.DataContext as DevicePanelViewModel;
            }
        }
        
        #endregion
        private void OnDevicePanelLoaded(object sender, RoutedEventArgs e)
        {
            var panel = (FrameworkElement)sender;

            // The true argument lets these handlers run even for drag events that a child element
            // has already marked handled.
            DragDropManager.AddDragEnterHandler(panel, this.OnDragEnter, true);
            DragDropManager.AddDragOverHandler(panel, this.OnDragOver, true);
            DragDropManager.AddDragLeaveHandler(panel, this.OnDragLeave, true);

            DragDropManager.AddDropHandler(panel, this.OnDrop);
        }

        /// <summary>
        /// Removes exactly the handlers added on load, so a panel that is unloaded and then loaded
        /// again does not collect duplicate handlers.
        /// </summary>
        private void OnDevicePanelUnloaded(object sender, RoutedEventArgs e)
        {
            var panel = (FrameworkElement)sender;

            DragDropManager.RemoveDragEnterHandler(panel, this.OnDragEnter);
            DragDropManager.RemoveDragOverHandler(panel, this.OnDragOver);
            DragDropManager.RemoveDragLeaveHandler(panel, this.OnDragLeave);

            DragDropManager.RemoveDropHandler(panel, this.OnDrop);
        }

        private async void OnDrop(object sender, Telerik.Windows.DragDrop.DragEventArgs e)
        {
            // Only payloads that advertise the DeviceInfoModel format are acted on. Any other drop
            // only hides the indicator.
            if (PayloadIsDeviceInfoModel(e.Data))
            {
                var deviceInfoModel =
                    (DeviceInfoModel)
                    DragDropPayloadManager.GetDataFromObject(e.Data, typeof(DeviceInfoModel));

                //@ The following line is a temporary workaround for Telerik's bug.
                this.InsertionIndicator.Visibility = Visibility.Collapsed;

                // Configuration is awaited only when the device's command allows it, but the drop
                // is marked handled either way.
                if (deviceInfoModel.ConfigureDeviceCommand.CanExecute(null) == true)
                {
                    await deviceInfoModel.ConfigureDevice();
                }
                e.Handled = true;
            }

            //@ The following line is a temporary workaround for Telerik's bug.
            this.InsertionIndicator.Visibility = Visibility.Collapsed;
        }

        private void OnDragLeave(object sender, Telerik.Windows.DragDrop.DragEventArgs e)
        {
            this.InsertionIndicator.Visibility = System.Windows.Visibility.Collapsed;    
        }

        private void OnDragOver(object sender, Telerik.Windows.DragDrop.DragEventArgs e)
        {
            e.Handled = this.UpdateDragEffectsAndIndicators(e);
        }

        private void OnDragEnter(object sender, Telerik.Windows.DragDrop.DragEventArgs e)
        {
            e.Handled = this.UpdateDragEffectsAndIndicators(e);
        }

        /// <summary>
        /// Returns whether the payload is a device, and both callers use that value as the Handled
        /// flag. A device drag offers the Move effect and shows the indicator; anything else hides
        /// it.
        /// </summary>
        private bool UpdateDragEffectsAndIndicators(Telerik.Windows.DragDrop.DragEventArgs e)
        {
            if (PayloadIsDeviceInfoModel(e.Data))
            {
                e.Effects = DragDropEffects.Move;
                this.InsertionIndicator.Visibility = Visibility.Visible;
                return true;
            }
            else
            {
                this.InsertionIndicator.Visibility = Visibility.Collapsed;
                return false;
            }
        }

        private static bool PayloadIsDeviceInfoModel(object data)
        {
            // The check is a string match for DeviceInfoModel's full type name among the payload's
            // formats, so the payload data itself is not read here.
            string[] formats = DragDropPayloadManager.GetFormats(data, true);
            return formats.Contains(typeof(DeviceInfoModel).FullName);
        }

        /// <summary>
        /// Scrolls the device list by the raw wheel delta instead of relying on the list's own
        /// wheel handling. Marking the event handled stops the wheel from also scrolling anything
        /// else.
        /// </summary>
        private void OnDeviceListPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = ((ListBox) sender).FindChildByType<ScrollViewer>();
            // Delta is positive when the wheel turns away from the user, so subtracting it scrolls
            // up. For example, an offset of 300 with a Delta of 120 becomes 180.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        private void OnConfiguredDeviceListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, so this handler also receives changes from the
            // channel trees inside each DeviceView; OriginalSource tells the two kinds apart.
            if (e.OriginalSource == ConfiguredDeviceList)
            {
                if (e.AddedItems != null && e.AddedItems.Count > 0)
                {
                    // Only the first added item counts. Every DeviceView whose device is not that
                    // item has its channel selection cleared, so channels stay selected only in
                    // the newly selected device.
                    foreach (DeviceView dv in ConfiguredDeviceList.ChildrenOfType<DeviceView>())
                    {
                        if ((dv.DataContext != e.AddedItems[0]))
                        {
                            dv.DeselectChannels();
                        }
                    }
                }
            }
            else if (e.OriginalSource is FrameworkElement)
            {
                if (e.AddedItems != null && e.AddedItems.Count > 0)
                {
                    FrameworkElement fe = (FrameworkElement)e.OriginalSource;
                    // A channel selection inside a device's tree walks up to the enclosing
                    // DeviceView and selects that view's DataContext in the device list.
                    if (fe.Name == "ChannelsTreeView")
                    {
                        DeviceView dv = ControlFinder.FindParent<DeviceView>(fe);
                        // Changing SelectedItem raises this handler again with
                        // ConfiguredDeviceList as the source, and that pass clears the channel
                        // selections in the other devices.
                        ConfiguredDeviceList.SelectedItem = dv.DataContext;                            
                    }
                }
            }
        }
    }
}
