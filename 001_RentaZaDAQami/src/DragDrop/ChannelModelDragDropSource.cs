using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.ViewModels;
using RentaZa.DAQami.ViewModels.ChannelModels;
using static RentaZa.DAQami.ViewModels.Displays.ScalarViewDisplayModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using Telerik.Windows.DragDrop.Behaviors;

namespace RentaZa.DAQami.DragDrop
{
    public class ChannelModelDragDropSource : IDisposable
    {
        readonly FrameworkElement _element;
        bool _attached;
        IDisplayModelSource _displayModelSource;

        public ChannelModelDragDropSource(FrameworkElement element, IDisplayModelSource view)
        {
            _displayModelSource = view;
            _element = element;

            // An element that is already loaded gets no Loaded event for its current load, so
            // attach here.
            if (element.IsLoaded)
                Attach();

            // Weak subscriptions keep the element from holding this source alive. Loaded can fire
            // again after Unloaded, so the handler is re-attached each time the element returns to
            // the tree.
            WeakEventManager<FrameworkElement, RoutedEventArgs>.AddHandler(element, "Loaded", OnElementLoaded);
            WeakEventManager<FrameworkElement, RoutedEventArgs>.AddHandler(element, "Unloaded", OnElementUnloaded);
        }

        ~ChannelModelDragDropSource()
        {
            Dispose(false);
        }

        void Attach()
        {
            // The flag keeps repeated Loaded events from adding the handler twice.
            if (!_attached)
            {
                DragDropManager.AddDragInitializeHandler(_element, OnDragInitialize);
                _attached = true;
            }
        }

        void Detach()
        {
            if (_attached)
            {
                DragDropManager.RemoveDragInitializeHandler(_element, OnDragInitialize);
                _attached = false;
            }
        }

        void OnElementLoaded(object sender, RoutedEventArgs e)
        {
            Attach();
        }

        void OnElementUnloaded(object sender, RoutedEventArgs e)
        {
            Detach();
        }

        void OnDragInitialize(object sender, DragInitializeEventArgs e)
        {
            // OriginalSource must be a FrameworkElement; the cast throws otherwise.
            var item = (FrameworkElement)e.OriginalSource;

            e.AllowedEffects = DragDropEffects.Copy | DragDropEffects.Move;
            IDragPayload payload = DragDropPayloadManager.GeneratePayload(null);

            // get the channel model either directly or as the target of 
            // a scalar display channel model
            ChannelModel channelModel;

            // Any other DataContext cancels the drag, so no payload or visual is built.
            if (item.DataContext is ChannelModel)
                channelModel = (ChannelModel)item.DataContext;
            else if (item.DataContext is ScalarChannelModel)
                channelModel = (ChannelModel)((ScalarChannelModel)item.DataContext).ChannelModel;
            else
            {
                e.Cancel = true;
                return;
            }

            // built the payload including the displayModel for this source
            var dragPayloadViewModel = new DragPayloadViewModel(channelModel, _displayModelSource.ViewModel);

            // package up all the info we're bringing with this source into a format
            // that the managed drag-drop management code understands
            payload.SetData(typeof(ChannelModel), dragPayloadViewModel);

            e.Data = payload;

            // make the visual that will "follow" the cursor as a visual cue to the user
            // that the cursor is doing a drag-drop operation
            var visual = new ContentControl
            {
                ContentTemplate = Application.Current.FindResource("ChannelModelDragTemplate2") as DataTemplate,
                Content = dragPayloadViewModel
            };

            // We need theme passed either to the drag visual or to some its parent container. 
            // The child visual tree will inherit the theme since it is physically attached 
            // to parent visual tree. For ex: FiberedElement, UserControl are elements outside the 
            // theme's scope. Attaching the RadDragAndDropManager to some other element does not 
            // affect the theming of the draggedOverlay.
            Theme theme = StyleManager.GetTheme(item);

            // Without a theme the preview keeps the default style.
            if (!(theme is null))
            {
                StyleManager.SetTheme(visual, theme);
            }

            e.DragVisual = visual;
            // The preview sits 10 px to the right of the point where the drag started, e.g. a
            // start of (4, 7) gives (14, 7).
            e.DragVisualOffset = new Point(e.RelativeStartPoint.X + 10, e.RelativeStartPoint.Y);
            e.Handled = true;
        }

        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Both the finalizer and Dispose post Detach to the UI thread, so the handler stays until
        /// the dispatcher runs it.
        /// </summary>
        void Dispose(bool disposing)
        {
            // we use the dispatcher to make sure we get detached on UI thread and
            // no events get missed
            Util.BeginInvokeOnUIThread(() => Detach(), DispatcherPriority.Normal);
        }

        #endregion IDisposable members
    }
}
