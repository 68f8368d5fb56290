/*
 * Holds a menu entry's header, shortcut text and visibility for binding, raising PropertyChanged
 * only when a setter receives a value different from the stored one.
 */
using System;

namespace RentaZa.DAQami.ViewModels.MenuItems
{
    /// <summary>
    /// Base of the menu entries that menus are built from. An entry is visible until IsVisible is
    /// set to false.
    /// </summary>
    public class MenuItemViewModel : ViewModel
    {
        private String _header;
        private String _inputGestureText;
        private bool _isVisible = true;

        /// <summary>
        /// Header and InputGestureText stay null until they are set.
        /// </summary>
        public MenuItemViewModel()
        {
        }

        /// <summary>
        /// Writes the fields directly, so constructing an entry raises no PropertyChanged.
        /// </summary>
        public MenuItemViewModel(String header, String inputGestureText)
        {
            _header = header;
            _inputGestureText = inputGestureText;
        }

        public String Header
        {
            get { return _header; }
            set
            {
                // String inequality compares text, not references, so setting equal text or null
                // over null raises no notification.
                if (_header != value)
                {
                    _header = value;
                    OnPropertyChanged("Header");
                }
            }
        }

        public String InputGestureText
        {
            get { return _inputGestureText; }
            set
            {
                if (_inputGestureText != value)
                {
                    _inputGestureText = value;
                    OnPropertyChanged("InputGestureText");
                }
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // Setting the current visibility again does nothing.
                if (_isVisible != value)
                {
                    _isVisible = value;
                    OnPropertyChanged("IsVisible");
                }
            }
        }
    }
}
