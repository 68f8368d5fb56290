/*
 * Menu item view model with a checked state, which raises an IsChecked change notification only
 * when the value actually differs.
 */
namespace RentaZa.DAQami.ViewModels.MenuItems
{
    public class CheckBoxMenuItemViewModel : MenuItemViewModel
    {
        private bool _isChecked;

        /// <summary>
        /// Passes null as the input gesture text.
        /// </summary>
        public CheckBoxMenuItemViewModel(string header, bool isCheckedInitialValue)
            : this(header, null, isCheckedInitialValue)
        {
        }

        public CheckBoxMenuItemViewModel(string header, string inputGestureText, bool isCheckedInitialValue)
            : base(header, inputGestureText)
        {
            // Set through the property, so a true initial value raises a change notification from
            // the default false.
            IsChecked = isCheckedInitialValue;
        }
        
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }
    }
}
