/*
 * Runs the application's main window, which opens resource documents into tabs and sends most
 * menu, toolbar and shortcut commands to the document in the selected tab. Each tab's TabPage.Tag
 * holds its ResourceTreePanel, and ActiveResource, AllResources, GetTabForResource and CloseTab
 * all read the panel back from there. Files load on a thread-pool task and come back to the UI
 * thread through BeginInvoke, where ShowDocument builds the tab and records the path in the
 * recent-file settings. A 300 ms timer, panel events and each executed CommandEntry call
 * UpdateUserInterface, which rebuilds the per-viewer View entries and refreshes command states,
 * tab captions, title and status bar. Closing a tab or the window first asks about unsaved
 * changes, and a welcome panel replaces the tab control while no tab is open.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Resource_Cracker.Services;

// The user interface of the application consisting of:
// - a menu bar
// - a toolbar
// - a tab control with a tab page for each opened file
// - a status bar
public sealed class MainForm : Form
{
    // Used to find the control that has the keyboard focus
    [DllImport("user32.dll", EntryPoint = "GetFocus")]
    private static extern IntPtr GetFocus();

    // Menus and toolbars of the main window
    private readonly List<CommandEntry> menuManagers = new List<CommandEntry>();
    /// <summary>
    /// File menu submenu whose items are rebuilt from settings.RecentFiles each time it opens; its
    /// visibility follows settings.TrackRecentFiles.
    /// </summary>
    private ToolStripMenuItem menuFileRecentFiles;
    /// <summary>
    /// Marker in the View menu: UpdateDynamicMenus inserts the active viewer's tab commands just
    /// before this separator, and adds none if it is not in the menu.
    /// </summary>
    private ToolStripSeparator viewTabsSeparator;
    /// <summary>
    /// Last tab list seen by UpdateDynamicMenus, as kind and text pairs; it starts null, so the
    /// first call still differs from an empty signature and runs once.
    /// </summary>
    private string lastTabsSignature;
    /// <summary>
    /// Marquee progress bar in the status bar, shown only while EventSuspension reports a
    /// suspension (see ApplyBusyIndicator).
    /// </summary>
    private ToolStripControlHost busyIndicatorHost;
    /// <summary>
    /// Fills the client area in place of the tab control while no tab is open; it accepts drops,
    /// opens the open dialog on a left click and shows the recent files on a right click.
    /// </summary>
    private WelcomePanel quickStartPanel;
    /// <summary>
    /// The Close Others entry of the tab menu, kept so CmsTabItem_Opening can hide it when only one
    /// tab exists.
    /// </summary>
    private ToolStripItem tabCloseOthersToolStripMenuItem;

    // The tab where the context menu handled by this.cmsTabItem was last displayed
    private TabPage tabUnderMenu;
    /// <summary>
    /// Byte sequences from the last confirmed find dialog; null or empty means Find Next must ask
    /// for a search first.
    /// </summary>
    private List<byte[]> findTarget;

    /// <summary>
    /// Hex mode of the last find dialog, passed back to seed the next one.
    /// </summary>
    private bool findHexMode;
    /// <summary>
    /// True while the open dialog is showing; ShowOpenDialog returns at once while it is set, so
    /// only one open dialog runs at a time.
    /// </summary>
    private bool openDialogShowing;
    /// <summary>
    /// Submenu filled by ResourceTypeMenu; its Enabled state is set each time the Resource menu
    /// opens, not by a CommandEntry.
    /// </summary>
    private ToolStripMenuItem menuResourceAddByType;
    /// <summary>
    /// Count of file loads still running. The wait cursor is restored only when it falls back to
    /// zero: opening three files raises it to 3, and only the third finished load resets the
    /// cursor.
    /// </summary>
    private int busyLoadTokens;
    /// <summary>
    /// Re-entrancy guard for ApplyStatusImageScaling. That method resizes the toolbar, which can
    /// raise the Layout event that calls it again.
    /// </summary>
    private bool inDropDownOpening;

    /// <summary>
    /// Owns the components created with it, such as the image list, and is disposed in Dispose.
    /// </summary>
    private IContainer components;
    private MenuStrip menuStrip;
    private ToolStripMenuItem menuFile;
    private ToolStripMenuItem menuEdit;
    private ToolStripMenuItem menuView;
    private ToolStripMenuItem menuResource;
    private ToolStripMenuItem menuHelp;
    private ToolStrip toolStrip;
    private StatusStrip statusBar;
    /// <summary>
    /// Holds one page per open document; each page's Tag holds its ResourceTreePanel, and every
    /// lookup in this form relies on that.
    /// </summary>
    private ClosableTabControl tabResources;
    private ImageList imageList;
    private OpenFileDialog openFileDialog;
    private SaveFileDialog saveFileDialog;
    private FontDialog fontDialog;
    private FolderBrowserDialog folderBrowser;

    /// <summary>
    /// Shared settings object. It is saved right after recent files or window bounds change.
    /// </summary>
    private readonly AppSettings settings = AppSettings.Current;
    /// <summary>
    /// Fires every 300 ms on the UI thread and re-runs UpdateUserInterface, so command states
    /// follow changes that raise no event; it is stopped in OnFormClosing.
    /// </summary>
    private readonly System.Windows.Forms.Timer timerUserInterface = new System.Windows.Forms.Timer { Interval = 300 };
    /// <summary>
    /// Commands created for the active viewer's tabs. They are also in menuManagers, and both lists
    /// drop them and their items are disposed whenever the tab list changes.
    /// </summary>
    private readonly List<CommandEntry> dynamicMenuManagers = new List<CommandEntry>();
    /// <summary>
    /// Shows the icon and kind of the active document, and is hidden while no document is open.
    /// </summary>
    private ToolStripStatusLabel statusObjectIcon = new ToolStripStatusLabel
    {
        TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
        ImageScaling = ToolStripItemImageScaling.None,
        BorderSides = ToolStripStatusLabelBorderSides.Right,
        Padding = new Padding(2, 0, 6, 0)
    };
    /// <summary>
    /// Springs to take the width the other labels leave. It shows the document path or the ready
    /// text, and the opening and saved messages until the next refresh.
    /// </summary>
    private ToolStripStatusLabel statusDescription = new ToolStripStatusLabel
    {
        Spring = true,
        TextAlign = System.Drawing.ContentAlignment.MiddleLeft
    };
    /// <summary>
    /// Describes the selected entry, the selected type's entry count or the whole document's entry
    /// count.
    /// </summary>
    private ToolStripStatusLabel statusSubitems = new ToolStripStatusLabel
    {
        BorderSides = ToolStripStatusLabelBorderSides.Left
    };
    /// <summary>
    /// Reports unsaved edits in the theme's warning color; OnThemeChanged resets the color after a
    /// theme change.
    /// </summary>
    private ToolStripStatusLabel statusSource = new ToolStripStatusLabel
    {
        BorderSides = ToolStripStatusLabelBorderSides.Left,
        ForeColor = ThemeManager.GetWarningColor()
    };
    /// <summary>
    /// Shows the active viewer's own status text.
    /// </summary>
    private ToolStripStatusLabel statusSelection = new ToolStripStatusLabel
    {
        BorderSides = ToolStripStatusLabelBorderSides.Left
    };
    /// <summary>
    /// Context menu for one tab; its handlers act on tabUnderMenu, not on the selected tab.
    /// </summary>
    private ContextMenuStrip cmsTabItem = new ContextMenuStrip();
    /// <summary>
    /// Context menu of the empty window, refilled with the recent files each time it opens.
    /// </summary>
    private ContextMenuStrip cmsTabBackground = new ContextMenuStrip();
    /// <summary>
    /// Text entered in the last confirmed find dialog. It seeds the next dialog and appears in the
    /// not-found message.
    /// </summary>
    private string findOptions = String.Empty;
    /// <summary>
    /// Whether the last find asked for a terminator to be added; it is passed to FindBytes.
    /// </summary>
    private bool findAddTerminator = true;

    /// <summary>
    /// Builds the window in a fixed order: designer controls, localized menu captions, commands and
    /// tab menu, event hookups, status bar items, saved bounds and a first UI refresh, then the
    /// timer and the welcome panel. The first UpdateUserInterface call relies on the menus and
    /// status labels already existing.
    /// </summary>
    public MainForm()
    {
        InitializeComponent();

        // Each toolbar layout pass re-runs the large-icon sizing.
        this.toolStrip.Layout += new LayoutEventHandler(MainForm_Layout);

        // InitializeComponent only assigns string-table defaults, so the localized captions are
        // set here; Localize repeats these assignments when the culture changes.
        this.menuFile.Text = LocalizedStrings.MenuFile();
        this.menuEdit.Text = LocalizedStrings.MenuEdit();
        this.menuView.Text = LocalizedStrings.MenuView();
        this.menuResource.Text = LocalizedStrings.MenuResource();
        this.menuHelp.Text = LocalizedStrings.MenuHelp();

        // A 32-bit depth keeps the alpha channel of the tree and tab icons.
        this.imageList.ColorDepth = ColorDepth.Depth32Bit;

        LoadMainMenu();
        LoadTabMenu();
        // Culture and theme changes arrive through these handlers; both check IsDisposed before
        // touching controls.
        LocalizationHelper.AddCultureChangedHandler(new EventHandler(OnLanguageChanged));
        ThemeManager.AddThemeChangedHandler(new EventHandler(OnThemeChanged));

        // Only tabs that hold a ResourceTreePanel get a close button, and a click on it goes
        // through CloseTab, so the save prompt still applies.
        this.tabResources.AddTabCloseRequested(new EventHandler<TabPageEventArgs>(tabResources_CloseClicked));
        this.tabResources.SetCloseButtonFilter(page => page.Tag is ResourceTreePanel);

        // The progress bar sits in a fixed-size host so it can live in the status strip; it starts
        // hidden.
        busyIndicatorHost = new ToolStripControlHost(new ProgressBar
        {
            Style = ProgressBarStyle.Marquee,
            MarqueeAnimationSpeed = 30,
            Size = new Size(80, 14),
            Margin = new Padding(0)
        })
        {
            AutoSize = false,
            Size = new Size(88, 18),
            Margin = new Padding(6, 2, 4, 0),
            Visible = false,
            ToolTipText = LocalizedStrings.StatusBusyIndicator()
        };

        // This order is the left-to-right order in the status bar, with the busy indicator last.
        this.statusBar.Items.AddRange(new ToolStripItem[] { this.statusObjectIcon, this.statusDescription, this.statusSubitems, this.statusSource, this.statusSelection, busyIndicatorHost });

        // Busy-state changes may be raised off the UI thread; UpdateBusyIndicator moves them onto
        // it.
        EventSuspension.AddChangedHandler(new EventHandler(OnBusyChanged));

        // Bounds are restored before the window is shown, so a manual start position takes effect.
        LoadWindowPosition();
        UpdateTitle(String.Empty);
        UpdateUserInterface();

        this.timerUserInterface.Tick += TimerUserInterface_Tick;
        this.timerUserInterface.Start();

        // DragOver shares the DragEnter handler, so the effect is recomputed as the pointer moves.
        this.DragEnter += OnFormDragEnter;
        this.DragOver += OnFormDragEnter;
        this.DragDrop += OnFormDragDrop;

        // The welcome panel repeats the form's drag handlers because it covers the client area and
        // would otherwise take the drops itself.
        this.quickStartPanel = new WelcomePanel();
        this.quickStartPanel.DragEnter += OnFormDragEnter;
        this.quickStartPanel.DragOver += OnFormDragEnter;
        this.quickStartPanel.DragDrop += OnFormDragDrop;
        this.quickStartPanel.MouseClick += quickStartPanel_MouseClick;
        this.quickStartPanel.ContextMenuStrip = cmsTabBackground;
        this.cmsTabBackground.Opening += CmsTabBackground_Opening;
        // Right clicks on the form itself show the same recent-files menu (see MainForm_MouseUp).
        this.MouseUp += MainForm_MouseUp;
        this.Controls.Add(this.quickStartPanel);

        // No tab exists yet, so this hides the tab control and shows the welcome panel.
        UpdateQuickStartVisibility();
        // Files named on the command line are opened only once the window has been shown.
        Shown += MainForm_Shown;
    }

    #region Public methods

    /// <summary>
    /// Sets the window caption to the plain title for an empty name, and otherwise to the
    /// file-title format with the name filled in.
    /// </summary>
    public void UpdateTitle(string filename)
    {
        if (filename == String.Empty)
        {
            this.Text = LocalizedStrings.MainWindowTitle();
            return;
        }
        this.Text = String.Format(LocalizedStrings.MainWindowTitleWithFile(), filename);
    }

    /// <summary>
    /// Opens a file, or every path that FileSearch.EnumerateStrings yields for a folder. A folder
    /// that yields nothing shows an information box and opens nothing. Each yielded path comes back
    /// through OpenPath, so it takes the same route as a single file. A single file opens with the
    /// loader flag when settings.UseLoader is set.
    /// </summary>
    public void OpenPath(string filenameOrFolder)
    {
        if (Directory.Exists(filenameOrFolder))
        {
            string[] paths = FileSearch.EnumerateStrings(filenameOrFolder).ToArray();

            if (paths.Length == 0)
            {
                MessageBox.Show(this, LocalizedStrings.OpenFolderNoResourceFiles(), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            OpenFile(paths);
            return;
        }

        OpenFile(filenameOrFolder, settings.UseLoader ? LoadFlags.Loader : LoadFlags.Default);
    }

    #endregion

    #region Auxiliary Methods

    /// <summary>
    /// Starts loading one file without blocking the UI. The path is made absolute, and a file that
    /// is already open just gets its tab selected. Otherwise the load runs on a thread-pool task
    /// and ResourceOpened finishes it on the UI thread. busyLoadTokens and the wait cursor go up
    /// here and down there, so every path that reaches Task.Run must end in ResourceOpened.
    /// </summary>
    private void OpenFile(string filenameOrFolder, LoadFlags mode)
    {
        string fullName;

        // Determine the file's full name first
        try
        {
            // GetFullPath throws on a malformed path, which is reported and starts nothing; the
            // absolute form also lets the duplicate check compare like with like.
            fullName = Path.GetFullPath(filenameOrFolder);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, String.Format(LocalizedStrings.CouldNotOpenFile(), filenameOrFolder, ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }

        // If that file has already been opened, then just select the corresponding tab
        if (GetTabForResource(fullName) != null)
        {
            tabResources.SelectedTab = GetTabForResource(fullName);
            return;
        }

        // Count the pending loads for the wait cursor
        busyLoadTokens++;

        // Update the status bar
        this.Cursor = Cursors.WaitCursor;
        // The opening message stays until the next UI refresh overwrites the label. The
        // continuation below runs on a pool thread, so it posts ResourceOpened to the UI thread
        // with BeginInvoke, and the task's result or fault is examined there.
        statusDescription.Text = String.Format(LocalizedStrings.StatusOpening(), Path.GetFileName(fullName));

        // Load the document from the given file in the background
        Task.Run(() => ResourceDocument.OpenDocument(fullName, mode))
            .ContinueWith(task => BeginInvoke(new Action(() => ResourceOpened(fullName, task))));
    }

    // Returns the tab that contains the resource open in the given filename
    // Returns null if there is no tab containing the given file name
    private TabPage GetTabForResource(string filename)
    {
        foreach (TabPage tabPage in tabResources.TabPages)
        {
            // Pages without a ResourceTreePanel are skipped. Paths compare case-insensitively, so
            // A.exe and a.EXE in the same folder count as the same file.
            ResourceTreePanel resourcePage = tabPage.Tag as ResourceTreePanel;
            if (resourcePage != null && String.Equals(resourcePage.GetDocument().GetFilePath(), filename, StringComparison.OrdinalIgnoreCase))
            {
                return tabPage;
            }
        }
        return null;
    }

    /// <summary>
    /// Finishes a load started by OpenFile, on the UI thread. It first releases the load token. A
    /// failed load drops the path from the recent files and reports the error; otherwise the
    /// document is shown, unless a tab for the path appeared in the meantime.
    /// </summary>
    private void ResourceOpened(string filename, Task<ResourceDocument> openTask)
    {
        busyLoadTokens--;
        // The <= test and the reset to zero keep the count from going negative; the cursor returns
        // to normal only after the last pending load.
        if (busyLoadTokens <= 0)
        {
            busyLoadTokens = 0;
            this.Cursor = Cursors.Default;
        }

        if (openTask.IsFaulted)
        {
            // Remove the filename from the recently opened files
            settings.RecentFiles.RemoveAll(x => String.Equals(x, filename, StringComparison.OrdinalIgnoreCase));
            // GetBaseException unwraps the task's AggregateException to the exception the load
            // threw. The listed types get a plain could-not-open message with the file name; any
            // other exception goes to the full error dialog.
            Exception ex = openTask.Exception.GetBaseException();
            if (ex is CompositeException || ex is IOException || ex is UnauthorizedAccessException)
            {
                MessageBox.Show(this, String.Format(LocalizedStrings.CouldNotOpenFile(), Path.GetFileName(filename), ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            ErrorDialog.ShowError(this, ex);
            return;
        }

        // Select the tab if the given resource is already open
        TabPage existingTab = GetTabForResource(filename);
        // Checked again because OpenFile only looks at tabs already shown. Two requests for the
        // same path made before either load finished both start a load, and the later result gives
        // way to the first tab.
        if (existingTab != null)
        {
            tabResources.SelectedTab = existingTab;
            return;
        }

        // The result is read only after the fault check above.
        ShowDocument(openTask.Result);
    }

    /// <summary>
    /// Wraps a loaded or new document in a ResourceTreePanel inside a TabPage, then selects it. The
    /// panel's events refresh the UI only when they come from the active panel. The tab icon is
    /// recomputed each time a document entry is updated. A document with a file path is also added
    /// to the saved recent files.
    /// </summary>
    private void ShowDocument(ResourceDocument resource)
    {
        // A document without a path gets an empty string here. That later puts the window title in
        // the tooltip and skips the recent-file entry.
        string resourceFilename = resource.GetFilePath() ?? String.Empty;
        ResourceTreePanel content = new ResourceTreePanel(resource, imageList);

        content.StateChanged += OnTabPageStateChanged;
        content.SelectionChanged += (sender, e) =>
        {
            // Selection changes in background tabs are ignored; their state is refreshed when they
            // become active through TabControl_SelectedIndexChanged.
            if (content == ActiveResource)
                UpdateUserInterface();
        };
        // Files dropped on the panel are opened as documents after the drop event has returned.
        content.FilesDropped += (sender, paths) => BeginInvoke(new Action(() => OpenFile(paths)));

        // The tooltip is the file path, or the window title when there is none, followed by the
        // read-only suffix for documents that are not file-backed.
        TabPage page = new TabPage(content.GetWindowTitle())
        {
            Tag = content,
            ToolTipText = (resourceFilename.Length == 0 ? content.GetWindowTitle() : resourceFilename) + GetReadOnlySuffix(resource, StringTable.Get(2070971482), StringTable.Get(2071045254))
        };

        page.Controls.Add(content);

        // The icon reflects the document's state, so the EntryUpdated handler recomputes it for
        // this page.
        tabResources.SetTabIcon(page, TabIcons.FromDocument(resource));
        resource.AddEntryUpdated((sender, e) => tabResources.SetTabIcon(page, TabIcons.FromDocument(resource)));

        // Add the tab page to the control
        tabResources.TabPages.Add(page);
        tabResources.SelectedTab = page;

        // The first tree node is expanded after the page is shown, and then the document fills its
        // info cache.
        content.ExpandFirstNode();
        resource.FillInfoCacheAsync();

        if (resourceFilename.Length > 0)
        {
            // Add the filename to the recently opened resources
            settings.AddRecentFile(resourceFilename);
            settings.Save();
        }

        // The welcome panel is hidden before the refresh, so the new tab becomes visible.
        UpdateQuickStartVisibility();
        UpdateUserInterface();
    }

    /// <summary>
    /// Opens each path in order through OpenPath, so folders expand and files load in the
    /// background one by one. An empty sequence does nothing, which is what MainForm_Shown passes
    /// when there are no command-line arguments.
    /// </summary>
    private void OpenFile(IEnumerable<string> filenames)
    {
        foreach (string filename in filenames)
            OpenPath(filename);
    }

    /// <summary>
    /// Panel of the selected tab. It is null with no tabs, with the selection cleared
    /// (SelectedIndex -1, as CloseTab sets it), or when the page holds no ResourceTreePanel. It is
    /// recomputed on each read, and many handlers read it several times.
    /// </summary>
    private ResourceTreePanel ActiveResource
    {
        get
        {
            if (tabResources.TabCount == 0 || tabResources.SelectedIndex < 0)
                return null;
            return tabResources.SelectedTab.Tag as ResourceTreePanel;
        }
    }

    /// <summary>
    /// Panels of all tabs in tab order, skipping pages without one. The sequence is lazy, so
    /// callers that close or save while iterating copy it with ToList first.
    /// </summary>
    private IEnumerable<ResourceTreePanel> AllResources
    {
        get { return tabResources.TabPages.Cast<TabPage>().Select(x => x.Tag as ResourceTreePanel).Where(x => x != null); }
    }

    /// <summary>
    /// Selected entry of the active panel, or null when there is no active panel or no selected
    /// entry.
    /// </summary>
    private ResourceEntry5 ActiveEntry
    {
        get
        {
            if (ActiveResource != null)
                return ActiveResource.GetSelectedResource();
            else
                return null;
        }
    }

    /// <summary>
    /// Creates a command and registers it in menuManagers, the list that RefreshState, RefreshText
    /// and RefreshImages walk. A null getEnabled means always enabled. shortcutDisplayString
    /// replaces the text shown for the key, and a null toolTipText makes buttons fall back to the
    /// caption.
    /// </summary>
    private CommandEntry AddMenuManager(string text, Image image, Action action, Func<bool> getEnabled, Keys shortcut, string shortcutDisplayString, string toolTipText)
    {
        CommandEntry result = new CommandEntry(this, text, image, action, getEnabled);
        result.SetShortcutKeys(shortcut);
        result.SetShortcutText(shortcutDisplayString);
        result.SetToolTipText(toolTipText);

        this.menuManagers.Add(result);

        return result;
    }

    /// <summary>
    /// Runs a command from any of its menu items or buttons. The enabled check is evaluated again
    /// here because the shown state is refreshed only on the timer and after events, so it may be
    /// stale. An exception from the action appears in an error box titled with the caption,
    /// stripped of the string-table marker and trailing dots, and the UI is refreshed either way.
    /// </summary>
    private void MenuManager_Execute(CommandEntry sender)
    {
        if (sender.EnabledCheck() != null && !sender.EnabledCheck()())
            return;

        try
        {
            sender.Action()();
        }
        catch (Exception ex)
        {
            ExportDialogs.ShowError(this, sender.Caption().Replace(StringTable.Get(2071037144), String.Empty).TrimEnd('.'), ex);
        }

        UpdateUserInterface();
    }

    /// <summary>
    /// Builds every fixed command once and places it in the menus and toolbar. A command used in
    /// both a menu and the toolbar shares its action, checks and shortcut, because CreateMenuItem
    /// and CreateToolButton register both items with the same CommandEntry. The three
    /// Func&lt;bool&gt; locals are shared checks reused by many commands.
    /// </summary>
    private void LoadMainMenu()
    {
        Func<bool> resourceExists = HasActiveResource;
        Func<bool> entryExists = HasActiveEntry;
        Func<bool> canZoom = CanZoom;

        CommandEntry menuFileNew = AddMenuManager(LocalizedStrings.MenuFileNew(), IconCache.GetPaperStackIcon(), MenuFileNew_Execute, null,
            Keys.Control | Keys.N, null, null);
        CommandEntry menuFileOpen = AddMenuManager(LocalizedStrings.MenuFileOpen(), IconCache.GetTickIcon(), MenuFileOpen_Execute, null,
            Keys.Control | Keys.O, null, null);
        CommandEntry menuFileOpenWithLoader = AddMenuManager(LocalizedStrings.MenuFileOpenWithLoader(), null, MenuFileOpenWithLoader_Execute, null,
            Keys.None, null, LocalizedStrings.MenuFileOpenWithLoaderTip());
        CommandEntry menuTabClose = AddMenuManager(LocalizedStrings.MenuFileClose(), null, MenuTabClose_Execute, resourceExists,
            Keys.Control | Keys.W, null, null);
        CommandEntry menuTabCloseAll = AddMenuManager(LocalizedStrings.MenuFileCloseAll(), null, MenuTabCloseAll_Execute, resourceExists,
            Keys.None, null, null);
        CommandEntry menuFileSave = AddMenuManager(LocalizedStrings.MenuFileSave(), IconCache.GetEraserIcon(), MenuFileSave_Execute, MenuFileSave_EnabledHandler,
            Keys.Control | Keys.S, null, null);
        CommandEntry menuFileSaveAs = AddMenuManager(LocalizedStrings.MenuFileSaveAs(), null, BeginSaveResourceAs, MenuFileSaveAs_EnabledHandler,
            Keys.None, null, null);
        CommandEntry menuFileSaveAll = AddMenuManager(LocalizedStrings.MenuFileSaveAll(), IconCache.GetKeyIcon(), MenuFileSaveAll_Execute, MenuFileSaveAll_EnabledHandler,
            Keys.Control | Keys.Shift | Keys.S, null, null);
        CommandEntry menuFileExportAll = AddMenuManager(LocalizedStrings.MenuFileExportAll(), IconCache.GetInfoIcon(), MenuFileExportAll_Execute, resourceExists,
            Keys.None, null, null);
        // Close goes through OnFormClosing, so exiting still asks about unsaved tabs.
        CommandEntry menuFileExit = AddMenuManager(LocalizedStrings.MenuFileExit(), IconCache.GetExitIcon(), Close, null,
            Keys.None, StringTable.Get(2070971468), null);

        // The recent files submenu is not a CommandEntry; its items are rebuilt on each opening,
        // and the placeholder gives it a drop-down before the first one.
        this.menuFileRecentFiles = new ToolStripMenuItem(LocalizedStrings.MenuFileRecentFiles());
        this.menuFileRecentFiles.DropDownItems.Add(LocalizedStrings.MenuFileRecentFilesNone());
        this.menuFileRecentFiles.DropDownOpening += MenuFile_RecentFiles_DropDownOpening;
        this.menuFileRecentFiles.Visible = settings.TrackRecentFiles;

        this.menuFile.DropDownItems.AddRange(new ToolStripItem[] { menuFileNew.CreateMenuItem(), menuFileOpen.CreateMenuItem(), menuFileOpenWithLoader.CreateMenuItem(), this.menuFileRecentFiles,
            new ToolStripSeparator(), menuTabClose.CreateMenuItem(), menuTabCloseAll.CreateMenuItem(), new ToolStripSeparator(), menuFileSave.CreateMenuItem(), menuFileSaveAs.CreateMenuItem(), menuFileSaveAll.CreateMenuItem(),
            new ToolStripSeparator(), menuFileExportAll.CreateMenuItem(), new ToolStripSeparator(), menuFileExit.CreateMenuItem() });

        CommandEntry menuEditUndo = AddMenuManager(LocalizedStrings.MenuEditUndo(), IconCache.GetRefreshIcon(), MenuEditUndo_Execute, MenuEditUndo_EnabledHandler,
            Keys.Control | Keys.Z, null, null);
        CommandEntry menuEditRedo = AddMenuManager(LocalizedStrings.MenuEditRedo(), IconCache.GetCloseIcon(), MenuEditRedo_Execute, MenuEditRedo_EnabledHandler,
            Keys.Control | Keys.Y, null, null);
        CommandEntry menuEditCut = AddMenuManager(LocalizedStrings.MenuEditCut(), IconCache.GetCrosshairIcon(), MenuEditCut_Execute, MenuEditCut_EnabledHandler,
            Keys.Control | Keys.X, null, null);
        CommandEntry menuEditCopy = AddMenuManager(LocalizedStrings.MenuEditCopy(), IconCache.GetGridIcon(), MenuEditCopy_Execute, MenuEditCopy_EnabledHandler,
            Keys.Control | Keys.C, null, null);
        CommandEntry menuEditPaste = AddMenuManager(LocalizedStrings.MenuEditPaste(), IconCache.GetPasteIcon(), MenuEditPaste_Execute, MenuEditPaste_EnabledHandler,
            Keys.Control | Keys.V, null, null);
        CommandEntry menuEditDelete = AddMenuManager(LocalizedStrings.MenuEditDelete(), IconCache.GetDeleteIcon(), MenuEditDelete_Execute, MenuEditDelete_EnabledHandler,
            Keys.None, StringTable.Get(2071058276), null);
        CommandEntry menuEditDeleteType = AddMenuManager(LocalizedStrings.MenuEditDeleteType(), IconCache.GetDeleteTypeIcon(), MenuEditDeleteType_Execute, MenuEditDeleteType_EnabledHandler,
            Keys.None, null, null);
        CommandEntry menuEditSelectAll = AddMenuManager(LocalizedStrings.MenuEditSelectAll(), null, MenuEditSelectAll_Execute, MenuEditSelectAll_EnabledHandler,
            Keys.Control | Keys.A, null, null);
        CommandEntry menuEditFind = AddMenuManager(LocalizedStrings.MenuEditFind(), IconCache.GetWarningIcon(), MenuEditFind_Execute, resourceExists,
            Keys.Control | Keys.F, null, null);
        CommandEntry menuEditFindAgain = AddMenuManager(LocalizedStrings.MenuEditFindNext(), null, MenuEditFindAgain_Execute, resourceExists,
            Keys.F3, null, null);
        CommandEntry menuEditGoTo = AddMenuManager(LocalizedStrings.MenuEditGoTo(), IconCache.GetPrintIcon(), MenuEditGoTo_Execute, entryExists,
            Keys.Control | Keys.G, null, null);
        this.menuEdit.DropDownItems.AddRange(new ToolStripItem[] { menuEditUndo.CreateMenuItem(), menuEditRedo.CreateMenuItem(), new ToolStripSeparator(), menuEditCut.CreateMenuItem(),
            menuEditCopy.CreateMenuItem(), menuEditPaste.CreateMenuItem(), new ToolStripSeparator(), menuEditDelete.CreateMenuItem(), menuEditDeleteType.CreateMenuItem(), new ToolStripSeparator(), menuEditSelectAll.CreateMenuItem(), new ToolStripSeparator(),
            menuEditFind.CreateMenuItem(), menuEditFindAgain.CreateMenuItem(), menuEditGoTo.CreateMenuItem() });

        CommandEntry menuViewBack = AddMenuManager(LocalizedStrings.MenuViewBack(), IconCache.GetAddIcon(), MenuViewBack_Execute, MenuViewBack_EnabledHandler,
            Keys.Alt | Keys.Left, StringTable.Get(2070971505), LocalizedStrings.MenuViewBackTip());
        CommandEntry menuViewForward = AddMenuManager(LocalizedStrings.MenuViewForward(), IconCache.GetRemoveIcon(), MenuViewForward_Execute, MenuViewForward_EnabledHandler,
            Keys.Alt | Keys.Right, StringTable.Get(2070971488), LocalizedStrings.MenuViewForwardTip());
        CommandEntry menuViewExpandAll = AddMenuManager(LocalizedStrings.MenuViewExpandAll(), null, MenuViewExpandAll_Execute, resourceExists,
            Keys.None, null, null);
        CommandEntry menuViewCollapseAll = AddMenuManager(LocalizedStrings.MenuViewCollapseAll(), null, MenuViewCollapseAll_Execute, resourceExists,
            Keys.None, null, null);
        CommandEntry menuViewZoomIn = AddMenuManager(LocalizedStrings.MenuViewZoomIn(), IconCache.GetSaveIcon(), MenuViewZoomIn_Execute, canZoom,
            Keys.Control | Keys.Oemplus, StringTable.Get(2070971792), null);
        CommandEntry menuViewZoomOut = AddMenuManager(LocalizedStrings.MenuViewZoomOut(), IconCache.GetOpenIcon(), MenuViewZoomOut_Execute, canZoom,
            Keys.Control | Keys.OemMinus, StringTable.Get(2070971781), null);
        CommandEntry menuViewNextFrame = AddMenuManager(LocalizedStrings.MenuViewNextFrame(), IconCache.GetZoomOutIcon(), MenuViewNextFrame_Execute, canZoom,
            Keys.Control | Keys.D0, null, null);
        CommandEntry menuViewPreviousFrame = AddMenuManager(LocalizedStrings.MenuViewPreviousFrame(), IconCache.GetZoomInIcon(), MenuViewPreviousFrame_Execute, canZoom,
            Keys.None, null, null);
        // UpdateDynamicMenus inserts the active viewer's tab commands at this separator, between
        // Back/Forward and Expand All.
        this.viewTabsSeparator = new ToolStripSeparator();
        this.menuView.DropDownItems.AddRange(new ToolStripItem[] { menuViewBack.CreateMenuItem(), menuViewForward.CreateMenuItem(), new ToolStripSeparator(), this.viewTabsSeparator,
            menuViewExpandAll.CreateMenuItem(), menuViewCollapseAll.CreateMenuItem(), new ToolStripSeparator(), menuViewZoomIn.CreateMenuItem(), menuViewZoomOut.CreateMenuItem(), menuViewNextFrame.CreateMenuItem(), menuViewPreviousFrame.CreateMenuItem() });

        CommandEntry menuResourceAdd = AddMenuManager(LocalizedStrings.MenuResourceAdd(), IconCache.GetNewResourceIcon(), MenuResourceAdd_Execute, MenuResourceAdd_EnabledHandler,
            Keys.Control | Keys.Insert, null, LocalizedStrings.MenuResourceAddTip());
        CommandEntry menuResourceReplace = AddMenuManager(LocalizedStrings.MenuResourceReplace(), IconCache.GetSearchIcon(), MenuResourceReplace_Execute, MenuResourceReplace_EnabledHandler,
            Keys.Control | Keys.R, null, null);
        CommandEntry menuResourceExport = AddMenuManager(LocalizedStrings.MenuResourceExport(), IconCache.GetInfoIcon(), MenuResourceExport_Execute, entryExists,
            Keys.Control | Keys.E, null, LocalizedStrings.MenuResourceExportTip());
        // Export is hidden, not just disabled, when the entry has no export options. RefreshState
        // applies visibility to menu items only, so the toolbar button stays visible.
        menuResourceExport.SetVisibleCheck(MenuResourceExport_VisibleHandler);
        CommandEntry menuResourcePreview = AddMenuManager(LocalizedStrings.MenuResourcePreview(), IconCache.GetInfoIcon(), MenuResourcePreview_Execute, MenuResourcePreview_EnabledHandler,
            Keys.None, null, null);
        CommandEntry menuResourceInfo = AddMenuManager(LocalizedStrings.MenuResourceInfo(), IconCache.GetInfoIcon(), MenuResourceInfo_Execute, entryExists,
            Keys.None, null, null);
        CommandEntry menuResourceDetails = AddMenuManager(LocalizedStrings.MenuResourceDetails(), IconCache.GetDocumentIcon(), MenuResourceDetails_Execute, MenuResourceDetails_EnabledHandler,
            Keys.Control | Keys.D, null, LocalizedStrings.MenuResourceDetailsTip());
        CommandEntry menuResourceRename = AddMenuManager(LocalizedStrings.MenuResourceRename(), IconCache.GetCopyIcon(), MenuResourceRename_Execute, MenuResourceRename_EnabledHandler,
            Keys.None, StringTable.Get(2071029791), null);
        CommandEntry menuResourceEdit = AddMenuManager(LocalizedStrings.MenuResourceEdit(), IconCache.GetErrorIcon(), MenuResourceEdit_Execute, entryExists,
            Keys.None, StringTable.Get(2071029760), null);
        CommandEntry menuResourceRevert = AddMenuManager(LocalizedStrings.MenuResourceRevert(), IconCache.GetLinkIcon(), MenuResourceRevert_Execute, MenuResourceRevert_EnabledHandler,
            Keys.None, null, null);
        CommandEntry menuResourceRevertAll = AddMenuManager(LocalizedStrings.MenuResourceRevertAll(), null, MenuResourceRevertAll_Execute, MenuResourceRevertAll_EnabledHandler,
            Keys.None, null, null);
        this.menuResource.DropDownItems.AddRange(new ToolStripItem[] { menuResourceAdd.CreateMenuItem(), this.menuResourceAddByType = new ToolStripMenuItem(LocalizedStrings.MenuResourceAddByType()),
            menuResourceReplace.CreateMenuItem(), new ToolStripSeparator(), menuResourceExport.CreateMenuItem(), menuResourcePreview.CreateMenuItem(), menuResourceInfo.CreateMenuItem(), menuResourceDetails.CreateMenuItem(),
            new ToolStripSeparator(), menuResourceRename.CreateMenuItem(), menuResourceEdit.CreateMenuItem(), new ToolStripSeparator(), menuResourceRevert.CreateMenuItem(), menuResourceRevertAll.CreateMenuItem() });

        // Each type in the Add by Type submenu calls AddResourceOfType with that type.
        ResourceTypeMenu.PopulateMenu(this.menuResourceAddByType.DropDownItems, new Action<Win32Resources.ResourceTypes>(AddResourceOfType));
        // The submenu's enabled state is set when the Resource menu opens.
        this.menuResource.DropDownOpening += CommandsMenuTools_DropDownOpening;

        CommandEntry menuToolsOptions = AddMenuManager(LocalizedStrings.MenuToolsOptions(), IconCache.GetErrorIcon(), MenuToolsOptions_Execute, null,
            Keys.Control | Keys.Oemcomma, StringTable.Get(2070971786), null);
        ToolStripMenuItem menuTools = new ToolStripMenuItem(LocalizedStrings.MenuTools());
        menuTools.DropDownItems.Add(menuToolsOptions.CreateMenuItem());
        // Tools is inserted just before Help, after the designer's menus.
        this.menuStrip.Items.Insert(this.menuStrip.Items.IndexOf(this.menuHelp), menuTools);

        CommandEntry menuHelpContents = AddMenuManager(LocalizedStrings.MenuHelpContents(), null, MenuHelpContents_Execute, null, Keys.F1, null, null);
        CommandEntry menuHelpAbout = AddMenuManager(LocalizedStrings.MenuHelpAbout(), null, MenuHelpAbout_Execute, null, Keys.None, null, null);

        this.menuHelp.DropDownItems.AddRange(new ToolStripItem[] { menuHelpContents.CreateMenuItem(), new ToolStripSeparator(), menuHelpAbout.CreateMenuItem() });

        // A toolbar-only delete command with its own icon and tooltip; it runs the same
        // DeleteSelection as Edit > Delete.
        CommandEntry toolDelete = AddMenuManager(LocalizedStrings.MenuEditDelete(), IconCache.GetDeleteTypeIcon(), ToolDelete_Execute, ToolDelete_EnabledHandler,
            Keys.None, StringTable.Get(2071058276), LocalizedStrings.MenuEditDeleteTip());

        this.toolStrip.Items.AddRange(new ToolStripItem[] { menuFileNew.CreateToolButton(), menuFileOpen.CreateToolButton(), menuFileSave.CreateToolButton(), menuFileSaveAll.CreateToolButton(),
            new ToolStripSeparator(), menuEditCut.CreateToolButton(), menuEditCopy.CreateToolButton(), menuEditPaste.CreateToolButton(),
            new ToolStripSeparator(), menuResourceAdd.CreateToolButton(), toolDelete.CreateToolButton(),
            new ToolStripSeparator(), menuViewBack.CreateToolButton(), menuViewForward.CreateToolButton(),
            new ToolStripSeparator(), menuEditUndo.CreateToolButton(), menuEditRedo.CreateToolButton(),
            new ToolStripSeparator(), menuResourceExport.CreateToolButton(), menuResourceDetails.CreateToolButton(),
            new ToolStripSeparator(), menuEditFind.CreateToolButton(), menuResourceEdit.CreateToolButton() });
        // Once all buttons exist, they pick their small or large images from the setting and the
        // strip is sized to match.
        RefreshToolbarImages();
    }

    /// <summary>
    /// Applies the busy state on the UI thread. From another thread it posts ApplyBusyIndicator
    /// with BeginInvoke; on the UI thread it runs it directly. A disposed form is left alone.
    /// </summary>
    private void UpdateBusyIndicator()
    {
        if (this.IsDisposed)
            return;

        Action apply = ApplyBusyIndicator;
        if (this.InvokeRequired)
        {
            this.BeginInvoke(apply);
            return;
        }
        apply();
    }

    // Load the tab context menu
    private void LoadTabMenu()
    {
        this.cmsTabItem.Items.Add(LocalizedStrings.MenuFileClose(), null, CmsTab_Close);
        // Kept so its visibility can be toggled when the menu opens.
        this.tabCloseOthersToolStripMenuItem = this.cmsTabItem.Items.Add(LocalizedStrings.TabCloseOthers(), null, CmsTab_CloseOthers);
        this.cmsTabItem.Opening += CmsTabItem_Opening;

        this.cmsTabItem.Items.Add(new ToolStripSeparator());

        // Copy path and open folder act only when the tab's document has a path.
        this.cmsTabItem.Items.Add(LocalizedStrings.TabCopyFullPath(), null, CmsTab_CopyFullPath);
        this.cmsTabItem.Items.Add(LocalizedStrings.TabOpenFolderContaining(), null, CmsTab_OpenFolderContaining);
    }

    /// <summary>
    /// Brings the UI in line with the active document. The dynamic View entries come first, so new
    /// commands are refreshed in the same pass; then come each command's enabled, checked and
    /// visible states, tab captions, window title and status bar. It runs on every timer tick, so
    /// tab captions and status labels are written only when their text differs.
    /// </summary>
    private void UpdateUserInterface()
    {
        UpdateDynamicMenus();

        foreach (CommandEntry manager in this.menuManagers)
            manager.RefreshState();

        foreach (TabPage page in tabResources.TabPages)
        {
            ResourceTreePanel content = page.Tag as ResourceTreePanel;
            if (content != null && page.Text != content.GetWindowTitle())
                page.Text = content.GetWindowTitle();
        }

        ResourceTreePanel active = ActiveResource;
        UpdateTitle(active == null ? String.Empty : active.GetWindowTitle());
        UpdateStatusBar(active);
    }

    // Adds a command for each tab of the active viewer to the View menu
    private void UpdateDynamicMenus()
    {
        // Without an active panel both values are empty. That gives an empty signature, which
        // removes the previous entries.
        ResourceViewer viewer = ActiveResource == null ? null : ActiveResource.GetEditor();
        int tabCount = viewer == null ? 0 : viewer.GetTabCount();

        // Signature of the viewer's tab list: tabs of kind 0 titled Image and kind 2 titled Data
        // give 0:Image|2:Data|. The menu is rebuilt only when this changes, so the timer does not
        // recreate items on every tick.
        StringBuilder signature = new StringBuilder();
        if (viewer != null)
        {
            for (int i = 0; i < tabCount; i++)
                signature.Append(viewer.GetTabKindAt(i)).Append(':').Append(viewer.GetTabText(i)).Append('|');
        }

        string tabsSignature = signature.ToString();
        if (tabsSignature == this.lastTabsSignature)
            return;
        this.lastTabsSignature = tabsSignature;

        // Old entries leave menuManagers too, so RefreshState and RefreshText stop touching their
        // disposed items.
        foreach (CommandEntry manager in this.dynamicMenuManagers)
        {
            this.menuManagers.Remove(manager);
            manager.DisposeItems();
        }
        this.dynamicMenuManagers.Clear();

        if (viewer == null || tabCount == 0 || this.viewTabsSeparator == null)
            return;

        // If the separator is not in the View menu, no entries are added, although the new
        // signature is already stored.
        int insertIndex = this.menuView.DropDownItems.IndexOf(this.viewTabsSeparator);
        if (insertIndex < 0)
            return;

        // Access keys already used by the fixed View items are collected first, and AssignMnemonic
        // adds each new one, so no two entries share a key.
        HashSet<char> usedMnemonics = CollectMnemonics(this.menuView);
        for (int slot = 0; slot < tabCount; slot++)
        {
            // Copied because the lambdas would otherwise capture the single for variable, which
            // holds tabCount by the time any of them runs.
            int slotIndex = slot;
            int kind = viewer.GetTabKindAt(slotIndex);
            string text = AssignMnemonic(viewer.GetTabText(slotIndex), usedMnemonics, GetTabKindMnemonic(kind));
            // The first nine tabs get Ctrl+1 to Ctrl+9: slot 0 gives Keys.D1 and slot 8 gives
            // Keys.D9. From slot 9 on there is no shortcut.
            Keys shortcut = slotIndex < 9 ? Keys.Control | (Keys.D1 + slotIndex) : Keys.None;

            // The enabled check compares the slot with the current tab count, so an entry for a
            // slot the viewer no longer has stays disabled until the next rebuild.
            CommandEntry manager = AddMenuManager(text, GetTabKindImage(kind),
                () =>
                {
                    if (ActiveResource != null)
                        ActiveResource.GetEditor().SelectTabIndex(slotIndex);
                },
                () => ActiveResource != null && slotIndex < ActiveResource.GetEditor().GetTabCount(),
                shortcut, null, null);
            // The check mark follows the viewer tab that is selected now.
            manager.SetCheckedCheck(() => ActiveResource != null && ActiveResource.GetEditor().IsTabIndexSelected(slotIndex));

            // insertIndex stays fixed while entries go in at insertIndex plus slot, which keeps
            // them in viewer order ahead of the separator.
            this.menuView.DropDownItems.Insert(insertIndex + slot, manager.CreateMenuItem());
            this.dynamicMenuManagers.Add(manager);
        }
    }

    /// <summary>
    /// Icon for a viewer tab kind; kinds other than 1, 2 and 3 get no icon.
    /// </summary>
    private static Image GetTabKindImage(int kind)
    {
        switch (kind)
        {
            case 1:
                return IconCache.GetCopyIcon();
            case 2:
                return IconCache.GetFallbackIcon();
            case 3:
                return IconCache.GetStringsIcon();
            default:
                return null;
        }
    }

    /// <summary>
    /// Fallback access key for a tab kind. AssignMnemonic uses it only when every letter of the tab
    /// text is taken.
    /// </summary>
    private static char GetTabKindMnemonic(int kind)
    {
        switch (kind)
        {
            case 1:
                return 'E';
            case 2:
                return 'H';
            case 3:
                return 'S';
            default:
                return 'P';
        }
    }

    // Collects the access keys already used by the items of a menu
    private static HashSet<char> CollectMnemonics(ToolStripMenuItem menu)
    {
        HashSet<char> used = new HashSet<char>();
        foreach (ToolStripItem item in menu.DropDownItems)
        {
            string text = item.Text;
            if (String.IsNullOrEmpty(text))
                continue;

            // Only the first ampersand counts, and a doubled one is a literal that is skipped. For
            // example, &View yields V and R&&D yields nothing.
            int index = text.IndexOf('&');
            if (index >= 0 && index + 1 < text.Length && text[index + 1] != '&')
            {
                char key = text[index + 1];
                // Only ASCII letters are recorded, in upper case, matching how AssignMnemonic
                // compares.
                if ((key >= 'A' && key <= 'Z') || (key >= 'a' && key <= 'z'))
                    used.Add(Char.ToUpperInvariant(key));
            }
        }
        return used;
    }

    // Gives the text an access key that is not used yet
    private static string AssignMnemonic(string text, HashSet<char> used, char fallback)
    {
        // Null or empty text is returned unchanged and takes no key.
        if (String.IsNullOrEmpty(text))
            return text;

        // Takes the first ASCII letter whose upper-case form is unused and inserts the
        // string-table marker before it. For example, with E and H used, Hex skips H and e, marks
        // x and adds X to the set.
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z'))
            {
                char upper = Char.ToUpperInvariant(c);
                if (!used.Contains(upper))
                {
                    used.Add(upper);
                    return text.Substring(0, i) + StringTable.Get(2071037144) + text.Substring(i);
                }
            }
        }

        // When every letter is taken, the fallback key is appended between two string-table
        // fragments if it is still free; otherwise the text gets no access key.
        char fallbackUpper = Char.ToUpperInvariant(fallback);
        if (fallbackUpper >= 'A' && fallbackUpper <= 'Z' && !used.Contains(fallbackUpper))
        {
            used.Add(fallbackUpper);
            return String.Concat(text, StringTable.Get(2070971839), fallbackUpper.ToString(), StringTable.Get(2071045254));
        }

        return text;
    }

    /// <summary>
    /// Returns prefix, the localized read-only word and suffix for a document that is not
    /// file-backed. It returns an empty string for a null or file-backed document. The tab tooltip
    /// and the status bar pass different prefixes and suffixes.
    /// </summary>
    private static string GetReadOnlySuffix(ResourceDocument document, string prefix, string suffix)
    {
        if (document == null || document.IsFileBacked())
            return String.Empty;

        string readOnly = LocalizedStrings.StatusReadOnly();
        return prefix + readOnly + suffix;
    }

    /// <summary>
    /// Fills the five status labels from the given panel, or resets them to the ready state when it
    /// is null. The entry label prefers the selected entry, then the selected type, then the whole
    /// document. The source label joins the viewer's unsaved-changes note with the count of changed
    /// entries.
    /// </summary>
    private void UpdateStatusBar(ResourceTreePanel content)
    {
        if (content == null)
        {
            statusObjectIcon.Image = null;
            SetStatusLabel(statusObjectIcon, String.Empty);
            SetStatusLabel(statusDescription, LocalizedStrings.StatusReady());
            SetStatusLabel(statusSubitems, String.Empty);
            SetStatusLabel(statusSource, String.Empty);
            SetStatusLabel(statusSelection, String.Empty);
            return;
        }

        ResourceDocument document = content.GetDocument();
        statusObjectIcon.Image = IconResolver.GetIcon(document);
        SetStatusLabel(statusObjectIcon, IconResolver.ResolveKind(document));

        // Untitled documents show the localized untitled text in place of a path.
        string description = String.IsNullOrEmpty(document.GetFilePath()) ? LocalizedStrings.Untitled() : document.GetFilePath();
        SetStatusLabel(statusDescription, description + GetReadOnlySuffix(document, StringTable.Get(2070971809), StringTable.Get(2071051878)));

        ResourceEntry5 entry = content.GetSelectedResource();
        if (entry != null)
        {
            // Ordinal names appear as numbers, and string names are wrapped in string-table quote
            // strings; the last value is the entry's data length in bytes.
            ResourceId name = entry.GetResourceName();
            SetStatusLabel(statusSubitems, String.Format(LocalizedStrings.StatusEntry(),
                ResourceNames.GetTypeName(entry.GetTypeId()),
                name.IsOrdinal() ? name.GetOrdinal().ToString() : StringTable.Get(2071040139) + name.GetStringName() + StringTable.Get(2071040139),
                ResourceNames.GetLanguageName(entry.GetLanguage()),
                entry.GetData().Length));
        }
        else if (content.GetSelectedType() != null)
        {
            SetStatusLabel(statusSubitems, String.Format(LocalizedStrings.StatusTypeEntries(), ResourceNames.GetResourceLabel(content.GetSelectedType()), content.GetSelectedResourcesOfType().Count));
        }
        else
        {
            SetStatusLabel(statusSubitems, String.Format(LocalizedStrings.StatusDocumentEntries(), document.GetLiveEntries().Count()));
        }

        // Counts every entry flagged as changed. With unsaved viewer edits and 3 changed entries,
        // the label holds the modified note, the separator and the formatted count. With only the
        // 3 entries it is just the count. With neither it is empty and hidden.
        int changedCount = document.GetEntries().Count(x => x.IsChanged());
        string source = content.GetEditor().HasUnsavedChanges() ? LocalizedStrings.StatusEditorModified() : String.Empty;
        if (changedCount > 0)
            source = (source.Length > 0 ? source + StringTable.Get(2071037266) : String.Empty) + String.Format(LocalizedStrings.StatusModifiedEntries(), changedCount);

        SetStatusLabel(statusSource, source);
        SetStatusLabel(statusSelection, content.GetEditor().GetStatusText());
    }

    /// <summary>
    /// Writes the text only when it differs, and hides a label whose text is null or empty so that
    /// it and its border take no space.
    /// </summary>
    private static void SetStatusLabel(ToolStripStatusLabel label, string text)
    {
        if (label.Text != text)
            label.Text = text;
        label.Visible = !String.IsNullOrEmpty(text);
    }

    /// <summary>
    /// Panel state events refresh the UI only for the active tab; other tabs are refreshed when
    /// they are selected.
    /// </summary>
    private void OnTabPageStateChanged(object sender, EventArgs e)
    {
        if (sender == ActiveResource)
            UpdateUserInterface();
    }

    /// <summary>
    /// File-name part of the document's path, or the localized untitled text when it has none; used
    /// in the save and revert prompts.
    /// </summary>
    private static string GetFileName(ResourceDocument resource)
    {
        if (!String.IsNullOrEmpty(resource.GetFilePath()))
            return Path.GetFileName(resource.GetFilePath());
        return LocalizedStrings.Untitled();
    }

    #endregion

    #region File Menu Methods

    /// <summary>
    /// Opens a new empty document in its own tab; ShowDocument skips the recent files when the
    /// document has no path.
    /// </summary>
    private void MenuFileNew_Execute()
    {
        ShowDocument(ResourceDocument.CreateEmpty());
    }

    /// <summary>
    /// The loader flag comes from the settings here, while Open With Loader always sets it.
    /// </summary>
    private void MenuFileOpen_Execute()
    {
        ShowOpenDialog(settings.UseLoader ? LoadFlags.Loader : LoadFlags.Default);
    }

    private void MenuFileOpenWithLoader_Execute()
    {
        ShowOpenDialog(LoadFlags.Loader);
    }

    /// <summary>
    /// Shows the multi-select open dialog for the given load mode and starts a background load for
    /// each chosen file. The openDialogShowing flag blocks nested calls. The finally block posts
    /// the reset with BeginInvoke instead of clearing the flag, so input already queued when the
    /// dialog closes runs while the flag is still set.
    /// </summary>
    private void ShowOpenDialog(LoadFlags mode)
    {
        if (this.openDialogShowing)
            return;

        this.openDialogShowing = true;
        try
        {
            openFileDialog.Filter = FileSearch.IconFileFilter();
            // The title tells which load mode the chosen files will use.
            openFileDialog.Title = mode == LoadFlags.Loader ? LocalizedStrings.OpenDialogTitleLoader() : LocalizedStrings.OpenDialogTitle();
            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                foreach (string sfilename in openFileDialog.FileNames)
                    OpenFile(sfilename, mode);
            }
        }
        finally
        {
            this.BeginInvoke(new Action(ResetOpenDialogFlag));
        }
    }

    private void ResetOpenDialogFlag()
    {
        this.openDialogShowing = false;
    }

    /// <summary>
    /// Rebuilt on every opening, so the list and each file's enabled state are current.
    /// </summary>
    private void MenuFile_RecentFiles_DropDownOpening(object sender, EventArgs e)
    {
        FillRecentFilesMenuItem(menuFileRecentFiles.DropDownItems);
    }

    /// <summary>
    /// The menu is never cancelled, so it opens even with an empty list and shows the none entry.
    /// </summary>
    private void CmsTabBackground_Opening(object sender, CancelEventArgs e)
    {
        FillRecentFilesMenuItem(cmsTabBackground.Items);
        e.Cancel = false;
    }

    /// <summary>
    /// Replaces the given items with one entry per recent file plus a Clear entry, or with a single
    /// disabled none entry. Entries are numbered with fileIndex modulo 10, so the first nine get 1
    /// to 9 and the tenth gets 0. Paths longer than 80 characters show a string-table prefix and
    /// their last 77 characters. A file that no longer exists is listed disabled.
    /// </summary>
    private void FillRecentFilesMenuItem(ToolStripItemCollection items)
    {
        items.Clear();

        if (settings.RecentFiles.Count == 0)
        {
            items.Add(new ToolStripMenuItem(LocalizedStrings.MenuFileRecentFilesNone()) { Enabled = false });
            return;
        }

        int fileIndex = 1;

        // Add the recent file entries
        foreach (string file in settings.RecentFiles.ToList())
        {
            // Each click handler captures its own path and reopens it through OpenPath, which also
            // handles folders.
            string filename = file;
            ToolStripMenuItem item = new ToolStripMenuItem(String.Format(StringTable.Get(2070971819), fileIndex++ % 10,
                (filename.Length > 80) ? StringTable.Get(2071065979) + filename.Substring(filename.Length - 77) : filename), null, (s, e) => OpenPath(filename))
            {
                ToolTipText = filename,
                Enabled = File.Exists(filename)
            };

            items.Add(item);
        }

        // Add the "Clear" entry
        items.Add(new ToolStripSeparator());
        items.Add(LocalizedStrings.MenuFileRecentFilesClear(), null, MenuFile_RecentFiles_Clear);
    }

    /// <summary>
    /// A left click on the welcome panel opens the normal open dialog.
    /// </summary>
    private void quickStartPanel_MouseClick(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
            MenuFileOpen_Execute();
    }

    private void MainForm_MouseUp(object sender, MouseEventArgs e)
    {
        // Only right clicks on the empty window show the recent files
        if (e.Button != MouseButtons.Right || tabResources.TabCount > 0 || !settings.TrackRecentFiles || sender == quickStartPanel)
            return;

        this.cmsTabBackground.Show((Control)sender, e.Location);
    }

    /// <summary>
    /// Saves one panel and returns whether the document ended up saved. A document that is not
    /// file-backed shows a message and returns false. A document without a path selects its tab and
    /// runs Save As, which counts as success if a path was set. Otherwise TrySave runs under a wait
    /// cursor, and the UI is refreshed even if it throws.
    /// </summary>
    private bool SaveResource(ResourceTreePanel content)
    {
        if (content == null)
            return false;

        if (!content.GetDocument().IsFileBacked())
        {
            MessageBox.Show(this, LocalizedStrings.SaveNotSupported(), LocalizedStrings.SaveNotSupportedTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }

        if (String.IsNullOrEmpty(content.GetDocument().GetFilePath()))
        {
            // Use a common save dialog if the file hasn't been saved before
            TabPage page = content.Parent as TabPage;
            if (page != null)
                tabResources.SelectedTab = page;
            BeginSaveResourceAs();

            return !String.IsNullOrEmpty(content.GetDocument().GetFilePath());
        }

        this.Cursor = Cursors.WaitCursor;
        try
        {
            bool result = content.TrySave();
            if (result)
                statusDescription.Text = String.Format(LocalizedStrings.StatusSaved(), content.GetDocument().GetFilePath());

            return result;
        }
        finally
        {
            this.Cursor = Cursors.Default;
            UpdateUserInterface();
        }
    }

    /// <summary>
    /// Asks for a file name for the active panel and saves the document there. Nothing happens
    /// without an active panel, when editing is not allowed or when the dialog is cancelled.
    /// Executables and libraries get the executable filter, anything else the resource filter.
    /// After a successful save the tab tooltip and the recent files take the new path.
    /// </summary>
    private void BeginSaveResourceAs()
    {
        ResourceTreePanel selected = ActiveResource;
        if (selected == null || !selected.IsEditingAllowed())
            return;

        ResourceDocument document = selected.GetDocument();
        saveFileDialog.Title = LocalizedStrings.SaveAsDialogTitle();
        bool looksLikeModule = document.GetSource() == LoadFlags.Executable || document.GetSource() == LoadFlags.Library;
        saveFileDialog.Filter = looksLikeModule ? LocalizedStrings.SaveFilterExecutable() : LocalizedStrings.SaveFilterResource();
        saveFileDialog.InitialDirectory = String.IsNullOrEmpty(document.GetFilePath()) ? String.Empty : Path.GetDirectoryName(document.GetFilePath());
        saveFileDialog.FileName = String.IsNullOrEmpty(document.GetFilePath()) ? LocalizedStrings.Untitled() : Path.GetFileName(document.GetFilePath());

        if (saveFileDialog.ShowDialog(this) != DialogResult.OK)
            return;

        this.Cursor = Cursors.WaitCursor;
        try
        {
            if (selected.SaveAs(saveFileDialog.FileName))
            {
                tabResources.SelectedTab.ToolTipText = document.GetFilePath();
                settings.AddRecentFile(document.GetFilePath());
                settings.Save();
            }
        }
        finally
        {
            this.Cursor = Cursors.Default;
        }
    }

    // Save all resource files that have been edited
    private void MenuFileSaveAll_Execute()
    {
        // Works on a copy because saving changes which panels have pending changes. The first save
        // that returns false, including a cancelled Save As, stops the rest.
        foreach (ResourceTreePanel content in AllResources.Where(x => x.HasPendingChanges() && x.GetDocument().IsFileBacked()).ToList())
        {
            if (!SaveResource(content)) // If it is canceled save stop all saves
                return;
        }
    }

    // Asks whether to save the unsaved changes of the tab's resource
    private bool AskSaveTab(TabPage tab)
    {
        // Returns true to let the caller go on (nothing to save, saved or discarded) and false to
        // stop. The tab is selected so the user sees which document the prompt is about.
        ResourceTreePanel content = tab.Tag as ResourceTreePanel;
        if (content == null || !content.HasPendingChanges())
            return true;

        tabResources.SelectedTab = tab;

        // Documents that are not file-backed can only be discarded: OK discards the changes and
        // Cancel keeps the tab.
        if (!content.GetDocument().IsFileBacked())
        {
            return MessageBox.Show(this, String.Format(LocalizedStrings.AskDiscardReadOnly(), GetFileName(content.GetDocument()), LocalizedStrings.StatusReadOnly()),
                LocalizedStrings.DiscardChangesTitle(), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK;
        }

        // Yes goes on only if the save succeeded, No discards the changes, and Cancel or closing
        // the box stops.
        switch (MessageBox.Show(this, String.Format(LocalizedStrings.AskSaveChanges(), GetFileName(content.GetDocument())),
            LocalizedStrings.AskSaveChangesTitle(), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
        {
            case DialogResult.Yes:
                return SaveResource(content);
            case DialogResult.No:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Close an open resource tab, asking for save if there are unsaved changes.
    /// </summary>
    /// <param name="tab">Resource tab to close.</param>
    /// <returns>False if there is no tab or the user cancels the close, true if the resource tab was closed.</returns>
    private bool CloseTab(TabPage tab)
    {
        if (tab == null || !AskSaveTab(tab))
            return false;

        using (WindowRedraw.SuspendRedraw(tabResources))
        {
            // The index is taken before removal so a neighbour can be selected afterwards. With
            // tabs A, B, C, closing B selects C (index 1), and closing C selects B (index 1 of the
            // two left).
            int index = tabResources.TabPages.IndexOf(tab);
            // The focus moves from the page to the tab control before the page is removed, so the
            // removal has no focus to pass on.
            if (tab.ContainsFocus)
                ActiveControl = tabResources;
            // The selection leaves the page first. Under Mono a removed selected page leaves its
            // index behind: the removal reads it when the form's active control was in the page
            // (also after a message box took the focus), and the page that takes it is not shown.
            if (tabResources.SelectedTab == tab)
                tabResources.SelectedIndex = -1;
            tabResources.TabPages.Remove(tab);
            // Drops the icon registered for the page through SetTabIcon.
            tabResources.ClearTabIcon(tab);
            ResourceTreePanel content = tab.Tag as ResourceTreePanel;
            // The handler is removed so the panel no longer calls back into the form.
            if (content != null)
                content.StateChanged -= OnTabPageStateChanged;

            // Disposing the page also disposes the panel it contains.
            tab.Dispose();

            if (tabResources.TabCount > 0)
            {
                // Select next or last resource
                tabResources.SelectedIndex = Math.Min(index, tabResources.TabCount - 1);
            }
        }

        // After the last tab closes, the welcome panel takes its place.
        UpdateQuickStartVisibility();
        UpdateUserInterface();

        return true;
    }

    /// <summary>
    /// Sets the visibility of the welcome screen.
    /// </summary>
    private void UpdateQuickStartVisibility()
    {
        bool noResources = tabResources.TabCount == 0;
        tabResources.Visible = !noResources;
        if (quickStartPanel != null)
        {
            quickStartPanel.Visible = noResources;
            // It is brought to the front so it lies above the docked tab control.
            if (noResources)
                quickStartPanel.BringToFront();
        }
    }

    /// <summary>
    /// Close all resource tabs.
    /// </summary>
    /// <returns>False if the user cancels the close of any tab.</returns>
    private bool CloseAllResourceTabs()
    {
        // Iterates a copy because CloseTab removes pages; tabs closed before a cancel stay closed.
        foreach (TabPage tabPage in tabResources.TabPages.Cast<TabPage>().ToList())
        {
            if (!CloseTab(tabPage))
                return false;
        }

        return true;
    }

    private void MenuResourceRevert_Execute()
    {
        ResourceEntry5 entry = ActiveEntry;
        ActiveResource.GetEditor().RefreshContent();
        entry.RevertChanges();
    }

    /// <summary>
    /// Asks for confirmation first; Cancel leaves the document untouched.
    /// </summary>
    private void MenuResourceRevertAll_Execute()
    {
        if (MessageBox.Show(this, String.Format(LocalizedStrings.AskRevertAll(), GetFileName(ActiveResource.GetDocument())), LocalizedStrings.AskRevertAllTitle(),
            MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
            return;

        ActiveResource.GetEditor().RefreshContent();
        ActiveResource.GetDocument().RunBatch();
    }

    #endregion

    #region Edit Menu Methods

    /// <summary>
    /// Edit command kinds that CanPerformEdit and PerformEdit dispatch to the focused target.
    /// </summary>
    private enum EditOperation
    {
        Cut,
        Copy,
        Paste,
        SelectAll
    }

    /// <summary>
    /// Finds the deepest control holding the keyboard focus. It starts at the open form that
    /// contains the focus, then steps into the first child that contains it until none does. It
    /// returns null when no open form has the focus.
    /// </summary>
    private static Control GetFocusedControl()
    {
        Control focused = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.ContainsFocus);
        for (Control child = focused; child != null; child = child.Controls.Cast<Control>().FirstOrDefault(c => c.ContainsFocus)) focused = child;
        return focused;
    }

    /// <summary>
    /// Returns the control itself or its nearest parent of type T, or null when none matches or the
    /// control is null. This lets interface types such as ICanvasControl be found from any focused
    /// child.
    /// </summary>
    private static T FindAncestor<T>(Control control) where T : class
    {
        for (Control current = control; current != null; current = current.Parent)
        {
            T match = current as T;
            if (match != null)
                return match;
        }
        return null;
    }

    /// <summary>
    /// True when the focus lies anywhere inside the active panel's viewer.
    /// </summary>
    private bool EditorHasFocus()
    {
        return ActiveResource != null && ActiveResource.GetEditor().ContainsFocus;
    }

    /// <summary>
    /// With the focus outside the viewer, or no resource shown in it, the document's undo groups
    /// also enable the command.
    /// </summary>
    private bool MenuEditUndo_EnabledHandler()
    {
        ResourceTreePanel page = ActiveResource;
        if (page == null)
            return false;

        if (!EditorHasFocus() || page.GetEditor().GetResource() == null)
            return page.GetDocument().HasUndoGroups() || page.GetEditor().CanSaveResource();

        return page.GetEditor().CanSaveResource();
    }

    private bool MenuEditRedo_EnabledHandler()
    {
        ResourceTreePanel page = ActiveResource;
        if (page == null)
            return false;

        if (!EditorHasFocus() || page.GetEditor().GetResource() == null)
            return page.GetDocument().HasRedoGroups() || page.GetEditor().CanExportResource();

        return page.GetEditor().CanExportResource();
    }

    private void MenuEditUndo_Execute()
    {
        ResourceTreePanel page = ActiveResource;
        if ((EditorHasFocus() && page.GetEditor().GetResource() != null) || page.GetEditor().HasUnsavedChanges())
        {
            page.GetEditor().CopySelected();
            return;
        }

        page.SelectFirstResource();
    }

    private void MenuEditRedo_Execute()
    {
        ResourceTreePanel page = ActiveResource;
        if ((EditorHasFocus() && page.GetEditor().GetResource() != null) || (page.GetEditor().CanExportResource() && !page.GetDocument().HasRedoGroups()))
        {
            page.GetEditor().PasteSelected();
            return;
        }

        page.SelectLastResource();
    }

    /// <summary>
    /// Decides whether an edit command applies. Targets are checked in a fixed order: a focused
    /// text box, a focused EditorContext, an ICanvasControl around the focus, the hex surface when
    /// the active viewer tab is kind 2, and finally the tree panel. PerformEdit uses the same
    /// order, so the enabled state matches the target that receives the command. Cut and Paste on
    /// the tree also need a file-backed document, and Select All is never offered there.
    /// </summary>
    private bool CanPerformEdit(EditOperation operation)
    {
        Control focused = GetFocusedControl();
        TextBoxBase box = focused as TextBoxBase;
        if (box != null)
        {
            switch (operation)
            {
                case EditOperation.Cut:
                    // A read-only text box still allows Copy and Select All, but not Cut or Paste.
                    return box.SelectionLength > 0 && !box.ReadOnly;
                case EditOperation.Copy:
                    return box.SelectionLength > 0;
                case EditOperation.Paste:
                    return !box.ReadOnly;
                default:
                    return true;
            }
        }

        if (focused is EditorContext)
            return true;

        ICanvasControl canvas = FindAncestor<ICanvasControl>(focused);
        if (canvas != null)
        {
            switch (operation)
            {
                case EditOperation.Cut:
                    return canvas.CanCut();
                case EditOperation.Copy:
                    return canvas.CanCopy();
                case EditOperation.Paste:
                    return canvas.CanPaste();
                default:
                    return canvas.CanSelectAll();
            }
        }

        ResourceTreePanel content = ActiveResource;
        // Without an active panel none of the targets below apply.
        if (content == null)
            return false;

        if (focused is HexEditorSurface && content.GetEditor().GetActiveTabKind() == 2)
        {
            HexEditorControl hexEditor = content.GetEditor().GetHexViewer();
            switch (operation)
            {
                case EditOperation.Cut:
                    return hexEditor.CanCopy() && !hexEditor.IsReadOnly();
                case EditOperation.Copy:
                    return hexEditor.CanCopy();
                case EditOperation.Paste:
                    return hexEditor.CanPaste();
                default:
                    return true;
            }
        }

        switch (operation)
        {
            case EditOperation.Cut:
                return content.CanCopySelection() && content.GetDocument().IsFileBacked();
            case EditOperation.Copy:
                return content.CanCopySelection();
            case EditOperation.Paste:
                return content.GetDocument().IsFileBacked() && content.CanPaste();
            default:
                return false;
        }
    }

    /// <summary>
    /// Sends the edit command to the first matching target, in the same order as CanPerformEdit.
    /// Text boxes use their own clipboard methods and EditorContext targets run action objects.
    /// Canvases and the hex viewer call their own methods. The tree panel handles Cut, Copy and
    /// Paste, and Select All does nothing there.
    /// </summary>
    private void PerformEdit(EditOperation operation)
    {
        Control focused = GetFocusedControl();
        TextBoxBase box = focused as TextBoxBase;
        if (box != null)
        {
            switch (operation)
            {
                case EditOperation.Cut:
                    box.Cut();
                    return;
                case EditOperation.Copy:
                    box.Copy();
                    return;
                case EditOperation.Paste:
                    box.Paste();
                    return;
                default:
                    box.SelectAll();
                    return;
            }
        }

        EditorContext context = focused as EditorContext;
        if (context != null)
        {
            switch (operation)
            {
                case EditOperation.Cut:
                    new CopyAction().Execute(context);
                    return;
                case EditOperation.Copy:
                    new ClipboardCopyAction().Execute(context);
                    return;
                case EditOperation.Paste:
                    new PasteAction().Execute(context);
                    return;
                default:
                    new SelectAllAction().Execute(context);
                    return;
            }
        }

        ICanvasControl canvas = FindAncestor<ICanvasControl>(focused);
        if (canvas != null)
        {
            switch (operation)
            {
                case EditOperation.Cut:
                    canvas.Cut();
                    return;
                case EditOperation.Copy:
                    canvas.Copy();
                    return;
                case EditOperation.Paste:
                    canvas.Paste();
                    return;
                default:
                    canvas.SelectAll();
                    return;
            }
        }

        ResourceTreePanel content = ActiveResource;
        if (focused is HexEditorSurface && content.GetEditor().GetActiveTabKind() == 2)
        {
            HexEditorControl hexEditor = content.GetEditor().GetHexViewer();
            switch (operation)
            {
                case EditOperation.Cut:
                    hexEditor.CutSelection();
                    return;
                case EditOperation.Copy:
                    hexEditor.CopySelection();
                    return;
                case EditOperation.Paste:
                    hexEditor.PasteClipboard();
                    return;
                default:
                    hexEditor.SelectAllBytes();
                    return;
            }
        }

        switch (operation)
        {
            case EditOperation.Cut:
                content.CutSelection();
                return;
            case EditOperation.Copy:
                content.CopySelection();
                return;
            case EditOperation.Paste:
                content.PasteFromClipboard();
                return;
            default:
                return;
        }
    }

    // Leaves the standard edit keys to the focused text control instead of the menu shortcuts
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        // Returning false without calling the base skips the menu shortcuts, so the key reaches
        // the focused control as ordinary input. For example, Ctrl+C in a text box copies its text
        // rather than the selected resource.
        if (IsEditShortcut(keyData) && FocusedControlHandlesKey(keyData))
            return false;

        return base.ProcessCmdKey(ref msg, keyData);
    }

    /// <summary>
    /// The clipboard, select-all, undo and redo combinations, including the Shift+Insert,
    /// Shift+Delete and Ctrl+Insert forms.
    /// </summary>
    private static bool IsEditShortcut(Keys keyData)
    {
        switch (keyData)
        {
            case Keys.Shift | Keys.Insert:
            case Keys.Shift | Keys.Delete:
            case Keys.Control | Keys.Insert:
            case Keys.Control | Keys.A:
            case Keys.Control | Keys.C:
            case Keys.Control | Keys.V:
            case Keys.Control | Keys.X:
            case Keys.Control | Keys.Y:
            case Keys.Control | Keys.Z:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Decides whether the focused control gets an edit key itself. Text boxes and EditorContext
    /// take all of them, as do combo boxes with editable text; a DropDownList combo has no text to
    /// edit. Grids and property grids take the clipboard keys but leave Ctrl+Z and Ctrl+Y to the
    /// menu commands.
    /// </summary>
    private static bool FocusedControlHandlesKey(Keys keyData)
    {
        Control focused = GetFocusedControl();
        if (focused == null)
            return false;

        if (focused is TextBoxBase || focused is EditorContext)
            return true;

        ComboBox comboBox = focused as ComboBox;
        if (comboBox != null && comboBox.DropDownStyle != ComboBoxStyle.DropDownList)
            return true;

        if (keyData != (Keys.Control | Keys.Z) && keyData != (Keys.Control | Keys.Y))
        {
            if (focused is DataGridView || FindAncestor<PropertyGrid>(focused) != null)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Lets the active viewer handle Find first for the focused control. It returns false when
    /// there is no panel or the viewer did not handle it.
    /// </summary>
    private bool TryFindInEditor(bool findNext)
    {
        ResourceTreePanel content = ActiveResource;
        return content != null && content.GetEditor().FindInViewers(GetFocusedControl(), findNext);
    }

    /// <summary>
    /// When the viewer does not handle Find, a byte search over the document runs, but only after
    /// the find dialog is confirmed.
    /// </summary>
    private void MenuEditFind_Execute()
    {
        if (TryFindInEditor(false))
            return;

        if (TryOpenFindOptions())
            RunFind();
    }

    /// <summary>
    /// Find Next repeats the last byte search and asks for a new one only when none is stored.
    /// </summary>
    private void MenuEditFindAgain_Execute()
    {
        if (TryFindInEditor(true))
            return;

        if (this.findTarget == null || this.findTarget.Count == 0)
        {
            if (!TryOpenFindOptions())
                return;
        }

        RunFind();
    }

    /// <summary>
    /// Shows the byte input dialog seeded with the last text and hex mode. On OK it stores the
    /// text, mode, terminator flag and parsed byte sequences and returns true. On cancel the
    /// previous search stays as it was.
    /// </summary>
    private bool TryOpenFindOptions()
    {
        using (BytesInputDialog frm = new BytesInputDialog(this.findOptions, this.findHexMode))
        {
            if (frm.ShowDialog(this) != DialogResult.OK)
                return false;

            this.findOptions = frm.GetText();
            this.findHexMode = frm.IsHexMode();
            this.findAddTerminator = frm.IsTerminatorChecked();
            this.findTarget = frm.GetBytes();
            return true;
        }
    }

    /// <summary>
    /// Searches the active document for the stored bytes and names the entered text when nothing is
    /// found. It does nothing without stored bytes or an active panel.
    /// </summary>
    private void RunFind()
    {
        if (this.findTarget == null || this.findTarget.Count == 0 || ActiveResource == null)
            return;

        if (!ActiveResource.FindBytes(this.findTarget, this.findAddTerminator))
            MessageBox.Show(this, String.Format(LocalizedStrings.FindNotFound(), this.findOptions),
                LocalizedStrings.FindTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    #endregion

    #region Settings and Localization

    /// <summary>
    /// Shows the options dialog, opened at the given section when one is passed. Saving in it calls
    /// OnOptionsSaved, which applies the settings to this window.
    /// </summary>
    public void ShowFindDialog(string section)
    {
        using (OptionsDialog dialog = new OptionsDialog())
        {
            if (section != null)
                dialog.SelectSection(section);

            dialog.AddSavedHandler(new EventHandler(OnOptionsSaved));
            dialog.ShowDialog(this);
        }
    }

    /// <summary>
    /// Reapplies every translated text after a culture change: top-level menu captions, each
    /// command's caption and tooltip through RefreshText, the tab context menu, the busy tooltip
    /// and the welcome panel, followed by a UI refresh. It does nothing once the form is disposed.
    /// </summary>
    private void Localize()
    {
        if (this.IsDisposed)
            return;

        this.menuFile.Text = LocalizedStrings.MenuFile();
        this.menuEdit.Text = LocalizedStrings.MenuEdit();
        this.menuView.Text = LocalizedStrings.MenuView();
        this.menuResource.Text = LocalizedStrings.MenuResource();
        this.menuHelp.Text = LocalizedStrings.MenuHelp();
        // Null only until LoadMainMenu creates it.
        if (this.menuResourceAddByType != null)
            this.menuResourceAddByType.Text = LocalizedStrings.MenuResourceAddByType();

        foreach (CommandEntry manager in this.menuManagers)
            manager.RefreshText();

        LocalizationHelper.TranslateToolStrip(this.cmsTabItem);
        if (this.busyIndicatorHost != null)
            this.busyIndicatorHost.ToolTipText = LocalizedStrings.StatusBusyIndicator();
        if (this.quickStartPanel != null)
            this.quickStartPanel.Invalidate();
        UpdateUserInterface();
    }

    // Reload settings live
    public void RefreshAfterSettingsChange()
    {
        // Fonts come first, then the recent-files visibility and toolbar images, then one UI
        // refresh.
        foreach (ResourceTreePanel page in AllResources)
            page.ApplyFontSettings();

        this.menuFileRecentFiles.Visible = settings.TrackRecentFiles;
        RefreshToolbarImages();
        UpdateUserInterface();
    }

    /// <summary>
    /// Each command picks its small or large toolbar image, then the buttons and strip are resized
    /// to match.
    /// </summary>
    private void RefreshToolbarImages()
    {
        foreach (CommandEntry manager in this.menuManagers)
            manager.RefreshImages();

        ApplyStatusImageScaling();
    }

    /// <summary>
    /// Sizes the toolbar for the current icons. If any button uses a large icon, each such button
    /// gets a fixed size of image plus 4 pixels per side (a 32-pixel image gives 40 by 40), and the
    /// strip gets a fixed height of 40. Otherwise a fixed-size strip goes back to AutoSize and the
    /// buttons to default margins. It runs from load, show, layout and image refreshes, and
    /// inDropDownOpening stops the layout it triggers from re-entering it.
    /// </summary>
    private void ApplyStatusImageScaling()
    {
        if (this.inDropDownOpening || this.toolStrip == null)
            return;

        this.inDropDownOpening = true;
        try
        {
            // The scaling size stays 16; larger images keep their size because each button sets
            // ImageScaling to None.
            this.toolStrip.ImageScalingSize = new Size(16, 16);

            bool hasScaledIcons = false;
            foreach (ToolStripItem item in this.toolStrip.Items)
            {
                LargeIconButton scaledButton = item as LargeIconButton;
                if (scaledButton != null
                    && scaledButton.Image != null
                    && scaledButton.UseLargeIcon())
                {
                    hasScaledIcons = true;
                    int padding = 4;
                    Size preferredSize = new Size(scaledButton.Image.Width + padding * 2, scaledButton.Image.Height + padding * 2);
                    scaledButton.AutoSize = false;
                    scaledButton.Margin = new Padding(2, 0, 2, 0);
                    scaledButton.Padding = new Padding(padding);
                    if (scaledButton.Size != preferredSize)
                        scaledButton.Size = preferredSize;
                }
            }

            if (hasScaledIcons)
            {
                this.toolStrip.AutoSize = false;
                this.toolStrip.Padding = new Padding(2, 0, 2, 0);
                this.toolStrip.Height = 40;
            }
            else if (!this.toolStrip.AutoSize)
            {
                // Reached only when the strip was fixed-size, so a strip already in AutoSize is
                // not reset on every layout pass.
                this.toolStrip.AutoSize = true;
                this.toolStrip.Padding = new Padding(1, 0, 1, 0);
                foreach (ToolStripItem item in this.toolStrip.Items)
                {
                    LargeIconButton scaledButton = item as LargeIconButton;
                    if (scaledButton != null)
                    {
                        scaledButton.AutoSize = true;
                        scaledButton.Margin = new Padding(0, 1, 0, 2);
                        scaledButton.Padding = Padding.Empty;
                    }
                }
            }
        }
        finally
        {
            this.inDropDownOpening = false;
        }
    }

    /// <summary>
    /// Runs once the native handle exists, which AttachMainWindow takes, then applies the control
    /// theme.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);

        WindowManager.AttachMainWindow(this.Handle);
        ThemeManager.ApplyControlTheme(this);
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        ApplyStatusImageScaling();
    }

    /// <summary>
    /// Sizing runs before the base raises Shown, so the toolbar is sized before MainForm_Shown
    /// opens the command-line files.
    /// </summary>
    protected override void OnShown(EventArgs e)
    {
        ApplyStatusImageScaling();
        base.OnShown(e);
    }

    protected void OnDpiChanged(DpiChangedEventArgs e)
    {
        base.OnDpiChanged(e);
        ApplyStatusImageScaling();
    }

    #endregion

    #region Help Menu Methods

    /// <summary>
    /// Shows the help text in a 620 by 640 message dialog.
    /// </summary>
    private void MenuHelpContents_Execute()
    {
        MessageDialog.ShowMessage(this, LocalizedStrings.HelpTitle(), LocalizedStrings.HelpText(), 620, 640);
    }

    private void MenuHelpAbout_Execute()
    {
        using (AboutDialog helpForm = new AboutDialog())
        {
            helpForm.ShowDialog(this);
        }
    }

    #endregion

    #region Tabs in the UI

    /// <summary>
    /// Switching tabs refreshes the commands, title and status bar for the new active panel.
    /// </summary>
    private void TabControl_SelectedIndexChanged(object sender, EventArgs e)
    {
        UpdateUserInterface();
    }

    /// <summary>
    /// MouseUp handler for the tab control to close tabs or display the context menu based on mouse position
    /// </summary>
    /// <param name="sender">The object that sent the pointer request.</param>
    /// <param name="e">A MouseEventArgs that contains the event data.</param>
    private void TabControl_MouseUp(object sender, MouseEventArgs e)
    {
        TabPage tabUnderMouse = null;
        // Hit-tests each tab header with GetTabRect; clicks outside every header do nothing.
        for (int i = 0; i < tabResources.TabCount; i++)
        {
            if (tabResources.GetTabRect(i).Contains(e.Location))
            {
                tabUnderMouse = tabResources.TabPages[i];
                break;
            }
        }

        if (tabUnderMouse == null)
            return;

        if (e.Button == MouseButtons.Middle)
        {
            CloseTab(tabUnderMouse);
        }
        else if (e.Button == MouseButtons.Right)
        {
            // Stored for the context menu handlers, which act on this tab rather than on the
            // selected one.
            this.tabUnderMenu = tabUnderMouse;
            this.cmsTabItem.Show(this.tabResources, e.Location);
        }
    }

    #endregion

    #region Control Events

    // load from settings for user convenience: window location, size and maximize
    private void LoadWindowPosition()
    {
        // A zero or negative saved width or height means no bounds were saved, and the designer's
        // centered start stays.
        if (settings.WindowWidth > 0 && settings.WindowHeight > 0)
        {
            Rectangle savedBounds = new Rectangle(settings.WindowX, settings.WindowY, settings.WindowWidth, settings.WindowHeight);
            // Saved bounds are used only if they overlap some screen's working area, so a window
            // saved on a display that is gone opens centered. The maximized flag applies either
            // way.
            if (Screen.AllScreens.Any(screen => screen.WorkingArea.IntersectsWith(savedBounds)))
            {
                StartPosition = FormStartPosition.Manual;
                Bounds = savedBounds;
            }

            if (settings.WindowMaximized)
                WindowState = FormWindowState.Maximized;
        }
    }

    // Before the user closes the form, let them save file changes for each tab
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Any cancelled prompt cancels the whole close, and the remaining tabs are not asked.
        foreach (TabPage tab in tabResources.TabPages)
        {
            if (!AskSaveTab(tab))
            {
                e.Cancel = true;
                return;
            }
        }

        // The timer stops only once the close can no longer be cancelled here.
        timerUserInterface.Stop();

        // Save the window position
        Rectangle position = (WindowState == FormWindowState.Normal) ? this.Bounds : RestoreBounds;
        // RestoreBounds is used when the window is maximized or minimized, so the normal size and
        // position are saved rather than the maximized ones.
        settings.WindowX = position.X;
        settings.WindowY = position.Y;
        settings.WindowWidth = position.Width;
        settings.WindowHeight = position.Height;
        settings.WindowMaximized = (WindowState == FormWindowState.Maximized);
        settings.Save();
        base.OnFormClosing(e);
    }

    /// <summary>
    /// Accepts a drop of file paths as a copy when any dropped path exists as a file or folder, or
    /// when a document is open to add files to. Anything else shows the no-drop cursor.
    /// </summary>
    private void OnFormDragEnter(object sender, DragEventArgs e)
    {
        string[] paths = e.Data.GetData(DataFormats.FileDrop) as string[];
        if (paths == null || paths.Length == 0)
            e.Effect = DragDropEffects.None;
        else
            e.Effect = paths.Any(path => File.Exists(path) || Directory.Exists(path)) || ActiveResource != null ? DragDropEffects.Copy : DragDropEffects.None;
    }

    /// <summary>
    /// The drop point is in screen coordinates; the work is posted with BeginInvoke so the drop
    /// event returns before any file is opened.
    /// </summary>
    private void OnFormDragDrop(object sender, DragEventArgs e)
    {
        string[] paths = e.Data.GetData(DataFormats.FileDrop) as string[];
        if (paths == null)
            return;

        Point dropPoint = new Point(e.X, e.Y);
        this.BeginInvoke(new Action(() => HandleShellDropPaths(paths, dropPoint)));
    }

    /// <summary>
    /// Splits dropped paths into documents to open and files to add. Every path that
    /// FileSearch.EnumerateStrings yields for the dropped paths, with duplicates removed
    /// case-insensitively, is opened. The remaining dropped paths that are existing files go to the
    /// active panel. A single such file dropped over a viewer that can show its type goes to
    /// FindInEditor instead of being added.
    /// </summary>
    private void HandleShellDropPaths(string[] paths, Point dropPointInScreen)
    {
        string[] directoryPaths = paths.SelectMany(FileSearch.EnumerateStrings).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        OpenFile(directoryPaths);

        string[] filePaths = paths.Except(directoryPaths).Where(File.Exists).ToArray();
        ResourceTreePanel content = ActiveResource;
        if (filePaths.Length == 0 || content == null)
            return;

        ResourceViewer viewer = content.GetEditor();
        // The viewer's client rectangle is converted to screen coordinates so it can be compared
        // with the drop point.
        bool dropOverCanvas = viewer.RectangleToScreen(viewer.ClientRectangle).Contains(dropPointInScreen);
        if (filePaths.Length == 1 && dropOverCanvas && viewer.CanViewType(filePaths[0]))
        {
            viewer.FindInEditor(filePaths[0]);
            return;
        }

        content.AddFiles(filePaths, null);
    }

    /// <summary>
    /// Disposes the designer components, including the image list.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();

        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates the designer-built controls and their initial layout; names and default captions
    /// come from the string table, and the constructor later replaces the captions with localized
    /// ones. The fill-docked tab control is added first, so it docks into the space left after the
    /// menu, toolbar and status strip.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new Container();
        ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
        this.menuStrip = new MenuStrip();
        this.menuFile = new ToolStripMenuItem();
        this.menuEdit = new ToolStripMenuItem();
        this.menuView = new ToolStripMenuItem();
        this.menuResource = new ToolStripMenuItem();
        this.menuHelp = new ToolStripMenuItem();
        this.toolStrip = new ToolStrip();
        this.statusBar = new StatusStrip();
        this.tabResources = new ClosableTabControl();
        this.imageList = new ImageList(this.components);
        this.openFileDialog = new OpenFileDialog();
        this.saveFileDialog = new SaveFileDialog();
        this.fontDialog = new FontDialog();
        this.folderBrowser = new FolderBrowserDialog();
        this.menuStrip.SuspendLayout();
        this.SuspendLayout();
        //
        // menuStrip
        //
        this.menuStrip.Items.AddRange(new ToolStripItem[] { this.menuFile, this.menuEdit, this.menuView, this.menuResource, this.menuHelp });
        this.menuStrip.Location = new Point(0, 0);
        this.menuStrip.Name = StringTable.Get(2070971866);
        this.menuStrip.Size = new Size(984, 24);
        this.menuStrip.TabIndex = 0;
        //
        // menuFile
        //
        this.menuFile.Name = StringTable.Get(2070971849);
        this.menuFile.Size = new Size(37, 20);
        this.menuFile.Text = StringTable.Get(2070971896);
        //
        // menuEdit
        //
        this.menuEdit.Name = StringTable.Get(2070971884);
        this.menuEdit.Size = new Size(39, 20);
        this.menuEdit.Text = StringTable.Get(2070971667);
        //
        // menuView
        //
        this.menuView.Name = StringTable.Get(2070971655);
        this.menuView.Size = new Size(44, 20);
        this.menuView.Text = StringTable.Get(2070971702);
        //
        // menuResource
        //
        this.menuResource.Name = StringTable.Get(2070971706);
        this.menuResource.Size = new Size(54, 20);
        this.menuResource.Text = StringTable.Get(2070971691);
        //
        // menuHelp
        //
        this.menuHelp.Name = StringTable.Get(2070971737);
        this.menuHelp.Size = new Size(44, 20);
        this.menuHelp.Text = StringTable.Get(2070971720);
        //
        // toolStrip
        //
        this.toolStrip.GripStyle = ToolStripGripStyle.Hidden;
        this.toolStrip.Location = new Point(0, 24);
        this.toolStrip.Name = StringTable.Get(2070971772);
        this.toolStrip.Size = new Size(984, 25);
        this.toolStrip.TabIndex = 1;
        //
        // statusBar
        //
        this.statusBar.Location = new Point(0, 639);
        this.statusBar.Name = StringTable.Get(2070971747);
        this.statusBar.ShowItemToolTips = true;
        this.statusBar.Size = new Size(984, 22);
        this.statusBar.TabIndex = 3;
        //
        // tabResources
        //
        this.tabResources.Dock = DockStyle.Fill;
        this.tabResources.DrawMode = TabDrawMode.OwnerDrawFixed;
        this.tabResources.SetCloseButtonFilter(null);
        this.tabResources.Location = new Point(0, 49);
        this.tabResources.Name = StringTable.Get(2070972060);
        this.tabResources.Padding = new Point(28, 4);
        this.tabResources.SelectedIndex = 0;
        this.tabResources.ShowToolTips = true;
        this.tabResources.Size = new Size(984, 590);
        this.tabResources.TabIndex = 2;
        this.tabResources.SelectedIndexChanged += new EventHandler(TabControl_SelectedIndexChanged);
        this.tabResources.MouseUp += new MouseEventHandler(TabControl_MouseUp);
        //
        // imageList
        //
        this.imageList.ImageStream = (ImageListStreamer)resources.GetObject(StringTable.Get(2070972045));
        this.imageList.TransparentColor = Color.Transparent;
        this.imageList.Images.SetKeyName(0, StringTable.Get(2070972077));
        this.imageList.Images.SetKeyName(1, StringTable.Get(2070972097));
        this.imageList.Images.SetKeyName(2, StringTable.Get(2070972130));
        this.imageList.Images.SetKeyName(3, StringTable.Get(2070971923));
        this.imageList.Images.SetKeyName(4, StringTable.Get(2071057845));
        this.imageList.Images.SetKeyName(5, StringTable.Get(2070971913));
        this.imageList.Images.SetKeyName(6, StringTable.Get(2070971948));
        this.imageList.Images.SetKeyName(7, StringTable.Get(2070971995));
        this.imageList.Images.SetKeyName(8, StringTable.Get(2070972017));
        this.imageList.Images.SetKeyName(9, StringTable.Get(2070972009));
        this.imageList.Images.SetKeyName(10, StringTable.Get(2070971995));
        this.imageList.Images.SetKeyName(11, StringTable.Get(2070972295));
        this.imageList.Images.SetKeyName(12, StringTable.Get(2070972346));
        this.imageList.Images.SetKeyName(13, StringTable.Get(2070972379));
        this.imageList.Images.SetKeyName(14, StringTable.Get(2070972403));
        this.imageList.Images.SetKeyName(15, StringTable.Get(2070972398));
        this.imageList.Images.SetKeyName(16, StringTable.Get(2070972017));
        this.imageList.Images.SetKeyName(17, StringTable.Get(2070972191));
        this.imageList.Images.SetKeyName(18, StringTable.Get(2070972209));
        this.imageList.Images.SetKeyName(19, StringTable.Get(2070972192));
        this.imageList.Images.SetKeyName(20, StringTable.Get(2070972255));
        //
        // openFileDialog
        //
        this.openFileDialog.Multiselect = true;
        this.openFileDialog.Title = StringTable.Get(2070972279);
        //
        // saveFileDialog
        //
        this.saveFileDialog.Title = StringTable.Get(2070972263);
        //
        // fontDialog
        //
        this.fontDialog.FixedPitchOnly = true;
        this.fontDialog.ShowEffects = false;
        //
        // MainForm
        //
        this.AllowDrop = true;
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(984, 661);
        this.Controls.Add(this.tabResources);
        this.Controls.Add(this.statusBar);
        this.Controls.Add(this.toolStrip);
        this.Controls.Add(this.menuStrip);
        this.Icon = (Icon)resources.GetObject(StringTable.Get(2070970514));
        this.MainMenuStrip = this.menuStrip;
        this.MinimumSize = new Size(640, 400);
        this.Name = StringTable.Get(2070970499);
        this.StartPosition = FormStartPosition.CenterScreen;
        this.Text = StringTable.Get(2071064498);
        this.menuStrip.ResumeLayout(false);
        this.menuStrip.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    /// <summary>
    /// Each toolbar layout pass re-runs the sizing, and its guard flag stops the recursion.
    /// </summary>
    private void MainForm_Layout(object sender, LayoutEventArgs e)
    {
        ApplyStatusImageScaling();
    }

    private void OnLanguageChanged(object sender, EventArgs e)
    {
        Localize();
    }

    /// <summary>
    /// A theme change updates the source label's warning color and repaints the custom-drawn parts.
    /// </summary>
    private void OnThemeChanged(object sender, EventArgs e)
    {
        if (!this.IsDisposed)
        {
            statusSource.ForeColor = ThemeManager.GetWarningColor();
            quickStartPanel?.Invalidate();
            toolStrip.Invalidate();
            tabResources.Invalidate();
        }
    }

    /// <summary>
    /// Close button clicks go through CloseTab, so the save prompt applies.
    /// </summary>
    private void tabResources_CloseClicked(object sender, TabPageEventArgs e)
    {
        CloseTab(e.GetPage());
    }

    private void OnBusyChanged(object sender, EventArgs e)
    {
        UpdateBusyIndicator();
    }

    /// <summary>
    /// Periodic refresh that keeps command states current between events.
    /// </summary>
    private void TimerUserInterface_Tick(object sender, EventArgs e)
    {
        UpdateUserInterface();
    }

    /// <summary>
    /// The first argument is the program path; each remaining one is opened as a file or folder.
    /// </summary>
    private void MainForm_Shown(object sender, EventArgs e)
    {
        OpenFile(Environment.GetCommandLineArgs().Skip(1));
    }

    #endregion

    #region Command Methods

    private bool HasActiveResource()
    {
        return ActiveResource != null;
    }

    private bool HasActiveEntry()
    {
        return ActiveEntry != null;
    }

    /// <summary>
    /// Zoom and frame commands need an active viewer tab of kind 0 with a visible bitmap preview
    /// that has items.
    /// </summary>
    private bool CanZoom()
    {
        return ActiveResource != null && ActiveResource.GetEditor().GetActiveTabKind() == 0 && ActiveResource.GetEditor().GetBitmapPreview().Visible && ActiveResource.GetEditor().GetBitmapPreview().HasItems;
    }

    private void MenuTabClose_Execute()
    {
        CloseTab(tabResources.SelectedTab);
    }

    private void MenuTabCloseAll_Execute()
    {
        CloseAllResourceTabs();
    }

    private void MenuFileSave_Execute()
    {
        SaveResource(ActiveResource);
    }

    /// <summary>
    /// Save needs pending changes in a file-backed document.
    /// </summary>
    private bool MenuFileSave_EnabledHandler()
    {
        return ActiveResource != null && ActiveResource.HasPendingChanges() && ActiveResource.GetDocument().IsFileBacked();
    }

    private bool MenuFileSaveAs_EnabledHandler()
    {
        return ActiveResource != null && ActiveResource.GetDocument().IsFileBacked();
    }

    /// <summary>
    /// Save All is enabled while any file-backed document has pending changes.
    /// </summary>
    private bool MenuFileSaveAll_EnabledHandler()
    {
        return AllResources.Any(x => x.HasPendingChanges() && x.GetDocument().IsFileBacked());
    }

    /// <summary>
    /// The export runs only when the panel allows editing; otherwise the command does nothing.
    /// </summary>
    private void MenuFileExportAll_Execute()
    {
        if (ActiveResource.IsEditingAllowed())
            ExportDialogs.ExportAllToFolder(this, ActiveResource.GetDocument(), folderBrowser);
    }

    private void MenuEditCut_Execute()
    {
        PerformEdit(EditOperation.Cut);
    }

    private bool MenuEditCut_EnabledHandler()
    {
        return CanPerformEdit(EditOperation.Cut);
    }

    private void MenuEditCopy_Execute()
    {
        PerformEdit(EditOperation.Copy);
    }

    private bool MenuEditCopy_EnabledHandler()
    {
        return CanPerformEdit(EditOperation.Copy);
    }

    private void MenuEditPaste_Execute()
    {
        PerformEdit(EditOperation.Paste);
    }

    private bool MenuEditPaste_EnabledHandler()
    {
        return CanPerformEdit(EditOperation.Paste);
    }

    private void MenuEditDelete_Execute()
    {
        ActiveResource.DeleteSelection();
    }

    private bool MenuEditDelete_EnabledHandler()
    {
        return ActiveResource != null && ActiveResource.CanEditSelection();
    }

    private void MenuEditDeleteType_Execute()
    {
        ActiveResource.DeleteSelectedWithConfirm();
    }

    /// <summary>
    /// Delete Type needs a type selected in the tree.
    /// </summary>
    private bool MenuEditDeleteType_EnabledHandler()
    {
        return ActiveResource != null && ActiveResource.GetSelectedType() != null;
    }

    private void MenuEditSelectAll_Execute()
    {
        PerformEdit(EditOperation.SelectAll);
    }

    private bool MenuEditSelectAll_EnabledHandler()
    {
        return CanPerformEdit(EditOperation.SelectAll);
    }

    private void MenuEditGoTo_Execute()
    {
        ActiveResource.GetEditor().ShowGoToDialog();
    }

    private void MenuViewBack_Execute()
    {
        ActiveResource.NavigateBack();
    }

    private bool MenuViewBack_EnabledHandler()
    {
        return ActiveResource != null && ActiveResource.CanNavigateBack();
    }

    private void MenuViewForward_Execute()
    {
        ActiveResource.NavigateForward();
    }

    private bool MenuViewForward_EnabledHandler()
    {
        return ActiveResource != null && ActiveResource.CanNavigateForward();
    }

    private void MenuViewExpandAll_Execute()
    {
        ActiveResource.ExpandAllNodes();
    }

    private void MenuViewCollapseAll_Execute()
    {
        ActiveResource.CollapseAllNodes();
    }

    private void MenuViewZoomIn_Execute()
    {
        ActiveResource.GetEditor().ZoomIn();
    }

    private void MenuViewZoomOut_Execute()
    {
        ActiveResource.GetEditor().ZoomOut();
    }

    private void MenuViewNextFrame_Execute()
    {
        ActiveResource.GetEditor().NextFrame();
    }

    private void MenuViewPreviousFrame_Execute()
    {
        ActiveResource.GetEditor().PreviousFrame();
    }

    private void MenuResourceAdd_Execute()
    {
        ActiveResource.AddResourceFromFile(null, null);
    }

    private bool MenuResourceAdd_EnabledHandler()
    {
        return ActiveResource != null && ActiveResource.GetDocument().IsFileBacked();
    }

    private void MenuResourceReplace_Execute()
    {
        ActiveResource.ReplaceResource(null);
    }

    /// <summary>
    /// Replace needs a selected entry that is not locked, or a document that allows binary edits.
    /// </summary>
    private bool MenuResourceReplace_EnabledHandler()
    {
        return ActiveEntry != null && (!ActiveEntry.IsLocked2() || ActiveResource.GetDocument().AllowsBinaryEdit());
    }

    private void MenuResourceExport_Execute()
    {
        ActiveResource.ShowResourceErrors();
    }

    /// <summary>
    /// Sets the Export command's visibility, not its enabled state.
    /// </summary>
    private bool MenuResourceExport_VisibleHandler()
    {
        return ActiveEntry != null && ResourceImageHelper.HasExportOptions(ActiveEntry);
    }

    private void MenuResourcePreview_Execute()
    {
        ActiveResource.ShowResourcePreview();
    }

    private bool MenuResourcePreview_EnabledHandler()
    {
        return ActiveEntry != null && ExportDialogs.HasTextExport(ActiveEntry);
    }

    private void MenuResourceInfo_Execute()
    {
        ActiveResource.ShowResourceInfoDialog();
    }

    private void MenuResourceDetails_Execute()
    {
        ActiveResource.ShowResourceDetails();
    }

    private bool MenuResourceDetails_EnabledHandler()
    {
        // Details are also available without a selected entry when the viewer has gallery items.
        return ActiveResource != null && (ActiveResource.GetSelectedResource() != null || ActiveResource.GetEditor().HasGalleryItems());
    }

    private void MenuResourceRename_Execute()
    {
        ActiveResource.RenameResource();
    }

    private bool MenuResourceRename_EnabledHandler()
    {
        // Rename needs a selected entry that is not locked.
        return ActiveEntry != null && !ActiveEntry.IsLocked2();
    }

    private void MenuResourceEdit_Execute()
    {
        ActiveResource.OpenResourceEditor();
    }

    private bool MenuResourceRevert_EnabledHandler()
    {
        // Revert applies when the entry is changed or the viewer has unsaved edits.
        return ActiveEntry != null && (ActiveEntry.IsChanged() || ActiveResource.GetEditor().HasUnsavedChanges());
    }

    private bool MenuResourceRevertAll_EnabledHandler()
    {
        return ActiveResource != null && ActiveResource.HasPendingChanges();
    }

    /// <summary>
    /// Called from the Add by Type submenu; does nothing without an active panel.
    /// </summary>
    private void AddResourceOfType(Win32Resources.ResourceTypes type)
    {
        if (ActiveResource != null)
            ActiveResource.CreateResource(type);
    }

    /// <summary>
    /// Add by Type is enabled only for a file-backed document loaded as an executable, and the
    /// check runs when the Resource menu opens.
    /// </summary>
    private void CommandsMenuTools_DropDownOpening(object sender, EventArgs e)
    {
        this.menuResourceAddByType.Enabled = ActiveResource != null && ActiveResource.GetDocument().GetSource() == LoadFlags.Executable && ActiveResource.GetDocument().IsFileBacked();
    }

    private void MenuToolsOptions_Execute()
    {
        ShowFindDialog(null);
    }

    private void ToolDelete_Execute()
    {
        ActiveResource.DeleteSelection();
    }

    private bool ToolDelete_EnabledHandler()
    {
        return ActiveResource != null && ActiveResource.CanEditSelection();
    }

    /// <summary>
    /// Shows the indicator while EventSuspension reports a suspension; UpdateBusyIndicator makes
    /// sure this runs on the UI thread.
    /// </summary>
    private void ApplyBusyIndicator()
    {
        if (!this.IsDisposed && this.busyIndicatorHost != null)
            this.busyIndicatorHost.Visible = EventSuspension.IsSuspended();
    }

    #endregion

    #region Tab Context Menu Methods

    /// <summary>
    /// Closes the tab the menu was opened on, which may differ from the selected tab.
    /// </summary>
    private void CmsTab_Close(object sender, EventArgs e)
    {
        CloseTab(tabUnderMenu);
    }

    /// <summary>
    /// Closes every other tab from a copied list and stops at the first cancelled prompt.
    /// </summary>
    private void CmsTab_CloseOthers(object sender, EventArgs e)
    {
        foreach (TabPage page in tabResources.TabPages.Cast<TabPage>().Where(IsNotTabUnderMenu).ToList())
        {
            if (!CloseTab(page))
                return;
        }
    }

    private bool IsNotTabUnderMenu(TabPage page)
    {
        return page != this.tabUnderMenu;
    }

    /// <summary>
    /// Close Others is hidden when only one tab exists.
    /// </summary>
    private void CmsTabItem_Opening(object sender, CancelEventArgs e)
    {
        this.tabCloseOthersToolStripMenuItem.Visible = (tabResources.TabCount > 1);
    }

    /// <summary>
    /// Copies the tab's file path; a document without a path copies nothing.
    /// </summary>
    private void CmsTab_CopyFullPath(object sender, EventArgs e)
    {
        ResourceTreePanel resourcePage = tabUnderMenu == null ? null : (tabUnderMenu.Tag as ResourceTreePanel);
        if (resourcePage != null && !String.IsNullOrEmpty(resourcePage.GetDocument().GetFilePath()))
        {
            ClipboardImages.SetText(resourcePage.GetDocument().GetFilePath());
        }
    }

    /// <summary>
    /// Starts the process named by a string-table entry, with the file path placed inside a
    /// string-table argument; does nothing without a path.
    /// </summary>
    private void CmsTab_OpenFolderContaining(object sender, EventArgs e)
    {
        ResourceTreePanel resourcePage = tabUnderMenu == null ? null : (tabUnderMenu.Tag as ResourceTreePanel);
        if (resourcePage != null && !String.IsNullOrEmpty(resourcePage.GetDocument().GetFilePath()))
        {
            Process.Start(StringTable.Get(2070970546), StringTable.Get(2070970541) + resourcePage.GetDocument().GetFilePath() + StringTable.Get(2071040139));
        }
    }

    /// <summary>
    /// Clears and saves the list; both menus show the change the next time they open, since they
    /// are rebuilt on opening.
    /// </summary>
    private void MenuFile_RecentFiles_Clear(object sender, EventArgs e)
    {
        settings.RecentFiles.Clear();
        settings.Save();
    }

    private void OnOptionsSaved(object sender, EventArgs e)
    {
        RefreshAfterSettingsChange();
    }

    #endregion

    // The panel shown in place of the tabs while no file is open
    private sealed class WelcomePanel : Control
    {
        /// <summary>
        /// Smaller font for the hint, while the 22-point control Font holds the title; Dispose
        /// releases both.
        /// </summary>
        private readonly Font hintFont = new Font(SystemFonts.MessageBoxFont.FontFamily, 10f);

        public WelcomePanel()
        {
            // User painting with double buffering, repainted in full on resize because the layout
            // is centered on the size.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Dock = DockStyle.Fill;
            AllowDrop = true;
            BackColor = ThemeManager.GetBackgroundColor();
            Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 22f);
        }

        /// <summary>
        /// Draws a dashed frame inside a margin and stacks a logo, a title and a hint, centered
        /// inside it. The margin is the larger of 36 pixels and a fourteenth of the width on the
        /// sides, and of 36 pixels and a twelfth of the height at top and bottom. A 980 by 600
        /// panel loses 70 and 50 per side, leaving 840 by 500. Below 80 pixels in either direction
        /// only the background is drawn.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Rectangle area = ClientRectangle;
            area.Inflate(-Math.Max(36, ClientSize.Width / 14), -Math.Max(36, ClientSize.Height / 12));
            if (area.Width < 80 || area.Height < 80)
                return;

            Graphics graphics = e.Graphics;
            // The background follows the current theme on each paint, since the constructor set it
            // only once.
            if (BackColor != ThemeManager.GetBackgroundColor())
                BackColor = ThemeManager.GetBackgroundColor();

            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (Pen pen = new Pen(ThemeManager.GetBorderColor(), 2f))
            {
                pen.DashStyle = DashStyle.Dash;
                graphics.DrawRectangle(pen, area);
            }

            string hint = LocalizedStrings.WelcomeHint() ?? String.Empty;
            TextFormatFlags titleFlags = TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter;
            TextFormatFlags hintFlags = TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak;
            // Text width is the frame less 24 pixels per side, but at least 40.
            int textWidth = Math.Max(40, area.Width - 48);
            Size titleSize = TextRenderer.MeasureText(graphics, LocalizedStrings.WelcomeTitle(), Font, new Size(textWidth, int.MaxValue), titleFlags);
            Size hintSize = TextRenderer.MeasureText(graphics, hint, hintFont, new Size(textWidth, int.MaxValue), hintFlags);

            int logoSize = 128;
            int logoGap = 18;
            int textGap = 16;
            // If the stack is taller than the frame, the logo shrinks by the excess, down to 64
            // pixels. With a frame height of 250, a title of 40 and a hint of 60, 128+18+40+16+60
            // = 262, so the logo becomes 116 and the stack fits exactly; the text never shrinks.
            int totalHeight = logoSize + logoGap + titleSize.Height + textGap + hintSize.Height;
            if (totalHeight > area.Height)
            {
                logoSize = Math.Max(64, logoSize - (totalHeight - area.Height));
                totalHeight = logoSize + logoGap + titleSize.Height + textGap + hintSize.Height;
            }

            // Centered vertically, or aligned to the top when the stack still overflows.
            int top = area.Top + Math.Max(0, (area.Height - totalHeight) / 2);
            int left = area.Left + (area.Width - logoSize) / 2;
            DrawLogo(graphics, new Rectangle(left, top, logoSize, logoSize));

            Rectangle titleBounds = new Rectangle(area.Left + 24, top + logoSize + logoGap, textWidth, titleSize.Height);
            TextRenderer.DrawText(graphics, LocalizedStrings.WelcomeTitle(), Font, titleBounds, ThemeManager.GetTextColor(), titleFlags);

            Rectangle hintBounds = new Rectangle(area.Left + 24, titleBounds.Bottom + textGap, textWidth, hintSize.Height);
            TextRenderer.DrawText(graphics, hint, hintFont, hintBounds, ThemeManager.GetDisabledTextColor(), hintFlags);
        }

        /// <summary>
        /// Draws the logo bitmap with high-quality scaling, then restores the caller's
        /// interpolation and pixel offset modes. A missing bitmap draws nothing.
        /// </summary>
        private static void DrawLogo(Graphics graphics, Rectangle bounds)
        {
            Image logo = Resources2.Bitmap24;
            if (logo == null)
                return;

            InterpolationMode interpolationMode = graphics.InterpolationMode;
            PixelOffsetMode pixelOffsetMode = graphics.PixelOffsetMode;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            graphics.DrawImage(logo, bounds);
            graphics.InterpolationMode = interpolationMode;
            graphics.PixelOffsetMode = pixelOffsetMode;
        }

        /// <summary>
        /// Disposes both fonts the panel created.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                hintFont.Dispose();
                if (Font != null)
                    Font.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    // A command shown as menu items and toolbar buttons
    private sealed class CommandEntry
    {
        /// <summary>
        /// Form whose MenuManager_Execute runs the command when an item is clicked.
        /// </summary>
        private readonly MainForm owner;
        private string caption;
        private Image icon;
        private Action action;
        private Func<bool> enabledCheck;
        private Func<bool> checkedCheck;
        private Func<bool> visibleCheck;
        private Keys shortcutKeys;
        private string shortcutText;
        private string toolTipText;
        /// <summary>
        /// Every menu item and toolbar button created for this command; RefreshState, RefreshText,
        /// RefreshImages and DisposeItems act on all of them.
        /// </summary>
        private readonly List<ToolStripItem> items = new List<ToolStripItem>();

        /// <summary>
        /// A null enabledCheck means the command is always enabled.
        /// </summary>
        public CommandEntry(MainForm owner, string caption, Image icon, Action action, Func<bool> enabledCheck = null)
        {
            this.owner = owner;
            SetCaption(caption);
            SetIcon(icon);
            SetAction(action);
            SetEnabledCheck(enabledCheck);
        }

        public string Caption()
        {
            return caption;
        }

        private void SetCaption(string value)
        {
            caption = value;
        }

        public Image Icon()
        {
            return icon;
        }

        private void SetIcon(Image value)
        {
            icon = value;
        }

        public Action Action()
        {
            return action;
        }

        private void SetAction(Action value)
        {
            action = value;
        }

        public Func<bool> EnabledCheck()
        {
            return enabledCheck;
        }

        private void SetEnabledCheck(Func<bool> value)
        {
            enabledCheck = value;
        }

        public Func<bool> CheckedCheck()
        {
            return checkedCheck;
        }

        public void SetCheckedCheck(Func<bool> value)
        {
            checkedCheck = value;
        }

        public Func<bool> VisibleCheck()
        {
            return visibleCheck;
        }

        public void SetVisibleCheck(Func<bool> value)
        {
            visibleCheck = value;
        }

        public Keys ShortcutKeys()
        {
            return shortcutKeys;
        }

        public void SetShortcutKeys(Keys value)
        {
            shortcutKeys = value;
        }

        public string ShortcutText()
        {
            return shortcutText;
        }

        public void SetShortcutText(string value)
        {
            shortcutText = value;
        }

        public string ToolTipText()
        {
            return toolTipText;
        }

        public void SetToolTipText(string value)
        {
            toolTipText = value;
        }

        /// <summary>
        /// Key text for tooltips: the explicit display text if set, otherwise the KeysConverter
        /// text of the shortcut, or null when there is neither.
        /// </summary>
        private string GetShortcutDisplay()
        {
            if (!String.IsNullOrEmpty(ShortcutText()))
                return ShortcutText();

            if (ShortcutKeys() != Keys.None)
                return new KeysConverter().ConvertToString(ShortcutKeys());

            return null;
        }

        /// <summary>
        /// Creates a menu item with the caption, icon, shortcut and optional tooltip and registers
        /// it with this command. The display string changes only the shortcut text shown in the
        /// menu, not the key.
        /// </summary>
        public ToolStripMenuItem CreateMenuItem()
        {
            ToolStripMenuItem item = new ToolStripMenuItem(Caption(), Icon(), OnMenuItemClick);
            if (ShortcutKeys() != Keys.None)
                item.ShortcutKeys = ShortcutKeys();
            if (!String.IsNullOrEmpty(ShortcutText()))
                item.ShortcutKeyDisplayString = ShortcutText();
            if (ToolTipText() != null)
                item.ToolTipText = ToolTipText();

            items.Add(item);
            return item;
        }

        /// <summary>
        /// Creates an image-only toolbar button and registers it. The tooltip is the tooltip text,
        /// or else the caption without the marker and trailing dots, followed by the shortcut text
        /// between string-table fragments when there is one. Magenta pixels in the image are drawn
        /// transparent.
        /// </summary>
        public ToolStripButton CreateToolButton()
        {
            string toolTip = (ToolTipText() ?? Caption().Replace(StringTable.Get(2071037144), String.Empty).TrimEnd('.'))
                + (GetShortcutDisplay() == null ? String.Empty : StringTable.Get(2071063641) + GetShortcutDisplay() + StringTable.Get(2071045254));
            ToolStripButton button = new LargeIconButton(Caption().Replace(StringTable.Get(2071037144), String.Empty), GetToolbarImage(), OnToolButtonClick)
            {
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                ToolTipText = toolTip,
                ImageScaling = ToolStripItemImageScaling.None,
                ImageTransparentColor = Color.Magenta
            };

            items.Add(button);
            return button;
        }

        /// <summary>
        /// Sets each button's image from the icon cache for the current large-icon setting. A
        /// button is marked large when its image is wider than 16 pixels: a 24-pixel image turns
        /// large mode on and a 16-pixel one turns it off. Menu items keep their icons.
        /// </summary>
        public void RefreshImages()
        {
            Image image = GetToolbarImage();
            foreach (ToolStripItem item in items)
            {
                LargeIconButton button = item as LargeIconButton;
                if (button == null)
                    continue;

                if (button.Image != image)
                    button.Image = image;
                button.ImageScaling = ToolStripItemImageScaling.None;
                button.SetUseLargeIcon(image != null && image.Width > 16);
            }
        }

        private Image GetToolbarImage()
        {
            return IconCache.GetCachedImage(Icon(), AppSettings.Current.LargeToolbarIcons);
        }

        /// <summary>
        /// Removes every item from its owner, disposes it and then forgets them all. Menu shortcuts
        /// are cleared first, so disposed items no longer hold key combinations that replacement
        /// entries reuse.
        /// </summary>
        public void DisposeItems()
        {
            foreach (ToolStripItem item in items.ToArray())
            {
                ToolStripMenuItem menuItem = item as ToolStripMenuItem;
                if (menuItem != null)
                    menuItem.ShortcutKeys = Keys.None;

                if (item.Owner != null)
                    item.Owner.Items.Remove(item);

                item.Dispose();
            }
            items.Clear();
        }

        /// <summary>
        /// Translates the stored caption and tooltip in place through LocalizationHelper.Translate,
        /// then rewrites every item. Menu items take the caption; buttons take the caption without
        /// the marker and trailing dots, plus a tooltip built as in CreateToolButton.
        /// </summary>
        public void RefreshText()
        {
            SetCaption(LocalizationHelper.Translate(Caption()));
            if (ToolTipText() != null)
                SetToolTipText(LocalizationHelper.Translate(ToolTipText()));

            string buttonText = Caption().Replace(StringTable.Get(2071037144), String.Empty).TrimEnd('.');
            string toolTip = (ToolTipText() ?? buttonText)
                + (GetShortcutDisplay() == null ? String.Empty : StringTable.Get(2071063641) + GetShortcutDisplay() + StringTable.Get(2071045254));

            foreach (ToolStripItem item in items)
            {
                ToolStripMenuItem menuItem = item as ToolStripMenuItem;
                if (menuItem != null)
                {
                    menuItem.Text = Caption();
                    if (ToolTipText() != null)
                        menuItem.ToolTipText = ToolTipText();
                }

                ToolStripButton button = item as ToolStripButton;
                if (button != null)
                {
                    button.Text = buttonText;
                    button.ToolTipText = toolTip;
                }
            }
        }

        /// <summary>
        /// Evaluates each check once and applies the results to every item, writing only values
        /// that changed. A null enabled check means enabled, and a null checked or visible check
        /// leaves that property alone. Visibility applies to menu items only, through Available, so
        /// hidden items also take no space.
        /// </summary>
        public void RefreshState()
        {
            bool enabled = EnabledCheck() == null || EnabledCheck()();
            bool isChecked = CheckedCheck() != null && CheckedCheck()();
            bool visible = VisibleCheck() == null || VisibleCheck()();

            foreach (ToolStripItem item in items)
            {
                if (item.Enabled != enabled)
                    item.Enabled = enabled;

                ToolStripMenuItem menuItem = item as ToolStripMenuItem;
                if (menuItem != null && VisibleCheck() != null && menuItem.Available != visible)
                    menuItem.Available = visible;
                if (menuItem != null && CheckedCheck() != null && menuItem.Checked != isChecked)
                    menuItem.Checked = isChecked;

                ToolStripButton button = item as ToolStripButton;
                if (button != null && CheckedCheck() != null && button.Checked != isChecked)
                    button.Checked = isChecked;
            }
        }

        /// <summary>
        /// Menu clicks, including those from shortcuts, go through the owner so the enabled recheck
        /// and error handling apply.
        /// </summary>
        private void OnMenuItemClick(object sender, EventArgs e)
        {
            owner.MenuManager_Execute(this);
        }

        private void OnToolButtonClick(object sender, EventArgs e)
        {
            owner.MenuManager_Execute(this);
        }
    }

    // A toolbar button that can show a large icon with its own padding
    private sealed class LargeIconButton : ToolStripButton
    {
        /// <summary>
        /// Set by CommandEntry.RefreshImages when the image is wider than 16 pixels.
        /// </summary>
        private bool useLargeIcon;

        public LargeIconButton(string text, Image image, EventHandler onClick) : base(text, image, onClick)
        {
        }

        public bool UseLargeIcon()
        {
            return useLargeIcon;
        }

        public void SetUseLargeIcon(bool value)
        {
            useLargeIcon = value;
        }

        /// <summary>
        /// In large mode the preferred size is the image plus 4 pixels per side, matching the
        /// padding ApplyStatusImageScaling sets.
        /// </summary>
        public override Size GetPreferredSize(Size constrainingSize)
        {
            if (UseLargeIcon() && this.Image != null)
            {
                int padding = 4;
                return new Size(this.Image.Width + padding * 2, this.Image.Height + padding * 2);
            }
            return base.GetPreferredSize(constrainingSize);
        }

        /// <summary>
        /// Large mode paints the button itself. A pressed or checked button gets the pressed color
        /// and a hovered one the hover color; then the image is drawn unscaled at 4,4, in its
        /// disabled form when the button is disabled. Other buttons use the default painting.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!UseLargeIcon() || this.Image == null)
            {
                base.OnPaint(e);
                return;
            }

            if (this.Selected || this.Pressed || Checked)
            {
                using (Brush brush = new SolidBrush(this.Pressed || Checked ? ThemeManager.GetPressedColor() : ThemeManager.GetHoverColor()))
                {
                    e.Graphics.FillRectangle(brush, new Rectangle(0, 0, this.Width, this.Height));
                }
            }

            int x = 4;
            int y = 4;
            if (this.Enabled)
            {
                e.Graphics.DrawImageUnscaled(this.Image, x, y);
                return;
            }

            ControlPaint.DrawImageDisabled(e.Graphics, this.Image, x, y, Color.Transparent);
        }
    }
}
