using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using NationalInstruments.Controls;
using RentaZa.DAQami.ViewModels.ChannelModels;
using RentaZa.DAQami.ViewModels.ChannelModels.Data;
using RentaZa.DAQami.ViewModels.Displays.GraphHelpers;

namespace RentaZa.DAQami.ViewModels.Displays.Zoom
{
    /// <summary>
    /// Fits the y axis to the data of the traces inside the x range now shown. Only traces with
    /// analog-style data take part; with none the y axis keeps its range.
    /// </summary>
    public class ZoomFitYCommand : ICommand
    {
        private readonly YAxisViewModel _yAxis;
        private readonly XAxisViewModel _xAxis;
        private readonly ReadOnlyObservableCollection<ChannelModel> _traces;

        public ZoomFitYCommand(YAxisViewModel yAxis, XAxisViewModel xAxis, ReadOnlyObservableCollection<ChannelModel> traces)
        {
            _yAxis = yAxis;
            _xAxis = xAxis;
            _traces = traces;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            Range<double> xRange = _xAxis.Range;
            double min = double.PositiveInfinity;
            double max = double.NegativeInfinity;

            foreach (ChannelData data in _traces.OfType<IInputChannelModel>().Select(trace => trace.Data).OfType<ChannelData>())
            {
                if (!data.Any())
                    continue;

                Range<double> range = data.GetYAxisRange(xRange);
                min = Math.Min(min, range.Minimum);
                max = Math.Max(max, range.Maximum);
            }

            if (min > max)
                return;

            // A flat signal gets a span of 1 so the axis is never zero-height.
            if (min == max)
            {
                min -= 0.5;
                max += 0.5;
            }

            _yAxis.Range = new Range<double>(min, max);
        }
    }
}
