using System;
using System.Windows.Forms;

/// <summary>
/// Knows the program's main window, so work started on other threads can be handed to its thread.
/// </summary>
public static class WindowManager
{
    private static IntPtr mainWindow;

    public static void AttachMainWindow(IntPtr handle)
    {
        mainWindow = handle;
    }

    /// <summary>
    /// Null until a main window has been attached, and after it is gone.
    /// </summary>
    public static Control GetMainWindow()
    {
        return mainWindow == IntPtr.Zero ? null : Control.FromHandle(mainWindow);
    }
}
