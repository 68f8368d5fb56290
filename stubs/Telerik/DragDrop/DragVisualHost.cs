// Part of the stand-in for Telerik UI for WPF drag and drop: shows a drag visual in a transparent,
// click-through popup that follows the mouse while WPF's DoDragDrop runs.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;

namespace Telerik.Windows.DragDrop
{
    /// <summary>
    /// Hosts the drag visual in a popup made click-through with Win32 extended window styles;
    /// StartDrag opens it, moves it on each GiveFeedback event during DoDragDrop, and closes it
    /// after the drop, converting cursor pixels to device-independent units.
    /// </summary>
    internal sealed class DragVisualHost
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TRANSPARENT = 0x20;
        private const int WS_EX_LAYERED = 0x80000;

        private readonly Popup _popup;
        private readonly Vector _offset;

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetCursorPos(out POINT point);

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        internal DragVisualHost(UIElement visual, Vector offset)
        {
            _offset = offset;
            visual.IsHitTestVisible = false;
            _popup = new Popup
            {
                Child = visual,
                AllowsTransparency = true,
                IsHitTestVisible = false,
                Placement = PlacementMode.Absolute,
                StaysOpen = true
            };
        }

        internal void Open()
        {
            Follow();
            _popup.IsOpen = true;

            // Lets the mouse (and so the drop target search) pass through the popup window.
            HwndSource source = PresentationSource.FromVisual(_popup.Child) as HwndSource;
            if (source != null)
            {
                int style = GetWindowLong(source.Handle, GWL_EXSTYLE);
                SetWindowLong(source.Handle, GWL_EXSTYLE, style | WS_EX_TRANSPARENT | WS_EX_LAYERED);
            }
        }

        /// <summary>
        /// Moves the popup to the mouse position (screen pixels turned into device-independent
        /// units) plus the offset.
        /// </summary>
        internal void Follow()
        {
            POINT cursor;
            if (!GetCursorPos(out cursor))
            {
                return;
            }

            Point position = new Point(cursor.X, cursor.Y);
            PresentationSource source = PresentationSource.FromVisual(_popup.Child);
            if (source != null && source.CompositionTarget != null)
            {
                position = source.CompositionTarget.TransformFromDevice.Transform(position);
            }
            else
            {
                Matrix toDevice = GetSystemDpiTransform();
                toDevice.Invert();
                position = toDevice.Transform(position);
            }

            _popup.HorizontalOffset = position.X + _offset.X;
            _popup.VerticalOffset = position.Y + _offset.Y;
        }

        internal void Close()
        {
            _popup.IsOpen = false;
            _popup.Child = null;
        }

        private static Matrix GetSystemDpiTransform()
        {
            Window window = Application.Current != null ? Application.Current.MainWindow : null;
            PresentationSource source = window != null ? PresentationSource.FromVisual(window) : null;
            if (source != null && source.CompositionTarget != null)
            {
                return source.CompositionTarget.TransformToDevice;
            }

            return Matrix.Identity;
        }
    }
}
