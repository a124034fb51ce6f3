/*
 * Runs ResourceTool on the arguments first; a non-negative result becomes the process exit code
 * and no window opens. Otherwise the GUI starts, applying the saved language, theme and exception
 * handlers before showing MainForm.
 */
using System;
using System.Windows.Forms;
using Resource_Cracker.Services;

internal static partial class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        int exitCode = ResourceTool.Run(args);
        if (exitCode >= 0)
        {
            Environment.ExitCode = exitCode;
            return;
        }
        AppStartup.Initialize();
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        LocalizationHelper.EnsureCultureInitialized();
        LocalizationHelper.SetLanguage(AppSettings.Current.Language);
        ThemeManager.Initialize();
        // Exceptions on the UI thread are caught and routed to HandleException.
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
        Application.ThreadException += HandleException;
        AppDomain.CurrentDomain.UnhandledException += HandleException;
        Application.Run(new MainForm());
    }
}
