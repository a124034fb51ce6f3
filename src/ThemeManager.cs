/*
 * Holds the application's light or dark state and applies it to WinForms controls, tool strips,
 * native windows and the text editor. Initialize and ReapplyTheme resolve the mode from settings
 * or the system registry preference, store it in isDark and update process-wide dark mode and
 * editor colors; ReapplyTheme then runs every open form through ApplyControlTheme and raises the
 * theme-changed event. ApplyControlTheme recurses into children, sets managed colors by control
 * type and, once a handle exists, applies native window themes and attaches the subclasses that
 * repaint borders, headers and tabs. Changes made for dark mode are recorded in static sets and
 * maps so a switch to light can undo them, and entries are removed when their control is disposed.
 */
using Resource_Cracker.Services;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TextEditorPlus.Common;

public static partial class ThemeManager
{
    /// <summary>
    /// Dark palette. Colors are matched elsewhere by ARGB value, so changing one here also changes
    /// which existing colors IsPaletteColor and IsKnownTextColor recognize.
    /// </summary>
    private static readonly Color darkBackground = Color.FromArgb(40, 42, 54);

    private static readonly Color darkPanel = Color.FromArgb(33, 34, 44);

    private static readonly Color darkRaised = Color.FromArgb(52, 55, 70);

    private static readonly Color darkInput = Color.FromArgb(53, 55, 71);

    private static readonly Color darkSelection = Color.FromArgb(68, 71, 90);

    private static readonly Color darkText = Color.FromArgb(248, 248, 242);

    private static readonly Color darkComment = Color.FromArgb(98, 114, 164);

    private static readonly Color darkRed = Color.FromArgb(255, 85, 85);

    private static readonly Color darkOrange = Color.FromArgb(255, 184, 108);

    private static readonly Color darkYellow = Color.FromArgb(241, 250, 140);

    private static readonly Color darkGreen = Color.FromArgb(80, 250, 123);

    private static readonly Color darkCyan = Color.FromArgb(139, 233, 253);

    private static readonly Color darkPurple = Color.FromArgb(189, 147, 249);

    private static readonly Color darkPink = Color.FromArgb(255, 121, 198);

    private static readonly Color darkBorder = Color.FromArgb(68, 71, 90);

    private static readonly Color darkDarkest = Color.FromArgb(21, 22, 30);

    private static readonly Color darkMuted = Color.FromArgb(108, 112, 138);

    private static readonly Color darkSubtle = Color.FromArgb(186, 190, 214);

    private static readonly Color darkLightText = Color.FromArgb(206, 210, 226);

    /// <summary>
    /// Light values with a fixed dark counterpart in the color getters; labels are matched against
    /// both so they are found again after every switch.
    /// </summary>
    private static readonly Color lightAccent = Color.FromArgb(0, 51, 153);

    private static readonly Color lightErrorBack = Color.FromArgb(255, 226, 226);

    private static readonly Color lightWarningBack = Color.FromArgb(255, 244, 206);

    private static readonly Color lightCautionBack = Color.FromArgb(255, 240, 160);

    private static readonly Color lightSuccessBack = Color.FromArgb(214, 245, 214);

    /// <summary>
    /// Must stay above darkRenderer: static initializers in one file run in textual order, and the
    /// renderer's constructor reads this field.
    /// </summary>
    private static readonly DarkColorTable darkColorTable = new DarkColorTable();

    private static readonly DarkToolStripRenderer darkRenderer = new DarkToolStripRenderer();

    /// <summary>
    /// Plain professional renderer used in light mode.
    /// </summary>
    private static readonly ToolStripProfessionalRenderer lightRenderer = new ToolStripProfessionalRenderer();

    /// <summary>
    /// Controls whose HandleCreated and ControlAdded events are already hooked, so repeated
    /// ApplyControlTheme calls subscribe only once.
    /// </summary>
    private static readonly HashSet<Control> hookedControls = new HashSet<Control>();

    /// <summary>
    /// Combo boxes the theme switched to owner draw or flat style; switching to light reverts only
    /// these, leaving controls that had those settings from the start alone.
    /// </summary>
    private static readonly HashSet<ComboBox> ownerDrawnComboBoxes = new HashSet<ComboBox>();

    private static readonly HashSet<ComboBox> flattenedComboBoxes = new HashSet<ComboBox>();

    /// <summary>
    /// Group boxes with OnGroupBoxPaint attached.
    /// </summary>
    private static readonly HashSet<GroupBox> groupBoxes = new HashSet<GroupBox>();

    /// <summary>
    /// One subclass per tab control; entries are removed on Disposed.
    /// </summary>
    private static readonly Dictionary<System.Windows.Forms.TabControl, TabControlSubclass> tabControlSubclasses = new Dictionary<System.Windows.Forms.TabControl, TabControlSubclass>();

    private static readonly Dictionary<Control, ControlSubclass> controlSubclasses = new Dictionary<Control, ControlSubclass>();

    /// <summary>
    /// Check boxes and radio buttons with OnCheckPaint attached.
    /// </summary>
    private static readonly HashSet<ButtonBase> paintedButtons = new HashSet<ButtonBase>();

    private static readonly HashSet<Label> borderedLabels = new HashSet<Label>();

    /// <summary>
    /// List views whose GridLines were turned off in dark mode; the subclass redraws them and light
    /// mode turns them back on.
    /// </summary>
    private static readonly HashSet<ListView> hiddenGridLines = new HashSet<ListView>();

    /// <summary>
    /// One header subclass per list view, created by ControlSubclass.
    /// </summary>
    private static readonly Dictionary<ListView, ListViewHeaderSubclass> headerSubclasses = new Dictionary<ListView, ListViewHeaderSubclass>();

    /// <summary>
    /// Border style each control had before dark mode replaced it; light mode restores the value
    /// and removes the entry.
    /// </summary>
    private static readonly Dictionary<Control, BorderStyle> originalBorderStyles = new Dictionary<Control, BorderStyle>();

    private static readonly HashSet<SplitContainer> splitContainers = new HashSet<SplitContainer>();

    /// <summary>
    /// Lookup from ARGB to dark replacement for editor colors; null until MapColor first needs it.
    /// </summary>
    private static Dictionary<int, Color> colorMap;

    /// <summary>
    /// Current mode; every getter, paint handler and subclass reads it, so it must be set before
    /// controls are recolored.
    /// </summary>
    private static bool isDark;

    /// <summary>
    /// Keeps the theme-changed event from being raised again from inside one of its own handlers.
    /// </summary>
    private static bool raisingThemeChanged;

    /// <summary>
    /// Event delegate, changed only through the compare-exchange loops below.
    /// </summary>
    private static EventHandler themeChanged;

    /// <summary>
    /// Imported by export ordinal, since uxtheme exports these entries without names.
    /// </summary>
    [DllImport("uxtheme.dll", EntryPoint = "#135")]
    private static extern int SetPreferredAppMode(int mode);

    [DllImport("uxtheme.dll", EntryPoint = "#136")]
    private static extern void FlushMenuThemes();

    [DllImport("uxtheme.dll", EntryPoint = "#133")]
    private static extern bool AllowDarkModeForWindow(IntPtr hWnd, bool allow);

