/*
 * Code-behind for the window that reports an unhandled exception: OK closes it, and a details
 * button opens or shuts a details text box. Each toggle flips a private flag, turns the expander
 * arrow by 180 degrees, and animates the box's height and width between fixed sizes over a quarter
 * second.
 */
using RentaZa.DAQami.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace RentaZa.DAQami.Views 
{
    /// <summary>
    /// Interaction logic for UnhandledExceptionNotification.xaml
    /// </summary>
    public partial class UnhandledExceptionNotification : Window 
    {
        #region construction and cleanup
        public UnhandledExceptionNotification()
        {
            InitializeComponent();
        }
        #endregion

        #region private fields

        /// <summary>
        /// Tracks whether the details are shown; it starts false, so the first click expands them.
        /// </summary>
        private bool _detailsVisible = false;
        /// <summary>
        /// These are the widths, in device-independent units, that the details box animates
        /// between; its height runs from 0 to 400 and back.
        /// </summary>
        private double DETAILS_TEXTBOX_WIDTH_COLLAPSED = 500.0;
        private double DETAILS_TEXTBOX_WIDTH_VISIBLE = 800.0;
        private double DETAILS_TEXTBOX_HEIGHT = 400.0;
        #endregion

        #region UI Event Handlers
        private void OkButtonClicked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnDetailsButtonClicked(object sender, RoutedEventArgs e)
        {
            UnhandledExceptionNotificationViewModel viewModel = (UnhandledExceptionNotificationViewModel)this.DataContext;

            DoubleAnimation heightAni         = new DoubleAnimation();
            DoubleAnimation widthAni          = new DoubleAnimation();
            
            // From is set explicitly, so a click during a running animation restarts from the
            // fixed start size rather than from the current size.
            if (_detailsVisible)
            {
                ExpanderButtonPathTransform.Angle = 0.0;
                _detailsVisible = false;
                heightAni.From = DETAILS_TEXTBOX_HEIGHT;
                heightAni.To = 0.0;
                widthAni.From = DETAILS_TEXTBOX_WIDTH_VISIBLE;
                widthAni.To = DETAILS_TEXTBOX_WIDTH_COLLAPSED;
            }
            else
            {
                ExpanderButtonPathTransform.Angle = 180.0;
                _detailsVisible = true; 
                heightAni.From = 0.0;
                heightAni.To = DETAILS_TEXTBOX_HEIGHT;
                widthAni.From = DETAILS_TEXTBOX_WIDTH_COLLAPSED;
                widthAni.To = DETAILS_TEXTBOX_WIDTH_VISIBLE;
            }
            heightAni.Duration = TimeSpan.FromSeconds(.25);
            heightAni.AutoReverse = false;
            widthAni.Duration = heightAni.Duration;
            heightAni.AutoReverse = false;
                                
            // BeginAnimation replaces any running animation on each property, and by default the
            // end value is held, overriding the text box's own Width and Height.
            DetailsTextBox.BeginAnimation(TextBox.WidthProperty, widthAni);
            DetailsTextBox.BeginAnimation(TextBox.HeightProperty, heightAni);

        }

        #endregion
    }
}
