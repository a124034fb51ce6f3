/*
 * Checks that AppSettings survives a Save followed by its private static Load, that a broken
 * settings file falls back to defaults, and that an Automatic editor mode leaves no stored entry.
 * xUnit builds a new instance for each test, so the constructor points XDG_CONFIG_HOME at a fresh
 * temporary folder before the test runs, and Dispose restores the previous value and deletes that
 * folder afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using Resource_Cracker.Services;
using Xunit;

public class SettingsTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Read at construction, before the constructor overwrites the variable, so Dispose can put it
    /// back.
    /// </summary>
    private readonly string previousConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    public SettingsTests()
    {
        // Under Mono the application data folder follows XDG_CONFIG_HOME, so the settings file
        // goes to a folder of this test's own.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previousConfigHome);
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
        }
    }

    // What the next start reads: AppSettings.Current loads through this private method.
    private static AppSettings LoadFromDisk()
    {
        // Load is static and takes no arguments, so it is invoked with a null target; if GetMethod
        // finds no such method it returns null and the test fails with a NullReferenceException.
        return (AppSettings)typeof(AppSettings).GetMethod("Load", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
    }

    [Fact]
    public void SavedSettingsAreReadBackAtTheNextLoad()
    {
        AppSettings settings = new AppSettings();
        settings.Language = "de-DE";
        settings.Theme = ThemeMode.Dark;
        settings.HexBytesPerLine = 24;
        settings.EditorFontSize = 12f;
        settings.AddRecentFile("/tmp/a.exe");
        settings.SetDefaultEditorMode("RT_DIALOG", EditorTabPreference.Script);
        settings.Save();

        AppSettings loaded = LoadFromDisk();

        Assert.Equal("de-DE", loaded.Language);
        Assert.Equal(ThemeMode.Dark, loaded.Theme);
        Assert.Equal(24, loaded.HexBytesPerLine);
        Assert.Equal(12f, loaded.EditorFontSize);
        Assert.Equal(new[] { "/tmp/a.exe" }, loaded.RecentFiles);
        // The lowercase key still finds the mode set under RT_DIALOG, so type names are matched
        // without regard to case.
        Assert.Equal(EditorTabPreference.Script, loaded.DefaultEditorMode("rt_dialog"));
    }

    [Fact]
    public void UnreadableFileGivesDefaults()
    {
        new AppSettings().Save();
        // The search covers the whole folder because the test does not fix which subfolder Save
        // writes into.
        string file = Directory.GetFiles(folder, "Settings.cfg", SearchOption.AllDirectories)[0];
        File.WriteAllText(file, "<AppSettings><HexBytesPerLine>");

        AppSettings loaded = LoadFromDisk();

        Assert.Equal(16, loaded.HexBytesPerLine);
        Assert.True(loaded.CreateBackup);
    }

    [Fact]
    public void AutomaticModeIsNotStored()
    {
        AppSettings settings = new AppSettings();
        settings.SetDefaultEditorMode("RT_MENU", EditorTabPreference.Hex);
        settings.SetDefaultEditorMode("rt_menu", EditorTabPreference.Automatic);

        Assert.Empty(settings.DefaultEditorTabs);
        Assert.Equal(EditorTabPreference.Automatic, settings.DefaultEditorMode("RT_MENU"));
    }
}
