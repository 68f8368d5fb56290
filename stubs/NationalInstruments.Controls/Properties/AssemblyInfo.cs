// Stand-in for National Instruments Measurement Studio's WPF graph controls: assembly attributes.
// The program's XAML maps no vendor URI, so XAML refers to these types with
// clr-namespace:NationalInstruments.Controls;assembly=NationalInstruments.Controls (and .Primitives).
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.None)]
