/*
 * Lets a legend of display traces accept dragged channel models, hooking drag handlers onto the
 * nearest DisplayContainer ancestor when the control loads and removing them when it unloads.
 * While a drag enters or moves, the payload is checked against the view model's CanAddTrace,
 * CanMoveTrace or CanAddTraces rules. The result sets the drop effects, the error text on the
 * payload, the container's drop overlay and an insertion marker placed from where the pointer sits
 * over the list items. On drop, the same position logic picks an index, and channels are added,
 * inserted, or moved within this display; a plain drag of one channel from another display also
 * removes it there. Leave and drop both hide the overlay and the marker.
 */
using RentaZa.DAQami.Controls;
using RentaZa.DAQami.DragDrop;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.ViewModels;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.Displays;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;
using GiveFeedbackEventArgs = Telerik.Windows.DragDrop.GiveFeedbackEventArgs;

namespace RentaZa.DAQami.Views.Displays
{
    /// <summary>
    /// Interaction logic for TracesLegend.xaml
    /// </summary>
    public partial class TracesLegend : System.Windows.Controls.UserControl, IDisplayModelSource
    {
        private readonly ChannelModelDragDropSource _dragDropSource;
        /// <summary>
        /// Taken from the container when the handlers are attached; the DropOverlay getter returns
        /// it to the drag handlers, which only run once attachment has happened.
        /// </summary>
        private FrameworkElement _dropOverlay;
        private DisplayContainer _displayContainer;
        /// <summary>
        /// Guards against registering the handlers twice, since Loaded and Unloaded can each fire
        /// more than once for the same control.
        /// </summary>
        private bool _attached;

        public TracesLegend()
        {
            InitializeComponent();
            _dragDropSource = new ChannelModelDragDropSource(this, this);
        }

        /// <summary>
        /// Gets the ViewModel for this TracesLegend instance.
        /// </summary>
        public DisplayModel ViewModel
        {
            get { return this.DataContext as DisplayModel; }
        }

        /// <summary>
        /// Attach the drag and drop events.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!_attached)
            {
                _displayContainer = ControlFinder.FindParent<DisplayContainer>(this);
                // With no DisplayContainer ancestor nothing is attached and _attached stays false,
                // so the next Loaded searches again.
                if (_displayContainer != null)
                {
                    // Handlers are registered on the container, not on this control, so they
                    // respond to drag events routed through the whole container.
                    DragDropManager.AddDragEnterHandler(_displayContainer, OnDragEnter);
                    DragDropManager.AddDragOverHandler(_displayContainer, OnDragOver);
                    DragDropManager.AddDragLeaveHandler(_displayContainer, OnDragLeave);
                    DragDropManager.AddDropHandler(_displayContainer, OnDrop);
                    DragDropManager.AddGiveFeedbackHandler(_displayContainer, OnGiveFeedback);

                    _dropOverlay = _displayContainer.DropOverlay;

                    _attached = true;
                }
            }
        }

