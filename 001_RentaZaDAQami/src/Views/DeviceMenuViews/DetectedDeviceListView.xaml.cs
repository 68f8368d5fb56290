using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Events;

namespace RentaZa.DAQami.Views.DeviceMenuViews
{
/// <summary>
    /// Prism CompositeWPFApp event
    /// </summary>
    public class ShowDetectedDeviceListEvent : Microsoft.Practices.Prism.Events.CompositePresentationEvent<Object>
    {
    }

    /// <summary>
    /// Prism CompositeWPFApp event
    /// </summary>
    public class DetectedDeviceListRefreshingEvent : Microsoft.Practices.Prism.Events.CompositePresentationEvent<Object>
    {
    }
}
