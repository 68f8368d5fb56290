using System.Windows.Input;
using RentaZa.DAQami.Service.Preferences;
using Telerik.Windows.Controls;
using RentaZa.DAQami.Helpers;

namespace RentaZa.DAQami.ViewModels.Preferences.ConfigItems
{
    /// <summary>
    /// Represents a <see cref="PreferenceConfigItem{T}"/> that handles preferences that use a string
    /// as their underlying data type, such as default folder paths.
    /// </summary>
    public class FolderPathPreferenceConfigItem : PreferenceConfigItem<string>
    {
        private ICommand _browseCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderPathPreferenceConfigItem"/> class.
        /// </summary>
        /// <param name="pref">The preference.</param>
        /// <param name="label">The user friendly label that will be displayed for this preference.</param>
        /// <param name="description">The user friendly description of the preference that will be displayed
        /// as a tool tip.</param>
        public FolderPathPreferenceConfigItem(StringPreference pref, string label, string description) : base(pref, label, description)
        {
            // The browse dialog opens at the current cached value, so a folder picked earlier is
            // shown as the start location.
            _browseCommand = new DelegateCommand(state =>
            {
                string result = FileDialogs.BrowseFolder(this.Value);

                // A cancelled or blank result leaves the value unchanged instead of clearing the
                // path.
                if (!string.IsNullOrWhiteSpace(result))
                {
                    Value = result;
                }
            });
        }

        /// <summary>
        /// Gets the browse command.
        /// </summary>
        public ICommand BrowseCommand
        {
            get
            {
                return _browseCommand;
            }
        }
    }
}
