/*
 * Two selectors that choose a DataTemplate by exact-type lookup in a TemplateDictionary and return
 * DefaultDataTemplate when nothing matches. BasicTemplateSelector uses the item's own runtime type
 * as the key. ScalarChannelTemplateSelector uses the type of the ChannelModel that a scalar
 * display channel item wraps.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RentaZa.DAQami.ViewModels.Displays;

namespace RentaZa.DAQami.Views.DataTemplateSelectors
{
    /// <summary>
    /// Selects a template based on the item's type.
    /// </summary>
    public class BasicTemplateSelector : DataTemplateSelector
    {
        public TemplateDictionary TemplateItems
        {
            get;
            set;
        }

        public DataTemplate DefaultDataTemplate
        {
            get;
            set;

        }
        
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            Type itemType = null;
            if (item != null)
            {
                itemType = item.GetType();
            }

            DataTemplate result;
            // A null item or a null TemplateItems skips the lookup. Base types and interfaces are
            // never searched, so only an entry for the exact type matches.
            if ((itemType != null) && (TemplateItems != null) && (TemplateItems.TryGetValue(itemType, out result)))
            {
                return result;
            }

            return DefaultDataTemplate;
        }
    }

    /// <summary>
    /// Selects a template for a scalar display channel based on the channel's type.
    /// </summary>
    public class ScalarChannelTemplateSelector : BasicTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            Type itemType = null;
            if (item != null)
            {
                // The item is cast to ScalarChannelModel, so any other non-null item throws
                // InvalidCastException. The key is the wrapped channel's runtime type, not the
                // wrapper's type.
                itemType = ((ScalarViewDisplayModel.ScalarChannelModel) item).ChannelModel.GetType();
            }

            DataTemplate result;
            if ((itemType != null) && (TemplateItems.TryGetValue(itemType, out result)))
            {
                return result;
            }

            return DefaultDataTemplate;
        }

    }
}
