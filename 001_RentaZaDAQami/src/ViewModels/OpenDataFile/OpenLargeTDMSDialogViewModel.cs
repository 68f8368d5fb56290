using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using RentaZa.DAQami.DataFiles;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Shared;
using NationalInstruments;
using Telerik.Windows.Controls;

namespace RentaZa.DAQami.ViewModels.OpenDataFile
{
	public class OpenLargeTDMSDialogViewModel : ViewModel
	{
		// The .NET pattern is different, but here we use System.Globalization so that it is worldwide.
		// Relying on .NET pattern (over NI) because of 24h time conflict.
		// Relying on short date for CurrentCutlure
		public static string DatePattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
		/// <summary>
		/// Precise time format with 3 fractional digits, matching the millisecond rounding of the
		/// window bounds.
		/// </summary>
		public static string TimePattern = TimeFormatter.GetPreciseTimeFormat(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern, 3);
		public static string DateTimePattern = DatePattern + " " + TimePattern;
		/// <summary>
		/// Tolerance of one nanosecond in seconds; it stops the mutually updating setters from
		/// looping on rounding noise.
		/// </summary>
		private const double APPROX_EQUALS_EPSILON = 0.000000001;

		private TdmsDataFileInfo _fileInfo;
		private string _headerMessage;
		private double _scrollBarThumbWidth;
		
		private PrecisionDateTime _startDateTime;
		private readonly PrecisionDateTime _minStartDateTime;
		private readonly PrecisionDateTime _maxStartDateTime;

		private PrecisionDateTime _endDateTime;
		private readonly PrecisionDateTime _minEndDateTime;
		private readonly PrecisionDateTime _maxEndDateTime;

		private double _relativeStartTime;
		private readonly double _maxRelativeStartTime;

		private double _relativeEndTime;
		private readonly double _maxRelativeEndTime;

		private bool? _dialogResult;

		private ICommand _okButtonCommand;

		public OpenLargeTDMSDialogViewModel(TdmsDataFileInfo fileInfo)
		{
			_fileInfo = fileInfo;

			IList<TdmsSubsystemInfo> subsystems = fileInfo.Subsystems;
			
			// Window bounds are widened to whole milliseconds: start rounded down, end rounded up.
			_minStartDateTime = new PrecisionDateTime(subsystems.Min(subsystem => subsystem.StartTime)).RoundDownMillisecondsP();
			PrecisionDateTime maxEndTime = new PrecisionDateTime(subsystems.Max(subsystem => subsystem.EndTime)).RoundUpMillisecondsP();
			
			double totalDuration = maxEndTime.Subtract(_minStartDateTime).TotalSeconds;
			// Throws on an empty subsystem list, and a scan rate of zero makes the window width
			// infinite.
			double maxScanRate = subsystems.Max(subsystem => subsystem.ScanRate);

			// Window width in seconds is 1,000,000 scans at the fastest rate; at 10,000 Hz that is
			// 100 s.
			_scrollBarThumbWidth = (1000000.0 / maxScanRate).RoundDownMilliseconds();

			// Negative when the file is shorter than the window, so the clamps below get a max
			// below their min.
			_maxRelativeStartTime = totalDuration - ScrollBarThumbWidth;
			_maxStartDateTime = _minStartDateTime.AddSeconds(_maxRelativeStartTime);
			
			_maxRelativeEndTime = totalDuration;
			_maxEndDateTime = _minStartDateTime.AddSeconds(_maxRelativeEndTime);

			_minEndDateTime = _minStartDateTime.AddSeconds(ScrollBarThumbWidth);

			// StartDateTime is set before the relative times, because its setter also drives
			// EndDateTime and RelativeStartTime.
			StartDateTime = _minStartDateTime;
			EndDateTime = _startDateTime.AddSeconds(ScrollBarThumbWidth);

			RelativeStartTime = 0.0;
			RelativeEndTime = ScrollBarThumbWidth;

			string fileName = Path.GetFileName(fileInfo.FileName);
			HeaderMessage = string.Format(LocalizedDialogs.LargeTDMSFileHeader, fileName);

			_okButtonCommand = new DelegateCommand(DoOkButtonCommand);
		}

		private void DoOkButtonCommand(object obj)
		{
			DialogResult = true;
		}

		public string HeaderMessage
		{
			get { return _headerMessage; }
			private set
			{
				if (_headerMessage != value)
				{
					_headerMessage = value;
					OnPropertyChanged("HeaderMessage");
				}
			}
		}

		public double ScrollBarThumbWidth
		{
			get { return _scrollBarThumbWidth; }
		}

