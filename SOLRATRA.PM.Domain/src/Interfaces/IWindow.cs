using System;

namespace SOLRATRA.PM.Domain.Interfaces {
  /// <summary>
  /// A window procedure hook: window, message, wParam, lParam and the handled flag.
  /// </summary>
  public delegate IntPtr WindowEventHandler(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled);

  /// <summary>
  /// The window that receives power broadcasts and hands its messages to the registered handler.
  /// </summary>
  public interface IWindow {
    IntPtr CoreHandle { get; }
    void RegisterEventHandler(IntPtr handle, WindowEventHandler function);
  }
}
