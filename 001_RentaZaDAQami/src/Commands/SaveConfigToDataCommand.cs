/*
 * Rewrites the project configuration stored inside the open TDMS data file so that it matches the
 * live configuration. Once the user confirms, a busy-queue action reads and deserializes the
 * file's project XML. It then copies current channel names and colors onto the file's matching
 * channels, puts the current display tabs into that project and serializes it. The displays'
 * traces are swapped to the file's channel objects for serialization and restored afterwards. The
 * command is enabled only when the base idle check passes and the open data path ends in ".tdms".
 * The service's file-info event re-raises CanExecuteChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using MelvaVik;

using RentaZa.DAQami.Controls;
using RentaZa.DAQami.DataFiles;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Service;
using RentaZa.DAQami.ViewModels;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.DeviceModels;
using RentaZa.DAQami.ViewModels.Displays;

namespace RentaZa.DAQami.Commands
{
	public class SaveConfigToDataCommand : AcqIdleCommand
	{
		#region Constructor

		public SaveConfigToDataCommand()
		{
			// The weak subscription lets the service re-trigger CanExecute without holding a
			// strong reference to this command.
			WeakEventManager<HistoryDataService, FileInfoChangedEventArgs>.AddHandler( App.Services.HistoryDataService, nameof( HistoryDataService.FileInfoChanged ), OnFileInfoChanged );
		}

		void OnFileInfoChanged( object sender, FileInfoChangedEventArgs e )
		{
			FireCanExecuteChangedEvent();
		}

		#endregion // Constructor

		#region Command

		protected override async Task<object> DoExecuteAsync( object parameter )
		{
			// Any answer other than Yes, including closing the box, returns false before the file
			// is touched.
			if( MessageBoxResult.Yes != DAQamiMessageBox.Show( LocalizedDialogs.MessageOverwriteCurrentDataConfig, LocalizedDialogs.TitleOverwriteCurrentDataConfig, MessageBoxButton.YesNo, MessageBoxImage.Question ) )
				return false;

			var mainWindowViewModel     = (MainWindowViewModel)Application.Current.MainWindow.DataContext;
			var queue                   = mainWindowViewModel.BusyQueue;

			var path 			        = App.Services.HistoryDataService.DataFilePath;
			// The whole read-modify-write is wrapped in a delegate so the busy queue runs it under
			// the saving-configuration reason and returns its bool.
			Func<bool> action	        = () =>
			{
				var fileReader          = new TdmsStreamReader( path );
				// The file's own project is the starting point, so devices and channels recorded
				// in the file are kept and only updated.
				var originalXml         = fileReader.FileInfo.ProjectXml;

				// Deserialize original project
				DAQamiProjectSerializer.DeserializeProjectXml( originalXml, out DAQamiProjectSerializer.DAQamiConfigRoot project );

				// Get updated XML for the project
				var xml                 = GetUpdatedProjectXml( project, mainWindowViewModel );

				// Write updated project XML to the file
				TdmsStreamWriter.UpdateProjectXml( path, xml );

				return true;
			};

			// An exception surfacing from the queued operation is reported with its message in an
			// error dialog and yields false.
			try
			{
				bool result = await queue.StartOperationAsync( LocalizedBusyReasons.SavingConfiguration, action );
				return result;
			}
			catch( Exception e )
			{
				ErrorDialog.Show( LocalizedErrorMessages.Error_ConfigurationFileSaveException + e.Message );
				return false;
			}
		}

		/// <summary>
		/// Builds XML for the file's project with live names, colors and display layout, mapping
		/// each live channel to its counterpart object from the file. Live displays are left with
		/// their original traces before returning.
		/// </summary>
		private string GetUpdatedProjectXml( DAQamiProjectSerializer.DAQamiConfigRoot oldProject, MainWindowViewModel mainWindowViewModel )
		{
			// Cache the original traces for each display
			var tracesCache                                     = new Dictionary<DisplayModel, IEnumerable<ChannelModel>>();

			// Get the device manager from the original project
			var deviceManager                                   = (DeviceManagerSerializerObject) oldProject.Services.FirstOrDefault( obj => obj is DeviceManagerSerializerObject );
            
            // Keys are live channel models and values are the matching channel objects
            // deserialized from the file.
            var currentToOldChannelMap					        = new Dictionary<ChannelModel, ChannelModel>();

			// Reads the configured devices on the UI thread at Send priority, taking a snapshot
			// array.
			var devices									        = Util.InvokeOnUIThread<DeviceModel[]>( () => App.Services.DeviceManager.ConfiguredDevices.ToArray(), DispatcherPriority.Send );
			var newConfForOldDevices					        = deviceManager.ConfiguredDevices;

			foreach( var currentDevice in devices )
			{
				// A live device with no physical match in the file is skipped, so none of its
				// channels get mapped.
				DeviceModel accDevice   = newConfForOldDevices.FirstOrDefault( device => device.IsSamePhysicalDevice( currentDevice ) );
				if( accDevice == null )
					continue;

				foreach( var currentChannel in currentDevice.Channels )
				{
					var channel     = accDevice.Channels.FirstOrDefault( c => c.IsSamePhysicalChannel( currentChannel ) );
					if( channel == null )
						continue;

					currentToOldChannelMap[currentChannel] = channel;
				}
			}

			// Update the names of the channels just in case they changed during acquisition
			foreach( var pair in currentToOldChannelMap )
			{
				var key     = pair.Key;
				var value   = pair.Value;
				// Only the deserialized file objects change here; the live channel models are
				// read, not modified.
				value.Name  = key.Name;
				value.Color = key.Color;
			}

			// Update the displays
			Util.InvokeOnUIThread( () =>
			{
				// Remove the old displays
				oldProject.MainWindowViewModel.DisplayTabs.Clear();

				foreach( var displayPanel in mainWindowViewModel.DisplayTabs )
				{
					// The live tab objects themselves are placed in the old project, which is why
					// their traces must be swapped and then restored.
					oldProject.MainWindowViewModel.DisplayTabs.Add( displayPanel );

					foreach( var row in displayPanel.DisplayRows )
					{
						foreach( var display in row.Displays )
						{
							ChannelModel[] traces = Util.InvokeOnUIThread( () => display.Traces.ToArray(), DispatcherPriority.Send );

							// Cache the current display traces temporarily
							tracesCache[display] = traces;

							// Clear the traces temporarily
							display.ClearTraces();

							// Traces with no mapped counterpart are dropped from the saved layout.
							// For example, a display showing live channels A and B, where only A
							// exists in the file, serializes with just A's file channel.
							foreach( var trace in traces )
							{
								if( currentToOldChannelMap.ContainsKey( trace ) )
									display.AddTrace( currentToOldChannelMap[trace] );
							}
						}
					}
				}

			}, DispatcherPriority.Send );

			// Serialize the project
			var xml = DAQamiProjectSerializer.SerializeProject( oldProject );

			// Restore the display traces
			Util.InvokeOnUIThread( () =>
			{
				foreach( var displayPanel in mainWindowViewModel.DisplayTabs )
				{
					foreach( var row in displayPanel.DisplayRows )
					{
						foreach( var display in row.Displays )
						{
							// Clear the traces
							display.ClearTraces();
							// The cached array puts back every original trace in its original
							// order, including any that were dropped for the file.
							display.AddTraces( tracesCache[display] );
						}
					}
				}

			}, DispatcherPriority.Send );

			return xml;
		}

		#endregion // Command

		#region AcqIdleCommand

		public override bool CanExecute( object parameter )
		{
			if( !base.CanExecute( parameter ) )
				return false;

			var dataFilePath = App.Services.HistoryDataService.DataFilePath;
			if( string.IsNullOrEmpty( dataFilePath ) )
				return false;

			// EndsWith here is a case-sensitive comparison, so a path ending in ".TDMS" leaves the
			// command disabled.
			if( !dataFilePath.EndsWith( ".tdms" ) )
				return false;

			return true;
		}

		#endregion // AcqIdleCommand
	}
}
