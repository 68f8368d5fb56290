/*
 * Disables the close command of a WPF window's title bar. Once the native window handle exists, a
 * message hook watches for the show-window message and grays out the close item in the window's
 * system menu each time it arrives.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace RentaZa.DAQami.Controls
{
    #region DisabledCloseButtonWindow Class

    //******************************************************************************

    public class DisabledCloseButtonWindow : Window
    {
        #region Unsafe Native Methods...

        //******************************************************************************

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        #endregion Unsafe Native Methods

        #region DisabledCloseButtonWindow Event Handlers...

        //******************************************************************************

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The HwndSource only exists once source initialization has happened, so the hook is
            // attached here; the null check covers a window that has no Win32 presentation source.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
                source.AddHook(hwndSourceHook);
        }

        private IntPtr hwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SHOWWINDOW)
            {
                // Passing false fetches the window's current system menu instead of resetting it
                // to the default copy, so the graying applies to the menu that is actually shown.
                IntPtr systemMenu = GetSystemMenu(hwnd, false);
                if (systemMenu != IntPtr.Zero)
                {
                    // MF_BYCOMMAND is zero, so passing MF_GRAYED alone still identifies the item
                    // by its SC_CLOSE command ID rather than by position.
                    EnableMenuItem(systemMenu, SC_CLOSE, MF_GRAYED);
                }
            }

            // Returning zero without setting handled lets WPF and the default window procedure
            // still process every message, including the show message itself.
            return IntPtr.Zero;
        }

        #endregion Event Handlers
        #region DisabledCloseButtonWindow Fields and Consts...

        //******************************************************************************

        private const uint MF_BYCOMMAND = 0x00000000;

        private const uint MF_GRAYED = 0x00000001;
        private const uint MF_ENABLED = 0x00000000;

        private const uint SC_CLOSE = 0x0000F060;
        private const int WM_SHOWWINDOW = 0x00000018;

        #endregion Fields and Consts
    }

    #endregion DisabledCloseButtonWindow Class
}
