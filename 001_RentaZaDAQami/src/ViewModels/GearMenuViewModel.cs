/*
 * Builds the gear menu as an ordered list of item view models, where separators split it into
 * groups and each command gets a header and sometimes a shortcut text. Most items are added
 * through AddMenuItem, which hooks the command's CommandStarted event so that running it sets
 * IsOpen to false and the popup collapses. A ClosePopupsEvent from the event aggregator closes the
 * menu in the same way. The Unlock item is shown only while the licensing service reports no key
 * installed, and it follows later changes to that flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using RentaZa.DAQami.Commands;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.Hal;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.ViewModels.MenuItems;
using RentaZa.DAQami.Views;
using RentaZa.DAQami.Views.Licensing;
using Microsoft.Practices.Prism;
using Telerik.Windows.Controls;

namespace RentaZa.DAQami.ViewModels
{
	public class GearMenuViewModel : ViewModel
	{

		private bool _isOpen;
		private HalBase _hal;
		private IList<MenuItemViewModel> _menu;
		private CommandMenuItemViewModel _unlockCommand;

		public GearMenuViewModel(HalBase hal)
		{
			_hal = hal;
			// At design time no menu is built and no event is subscribed, so Menu returns null.
			if (!DAQamiViewModelBase.IsDesignTime)
			{

				_menu = BuildMenu();
				CompositeEventAggregator.GetEvent<ClosePopupsEvent>().Subscribe(OnClosePopupsEvent);
			}
		}

		/// <summary>
		/// The order of the Add calls is the order shown in the menu.
		/// </summary>
		private IList<MenuItemViewModel> BuildMenu()
		{
			var list = new List<MenuItemViewModel>();
			AddMenuItem(list, LocalizedMenuItems.NewConfiguration, "Ctrl-N", new CreateConfigCommand());
			AddMenuItem(list, LocalizedMenuItems.OpenConfiguration, "Ctrl-O", new OpenConfigCommand());
			AddMenuItem(list, LocalizedMenuItems.SaveConfiguration, "Ctrl-S", new SaveConfigCommand());
			AddMenuItem(list, LocalizedMenuItems.SaveAsConfiguration, "Ctrl-Shift-S", new SaveAsConfigCommand());
			AddMenuItem(list, LocalizedMenuItems.ResaveDisplaysToDataFile, new SaveConfigToDataCommand());
			list.Add(new SeparatorMenuItemViewModel());
			AddMenuItem(list, LocalizedMenuItems.LoadSavedData, "Ctrl-Shift-O", new OpenDataCommand());
			AddMenuItem(list, LocalizedMenuItems.ExportData, new OpenExportWindowCommand());
			AddMenuItem(list, LocalizedMenuItems.LoggingOptions, new OpenLoggingOptionsCommand());
			list.Add(new SeparatorMenuItemViewModel());
			AddMenuItem(list, LocalizedMenuItems.Preferences, new OpenPreferencesCommand());
			AddMenuItem(list, LocalizedMenuItems.ShowGettingStarted, new OpenGettingStartedCommand());
			list.Add(new SeparatorMenuItemViewModel());
			// Help and Exit are built directly from ApplicationCommands rather than through
			// AddMenuItem, so they get no CommandStarted handler that sets IsOpen to false.
			list.Add(new CommandMenuItemViewModel(LocalizedMenuItems.DAQamiHelp, ApplicationCommands.Help));
			list.Add(new SeparatorMenuItemViewModel());
			_unlockCommand = new CommandMenuItemViewModel(LocalizedMenuItems.Unlock, new DelegateCommand(DoUnlockCommand));
			list.Add(_unlockCommand);
			// The handler is registered through the weak PropertyChangedEventManager and fires
			// only for changes to "KeyInstalled". The next line sets the starting visibility,
			// because the handler runs only when that value changes.
			PropertyChangedEventManager.AddHandler(App.Services.Licensing, OnLicensingKeyInstalledChanged, "KeyInstalled");
			_unlockCommand.IsVisible = !App.Services.Licensing.KeyInstalled;
			list.Add(new CommandMenuItemViewModel(LocalizedMenuItems.AboutDAQami, new DelegateCommand(DoOpenAbout)));
			list.Add(new CommandMenuItemViewModel(LocalizedMenuItems.Exit, ApplicationCommands.Close));
			return list;
		}
		private void OnLicensingKeyInstalledChanged(object sender, PropertyChangedEventArgs e)
		{
			_unlockCommand.IsVisible = !App.Services.Licensing.KeyInstalled;
		}

		public IList<MenuItemViewModel> Menu
		{
			get { return _menu; }
		}


		/// <summary>
		/// Both overloads hook CommandStarted before adding the item, so starting the command sets
		/// IsOpen to false. This one also passes shortcut text such as "Ctrl-N".
		/// </summary>
		private void AddMenuItem(IList<MenuItemViewModel> menuItems, string header, string inputGestureText, CommandBase command)
		{
			command.CommandStarted += (_, __) => IsOpen = false;
			menuItems.Add(new CommandMenuItemViewModel(header, inputGestureText, command));
		}

		private void AddMenuItem(IList<MenuItemViewModel> menuItems, string header, CommandBase command)
		{
			command.CommandStarted += (_, __) => IsOpen = false;
			menuItems.Add(new CommandMenuItemViewModel(header, command));
		}

		/// <summary>
		/// Removes the ClosePopupsEvent subscription made in the constructor.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			CompositeEventAggregator.GetEvent<ClosePopupsEvent>().Unsubscribe(OnClosePopupsEvent);
		}

		/// <summary>
		/// Closes the menu first, then opens the KeyEntry dialog owned by the main window's view
		/// model.
		/// </summary>
		private void DoUnlockCommand(object obj)
		{
			IsOpen = false;
			DialogManager.ShowDialog<KeyEntry>(MainWindowViewModel, null);
		}

		private void DoOpenAbout(object parameter)
		{
			IsOpen = false;
			DialogManager.ShowDialog<AboutWindow>(Application.Current.MainWindow.DataContext, new AboutWindowViewModel(_hal));
		}

		private void OnClosePopupsEvent(object parameter)
		{
			IsOpen = false;
		}

		/// <summary>
		/// Raises PropertyChanged only when the value really changes, so closing an already closed
		/// menu does nothing.
		/// </summary>
		public bool IsOpen
		{
			get { return _isOpen; }
			set
			{
				if (_isOpen != value)
				{
					_isOpen = value;
					OnPropertyChanged(() => IsOpen);
				}
			}
		}
	}
}
