/*
 * Base for a preferences page: it holds the config items supplied at construction, saves them
 * together and shows its Name as its text.
 */
using System.Collections.Generic;
using RentaZa.DAQami.ViewModels.Preferences.ConfigItems;

namespace RentaZa.DAQami.ViewModels.Preferences.Categories
{
	public abstract class PreferenceCategoryViewModel : ViewModel
	{
		public PreferenceCategoryViewModel(IList<IPreferenceConfigItem> configItems)
		{
			_configItems = configItems;
		}

		private readonly IList<IPreferenceConfigItem> _configItems;
		public IList<IPreferenceConfigItem> ConfigItems
		{
			get { return _configItems; }
		}

		/// <summary>
		/// Each item is saved in list order; if one Save throws, the items after it are not saved.
		/// </summary>
		public void Save()
		{
			foreach (IPreferenceConfigItem configItem in ConfigItems)
			{
				configItem.Save();
			}
		}
		public override string ToString()
		{
			return this.Name;
		}

		public abstract string Name { get; }
	}
}
