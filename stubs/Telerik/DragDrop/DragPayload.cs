// Part of the stand-in for Telerik UI for WPF drag and drop: the IDragPayload made by
// DragDropPayloadManager.GeneratePayload, a wrapper over a WPF DataObject that is what WPF's
// DoDragDrop actually carries.
using System;
using System.Windows;

namespace Telerik.Windows.DragDrop
{
    /// <summary>
    /// Each member forwards to one WPF DataObject; StartDrag hands that DataObject, not this
    /// wrapper, to DoDragDrop, so drop targets receive a plain IDataObject.
    /// </summary>
    internal sealed class DragPayload : IDragPayload
    {
        private readonly DataObject _dataObject = new DataObject();

        internal DataObject DataObject
        {
            get { return _dataObject; }
        }

        public object GetData(string format)
        {
            return _dataObject.GetData(format);
        }

        public object GetData(Type format)
        {
            return _dataObject.GetData(format);
        }

        public object GetData(string format, bool autoConvert)
        {
            return _dataObject.GetData(format, autoConvert);
        }

        public bool GetDataPresent(string format)
        {
            return _dataObject.GetDataPresent(format);
        }

        public bool GetDataPresent(Type format)
        {
            return _dataObject.GetDataPresent(format);
        }

        public bool GetDataPresent(string format, bool autoConvert)
        {
            return _dataObject.GetDataPresent(format, autoConvert);
        }

        public string[] GetFormats()
        {
            return _dataObject.GetFormats();
        }

        public string[] GetFormats(bool autoConvert)
        {
            return _dataObject.GetFormats(autoConvert);
        }

        public void SetData(object data)
        {
            _dataObject.SetData(data);
        }

        public void SetData(string format, object data)
        {
            _dataObject.SetData(format, data);
        }

        public void SetData(Type format, object data)
        {
            _dataObject.SetData(format, data);
        }

        public void SetData(string format, object data, bool autoConvert)
        {
            _dataObject.SetData(format, data, autoConvert);
        }
    }
}
