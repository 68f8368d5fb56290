/*
 * Reusable rate entry control that exposes DataType, Label, Rate, MinRate and MaxRate as
 * dependency properties so a parent view can bind them. The code-behind holds no logic beyond
 * registering these properties, wrapping them in CLR accessors and loading the XAML.
 */
using RentaZa.DAQami.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace RentaZa.DAQami.Views.ConfigPanelViews.Panes
{
    public partial class RateEntryPane : UserControl
    {
        //------------------------------------------------------------
        #region Dependency Properties
        //------------------------------------------------------------
        public static DependencyProperty DataTypeProperty = DependencyProperty.Register("DataType", typeof(TextBoxDataType), typeof(RateEntryPane), new FrameworkPropertyMetadata(TextBoxDataType.UnsignedScientificNotation));
        /// <summary>
        /// Registered without metadata, so Label defaults to null and the three double properties
        /// below default to 0.0 until set or bound.
        /// </summary>
        public static DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(RateEntryPane));
        public static DependencyProperty RateProperty = DependencyProperty.Register("Rate", typeof(double), typeof(RateEntryPane));
        public static DependencyProperty MinRateProperty = DependencyProperty.Register("MinRate", typeof(double), typeof(RateEntryPane));
        public static DependencyProperty MaxRateProperty = DependencyProperty.Register("MaxRate", typeof(double), typeof(RateEntryPane));
        //------------------------------------------------------------
        #endregion
        //------------------------------------------------------------

        //------------------------------------------------------------
        #region Public
        //------------------------------------------------------------
        /// <summary>
        /// For bindings
        /// </summary>
        public TextBoxDataType DataType { get { return (TextBoxDataType)GetValue(DataTypeProperty); } set { SetValue(DataTypeProperty, value); } }
        /// <summary>
        /// These wrappers only forward to GetValue and SetValue; WPF bindings and XAML set the
        /// values directly, so logic added to a setter would not run for them.
        /// </summary>
        public string Label { get { return (string)GetValue(LabelProperty); } set { SetValue(LabelProperty, value); } }
        public double Rate { get { return (double)GetValue(RateProperty); } set { SetValue(RateProperty, value); } }
        /// <summary>
        /// Nothing in this code-behind checks that Rate stays between MinRate and MaxRate, or that
        /// MinRate does not exceed MaxRate.
        /// </summary>
        public double MinRate { get { return (double)GetValue(MinRateProperty); } set { SetValue(MinRateProperty, value); } }
        public double MaxRate { get { return (double)GetValue(MaxRateProperty); } set { SetValue(MaxRateProperty, value); } }

        public RateEntryPane()
        {
            InitializeComponent();
        }
        //------------------------------------------------------------
        #endregion
        //------------------------------------------------------------
    }
}
