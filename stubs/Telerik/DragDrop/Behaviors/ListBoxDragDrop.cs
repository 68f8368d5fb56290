// Stand-in for the ListBoxDragDrop attached properties of Telerik UI for WPF
// (Telerik.Windows.DragDrop.Behaviors): setting Behavior on a list (ListBox or other items control)
// makes its items draggable through DragDropManager. The payload holds the first dragged item under
// its type's full name and every base type's full name, and the whole list under "DraggedItems";
// the drag visual comes from DragVisualProvider, when set.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telerik.Windows.DragDrop.Behaviors
{
    public static class ListBoxDragDrop
    {
        /// <summary>
        /// Payload format under which the list of dragged items is stored.
        /// </summary>
        public const string DraggedItemsFormat = "DraggedItems";

        public static readonly DependencyProperty BehaviorProperty =
            DependencyProperty.RegisterAttached("Behavior", typeof(ListBoxDragDropBehavior), typeof(ListBoxDragDrop),
                new PropertyMetadata(null, OnBehaviorChanged));

        public static readonly DependencyProperty DragVisualProviderProperty =
            DependencyProperty.RegisterAttached("DragVisualProvider", typeof(IDragVisualProvider), typeof(ListBoxDragDrop),
                new PropertyMetadata(null));

        private static readonly DependencyProperty DraggedItemsProperty =
            DependencyProperty.RegisterAttached("DraggedItems", typeof(IList), typeof(ListBoxDragDrop), new PropertyMetadata(null));

        public static ListBoxDragDropBehavior GetBehavior(DependencyObject element)
        {
            return (ListBoxDragDropBehavior)element.GetValue(BehaviorProperty);
        }

        public static void SetBehavior(DependencyObject element, ListBoxDragDropBehavior value)
        {
            element.SetValue(BehaviorProperty, value);
        }

        public static IDragVisualProvider GetDragVisualProvider(DependencyObject element)
        {
            return (IDragVisualProvider)element.GetValue(DragVisualProviderProperty);
        }

        public static void SetDragVisualProvider(DependencyObject element, IDragVisualProvider value)
        {
            element.SetValue(DragVisualProviderProperty, value);
        }

        private static void OnBehaviorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ItemsControl))
            {
                return;
            }

            DragDropManager.RemoveDragInitializeHandler(d, OnDragInitialize);
            DragDropManager.RemoveGiveFeedbackHandler(d, OnGiveFeedback);
            DragDropManager.RemoveDragDropCompletedHandler(d, OnDragDropCompleted);

            if (e.NewValue != null)
            {
                DragDropManager.AddDragInitializeHandler(d, OnDragInitialize);
                DragDropManager.AddGiveFeedbackHandler(d, OnGiveFeedback);
                DragDropManager.AddDragDropCompletedHandler(d, OnDragDropCompleted);
            }
        }

        private static void OnDragInitialize(object sender, DragInitializeEventArgs e)
        {
            ItemsControl list = (ItemsControl)sender;
            DependencyObject container = ItemsControl.ContainerFromElement(list, e.OriginalSource as DependencyObject);
            if (container == null)
            {
                return;
            }

            object item = list.ItemContainerGenerator.ItemFromContainer(container);
            if (item == null || item == DependencyProperty.UnsetValue)
            {
                return;
            }

            List<object> draggedItems = new List<object>();
            ListBox listBox = list as ListBox;
            if (listBox != null && listBox.SelectedItems.Contains(item))
            {
                draggedItems.AddRange(listBox.SelectedItems.Cast<object>());
            }
            else
            {
                draggedItems.Add(item);
            }

            IDragPayload payload = DragDropPayloadManager.GeneratePayload(null);
            for (System.Type type = item.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                payload.SetData(type, item);
            }

            payload.SetData(DraggedItemsFormat, draggedItems);
            list.SetValue(DraggedItemsProperty, draggedItems);

            e.AllowedEffects = DragDropEffects.Copy | DragDropEffects.Move;
            e.Data = payload;

            IDragVisualProvider provider = GetDragVisualProvider(list);
            if (provider != null)
            {
                DragVisualProviderState state = new DragVisualProviderState(e.RelativeStartPoint, draggedItems, list);
                e.DragVisual = provider.CreateDragVisual(state);
                e.DragVisualOffset = provider.GetDragVisualOffset(state);
            }

            e.Handled = true;
        }

        private static void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            IDragVisualProvider provider = GetDragVisualProvider((DependencyObject)sender);
            if (provider != null)
            {
                e.UseDefaultCursors = provider.UseDefaultCursors;
                e.Handled = true;
            }
        }

        private static void OnDragDropCompleted(object sender, DragDropCompletedEventArgs e)
        {
            ItemsControl list = (ItemsControl)sender;
            IList draggedItems = (IList)list.GetValue(DraggedItemsProperty);
            list.ClearValue(DraggedItemsProperty);

            ListBoxDragDropBehavior behavior = GetBehavior(list);
            if (behavior == null || draggedItems == null)
            {
                return;
            }

            IEnumerable source = list.ItemsSource ?? list.Items;
            behavior.DragDropCompleted(new DragDropState(draggedItems, source, e.Effects));
        }
    }
}
