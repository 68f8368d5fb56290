// Stand-in for Telerik.Windows.DragDrop.DragDropManager (Telerik UI for WPF), built on WPF's own
// drag and drop (System.Windows.DragDrop):
// - drop-target handlers (enter, over, leave, drop and their Preview forms) and the source's
//   give-feedback and query-continue handlers are WPF's routed drag events seen through the
//   Telerik event-args types; adding a drop-target handler also sets AllowDrop on the element;
// - an element with a DragInitialize handler becomes a drag source: when the left button is
//   pressed on it (not on a scroll bar; for a list, on one of its items) and the mouse moves past
//   the system drag distance, DragInitialize is raised on the pressed element and bubbles up; if a
//   handler supplies Data (and does not Cancel), WPF's DoDragDrop runs with that data, the drag
//   visual follows the mouse, and DragDropCompleted is raised on the pressed element afterwards.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Telerik.Windows.DragDrop
{
    /// <summary>
    /// Unlike Telerik UI for WPF, where an element must also have DragDropManager.AllowDrag set to
    /// true before it can start a drag, this stub makes any element that gets a DragInitialize
    /// handler a drag source; it also runs every drag through WPF's own DoDragDrop. Drag state is
    /// kept in static fields, so only one drag runs at a time.
    /// </summary>
    public static class DragDropManager
    {
        public static readonly RoutedEvent DragInitializeEvent = EventManager.RegisterRoutedEvent(
            "DragInitialize", RoutingStrategy.Bubble, typeof(DragInitializeEventHandler), typeof(DragDropManager));

        public static readonly RoutedEvent DragDropCompletedEvent = EventManager.RegisterRoutedEvent(
            "DragDropCompleted", RoutingStrategy.Bubble, typeof(DragDropCompletedEventHandler), typeof(DragDropManager));

        private sealed class HandlerEntry
        {
            internal RoutedEvent Event;
            internal Delegate Handler;
            internal Delegate Wrapper;
        }

        /// <summary>
        /// The WPF handlers made for each Telerik-style handler, so Remove can find them again.
        /// </summary>
        private static readonly ConditionalWeakTable<DependencyObject, List<HandlerEntry>> _wrappers =
            new ConditionalWeakTable<DependencyObject, List<HandlerEntry>>();

        /// <summary>
        /// Elements that already listen to the mouse as drag sources.
        /// </summary>
        private static readonly ConditionalWeakTable<UIElement, object> _sources = new ConditionalWeakTable<UIElement, object>();

        private static FrameworkElement _pressedElement;
        private static Point _pressedPoint;
        private static bool _isDragging;

        #region drag source: initialize, completed, feedback, query continue

        public static void AddDragInitializeHandler(DependencyObject element, DragInitializeEventHandler handler)
        {
            AddDragInitializeHandler(element, handler, false);
        }

        public static void AddDragInitializeHandler(DependencyObject element, DragInitializeEventHandler handler, bool handledEventsToo)
        {
            AddRouted(element, DragInitializeEvent, handler, handledEventsToo);
            // Registering the DragInitialize handler is the only step that turns the element into
            // a drag source here; no AllowDrag flag is read or needed, which is unlike Telerik UI
            // for WPF, where AllowDrag must also be true.
            ListenAsDragSource(element as UIElement);
        }

        public static void RemoveDragInitializeHandler(DependencyObject element, DragInitializeEventHandler handler)
        {
            RemoveRouted(element, DragInitializeEvent, handler);
        }

        public static void AddDragDropCompletedHandler(DependencyObject element, DragDropCompletedEventHandler handler)
        {
            AddRouted(element, DragDropCompletedEvent, handler, false);
        }

        public static void RemoveDragDropCompletedHandler(DependencyObject element, DragDropCompletedEventHandler handler)
        {
            RemoveRouted(element, DragDropCompletedEvent, handler);
        }

        public static void AddGiveFeedbackHandler(DependencyObject element, GiveFeedbackEventHandler handler)
        {
            System.Windows.GiveFeedbackEventHandler wrapper = (s, e) => handler(s, new GiveFeedbackEventArgs(e));
            AddWrapped(element, System.Windows.DragDrop.GiveFeedbackEvent, handler, wrapper, false);
        }

        public static void RemoveGiveFeedbackHandler(DependencyObject element, GiveFeedbackEventHandler handler)
        {
            RemoveWrapped(element, System.Windows.DragDrop.GiveFeedbackEvent, handler);
        }

        public static void AddQueryContinueDragHandler(DependencyObject element, QueryContinueDragEventHandler handler)
        {
            System.Windows.QueryContinueDragEventHandler wrapper = (s, e) => handler(s, new QueryContinueDragEventArgs(e));
            AddWrapped(element, System.Windows.DragDrop.QueryContinueDragEvent, handler, wrapper, false);
        }

        public static void RemoveQueryContinueDragHandler(DependencyObject element, QueryContinueDragEventHandler handler)
        {
            RemoveWrapped(element, System.Windows.DragDrop.QueryContinueDragEvent, handler);
        }

        #endregion

        #region drop target: enter, over, leave, drop (and Preview forms)

        public static void AddDragEnterHandler(DependencyObject element, DragEventHandler handler)
        {
            AddDragEnterHandler(element, handler, false);
        }

        public static void AddDragEnterHandler(DependencyObject element, DragEventHandler handler, bool handledEventsToo)
        {
            AddTargetHandler(element, System.Windows.DragDrop.DragEnterEvent, handler, handledEventsToo);
        }

        public static void RemoveDragEnterHandler(DependencyObject element, DragEventHandler handler)
        {
            RemoveWrapped(element, System.Windows.DragDrop.DragEnterEvent, handler);
        }

        public static void AddDragOverHandler(DependencyObject element, DragEventHandler handler)
        {
            AddDragOverHandler(element, handler, false);
        }

        public static void AddDragOverHandler(DependencyObject element, DragEventHandler handler, bool handledEventsToo)
        {
            AddTargetHandler(element, System.Windows.DragDrop.DragOverEvent, handler, handledEventsToo);
        }

        public static void RemoveDragOverHandler(DependencyObject element, DragEventHandler handler)
        {
            RemoveWrapped(element, System.Windows.DragDrop.DragOverEvent, handler);
        }

        public static void AddDragLeaveHandler(DependencyObject element, DragEventHandler handler)
        {
            AddDragLeaveHandler(element, handler, false);
        }

        public static void AddDragLeaveHandler(DependencyObject element, DragEventHandler handler, bool handledEventsToo)
        {
            AddTargetHandler(element, System.Windows.DragDrop.DragLeaveEvent, handler, handledEventsToo);
        }

        public static void RemoveDragLeaveHandler(DependencyObject element, DragEventHandler handler)
        {
            RemoveWrapped(element, System.Windows.DragDrop.DragLeaveEvent, handler);
        }

        public static void AddDropHandler(DependencyObject element, DragEventHandler handler)
        {
            AddTargetHandler(element, System.Windows.DragDrop.DropEvent, handler, false);
        }

        public static void RemoveDropHandler(DependencyObject element, DragEventHandler handler)
        {
            RemoveWrapped(element, System.Windows.DragDrop.DropEvent, handler);
        }

        public static void AddPreviewDragEnterHandler(DependencyObject element, DragEventHandler handler)
        {
            AddTargetHandler(element, System.Windows.DragDrop.PreviewDragEnterEvent, handler, false);
        }

        public static void RemovePreviewDragEnterHandler(DependencyObject element, DragEventHandler handler)
        {
            RemoveWrapped(element, System.Windows.DragDrop.PreviewDragEnterEvent, handler);
        }

        public static void AddPreviewDragOverHandler(DependencyObject element, DragEventHandler handler)
        {
            AddTargetHandler(element, System.Windows.DragDrop.PreviewDragOverEvent, handler, false);
        }

        public static void RemovePreviewDragOverHandler(DependencyObject element, DragEventHandler handler)
        {
            RemoveWrapped(element, System.Windows.DragDrop.PreviewDragOverEvent, handler);
        }

        public static void AddPreviewDragLeaveHandler(DependencyObject element, DragEventHandler handler)
        {
            AddTargetHandler(element, System.Windows.DragDrop.PreviewDragLeaveEvent, handler, false);
        }

        public static void RemovePreviewDragLeaveHandler(DependencyObject element, DragEventHandler handler)
        {
            RemoveWrapped(element, System.Windows.DragDrop.PreviewDragLeaveEvent, handler);
        }

        public static void AddPreviewDropHandler(DependencyObject element, DragEventHandler handler)
        {
            AddTargetHandler(element, System.Windows.DragDrop.PreviewDropEvent, handler, false);
        }

        public static void RemovePreviewDropHandler(DependencyObject element, DragEventHandler handler)
        {
            RemoveWrapped(element, System.Windows.DragDrop.PreviewDropEvent, handler);
        }

        private static void AddTargetHandler(DependencyObject element, RoutedEvent routedEvent, DragEventHandler handler, bool handledEventsToo)
        {
            UIElement uiElement = element as UIElement;
            if (uiElement != null)
            {
                // Adding any drop-target handler, Preview forms included, switches AllowDrop on in
                // this stub; with Telerik UI for WPF the caller sets AllowDrop on the target
                // element.
                uiElement.AllowDrop = true;
            }

            System.Windows.DragEventHandler wrapper = (s, e) => handler(s, new DragEventArgs(e));
            AddWrapped(element, routedEvent, handler, wrapper, handledEventsToo);
        }

        #endregion

        #region handler bookkeeping

        private static void AddWrapped(DependencyObject element, RoutedEvent routedEvent, Delegate handler, Delegate wrapper, bool handledEventsToo)
        {
            List<HandlerEntry> entries = _wrappers.GetOrCreateValue(element);
            entries.Add(new HandlerEntry { Event = routedEvent, Handler = handler, Wrapper = wrapper });
            AddRouted(element, routedEvent, wrapper, handledEventsToo);
        }

        private static void RemoveWrapped(DependencyObject element, RoutedEvent routedEvent, Delegate handler)
        {
            List<HandlerEntry> entries;
            if (element == null || !_wrappers.TryGetValue(element, out entries))
            {
                return;
            }

            int index = entries.FindIndex(entry => entry.Event == routedEvent && Equals(entry.Handler, handler));
            if (index < 0)
            {
                return;
            }

            RemoveRouted(element, routedEvent, entries[index].Wrapper);
            entries.RemoveAt(index);
        }

        private static void AddRouted(DependencyObject element, RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
        {
            UIElement uiElement = element as UIElement;
            if (uiElement != null)
            {
                uiElement.AddHandler(routedEvent, handler, handledEventsToo);
                return;
            }

            ContentElement contentElement = element as ContentElement;
            if (contentElement != null)
            {
                contentElement.AddHandler(routedEvent, handler, handledEventsToo);
                return;
            }

            throw new ArgumentException("Drag and drop handlers need a UIElement or ContentElement.", "element");
        }

        private static void RemoveRouted(DependencyObject element, RoutedEvent routedEvent, Delegate handler)
        {
            UIElement uiElement = element as UIElement;
            if (uiElement != null)
            {
                uiElement.RemoveHandler(routedEvent, handler);
                return;
            }

            ContentElement contentElement = element as ContentElement;
            if (contentElement != null)
            {
                contentElement.RemoveHandler(routedEvent, handler);
            }
        }

        #endregion

        #region starting a drag

        private static void ListenAsDragSource(UIElement element)
        {
            object unused;
            if (element == null || _sources.TryGetValue(element, out unused))
            {
                return;
            }

            _sources.Add(element, null);
            element.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(OnSourcePreviewMouseLeftButtonDown), true);
            element.AddHandler(UIElement.PreviewMouseMoveEvent, new MouseEventHandler(OnSourcePreviewMouseMove), true);
            element.AddHandler(UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(OnSourcePreviewMouseLeftButtonUp), true);
        }

        private static void OnSourcePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_isDragging)
            {
                return;
            }

            FrameworkElement pressed = FindFrameworkElement(e.OriginalSource as DependencyObject);
            if (pressed == null || !CanStartFrom((DependencyObject)sender, pressed))
            {
                return;
            }

            _pressedElement = pressed;
            _pressedPoint = e.GetPosition(pressed);
        }

        private static void OnSourcePreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _pressedElement = null;
        }

        private static void OnSourcePreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_isDragging || _pressedElement == null)
            {
                return;
            }

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                _pressedElement = null;
                return;
            }

            Vector moved = e.GetPosition(_pressedElement) - _pressedPoint;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            FrameworkElement pressed = _pressedElement;
            _pressedElement = null;
            StartDrag(pressed, _pressedPoint);
        }

        /// <summary>
        /// A drag does not start from a scroll bar or thumb, and a list (or tree) only drags from
        /// its items.
        /// </summary>
        private static bool CanStartFrom(DependencyObject source, FrameworkElement pressed)
        {
            for (DependencyObject current = pressed; current != null && current != source; current = GetParent(current))
            {
                if (current is ScrollBar || current is Thumb)
                {
                    return false;
                }
            }

            ItemsControl itemsControl = source as ItemsControl;
            if (itemsControl != null)
            {
                return ItemsControl.ContainerFromElement(itemsControl, pressed) != null;
            }

            return true;
        }

        private static void StartDrag(FrameworkElement pressed, Point pressedPoint)
        {
            DragInitializeEventArgs args = new DragInitializeEventArgs(DragInitializeEvent, pressed, pressedPoint);
            pressed.RaiseEvent(args);
            if (args.Cancel || args.Data == null)
            {
                return;
            }

            object data;
            DragPayload payload = args.Data as DragPayload;
            if (payload != null)
            {
                data = payload.DataObject;
            }
            else if (args.Data is IDataObject)
            {
                data = args.Data;
            }
            else
            {
                data = new DataObject(args.Data);
            }

            DragVisualHost host = null;
            UIElement visual = args.DragVisual as UIElement;
            if (visual != null && VisualTreeHelper.GetParent(visual) == null && LogicalTreeHelper.GetParent(visual) == null)
            {
                host = new DragVisualHost(visual, args.VisualOffsetFromMouse);
            }

            System.Windows.GiveFeedbackEventHandler follow = (s, e) => host.Follow();
            DragDropEffects result = DragDropEffects.None;
            _isDragging = true;
            try
            {
                if (host != null)
                {
                    pressed.AddHandler(System.Windows.DragDrop.GiveFeedbackEvent, follow, true);
                    host.Open();
                }

                result = System.Windows.DragDrop.DoDragDrop(pressed, data, args.AllowedEffects);
            }
            finally
            {
                if (host != null)
                {
                    pressed.RemoveHandler(System.Windows.DragDrop.GiveFeedbackEvent, follow);
                    host.Close();
                }

                _isDragging = false;
            }

            pressed.RaiseEvent(new DragDropCompletedEventArgs(DragDropCompletedEvent, pressed, result, args.Data));
        }

        private static FrameworkElement FindFrameworkElement(DependencyObject element)
        {
            while (element != null && !(element is FrameworkElement))
            {
                element = GetParent(element);
            }

            return (FrameworkElement)element;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            DependencyObject parent = null;
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                parent = VisualTreeHelper.GetParent(element);
            }

            return parent ?? LogicalTreeHelper.GetParent(element);
        }

        #endregion
    }
}
