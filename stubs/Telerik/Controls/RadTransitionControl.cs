// Stand-in for Telerik.Windows.Controls.RadTransitionControl (Telerik UI for WPF): a content
// control that fades new content in when Content changes.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Telerik.Windows.Controls
{
    public class RadTransitionControl : ContentControl
    {
        private static readonly Duration FadeDuration = new Duration(TimeSpan.FromMilliseconds(200));

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            if (oldContent != null && newContent != null)
            {
                BeginAnimation(OpacityProperty, new DoubleAnimation(0.0, 1.0, FadeDuration));
            }
        }
    }
}
