using System;
using System.Windows.Forms;

internal static class ErrorDialog
{
    /// <summary>
    /// Shows the full exception text, stack trace included, in the scrolling message dialog.
    /// </summary>
    public static void ShowError(IWin32Window owner, Exception exception)
    {
        MessageDialog.ShowMessage(owner, LocalizedStrings.GetErrorTitle(), exception.ToString(), 620, 420);
    }
}
