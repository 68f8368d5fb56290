using System.Collections.Generic;
using System.Windows.Input;
using RentaZa.DAQami.ViewModels.Preferences.Categories;

using Telerik.Windows.Controls;

namespace RentaZa.DAQami.ViewModels.Preferences
{
    /// <summary>
    /// The view model responsible for maintaining the state of the preferences window.
    /// </summary>
    public class PreferencesWindowViewModel : ViewModel
    {
        #region Data

        private readonly IList<PreferenceCategoryViewModel> _availableCategories;
        private PreferenceCategoryViewModel _selectedCategory;

        private ICommand _okButtonCommand;
        private bool? _dialogResult;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PreferencesWindowViewModel"/> class.
        /// </summary>
        public PreferencesWindowViewModel()
        {
            // OK saves every category; there is no command here for cancelling, which saves
            // nothing.
            _okButtonCommand = new DelegateCommand(DoOkButtonCommand);

            var availableCategories = new List<PreferenceCategoryViewModel>();
            availableCategories.Add(new DisplayPreferenceCategory());
            availableCategories.Add(new GeneralPreferenceCategory());
            // The list order sets the order of categories in the window.
            availableCategories.Add(new AutoExportPreferenceCategory());

            _availableCategories = availableCategories;

            // The first category, Display, is selected when the window opens.
            this.SelectedCategory = availableCategories[0];
        }

        #endregion

        #region Private Methods

        void DoOkButtonCommand(object obj)
        {
            SavePrefs();
            // Set after saving, so the window closes only once every preference has been written.
            DialogResult = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The list of available preference categories.
        /// </summary>
        public IList<PreferenceCategoryViewModel> AvailableCategories
        {
            get
            {
                return _availableCategories;
            }
        }

        /// <summary>
        /// Gets or sets the selected category and all of the preferences belong to it.
        /// </summary>
        public PreferenceCategoryViewModel SelectedCategory
        {
            get
            {
                return _selectedCategory;
            }
            set
            {
                if (_selectedCategory != value)
                {
                    _selectedCategory = value;
                    OnPropertyChanged("SelectedCategory");
                }
            }
        }
        #endregion

        #region Private Methods

        void SavePrefs()
        {
            // Every category is saved, not only the one being shown, so edits made on other pages
            // are kept.
            foreach (PreferenceCategoryViewModel category in _availableCategories)
            {
                category.Save();
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the ok button command.
        /// </summary>
        public ICommand OkButtonCommand
        {
            get
            {
                return _okButtonCommand;
            }
        }

        /// <summary>
        /// Gets or sets the dialog result.
        /// </summary>
        public bool? DialogResult
        {
            get
            {
                return _dialogResult;
            }
            set
            {
                if (_dialogResult != value)
                {
                    _dialogResult = value;
                    OnPropertyChanged(() => this.DialogResult);
                }
            }
        }
        #endregion
    }
}
