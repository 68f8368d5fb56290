/*
 * Keeps two most-recently-used path lists, one for configuration files and one for data files,
 * each stored in a preferences value (MruCfg or MruDat) and capped at four entries. Adding a path
 * moves it to the front and drops the oldest entries past the cap. Removal deletes one matching
 * path.
 */
using System.Collections.Generic;
using RentaZa.DAQami.Helpers;

namespace RentaZa.DAQami.Helpers
{
	public static class RecentFiles
	{
		private const int MAX_MRU_CONFIG_FILES = 4;
		private const int MAX_MRU_DATA_FILES = 4;

		public static void AddRecentConfigFile(string fullPath)
		{
			UpdateRecentFilesList(App.Services.Preferences.MruCfg.Value, fullPath, MAX_MRU_CONFIG_FILES);
		}

		/// <summary>
		/// Removing before inserting drops an earlier copy of the path. For example, [a,b,c,d] plus
		/// c gives [c,a,b,d], and adding e to that gives [e,c,a,b] once d is trimmed from the end.
		/// </summary>
		private static void UpdateRecentFilesList(List<string> list, string fullPath, int maxLength)
		{
			list.Remove(fullPath);

			list.Insert(0, fullPath);

			while (list.Count > maxLength)
			{
				list.RemoveAt(list.Count - 1);
			}
		}

		public static void AddRecentDataFile(string fullPath)
		{
			UpdateRecentFilesList(App.Services.Preferences.MruDat.Value, fullPath, MAX_MRU_DATA_FILES);
		}

		public static List<string> GetRecentConfigFiles()
		{
			return App.Services.Preferences.MruCfg.Value;
		}

		public static List<string> GetRecentDataFiles() { return App.Services.Preferences.MruDat.Value; }

		public static void RemoveRecentDataFile(string dataFilePath)
		{
			App.Services.Preferences.MruDat.Value.Remove(dataFilePath);
		}

		internal static void RemoveRecentConfigFile(string configFilePath)
		{
			App.Services.Preferences.MruCfg.Value.Remove(configFilePath);
		}
	}
}
