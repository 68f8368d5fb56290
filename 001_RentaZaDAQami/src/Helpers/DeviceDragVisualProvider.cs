using System.Windows;
using System;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.DragDrop.Behaviors;
using Telerik.Windows.DragDrop;
using Telerik.Windows.Controls;

namespace RentaZa.DAQami.Helpers
{
    /// <summary>
    /// Builds the drag visual for a device: the first dragged item rendered with the device
    /// template.
    /// </summary>
    public class DeviceDragVisualProvider : DependencyObject, IDragVisualProvider
    {
        /// <summary>
        /// Exposes the DependencyProperty for the DataTemplate to style the drag visual with
        /// </summary>
        public static readonly DependencyProperty DraggedItemTemplateProperty =
            DependencyProperty.Register("DeviceDraggedItemTemplate", typeof(DataTemplate), typeof(DeviceDragVisualProvider),
                new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Gets or sets the specified DataTemplate to use to style the drag visual
        /// </summary>
        public DataTemplate DeviceDraggedItemTemplate
        {
            // The backing property is registered as "DeviceDraggedItemTemplate", which is what
            // XAML sets.
            get { return (DataTemplate)GetValue(DraggedItemTemplateProperty); }
            set { SetValue(DraggedItemTemplateProperty, value); }
        }

        /// <summary>
        /// The instance of the drag visual that is created
        /// </summary>
        private DragVisual _dragVisual;

        /// <summary>
        /// Called when the drag visual needs to be created by the drag initialize behavior
        /// </summary>
        /// <param name="state">Holds all the necessary information that the drag visual provider needs/can use</param>
        /// <returns>The control to use as the drag visual</returns>
        public FrameworkElement CreateDragVisual(DragVisualProviderState state)
        {
            // A new visual is made for each drag, so the field holds only the latest one.
            _dragVisual = new DragVisual();
            StyleManager.SetTheme(_dragVisual, new Telerik.Windows.Controls.Office_BlueTheme());
            // OfType is lazy; the enumeration is walked again by ToList and again by Count.
            var draggedItems = state.DraggedItems.OfType<object>();
            // Only the first item is shown; with no items Content becomes null.
            _dragVisual.Content = (draggedItems as IList<object> ?? draggedItems.ToList()).FirstOrDefault();
            _dragVisual.ContentTemplate = DeviceDraggedItemTemplate;
            // More than one item switches the visual to its multiple-items look.
            if (draggedItems.Count() > 1)
            {
                _dragVisual.IsDraggingMultipleItems = true;
            }
            // Transparent background and border so only the template's content shows.
            _dragVisual.Background = new SolidColorBrush(Colors.Transparent);
            _dragVisual.BorderBrush = new SolidColorBrush(Colors.Transparent);
            return _dragVisual;
        }

        /// <summary>
        /// Called after the visual has been positioned by the drag visual provider. This method can be used to change the calculated offset.
        /// </summary>
        /// <param name="state">An instance of DragVisualProviderState, containing all the information provided by the drag visual provider</param>
        /// <returns>A new point to use as offset for the drag visual</returns>
        public Point GetDragVisualOffset(DragVisualProviderState state)
        {
            // Shifts the visual 10 units right of the grab point, e.g. a start point of (5, 8)
            // gives (15, 8).
            Point p = state.RelativeStartPoint;
            return new Point(p.X + 10, state.RelativeStartPoint.Y + 0);
        }

        public bool UseDefaultCursors { get; set; }
    }

}
