/*
 * Maps arbitrary key objects to templates, with lookups made by key equality.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace RentaZa.DAQami.Views.DataTemplateSelectors
{
    public class ObjectToTemplateDictionary : Dictionary<Object, DataTemplate>
    {
    }
}
