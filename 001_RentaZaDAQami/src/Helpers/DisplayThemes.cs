/*
 * Builds exactly two shared DisplayTheme instances, light and dark, once per process in the static
 * constructor and exposes them through read-only static properties. The brushes are created inside
 * a delegate handed to Util.InvokeOnUIThread at Send priority. The AvailableThemes array is filled
 * afterwards from the same fields, so every consumer sees the same two objects. Code that compares
 * themes can therefore rely on reference identity with LightTheme and DarkTheme.
 */
using System;
using System.Windows.Media;
using RentaZa.DAQami.LocalizedResources;

namespace RentaZa.DAQami.Helpers
{
    public static class DisplayThemes
    {
        static DisplayTheme _lightTheme;
        static DisplayTheme _darkTheme;
        static readonly DisplayTheme[] _availableThemes;

        static DisplayThemes()
        {
            // The theme fields are assigned inside the delegate, so they stay null until it has
            // run.
            Util.InvokeOnUIThread(new Action(() =>
            {
                // The angle argument of 90 makes each background gradient run vertically, from the
                // stop at offset 0 to the stop at offset 1.
                _lightTheme = new DisplayTheme
                {
                    Name = "LightTheme",
                    LocalizedName = LocalizedDisplayTheme.LightTheme,
                    BorderBrush = new SolidColorBrush(Color.FromArgb(0xFF, 0xC9, 0xC9, 0xC9)),
                    Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0x55, 0x55, 0x55)),
                    Background = new LinearGradientBrush(
                        new GradientStopCollection{
                                new GradientStop { Color = Color.FromArgb(0xFF, 0xF7, 0xF7, 0xF7), Offset = 0 },
                                new GradientStop { Color = Color.FromArgb(0xFF, 0xE5, 0xE5, 0xE5), Offset = 1 }},
                        90)
                };
                _darkTheme = new DisplayTheme
                {
                    Name = "DarkTheme",
                    LocalizedName = LocalizedDisplayTheme.DarkTheme,
                    BorderBrush = new SolidColorBrush(Color.FromArgb(0xFF, 0x33, 0x33, 0x33)),
                    Foreground = new SolidColorBrush(Colors.White),
                    Background = new LinearGradientBrush(
                        new GradientStopCollection	{
                                new GradientStop { Color = Color.FromArgb(0xFF, 0x00, 0x56, 0x7A), Offset = 0 },
                                new GradientStop { Color = Color.FromArgb(0xFF, 0x00, 0x37, 0x4E), Offset = 1 }},
                        90)
                };
            }), System.Windows.Threading.DispatcherPriority.Send);

            // The array reads both fields right after the call, so it relies on the delegate
            // having already run; otherwise it would hold two nulls.
            _availableThemes = new[] { _lightTheme, _darkTheme };

        }

        public static DisplayTheme LightTheme { get { return _lightTheme; } }
        public static DisplayTheme DarkTheme { get { return _darkTheme; } }
        public static DisplayTheme[] AvailableThemes { get { return _availableThemes; } }

    }
}
