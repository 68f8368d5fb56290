// Stand-in for Telerik.Windows.DragDrop.DragInitializeEventArgs (Telerik UI for WPF): raised on
// the pressed element when the mouse has moved far enough to start a drag. Handlers fill Data,
// AllowedEffects and an optional DragVisual, or set Cancel.
using System;
using System.Windows;

namespace Telerik.Windows.DragDrop
{
    public class DragInitializeEventArgs : RoutedEventArgs
    {
        private readonly UIElement _startElement;
        private readonly Point _startPoint;
        private Point _dragVisualOffset;
        private bool _dragVisualOffsetSet;

        internal DragInitializeEventArgs(RoutedEvent routedEvent, UIElement startElement, Point startPoint)
            : base(routedEvent, startElement)
        {
            _startElement = startElement;
            _startPoint = startPoint;
            RelativeStartPoint = startPoint;
            AllowedEffects = DragDropEffects.All;
        }

        public DragDropEffects AllowedEffects { get; set; }

        /// <summary>
        /// The payload: an IDragPayload from DragDropPayloadManager, another IDataObject, or any
        /// object (wrapped in a DataObject).
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// The element shown under the mouse while dragging (any UIElement), or null.
        /// </summary>
        public object DragVisual { get; set; }

        /// <summary>
        /// Where the drag visual goes, in the coordinates of RelativeStartPoint: the visual's top
        /// left corner is put at the mouse position plus (DragVisualOffset - RelativeStartPoint).
        /// Left unset it equals RelativeStartPoint, which puts the corner at the mouse.
        /// </summary>
        public Point DragVisualOffset
        {
            get { return _dragVisualOffset; }
            set
            {
                _dragVisualOffset = value;
                _dragVisualOffsetSet = true;
            }
        }

        public bool Cancel { get; set; }

        /// <summary>
        /// The point where the mouse was pressed, relative to the element whose handler is being
        /// called.
        /// </summary>
        public Point RelativeStartPoint { get; private set; }

        /// <summary>
        /// Where the drag visual's corner goes relative to the mouse.
        /// </summary>
        internal Vector VisualOffsetFromMouse
        {
            get { return _dragVisualOffsetSet ? _dragVisualOffset - RelativeStartPoint : new Vector(); }
        }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            RelativeStartPoint = MapStartPoint(genericTarget as UIElement);
            ((DragInitializeEventHandler)genericHandler)(genericTarget, this);
        }

        private Point MapStartPoint(UIElement target)
        {
            if (target == null || target == _startElement)
            {
                return _startPoint;
            }

            try
            {
                return _startElement.TranslatePoint(_startPoint, target);
            }
            catch (InvalidOperationException)
            {
                // No common visual ancestor (e.g. across a popup): keep the start element's point.
                return _startPoint;
            }
        }
    }
}
