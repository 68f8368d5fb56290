/*
 * Captures, persists and reapplies the main window's placement through the Win32
 * GetWindowPlacement and SetWindowPlacement calls. SavePlacement copies the live placement into a
 * private WindowPlacement struct, and Serialize writes its show state and three positions as XML.
 * Deserialize rebuilds the struct from that XML, and RestorePlacement applies it to the window
 * handle. A default instance marks its normal-position Top with int.MinValue, so RestorePlacement
 * computes a centered size instead of using stored coordinates.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Xml.Linq;
using RentaZa.DAQami.Helpers;

namespace RentaZa.DAQami.Service.Preferences
{
  public class WindowLocation
  {
    private const int SW_SHOWNORMAL = 1;
    private const int SW_SHOWMINIMIZED = 2;

    /// <summary>
    /// Passed to native code inside WindowPlacement, so the field order and int width must match
    /// the native RECT.
    /// </summary>
    private struct Rect
    {
      public int Left, Top, Right, Bottom;

      public Rect(int left, int top, int right, int bottom)
      {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
      }

      internal static Rect Deserialize(XElement element)
      {
        // XAttribute's explicit int conversion throws when the attribute is missing, so incomplete
        // XML fails here rather than yielding zeros.
        int left = (int)element.Attribute("Left");
        int top = (int)element.Attribute("Top");
        int right = (int)element.Attribute("Right");
        int bottom = (int)element.Attribute("Bottom");

        return new Rect(left, top, right, bottom);
      }

      public void Serialize(XElement element)
      {
        element.SetAttributeValue("Left", Left);
        element.SetAttributeValue("Top", Top);
        element.SetAttributeValue("Right", Right);
        element.SetAttributeValue("Bottom", Bottom);
      }
    }

    private struct Point
    {
      public int X, Y;

      public Point(int x, int y)
      {
        X = x;
        Y = y;
      }

      public static Point Deserialize(XElement element)
      {
        int x = (int)element.Attribute("X");
        int y = (int)element.Attribute("Y");

        return new Point(x, y);
      }

      public void Serialize(XElement element)
      {
        element.SetAttributeValue("X", X);
        element.SetAttributeValue("Y", Y);
      }
    }

    /// <summary>
    /// Mirrors the Win32 WINDOWPLACEMENT layout field for field. Length and flags are not persisted
    /// and are refilled by Deserialize.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct WindowPlacement
    {
      public int length;
      public int flags;
      public int showCmd;
      public Point minPosition;
      public Point maxPosition;
      public Rect normalPosition;

      public void Serialize(XElement element)
      {
        element.SetAttributeValue("ShowCmd", showCmd);

        var minPositionElement = new XElement("MinPosition");
        minPosition.Serialize(minPositionElement);
        element.Add(minPositionElement);

        var maxPositionElement = new XElement("MaxPosition");
        maxPosition.Serialize(maxPositionElement);
        element.Add(maxPositionElement);

        var normalPositionElement = new XElement("NormalPosition");
        normalPosition.Serialize(normalPositionElement);
        element.Add(normalPositionElement);
      }

      public static WindowPlacement Deserialize(XElement element)
      {
        var window = new WindowPlacement();

        // Win32 requires length to hold the structure size before the struct is passed to
        // SetWindowPlacement.
        window.length = Marshal.SizeOf(typeof(WindowPlacement));
        window.flags = 0;
        window.showCmd = (int)element.Attribute("ShowCmd");
        // A window saved while minimized is reopened in its normal state rather than minimized.
        if (window.showCmd == SW_SHOWMINIMIZED)
        {
          window.showCmd = SW_SHOWNORMAL;
        }

        window.minPosition = Point.Deserialize(element.Element("MinPosition"));
        window.maxPosition = Point.Deserialize(element.Element("MaxPosition"));
        window.normalPosition = Rect.Deserialize(element.Element("NormalPosition"));

        return window;
      }
    };

    private WindowPlacement _placement;

    [DllImport("user32.dll")]
    private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WindowPlacement lpwndpl);

    [DllImport("user32.dll")]
    private static extern bool GetWindowPlacement(IntPtr hWnd, out WindowPlacement lpwndpl);

    public static WindowLocation GetDefaultValue()
    {
      var windowLocation = new WindowLocation();

      windowLocation._placement.length = Marshal.SizeOf(typeof(WindowPlacement));
      windowLocation._placement.flags = 0;
      windowLocation._placement.showCmd = SW_SHOWNORMAL;
      windowLocation._placement.normalPosition.Top = int.MinValue; // this triggers defaults in RestorePlacement

      return windowLocation;
    }

    /// <summary>
    /// Restores the persisted positioning of the window
    /// </summary>
    /// <param name="mainWindow"></param>
    public void RestorePlacement(Window mainWindow)
    {
      // Every failure is swallowed, including a null PresentationSource for a window not yet
      // connected to a visual source, and the window then stays where WPF placed it.
      try
      {
        // For example, a 1920 by 1080 primary screen with a device scale of 1.0 gives a 1440 by
        // 810 window at left 240, top 135, right 1680, bottom 945, which is 75 percent of the
        // screen, centered.
        if (_placement.normalPosition.Top == int.MinValue)
        {
          // This will trigger when serializing values that don't have a deserializable value
          var source = PresentationSource.FromVisual(mainWindow);
          // TransformToDevice scales device-independent units to physical pixels, so M11 and M22
          // are the horizontal and vertical scale factors applied to the SystemParameters sizes.
          var matrix = source.CompositionTarget.TransformToDevice;
          var dpiX = matrix.M11;
          var dpiY = matrix.M22;

          var windowWidth = SystemParameters.PrimaryScreenWidth * dpiX;
          var windowHeight = SystemParameters.PrimaryScreenHeight * dpiY;

          var width = windowWidth * 0.75;
          var height = windowHeight * 0.75;

          var left = (windowWidth - width) / 2;
          var right = left + width;
          var top = (windowHeight - height) / 2;
          var bottom = top + height;

          _placement.normalPosition = new Rect((int)left, (int)top, (int)right, (int)bottom);
        }

        // Copying the struct to a local means the native call receives a copy and cannot alter the
        // stored field.
        var placement = _placement;
        var hwnd = new WindowInteropHelper(mainWindow).Handle;
        SetWindowPlacement(hwnd, ref placement);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Saves the window positioning
    /// </summary>
    /// <param name="mainWindow"></param>
    public void SavePlacement(Window mainWindow)
    {
      // The stored placement is only overwritten when GetWindowPlacement succeeds.
      var placement = new WindowPlacement();
      // Win32 requires length to be set before GetWindowPlacement is called.
      placement.length = Marshal.SizeOf(typeof(WindowPlacement));
      var hwnd = new WindowInteropHelper(mainWindow).Handle;
      if (GetWindowPlacement(hwnd, out placement))
      {
        _placement = placement;
      }
    }

    internal void Serialize(XElement element)
    {
      // Writes only ShowCmd and the three positions, as an attribute and child elements of the
      // given element.
      _placement.Serialize(element);
    }

    internal void Deserialize(XElement element)
    {
      _placement = WindowPlacement.Deserialize(element);
    }
  }
}
