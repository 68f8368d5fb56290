/*
 * WPF content control with a header area whose background, content and template are dependency
 * properties, so they can be bound, styled and inherited like built-in ones. The static
 * constructor registers all three before any instance exists, and re-keys the default style to
 * this type so the theme supplies the control's own template.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace RentaZa.DAQami.Controls
{
    public class ChannelContainer : ContentControl
    {
        static ChannelContainer()
        {
            Type ownerType = typeof(ChannelContainer);
            // The metadata's default value is the type itself, which becomes the key WPF uses to
            // find the implicit theme style.
            FrameworkPropertyMetadata instanceMetaData = new FrameworkPropertyMetadata(ownerType);

            // Red appears only while no style or local value sets the brush.
            HeaderBackgroundProperty = DependencyProperty.Register("HeaderBackground", typeof(Brush), ownerType, new FrameworkPropertyMetadata(Brushes.Red));
            HeaderContentProperty = DependencyProperty.Register("HeaderContent", typeof(object), ownerType);
            HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), ownerType);

            // Without this override the inherited ContentControl style would apply and no header
            // would render.
            DefaultStyleKeyProperty.OverrideMetadata(ownerType, instanceMetaData);
        }

        public Brush HeaderBackground
        {
            get { return (Brush)GetValue(HeaderBackgroundProperty); }
            set { SetValue(HeaderBackgroundProperty, value); }
        }
        public static readonly DependencyProperty HeaderBackgroundProperty;

        public object HeaderContent
        {
            get { return GetValue(HeaderContentProperty); }
            set { SetValue(HeaderContentProperty, value); }
        }
        public static readonly DependencyProperty HeaderContentProperty;

        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }
        public static readonly DependencyProperty HeaderTemplateProperty;
    }
}
