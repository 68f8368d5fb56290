/*
 * Turns a templated toggle button into a drop-down: clicking it opens the control's ContextMenu
 * below the control, and closing the menu unchecks the button again. Assigning ContextMenu wires
 * placement and the Closed handler, OnApplyTemplate finds the toggle button, and the usual
 * right-click opening of the menu is switched off.
 */
namespace RentaZa.DAQami.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public class DropDownMenuButton : Control
    {
        private ToggleButton _button;


        static DropDownMenuButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownMenuButton), new FrameworkPropertyMetadata(typeof(DropDownMenuButton)));
            ContextMenuProperty.OverrideMetadata(typeof(DropDownMenuButton), new FrameworkPropertyMetadata(OnContextMenuPropertyChanged));
        }


        /// <summary>
        /// Moves the Closed subscription from the old menu to the new one, so a replaced menu no
        /// longer unchecks this button.
        /// </summary>
        private static void OnContextMenuPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DropDownMenuButton button = (DropDownMenuButton)d;

            ContextMenu oldMenu = e.OldValue as ContextMenu;
            ContextMenu newMenu = e.NewValue as ContextMenu;

            if (oldMenu != null)
                oldMenu.Closed -= button.OnContextMenuClosed;

            if (newMenu != null)
            {
                newMenu.PlacementTarget = button;
                newMenu.Placement = PlacementMode.Bottom;
                newMenu.Closed += button.OnContextMenuClosed;
            }
        }


        private void OnContextMenuClosed(object sender, RoutedEventArgs e)
        {
            if (_button != null)
                _button.IsChecked = false;
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must contain a ToggleButton named PART_Button; otherwise the cast or
            // the Click subscription throws.
            _button = (ToggleButton)GetTemplateChild("PART_Button");
            _button.Click += OnButtonClick;
            
            ContextMenuService.SetIsEnabled(this, false);
        }


        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            if (ContextMenu != null)
            {
                ContextMenu.Visibility = Visibility.Visible;
                ContextMenu.IsOpen = true;
                e.Handled = true;
            }
        }
    }
}
