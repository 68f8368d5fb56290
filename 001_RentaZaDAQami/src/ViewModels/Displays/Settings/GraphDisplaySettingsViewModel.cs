/*
 * Holds an editable copy of a graph display's settings. The constructor reads grid lines, axis
 * labels, Y scale mode and Y limits, plus the block size when the display is a block chart, and
 * the view edits these copies. Nothing reaches the display until save. Save rejects the edit when
 * the lower limit is not below the upper one, and otherwise writes the values back before the base
 * save runs.
 */
namespace RentaZa.DAQami.ViewModels.Displays.Settings
{
    using Helpers;
    using LocalizedResources;
    using NationalInstruments.Controls;

    public class GraphDisplaySettingsViewModel : SettingsViewModel
    {
        private readonly GraphDisplayModel _displayModel;

        private bool _showGridLines;
        private string _xAxisName;
        private double _blockSize;
        private string _yAxisName;
        private YAxisScaleEnum _scale;
        private double _upperLimit;
        private double _lowerLimit;
        /// <summary>
        /// Set once in the constructor, and true only for block charts, whose settings include a
        /// block size.
        /// </summary>
        private readonly bool _showBlockSizeSetting;

        public GraphDisplaySettingsViewModel(GraphDisplayModel displayModel)
           : base(displayModel)
        {
            _displayModel = displayModel;
            ShowGridLines = _displayModel.ShowGridLines;
            XAxisName = _displayModel.XAxis.Label;
            
            // Only block charts have a block size; for other graphs BlockSize stays at zero and is
            // never written back.
            if (_displayModel is BlockChartDisplayModel)
            {
                _showBlockSizeSetting = true;
                BlockSize = ((BlockChartDisplayModel) _displayModel).BlockSize;
            }
            else
            {
                _showBlockSizeSetting = false;
            }
            YAxisName = _displayModel.YAxis.Label;
            YAxisScaleMode = _displayModel.YAxis.ScaleMode;
            // The limits are read even in automatic scale mode, so switching to Fixed in the
            // dialog starts from the currently shown range.
            UpperLimit = _displayModel.YAxis.Range.Maximum;
            LowerLimit = _displayModel.YAxis.Range.Minimum;
        }

        public bool ShowGridLines
        {
            get { return _showGridLines; }
            set
            {
                if (_showGridLines != value)
                {
                    _showGridLines = value;
                    OnPropertyChanged(() => ShowGridLines);
                }
            }
        }

        public string XAxisName
        {
            get { return _xAxisName; }
            set
            {
                if (_xAxisName != value)
                {
                    _xAxisName = value;
                    OnPropertyChanged(() => XAxisName);
                }
            }
        }

        public bool ShowBlockSizeSetting
        {
            get { return _showBlockSizeSetting; }
        }

        public double BlockSize
        {
            get { return _blockSize; }
            set
            {
                if (_blockSize != value)
                {
                    _blockSize = value;
                    OnPropertyChanged(() => BlockSize);
                }
            }
        }

        public string YAxisName
        {
            get { return _yAxisName; }
            set
            {
                if (_yAxisName != value)
                {
                    _yAxisName = value;
                    OnPropertyChanged(() => YAxisName);
                }
            }
        }

        public YAxisScaleEnum YAxisScaleMode
        {
            get { return _scale; }
            set
            {
                if (_scale != value)
                {
                    _scale = value;
                    OnPropertyChanged(() => YAxisScaleMode);
                }
            }
        }

        public double UpperLimit
        {
            get { return _upperLimit; }
            set
            {
                if (_upperLimit != value)
                {
                    _upperLimit = value;
                    OnPropertyChanged(() => UpperLimit);
                }
            }
        }

        public double LowerLimit
        {
            get { return _lowerLimit; }
            set
            {
                if (_lowerLimit != value)
                {
                    _lowerLimit = value;
                    OnPropertyChanged(() => LowerLimit);
                }
            }
        }

        protected override void OnSaveSettings(object param)
        {
            // This check runs whatever the scale mode: a lower limit of 5 with an upper limit of 5
            // is rejected. Returning here leaves the display unchanged and skips the base save.
            if (LowerLimit >= UpperLimit)
            {
                ErrorDialog.Show(LocalizedToolTips.DisplaySettings_UpperLimitErrorToolTip);
                return;
            }

            _displayModel.XAxis.Label = XAxisName;
            // Setting a different block size on the block chart recalculates its scroll-bar bounds
            // and marks it for redraw; an equal value does nothing.
            if (_displayModel is BlockChartDisplayModel) ((BlockChartDisplayModel) _displayModel).BlockSize = BlockSize;
            
            _displayModel.ShowGridLines = ShowGridLines;
            
            _displayModel.YAxis.Label = YAxisName;
            // The scale mode is written before the range, and in automatic mode the edited limits
            // are not applied.
            _displayModel.YAxis.ScaleMode = YAxisScaleMode;
            if (YAxisScaleMode == YAxisScaleEnum.Fixed)
            {
                _displayModel.YAxis.Range = new Range<double>(LowerLimit, UpperLimit);
            }

            // Runs only after the values have been written to the display.
            base.OnSaveSettings(param);
        }
    }
}
