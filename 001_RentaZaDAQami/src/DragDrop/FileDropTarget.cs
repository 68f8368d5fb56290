/*
 * Lets the user drop a config or data file onto a WPF element to open it, using Telerik's
 * drag-drop manager. The constructor hooks Loaded and Unloaded, so the drag handlers are attached
 * while the element is in the tree and removed when it leaves. If the element is already loaded,
 * the handlers are attached at once. Drag enter and drag over show a copy effect only for
 * recognised files. A drop sends config files to the config manager and data files to the history
 * data service. Only the first path in a multi-file drop is examined.
 */
using System;
using System.Linq;
using System.Windows;
using RentaZa.DAQami.Helpers;
using RentaZa.DAQami.ViewModels;
using Telerik.Windows.DragDrop;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;

namespace RentaZa.DAQami.DragDrop
{
    public class FileDropTarget
    {
        /// <summary>
        /// The element's event handlers keep this instance alive, so the caller does not need to
        /// store it.
        /// </summary>
        public FileDropTarget(FrameworkElement element)
        {
            // Loaded has already fired for an element that is in the tree, so the handlers are
            // added here; Loaded is still hooked for later reloads.
            if (element.IsLoaded)
            {
                SubscribeDragEvents(element);
            }

            element.Loaded += OnElementLoaded;
            element.Unloaded += OnElementUnloaded;
        }

        private void OnElementLoaded(object sender, RoutedEventArgs e)
        {
            var element = (DependencyObject)sender;
            SubscribeDragEvents(element);
        }

        /// <summary>
        /// Removing the handlers on Unloaded and adding them again on Loaded keeps one set of
        /// handlers per load.
        /// </summary>
        private void OnElementUnloaded(object sender, RoutedEventArgs e)
        {
            var element = (DependencyObject)sender;
            UnsubscribeDragEvents(element);
        }

        private void SubscribeDragEvents(DependencyObject element)
        {
            DragDropManager.AddDragEnterHandler(element, OnDragEnter);
            DragDropManager.AddDragOverHandler(element, OnDragOver);
            DragDropManager.AddDropHandler(element, OnDrop);
        }

        private void UnsubscribeDragEvents(DependencyObject element)
        {
            DragDropManager.RemoveDragEnterHandler(element, OnDragEnter);
            DragDropManager.RemoveDragOverHandler(element, OnDragOver);
            DragDropManager.RemoveDropHandler(element, OnDrop);
        }

        /// <summary>
        /// Handled is set before each await, because the drag event finishes as soon as this async
        /// handler yields.
        /// </summary>
        private async void OnDrop(object sender, DragEventArgs e)
        {
            var formats = DragDropPayloadManager.GetFormats(e.Data, true);
            if (formats.Any(format => "FileNameW".Equals(format)))
            {
                var path = GetFilePath(e.Data);
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }

                // Config files are tested first, so a path that both helpers accept opens as a
                // config.
                if (path.IsConfigFile())
                {
                    e.Handled = true;
                    await App.Services.ConfigManager.OpenConfigAsync(path);
                    return;
                }

                if (path.IsDataFile())
                {
                    e.Handled = true;
                    await App.Services.HistoryDataService.OpenDataFileAsync(path, false);
                    return;
                }
            }
        }

        private MainWindowViewModel MainWindowViewModel
        {
            get
            {
                return Application.Current.MainWindow.DataContext as MainWindowViewModel;
            }
        }

        /// <summary>
        /// Applies the same test as drag enter. Unrecognised payloads are left unhandled, so the
        /// default effect applies.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            if (IsConfigOrDataFile(e.Data))
            {
                e.Effects = System.Windows.DragDropEffects.Copy;
                e.Handled = true;
            }
        }

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            if (IsConfigOrDataFile(e.Data))
            {
                e.Effects = System.Windows.DragDropEffects.Copy;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Reads the Unicode file-name format. A missing or non-list payload gives an empty string;
        /// otherwise the first entry is returned.
        /// </summary>
        private string GetFilePath(object dragDropData)
        {
            var fileList = DragDropPayloadManager.GetDataFromObject(dragDropData, "FileNameW") as System.Collections.Generic.IList<string>;
            if (fileList == null)
            {
                return string.Empty;
            }

            return fileList[0];
        }

        /// <summary>
        /// Uses the same format and extension tests as OnDrop, so the offered copy effect matches
        /// what a drop will actually open.
        /// </summary>
        private bool IsConfigOrDataFile(object dragDropData)
        {
            var formats = DragDropPayloadManager.GetFormats(dragDropData, true);
            if (formats.Any(format => "FileNameW".Equals(format)))
            {
                var path = GetFilePath(dragDropData);
                if (string.IsNullOrEmpty(path))
                {
                    return false;
                }

                if (path.IsConfigFile() || path.IsDataFile())
                {
                    return true;
                }
            }

            return false;
        }
    }
}
