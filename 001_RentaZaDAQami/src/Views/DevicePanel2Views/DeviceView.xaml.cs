/*
 * Shows one device's channels in a RadTreeView and turns a drag from that tree into a payload of
 * its active channels. A select-all command walks the tree and adds items to the tree's selection,
 * and DeselectChannels clears it so the enclosing panel can keep channel selection on a single
 * device. Drag handlers are attached to the tree on load and removed on unload. Starting a drag
 * builds a DragPayloadViewModel and a themed drag visual from the ChannelModelDragTemplate
 * resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls;
using RentaZa.DAQami.ViewModels.ChannelModels;
using Telerik.Windows.DragDrop;
using RentaZa.DAQami.ViewModels;
using System.Windows.Threading;
using RentaZa.DAQami.Controls;

namespace RentaZa.DAQami.Views.DevicePanel2Views
{
    /// <summary>
    /// Interaction logic for DeviceView.xaml
    /// </summary>
    public partial class DeviceView : UserControl
    {
        #region Fields

        /// <summary>
        /// Created once in the constructor and only returned by SelectAllCommand, so every binding
        /// gets the same command instance.
        /// </summary>
        private ICommand _selectAllCommand;

        #endregion
        #region Construction

        public DeviceView()
        {
            this.InitializeComponent();

            // Set the ICommand properties.
            _selectAllCommand = new DelegateCommand(DoSelectAll);
        }

        #endregion
        #region Methods

        private void DoSelectAll(object args)
        {
            RadTreeView treeView = this.ChannelsTreeView;
            this.SelectAllRecursive(treeView.Items, treeView);   
        }

        public void DeselectChannels()
        {
            RadTreeView treeView = this.ChannelsTreeView;

            // Deselect all channels of the RadTreeView.
            if (treeView != null)
            {
                treeView.SelectedItems.Clear();
            }
        }

        /// <summary>
        /// Adds each item to the selection once, skipping items already selected. It descends only
        /// into expanded items whose container is a RadTreeViewItem, so children of collapsed items
        /// stay unselected. For example, a collapsed parent with two children ends up selected
        /// while its two children do not.
        /// </summary>
        private void SelectAllRecursive(ItemCollection items, RadTreeView treeView)
        {
            // Loop through all items of the items collection.
            foreach (var item in items)
            {
                // Select the item.
                if (!treeView.SelectedItems.Contains(item))
                {
                    treeView.SelectedItems.Add(item);
                }

                // Get the corresponding tree view item.
                DependencyObject container = treeView.ItemContainerGenerator.ContainerFromItem(item);
                if (container is RadTreeViewItem)
                {
                    RadTreeViewItem treeViewItem = (RadTreeViewItem)container;

                    // Recursively call the method if the tree view item is expanded.
                    if (treeViewItem.IsExpanded)
                    {
                        this.SelectAllRecursive(treeViewItem.Items, treeView);
                    }
                }
            }
        }

        #endregion
        #region Properties

        public ICommand SelectAllCommand
        {
            get
            {
                return _selectAllCommand;
            }
        }

        #endregion
        private void OnChannelsTreeViewLoaded(object sender, RoutedEventArgs e)
        {
            var treeView = (FrameworkElement)sender;

            if (treeView != null)
            {
                // Registered on load and removed on unload, so loading the tree repeatedly never
                // stacks duplicate handlers.
                DragDropManager.AddDragInitializeHandler(treeView, OnChannelDragInitialize);
                DragDropManager.AddGiveFeedbackHandler(treeView, OnGiveFeedback);
            }
        }

        private void OnChannelsTreeViewUnloaded(object sender, RoutedEventArgs e)
        {
            var treeView = (FrameworkElement)sender;
            if (treeView != null)
            {
                DragDropManager.RemoveDragInitializeHandler(treeView, OnChannelDragInitialize);
                DragDropManager.RemoveGiveFeedbackHandler(treeView, OnGiveFeedback);
            }
        }

        private void OnGiveFeedback(object sender, Telerik.Windows.DragDrop.GiveFeedbackEventArgs e)
        {
            // Turns off the default drag cursors for drags that start in this tree and marks the
            // feedback event handled.
            e.UseDefaultCursors = false;
            e.Handled = true;
        }

        private void OnChannelDragInitialize(object sender, DragInitializeEventArgs e)
        {
            RadTreeView treeView = (RadTreeView)sender;
            // ToList takes a copy of the selection, so removing inactive channels from it leaves
            // the tree's selection unchanged. Each selected item is cast to ChannelModel as the
            // loop below enumerates it.
            var channels = treeView.SelectedItems.ToList();
            var inactiveChannels = new System.Collections.Generic.List<ChannelModel>();
            foreach (ChannelModel channel in channels)
            {
                if (channel.IsActive == false)
                {
                    inactiveChannels.Add(channel);
                }
            }
            // Inactive channels are collected first and removed afterwards because a List cannot
            // be changed while a foreach is enumerating it.
            foreach (ChannelModel channel in inactiveChannels)
            {
                channels.Remove(channel);
            }
            // With three selected channels of which one is inactive, two are dragged. If none are
            // active, the drag is cancelled before any payload is built.
            if (channels.Count < 1)
            {
                e.Cancel = true;
                return;
            }
            // Channel drags offer only the Copy effect, unlike the Move effect the device panel
            // offers for device drags.
            e.AllowedEffects = DragDropEffects.Copy;

            var data = DragDropPayloadManager.GeneratePayload(null);
            var viewModel = new DragPayloadViewModel(channels, this);
            // The payload is stored under the ChannelModel type and carries the active channels
            // together with this view as the source.
            data.SetData(typeof(ChannelModel), viewModel);
            e.Data = data;

            var cc = new ContentControl();
            // The drag visual shows the same view model through the application-level
            // ChannelModelDragTemplate. The as cast leaves the template null if that resource is
            // not a DataTemplate.
            cc.ContentTemplate = Application.Current.FindResource("ChannelModelDragTemplate") as DataTemplate;
            cc.Content = viewModel;

            // The tree's Telerik theme is copied onto the drag visual so the visual is styled like
            // the tree it came from.
            var theme = Telerik.Windows.Controls.StyleManager.GetTheme(treeView);
            if (theme != null)
            {
                Telerik.Windows.Controls.StyleManager.SetTheme(cc, theme);
            }



            e.DragVisual = cc;
            // The visual sits 10 units to the right of the press point; for example, a start point
            // of (40, 12) gives an offset of (50, 12).
            e.DragVisualOffset = new Point(e.RelativeStartPoint.X + 10, e.RelativeStartPoint.Y);
            e.Handled = true;
        }

        private RadTreeViewItem GetDraggedItem(RadTreeView treeView, DragInitializeEventArgs e)
        {
            var result = VisualTreeHelper.HitTest(treeView, e.RelativeStartPoint);
            if (result != null)
            {
                return result.VisualHit.ParentOfType<RadTreeViewItem>();
            }
            return null;
        }

    }
}
