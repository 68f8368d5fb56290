/*
 * A content control with a second object slot, ButtonsContent, beside the usual Content, drawn by
 * a default style keyed to its own type.
 */
namespace RentaZa.DAQami.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public class DialogContents : ContentControl
    {
        public static readonly DependencyProperty ButtonsContentProperty;


        static DialogContents()
        {
            // Registered without metadata, so ButtonsContent starts as null and no callback runs
            // when it changes.
            ButtonsContentProperty = DependencyProperty.Register("ButtonsContent", typeof(object), typeof(DialogContents));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogContents), new FrameworkPropertyMetadata(typeof(DialogContents)));
        }


        public object ButtonsContent
        {
            get { return GetValue(ButtonsContentProperty); }
            set { SetValue(ButtonsContentProperty, value); }
        }
    }
}
