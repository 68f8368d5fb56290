/*
 * Wraps a WPF window's native handle in the Windows Forms owner interface, so a Windows Forms
 * dialog can take that window as its owner.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace RentaZa.DAQami.Helpers.Extensions
{
	/// <summary>
	/// Lets a WPF window own a Windows Forms dialog.
	/// </summary>
	public static class WindowExtensions
	{
		public static System.Windows.Forms.IWin32Window GetIWin32Window(this Window window)
		{
			// The handle is zero until the window's native window exists, so call this only after
			// the window has been shown.
			return new Win32Window(new WindowInteropHelper(window).Handle);
		}

		private class Win32Window : System.Windows.Forms.IWin32Window
		{
			private readonly IntPtr _handle;

			public Win32Window(IntPtr handle)
			{
				_handle = handle;
			}

			public IntPtr Handle
			{
				get { return _handle; }
			}
		}
	}
}
