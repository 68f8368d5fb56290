/*
 * Fills a preview window. A CSVDataExporter, built from the export directory and options, is asked
 * for a preview of PREVIEW_DATA_COUNT samples, and each returned PreviewInfo becomes a
 * PreviewTabViewModel. The tab collections are created on the UI thread and the first tab is
 * selected. The options passed in are returned unchanged to the base class through
 * GetCurrentOptions.
 */
using RentaZa.DAQami.DataExporters;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.LocalizedResources;
using RentaZa.DAQami.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;

namespace RentaZa.DAQami.ViewModels.DataExport
{
    public class DataExportPreviewWindowViewModel : DataExportingViewModel
    {
        private const int PREVIEW_DATA_COUNT = 50;

        private string _previewDataCountText;
        private ReadOnlyObservableCollection<PreviewTabViewModel> _previewItemsAsReadOnly;
        private ObservableCollection<PreviewTabViewModel> _previewItems;
        private PreviewTabViewModel _selectedPreviewItem;
        private readonly ExportOptions _options;

        public DataExportPreviewWindowViewModel(string exportDir, ExportOptions options)
            : base(exportDir)
        {
            _options = options;

            CSVDataExporter exporter = new CSVDataExporter(exportDir, options);
            // The preview is read once, in the constructor; the tabs hold fixed text afterwards.
            var previews = exporter.GetPreview(PREVIEW_DATA_COUNT);
            var tabViewModels = new List<PreviewTabViewModel>(previews.Count);
            foreach (PreviewInfo previewInfo in previews)
            {
                tabViewModels.Add(new PreviewTabViewModel(previewInfo.Header, previewInfo.Text));
            }

            // The label always uses the constant 50, whatever number of preview entries the
            // exporter returned.
            PreviewDataCountText = string.Format(LocalizedLabels.DisplayingNumSamples, PREVIEW_DATA_COUNT);

            // Runs at Send priority; with no previews, FirstOrDefault returns null and
            // SelectedPreviewItem stays null.
            Util.InvokeOnUIThread(() =>
                {
                    _previewItems = new ObservableCollection<PreviewTabViewModel>(tabViewModels);
                    _previewItemsAsReadOnly = new ReadOnlyObservableCollection<PreviewTabViewModel>(_previewItems);

                    SelectedPreviewItem = tabViewModels.FirstOrDefault();
                }, DispatcherPriority.Send);
        }

        protected override ExportOptions GetCurrentOptions()
        {
            return _options;
        }

        public ReadOnlyObservableCollection<PreviewTabViewModel> PreviewItems
        {
            get { return _previewItemsAsReadOnly; }
        }

        public PreviewTabViewModel SelectedPreviewItem
        {
            get { return _selectedPreviewItem; }
            set
            {
                if (_selectedPreviewItem != value)
                {
                    _selectedPreviewItem = value;
                    OnPropertyChanged("SelectedPreviewItem");
                }
            }
        }

        public string PreviewDataCountText
        {
            get { return _previewDataCountText; }
            set
            {
                if (_previewDataCountText != value)
                {
                    _previewDataCountText = value;
                    OnPropertyChanged("PreviewDataCountText");
                }
            }
        }

        /// <summary>
        /// Holds a fixed header and text for one preview tab. ToString returns the header, so a
        /// control that shows an item by its string form displays the header.
        /// </summary>
        public class PreviewTabViewModel : ViewModel
        {
            private readonly string _header;
            private readonly string _previewText;

            public PreviewTabViewModel(string header, string previewText)
            {
                _header = header;
                _previewText = previewText;
            }

            public string Header
            {
                get { return _header; }
            }

            public string PreviewText
            {
                get { return _previewText; }
            }

            public override string ToString()
            {
                return Header;
            }
        }
    }
}
