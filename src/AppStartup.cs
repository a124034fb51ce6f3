using Resource_Cracker.Services;

internal static class AppStartup
{
    /// <summary>
    /// Runs first, before any window exists. The culture the process started with is recorded
    /// before anything can switch it, and the saved settings are read, so the language and theme
    /// steps that follow find both ready.
    /// </summary>
    public static void Initialize()
    {
        LocalizationHelper.EnsureCultureInitialized();
        AppSettings settings = AppSettings.Current;
    }
}
