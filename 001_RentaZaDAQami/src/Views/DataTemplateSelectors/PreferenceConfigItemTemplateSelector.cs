using System;
using System.Windows;
using System.Windows.Controls;
using RentaZa.DAQami.ViewModels.Preferences.ConfigItems;



namespace RentaZa.DAQami.Views.DataTemplateSelectors
{
    /// <summary>
    /// Selects a preferences template based on the item's type. A check if performed first
    /// to see if the item belongs to a known group of generic arguments to reduce the
    /// size of the template item dictionary.
    /// </summary>
    public class PreferenceConfigItemTemplateSelector : BasicTemplateSelector
    {
        public DataTemplate ComboBoxItemDataTemplate
        {
            get;
            set;
        }

        public DataTemplate NumericItemDataTemplate
        {
            get;
            set;
        }
        
        /// <summary>
        /// The generic check runs only when the type lookup found nothing specific, so an exact
        /// closed generic entry in TemplateItems wins. One open generic definition covers every
        /// type argument; for example, EnumPreferenceConfigItem of any enum gets the combo box
        /// template.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate result = base.SelectTemplate(item, container);

            if (((result == null) || (result == DefaultDataTemplate)) && (item != null) && item.GetType().IsGenericType)
            {
                Type itemType = item.GetType().GetGenericTypeDefinition();

                if ((itemType == typeof(EnumPreferenceConfigItem<>)) || (itemType == typeof(MappedPreferenceConfigItem<>)))
                {
                    return ComboBoxItemDataTemplate;
                }
                else if (itemType == typeof(NumericPreferenceConfigItem<>))
                {
                    return NumericItemDataTemplate;
                }
            }
            // Generic types not listed above keep the base result.
            return result;
        }
    }
}
