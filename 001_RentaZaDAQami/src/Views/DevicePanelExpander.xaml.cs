/*
 * Toggles the device panel open or closed by animating the rotation of the arrow inside the
 * expander button, and publishes a close or open event through the shared aggregator. The sign of
 * the arrow's current angle is the state read on each click: a negative angle closes the panel,
 * and any other angle opens it. A device menu click while collapsed calls the button handler
 * directly to reopen the panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using RentaZa.DAQami.Views;
using Microsoft.Practices.Prism.Events;

namespace RentaZa.DAQami.Views
{
    /// <summary>
    /// Interaction logic for DevicePanelExpander.xaml
    /// </summary>
    public partial class DevicePanelExpander : UserControl
    {
        private DoubleAnimation _rotateButtonAnimation = new DoubleAnimation(); 

        /// <summary>
        /// Mirrors the last published open or close event and starts as open.
        /// </summary>
        private Boolean _expanded = true;
        private CompositeEventAggregator CompositeEventAggregator { get { return CompositeEventAggregator.Instance; } }

        public DevicePanelExpander()
        {
            InitializeComponent();

            // UIThread delivery lets the handler touch the button's transform even if the event is
            // published from another thread.
            CompositeEventAggregator.GetEvent<DeviceMenuClickedEvent>().Subscribe(OnDeviceMenuButtonClicked, ThreadOption.UIThread);
        }

        private void OnDeviceMenuButtonClicked(object notUsed)
        {
            if (_expanded != true)
            {
                // Only reopens the panel; a menu click while already expanded changes nothing.
                OnExpanderButtonClicked(DeviceExpanderButton, new RoutedEventArgs());
            }
        }

        private void OnExpanderButtonClicked(object sender, RoutedEventArgs e)
        {
            Button btnsender = (Button)sender;
            // Assumes the button's content is a Path with a RotateTransform; other content throws
            // InvalidCastException.
            System.Windows.Shapes.Path buttonPath = (System.Windows.Shapes.Path)(btnsender.Content);
            RotateTransform trans = (RotateTransform)(buttonPath.RenderTransform);
            Double startAngle = trans.Angle;

            _rotateButtonAnimation.From = startAngle;
            // Mirrors the angle, e.g. -90 animates to 90 over 0.4 s; a start angle of 0 stays at 0
            // and still publishes the open event.
            _rotateButtonAnimation.To = -1 * startAngle;
            _rotateButtonAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.4));
            _rotateButtonAnimation.AutoReverse = false;
            trans.BeginAnimation(RotateTransform.AngleProperty, _rotateButtonAnimation);

            if (startAngle < 0)
            {
                CompositeEventAggregator.GetEvent<CloseDevicePanelEvent>().Publish(null);
                _expanded = false;
            }
            else
            {
                CompositeEventAggregator.GetEvent<OpenDevicePanelEvent>().Publish(null);
                _expanded = true;
            }
        }
    }

    /// <summary>
    /// Prism CompositeWPFApp Event
    /// </summary>
    public class CloseDevicePanelEvent : Microsoft.Practices.Prism.Events.CompositePresentationEvent<Object>
    {
    }

    /// <summary>
    /// Prism CompositeWPFApp Event
    /// </summary>
    public class OpenDevicePanelEvent : Microsoft.Practices.Prism.Events.CompositePresentationEvent<Object>
    {
    }
}
