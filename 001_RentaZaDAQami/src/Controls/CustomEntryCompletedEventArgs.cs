/*
 * Routed event arguments carrying an entered string, fixed at construction, plus a Result object
 * any holder may set.
 */
using System.Windows;

namespace RentaZa.DAQami.Controls
{
    public class CustomEntryCompletedEventArgs : RoutedEventArgs
    {
        public CustomEntryCompletedEventArgs(string value, RoutedEvent routedEvent)
            : base(routedEvent)
        {
            Value = value;
        }

        public string Value { get; private set; }

        public object Result { get; set; }
    }
}
