/*
 * Defines two attached properties for Telerik's RadBusyIndicator, a cancelable flag and a cancel
 * command, with typed static accessors. The accessors accept only a RadBusyIndicator, so through
 * them these properties can only be attached to that control.
 */
using System.Windows;
using Telerik.Windows.Controls;
using System.Windows.Input;
namespace RentaZa.DAQami.Helpers.Extensions
{
    public static class RadBusyIndicatorExtensions
    {
        /// <summary>
        /// Defaults to false, so the bool cast in GetIsCancelable holds even when the property was
        /// never set.
        /// </summary>
        public static readonly DependencyProperty IsCancelableProperty =
            DependencyProperty.RegisterAttached("IsCancelable", typeof(bool), typeof(RadBusyIndicatorExtensions), new UIPropertyMetadata(false));

        public static readonly DependencyProperty CancelCommandProperty =
            DependencyProperty.RegisterAttached("CancelCommand", typeof(ICommand), typeof(RadBusyIndicatorExtensions), new UIPropertyMetadata());

        public static void SetIsCancelable(RadBusyIndicator target, bool value)
        {
            target.SetValue(IsCancelableProperty, value);
        }

        public static bool GetIsCancelable(RadBusyIndicator target)
        {
            return (bool)target.GetValue(IsCancelableProperty);
        }

        public static void SetCancelCommand(RadBusyIndicator target, ICommand value)
        {
            target.SetValue(CancelCommandProperty, value);
        }

        public static ICommand GetCancelCommand(RadBusyIndicator target)
        {
            return (ICommand)target.GetValue(CancelCommandProperty);
        }
    }
}
