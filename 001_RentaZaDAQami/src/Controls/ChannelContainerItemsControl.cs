/*
 * An ItemsControl that, while something is dragged over its parent DisplayContainer, shows that
 * container's drop overlay and a vertical insert indicator between the trace containers laid out
 * in a WrapPanel, then reports where the drop landed. On Loaded it finds the DisplayContainer,
 * hooks Telerik preview drag handlers onto it and takes its DropOverlay; Unloaded or Dispose
 * removes them. Drag enter and over ask QueryCanDrop subscribers for the effects and, if these are
 * not None, place the indicator from the pointer position. Drop raises ChannelContainerDrop with
 * the computed insert index, and leave or drop hides both visuals. OnApplyTemplate must have run
 * before any drag event, since the handlers use _insertIndicator.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Views.Displays;
using RentaZa.DAQami.Views;
using System.Windows.Media.Effects;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using Telerik.Windows.DragDrop.Behaviors;
using System.Windows.Shapes;
using System.Windows.Threading;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;
using GiveFeedbackEventArgs = Telerik.Windows.DragDrop.GiveFeedbackEventArgs;

namespace RentaZa.DAQami.Controls
{
	public class ChannelContainerItemsControl : ItemsControl, IDisposable
	{
		/// <summary>
		/// Points the default style lookup at this type, so its theme template, which supplies
		/// PART_Canvas and PART_InsertIndicator, gets applied.
		/// </summary>
		static ChannelContainerItemsControl()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ChannelContainerItemsControl), new FrameworkPropertyMetadata(typeof(ChannelContainerItemsControl)));
		}

		public ChannelContainerItemsControl()
			: base()
		{
			// Wiring happens on load rather than here because the parent DisplayContainer can only
			// be found once the control sits in the visual tree.
			this.Loaded += new RoutedEventHandler(OnLoaded);
			this.Unloaded += new RoutedEventHandler(OnUnloaded);
		}

		public static readonly DependencyProperty InsertIndicatorTemplateProperty = DependencyProperty.Register
		(
			"InsertIndicatorTemplate",
			typeof(DataTemplate),
			typeof(ChannelContainerItemsControl)
		);

		public DataTemplate InsertIndicatorTemplate
		{
			get { return (DataTemplate)GetValue(InsertIndicatorTemplateProperty); }
			set { SetValue(InsertIndicatorTemplateProperty, value); }
		}

		/// <summary>
		/// Starting each event with an empty delegate lets the handlers raise it without a null
		/// check, even with no subscribers.
		/// </summary>
		public event EventHandler<QueryCanDropEventArgs> QueryCanDrop = delegate { };
		public event EventHandler<DragLeaveEventArgs> ChannelContainerDragLeave = delegate { };
		public event EventHandler<DropEventArgs> ChannelContainerDrop = delegate { };

		/// <summary>
		/// Keeps Attach and Detach paired, so handlers are added once and removed only if they were
		/// added.
		/// </summary>
		bool _attached;
		ContentPresenter _insertIndicator;
		Canvas _canvas;
		Rectangle _dropOverlay;
		DisplayContainer _displayContainer;
		/// <summary>
		/// Belongs to the DisplayContainer and is set in Attach, so it stays null until an attach
		/// succeeds.
		/// </summary>
		Rectangle DropOverlay
		{
			get { return _dropOverlay; }
		}

		private void OnDragEnter(object sender, DragEventArgs e)
		{
			OnDragOverOrEnter(sender, e);
		}

		private void OnDragOver(object sender, DragEventArgs e)
		{
			OnDragOverOrEnter(sender, e);
		}

		/// <summary>
		/// Enter and over share this path so the indicator follows the pointer continuously.
		/// Subscribers fill in Effects and Handled on the args, and both are copied back to the
		/// Telerik event.
		/// </summary>
		private void OnDragOverOrEnter(object sender, DragEventArgs e)
		{
			var args = new QueryCanDropEventArgs(e.Data);
			QueryCanDrop(this, args);

			var effects = args.Effects;
			e.Effects = effects;

			if (effects == DragDropEffects.None)
			{
				DropOverlay.Visibility = Visibility.Hidden;
				_insertIndicator.Visibility = Visibility.Hidden;
			} else
			{
				DropOverlay.Visibility = Visibility.Visible;

				UpdateTraceInsertIndicator(e);
			}

			e.Handled = args.Handled;
		}

		/// <summary>
		/// A left insert sits before the container at insertIndex, at its left edge; otherwise it
		/// sits after container insertIndex-1, at its right edge. With three containers and the
		/// pointer in the right half of container 1, the index is 2, and the indicator goes to the
		/// right edge of container 1.
		/// </summary>
		private void UpdateTraceInsertIndicator(DragEventArgs e)
        {
			bool left;
			var insertIndex = GetTraceInsertIndex(e, out left);
			if (insertIndex < 0)
			{
				_insertIndicator.Visibility = Visibility.Hidden;
				return;
			}

			var traceContainers = GetContainers();
			var traceCount = traceContainers.Count;

			if (traceCount < 1)
			{
				_insertIndicator.Visibility = Visibility.Hidden;
				return;
			}

			Point loc;
			FrameworkElement traceContainer;
			
			if (left)
			{
				// An index past the end while left falls back to the right edge of the last
				// container.
				if (insertIndex >= traceCount)
				{
					traceContainer = (FrameworkElement)traceContainers[traceCount - 1];
					loc = traceContainer.TranslatePoint(new Point(traceContainer.ActualWidth, 0), this);
				} else
				{
					traceContainer = (FrameworkElement)traceContainers[insertIndex];
					loc = traceContainer.TranslatePoint(new Point(0, 0), this);
				}
			} else
			{
				// Index 0 with no left flag falls back to the left edge of the first container.
				if (insertIndex > 0)
				{
					traceContainer = (FrameworkElement)traceContainers[insertIndex - 1];
					loc = traceContainer.TranslatePoint(new Point(traceContainer.ActualWidth, 0), this);
				}
				else
				{
					traceContainer = (FrameworkElement)traceContainers[0];
					loc = traceContainer.TranslatePoint(new Point(0, 0), this);
				}
			}

            Canvas.SetLeft(_insertIndicator, loc.X);
            Canvas.SetTop(_insertIndicator, loc.Y);

			// The height is taken from the container's top to its bottom in this control's
			// coordinates, so the indicator spans the whole container.
			var locBottom = traceContainer.TranslatePoint(new Point(0, traceContainer.ActualHeight), this);
			_insertIndicator.Height = locBottom.Y - loc.Y;

            _insertIndicator.Visibility = Visibility.Visible;
		}

		private int GetTraceInsertIndex(DragEventArgs e)
		{
			bool left;
			return GetTraceInsertIndex(e, out left);
        }

        /// <summary>
        /// Returns -1 when the pointer is outside this control. It returns the hovered container's
        /// index when the pointer is in that container's left half, and the index plus 1 in its
        /// right half. If the pointer is inside the control but over no container, such as a gap in
        /// the wrap panel, it returns the container count with left false.
        /// </summary>
        private int GetTraceInsertIndex(DragEventArgs e, out bool left)
		{
			var dropPoint = e.GetPosition(this);

			if (IsInside(dropPoint, ActualWidth, ActualHeight))
			{

				var traceIndex = 0;
				var traceContainers = GetContainers();
                foreach (FrameworkElement traceContainer in traceContainers)
				{
					var loc = e.GetPosition(traceContainer);
					if (IsInside(loc, traceContainer.ActualWidth, traceContainer.ActualHeight))
					{
						// Bounds are inclusive, so a point on an edge shared by two containers
						// matches the one that comes first in child order.
						left = loc.X < (traceContainer.ActualWidth / 2);
						return (left) ? traceIndex : traceIndex + 1;
					}

					++traceIndex;
				}
				
				left = false;
				return traceIndex;
			}

			left = false;
            return -1;
		}


		/// <summary>
		/// The item containers are the children of the WrapPanel that FindChildByType locates
		/// inside this control.
		/// </summary>
		UIElementCollection GetContainers()
		{
			var cie = this.FindChildByType<WrapPanel>();
			return cie.Children;
		}

		/// <summary>
		/// Tests a point given in the element's own coordinates against its size, inclusive on all
		/// four sides.
		/// </summary>
		bool IsInside(Point p, double width, double height)
		{
			return
				   p.X >= 0
				&& p.X <= width
				&& p.Y >= 0
				&& p.Y <= height;
		}

		private void OnDragLeave(object sender, DragEventArgs e)
		{
			_insertIndicator.Visibility = Visibility.Hidden;
			DropOverlay.Visibility = Visibility.Hidden;

			ChannelContainerDragLeave(this, new DragLeaveEventArgs(e.Data));
		}

		private void OnDrop(object sender, DragEventArgs e)
		{
			// Can be -1 when the drop point lies outside this control's bounds, and that value is
			// passed on to subscribers unchanged.
			var traceInsertIndex = GetTraceInsertIndex(e);

			var args = new DropEventArgs(traceInsertIndex, e.Data);
			ChannelContainerDrop(this, args);

			e.Effects = args.Effects;
			// The drop counts as handled only when a subscriber accepted it with some effect.
			e.Handled = (args.Effects != DragDropEffects.None);

			_insertIndicator.Visibility = Visibility.Hidden;
			DropOverlay.Visibility = Visibility.Hidden;
		}

		private void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			// Switches off the default drag cursors and marks the event handled; no other cursor
			// is set here.
			e.UseDefaultCursors = false;
			e.Handled = true;
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			Detach();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			Attach();
		}

		/// <summary>
		/// Handlers go on the parent DisplayContainer, so a drag anywhere over that container
		/// reaches this control. If no parent is found, the control stays unattached and the next
		/// Loaded tries again.
		/// </summary>
		void Attach()
		{
			if (!_attached)
			{
				_displayContainer = ControlFinder.FindParent<DisplayContainer>(this);
				if (_displayContainer != null)
				{
					DragDropManager.AddPreviewDragEnterHandler(_displayContainer, OnDragEnter);
					DragDropManager.AddPreviewDragOverHandler(_displayContainer, OnDragOver);
					DragDropManager.AddPreviewDragLeaveHandler(_displayContainer, OnDragLeave);
					DragDropManager.AddPreviewDropHandler(_displayContainer, OnDrop);
					DragDropManager.AddGiveFeedbackHandler(_displayContainer, OnGiveFeedback);

					_dropOverlay = _displayContainer.DropOverlay;

					_attached = true;
				}
			}
		}

		void Detach()
		{
			if (_attached)
			{
				if (_displayContainer != null)
				{
					DragDropManager.RemovePreviewDragEnterHandler(_displayContainer, OnDragEnter);
					DragDropManager.RemovePreviewDragOverHandler(_displayContainer, OnDragOver);
					DragDropManager.RemovePreviewDragLeaveHandler(_displayContainer, OnDragLeave);
					DragDropManager.RemovePreviewDropHandler(_displayContainer, OnDrop);
					DragDropManager.RemoveGiveFeedbackHandler(_displayContainer, OnGiveFeedback);
				}

				// Reset even when the container is null, so a later Attach can search again.
				_attached = false;
			}
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Each part is looked up by name and cast to its expected type.
			_canvas = (Canvas)GetTemplateChild("PART_Canvas");
			_insertIndicator = (ContentPresenter)GetTemplateChild("PART_InsertIndicator");
		}

		~ChannelContainerItemsControl()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Both Dispose and the finalizer take this path, which queues Detach on the UI thread
		/// through Util; the disposing flag is not read.
		/// </summary>
		private void Dispose(bool disposing)
		{
			Util.BeginInvokeOnUIThread(() =>
			{
				this.Detach();
				return;
			}, DispatcherPriority.Normal);
		}
	}
}
