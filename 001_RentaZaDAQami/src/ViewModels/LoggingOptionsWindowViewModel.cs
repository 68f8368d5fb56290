/*
 * Edits the data logger's destination path and write mode through a local copy. The constructor
 * loads both values from the logger, and binding or OpenBrowseDialog can change them.
 * AcceptChanges checks the path and writes both values back to the logger, and it is the only
 * method that does so.
 */
using System;
using System.IO;
using System.Linq;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Service;

namespace RentaZa.DAQami.ViewModels
{
	internal class LoggingOptionsWindowViewModel : ViewModel
	{
		private string _targetFile;
		private DataLoggerMode _writeMode;

		public LoggingOptionsWindowViewModel()
		{
			if (!DAQamiViewModelBase.IsDesignTime)
			{
				var logger = App.Services.DataLogger;
				// The extension is forced to .tdms. For example, "run1.dat" becomes "run1.tdms",
				// and "run1" also becomes "run1.tdms".
				TargetFile = Path.ChangeExtension(logger.UnresolvedDestination, ".tdms");
				WriteMode = logger.LoggerMode;
			}
		}

		internal void OpenBrowseDialog()
		{
			var result = FileDialogs.SaveDataFile();
			// A null result from the save dialog leaves the current path as it is.
			if (result != null)
			{
				TargetFile = result;
			}
		}

		public DataLoggerMode WriteMode
		{
			get { return _writeMode; }
			set
			{
				if (_writeMode != value)
				{
					_writeMode = value;
					OnPropertyChanged(() => WriteMode);
				}
			}
		}

		public string TargetFile
		{
			get { return _targetFile; }
			set
			{
				if (_targetFile != value)
				{
					_targetFile = value;
					OnPropertyChanged(() => TargetFile);
				}
			}
		}


		/// <summary>
		/// The invalid path characters are fetched once and shared by all instances.
		/// </summary>
		private static readonly char[] INVALID_PATH_CHARS = Path.GetInvalidPathChars();
		public bool AcceptChanges()
		{
			// An empty path, or one that holds any invalid path character, shows an error and
			// returns false without touching the logger.
			if (string.IsNullOrEmpty(TargetFile) || TargetFile.Any(c => INVALID_PATH_CHARS.Contains(c)))
			{
				ErrorDialog.Show(LocalizedErrorMessages.Error_InvalidDataFilePath);
				return false;
			}
			var logger = App.Services.DataLogger;
			// The .tdms extension is forced again, because TargetFile may have been edited or
			// browsed to any extension.
			logger.UnresolvedDestination = Path.ChangeExtension(TargetFile, ".tdms");
			logger.LoggerMode = WriteMode;
			return true;
		}
	}
}
