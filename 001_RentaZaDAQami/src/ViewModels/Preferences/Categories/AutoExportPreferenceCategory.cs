/*
 * Builds the auto-export page of the preferences dialog. The constructor passes the base class a
 * list of config items, each pairing one auto-export preference from the app-wide preferences
 * service with a localized label and description. Saving and listing then come from the base
 * category.
 */
using System.Collections.Generic;
using RentaZa.DAQami.DataExporters;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.Service.Preferences;
using RentaZa.DAQami.ViewModels.Preferences.ConfigItems;

namespace RentaZa.DAQami.ViewModels.Preferences.Categories
{
	public class AutoExportPreferenceCategory : PreferenceCategoryViewModel
	{
		public AutoExportPreferenceCategory() 
			: base(BuildConfigItems())
		{


		}

		/// <summary>
		/// This is static because it runs inside the base constructor call, before the instance
		/// exists. The order items are added here is the order they appear in ConfigItems.
		/// </summary>
		private static IList<IPreferenceConfigItem> BuildConfigItems()
		{
			List<IPreferenceConfigItem> configItems = new List<IPreferenceConfigItem>();

			// This fetches the shared preferences service, so each item edits the live preference
			// object rather than a copy made here.
			PreferencesService prefs = App.Services.Preferences;
			configItems.Add(
				new EnumPreferenceConfigItem<AutoExportMode>(
					prefs.AutoExport,
					LocalizedPreferences.PrefAutoExportMode,
					LocalizedPreferences.DescAutoExportMode));

			// The precision is edited as an unsigned integer and given the bounds 0 and 15.
			configItems.Add(
				new NumericPreferenceConfigItem<int>(
					prefs.AutoExportPrecision,
					0, 15,
					TextBoxDataType.UnsignedInteger,
					LocalizedPreferences.PrefAutoExportPrecision,
					LocalizedPreferences.DescAutoExportPrecision));

			configItems.Add(
				new BooleanPreferenceConfigItem(
					prefs.AutoExportUseRelativeTime,
					LocalizedPreferences.PrefAutoExportUseRelativeTime,
					LocalizedPreferences.DescAutoExportUseRelativeTime));

			configItems.Add(
				new EnumPreferenceConfigItem<DecimalFormat>(
					prefs.AutoExportDecimalSeparator,
					LocalizedDataExport.DecimalFormat,
					LocalizedPreferences.DescAutoExportDecimalFormat));

			configItems.Add(
				new EnumPreferenceConfigItem<SeparatorType>(
					prefs.AutoExportValueSeparator,
					LocalizedDataExport.Separator,
					LocalizedPreferences.DescAutoExportSeparator));

			configItems.Add(
				new BooleanPreferenceConfigItem(
					prefs.AutoExportDoubleQuotesAroundValues,
					LocalizedDataExport.DoubleQuotesAroundValues,
					LocalizedPreferences.DescAutoExportDoubleQuotesAroundValues));
			return configItems;
		}

		public override string Name
		{
			get { return LocalizedPreferenceCategory.AutoExport; }
		}
	}
}
