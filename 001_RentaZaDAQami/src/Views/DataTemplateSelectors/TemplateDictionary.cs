/*
 * Maps exact runtime types to the DataTemplate used for them.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace RentaZa.DAQami.Views.DataTemplateSelectors
{
    public class TemplateDictionary : Dictionary<Type, DataTemplate>
    {
    }
}
