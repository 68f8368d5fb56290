/*
 * Picks an item-container template by looking up the item's exact runtime type in TemplateItems,
 * and falls back to DefaultDataTemplate when there is no match.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.DataTemplateSelectors
{
    /// <summary>
    /// Obsolete, use BasicTemplateSelector instead.
    /// </summary>
    public class BasicItemContainerTemplateSelector : ItemContainerTemplateSelector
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

        public override DataTemplate SelectTemplate(object item, ItemsControl parentItemsControl)
        {
            Type itemType = null;
            if (item != null)
            {
                itemType = item.GetType();
            }

            DataTemplate result;
            // Only the exact type can match, so a subclass of a registered type gets the default.
            // A null item or an unset dictionary also gives the default, which may itself be null.
            if ((itemType != null) && (TemplateItems != null) && (TemplateItems.TryGetValue(itemType, out result)))
            {
                return result;
            }

            return DefaultDataTemplate;
        }
    }
}