    [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
    private static extern int DwmSetWindowAttribute(IntPtr hWnd, int attribute, ref int value, int size);

    [DllImport("uxtheme.dll", CharSet = CharSet.Unicode, EntryPoint = "SetWindowTheme")]
    private static extern int SetWindowTheme(IntPtr hWnd, string subAppName, string subIdList);

    [DllImport("user32.dll", EntryPoint = "RedrawWindow")]
    private static extern bool RedrawWindow(IntPtr hWnd, IntPtr updateRect, IntPtr updateRegion, uint flags);

    [DllImport("user32.dll", EntryPoint = "GetDC")]
    private static extern IntPtr GetDC(IntPtr hWnd);

    [DllImport("user32.dll", EntryPoint = "GetClientRect")]
    private static extern bool GetClientRect(IntPtr hWnd, out NativeRect rect);

    [DllImport("user32.dll", EntryPoint = "GetWindowRect")]
    private static extern bool GetWindowRect(IntPtr hWnd, out NativeRect rect);

    [DllImport("user32.dll", EntryPoint = "ClientToScreen")]
    private static extern bool ClientToScreen(IntPtr hWnd, ref ScreenPoint point);

    [DllImport("user32.dll", EntryPoint = "GetWindowDC")]
    private static extern IntPtr GetWindowDC(IntPtr hWnd);

    [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
    private static extern int ReleaseDC(IntPtr hWnd, IntPtr hdc);

    /// <summary>
    /// This overload passes a NativeRect by reference for messages that fill a RECT, such as
    /// HDM_GETITEMRECT.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "SendMessage")]
    private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "SendMessage")]
    private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref NativeRect lParam);

    [DllImport("user32.dll", EntryPoint = "DefWindowProc")]
    private static extern IntPtr DefWindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll", EntryPoint = "BeginPaint")]
    private static extern IntPtr BeginPaint(IntPtr hWnd, ref PaintStruct paint);

    [DllImport("user32.dll", EntryPoint = "EndPaint")]
    private static extern bool EndPaint(IntPtr hWnd, ref PaintStruct paint);

    [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC")]
    private static extern IntPtr CreateCompatibleDC(IntPtr hdc);

    [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleBitmap")]
    private static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int width, int height);

    [DllImport("gdi32.dll", EntryPoint = "SelectObject")]
    private static extern IntPtr SelectObject(IntPtr hdc, IntPtr obj);

    [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
    private static extern bool DeleteObject(IntPtr obj);

    [DllImport("gdi32.dll", EntryPoint = "DeleteDC")]
    private static extern bool DeleteDC(IntPtr hdc);

    [DllImport("gdi32.dll", EntryPoint = "BitBlt")]
    private static extern bool BitBlt(IntPtr hdcDest, int x, int y, int width, int height, IntPtr hdcSrc, int srcX, int srcY, int rop);

    /// <summary>
    /// Lock-free add: combines the handler onto the delegate just read and retries whenever
    /// CompareExchange shows another thread changed the field meanwhile. Adding the same handler
    /// twice makes it run twice.
    /// </summary>
    public static void AddThemeChangedHandler(EventHandler handler)
    {
        EventHandler current = ThemeManager.themeChanged;
        EventHandler eventHandler;
        do
        {
            eventHandler = current;
            EventHandler value = (EventHandler)Delegate.Combine(eventHandler, handler);
            current = System.Threading.Interlocked.CompareExchange(ref ThemeManager.themeChanged, value, eventHandler);
        }
        while (current != eventHandler);
    }

    /// <summary>
    /// Same loop; removing a handler that is not present leaves the delegate unchanged.
    /// </summary>
    public static void RemoveThemeChangedHandler(EventHandler handler)
    {
        EventHandler current = ThemeManager.themeChanged;
        EventHandler eventHandler;
        do
        {
            eventHandler = current;
            EventHandler value = (EventHandler)Delegate.Remove(eventHandler, handler);
            current = System.Threading.Interlocked.CompareExchange(ref ThemeManager.themeChanged, value, eventHandler);
        }
        while (current != eventHandler);
    }

    public static bool IsDarkMode()
    {
        return ThemeManager.isDark;
    }

    /// <summary>
    /// Each getter returns a system or fixed light color when the flag is off and a palette color
    /// when on, so results change after ReapplyTheme and callers must fetch them again rather than
    /// keep them.
    /// </summary>
    public static Color GetBackgroundColor()
    {
        if (!ThemeManager.isDark)
        {
            return SystemColors.Window;
        }
        return ThemeManager.darkBackground;
    }

    public static Color GetPanelColor()
    {
        if (!ThemeManager.isDark)
        {
            return SystemColors.Control;
        }
        return ThemeManager.darkPanel;
    }

    /// <summary>
    /// Same light value as GetPanelColor, but in dark mode the background rather than the darker
    /// panel color.
    /// </summary>
    public static Color GetSurfaceColor()
    {
        if (!ThemeManager.isDark)
        {
            return SystemColors.Control;
        }
        return ThemeManager.darkBackground;
    }

    public static Color GetRaisedColor()
    {
        if (!ThemeManager.isDark)
        {
            return SystemColors.ControlLight;
        }
        return ThemeManager.darkRaised;
    }

    public static Color GetTextColor()
    {
        if (!ThemeManager.isDark)
        {
            return SystemColors.WindowText;
        }
        return ThemeManager.darkText;
    }

    public static Color GetControlTextColor()
    {
        if (!ThemeManager.isDark)
        {
            return SystemColors.ControlText;
        }
        return ThemeManager.darkText;
    }

    /// <summary>
    /// The dark disabled color is a fixed value, not one of the palette fields.
    /// </summary>
    public static Color GetDisabledTextColor()
    {
        if (!ThemeManager.isDark)
        {
            return SystemColors.GrayText;
        }
        return Color.FromArgb(188, 194, 216);
    }

    public static Color GetSelectionColor()
    {
        if (!ThemeManager.isDark)
        {
            return SystemColors.Highlight;
        }
        return ThemeManager.darkSelection;
    }

    public static Color GetSelectionTextColor()
    {
        if (!ThemeManager.isDark)
        {
            return SystemColors.HighlightText;
        }
        return ThemeManager.darkText;
    }

    public static Color GetAccentColor()
    {
        if (!ThemeManager.isDark)
        {
            return ThemeManager.lightAccent;
        }
        return ThemeManager.darkPurple;
    }

    public static Color GetSuccessColor()
    {
        if (!ThemeManager.isDark)
        {
            return Color.DarkGreen;
        }
        return ThemeManager.darkGreen;
    }

    public static Color GetWarningColor()
    {
        if (!ThemeManager.isDark)
        {
            return Color.DarkGoldenrod;
        }
        return ThemeManager.darkOrange;
    }

    public static Color GetErrorColor()
    {
        if (!ThemeManager.isDark)
        {
            return Color.FromArgb(160, 0, 0);
        }
        return ThemeManager.darkRed;
    }

    /// <summary>
    /// The four status back colors use fixed dark values; IsThemeBackColor and ApplyLabelTheme
    /// compare against the same literals, so all must change together.
    /// </summary>
    public static Color GetErrorBackColor()
    {
        if (!ThemeManager.isDark)
        {
            return ThemeManager.lightErrorBack;
        }
        return Color.FromArgb(68, 32, 40);
    }

    public static Color GetWarningBackColor()
    {
        if (!ThemeManager.isDark)
        {
            return ThemeManager.lightWarningBack;
        }
        return Color.FromArgb(68, 52, 28);
    }

    public static Color GetCautionBackColor()
    {
        if (!ThemeManager.isDark)
        {
            return ThemeManager.lightCautionBack;
        }
        return Color.FromArgb(72, 58, 24);
    }

    public static Color GetSuccessBackColor()
    {
        if (!ThemeManager.isDark)
        {
            return ThemeManager.lightSuccessBack;
        }
        return Color.FromArgb(28, 58, 40);
    }

    public static Color GetBorderColor()
    {
        if (!ThemeManager.isDark)
        {
            return SystemColors.ControlDark;
        }
        return ThemeManager.darkBorder;
    }

    /// <summary>
    /// Returns the same values as GetBorderColor.
    /// </summary>
    public static Color GetDarkBorderColor()
    {
        if (!ThemeManager.isDark)
        {
            return SystemColors.ControlDark;
        }
        return ThemeManager.darkBorder;
    }

    public static Color GetDarkestColor()
    {
        if (!ThemeManager.isDark)
        {
            return SystemColors.ControlDarkDark;
        }
        return ThemeManager.darkDarkest;
    }

    /// <summary>
    /// In light mode this is the window color.
    /// </summary>
    public static Color GetMutedColor()
    {
        if (!ThemeManager.isDark)
        {
            return SystemColors.Window;
        }
        return ThemeManager.darkMuted;
    }

    public static Color GetSubtleColor()
    {
        if (!ThemeManager.isDark)
        {
            return SystemColors.ControlDark;
        }
        return ThemeManager.darkSubtle;
    }

    public static Color GetLightTextColor()
    {
        if (!ThemeManager.isDark)
        {
            return SystemColors.ControlText;
        }
        return ThemeManager.darkLightText;
    }

    public static Color GetWorkspaceColor()
    {
        if (!ThemeManager.isDark)
        {
            return SystemColors.AppWorkspace;
        }
        return ThemeManager.darkPanel;
    }

    public static Color GetInputColor()
    {
        if (!ThemeManager.isDark)
        {
            return Color.WhiteSmoke;
        }
        return ThemeManager.darkInput;
    }

    public static Color GetHoverColor()
    {
        if (!ThemeManager.isDark)
        {
            return Color.FromArgb(224, 238, 252);
        }
        return ThemeManager.darkRaised;
    }

    public static Color GetPressedColor()
    {
        if (!ThemeManager.isDark)
        {
            return Color.FromArgb(196, 220, 240);
        }
        return ThemeManager.darkSelection;
    }

    public static Color GetHighlightBlue()
    {
        if (!ThemeManager.isDark)
        {
            return Color.SteelBlue;
        }
        return ThemeManager.darkCyan;
    }

    public static Color GetHotTrackColor()
    {
        if (!ThemeManager.isDark)
        {
            return SystemColors.HotTrack;
        }
        return ThemeManager.darkCyan;
    }

    public static Color GetMenuColor()
    {
        if (!ThemeManager.isDark)
        {
            return SystemColors.Menu;
        }
        return ThemeManager.darkPanel;
    }

    public static Color GetNoteColor()
    {
        if (!ThemeManager.isDark)
        {
            return Color.Black;
        }
        return ThemeManager.darkYellow;
    }

    /// <summary>
    /// Startup setup: registers MapColor for editor cell styles, resolves and stores the mode, sets
    /// the process-wide preferred mode, updates editor colors, and installs the filter that follows
    /// system theme changes. It does not recolor forms or set ToolStripManager.Renderer;
    /// ReapplyTheme does both.
    /// </summary>
    public static void Initialize()
    {
        CellStyle.Map = MapColor;
        ThemeManager.isDark = ThemeManager.ResolveDarkMode(AppSettings.Current.Theme);
        ThemeManager.SetAppDarkMode(ThemeManager.isDark);
        ThemeManager.ApplyEditorTheme();
        Application.AddMessageFilter(new ThemeMessageFilter());
    }

    /// <summary>
    /// Re-resolves the mode from settings and applies it everywhere; the message filter calls it
    /// too when the system theme changes.
    /// </summary>
    public static void ReapplyTheme()
    {
        bool dark = ThemeManager.ResolveDarkMode(AppSettings.Current.Theme);
        ThemeManager.isDark = dark;
        ThemeManager.SetAppDarkMode(dark);
        // Global renderer for tool strips not themed one by one.
        ToolStripManager.Renderer = dark ? ThemeManager.darkRenderer : ThemeManager.lightRenderer;
        ThemeManager.ApplyEditorTheme();
        // Copies OpenForms into an array so the loop walks a fixed snapshot even if the collection
        // changes while forms are themed.
        Form[] array = new Form[Application.OpenForms.Count];
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = Application.OpenForms[i];
        }
        Form[] array2 = array;
        foreach (Form form in array2)
        {
            if (form != null && !form.IsDisposed)
            {
                ThemeManager.ApplyControlTheme(form);
            }
        }
        // A handler that calls ReapplyTheme again still gets colors reapplied, but the nested call
        // does not raise the event.
        if (!ThemeManager.raisingThemeChanged)
        {
            ThemeManager.raisingThemeChanged = true;
            try
            {
                ThemeManager.themeChanged?.Invoke(null, EventArgs.Empty);
            }
            finally
            {
                ThemeManager.raisingThemeChanged = false;
            }
        }
    }

    /// <summary>
    /// Themes a control and its whole subtree, depth first; excluded types skip their children too.
    /// Native theming needs a handle, so controls without one are finished later by
    /// OnControlHandleCreated, and children added later are themed by OnControlAdded.
    /// </summary>
    public static void ApplyControlTheme(Control control)
    {
        if (control == null || control.IsDisposed || ThemeManager.IsExcluded(control))
        {
            return;
        }
        ThemeManager.ApplyColors(control);
        ThemeManager.ApplyNativeTheme(control);
        if (control.ContextMenuStrip != null)
        {
            ThemeManager.ApplyToolStripTheme(control.ContextMenuStrip);
        }
        // Hooks are added once per control; Disposed removes it from the set.
        if (ThemeManager.hookedControls.Add(control))
        {
            control.HandleCreated += ThemeManager.OnControlHandleCreated;
            control.ControlAdded += ThemeManager.OnControlAdded;
            control.Disposed += delegate
            {
                ThemeManager.hookedControls.Remove(control);
            };
        }
        foreach (Control child in control.Controls)
        {
            ThemeManager.ApplyControlTheme(child);
        }
        // Repaints the subtree with the new colors.
        control.Invalidate(invalidateChildren: true);
    }

    /// <summary>
    /// Reads the system app-theme value from the registry, with key and value names from the string
    /// table. A missing value yields the default 1 and so false, a missing key yields null and
    /// false, and any exception also gives false; only an int equal to 0 means dark.
    /// </summary>
    public static bool ReadSystemThemePreference()
    {
        try
        {
            object value = Microsoft.Win32.Registry.GetValue(StringTable.epw(2071025075), StringTable.epw(2071025128), 1);
            if (value is int)
            {
                return ((int)value) == 0;
            }

            return false;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Dark and Light are fixed; any other mode follows the system preference.
    /// </summary>
    private static bool ResolveDarkMode(ThemeMode mode)
    {
        if (mode == ThemeMode.Dark)
        {
            return true;
        }
        if (mode == ThemeMode.Light)
        {
            return false;
        }
        return ThemeManager.ReadSystemThemePreference();
    }

    /// <summary>
    /// Runs each time a hooked control gets a handle, including after handle recreation, so native
    /// theming is applied to the new window.
    /// </summary>
    private static void OnControlHandleCreated(object sender, EventArgs e)
    {
        ThemeManager.ApplyNativeTheme(sender as Control);
    }

    private static void OnControlAdded(object sender, ControlEventArgs e)
    {
        ThemeManager.ApplyControlTheme(e.Control);
    }

    /// <summary>
    /// Matches the runtime type name against two string-table names; excluded controls and their
    /// children are not themed.
    /// </summary>
    private static bool IsExcluded(Control control)
    {
        string name = control.GetType().Name;
        if (!(name == StringTable.epw(2071024896)))
        {
            return name == StringTable.epw(2071024956);
        }
        return true;
    }

    /// <summary>
    /// Sets managed colors by control type. Several checks can match one control and run in order,
    /// so later blocks overwrite earlier ones; a TabPage, for instance, is also a Panel. In light
    /// mode many branches only reset colors that are still theme colors, so colors set elsewhere
    /// survive.
    /// </summary>
    private static void ApplyColors(Control control)
    {
        if (control is Form form)
        {
            form.BackColor = ThemeManager.GetSurfaceColor();
            form.ForeColor = ThemeManager.GetControlTextColor();
        }
        if (control is MenuStrip || control is ToolStrip || control is StatusStrip || control is ContextMenuStrip)
        {
            ThemeManager.ApplyToolStripTheme((ToolStrip)control);
        }
        // User controls are always recolored in dark mode but in light mode only if their back
        // color is still a theme color. Type names from the string table choose workspace,
        // background or surface color.
        if (control is UserControl && (ThemeManager.isDark || ThemeManager.IsThemeBackColor(control.BackColor)))
        {
            string name = control.GetType().Name;
            if (name == StringTable.epw(2071024941) || name == StringTable.epw(2071024991))
            {
                control.BackColor = ThemeManager.GetWorkspaceColor();
            }
            else if (name == StringTable.epw(2071024969) || name == StringTable.epw(2071024992))
            {
                control.BackColor = ThemeManager.GetBackgroundColor();
            }
            else
            {
                control.BackColor = ThemeManager.GetSurfaceColor();
            }
            control.ForeColor = ThemeManager.GetControlTextColor();
        }
        // This type gets the text color, overriding the control text color set above.
        if (control.GetType().Name == StringTable.epw(2071024992))
        {
            control.BackColor = ThemeManager.GetBackgroundColor();
            control.ForeColor = ThemeManager.GetTextColor();
        }
        string typeName = control.GetType().Name;
        if (typeName == StringTable.epw(2071025298) || typeName == StringTable.epw(2071025281) || typeName == StringTable.epw(2071025343))
        {
            control.BackColor = ThemeManager.GetBackgroundColor();
            control.ForeColor = ThemeManager.GetTextColor();
        }
        // Panels with a black back color are left unchanged in both modes.
        if (control is Panel panel && panel.BackColor.ToArgb() != Color.Black.ToArgb() && (ThemeManager.isDark || ThemeManager.IsThemeBackColor(panel.BackColor)))
        {
            panel.BackColor = ThemeManager.GetSurfaceColor();
            panel.ForeColor = ThemeManager.GetControlTextColor();
            if (panel is TabPage tabPage)
            {
                // A visual-style back color would paint the page in the system color.
                tabPage.UseVisualStyleBackColor = !ThemeManager.isDark;
            }
        }
        if (control is SplitContainer splitContainer && (ThemeManager.isDark || ThemeManager.IsThemeBackColor(splitContainer.BackColor)))
        {
            // The container's own back color shows in the splitter bar, so in dark mode it takes
            // the border color while both panels take the surface color.
            splitContainer.BackColor = (ThemeManager.isDark ? ThemeManager.GetDarkBorderColor() : SystemColors.Control);
            splitContainer.Panel1.BackColor = (ThemeManager.isDark ? ThemeManager.GetSurfaceColor() : SystemColors.Control);
            splitContainer.Panel2.BackColor = (ThemeManager.isDark ? ThemeManager.GetSurfaceColor() : SystemColors.Control);
            // The paint handler is added only in dark mode and stays attached; it returns early in
            // light mode.
            if (ThemeManager.isDark && ThemeManager.splitContainers.Add(splitContainer))
            {
                splitContainer.Paint += ThemeManager.OnSplitContainerPaint;
                splitContainer.Disposed += delegate
                {
                    ThemeManager.splitContainers.Remove(splitContainer);
                };
            }
            WindowRedraw.EnableControlFlag(splitContainer);
        }
        // Paint handler added once in either mode; it only draws in dark mode.
        if (control is GroupBox groupBox)
        {
            if (ThemeManager.groupBoxes.Add(groupBox))
            {
                groupBox.Paint += ThemeManager.OnGroupBoxPaint;
                groupBox.Disposed += delegate
                {
                    ThemeManager.groupBoxes.Remove(groupBox);
                };
            }
            WindowRedraw.EnableControlFlag(groupBox);
            if (ThemeManager.isDark || ThemeManager.IsThemeBackColor(groupBox.BackColor))
            {
                groupBox.BackColor = (ThemeManager.isDark ? ThemeManager.GetSurfaceColor() : SystemColors.Control);
                groupBox.ForeColor = (ThemeManager.isDark ? ThemeManager.GetTextColor() : SystemColors.ControlText);
            }
        }
        if (control is Label label)
        {
            ThemeManager.ApplyLabelTheme(label);
        }
        if (control is Button button)
        {
            ThemeManager.ApplyButtonTheme(button);
        }
        if (control is CheckBox || control is RadioButton)
        {
            ThemeManager.ApplyCheckTheme((ButtonBase)control);
        }
        // Input controls use the background color; combo boxes get further changes just below.
        if (control is TextBoxBase || control is ComboBox || control is ListBox || control is NumericUpDown)
        {
            control.BackColor = ThemeManager.GetBackgroundColor();
            control.ForeColor = ThemeManager.GetTextColor();
        }
        if (control is ComboBox comboBox)
        {
            ThemeManager.ApplyComboBoxTheme(comboBox);
        }
        // Runs before ApplyNativeTheme, so a panel's recorded original border is in place when
        // AttachControlSubclass decides whether it needs a subclass.
        ThemeManager.ApplyBorderStyle(control);
        if (control is TreeView treeView)
        {
            treeView.BackColor = ThemeManager.GetBackgroundColor();
            treeView.ForeColor = ThemeManager.GetTextColor();
        }
        if (control is ListView listView)
        {
            listView.BackColor = ThemeManager.GetBackgroundColor();
            listView.ForeColor = ThemeManager.GetTextColor();
            // Items and subitems carry their own colors, which are reset so they do not keep the
            // previous mode's values.
            foreach (ListViewItem item in listView.Items)
            {
                item.ForeColor = ThemeManager.GetTextColor();
                item.BackColor = ThemeManager.GetBackgroundColor();
                foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
                {
                    subItem.ForeColor = ThemeManager.GetTextColor();
                    subItem.BackColor = ThemeManager.GetBackgroundColor();
                }
            }
            // In dark mode native gridlines are turned off and drawn by ControlSubclass in the
            // border color; the set marks which list views get them back in light mode.
            if (ThemeManager.isDark)
            {
                if (listView.GridLines && ThemeManager.hiddenGridLines.Add(listView))
                {
                    listView.GridLines = false;
                    listView.Disposed += delegate
                    {
                        ThemeManager.hiddenGridLines.Remove(listView);
                    };
                }
            }
            else if (ThemeManager.hiddenGridLines.Remove(listView))
            {
                listView.GridLines = true;
            }
        }
        if (control is DataGridView dataGridView)
        {
            ThemeManager.ApplyDataGridViewTheme(dataGridView);
        }
        // Each PropertyGrid area color is set explicitly.
        if (control is PropertyGrid propertyGrid)
        {
            WindowRedraw.EnableControlFlag(propertyGrid);
            propertyGrid.BackColor = ThemeManager.GetSurfaceColor();
            propertyGrid.ViewBackColor = ThemeManager.GetBackgroundColor();
            propertyGrid.ViewForeColor = ThemeManager.GetTextColor();
            propertyGrid.LineColor = ThemeManager.GetBorderColor();
            propertyGrid.HelpBackColor = ThemeManager.GetSurfaceColor();
            propertyGrid.HelpForeColor = ThemeManager.GetTextColor();
            propertyGrid.CategoryForeColor = ThemeManager.GetAccentColor();
            propertyGrid.CommandsBackColor = ThemeManager.GetSurfaceColor();
            propertyGrid.CommandsForeColor = ThemeManager.GetTextColor();
        }
        // Back color set here first; ApplyTabControlTheme sets the panel color over it in dark
        // mode.
        if (control is System.Windows.Forms.TabControl tabControl)
        {
            tabControl.BackColor = ThemeManager.GetSurfaceColor();
            ThemeManager.ApplyTabControlTheme(tabControl);
        }
        // A control with this string-table name gets the border color.
        if (!(control.Name != StringTable.epw(2071025367)))
        {
            control.BackColor = ThemeManager.GetBorderColor();
        }
    }

    /// <summary>
    /// Labels are recolored by what they currently show: error and warning labels match by back
    /// color, bordered labels get the input look, and the rest change only when their fore color is
    /// a known text color.
    /// </summary>
    private static void ApplyLabelTheme(Label label)
    {
        // A label with this name becomes a filled line in the border color in dark mode; light
        // mode leaves it as it is.
        if (label.Name == StringTable.epw(2071025346))
        {
            if (ThemeManager.isDark)
            {
                label.BorderStyle = BorderStyle.None;
                label.BackColor = ThemeManager.GetDarkBorderColor();
            }
            return;
        }
        // A label matches if its back color is the light value or its dark counterpart, so
        // error and warning labels are found again on every switch in either direction.
        int backArgb = label.BackColor.ToArgb();
        if (backArgb == ThemeManager.lightErrorBack.ToArgb() || backArgb == Color.FromArgb(68, 32, 40).ToArgb())
        {
            label.BackColor = ThemeManager.GetErrorBackColor();
            label.ForeColor = ThemeManager.GetErrorColor();
            return;
        }
        if (backArgb == ThemeManager.lightWarningBack.ToArgb() || backArgb == Color.FromArgb(68, 52, 28).ToArgb())
        {
            label.BackColor = ThemeManager.GetWarningBackColor();
            label.ForeColor = ThemeManager.GetWarningColor();
            return;
        }
        // Bordered labels keep their border style; in dark mode OnBorderedLabelPaint draws a 2 px
        // frame over them.
        if (label.BorderStyle != BorderStyle.None)
        {
            label.BackColor = ThemeManager.GetBackgroundColor();
            label.ForeColor = ThemeManager.GetTextColor();
            if (ThemeManager.isDark && ThemeManager.borderedLabels.Add(label))
            {
                label.Paint += ThemeManager.OnBorderedLabelPaint;
                label.Disposed += delegate
                {
                    ThemeManager.borderedLabels.Remove(label);
                };
            }
            WindowRedraw.EnableControlFlag(label);
            return;
        }
        if (!ThemeManager.IsKnownTextColor(label.ForeColor) && label.ForeColor.ToArgb() != ThemeManager.lightAccent.ToArgb())
        {
            return;
        }
        string name = label.Name ?? string.Empty;
        // Accent if the name contains a string-table word or the color is an accent in either
        // mode; disabled if the name contains another word or the color is GrayText or
        // darkComment; otherwise the control text color. Accent is tested first, so it wins when
        // both match.
        if (name.IndexOf(StringTable.epw(2071025407), StringComparison.OrdinalIgnoreCase) >= 0 || label.ForeColor.ToArgb() == ThemeManager.lightAccent.ToArgb() || label.ForeColor.ToArgb() == ThemeManager.darkPurple.ToArgb())
        {
            label.ForeColor = ThemeManager.GetAccentColor();
        }
        else if (name.IndexOf(StringTable.epw(2071066801), StringComparison.OrdinalIgnoreCase) >= 0 || label.ForeColor.ToArgb() == SystemColors.GrayText.ToArgb() || label.ForeColor.ToArgb() == ThemeManager.darkComment.ToArgb())
        {
            label.ForeColor = ThemeManager.GetDisabledTextColor();
        }
        else
        {
            label.ForeColor = ThemeManager.GetControlTextColor();
        }
    }

    /// <summary>
    /// Draws a 2 px frame; the inner size is clamped at 0 so very small labels do not get negative
    /// sizes.
    /// </summary>
    private static void OnBorderedLabelPaint(object sender, PaintEventArgs e)
    {
        if (!ThemeManager.isDark)
        {
            return;
        }
        Label label = (Label)sender;
        using Pen pen = new Pen(ThemeManager.GetDarkBorderColor());
        e.Graphics.DrawRectangle(pen, 0, 0, label.Width - 1, label.Height - 1);
        e.Graphics.DrawRectangle(pen, 1, 1, Math.Max(0, label.Width - 3), Math.Max(0, label.Height - 3));
    }

    /// <summary>
    /// Default text colors in light and dark variants, so they can be swapped on every switch;
    /// colors not listed are left unchanged by label and tool-strip item recoloring.
    /// </summary>
    private static bool IsKnownTextColor(Color color)
    {
        int argb = color.ToArgb();
        return argb == SystemColors.ControlText.ToArgb() || argb == SystemColors.WindowText.ToArgb() || argb == SystemColors.GrayText.ToArgb() || argb == Color.Black.ToArgb() || argb == ThemeManager.lightAccent.ToArgb() || argb == ThemeManager.darkText.ToArgb() || argb == ThemeManager.darkComment.ToArgb() || argb == ThemeManager.darkPurple.ToArgb() || argb == ThemeManager.darkOrange.ToArgb() || argb == Color.DarkGoldenrod.ToArgb() || argb == Color.DarkGreen.ToArgb();
    }

    /// <summary>
    /// Fills only the invalidated area, which includes the splitter bar.
    /// </summary>
    private static void OnSplitContainerPaint(object sender, PaintEventArgs e)
    {
        if (!ThemeManager.isDark)
        {
            return;
        }
        using Brush brush = new SolidBrush(ThemeManager.GetDarkBorderColor());
        e.Graphics.FillRectangle(brush, e.ClipRectangle);
    }

    /// <summary>
    /// Dark buttons become flat with a raised fill and border color; light mode returns to standard
    /// style and visual-style back color.
    /// </summary>
    private static void ApplyButtonTheme(Button button)
    {
        if (ThemeManager.isDark)
        {
            button.UseVisualStyleBackColor = false;
            button.FlatStyle = FlatStyle.Flat;
            button.BackColor = ThemeManager.GetRaisedColor();
            button.ForeColor = ThemeManager.GetTextColor();
            button.FlatAppearance.BorderColor = ThemeManager.GetBorderColor();
        }
        else
        {
            button.FlatStyle = FlatStyle.Standard;
            button.UseVisualStyleBackColor = true;
            button.ForeColor = SystemColors.ControlText;
        }
    }

    private static void ApplyDataGridViewTheme(DataGridView grid)
    {
        WindowRedraw.EnableControlFlag(grid);
        grid.BackgroundColor = ThemeManager.GetBackgroundColor();
        grid.GridColor = ThemeManager.GetBorderColor();
        // Header cell styles below take effect only with header visual styles off, so they are off
        // in dark mode.
        grid.EnableHeadersVisualStyles = !ThemeManager.isDark;
        grid.DefaultCellStyle.BackColor = ThemeManager.GetBackgroundColor();
        grid.DefaultCellStyle.ForeColor = ThemeManager.GetTextColor();
        grid.DefaultCellStyle.SelectionBackColor = ThemeManager.GetSelectionColor();
        grid.DefaultCellStyle.SelectionForeColor = ThemeManager.GetSelectionTextColor();
        grid.ColumnHeadersDefaultCellStyle.BackColor = ThemeManager.GetRaisedColor();
        grid.ColumnHeadersDefaultCellStyle.ForeColor = ThemeManager.GetTextColor();
        grid.ColumnHeadersDefaultCellStyle.SelectionBackColor = ThemeManager.GetRaisedColor();
        grid.ColumnHeadersDefaultCellStyle.SelectionForeColor = ThemeManager.GetTextColor();
        grid.RowHeadersDefaultCellStyle.BackColor = ThemeManager.GetRaisedColor();
        grid.RowHeadersDefaultCellStyle.ForeColor = ThemeManager.GetDisabledTextColor();
    }

    /// <summary>
    /// Status strips use the panel color and other strips the surface color; items are then themed
    /// one by one.
    /// </summary>
    private static void ApplyToolStripTheme(ToolStrip toolStrip)
    {
        toolStrip.Renderer = (ThemeManager.isDark ? ThemeManager.darkRenderer : ThemeManager.lightRenderer);
        toolStrip.BackColor = (toolStrip is StatusStrip ? ThemeManager.GetPanelColor() : ThemeManager.GetSurfaceColor());
        toolStrip.ForeColor = ThemeManager.GetControlTextColor();
        foreach (object item in toolStrip.Items)
        {
            ThemeManager.ApplyToolStripItemTheme((ToolStripItem)item);
        }
    }

    /// <summary>
    /// Recolors one item and, recursively, its drop-down items. Warning colors from either mode
    /// become the current warning color, empty or known text colors become the control text color,
    /// and any other color is kept; separators are skipped.
    /// </summary>
    private static void ApplyToolStripItemTheme(ToolStripItem item)
    {
        if (item is ToolStripSeparator)
        {
            return;
        }
        int argb = item.ForeColor.ToArgb();
        if (argb == Color.DarkGoldenrod.ToArgb() || argb == ThemeManager.darkOrange.ToArgb())
        {
            item.ForeColor = ThemeManager.GetWarningColor();
        }
        else if (argb == Color.Empty.ToArgb() || ThemeManager.IsKnownTextColor(item.ForeColor))
        {
            item.ForeColor = ThemeManager.GetControlTextColor();
        }
        if (item is ToolStripDropDownItem toolStripDropDownItem)
        {
            if (toolStripDropDownItem.DropDown != null)
            {
                toolStripDropDownItem.DropDown.BackColor = (ThemeManager.isDark ? ThemeManager.darkBackground : SystemColors.Menu);
                toolStripDropDownItem.DropDown.ForeColor = ThemeManager.GetTextColor();
                foreach (object dropDownItem in toolStripDropDownItem.DropDownItems)
                {
                    ThemeManager.ApplyToolStripItemTheme((ToolStripItem)dropDownItem);
                }
            }
        }
    }

    /// <summary>
    /// Dark mode switches ordinary tab controls to OwnerDrawFixed with OnTabDrawItem and light mode
    /// undoes that; ClosableTabControl is never switched. The DrawMode checks keep repeated dark
    /// calls from adding the handler twice. Pages use visual-style back color only in light mode.
    /// </summary>
    private static void ApplyTabControlTheme(System.Windows.Forms.TabControl tabControl)
    {
        ThemeManager.AttachTabControlSubclass(tabControl);
        bool isCustomTabControl = tabControl is ClosableTabControl;
        if (ThemeManager.isDark)
        {
            tabControl.BackColor = ThemeManager.GetPanelColor();
            if (!isCustomTabControl && tabControl.DrawMode != TabDrawMode.OwnerDrawFixed)
            {
                tabControl.DrawMode = TabDrawMode.OwnerDrawFixed;
                tabControl.DrawItem += ThemeManager.OnTabDrawItem;
            }
        }
        else if (!isCustomTabControl && tabControl.DrawMode == TabDrawMode.OwnerDrawFixed)
        {
            tabControl.DrawItem -= ThemeManager.OnTabDrawItem;
            tabControl.DrawMode = TabDrawMode.Normal;
        }
        foreach (TabPage tabPage in tabControl.TabPages)
        {
            tabPage.UseVisualStyleBackColor = !ThemeManager.isDark;
            if (ThemeManager.isDark)
            {
                tabPage.BackColor = ThemeManager.GetBackgroundColor();
                tabPage.ForeColor = ThemeManager.GetTextColor();
            }
        }
    }

    /// <summary>
    /// The fill and border use bounds grown 2 px per side, but the text is centered in the original
    /// bounds; invalid indices draw nothing.
    /// </summary>
    private static void OnTabDrawItem(object sender, DrawItemEventArgs e)
    {
        System.Windows.Forms.TabControl tabControl = (System.Windows.Forms.TabControl)sender;
        if (e.Index < 0 || e.Index >= tabControl.TabPages.Count)
        {
            return;
        }
        bool selected = e.Index == tabControl.SelectedIndex;
        Rectangle rectangle = e.Bounds;
        rectangle.Inflate(2, 2);
        using (Brush brush = new SolidBrush(selected ? ThemeManager.GetBackgroundColor() : ThemeManager.GetPanelColor()))
        {
            e.Graphics.FillRectangle(brush, rectangle);
        }
        ThemeManager.DrawTabBorder(e.Graphics, rectangle, selected);
        TextRenderer.DrawText(e.Graphics, tabControl.TabPages[e.Index].Text, tabControl.Font, e.Bounds, selected ? ThemeManager.GetTextColor() : ThemeManager.GetLightTextColor(), TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
    }

    /// <summary>
    /// Native window theming, which needs a handle; it runs from ApplyControlTheme and on every
    /// HandleCreated. It attaches the repaint subclass, toggles dark mode for the window, sets
    /// title bar, window theme and list view colors by type, and forces a redraw.
    /// </summary>
    private static void ApplyNativeTheme(Control control)
    {
        if (control == null || !control.IsHandleCreated)
        {
            return;
        }
        ThemeManager.AttachControlSubclass(control);
        ThemeManager.AllowDarkModeForWindow(control.Handle, ThemeManager.isDark);
        if (control is ListView listView)
        {
            // LVM_SETEXTENDEDLISTVIEWSTYLE (4150) with mask and value LVS_EX_DOUBLEBUFFER (65536)
            // turns on double buffering in both modes.
            ThemeManager.SendMessage(listView.Handle, 4150, (IntPtr)65536, (IntPtr)65536);
        }
        if (control is Form form)
        {
            int value = (ThemeManager.isDark ? 1 : 0);
            // Sets DWM attributes 20 (DWMWA_USE_IMMERSIVE_DARK_MODE) and 19 to 1 in dark mode and
            // 0 in light, so the title bar follows.
            ThemeManager.DwmSetWindowAttribute(form.Handle, 20, ref value, 4);
            ThemeManager.DwmSetWindowAttribute(form.Handle, 19, ref value, 4);
        }
        // Tab controls get an empty theme class in dark mode, null in light, and stop here.
        if (control is System.Windows.Forms.TabControl)
        {
            ThemeManager.SetWindowTheme(control.Handle, ThemeManager.isDark ? string.Empty : null, null);
            ThemeManager.Redraw(control.Handle);
            return;
        }
        string themeClass = ThemeManager.GetThemeClass(control);
        // Light mode: tree views get a named class from the string table, the listed types get
        // null to restore the default theme, and everything else is only redrawn.
        if (!ThemeManager.isDark)
        {
            if (control is TreeView)
            {
                ThemeManager.SetWindowTheme(control.Handle, StringTable.epw(2071025388), null);
            }
            else if (control is ScrollBar || control is TextBoxBase || control is ListView || control is ListBox || control is ComboBox || control is DataGridView)
            {
                ThemeManager.SetWindowTheme(control.Handle, null, null);
            }
            ThemeManager.Redraw(control.Handle);
        }
        else if (themeClass != null)
        {
            // Dark mode themes only controls for which GetThemeClass returned a class; the rest
            // get no theme change or redraw here.
            ThemeManager.SetWindowTheme(control.Handle, themeClass, null);
            if (control is ListView darkListView)
            {
                IntPtr headerHandle = ThemeManager.SendMessage(darkListView.Handle, 4127, IntPtr.Zero, IntPtr.Zero);
                if (headerHandle != IntPtr.Zero)
                {
                    ThemeManager.SetWindowTheme(headerHandle, string.Empty, null);
                }
                // LVM_SETTEXTCOLOR (4132), LVM_SETBKCOLOR (4097) and LVM_SETTEXTBKCOLOR (4134) set
                // the native colors as COLORREF values.
                ThemeManager.SendMessage(darkListView.Handle, 4132, IntPtr.Zero, (IntPtr)ThemeManager.ToColorRef(ThemeManager.GetTextColor()));
                ThemeManager.SendMessage(darkListView.Handle, 4097, IntPtr.Zero, (IntPtr)ThemeManager.ToColorRef(ThemeManager.GetBackgroundColor()));
                ThemeManager.SendMessage(darkListView.Handle, 4134, IntPtr.Zero, (IntPtr)ThemeManager.ToColorRef(ThemeManager.GetBackgroundColor()));
            }
            ThemeManager.Redraw(control.Handle);
        }
    }

    /// <summary>
    /// COLORREF keeps red in the low byte: (40,42,54) becomes 40 + 42*256 + 54*65536 = 3549736;
    /// alpha is dropped.
    /// </summary>
    private static int ToColorRef(Color color)
    {
        return color.R | (color.G << 8) | (color.B << 16);
    }

    /// <summary>
    /// Picks a theme class name from the string table by type in dark mode. Order matters:
    /// ScrollableControl covers forms, panels and user controls, so they take the first class;
    /// combo boxes and buttons take the second, check boxes and radio buttons an empty name, and
    /// anything else null.
    /// </summary>
    private static string GetThemeClass(Control control)
    {
        if (!ThemeManager.isDark)
        {
            if (!(control is TreeView))
            {
                return null;
            }

            return StringTable.epw(2071025388);
        }
        if (control is ScrollBar || control is TreeView || control is ListView || control is ListBox || control is DataGridView || control is PropertyGrid || control is TextBoxBase || control is ScrollableControl)
        {
            return StringTable.epw(2071025171);
        }
        if (control is ComboBox || control is Button)
        {
            return StringTable.epw(2071025163);
        }
        if (control is CheckBox || control is RadioButton)
        {
            return string.Empty;
        }
        return null;
    }

    /// <summary>
    /// Writes every editor color slot for the current mode; does nothing when no editor properties
    /// are available.
    /// </summary>
    private static void ApplyEditorTheme()
    {
        TextEditorProperties properties = EditorSettings.GetProperties();
        if (properties == null)
        {
            return;
        }
        if (ThemeManager.isDark)
        {
            properties.DefaultColor = new CellStyle(ThemeManager.darkText, ThemeManager.darkBackground, false, false);
            properties.SelectionColor = new CellStyle(ThemeManager.darkText, ThemeManager.darkSelection, false, false);
            properties.CaretMarkerColor = new CellStyle(ThemeManager.darkInput, ThemeManager.darkInput, false, false);
            properties.CaretLineColor = new CellStyle(ThemeManager.darkComment, ThemeManager.darkBackground, false, false);
            properties.LineNumbersColor = new CellStyle(ThemeManager.darkComment, ThemeManager.darkBackground, false, false);
            properties.FoldLineColor = new CellStyle(ThemeManager.darkComment, false, false);
            properties.FoldMarkerColor = new CellStyle(ThemeManager.darkText, ThemeManager.darkRaised, false, false);
            properties.SelectedFoldLineColor = new CellStyle(ThemeManager.darkPurple, false, false);
            properties.EOLMarkersColor = new CellStyle(ThemeManager.darkComment, ThemeManager.darkBackground, false, false);
            properties.SpaceMarkersColor = new CellStyle(ThemeManager.darkComment, ThemeManager.darkBackground, false, false);
            properties.TabMarkersColor = new CellStyle(ThemeManager.darkComment, ThemeManager.darkBackground, false, false);
            properties.InvalidLinesColor = new CellStyle(ThemeManager.darkRed, false, false);
            properties.VRulerColor = new CellStyle(ThemeManager.darkComment, ThemeManager.darkBackground, false, false);
            return;
        }
        properties.DefaultColor = new CellStyle(SystemColors.WindowText, SystemColors.Window, false, false);
        properties.SelectionColor = new CellStyle(SystemColors.HighlightText, SystemColors.Highlight, false, false);
        properties.CaretMarkerColor = new CellStyle(Color.WhiteSmoke, false, false);
        properties.CaretLineColor = new CellStyle(SystemColors.ControlLight, SystemColors.Window, false, false);
        properties.LineNumbersColor = new CellStyle(SystemColors.ControlDark, SystemColors.Window, false, false);
        properties.FoldLineColor = new CellStyle(SystemColors.ControlDark, false, false);
        properties.FoldMarkerColor = new CellStyle(SystemColors.WindowText, SystemColors.Window, false, false);
        properties.SelectedFoldLineColor = new CellStyle(SystemColors.WindowText, false, false);
        properties.EOLMarkersColor = new CellStyle(SystemColors.ControlLight, SystemColors.Window, false, false);
        properties.SpaceMarkersColor = new CellStyle(SystemColors.ControlLight, SystemColors.Window, false, false);
        properties.TabMarkersColor = new CellStyle(SystemColors.ControlLight, SystemColors.Window, false, false);
        properties.InvalidLinesColor = new CellStyle(Color.Red, false, false);
        properties.VRulerColor = new CellStyle(SystemColors.ControlLight, SystemColors.Window, false, false);
    }

    /// <summary>
    /// Color hook for editor cell styles. In light mode, and for empty or transparent colors, the
    /// input passes through. Otherwise mapped colors use the map, palette colors stay, and other
    /// dark colors (RGB sum under 220) move 72% toward darkText, so (40,40,40) becomes
    /// (189,189,185); lighter colors pass through unchanged.
    /// </summary>
    private static Color MapColor(Color color)
    {
        if (!ThemeManager.isDark || color.IsEmpty || color.A == 0)
        {
            return color;
        }
        if (ThemeManager.colorMap == null)
        {
            ThemeManager.colorMap = ThemeManager.BuildColorMap();
        }
        if (ThemeManager.colorMap.TryGetValue(color.ToArgb(), out var mapped))
        {
            return mapped;
        }
        // Checked before the brightness test so palette colors such as darkBackground, whose sum
        // is under 220, are not lightened.
        if (ThemeManager.IsPaletteColor(color))
        {
            return color;
        }
        if (color.R + color.G + color.B < 220)
        {
            return ThemeManager.Blend(color, ThemeManager.darkText, 0.72);
        }
        return color;
    }

    /// <summary>
    /// Palette colors plus the four dark status back colors; used to decide whether a control's
    /// back color may be replaced.
    /// </summary>
    private static bool IsThemeBackColor(Color color)
    {
        int argb = color.ToArgb();
        if (!ThemeManager.IsPaletteColor(color) && argb != Color.FromArgb(68, 32, 40).ToArgb() && argb != Color.FromArgb(68, 52, 28).ToArgb() && argb != Color.FromArgb(72, 58, 24).ToArgb())
        {
            return argb == Color.FromArgb(28, 58, 40).ToArgb();
        }
        return true;
    }

    private static bool IsPaletteColor(Color color)
    {
        int argb = color.ToArgb();
        if (argb != ThemeManager.darkBackground.ToArgb() && argb != ThemeManager.darkPanel.ToArgb() && argb != ThemeManager.darkRaised.ToArgb() && argb != ThemeManager.darkInput.ToArgb() && argb != ThemeManager.darkSelection.ToArgb() && argb != ThemeManager.darkText.ToArgb() && argb != ThemeManager.darkComment.ToArgb() && argb != ThemeManager.darkRed.ToArgb() && argb != ThemeManager.darkOrange.ToArgb() && argb != ThemeManager.darkYellow.ToArgb() && argb != ThemeManager.darkGreen.ToArgb() && argb != ThemeManager.darkCyan.ToArgb() && argb != ThemeManager.darkPurple.ToArgb())
        {
            return argb == ThemeManager.darkPink.ToArgb();
        }
        return true;
    }

    /// <summary>
    /// Linear blend per channel, truncated to int, with alpha taken from the first color; for t
    /// between 0 and 1 the channels stay within 0..255.
    /// </summary>
    private static Color Blend(Color from, Color to, double t)
    {
        return Color.FromArgb(from.A, (int)(((double)from.R) + ((double)(to.R - from.R) * t)), (int)(((double)from.G) + ((double)(to.G - from.G) * t)), (int)(((double)from.B) + ((double)(to.B - from.B) * t)));
    }

    /// <summary>
    /// Maps standard and system colors to palette colors, keyed by ARGB so named and unnamed colors
    /// with equal values match. It is built once, so system colors keep the values they had then,
    /// and a key listed twice keeps the last target.
    /// </summary>
    private static Dictionary<int, Color> BuildColorMap()
    {
        Dictionary<int, Color> dictionary = new Dictionary<int, Color>();
        ThemeManager.MapColors(dictionary, ThemeManager.darkText, Color.Black, Color.White, SystemColors.WindowText, SystemColors.ControlText, SystemColors.HighlightText);
        ThemeManager.MapColors(dictionary, ThemeManager.darkComment, Color.Green, Color.DarkGreen, Color.ForestGreen, Color.Gray, Color.DarkGray, Color.DimGray, Color.DarkSlateGray);
        ThemeManager.MapColors(dictionary, ThemeManager.darkPink, Color.Blue, Color.DarkBlue, Color.Navy, Color.MidnightBlue, Color.Purple, Color.DarkViolet, Color.DarkMagenta, Color.Magenta, Color.DeepPink, Color.Pink, Color.HotPink);
        ThemeManager.MapColors(dictionary, ThemeManager.darkCyan, Color.DarkCyan, Color.Teal, Color.Cyan);
        ThemeManager.MapColors(dictionary, ThemeManager.darkRed, Color.Red, Color.DarkRed, Color.Maroon, Color.Firebrick);
        ThemeManager.MapColors(dictionary, ThemeManager.darkOrange, Color.Brown, Color.SaddleBrown, Color.Olive, Color.DarkGoldenrod, Color.Chocolate);
        ThemeManager.MapColors(dictionary, ThemeManager.darkGreen, Color.SpringGreen, Color.LimeGreen);
        ThemeManager.MapColors(dictionary, ThemeManager.darkYellow, Color.Gold, Color.Orange);
        return dictionary;
    }

    private static void MapColors(Dictionary<int, Color> map, Color target, params Color[] sources)
    {
        foreach (Color color in sources)
        {
            map[color.ToArgb()] = target;
        }
    }

    /// <summary>
    /// Paint handler attached once. Light mode returns to standard style and resets a back color
    /// that is still a theme color; dark mode uses flat style with muted fills for checked, hover
    /// and pressed states.
    /// </summary>
    private static void ApplyCheckTheme(ButtonBase button)
    {
        if (ThemeManager.paintedButtons.Add(button))
        {
            button.Paint += ThemeManager.OnCheckPaint;
            button.Disposed += delegate
            {
                ThemeManager.paintedButtons.Remove(button);
            };
        }
        WindowRedraw.EnableControlFlag(button);
        if (!ThemeManager.isDark)
        {
            button.FlatStyle = FlatStyle.Standard;
            button.UseVisualStyleBackColor = true;
            button.ForeColor = SystemColors.ControlText;
            if (ThemeManager.IsThemeBackColor(button.BackColor))
            {
                button.ResetBackColor();
            }
            return;
        }

        button.UseVisualStyleBackColor = false;
        button.FlatStyle = FlatStyle.Flat;
        button.BackColor = ThemeManager.GetSurfaceColor();
        button.ForeColor = ThemeManager.GetTextColor();
        if (button is CheckBox checkBox)
        {
            checkBox.FlatAppearance.BorderSize = 1;
            checkBox.FlatAppearance.BorderColor = ThemeManager.GetDarkBorderColor();
            checkBox.FlatAppearance.CheckedBackColor = ThemeManager.GetMutedColor();
            checkBox.FlatAppearance.MouseOverBackColor = ThemeManager.GetMutedColor();
            checkBox.FlatAppearance.MouseDownBackColor = ThemeManager.GetMutedColor();
        }
        if (button is RadioButton radioButton)
        {
            radioButton.FlatAppearance.BorderSize = 1;
            radioButton.FlatAppearance.BorderColor = ThemeManager.GetDarkBorderColor();
            radioButton.FlatAppearance.CheckedBackColor = ThemeManager.GetMutedColor();
            radioButton.FlatAppearance.MouseOverBackColor = ThemeManager.GetMutedColor();
            radioButton.FlatAppearance.MouseDownBackColor = ThemeManager.GetMutedColor();
        }
    }

    /// <summary>
    /// Draws a dark check glyph over the native one, skipping button-style check boxes and radio
    /// buttons; the glyph area is cleared with the back color first.
    /// </summary>
    private static void OnCheckPaint(object sender, PaintEventArgs e)
    {
        if (!ThemeManager.isDark)
        {
            return;
        }
        ButtonBase buttonBase = (ButtonBase)sender;
        CheckBox checkBox = buttonBase as CheckBox;
        if (checkBox != null && checkBox.Appearance != Appearance.Normal)
        {
            return;
        }
        RadioButton radioButton = buttonBase as RadioButton;
        if (radioButton != null && radioButton.Appearance != Appearance.Normal)
        {
            return;
        }
        bool isChecked = ((checkBox != null) ? (checkBox.CheckState != CheckState.Unchecked) : (radioButton != null && radioButton.Checked));
        Rectangle rectangle = ThemeManager.GetCheckRectangle(buttonBase);
        Rectangle rect = rectangle;
        // The cleared area reaches 4 px past the box horizontally and 3 px vertically: a box at
        // (0,5,13,13) gives (-4,2,21,19), which is then clipped to (0,2,17,19).
        rect.Inflate(4, 3);
        if (rect.X < 0)
        {
            rect.Width += rect.X;
            rect.X = 0;
        }
        using (Brush brush = new SolidBrush(buttonBase.BackColor))
        {
            e.Graphics.FillRectangle(brush, rect);
        }
        using (Brush boxBrush = new SolidBrush(ThemeManager.GetMutedColor()))
        using (Pen pen = new Pen(ThemeManager.GetDarkBorderColor()))
        {
            if (checkBox != null)
            {
                e.Graphics.FillRectangle(boxBrush, rectangle);
                e.Graphics.DrawRectangle(pen, rectangle.X, rectangle.Y, rectangle.Width - 1, rectangle.Height - 1);
            }
            else
            {
                e.Graphics.FillEllipse(boxBrush, rectangle);
                e.Graphics.DrawEllipse(pen, rectangle);
            }
        }
        if (!isChecked)
        {
            return;
        }
        Color color = (buttonBase.Enabled ? ThemeManager.GetTextColor() : ThemeManager.GetDisabledTextColor());
        // Indeterminate shows a filled square inset 3 px.
        if (checkBox != null && checkBox.CheckState == CheckState.Indeterminate)
        {
            Rectangle indeterminateRect = rectangle;
            indeterminateRect.Inflate(-3, -3);
            using (Brush markBrush = new SolidBrush(color))
            {
                e.Graphics.FillRectangle(markBrush, indeterminateRect);
            }
        }
        else if (checkBox != null)
        {
            using Pen checkPen = new Pen(color, 2f);
            // A 2 px check through three points: middle of the left side, one third across near
            // the bottom, and the top right.
            e.Graphics.DrawLines(checkPen, new Point[3]
            {
                new Point(rectangle.Left + 2, rectangle.Top + rectangle.Height / 2),
                new Point(rectangle.Left + rectangle.Width / 3 + 1, rectangle.Bottom - 3),
                new Point(rectangle.Right - 2, rectangle.Top + 3)
            });
        }
        else
        {
            Rectangle dotRect = rectangle;
            dotRect.Inflate(-3, -3);
            using Brush dotBrush = new SolidBrush(color);
            e.Graphics.FillEllipse(dotBrush, dotRect);
        }
    }

    /// <summary>
    /// 13 px box placed by CheckAlign: left, centered or against the right edge less 1 px
    /// horizontally, and top, middle or bottom vertically. For a 100x24 control with MiddleRight
    /// this gives left 86, top 5.
    /// </summary>
    private static Rectangle GetCheckRectangle(ButtonBase button)
    {
        int size = 13;
        int left = 0;
        int top = Math.Max(0, (button.Height - size) / 2);
        ContentAlignment contentAlignment = ContentAlignment.MiddleLeft;
        if (button is CheckBox checkBox)
        {
            contentAlignment = checkBox.CheckAlign;
        }
        if (button is RadioButton radioButton)
        {
            contentAlignment = radioButton.CheckAlign;
        }
        if (contentAlignment == ContentAlignment.MiddleRight || contentAlignment == ContentAlignment.TopRight || contentAlignment == ContentAlignment.BottomRight)
        {
            left = Math.Max(0, button.Width - size - 1);
        }
        else if (contentAlignment == ContentAlignment.MiddleCenter || contentAlignment == ContentAlignment.TopCenter || contentAlignment == ContentAlignment.BottomCenter)
        {
            left = Math.Max(0, (button.Width - size) / 2);
        }
        if (contentAlignment == ContentAlignment.TopLeft || contentAlignment == ContentAlignment.TopCenter || contentAlignment == ContentAlignment.TopRight)
        {
            top = 0;
        }
        else if (contentAlignment == ContentAlignment.BottomLeft || contentAlignment == ContentAlignment.BottomCenter || contentAlignment == ContentAlignment.BottomRight)
        {
            top = Math.Max(0, button.Height - size);
        }
        return new Rectangle(left, top, size, size);
    }

    /// <summary>
    /// Dark only: draws top, left and right edges, and the bottom edge only for unselected tabs, so
    /// the selected tab stays open toward its page.
    /// </summary>
    private static void DrawTabBorder(Graphics graphics, Rectangle bounds, bool selected)
    {
        if (!ThemeManager.isDark)
        {
            return;
        }
        using Pen pen = new Pen(ThemeManager.GetDarkBorderColor());
        graphics.DrawLine(pen, bounds.Left, bounds.Top, bounds.Right - 1, bounds.Top);
        graphics.DrawLine(pen, bounds.Left, bounds.Top, bounds.Left, bounds.Bottom - 1);
        graphics.DrawLine(pen, bounds.Right - 1, bounds.Top, bounds.Right - 1, bounds.Bottom - 1);
        if (!selected)
        {
            graphics.DrawLine(pen, bounds.Left, bounds.Bottom - 1, bounds.Right - 1, bounds.Bottom - 1);
        }
    }

    /// <summary>
    /// Only these types, and panels that have or had a border, get a ControlSubclass. The instance
    /// is reused per control and reattached on each call, which moves it to a recreated window.
    /// </summary>
    private static void AttachControlSubclass(Control control)
    {
        bool needsSubclass = control is ComboBox || control is NumericUpDown || control is ListView || control is TreeView || control is ListBox || control is TextBoxBase || control is DataGridView || control is PropertyGrid;
        if (control is Panel panel)
        {
            needsSubclass = ThemeManager.originalBorderStyles.ContainsKey(control) || panel.BorderStyle != BorderStyle.None;
        }
        if (!needsSubclass)
        {
            return;
        }
        if (!ThemeManager.controlSubclasses.TryGetValue(control, out var subclass))
        {
            subclass = new ControlSubclass(control);
            ThemeManager.controlSubclasses[control] = subclass;
            control.Disposed += delegate
            {
                ThemeManager.controlSubclasses.Remove(control);
            };
        }
        subclass.AttachListViewHandler();
    }

    /// <summary>
    /// Dark mode flattens a Standard combo box and owner-draws a Normal one, recording each change;
    /// light mode undoes only recorded changes.
    /// </summary>
    private static void ApplyComboBoxTheme(ComboBox comboBox)
    {
        if (ThemeManager.isDark)
        {
            if (comboBox.FlatStyle == FlatStyle.Standard && ThemeManager.flattenedComboBoxes.Add(comboBox))
            {
                comboBox.FlatStyle = FlatStyle.Flat;
            }
            if (comboBox.DrawMode == DrawMode.Normal && ThemeManager.ownerDrawnComboBoxes.Add(comboBox))
            {
                comboBox.DrawMode = DrawMode.OwnerDrawFixed;
                comboBox.DrawItem += ThemeManager.OnComboBoxDrawItem;
                comboBox.Disposed += delegate
                {
                    ThemeManager.ownerDrawnComboBoxes.Remove(comboBox);
                    ThemeManager.flattenedComboBoxes.Remove(comboBox);
                };
            }
        }
        else
        {
            if (ThemeManager.ownerDrawnComboBoxes.Remove(comboBox))
            {
                comboBox.DrawItem -= ThemeManager.OnComboBoxDrawItem;
                comboBox.DrawMode = DrawMode.Normal;
            }
            if (ThemeManager.flattenedComboBoxes.Remove(comboBox))
            {
                comboBox.FlatStyle = FlatStyle.Standard;
            }
        }
    }

    /// <summary>
    /// Fills the item with selection or background color even for index -1, then draws the item
    /// text inset 2 px.
    /// </summary>
    private static void OnComboBoxDrawItem(object sender, DrawItemEventArgs e)
    {
        ComboBox comboBox = (ComboBox)sender;
        bool selected = (e.State & DrawItemState.Selected) != 0;
        using (Brush brush = new SolidBrush(selected ? ThemeManager.GetSelectionColor() : ThemeManager.GetBackgroundColor()))
        {
            e.Graphics.FillRectangle(brush, e.Bounds);
        }
        if (e.Index >= 0)
        {
            Color textColor = (selected ? ThemeManager.GetSelectionTextColor() : ThemeManager.GetTextColor());
            Rectangle bounds = e.Bounds;
            bounds.X += 2;
            bounds.Width -= 2;
            TextRenderer.DrawText(e.Graphics, comboBox.GetItemText(comboBox.Items[e.Index]), e.Font ?? comboBox.Font, bounds, textColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        }
    }

    /// <summary>
    /// Dark mode records the control's first non-None border style once and replaces it with None,
    /// or FixedSingle for tree views; light mode restores the recorded style and forgets it. Types
    /// without a border property are ignored.
    /// </summary>
    private static void ApplyBorderStyle(Control control)
    {
        BorderStyle value = BorderStyle.None;
        if (control is TextBoxBase textBoxBase)
        {
            value = textBoxBase.BorderStyle;
        }
        else if (control is ListBox listBox)
        {
            value = listBox.BorderStyle;
        }
        else if (control is TreeView treeView)
        {
            value = treeView.BorderStyle;
        }
        else if (control is ListView listView)
        {
            value = listView.BorderStyle;
        }
        else if (control is DataGridView dataGridView)
        {
            value = dataGridView.BorderStyle;
        }
        else
        {
            if (!(control is Panel panel))
            {
                return;
            }
            value = panel.BorderStyle;
        }
        if (ThemeManager.isDark && value != BorderStyle.None)
        {
            if (!ThemeManager.originalBorderStyles.ContainsKey(control))
            {
                ThemeManager.originalBorderStyles[control] = value;
                control.Disposed += delegate
                {
                    ThemeManager.originalBorderStyles.Remove(control);
                };
            }
            ThemeManager.SetBorderStyle(control, (!(control is TreeView)) ? BorderStyle.None : BorderStyle.FixedSingle);
        }
        else if (!ThemeManager.isDark && ThemeManager.originalBorderStyles.ContainsKey(control))
        {
            ThemeManager.SetBorderStyle(control, ThemeManager.originalBorderStyles[control]);
            ThemeManager.originalBorderStyles.Remove(control);
        }
    }

    /// <summary>
    /// Covers the same types ApplyBorderStyle reads; other types are ignored.
    /// </summary>
    private static void SetBorderStyle(Control control, BorderStyle borderStyle)
    {
        if (control is TextBoxBase textBoxBase)
        {
            textBoxBase.BorderStyle = borderStyle;
        }
        else if (control is ListBox listBox)
        {
            listBox.BorderStyle = borderStyle;
        }
        else if (control is TreeView treeView)
        {
            treeView.BorderStyle = borderStyle;
        }
        else if (control is ListView listView)
        {
            listView.BorderStyle = borderStyle;
        }
        else if (control is DataGridView dataGridView)
        {
            dataGridView.BorderStyle = borderStyle;
        }
        else if (control is Panel panel)
        {
            panel.BorderStyle = borderStyle;
        }
    }

    /// <summary>
    /// Redraws the whole group box in dark mode: clears it, draws the frame from half the caption
    /// height, and leaves a gap behind the caption. A 16 px caption puts the frame top at 8; the
    /// gap starts at x 6 and is 6 px wider than the text, which is drawn at x 8. A system-control
    /// back color is replaced by the surface color.
    /// </summary>
    private static void OnGroupBoxPaint(object sender, PaintEventArgs e)
    {
        if (!ThemeManager.isDark)
        {
            return;
        }
        GroupBox groupBox = (GroupBox)sender;
        Color color = ((groupBox.BackColor.ToArgb() == SystemColors.Control.ToArgb()) ? ThemeManager.GetSurfaceColor() : groupBox.BackColor);
        e.Graphics.Clear(color);
        string text = groupBox.Text ?? string.Empty;
        Size size = TextRenderer.MeasureText(e.Graphics, text, groupBox.Font, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
        int top = Math.Max(0, size.Height / 2);
        using (Pen pen = new Pen(ThemeManager.GetDarkBorderColor()))
        {
            e.Graphics.DrawRectangle(pen, 0, top, groupBox.Width - 1, groupBox.Height - top - 1);
        }
        if (text.Length > 0)
        {
            Rectangle rect = new Rectangle(6, 0, size.Width + 6, size.Height);
            using (Brush brush = new SolidBrush(color))
            {
                e.Graphics.FillRectangle(brush, rect);
            }
            TextRenderer.DrawText(e.Graphics, text, groupBox.Font, new Point(8, 0), ThemeManager.GetTextColor(), TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding);
        }
    }

    /// <summary>
    /// One subclass per tab control, refreshed on every call so its handle and window theme stay
    /// current.
    /// </summary>
    private static void AttachTabControlSubclass(System.Windows.Forms.TabControl tabControl)
    {
        if (!ThemeManager.tabControlSubclasses.TryGetValue(tabControl, out var subclass))
        {
            subclass = new TabControlSubclass(tabControl);
            ThemeManager.tabControlSubclasses[tabControl] = subclass;
            tabControl.Disposed += delegate
            {
                ThemeManager.tabControlSubclasses.Remove(tabControl);
            };
        }
        subclass.RefreshTabHandle();
    }

    private static void Redraw(IntPtr handle)
    {
        // Flags 1409 combine RDW_INVALIDATE, RDW_ALLCHILDREN, RDW_UPDATENOW and RDW_FRAME, so
        // frame and children repaint at once.
        ThemeManager.RedrawWindow(handle, IntPtr.Zero, IntPtr.Zero, 1409u);
    }

    /// <summary>
    /// Sets the process-wide preferred app mode, one value for dark and another for light, and
    /// refreshes menu themes; exceptions from these calls are swallowed.
    /// </summary>
    private static void SetAppDarkMode(bool dark)
    {
        try
        {
            ThemeManager.SetPreferredAppMode(dark ? 2 : 3);
            ThemeManager.FlushMenuThemes();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Paints through an off-screen bitmap of the given size and copies it to hdc at the origin
    /// with SRCCOPY. Returns false without painting for a zero hdc, a non-positive size or a failed
    /// allocation, so callers paint directly; if paint throws, the GDI objects are still freed.
    /// </summary>
    private static bool PaintBuffered(IntPtr hdc, int width, int height, Action<IntPtr> paint)
    {
        if (hdc == IntPtr.Zero || width <= 0 || height <= 0)
        {
            return false;
        }
        IntPtr memoryDc = ThemeManager.CreateCompatibleDC(hdc);
        IntPtr bitmap = ((memoryDc == IntPtr.Zero) ? IntPtr.Zero : ThemeManager.CreateCompatibleBitmap(hdc, width, height));
        if (memoryDc == IntPtr.Zero || bitmap == IntPtr.Zero)
        {
            if (memoryDc != IntPtr.Zero)
            {
                ThemeManager.DeleteDC(memoryDc);
            }
            return false;
        }
        IntPtr oldBitmap = ThemeManager.SelectObject(memoryDc, bitmap);
        try
        {
            paint(memoryDc);
            ThemeManager.BitBlt(hdc, 0, 0, width, height, memoryDc, 0, 0, 13369376);
            return true;
        }
        finally
        {
            ThemeManager.SelectObject(memoryDc, oldBitmap);
            ThemeManager.DeleteObject(bitmap);
            ThemeManager.DeleteDC(memoryDc);
        }
    }

}
