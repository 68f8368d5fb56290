/*
 * Carries what is being dragged and where it came from, plus feedback state: the drop effects and
 * an optional error flag and message, each of which notifies on change. Data is always the dragged
 * object or list as given. VisualData is the single item taken from it, and IsMultipleItems marks
 * a list of more than one item.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;

namespace RentaZa.DAQami.ViewModels
{
    public class DragPayloadViewModel : DAQamiViewModelBase
    {
        #region constructors

        /// <summary>
        /// Which constructor runs depends on the argument's compile-time type. A list passed as
        /// object lands here and is treated as one item.
        /// </summary>
        public DragPayloadViewModel(object data, object dragSource)
        {
            _data = data;
            _visualData = data;
            _isMultipleItems = false;

            _dragSource = dragSource;
        }

        public DragPayloadViewModel(IList data, object dragSource)
        {
            _data = data;
            // An empty list leaves VisualData null, and only more than one item counts as
            // multiple.
            if (data.Count > 0)
                _visualData = data[0];
            _isMultipleItems = data.Count > 1;

            _dragSource = dragSource;
        }        

        #endregion

        #region properties

        private object _dragSource;
        public object DragSource { get { return _dragSource; } }

        private bool _isMultipleItems;
        public bool IsMultipleItems { get { return _isMultipleItems; } }

        private object _data;
        public object Data { get { return _data; } }

        private object _visualData;
        public object VisualData { get { return _visualData; } }

        private DragDropEffects _effect;
        public DragDropEffects Effects
        {
            get { return _effect; }
            set
            {
                if (_effect != value)
                {
                    _effect = value;
                    OnPropertyChanged(() => Effects);
                }
            }
        }        

        private bool _showError;
        public bool ShowError
        {
            get { return _showError; }
            set
            {
                if (_showError != value)
                {
                    _showError = value;
                    OnPropertyChanged(() => ShowError);
                }
            }
        }

        private string _errorText;
        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                if (_errorText != value)
                {
                    _errorText = value;
                    OnPropertyChanged(() => ErrorText);
                }
            }
        }
        #endregion
    }
}
