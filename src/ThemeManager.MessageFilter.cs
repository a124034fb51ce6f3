/*
 * Reacts to WM_SETTINGCHANGE (26) only while settings follow the system theme; a null parameter or
 * one equal to a string-table name rereads the system preference and calls ReapplyTheme when it
 * differs from the current flag. It returns false so each message still reaches its window.
 */
using System.Windows.Forms;

public static partial class ThemeManager
{
    private sealed class ThemeMessageFilter : IMessageFilter
    {
        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg != 26 || Resource_Cracker.Services.AppSettings.Current.Theme != Resource_Cracker.Services.ThemeMode.System)
            {
                return false;
            }
            string text = System.Runtime.InteropServices.Marshal.PtrToStringUni(m.LParam);
            if (text != null && text != StringTable.epw(2071025051))
            {
                return false;
            }
            if (ThemeManager.ReadSystemThemePreference() != ThemeManager.isDark)
            {
                ThemeManager.ReapplyTheme();
            }
            return false;
        }
    }
}