		private bool ApproxEquals(double a, double b)
		{
			return Math.Abs(a - b) < APPROX_EQUALS_EPSILON;
		}

		private bool ApproxEquals(PrecisionDateTime a, PrecisionDateTime b)
		{
			return Math.Abs(a.Subtract(b).TotalSeconds) < APPROX_EQUALS_EPSILON;
		}

		#region Start Time Properties

		public PrecisionDateTime? StartDateTime
		{
			get { return _startDateTime; }
			private set
			{
				if (!value.HasValue)
				{
					return;
				}

				PrecisionDateTime newStartDateTime = value.Value.Clamp(MinStartDateTime, MaxStartDateTime);
				// Compared with tolerance so the chain StartDateTime, EndDateTime,
				// RelativeStartTime, StartDateTime stops once the values agree.
				if (!ApproxEquals(_startDateTime, newStartDateTime))
				{
					_startDateTime = newStartDateTime;
					OnPropertyChanged("StartDateTime");

					// if StartDateTime is set then Endtime should get updated accordingly
					EndDateTime = newStartDateTime.AddSeconds(ScrollBarThumbWidth);

					// if StartDateTime changes than relative start needs to be updated as well
					RelativeStartTime = newStartDateTime.Subtract(_minStartDateTime).TotalSeconds;
				}
			}
		}

		public PrecisionDateTime MinStartDateTime
		{
			get { return _minStartDateTime; }
		}

		public PrecisionDateTime MaxStartDateTime
		{
			get { return _maxStartDateTime; }
		}
		#endregion

		#region EndTime Properties

		public PrecisionDateTime? EndDateTime
		{
			get { return _endDateTime; }
			set
			{
				if (!value.HasValue)
				{
					return;
				}

				// The end range is the start range shifted by the window width, so clamping the
				// end keeps the start within its own range.
				PrecisionDateTime newEndDateTime = value.Value.Clamp(MinEndDateTime, MaxEndDateTime);
				if (!ApproxEquals(_endDateTime, newEndDateTime))
				{
					_endDateTime = newEndDateTime;
					OnPropertyChanged("EndDateTime");

					// if EndDateTime changes then StartDateTime needs to be updated accordingly to keep the 
					// ScrollBarThumbWidth time span moving with user interactions on the end time control
					StartDateTime = newEndDateTime.AddSeconds(-ScrollBarThumbWidth);
				}
			}
		}

		public PrecisionDateTime MinEndDateTime
		{
			get { return _minEndDateTime; }
		}

		public PrecisionDateTime MaxEndDateTime
		{
			get { return _maxEndDateTime; }
		}

		#endregion

		#region RelativeStartTime Properties

		public double RelativeStartTime
		{
			get { return _relativeStartTime; }
			set
			{
				// there should be no regard for start relative time of greater than MaxRelativeStartTime
				value = value.Clamp(0, MaxRelativeStartTime);

				if (!ApproxEquals(_relativeStartTime, value))
				{
					_relativeStartTime = value;
					OnPropertyChanged("RelativeStartTime");

					// RelativeEndTime needs to be updated if the RelativeStartTime changes
					RelativeEndTime = value + ScrollBarThumbWidth;

					// normal scrollbar fixed width drag
					StartDateTime = _minStartDateTime.AddSeconds(value); 
				}
			}
		}

		public double MaxRelativeStartTime
		{
			get { return _maxRelativeStartTime; }
		}
		#endregion

		#region RelativeEngTime Properties

		public double RelativeEndTime
		{
			get { return _relativeEndTime; }
			set
			{
				// there should be no regard for end relative time values less than ScrollBarThumbWidth or values
				// greater than MaxRelativeEndTime
				value = value.Clamp(ScrollBarThumbWidth, MaxRelativeEndTime);

				if (!ApproxEquals(_relativeEndTime, value))
				{
					_relativeEndTime = value;
					OnPropertyChanged("RelativeEndTime");

					// RelativeStartTime needs to be updated if the end time relative changes as it maintains the width between the two values
					// but needs to shift the RelativieStartTime as well
					RelativeStartTime = value - ScrollBarThumbWidth;
				}
			}
		}

		public double MaxRelativeEndTime
		{
			get { return _maxRelativeEndTime; }
		}
		#endregion

		#region Dialog Result Properties
		public ICommand OkButtonCommand
		{
			get { return _okButtonCommand; }
		}

		public bool? DialogResult
		{
			get
			{
				return _dialogResult;
			}
			set
			{
				if (_dialogResult == value)
				{
					return;
				}
				this._dialogResult = value;
				// Setting true lets the bound view close the dialog as accepted.
				this.OnPropertyChanged(() => this.DialogResult);
			}
		}
		#endregion

	}
}
