/*
 * Menu item view model that binds a header to an ICommand and an optional command parameter. The
 * two-argument constructor chains to the three-argument one with no gesture text, then, for a
 * RoutedCommand whose first input gesture is a KeyGesture, fills InputGestureText from that
 * gesture's DisplayString.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace RentaZa.DAQami.ViewModels.MenuItems
{
    public class CommandMenuItemViewModel : MenuItemViewModel
    {
        private ICommand _command;
        private object _commandParameter;

        public CommandMenuItemViewModel(String header, ICommand command)
            : this(header, null, command)
        {
            if (command is RoutedCommand)
            {
                RoutedCommand routedCommand = (RoutedCommand)command;
                // Only the first gesture is looked at; an empty gesture list or a non-key first
                // gesture leaves the text as passed to the base constructor.
                if (routedCommand.InputGestures.Count > 0)
                {
                    InputGesture gesture = routedCommand.InputGestures[0];
                    if (gesture is KeyGesture)
                    {
                        this.InputGestureText = ((KeyGesture)gesture).DisplayString;
                    }
                }
            }
        }

        public CommandMenuItemViewModel(String header, String inputGestureText, ICommand command)
            : base(header, inputGestureText)
        {
            this.Command = command;
        }

        public ICommand Command
        {
            get { return _command; }
            set
            {
                // Compares by reference, so only assigning a different command instance raises a
                // notification.
                if (_command != value)
                {
                    _command = value;
                    OnPropertyChanged("Command");
                }
            }
        }

        public object CommandParameter
        {
            get { return _commandParameter; }
            set
            {
                if (_commandParameter != value)
                {
                    _commandParameter = value;
                    OnPropertyChanged("CommandParameter");
                }
            }
        }
    }
}
