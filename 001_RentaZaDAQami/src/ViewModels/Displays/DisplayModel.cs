/*
 * Base view model for a display that shows an ordered list of channel traces, with a selected
 * trace, a name, a width and a theme, and that saves and restores these through a key-value
 * dictionary. Traces enter and leave through the Insert, Move, Remove and Clear methods, which
 * also subscribe to or unsubscribe from each channel's IsActive change, so a channel that becomes
 * inactive is removed through InvokeOnUIThread. Acquisition state changes make the settings and
 * clipboard commands re-check CanExecute, and both are enabled only while the scan state is Idle.
 * Copying to the clipboard renders through a delegate the view assigns, converts the result to a
 * GDI+ bitmap and retries when the clipboard throws COM errors. Derived displays supply the
 * display type, minimum sizes, zoom and cursor flags, the context menu and the add-trace checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Resources;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.Displays.GraphHelpers;
using RentaZa.DAQami.ViewModels.Displays.Zoom;
using RentaZa.DAQami.ViewModels.MenuItems;
using MelvaVik;
using Telerik.Windows.Controls;

using Clipboard = System.Windows.Clipboard;
using Color = System.Windows.Media.Color;
using Point = System.Drawing.Point;

namespace RentaZa.DAQami.ViewModels.Displays
{
	public abstract class DisplayModel : ViewModel, IGalsarenSerializable
	{
		#region SerializerKeys helper class

		/// <summary>
		/// The deserializing constructor reads values back under these same keys, so renaming one
		/// means dictionaries saved under the old key fall back to defaults or, for Traces, are not
		/// found.
		/// </summary>
		private static class SerializerKeys
		{
			public const string Traces = "Traces";
			public const string Name = "Name";
			public const string Theme = "Theme";
			public const string DarkTheme = "DarkTheme";
			public const string LightTheme = "LightTheme";
			public const string Width = "Width";
		}
		#endregion

		/// <summary>
		/// Built once, from the culture current when the type is first used: the short date, a
		/// space, then the long time, e.g. "M/d/yyyy h:mm:ss tt" under en-US.
		/// </summary>
		protected static readonly string _dateTimeFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
		protected static readonly string _timeFormat = CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;

		private ChannelModel _selectedTrace;
		private DelegateCommand _showSettingsCommand;
		private DelegateCommand _removeTrace;
		private DelegateCommand _copyToClipboard;
		private double _width;
		private DisplayTheme _displayTheme;
		private Color _selectionColor;
		private string _name;

		/// <summary>
		/// Mutable backing list. Outside code sees it only through _tracesAsReadOnly, which
		/// reflects every change, so all edits must go through the trace methods below.
		/// </summary>
		private ObservableCollection<ChannelModel> _traces;
		private ReadOnlyObservableCollection<ChannelModel> _tracesAsReadOnly;

		public abstract bool ShowCursorButtons { get; }
		public abstract bool ShowZoomButtons { get; }
		public abstract ZoomLevelViewModel ZoomLevelVm { get; }

		public abstract bool CanAddTraces(IEnumerable<ChannelModel> channelsToAdd, out string errorText);
		public abstract bool CanAddTrace(ChannelModel channelToAdd, out string errorText);

		protected abstract void DoShowSettings(object parameter);

		private DelegateCommand _enableCursorACommand;
		private DelegateCommand _enableCursorBCommand;

		/// <summary>
		/// Both cursors are created with the instance, so CursorA and CursorB never return null.
		/// </summary>
		private CursorViewModel _cursorA = new CursorViewModel();
		private CursorViewModel _cursorB = new CursorViewModel();
		private bool _cursorsEnabled;

		/// <summary>
		/// Abstract initialization code
		/// </summary>
		public DisplayModel()
		{
			// In the designer, Init and trace setup are skipped, so _traces stays null there.
			if (!IsDesignTime)
			{
				Init();
				var theme = App.Services.Preferences.DefaultDisplayTheme.Value;
				// DisplayType and MinContainerWidth are abstract members read from this base
				// constructor, so derived overrides must not rely on fields set in the derived
				// constructor body.
				InvokeOnUIThread(
					() =>
					{
						this._traces = new ObservableCollection<ChannelModel>();
						this._tracesAsReadOnly = new ReadOnlyObservableCollection<ChannelModel>(this._traces);
						this.Name = this.DisplayType.Name;
						this.DisplayTheme = theme;
					});
			}
		}

		/// <summary>
		/// Abstract initialization code
		/// </summary>
		public DisplayModel(DeserializationResult properties)
		{
			Init();
			// A missing name or width falls back to the display type's name or the minimum width.
			// Traces is read with GetValue and no default.
			var name = properties.TryGetValue(SerializerKeys.Name, this.DisplayType.Name);
			var channels = properties.GetValue<IList<ChannelModel>>(SerializerKeys.Traces);
			var themeString = properties.TryGetValue(SerializerKeys.Theme, SerializerKeys.LightTheme);
			// Any theme string other than "DarkTheme", including a missing one, gives the light
			// theme.
			var theme = (themeString == SerializerKeys.DarkTheme ? DisplayThemes.DarkTheme : DisplayThemes.LightTheme);
			var width = properties.TryGetValue(SerializerKeys.Width, this.MinContainerWidth);

			Util.InvokeOnUIThread(
				() =>
				{
					this._traces = new ObservableCollection<ChannelModel>(channels);
					this._tracesAsReadOnly = new ReadOnlyObservableCollection<ChannelModel>(this._traces);

					// Keep track of the traces this display is responsible for
					foreach (var cm in channels)
					{
						// Each restored channel is subscribed so that a later deactivation removes
						// it from this display.
						SubscribeChannelEvents(cm);
					}

					// With no channels this is null, which the SelectedTrace setter ignores, so
					// the selection stays unset.
					this.SelectedTrace = this._traces.FirstOrDefault();
					this.Name = name;
					this.DisplayTheme = theme;
					this.Width = width;
				},
				DispatcherPriority.Send);


		}

		/// <summary>
		/// The weak handler lets the long-lived data service keep raising state changes without
		/// holding this display alive. Init has to run before RemoveDisplayCommand is assigned,
		/// because that setter writes into _removeDisplayMenuItem.
		/// </summary>
		private void Init()
		{
			var dataService = App.Services.AcquisitionDataService;
			var scanState = dataService.State;
			WeakEventManager<AcquisitionDataService, AcquisitionStateChangedEventArgs>.AddHandler(
				App.Services.AcquisitionDataService,
				"AcquisitionStateChanged",
				OnAcquisitionStateChanged);

			this._showSettingsCommand = new DelegateCommand(DoShowSettings, CanShowSettings);
			this._removeTrace = new DelegateCommand(this.DoRemoveTrace);
			this._copyToClipboard = new DelegateCommand(DoCopyDisplayToClipboard, CanCopyToClipboard);
			this._removeDisplayMenuItem = new CommandMenuItemViewModel(LocalizedMenuItems.RemoveDisplay, RemoveDisplayCommand);
			this._removeDisplayMenuItem.CommandParameter = this;
		}

		/// <summary>
		/// Traces are copied to an array, so the dictionary holds a snapshot. Any theme other than
		/// DarkTheme is saved as LightTheme.
		/// </summary>
		public virtual IDictionary<string, object> GetSerializableProperties()
		{
			var retVal = new Dictionary<string, object>();

			retVal.Add(SerializerKeys.Name, this.Name);
			retVal.Add(SerializerKeys.Traces, this.Traces.ToArray());
			retVal.Add(SerializerKeys.Width, this.Width);

			var theme = (this.DisplayTheme == DisplayThemes.DarkTheme) ? SerializerKeys.DarkTheme : SerializerKeys.LightTheme;
			retVal.Add(SerializerKeys.Theme, theme);

			return retVal;
		}

		#region Cursors and Zoom
		public DelegateCommand EnableCursorACommand
		{
			get { return this._enableCursorACommand; }
			protected set
			{
				if (this._enableCursorACommand != value)
				{
					this._enableCursorACommand = value;
					OnPropertyChanged("EnableCursorACommand");
				}
			}
		}
		public DelegateCommand EnableCursorBCommand
		{
			get { return this._enableCursorBCommand; }
			protected set
			{
				if (this._enableCursorBCommand != value)
				{
					this._enableCursorBCommand = value;
					OnPropertyChanged("EnableCursorBCommand");
				}
			}
		}

		public CursorViewModel CursorA
		{
			get { return this._cursorA; }
		}

		public CursorViewModel CursorB
		{
			get { return this._cursorB; }
		}

		/// <summary>
		/// Turning cursors off also unchecks both cursor toggles. Turning them on leaves the
		/// toggles unchecked.
		/// </summary>
		public bool CursorsEnabled
		{
			get { return this._cursorsEnabled; }
			set
			{
				if (this._cursorsEnabled != value)
				{
					this._cursorsEnabled = value;
					OnPropertyChanged("CursorsEnabled");

					if (!value)
					{
						// Turn off the button toggles if we're turning off the cursor feature
						CursorA.Checked = false;
						CursorB.Checked = false;
					}
				}
			}
		}
		#endregion

		#region Traces

		/// <summary>
		/// Add traces to this display.
		/// </summary>
		/// <param name="traces">The traces to move.</param>
		/// <param name="index">The index for the new traces.</param>
		public virtual void InsertTraces(int index, IEnumerable<ChannelModel> traces)
		{
			// Traces are inserted in reverse at the same index so they keep their given order.
			// E.g. inserting [A,B] at 1 into [X,Y]: B gives [X,B,Y], then A gives [X,A,B,Y].
			// Channels already present are not inserted again.
			foreach (var cm in traces.Reverse())
			{
				SubscribeChannelEvents(cm);
				if (!this._traces.Contains(cm))
					this._traces.Insert(index, cm);
			}

			// When there is no selection, or the selected trace is no longer listed, the first
			// trace becomes selected.
			if (this.SelectedTrace == null || !this.Traces.Contains(this.SelectedTrace))
			{
				if (Traces.Count > 0)
				{
					this.SelectedTrace = Traces[0];
				}
			}
		}

		/// <summary>
		/// Unlike InsertTraces, this selects the inserted channel itself when there is no valid
		/// selection.
		/// </summary>
		public virtual void InsertTrace(int index, ChannelModel cm)
		{
			SubscribeChannelEvents(cm);
			if (!this._traces.Contains(cm))
				this._traces.Insert(index, cm);
			if (this.SelectedTrace == null || !this.Traces.Contains(this.SelectedTrace))
				this.SelectedTrace = cm;
		}

		public void AddTrace(ChannelModel cm)
		{
			InsertTrace(this._traces.Count, cm);
		}

		public void AddTraces(IEnumerable<ChannelModel> traces)
		{
			InsertTraces(this._traces.Count, traces);
		}

		/// <summary>
		/// Returns the previous index. It throws when the channel isn't listed, and
		/// ObservableCollection.Move throws when newIndex is out of range.
		/// </summary>
		public virtual int MoveTrace(int newIndex, ChannelModel cm)
		{
			var oldIndex = this._traces.IndexOf(cm);
			if (oldIndex < 0)
				throw new InvalidOperationException("ChannelModel not found in Traces");

			this._traces.Move(oldIndex, newIndex);
			return oldIndex;
		}

		public virtual void RemoveTrace(ChannelModel cm)
		{
			UnsubscribeChannelEvents(cm);

			this._traces.Remove(cm);

			// When the selected trace is removed, selection moves to the first remaining trace.
			if (this.SelectedTrace == cm)
			{
				if (Traces.Count > 0)
				{
					this.SelectedTrace = Traces[0];
				}
				else
				{
					this.SelectedTrace = null;
				}
			}
		}

		public virtual void ClearTraces()
		{
			// Every channel is unsubscribed before the list is emptied, so no IsActive handlers
			// remain attached to removed channels.
			foreach (var cm in this.Traces)
				UnsubscribeChannelEvents(cm);

			this._traces.Clear();
			this.SelectedTrace = null;
		}

		protected virtual void SubscribeChannelEvents(ChannelModel cm)
		{
			// Only IsActive changes are routed to this display, through the weak
			// PropertyChangedEventManager.
			PropertyChangedEventManager.AddHandler(
				cm,
				OnChannelActiveStateChanged,
				"IsActive");
		}

		protected virtual void UnsubscribeChannelEvents(ChannelModel cm)
		{
			PropertyChangedEventManager.RemoveHandler(
				cm,
				OnChannelActiveStateChanged,
				"IsActive");
		}

		public ICommand RemoveTraceCommand
		{
			get { return this._removeTrace; }
		}

		private void DoRemoveTrace(object parameter)
		{
			this.RemoveTrace((ChannelModel)parameter);
		}

		public ReadOnlyObservableCollection<ChannelModel> Traces
		{
			get { return this._tracesAsReadOnly; }
		}

		public virtual ChannelModel SelectedTrace
		{
			get { return this._selectedTrace; }
			set
			{
				// A null value is ignored, so the selection cannot be cleared through this setter.
				if (value == null)
					return;

				if (this._selectedTrace != value)
				{
					this._selectedTrace = value;
					OnPropertyChanged(() => SelectedTrace);
				}
			}
		}

		public bool CanAddTraces(IEnumerable<ChannelModel> channelsToAdd)
		{
			string errorText;
			return CanAddTraces(channelsToAdd, out errorText);
		}

		public bool CanAddTrace(ChannelModel channelToAdd)
		{
			string errorText;
			return CanAddTrace(channelToAdd, out errorText);
		}

		public bool CanMoveTrace(ChannelModel channelToAdd)
		{
			string errorText;
			return CanMoveTrace(channelToAdd, out errorText);
		}

		/// <summary>
		/// Moving is allowed only while acquisition is Idle. In any other state it returns false
		/// with a localized message.
		/// </summary>
		public bool CanMoveTrace(ChannelModel channelToAdd, out string errorText)
		{
			// We lock down the display's channels during acquisition. We'll return early if we are acquiring.
			var scanState = App.Services.AcquisitionDataService.State;
			if (scanState != ScanStatus.Idle)
			{
				errorText = LocalizedErrorMessages.Error_CannotAddOrMoveChannelsDuringAcquisition;
				return false;
			}

			errorText = string.Empty;
			return true;
		}

		private void OnChannelActiveStateChanged(object sender, EventArgs args)
		{
			var cm = (ChannelModel)sender;
			// Only a change to inactive removes the trace. Reactivating a channel does not add it
			// back.
			if (!cm.IsActive)
			{
				InvokeOnUIThread(() => this.RemoveTrace(cm));
			}
		}
		#endregion

		#region Menu

		public ICommand ShowSettingsCommand
		{
			get { return this._showSettingsCommand; }
		}

		private CommandMenuItemViewModel _removeDisplayMenuItem;

		protected CommandMenuItemViewModel RemoveDisplayMenuItem
		{
			get { return this._removeDisplayMenuItem; }
		}

		private ICommand _removeDisplayCommand;
		
		public ICommand RemoveDisplayCommand
		{
			get { return this._removeDisplayCommand; }
			// The command is also pushed into the remove-display menu item, so the menu and this
			// property always use the same command.
			set
			{
				if (this._removeDisplayCommand != value)
				{
					this._removeDisplayCommand = value;
					OnPropertyChanged("RemoveDisplayCommand");
					_removeDisplayMenuItem.Command = value;
				}
			}
		}

		public abstract IList<MenuItemViewModel> ContextMenu { get; }

		#endregion

		#region Overrides

		/// <summary>
		/// Both commands depend on the scan being Idle, so their CanExecute state must be
		/// re-queried on every state change.
		/// </summary>
		protected virtual void OnAcquisitionStateChanged(object sender, AcquisitionStateChangedEventArgs args)
		{
			this._showSettingsCommand.InvalidateCanExecute();
			this._copyToClipboard.InvalidateCanExecute();
		}
		#endregion

		#region Display Editable Settings
		public string Name
		{
			get { return this._name; }
			set
			{
				if (this._name == value)
					return;

				this._name = value;
				OnPropertyChanged(() => Name);
			}
		}

		public double Width
		{
			get { return this._width; }
			set
			{
				// Values below the minimum are clamped. E.g. with a minimum of 300, setting 200
				// stores 300.
				if (value < this.MinContainerWidth)
					value = this.MinContainerWidth;

				if (this._width != value)
				{
					this._width = value;
					OnPropertyChanged(() => Width);
				}
			}
		}

		public DisplayTheme DisplayTheme
		{
			get
			{
				return this._displayTheme;
			}
			set
			{
				// The comparison and the change run inside InvokeOnUIThread at Send priority. The
				// light theme uses swatch F1 for selection, and every other theme uses the colour
				// from "#FFFFFFFF".
				Util.InvokeOnUIThread(
					() =>
					{
						if (this._displayTheme == value)
							return;

						this._displayTheme = value;
						OnPropertyChanged(() => DisplayTheme);

						if (this._displayTheme == DisplayThemes.LightTheme)
						{
							this.SelectionColor = ColorSwatches.BrushSwatchF1.Color;
						}
						else
						{
							this.SelectionColor = ColorSwatches.GetColorFromHexa("#FFFFFFFF").Color;
						}
					}
				, DispatcherPriority.Send);
			}
		}

		public Color SelectionColor
		{
			get { return this._selectionColor; }
			set
			{
				if (this._selectionColor != value)
				{
					this._selectionColor = value;
					OnPropertyChanged(() => SelectionColor);
				}
			}
		}

		#endregion

		private bool CanShowSettings(object parameter)
		{
			return App.Services.AcquisitionDataService.State == ScanStatus.Idle;
		}

		/// <summary>
		/// Gives the decimal places needed for a positive value as ceil(log10(1/value)). E.g. 0.05
		/// gives log10(20)=1.30, so 2; 0.001 gives 3; values of 1 or more give a negative log, so
		/// 0; zero gives 0.
		/// </summary>
		protected static int GetRequiredAccuracy(double value)
		{
			if (value == 0)
			{
				return 0;
			}

			var temp = Math.Log10((1 / value));
			if (temp < 0)
			{
				return 0;
			}

			return (int)Math.Ceiling(temp);
		}

		protected override void Dispose(bool disposing)
		{
			// Clearing traces unsubscribes this display from every channel before disposal.
			if (disposing)
				ClearTraces();

			base.Dispose(disposing);
		}

		public BitmapSource DragImage { get; private set; }

		/// <summary>
		/// GetDisplayAsBitmapSource must be assigned before this is called. DragImage keeps the
		/// snapshot from the last call.
		/// </summary>
		public void UpdateDragImage()
		{
			DragImage = GetDisplayAsBitmapSource();
		}

		private bool CanCopyToClipboard(object obj)
		{
			return App.Services.AcquisitionDataService.State == ScanStatus.Idle;
		}

		public ICommand CopyToClipboard
		{
			get { return this._copyToClipboard; }
		}

		private void DoCopyDisplayToClipboard(object parameter)
		{
			var myBitmapSource = GetDisplayAsBitmapSource();
			// Nothing is copied when the render delegate returns null.
			if (myBitmapSource != null)
			{
				//This is a known issue with the clipboard, sometimes it is locked by another process. Since this is a known
				//issue the recommended procedure is to try again when COMException is thrown.
				var success = true;
				// Here "success" is true while the copy is still failing. There are up to five
				// attempts with a 1 ms pause after each COMException, and it stays true only if
				// all five fail, which triggers the error dialog.
				for (int i = 0; i < 5 && success != false; i++)
				{
					try
					{
						Clipboard.SetDataObject(GetBitmap(myBitmapSource), true);
						success = false;
					}
					catch (COMException)
					{
						Thread.Sleep(1);
						success = true;
					}
				}

				if (success)
				{
					ErrorDialog.Show(LocalizedErrorMessages.Error_ClipboardCopyFailure);
				}
			}
		}

		private System.Drawing.Bitmap GetBitmap(BitmapSource source)
		{
			// Pixels are copied raw into a 32-bit premultiplied ARGB bitmap, so the source should
			// be 32 bits per pixel with premultiplied alpha for the image to come out right.
			var bmp = new System.Drawing.Bitmap(
			source.PixelWidth,
			source.PixelHeight,
			System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
			var data = bmp.LockBits(
				new System.Drawing.Rectangle(Point.Empty, bmp.Size),
				System.Drawing.Imaging.ImageLockMode.WriteOnly,
				System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
			// Int32Rect.Empty copies the whole source, and the buffer size is Height × Stride of
			// the locked GDI+ bitmap.
			source.CopyPixels(
				Int32Rect.Empty,
				data.Scan0,
				data.Height * data.Stride,
				data.Stride);
			bmp.UnlockBits(data);

			return bmp;
		}

		/// <summary>
		/// Assigned from outside this class. Both the clipboard copy and UpdateDragImage render
		/// through it.
		/// </summary>
		public Func<BitmapSource> GetDisplayAsBitmapSource { get; set; }

		/// <summary>
		/// Serves as the lower bound in the Width setter and as the default width when
		/// deserializing.
		/// </summary>
		public abstract double MinContainerWidth { get; }
		public abstract double MinContainerHeight { get; }

		public abstract DisplayType DisplayType { get; }
	}
}
