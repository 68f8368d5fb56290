/*
 * Chooses the container style for channel tree items. DigitalPortModel instances, including
 * subclasses, get DigitalPortStyle. Every other item, including null, gets DefaultStyle, and
 * either style may be null if it was never set.
 */
using System.Windows;
using System.Windows.Controls;
using RentaZa.DAQami.ViewModels.ChannelModels;


namespace RentaZa.DAQami.Views.DevicePanel2Views
{
    public class ChannelsTreeViewItemContainerStyleSelector : StyleSelector
    {
        public Style DefaultStyle
        {
            get;
            set;
        }

        public Style DigitalPortStyle
        {
            get;
            set;
        }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is DigitalPortModel)
            {
                return this.DigitalPortStyle;
            }

            return this.DefaultStyle;
        }    
    }
}
