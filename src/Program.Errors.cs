using System;
using System.Threading;
using System.Windows.Forms;

internal static partial class Program
{
    /// <summary>
    /// An exception on the UI thread is shown over the active window, and the program goes on.
    /// </summary>
    private static void HandleException(object sender, ThreadExceptionEventArgs e)
    {
        ErrorDialog.ShowError(Form.ActiveForm, e.Exception);
    }

    /// <summary>
    /// This can arrive on any thread, so the dialog gets no owner window.
    /// </summary>
    private static void HandleException(object sender, UnhandledExceptionEventArgs e)
    {
        ErrorDialog.ShowError(null, (Exception)e.ExceptionObject);
    }
}