        /// <summary>
        /// Detach the drag and drop events.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_attached)
            {
                // Removes the same five handlers; _displayContainer keeps its old value, but the
                // next Loaded looks the ancestor up again before re-registering.
                DragDropManager.RemoveDragEnterHandler(_displayContainer, OnDragEnter);
                DragDropManager.RemoveDragOverHandler(_displayContainer, OnDragOver);
                DragDropManager.RemoveDragLeaveHandler(_displayContainer, OnDragLeave);
                DragDropManager.RemoveDropHandler(_displayContainer, OnDrop);
                DragDropManager.RemoveGiveFeedbackHandler(_displayContainer, OnGiveFeedback);

                _attached = false;
            }
        }

        /// <summary>
        /// Gets the container object for the drop overlay adorners.
        /// </summary>
        FrameworkElement DropOverlay
        {
            get { return _dropOverlay; }
        }

        /// <summary>
        /// Called when an object being dragged first enters the bounds this layer.
        /// </summary>
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            OnDragOverOrEnter(sender, e);
        }

        /// <summary>
        /// Called when an object being dragged moves within the bounds this layer.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            OnDragOverOrEnter(sender, e);
        }

        /// <summary>
        /// Called when an object being dragged leaves the bounds this layer.
        /// </summary>
        private void OnDragLeave(object sender, DragEventArgs e)
        {
            // The marker and overlay are hidden for any payload; only channel payloads also get
            // their effects reset and error cleared, so no stale error shows once the drag leaves.
            TracesInsertIndicator.Visibility = Visibility.Hidden;

            DropOverlay.Visibility = Visibility.Hidden;

            if (PayloadIsChannelModel(e.Data))
            {
                var payload = DragDropPayloadManager.GetDataFromObject(e.Data, typeof(ChannelModel)) as DragPayloadViewModel;
                if (payload != null)
                {
                    e.Effects = DragDropEffects.None;
                    payload.Effects = DragDropEffects.None;
                    payload.ShowError = false;
                    payload.ErrorText = string.Empty;
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Drops data being dragged onto this layer.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            if (PayloadIsChannelModel(e.Data))
            {
                var payload = DragDropPayloadManager.GetDataFromObject(e.Data, typeof(ChannelModel)) as DragPayloadViewModel;
                if (payload != null)
                {
                    var data = payload.Data;
                    // A list payload is the multi-channel case: the channels are sorted by
                    // _traceAddComparer and appended or inserted together, with no Ctrl check and
                    // no removal from a source.
                    if (data is IList)
                    {
                        var channels = ((IList)data).Cast<ChannelModel>();
                        // The rule is checked again at drop time; if it fails, nothing is added
                        // and the event stays unhandled.
                        if (ViewModel.CanAddTraces(channels))
                        {
                            var list = channels.ToList();
                            list.Sort(_traceAddComparer);
                            // -1 means the pointer is outside the list box, so the traces are
                            // appended rather than inserted.
                            var index = GetTraceInsertIndex(e);
                            if (index == -1)
                                ViewModel.AddTraces(list);
                            else
                                ViewModel.InsertTraces(index, list);
                            e.Effects = DragDropEffects.Copy;
                            e.Handled = true;
                        }
                    }
                    else if (data is ChannelModel)
                    {
                        var channel = (ChannelModel) data;
                        // A reference comparison of the drag source with this display's
                        // DataContext separates a reorder within this legend from a drag that
                        // comes from elsewhere.
                        var sourceIsMe = (payload.DragSource == this.DataContext);
                        if (sourceIsMe)
                        {
                            if (ViewModel.CanMoveTrace(channel))
                            {
                                var index = GetTraceInsertIndex(e);
                                // The target is corrected for the dragged trace's own slot: with
                                // traces A,B,C,D, dropping B (index 1) on the left half of D gives
                                // insert index 3, and since 1 < 3 MoveTrace gets 2. Outside the
                                // list the trace goes to the last index, Count - 1.
                                if (index == -1)
                                    ViewModel.MoveTrace(ViewModel.Traces.Count - 1, channel);
                                else if (ViewModel.Traces.IndexOf(channel) < index)
                                    ViewModel.MoveTrace(index - 1, channel);
                                else
                                    ViewModel.MoveTrace(index, channel);
                                e.Effects = DragDropEffects.None;
                                e.Handled = true;
                            }
                        }
                        else
                        {
                            if (ViewModel.CanAddTrace(channel))
                            {
                                // With Ctrl held the drop is a copy and the source is left alone;
                                // otherwise it is a move, and a DisplayModel source loses the
                                // channel before it is added here.
                                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                                    e.Effects = DragDropEffects.Copy;
                                else
                                {
                                    e.Effects = DragDropEffects.Move;
                                    if (payload.DragSource is DisplayModel)
                                        ((DisplayModel) payload.DragSource).RemoveTrace(channel);
                                }

                                var index = GetTraceInsertIndex(e);
                                if (index == -1)
                                    ViewModel.AddTrace(channel);
                                else
                                    ViewModel.InsertTrace(index, channel);
                                e.Handled = true;
                            }
                        }
                    }
                }
            }
            // Runs after every drop, whether or not it was handled.
            TracesInsertIndicator.Visibility = Visibility.Hidden;

            DropOverlay.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Called to allow this layer to provide drag drop visuals.
        /// </summary>
        private void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // Turning off the default cursors and marking the event handled keeps the standard
            // drag cursor from being shown.
            e.UseDefaultCursors = false;
            e.Handled = true;
        }


        /// <summary>
        /// Gets the index to insert where the trace will be inserted for the provided drag event.
        /// </summary>
        private int GetTraceInsertIndex(DragEventArgs e)
        {
            bool left;
            return GetTraceInsertIndex(e, out left);
        }

        /// <summary>
        /// Returns -1 when the pointer is outside the list box. Otherwise it returns the index of
        /// the item under the pointer when the pointer is in that item's left half, and one past it
        /// for the right half. Over no item it returns the item count. left is true only in the
        /// first case. Example: x=30 in the third item, 100 wide, gives 2 with left true; x=70
        /// gives 3 with left false.
        /// </summary>
        private int GetTraceInsertIndex(DragEventArgs e, out bool left)
        {
            // First, check if we're inside the trace list:
            var listLocation = e.GetPosition(TracesListBox);
            if (IsInside(listLocation, TracesListBox.ActualWidth, TracesListBox.ActualHeight))
            {
                // Now, check each item in the list:
                var itemIndex = 0;
                // itemIndex counts items in the order ChildrenOfType yields them, and that count
                // is what callers use as the trace index.
                var items = TracesListBox.ChildrenOfType<ListBoxItem>();
                foreach (var item in items)
                {
                    var itemLocation = e.GetPosition(item);
                    if (IsInside(itemLocation, item.ActualWidth, item.ActualHeight))
                    {
                        // We're in this item, determine if we're in the left or right half:
                        if (itemLocation.X < (item.ActualWidth/2))
                        {
                            left = true;
                            return itemIndex;
                        }
                        left = false;
                        return itemIndex + 1;
                    }
                    itemIndex++;
                }

                // Not in any item - append:
                left = false;
                return itemIndex;
            }

            left = false;
            return -1;
        }

        /// <summary>
        /// Gets whether a point relative to an element is inside that element's bounds.
        /// </summary>
        private bool IsInside(Point p, double width, double height)
        {
            // Edges count as inside, so a point exactly at 0 or at the full width or height is
            // accepted.
            return ((p.X >= 0) && (p.X <= width) && (p.Y >= 0) && (p.Y <= height));
        }

        /// <summary>
        /// Called when an object being dragged enters or moves within the bounds this layer.
        /// </summary>
        private void OnDragOverOrEnter(object sender, DragEventArgs e)
        {
            // Payloads that are not channels are left untouched and unhandled.
            if (PayloadIsChannelModel(e.Data))
            {
                var payload = DragDropPayloadManager.GetDataFromObject(e.Data, typeof(ChannelModel)) as DragPayloadViewModel;
                if (payload != null)
                {
                    var data = payload.Data;

                    // MULTI TRACE ADD:
                    if (data is IEnumerable)
                    {
                        var channels = ((IEnumerable)data).Cast<ChannelModel>();
                        UpdateDragDrop(channels, payload, e);
                    }
                    // SINGLE TRACE:
                    else if (data is ChannelModel)
                    {
                        var channel = (ChannelModel)data;
                        UpdateDragDrop(channel, payload, e);
                    }
                }
            }
        }

        private void UpdateDragDrop(ChannelModel channelModel, DragPayloadViewModel payload, DragEventArgs e)
        {
            string errorText;
            var sourceIsMe = (payload.DragSource == this.DataContext);
            if (sourceIsMe)
            {
                // A reorder within this display shows Move. A drag from elsewhere shows Copy with
                // Ctrl held and Move otherwise, matching what OnDrop then does.
                if (ViewModel.CanMoveTrace(channelModel, out errorText))
                {
                    SetCanDrop(DragDropEffects.Move, payload, e);
                }
                else
                {
                    SetCannotDrop(errorText, payload, e);
                }
            }
            else
            {
                if (ViewModel.CanAddTrace(channelModel, out errorText))
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        SetCanDrop(DragDropEffects.Copy, payload, e);
                    }
                    else
                    {
                        SetCanDrop(DragDropEffects.Move, payload, e);
                    }
                }
                else
                {
                    SetCannotDrop(errorText, payload, e);
                }
            }
        }

        private void UpdateDragDrop(IEnumerable<ChannelModel> channelModels, DragPayloadViewModel payload, DragEventArgs e)
        {
            string errorText;
            // A single-item collection uses the single-channel rule, but the effect is Copy either
            // way, since OnDrop adds list payloads without removing them from a source.
            if (channelModels.Count() == 1)
            {
                if (ViewModel.CanAddTrace(channelModels.First(), out errorText))
                    SetCanDrop(DragDropEffects.Copy, payload, e);
                else
                    SetCannotDrop(errorText, payload, e);
            }
            else
            {
                if (ViewModel.CanAddTraces(channelModels, out errorText))
                    SetCanDrop(DragDropEffects.Copy, payload, e);
                else
                    SetCannotDrop(errorText, payload, e);
            }
        }

        private static bool PayloadIsChannelModel(object data)
        {
            // Only payloads offering the ChannelModel full type name among their formats are
            // treated as channels.
            var formats = DragDropPayloadManager.GetFormats(data, true);
            return formats.Contains(typeof(ChannelModel).FullName);
        }

        private void SetCannotDrop(string errorText, DragPayloadViewModel payload, DragEventArgs e)
        {
            // Blank or whitespace error text hides the error instead of showing an empty message.
            if (!string.IsNullOrWhiteSpace(errorText))
            {
                payload.ShowError = true;
                payload.ErrorText = errorText;
            }
            else
            {
                payload.ShowError = false;
                payload.ErrorText = string.Empty;
            }

            payload.Effects = DragDropEffects.None;
            e.Effects = DragDropEffects.None;

            e.Handled = true;

            // No drop is possible here, so the overlay and insert marker are hidden.
            DropOverlay.Visibility = Visibility.Hidden;

            TracesInsertIndicator.Visibility = Visibility.Hidden;
        }

        private void SetCanDrop(DragDropEffects effects, DragPayloadViewModel payload, DragEventArgs e)
        {
            // ShowError is cleared, but ErrorText keeps whatever it held before.
            payload.ShowError = false;
            payload.Effects = effects;
            e.Effects = effects;

            DropOverlay.Visibility = Visibility.Visible;

            e.Handled = true;

            // The marker is repositioned on every enter or over event that allows a drop.
            UpdateTraceInsertIndicator(e);
        }

        private void UpdateTraceInsertIndicator(DragEventArgs e)
        {
            bool left;
            var index = GetTraceInsertIndex(e, out left);

            if (index < 0)
            {
                TracesInsertIndicator.Visibility = Visibility.Hidden;
                return;
            }

            var items = TracesListBox.ChildrenOfType<ListBoxItem>();
            var count = items.Count();
            // An empty list gives index 0 but has no item to anchor the marker to, so the marker
            // stays hidden.
            if (count < 1)
            {
                TracesInsertIndicator.Visibility = Visibility.Hidden;
                return;
            }

            Point point;
            // With left set, the marker sits at the left edge of the item at index. When index is
            // past the last item, it sits at the last item's right edge instead.
            if (left)
            {
                if (index >= count)
                {
                    var item = items.ElementAt(count - 1);
                    point = item.TranslatePoint(new Point(item.ActualWidth, 0), TracesListBox);
                }
                else
                {
                    var item = items.ElementAt(index);
                    point = item.TranslatePoint(new Point(0, 0), TracesListBox);
                }
            }
            else
            {
                // Otherwise the marker sits at the right edge of the item before index. Example:
                // with three items and the pointer below them, the index is 3 and the marker goes
                // at item 2's right edge. Index 0 falls back to the first item's left edge.
                if (index > 0)
                {
                    var item = items.ElementAt(index - 1);
                    point = item.TranslatePoint(new Point(item.ActualWidth, 0), TracesListBox);
                }
                else
                {
                    var item = items.ElementAt(0);
                    point = item.TranslatePoint(new Point(0, 0), TracesListBox);
                }
            }

            // The marker is centred on the point by shifting it left by half its width, and its
            // top lines up with the item's top.
            TracesInsertIndicator.Margin = new Thickness(point.X - (TracesInsertIndicator.Width/2), point.Y, 0, 0);
            TracesInsertIndicator.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// Closes pop-up when traces color is changed.
        /// </summary>
        private void OnTraceColorComboboxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that removed nothing, meaning no color was selected before, leaves the menu
            // open.
            if (e.RemovedItems.Count == 0)
                return;

            // The combo box is expected to sit inside a ContextMenu, which is closed once a color
            // actually changes.
            var parent = ControlFinder.FindParent<ContextMenu>((FrameworkElement)sender);
            parent.IsOpen = false;
        }

        /// <summary>
        /// Shared by all instances; it orders multi-channel drops in OnDrop before they are added
        /// or inserted.
        /// </summary>
        private static readonly ChannelModelComparer _traceAddComparer = new ChannelModelComparer(true);
    }
}
