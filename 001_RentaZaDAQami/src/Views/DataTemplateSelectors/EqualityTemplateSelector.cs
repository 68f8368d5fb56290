using System.Windows;
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.DataTemplateSelectors
{
    /// <summary>
    /// Based on equality of the items used to determine the lookup key instead
    /// of item type.
    /// </summary>
    public class EqualityTemplateSelector : DataTemplateSelector
    {
        public ObjectToTemplateDictionary TemplateItems
        {
            get;
            set;
        }

        public DataTemplate DefaultDataTemplate
        {
            get;
            set;

        }
        
        /// <summary>
        /// The item itself is the key, so a template is found only when the item equals a key under
        /// its Equals. A null item gets DefaultDataTemplate.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate result;
            if ((item != null) && (TemplateItems.TryGetValue(item, out result)))
            {
                return result;
            }

            return DefaultDataTemplate;
        }
    }
}
