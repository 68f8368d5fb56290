/*
 * Menu item view model that adds no members or state of its own.
 */
namespace RentaZa.DAQami.ViewModels.MenuItems
{
    public class SeparatorMenuItemViewModel : MenuItemViewModel
    {
        public SeparatorMenuItemViewModel()
        {
        }
    }
}
