/*
 * Menu item view model holding a list of child menu items under a header, with both constructors
 * storing the list through the Children property.
 */
using System;
using System.Collections.Generic;
using RentaZa.DAQami.Service;

namespace RentaZa.DAQami.ViewModels.MenuItems
{
    public class ParentMenuItemViewModel : MenuItemViewModel
    {
        private IList<MenuItemViewModel> _children;
        
        public ParentMenuItemViewModel(String header, IList<MenuItemViewModel> children)
            : this(header, null, children)
        {
        }

        public ParentMenuItemViewModel(String header, String inputGestureText, IList<MenuItemViewModel> children)
            : base(header, inputGestureText)
        {
            this.Children = children;
        }

        public IList<MenuItemViewModel> Children
        {
            get { return _children; }
            set
            {
                // Compares by reference, so only replacing the list raises a Children
                // notification; adding to or removing from the same list doesn't.
                if (_children != value)
                {
                    _children = value;
                    OnPropertyChanged("Children");
                }
            }
        }
    }
}
