using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ULx
{
   /// <summary>
   /// Win32 window calls used by Utility. The timing pair is answered from Stopwatch, which uses
   /// the same performance counter on Windows and also runs where there is no kernel32.
   /// </summary>
   internal static class NativeMethods
   {
      internal const int GWL_EXSTYLE = -20;
      internal const int WS_EX_LAYERED = 0x80000;

      [StructLayout(LayoutKind.Sequential)]
      internal struct POINT
      {
         public int X;
         public int Y;
      }

      [DllImport("user32.dll")]
      internal static extern int GetWindowLong(IntPtr hWnd, int nIndex);

      [DllImport("user32.dll")]
      internal static extern int GetCursorPos(ref POINT point);

      internal static int QueryPerformanceFrequency(ref long frequency)
      {
         frequency = Stopwatch.Frequency;
         return 1;
      }

      internal static int QueryPerformanceCounter(ref long count)
      {
         count = Stopwatch.GetTimestamp();
         return 1;
      }
   }
}
