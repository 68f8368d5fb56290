// Stand-in for NationalInstruments.Controls.Plot (National Instruments Measurement Studio): how
// one data series of a graph is drawn (a polyline). Plot n draws series n of Graph.DataSource.
using System.Windows;
using System.Windows.Media;

namespace NationalInstruments.Controls
{
    public class Plot : Freezable
    {
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(Plot), new PropertyMetadata(null));

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double), typeof(Plot), new PropertyMetadata(1.0));

        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(object), typeof(Plot), new PropertyMetadata(null));

        /// <summary>
        /// The vertical axis that scales this plot; null uses the graph's default vertical axis.
        /// </summary>
        public static readonly DependencyProperty VerticalAxisProperty =
            DependencyProperty.Register("VerticalAxis", typeof(AxisDouble), typeof(Plot), new PropertyMetadata(null));

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public object Label
        {
            get { return GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public AxisDouble VerticalAxis
        {
            get { return (AxisDouble)GetValue(VerticalAxisProperty); }
            set { SetValue(VerticalAxisProperty, value); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new Plot();
        }
    }
}
