// Stand-in for Telerik.Windows.DragDrop.DragDropPayloadManager (Telerik UI for WPF): makes drag
// payloads and reads formats and data from the data object a drop target receives (a WPF
// IDataObject, also for files dragged in from the shell, e.g. format "FileNameW").
using System;
using System.Windows;

namespace Telerik.Windows.DragDrop
{
    public static class DragDropPayloadManager
    {
        /// <summary>
        /// A new, empty payload. The converter argument is accepted for the callers' sake; no data
        /// conversion is done.
        /// </summary>
        public static IDragPayload GeneratePayload(object dataConverter)
        {
            return new DragPayload();
        }

        public static string[] GetFormats(object dataObject, bool autoConvert)
        {
            IDataObject data = dataObject as IDataObject;
            if (data == null)
            {
                return new string[0];
            }

            return data.GetFormats(autoConvert) ?? new string[0];
        }

        public static object GetDataFromObject(object dataObject, string format)
        {
            IDataObject data = dataObject as IDataObject;
            if (data == null || !data.GetDataPresent(format))
            {
                return null;
            }

            return data.GetData(format);
        }

        public static object GetDataFromObject(object dataObject, Type format)
        {
            return GetDataFromObject(dataObject, format.FullName);
        }
    }
}
