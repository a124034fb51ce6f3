/*
 * Builds a settings dialog that edits a cloned copy of AppSettings.Current, spread over seven
 * section panels that are docked in contentPanel and chosen from a tree on the left. LoadValues
 * pushes the copy into the controls while the updating flag is set, so the change handlers ignore
 * those programmatic changes. Each handler writes one value back into the copy and enables Apply
 * through MarkDirty. ApplySettings copies the working copy into the shared settings, saves them,
 * reapplies language and theme, and then raises the handlers registered through AddSavedHandler. A
 * culture change reruns ApplyTexts, which relabels every control, rebuilds the tree and reloads
 * the values; small nested classes carry the state captured by delegates for swatches, thread
 * labels and the inline mode editor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Resource_Cracker.Services;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public sealed partial class OptionsDialog : Form
{
    /// <summary>
    /// Working copy that every handler edits. Only ApplySettings copies it into
    /// AppSettings.Current, so closing through Cancel discards the edits. ResetSettings replaces
    /// the whole object.
    /// </summary>
    private AppSettings settings;
    /// <summary>
    /// Set by the clear-recent button. The recent list is only emptied inside ApplySettings, so
    /// cancelling the dialog keeps the list; ResetSettings clears the flag.
    /// </summary>
    private bool clearRecentPending;
    /// <summary>
    /// While true, every change handler returns early, so filling or refilling controls neither
    /// writes back into settings nor enables Apply.
    /// </summary>
    private bool updating;
    /// <summary>
    /// Guards WireEvents so each handler is attached once, even if WireEvents were called again.
    /// </summary>
    private bool eventsWired;
    /// <summary>
    /// Combo box currently overlaid on the editor tab list, or null. BeginModeEdit and EndModeEdit
    /// keep at most one such editor alive.
    /// </summary>
    private ComboBox modeEditor;

    /// <summary>
    /// Hex bytes-per-line choices. OnBytesPerLineChanged indexes this array with the combo's
    /// SelectedIndex, so the combo must be filled from it in the same order.
    /// </summary>
    private static readonly int[] bytesPerLineOptions = new int[]
    {
        8,
        16,
        24,
        32
    };

    /// <summary>
    /// Group size choices. FormatGroupSize gives 0 a label of its own and 1 a singular form; the
    /// others are formatted with their number.
    /// </summary>
    private static readonly int[] groupSizeOptions = new int[]
    {
        0,
        1,
        2,
        4,
        8
    };

    /// <summary>
    /// Zoom choices. FormatZoom shows 0 with a fixed label and the other values through a format
    /// string that receives the number.
    /// </summary>
    private static readonly int[] zoomOptions = new int[]
    {
        0,
        100,
        200,
        400,
        800,
        1600,
        3200
    };

    /// <summary>
    /// Export format values, stored unchanged in settings.ImageExportFormat and also shown
    /// unchanged as combo labels through DelegateCache.Format(string).
    /// </summary>
    private static readonly string[] exportFormats = new string[6]
    {
        StringTable.epw(2071050312),
        StringTable.epw(2071061250),
        StringTable.epw(2071061335),
        StringTable.epw(2071061304),
        StringTable.epw(2071061338),
        StringTable.epw(2071061361)
    };

    /// <summary>
    /// Preview fit values, where index equals value. FormatFitMode labels 1 and 2, and any other
    /// value gets the label used for 0.
    /// </summary>
    private static readonly int[] fitModes = new int[3] { 0, 1, 2 };

    /// <summary>
    /// Rebuilt on each LoadValues as 0 followed by 1 through ProcessorCount. OnThreadsChanged
    /// indexes it and checks the bound first, because its length depends on the machine.
    /// </summary>
    private int[] threadCounts = new int[0];

    /// <summary>
    /// Cache of drawing fonts by family name for culture names in the language list. An entry may
    /// be the form's own Font, stored as a fallback, which this dialog does not dispose.
    /// </summary>
    private readonly Dictionary<string, Font> cultureFonts = new Dictionary<string, Font>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Fonts that GetCultureFont created itself. OnDisposed disposes these, and not the cache
    /// entries that point at the form's Font.
    /// </summary>
    private readonly List<Font> ownedFonts = new List<Font>();

    /// <summary>
    /// The font each value label currently uses, set by ShowFont. The previous font is disposed
    /// when it is replaced, and the remaining ones in OnDisposed.
    /// </summary>
    private readonly Dictionary<Label, Font> labelFonts = new Dictionary<Label, Font>();

    /// <summary>
    /// Maps section key to panel. The same keys serve as tree node tags and image keys, and
    /// ShowSection toggles visibility by them.
    /// </summary>
    private readonly Dictionary<string, Control> sections = new Dictionary<string, Control>();

    private OptionsPanel generalPanel;

    private DetailsPanel fontsPanel;

    private ResultListControl editorsPanel;

    private HexPanel hexPanel;

    private OptionsPanel2 thumbnailsPanel;

    private PixelPanel pixelPanel;

    private FormatSelectorPanel performancePanel;

    /// <summary>
    /// Multicast delegate built by AddSavedHandler and RemoveSavedHandler, invoked at the end of
    /// ApplySettings.
    /// </summary>
    private EventHandler savedHandlers;

    private System.ComponentModel.IContainer components;

    private Panel navigationPanel;

    private Panel contentPanel;

    private Label separatorLabel;

    private Label bottomLineLabel;

    private FlowLayoutPanel buttonPanel;

    internal TreeView sectionTree;

    internal Button resetButton;

    internal Button applyButton;

    internal Button cancelButton;

    internal Button okButton;

    /// <summary>
    /// The order matters. Controls must exist before Font is set, because AddSection copies Font
    /// into each panel. settings must be cloned before ApplyTexts runs LoadValues. WireEvents must
    /// run before ApplyTexts, so that the tree selection made in RebuildSectionTree raises
    /// AfterSelect and shows the first panel, since every panel starts hidden.
    /// </summary>
    public OptionsDialog()
    {
        InitializeComponent();
        Font = SystemFonts.MessageBoxFont;
        // A clone, so edits stay apart from the live settings until ApplySettings copies them
        // back.
        settings = AppSettings.Current.Clone();
        sectionTree.ImageList = CreateSectionImages();
        // Fonts and the image list are released on Disposed, which is raised while the form is
        // being disposed.
        Disposed += new EventHandler(OnDisposed);
        // Subscribed for the dialog's lifetime and removed again in OnDisposed, so the shared
        // helper does not keep calling into a dead form.
        LocalizationHelper.AddCultureChangedHandler(new EventHandler(OnCultureChanged));
        generalPanel = AddSection(StringTable.epw(2071031867), new OptionsPanel());
        fontsPanel = AddSection(StringTable.epw(2071031849), new DetailsPanel());
        editorsPanel = AddSection(StringTable.epw(2071031901), new ResultListControl());
        hexPanel = AddSection(StringTable.epw(2071031875), new HexPanel());
        thumbnailsPanel = AddSection(StringTable.epw(2071031925), new OptionsPanel2());
        pixelPanel = AddSection(StringTable.epw(2071055486), new PixelPanel());
        performancePanel = AddSection(StringTable.epw(2071031931), new FormatSelectorPanel());
        WireEvents();
        ApplyTexts();
    }

    /// <summary>
    /// Docks the panel to fill the content area, hides it until its section is chosen, gives it the
    /// dialog font and registers it under key. The typed return lets the constructor keep a typed
    /// field. A repeated key replaces the earlier map entry but leaves the old control in
    /// contentPanel.
    /// </summary>
    private T AddSection<T>(string key, T control) where T : Control
    {
        control.Dock = DockStyle.Fill;
        control.Visible = false;
        control.Font = Font;
        contentPanel.Controls.Add(control);
        sections[key] = control;
        return control;
    }

    private void OnDisposed(object sender, EventArgs e)
    {
        // A new delegate with the same target and method compares equal to the one added in the
        // constructor, so this removes that subscription.
        LocalizationHelper.RemoveCultureChangedHandler(new EventHandler(OnCultureChanged));
        // The image list was created by this dialog in CreateSectionImages, so it is disposed here
        // and detached from the tree.
        if (sectionTree.ImageList != null)
        {
            sectionTree.ImageList.Dispose();
            sectionTree.ImageList = null;
        }
        foreach (Font item in ownedFonts)
        {
            item.Dispose();
        }
        // Only fonts that ShowFont created are in this map; null entries are skipped.
        foreach (Font value in labelFonts.Values)
        {
            if (value != null)
                value.Dispose();
        }
    }

    /// <summary>
    /// Asks for confirmation. On yes, it swaps the working copy for defaults but carries over the
    /// recent file list and window position, size and maximized state. It also drops a pending
    /// clear and reloads every control. Nothing reaches AppSettings.Current until Apply or OK.
    /// </summary>
    private void ResetSettings()
    {
        if (MessageBox.Show(this, LocalizedStrings.atf(), LocalizedStrings.ate(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
        {
            return;
        }
        // Copied into a new list so the fresh settings object does not share the old list
        // instance.
        List<string> recentFiles = new List<string>(settings.RecentFiles);
        int windowX = settings.WindowX;
        int windowY = settings.WindowY;
        int windowWidth = settings.WindowWidth;
        int windowHeight = settings.WindowHeight;
        bool windowMaximized = settings.WindowMaximized;
        settings = new AppSettings();
        settings.RecentFiles = recentFiles;
        settings.WindowX = windowX;
        settings.WindowY = windowY;
        settings.WindowWidth = windowWidth;
        settings.WindowHeight = windowHeight;
        settings.WindowMaximized = windowMaximized;
        clearRecentPending = false;
        LoadValues();
        // Enabled directly so the restored defaults can be saved; LoadValues itself never marks
        // the dialog dirty.
        applyButton.Enabled = true;
    }

    /// <summary>
    /// Returns the working copy itself and not a copy, so a caller's changes affect what the dialog
    /// later applies.
    /// </summary>
    public AppSettings GetSettings()
    {
        return settings;
    }

    /// <summary>
    /// Lock-free add. It builds a combined delegate from the value it last read and swaps it in
    /// only if the field still holds that value; otherwise it retries with the newer value. No
    /// concurrent add or remove is lost.
    /// </summary>
    public void AddSavedHandler(EventHandler handler)
    {
        EventHandler current = savedHandlers;
        while (true)
        {
            EventHandler original = current;
            EventHandler value = (EventHandler)Delegate.Combine(original, handler);
            EventHandler previous = System.Threading.Interlocked.CompareExchange(ref savedHandlers, value, original);
            if (previous == original)
            {
                break;
            }
            current = previous;
        }
    }

    /// <summary>
    /// Same retry loop as AddSavedHandler using Delegate.Remove. Removing a handler that is not
    /// present leaves the list unchanged, and removing the last one leaves null.
    /// </summary>
    public void RemoveSavedHandler(EventHandler handler)
    {
        EventHandler current = savedHandlers;
        while (true)
        {
            EventHandler original = current;
            EventHandler value = (EventHandler)Delegate.Remove(original, handler);
            EventHandler previous = System.Threading.Interlocked.CompareExchange(ref savedHandlers, value, original);
            if (previous == original)
            {
                break;
            }
            current = previous;
        }
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        // Theme colours are applied once the window handle exists, and again on every handle
        // recreation.
        ThemeManager.ApplyControlTheme(this);
    }

    /// <summary>
    /// Searches only the top-level nodes for a Tag equal to key; an unknown key leaves the
    /// selection as it was. Setting SelectedNode raises AfterSelect, which shows the matching
    /// panel.
    /// </summary>
    public void SelectSection(string key)
    {
        SectionFilter sectionFilter = new SectionFilter();
        sectionFilter.sectionKey = key;
        TreeNode treeNode = Enumerable.FirstOrDefault(Enumerable.Cast<TreeNode>(sectionTree.Nodes), new Func<TreeNode, bool>(sectionFilter.Matches));
        if (treeNode != null)
        {
            sectionTree.SelectedNode = treeNode;
        }
    }

    /// <summary>
    /// The pending clear is applied to the working copy first, so CopyFrom carries the empty list.
    /// The copy is then trimmed and saved, language and theme are applied live, Apply is disabled,
    /// and the listeners run last so they see the saved state. The working copy stays in use for
    /// further edits.
    /// </summary>
    public void ApplySettings()
    {
        if (clearRecentPending)
        {
            settings.RecentFiles.Clear();
            clearRecentPending = false;
        }
        AppSettings.Current.CopyFrom(settings);
        AppSettings.Current.TrimRecentFiles();
        AppSettings.Current.Save();
        LocalizationHelper.SetLanguage(settings.Language);
        ThemeManager.ReapplyTheme();
        applyButton.Enabled = false;
        savedHandlers?.Invoke(this, EventArgs.Empty);
    }

    private void OnCultureChanged(object sender, EventArgs e)
    {
        // Skipped once disposed, in case the culture event fires after the form has gone.
        if (!IsDisposed)
        {
            ApplyTexts();
        }
    }

    /// <summary>
    /// Ignored while controls are being filled, so loading values never enables Apply.
    /// </summary>
    private void MarkDirty()
    {
        if (!updating)
        {
            applyButton.Enabled = true;
        }
    }

    /// <summary>
    /// Relabels every control from the current culture's strings. The tree is then rebuilt and the
    /// values reloaded, because tree captions and many combo item labels are localized text.
    /// </summary>
    private void ApplyTexts()
    {
        Text = LocalizedStrings.atc();
        okButton.Text = LocalizedStrings.avq();
        cancelButton.Text = LocalizedStrings.avo();
        applyButton.Text = LocalizedStrings.atd();
        resetButton.Text = LocalizedStrings.ate();
        generalPanel.TitleLabel.Text = LocalizedStrings.atg();
        generalPanel.NameLabel.Text = LocalizedStrings.aof();
        generalPanel.DescriptionLabel.Text = LocalizedStrings.aok();
        generalPanel.ModeLabel.Text = LocalizedStrings.aog();
        generalPanel.LevelLabel.Text = LocalizedStrings.atx();
        generalPanel.FirstOptionCheckBox.Text = LocalizedStrings.att();
        generalPanel.SecondOptionCheckBox.Text = LocalizedStrings.atu();
        generalPanel.ThirdOptionCheckBox.Text = LocalizedStrings.atv();
        generalPanel.NoteLabel.Text = LocalizedStrings.atw();
        generalPanel.FourthOptionCheckBox.Text = LocalizedStrings.aua();
        generalPanel.CountLabel.Text = LocalizedStrings.aub();
        // Refilling the theme combo raises SelectedIndexChanged. The flag is forced on so
        // OnThemeChanged ignores that, and its previous value is restored rather than cleared, in
        // case ApplyTexts runs while a load is already in progress.
        bool wasUpdating = updating;
        updating = true;
        // Keeps the index shown before refilling. If it is out of range for the new list, the
        // choice FillThemes made from settings.Theme stays.
        int selectedIndex = generalPanel.ModeComboBox.SelectedIndex;
        FillThemes();
        if (selectedIndex >= 0 && selectedIndex < generalPanel.ModeComboBox.Items.Count)
        {
            generalPanel.ModeComboBox.SelectedIndex = selectedIndex;
        }
        updating = wasUpdating;
        fontsPanel.TitleLabel.Text = LocalizedStrings.ath();
        fontsPanel.HintLabel.Text = LocalizedStrings.aue();
        fontsPanel.SecondCaptionLabel.Text = LocalizedStrings.auf();
        fontsPanel.ThirdCaptionLabel.Text = LocalizedStrings.aug();
        fontsPanel.NoteLabel.Text = LocalizedStrings.auj();
        fontsPanel.FirstBrowseButton.Text = LocalizedStrings.aui();
        fontsPanel.SecondBrowseButton.Text = LocalizedStrings.aui();
        fontsPanel.ThirdBrowseButton.Text = LocalizedStrings.aui();
        editorsPanel.titleLabel.Text = LocalizedStrings.ati();
        editorsPanel.footerLabel.Text = LocalizedStrings.atn();
        editorsPanel.firstColumn.Text = LocalizedStrings.atj();
        editorsPanel.secondColumn.Text = LocalizedStrings.atk();
        editorsPanel.thirdColumn.Text = LocalizedStrings.atl();
        hexPanel.titleLabel.Text = LocalizedStrings.atp();
        hexPanel.bytesPerLineLabel.Text = LocalizedStrings.auk();
        hexPanel.groupSizeLabel.Text = LocalizedStrings.aul();
        hexPanel.showChangesCheckBox.Text = LocalizedStrings.aup();
        thumbnailsPanel.titleLabel.Text = LocalizedStrings.atq();
        thumbnailsPanel.enableCheckBox.Text = LocalizedStrings.auq();
        thumbnailsPanel.modeLabel.Text = LocalizedStrings.aur();
        thumbnailsPanel.sourceLabel.Text = LocalizedStrings.aus();
        thumbnailsPanel.formatLabel.Text = LocalizedStrings.aut();
        thumbnailsPanel.qualityLabel.Text = LocalizedStrings.auu();
        thumbnailsPanel.sizeLabel.Text = LocalizedStrings.auv();
        thumbnailsPanel.noteLabel.Text = LocalizedStrings.aux();
        thumbnailsPanel.targetLabel.Text = LocalizedStrings.auy();
        thumbnailsPanel.optionLabel.Text = LocalizedStrings.auz();
        thumbnailsPanel.limitLabel.Text = LocalizedStrings.ava();
        thumbnailsPanel.hintLabel.Text = LocalizedStrings.ave();
        thumbnailsPanel.outputLabel.Text = LocalizedStrings.avf();
        pixelPanel.titleLabel.Text = LocalizedStrings.atr();
        pixelPanel.zoomLabel.Text = LocalizedStrings.avg();
        pixelPanel.showGridCheckBox.Text = LocalizedStrings.avi();
        pixelPanel.colorsLabel.Text = LocalizedStrings.avj();
        pixelPanel.resetColorsButton.Text = LocalizedStrings.avk();
        performancePanel.titleLabel.Text = LocalizedStrings.ats();
        performancePanel.formatLabel.Text = LocalizedStrings.avl();
        performancePanel.hintLabel.Text = LocalizedStrings.avn();
        // The tree must be rebuilt before LoadValues, and LoadValues runs last so every combo is
        // refilled with labels in the new language.
        RebuildSectionTree();
        LoadValues();
    }

    private void RebuildSectionTree()
    {
        // Remembers the selected section key, or the general key when nothing is selected, because
        // clearing the nodes loses the selection.
        string selectedKey = ((sectionTree.SelectedNode != null) ? ((string)sectionTree.SelectedNode.Tag) : StringTable.epw(2071031867));
        sectionTree.BeginUpdate();
        sectionTree.Nodes.Clear();
        AddSectionNode(StringTable.epw(2071031867), LocalizedStrings.atg());
        AddSectionNode(StringTable.epw(2071031849), LocalizedStrings.ath());
        AddSectionNode(StringTable.epw(2071031901), LocalizedStrings.ati());
        AddSectionNode(StringTable.epw(2071031875), LocalizedStrings.atp());
        AddSectionNode(StringTable.epw(2071031925), LocalizedStrings.atq());
        AddSectionNode(StringTable.epw(2071055486), LocalizedStrings.atr());
        AddSectionNode(StringTable.epw(2071031931), LocalizedStrings.ats());
        sectionTree.EndUpdate();
        // Restores the remembered section; the AfterSelect this raises shows its panel again.
        SelectSection(selectedKey);
    }

    /// <summary>
    /// The key is used both as Tag, read by ShowSection and SectionFilter, and as image key,
    /// matching the keys in CreateSectionImages.
    /// </summary>
    private void AddSectionNode(string key, string caption)
    {
        sectionTree.Nodes.Add(new TreeNode(caption)
        {
            Tag = key,
            ImageKey = key,
            SelectedImageKey = key
        });
    }

    /// <summary>
    /// Builds 16 by 16, 32-bit icons keyed by the seven section keys. The list is assigned to the
    /// tree in the constructor and disposed in OnDisposed.
    /// </summary>
    private static ImageList CreateSectionImages()
    {
        return new ImageList
        {
            ColorDepth = ColorDepth.Depth32Bit,
            ImageSize = new Size(16, 16),
            Images =
            {
                {
                    StringTable.epw(2071031867),
                    (Image)Resources2.Bitmap20
                },
                {
                    StringTable.epw(2071031849),
                    (Image)Resources2.Bitmap21
                },
                {
                    StringTable.epw(2071031901),
                    (Image)Resources2.Bitmap19
                },
                {
                    StringTable.epw(2071031875),
                    (Image)Resources2.Bitmap15
                },
                {
                    StringTable.epw(2071031925),
                    (Image)Resources2.Bitmap22
                },
                {
                    StringTable.epw(2071055486),
                    (Image)Resources2.Bitmap23
                },
                {
                    StringTable.epw(2071031931),
                    (Image)Resources2.Bitmap25
                }
            }
        };
    }

    /// <summary>
    /// Closes any open tab mode editor first, then shows the panel whose key equals key and hides
    /// all the others. A null key hides every panel.
    /// </summary>
    private void ShowSection(string key)
    {
        EndModeEdit();
        foreach (KeyValuePair<string, Control> item in sections)
        {
            item.Value.Visible = (item.Key == key);
        }
    }

    /// <summary>
    /// Copies every value from the working copy into the controls. updating stays true throughout
    /// so no handler writes back, and it is set false only at the end. LoadValues runs from
    /// ApplyTexts and ResetSettings.
    /// </summary>
    private void LoadValues()
    {
        ThreadCountState threadState = new ThreadCountState();
        updating = true;
        FillLanguages();
        FillThemes();
        // Index 0 holds false and index 1 true, the same mapping that OnToolbarIconsChanged reads
        // back.
        FillCombo(generalPanel.LevelComboBox, new bool[2] { false, true }, DelegateCache.boolLabelSelector ?? (DelegateCache.boolLabelSelector = new Func<bool, string>(DelegateCache.Shared.Format)), settings.LargeToolbarIcons);
        generalPanel.FirstOptionCheckBox.Checked = settings.CreateBackup;
        generalPanel.SecondOptionCheckBox.Checked = settings.ShowTreeImageSize;
        generalPanel.ThirdOptionCheckBox.Checked = settings.UseLoader;
        generalPanel.FourthOptionCheckBox.Checked = settings.TrackRecentFiles;
        // Clamps the shown value to 1 through 30, so 0 shows as 1 and 50 as 30. The stored setting
        // is not changed until the user edits the count.
        int maxRecent = Math.Max(1, Math.Min(30, settings.MaxRecentFiles));
        generalPanel.CountUpDown.Value = maxRecent;
        UpdateRecentFilesControls();
        // Each font falls back to the given family name when the stored one cannot be used. The
        // tree font falls back to the system message box font.
        ShowFont(fontsPanel.FirstValueLabel, settings.EditorFontName, settings.EditorFontSize, StringTable.epw(2071064257));
        ShowFont(fontsPanel.SecondValueLabel, settings.TreeFontName, settings.TreeFontSize, SystemFonts.MessageBoxFont.FontFamily.Name);
        ShowFont(fontsPanel.ThirdValueLabel, settings.HexFontName, settings.HexFontSize, StringTable.epw(2071064257));
        FillEditorTabs();
        FillCombo(hexPanel.bytesPerLineComboBox, bytesPerLineOptions, DelegateCache.intLabelSelector ?? (DelegateCache.intLabelSelector = new Func<int, string>(DelegateCache.Shared.Format)), settings.HexBytesPerLine);
        FillCombo(hexPanel.groupSizeComboBox, groupSizeOptions, FormatGroupSize, settings.HexGroupSize);
        hexPanel.showChangesCheckBox.Checked = settings.HexShowChanges;
        FillCombo(thumbnailsPanel.modeComboBox, ResourceThumbnailView.ThumbnailSizes, FormatTileSize, settings.IconTileSize);
        FillCombo(thumbnailsPanel.sourceComboBox, ResourceThumbnailView.ThumbnailSizes, FormatTileSize, settings.CursorTileSize);
        FillCombo(thumbnailsPanel.formatComboBox, ResourceThumbnailView.ThumbnailSizes, FormatTileSize, settings.BitmapTileSize);
        FillCombo(thumbnailsPanel.qualityComboBox, ResourceThumbnailView.ThumbnailSizes, FormatTileSize, settings.DialogTileSize);
        FillCombo(thumbnailsPanel.sizeComboBox, ResourceThumbnailView.ThumbnailSizes, FormatTileSize, settings.CatalogTileSize);
        thumbnailsPanel.enableCheckBox.Checked = settings.ShowTreeThumbnails;
        FillCombo(thumbnailsPanel.targetComboBox, fitModes, FormatFitMode, settings.BitmapPreviewFit);
        FillCombo(thumbnailsPanel.optionComboBox, fitModes, FormatFitMode, settings.IconPreviewFit);
        FillCombo(thumbnailsPanel.limitComboBox, fitModes, FormatFitMode, settings.CursorPreviewFit);
        FillCombo(thumbnailsPanel.outputComboBox, exportFormats, DelegateCache.stringLabelSelector ?? (DelegateCache.stringLabelSelector = new Func<string, string>(DelegateCache.Shared.Format)), settings.ImageExportFormat);
        FillCombo(pixelPanel.zoomComboBox, zoomOptions, FormatZoom, settings.PixelEditorZoom);
        pixelPanel.showGridCheckBox.Checked = settings.PixelEditorGrid;
        // Swatches are drawn by SwatchState from settings, so they only need a repaint to show the
        // loaded colours.
        pixelPanel.firstColorButton.Invalidate();
        pixelPanel.secondColorButton.Invalidate();
        // With 4 processors, threadCounts becomes [0, 1, 2, 3, 4]. A stored MaxThreads of 8 is
        // capped to 4 and selects index 4. A stored value matching no entry, such as -1, falls to
        // index 0 in FillCombo.
        threadState.processorCount = Environment.ProcessorCount;
        List<int> list = new List<int> { 0 };
        list.AddRange(Enumerable.Range(1, threadState.processorCount));
        threadCounts = list.ToArray();
        int selectedThreads = Math.Min(settings.MaxThreads, threadState.processorCount);
        FillCombo(performancePanel.formatComboBox, threadCounts, new Func<int, string>(threadState.FormatThreadCount), selectedThreads);
        updating = false;
    }

    /// <summary>
    /// The list is owner-drawn, so the item height is set to the font height plus 8 pixels. The
    /// items come from LocalizationHelper, with the current language passed in.
    /// </summary>
    private void FillLanguages()
    {
        generalPanel.ItemComboBox.ItemHeight = Font.Height + 8;
        generalPanel.ItemComboBox.Items.Clear();
        generalPanel.ItemComboBox.Items.AddRange(Enumerable.ToArray<object>(Enumerable.Cast<object>(LocalizationHelper.GetAvailableCultures(settings.Language))));
        int width = generalPanel.ItemComboBox.Width;
        foreach (LocalizationHelper.CultureItem item in generalPanel.ItemComboBox.Items)
        {
            // Widens the drop-down to fit the native name in its culture font, the English name in
            // the dialog font and a 48 pixel gap. For example, 120 plus 90 plus 48 gives 258, and
            // the result is capped at 560.
            width = Math.Max(width, TextRenderer.MeasureText(item.GetDisplayName(), GetCultureFont(item.GetCulture())).Width + TextRenderer.MeasureText(item.GetEnglishName(), Font).Width + 48);
        }
        generalPanel.ItemComboBox.DropDownWidth = Math.Min(560, width);
        int selectedIndex = -1;
        for (int i = 0; i < generalPanel.ItemComboBox.Items.Count; i++)
        {
            // Compared ignoring case, with a null language treated as empty. If several items
            // match, the last one wins; with no match, index 0 is chosen.
            if (string.Equals(((LocalizationHelper.CultureItem)generalPanel.ItemComboBox.Items[i]).GetCultureName(), settings.Language ?? string.Empty, StringComparison.OrdinalIgnoreCase))
            {
                selectedIndex = i;
            }
        }
        generalPanel.ItemComboBox.SelectedIndex = (selectedIndex >= 0) ? selectedIndex : 0;
    }

    /// <summary>
    /// Three fixed entries whose index equals the ThemeMode value, as OnThemeChanged casts it back.
    /// A stored theme out of range selects index 0.
    /// </summary>
    private void FillThemes()
    {
        generalPanel.ModeComboBox.Items.Clear();
        generalPanel.ModeComboBox.Items.Add(LocalizedStrings.aoh());
        generalPanel.ModeComboBox.Items.Add(LocalizedStrings.aoi());
        generalPanel.ModeComboBox.Items.Add(LocalizedStrings.aoj());
        int themeIndex = (int)settings.Theme;
        generalPanel.ModeComboBox.SelectedIndex = ((themeIndex >= 0 && themeIndex < generalPanel.ModeComboBox.Items.Count) ? themeIndex : 0);
    }

    /// <summary>
    /// Adds one label per item in order and selects the last item equal to selected by
    /// object.Equals. For example, 24 in bytesPerLineOptions selects index 2. With no match it
    /// selects index 0, and with an empty list it selects -1. Clearing and selecting raise
    /// SelectedIndexChanged, so callers set updating first.
    /// </summary>
    private static void FillCombo<T>(ComboBox box, IList<T> items, Func<T, string> label, T selected)
    {
        box.Items.Clear();
        int selectedIndex = 0;
        for (int i = 0; i < items.Count; i++)
        {
            box.Items.Add(label(items[i]));
            if (object.Equals(items[i], selected))
            {
                selectedIndex = i;
            }
        }
        box.SelectedIndex = ((box.Items.Count != 0) ? selectedIndex : (-1));
    }

    /// <summary>
    /// The localized format string receives the size as its only argument.
    /// </summary>
    private static string FormatTileSize(int size)
    {
        return string.Format(LocalizedStrings.auw(), size);
    }

    /// <summary>
    /// 0 gets a fixed label; 1 uses one format string and every other size another, each receiving
    /// the number, for example 4.
    /// </summary>
    private static string FormatGroupSize(int size)
    {
        return (size == 0) ? LocalizedStrings.aum() : string.Format((size == 1) ? LocalizedStrings.aun() : LocalizedStrings.auo(), size);
    }

    /// <summary>
    /// Labels by value: 1 and 2 have their own labels, and every other value, including 0, gets the
    /// same default label.
    /// </summary>
    private static string FormatFitMode(int mode)
    {
        switch (mode)
        {
            case 1:
                return LocalizedStrings.avc();
            case 2:
                return LocalizedStrings.avd();
            default:
                return LocalizedStrings.avb();
        }
    }

    /// <summary>
    /// 0 gets a fixed label; any other zoom is passed to a format string.
    /// </summary>
    private static string FormatZoom(int zoom)
    {
        return (zoom != 0) ? string.Format(LocalizedStrings.avh(), zoom) : LocalizedStrings.avc();
    }

    /// <summary>
    /// The button caption switches while a clear is pending. The count is editable only while
    /// tracking is on, and the clear button only while tracking, the list is not empty and no clear
    /// is pending yet.
    /// </summary>
    private void UpdateRecentFilesControls()
    {
        generalPanel.ActionButton.Text = (clearRecentPending ? LocalizedStrings.aud() : LocalizedStrings.auc());
        generalPanel.CountUpDown.Enabled = settings.TrackRecentFiles;
        generalPanel.ActionButton.Enabled = settings.TrackRecentFiles && settings.RecentFiles.Count > 0 && !clearRecentPending;
    }

    /// <summary>
    /// Creates the font from name and size with a fallback family, shows the label in that font and
    /// writes its name and point size into the caption. The old font is disposed only after the
    /// label holds the new one, so the label never keeps a disposed font.
    /// </summary>
    private void ShowFont(Label label, string fontName, float fontSize, string fallbackName)
    {
        Font font = AppSettings.CreateFont(fontName, fontSize, fallbackName);
        label.Font = font;
        label.Text = string.Format(LocalizedStrings.auh(), font.Name, font.SizeInPoints);
        if (labelFonts.TryGetValue(label, out Font value) && value != null)
        {
            value.Dispose();
        }
        labelFonts[label] = font;
    }

    /// <summary>
    /// Opens the font dialog on the label's current font, limited to fixed-pitch fonts when asked.
    /// On OK, the callback stores name and size in the working copy and the label is refreshed; the
    /// dialog is disposed in every case.
    /// </summary>
    private void ChooseFont(Label label, bool fixedPitchOnly, Action<string, float> apply, string fallbackName)
    {
        FontDialog fontDialog = new FontDialog();
        try
        {
            fontDialog.Font = label.Font ?? AppSettings.CreateFont(null, 9.75f, fallbackName);
            fontDialog.FixedPitchOnly = fixedPitchOnly;
            fontDialog.ShowEffects = false;
            fontDialog.AllowVerticalFonts = false;
            if (fontDialog.ShowDialog(this) == DialogResult.OK)
            {
                apply(fontDialog.Font.Name, fontDialog.Font.SizeInPoints);
                ShowFont(label, fontDialog.Font.Name, fontDialog.Font.SizeInPoints, fallbackName);
                MarkDirty();
            }
        }
        finally
        {
            fontDialog.Dispose();
        }
    }

    /// <summary>
    /// Captures the button and its colour index, 1 or 2, in a SwatchState whose Paint handler draws
    /// the current colour on the button face.
    /// </summary>
    private void SetupSwatch(Button button, int index)
    {
        SwatchState swatchState = new SwatchState();
        swatchState.button = button;
        swatchState.tileSize = index;
        swatchState.host = this;
        WindowRedraw.EnableControlFlag(swatchState.button);
        swatchState.button.Paint += new PaintEventHandler(swatchState.OnPaint);
    }

    /// <summary>
    /// Index 1 edits the first checker colour and any other index the second. The dialog opens on
    /// the stored colour, and Cancel changes nothing.
    /// </summary>
    private void ChooseCheckerColor(int index)
    {
        int value = (index == 1) ? settings.CheckerColor1 : settings.CheckerColor2;
        ColorDialog dialog = new ColorDialog();
        dialog.Color = Color.FromArgb(value);
        dialog.FullOpen = true;
        using (ColorDialog colorDialog = dialog)
        {
            if (colorDialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            // Alpha is forced to 255, so a colour picked with alpha 128 is stored fully opaque.
            int argb = Color.FromArgb(255, colorDialog.Color).ToArgb();
            if (index == 1)
            {
                settings.CheckerColor1 = argb;
                pixelPanel.firstColorButton.Invalidate();
            }
            else
            {
                settings.CheckerColor2 = argb;
                pixelPanel.secondColorButton.Invalidate();
            }
            MarkDirty();
        }
    }

    /// <summary>
    /// Attaches every control handler once. Each setting handler reads its control, writes the
    /// working copy and calls MarkDirty, while the button handlers open dialogs or apply settings.
    /// </summary>
    private void WireEvents()
    {
        if (!eventsWired)
        {
            eventsWired = true;
            sectionTree.AfterSelect += new TreeViewEventHandler(OnSectionSelected);
            resetButton.Click += new EventHandler(OnResetClick);
            applyButton.Click += new EventHandler(OnApplyClick);
            okButton.Click += new EventHandler(OnOkClick);
            generalPanel.ItemComboBox.DrawItem += new DrawItemEventHandler(OnLanguageDrawItem);
            generalPanel.ItemComboBox.SelectedIndexChanged += new EventHandler(OnLanguageChanged);
            generalPanel.ModeComboBox.SelectedIndexChanged += new EventHandler(OnThemeChanged);
            generalPanel.LevelComboBox.SelectedIndexChanged += new EventHandler(OnToolbarIconsChanged);
            generalPanel.FirstOptionCheckBox.CheckedChanged += new EventHandler(OnCreateBackupChanged);
            generalPanel.SecondOptionCheckBox.CheckedChanged += new EventHandler(OnShowImageSizeChanged);
            generalPanel.ThirdOptionCheckBox.CheckedChanged += new EventHandler(OnUseLoaderChanged);
            generalPanel.FourthOptionCheckBox.CheckedChanged += new EventHandler(OnTrackRecentChanged);
            generalPanel.CountUpDown.ValueChanged += new EventHandler(OnMaxRecentChanged);
            generalPanel.ActionButton.Click += new EventHandler(OnClearRecentClick);
            fontsPanel.FirstBrowseButton.Click += new EventHandler(OnEditorFontClick);
            fontsPanel.SecondBrowseButton.Click += new EventHandler(OnTreeFontClick);
            fontsPanel.ThirdBrowseButton.Click += new EventHandler(OnHexFontClick);
            editorsPanel.resultList.MouseUp += new MouseEventHandler(OnTabListMouseUp);
            editorsPanel.resultList.MouseDoubleClick += new MouseEventHandler(OnTabListDoubleClick);
            // OnTabListChanged is registered through the list's env method rather than a standard
            // event.
            editorsPanel.resultList.env(new EventHandler(OnTabListChanged));
            hexPanel.bytesPerLineComboBox.SelectedIndexChanged += new EventHandler(OnBytesPerLineChanged);
            hexPanel.groupSizeComboBox.SelectedIndexChanged += new EventHandler(OnGroupSizeChanged);
            hexPanel.showChangesCheckBox.CheckedChanged += new EventHandler(OnShowChangesChanged);
            thumbnailsPanel.enableCheckBox.CheckedChanged += new EventHandler(OnShowThumbnailsChanged);
            thumbnailsPanel.modeComboBox.SelectedIndexChanged += new EventHandler(OnIconTileSizeChanged);
            thumbnailsPanel.sourceComboBox.SelectedIndexChanged += new EventHandler(OnCursorTileSizeChanged);
            thumbnailsPanel.formatComboBox.SelectedIndexChanged += new EventHandler(OnBitmapTileSizeChanged);
            thumbnailsPanel.qualityComboBox.SelectedIndexChanged += new EventHandler(OnDialogTileSizeChanged);
            thumbnailsPanel.sizeComboBox.SelectedIndexChanged += new EventHandler(OnCatalogTileSizeChanged);
            thumbnailsPanel.targetComboBox.SelectedIndexChanged += new EventHandler(OnBitmapFitChanged);
            thumbnailsPanel.optionComboBox.SelectedIndexChanged += new EventHandler(OnIconFitChanged);
            thumbnailsPanel.limitComboBox.SelectedIndexChanged += new EventHandler(OnCursorFitChanged);
            thumbnailsPanel.outputComboBox.SelectedIndexChanged += new EventHandler(OnExportFormatChanged);
            pixelPanel.zoomComboBox.SelectedIndexChanged += new EventHandler(OnZoomChanged);
            pixelPanel.showGridCheckBox.CheckedChanged += new EventHandler(OnGridChanged);
            SetupSwatch(pixelPanel.firstColorButton, 1);
            SetupSwatch(pixelPanel.secondColorButton, 2);
            pixelPanel.firstColorButton.Click += new EventHandler(OnFirstColorClick);
            pixelPanel.secondColorButton.Click += new EventHandler(OnSecondColorClick);
            pixelPanel.resetColorsButton.Click += new EventHandler(OnResetColorsClick);
            performancePanel.formatComboBox.SelectedIndexChanged += new EventHandler(OnThreadsChanged);
        }
    }

    /// <summary>
    /// Adds one row per catalog entry: display name, type key and the effective mode label. The
    /// third column, index 2, is the one BeginModeEdit overlays, and Tag keeps the tab info it
    /// needs.
    /// </summary>
    private void FillEditorTabs()
    {
        editorsPanel.resultList.Items.Clear();
        foreach (EditorTabCatalog.EditorTabInfo item in EditorTabCatalog.GetAll())
        {
            EditorTabPreference editorTabPreference = GetEffectiveMode(item, settings);
            ListViewItem listViewItem = new ListViewItem(item.GetDisplayName());
            listViewItem.SubItems.Add(item.GetTypeKey());
            listViewItem.SubItems.Add(FormatMode(editorTabPreference));
            listViewItem.ForeColor = ThemeManager.GetTextColor();
            listViewItem.BackColor = ThemeManager.GetBackgroundColor();
            listViewItem.UseItemStyleForSubItems = true;
            listViewItem.Tag = item;
            editorsPanel.resultList.Items.Add(listViewItem);
        }
    }

    private void OnTabListMouseUp(object sender, MouseEventArgs e)
    {
        // Only a left click on the mode column, sub-item index 2, opens the editor; a double click
        // opens it from any column.
        if (e.Button == MouseButtons.Left)
        {
            ListViewHitTestInfo listViewHitTestInfo = editorsPanel.resultList.HitTest(e.Location);
            if (listViewHitTestInfo.Item != null && listViewHitTestInfo.SubItem != null && listViewHitTestInfo.Item.SubItems.IndexOf(listViewHitTestInfo.SubItem) == 2)
            {
                BeginModeEdit(listViewHitTestInfo.Item);
            }
        }
    }

    private void OnTabListDoubleClick(object sender, MouseEventArgs e)
    {
        ListViewHitTestInfo listViewHitTestInfo = editorsPanel.resultList.HitTest(e.Location);
        if (listViewHitTestInfo.Item != null)
        {
            BeginModeEdit(listViewHitTestInfo.Item);
        }
    }

    /// <summary>
    /// Reads the saved mode for the tab's type key. A nonzero mode that the tab does not list falls
    /// back to Automatic, so a stale setting shows and edits as Automatic; zero is returned as is.
    /// </summary>
    private EditorTabPreference GetEffectiveMode(EditorTabCatalog.EditorTabInfo tab, AppSettings source)
    {
        EditorTabPreference result = source.DefaultEditorMode(tab.GetTypeKey());
        if (result != 0 && Array.IndexOf(tab.GetModes(), result) < 0)
        {
            return EditorTabPreference.Automatic;
        }
        return result;
    }

    /// <summary>
    /// Preview, Text, Editor, Script and Hex have their own labels; every other value, Automatic
    /// included, gets the default label.
    /// </summary>
    private static string FormatMode(EditorTabPreference mode)
    {
        switch (mode)
        {
            case EditorTabPreference.Preview:
                return LocalizedStrings.awl();
            case EditorTabPreference.Text:
                return LocalizedStrings.awj();
            case EditorTabPreference.Editor:
                return LocalizedStrings.awm();
            case EditorTabPreference.Script:
                return LocalizedStrings.awn();
            case EditorTabPreference.Hex:
                return LocalizedStrings.awo();
            default:
                return LocalizedStrings.atm();
        }
    }

    /// <summary>
    /// Overlays a drop-down list on the row's mode cell. Any earlier editor is closed first, and
    /// rows without tab info or without three columns are ignored. Items are Automatic followed by
    /// the tab's own modes, with the effective mode preselected if present. Its events go to a
    /// TabModeEditState that remembers this row.
    /// </summary>
    private void BeginModeEdit(ListViewItem item)
    {
        ComboBox comboBox;
        TabModeEditState editState = new TabModeEditState();
        editState.owner = this;
        editState.item = item;
        EndModeEdit();
        ListView listView = editorsPanel.resultList;
        editState.tab = editState.item.Tag as EditorTabCatalog.EditorTabInfo;
        if (editState.tab == null || editState.item.SubItems.Count < 3)
        {
            return;
        }
        Rectangle bounds = editState.item.SubItems[2].Bounds;
        // A cell narrower than 40 pixels takes the column's width instead, or 130 if the list has
        // fewer than three columns.
        if (bounds.Width < 40)
        {
            bounds.Width = ((listView.Columns.Count > 2) ? listView.Columns[2].Width : 130);
        }
        // Grows the box by one pixel above and below so it covers the cell's borders.
        bounds.Inflate(0, 1);
        comboBox = new ComboBox
        {
            DropDownStyle = ComboBoxStyle.DropDownList,
            Bounds = bounds,
            Font = listView.Font,
            IntegralHeight = true
        };
        AddModeItem(comboBox, EditorTabPreference.Automatic);
        EditorTabPreference[] modes = editState.tab.GetModes();
        foreach (EditorTabPreference mode in modes)
        {
            AddModeItem(comboBox, mode);
        }
        EditorTabPreference editorTabPreference = GetEffectiveMode(editState.tab, settings);
        for (int j = 0; j < comboBox.Items.Count; j++)
        {
            if (((TabModeItem)comboBox.Items[j]).Mode == editorTabPreference)
            {
                comboBox.SelectedIndex = j;
                break;
            }
        }
        // Stored before the events are attached, so EndEdit can tell whether this combo is still
        // the current editor.
        modeEditor = comboBox;
        listView.Controls.Add(comboBox);
        comboBox.BringToFront();
        editState.modeCombo = comboBox;
        comboBox.SelectionChangeCommitted += new EventHandler(editState.OnModeCommitted);
        comboBox.DropDownClosed += new EventHandler(editState.OnModeDropDownClosed);
        comboBox.Leave += new EventHandler(editState.OnModeLeave);
        comboBox.Focus();
        // Focused and opened at once, so a single click both opens the editor and shows the
        // choices.
        comboBox.DroppedDown = true;
    }

    private static void AddModeItem(ComboBox box, EditorTabPreference mode)
    {
        // TabModeItem.ToString returns the label, which is what the combo box displays.
        box.Items.Add(new TabModeItem(mode, FormatMode(mode)));
    }

    /// <summary>
    /// The field is cleared before the combo is detached and disposed. A Leave raised by detaching
    /// queues an EndEdit that then finds a different editor value and does nothing, so the combo is
    /// not disposed twice.
    /// </summary>
    private void EndModeEdit()
    {
        ComboBox comboBox = modeEditor;
        if (comboBox != null)
        {
            modeEditor = null;
            comboBox.Parent = null;
            comboBox.Dispose();
        }
    }

    /// <summary>
    /// Cultures whose names start with either of two prefixes get a specific family; all others use
    /// the dialog font. Results are cached per family. If neither that family nor the second
    /// fallback can be created, the dialog font is cached so creation is not retried.
    /// </summary>
    private Font GetCultureFont(System.Globalization.CultureInfo culture)
    {
        string familyName = null;
        if (culture != null && culture.Name.StartsWith(StringTable.epw(2071032213), StringComparison.OrdinalIgnoreCase))
        {
            familyName = StringTable.epw(2071032222);
        }
        else if (culture != null && culture.Name.StartsWith(StringTable.epw(2071032247), StringComparison.OrdinalIgnoreCase))
        {
            familyName = StringTable.epw(2071032248);
        }
        if (familyName == null)
        {
            return Font;
        }
        if (cultureFonts.TryGetValue(familyName, out Font value))
        {
            return value;
        }
        Font font = TryCreateFont(familyName) ?? TryCreateFont(StringTable.epw(2071032233));
        if (font == null)
        {
            cultureFonts[familyName] = Font;
            return Font;
        }
        ownedFonts.Add(font);
        cultureFonts[familyName] = font;
        return font;
    }

    /// <summary>
    /// Builds a font in the dialog's size and style. When a family is missing, GDI+ may substitute
    /// another one, so a font whose family name differs is disposed and null returned. A name
    /// rejected by the Font constructor also gives null.
    /// </summary>
    private Font TryCreateFont(string familyName)
    {
        try
        {
            Font font = new Font(familyName, Font.SizeInPoints, Font.Style, GraphicsUnit.Point);
            if (!string.Equals(font.FontFamily.Name, familyName, StringComparison.OrdinalIgnoreCase))
            {
                font.Dispose();
                return null;
            }
            return font;
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    /// <summary>
    /// Draws the language list in two layouts. The edit part shows a single name with an ellipsis.
    /// A drop-down row shows the native name on the left in its culture font and the English name
    /// right-aligned in a dimmer colour. Index -1, an empty edit part, draws nothing.
    /// </summary>
    private void OnLanguageDrawItem(object sender, DrawItemEventArgs e)
    {
        if (e.Index < 0)
        {
            return;
        }
        LocalizationHelper.CultureItem cultureItem = (LocalizationHelper.CultureItem)((ComboBox)sender).Items[e.Index];
        bool selected = (e.State & DrawItemState.Selected) != 0;
        TextFormatFlags textFormatFlags;
        Brush brush;
        Pen pen;
        Color color;
        bool isEditPart = (e.State & DrawItemState.ComboBoxEdit) != 0;
        // In dark mode the background is filled with theme colours; otherwise the default
        // background is drawn.
        if (ThemeManager.IsDarkMode())
        {
            brush = new SolidBrush(selected ? ThemeManager.GetSelectionColor() : ThemeManager.GetBackgroundColor());
            try
            {
                e.Graphics.FillRectangle(brush, e.Bounds);
            }
            finally
            {
                if (brush != null)
                    ((IDisposable)brush).Dispose();
            }
        }
        else
        {
            e.DrawBackground();
        }
        color = (selected ? ThemeManager.GetSelectionTextColor() : ThemeManager.GetControlTextColor());
        Color secondaryColor = (selected ? ThemeManager.GetSelectionTextColor() : ThemeManager.GetDisabledTextColor());
        textFormatFlags = TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;
        Rectangle textBounds = e.Bounds;
        // Leaves an 8 pixel margin on each side for the text.
        textBounds.Inflate(-8, 0);
        if (isEditPart)
        {
            // The system item shows its own text in the dialog font; other items show their native
            // name in the culture's font.
            string text = (cultureItem.IsSystem() ? cultureItem.GetText() : cultureItem.GetDisplayName());
            Font font = (cultureItem.IsSystem() ? Font : GetCultureFont(cultureItem.GetCulture()));
            TextRenderer.DrawText(e.Graphics, text, font, textBounds, color, textFormatFlags | TextFormatFlags.EndEllipsis);
        }
        else
        {
            string nameText = (cultureItem.IsSystem() ? LocalizedStrings.jkw() : cultureItem.GetDisplayName());
            Font nameFont = (cultureItem.IsSystem() ? Font : GetCultureFont(cultureItem.GetCulture()));
            Size size = TextRenderer.MeasureText(e.Graphics, cultureItem.GetEnglishName(), Font, new Size(int.MaxValue, textBounds.Height), textFormatFlags);
            // With bounds 300 wide starting at 0, the text area runs from 8 to 292. An English
            // name 80 wide sits at 212, and the native name gets 212 minus 8 minus 16, so 188
            // pixels. The width never drops below 0.
            Rectangle detailBounds = new Rectangle(textBounds.Right - size.Width, textBounds.Y, size.Width, textBounds.Height);
            Rectangle nameBounds = new Rectangle(textBounds.X, textBounds.Y, Math.Max(0, detailBounds.X - textBounds.X - 16), textBounds.Height);
            TextRenderer.DrawText(e.Graphics, nameText, nameFont, nameBounds, color, textFormatFlags | TextFormatFlags.EndEllipsis);
            TextRenderer.DrawText(e.Graphics, cultureItem.GetEnglishName(), Font, detailBounds, secondaryColor, textFormatFlags | TextFormatFlags.Right);
            // The system item gets a separator line under its row.
            if (cultureItem.IsSystem())
            {
                pen = new Pen(selected ? ThemeManager.GetSelectionTextColor() : ThemeManager.GetBorderColor());
                try
                {
                    // Drawn on the row's last pixel line, inset 8 pixels at each end.
                    e.Graphics.DrawLine(pen, e.Bounds.Left + 8, e.Bounds.Bottom - 1, e.Bounds.Right - 8, e.Bounds.Bottom - 1);
                }
                finally
                {
                    if (pen != null)
                        ((IDisposable)pen).Dispose();
                }
            }
        }
        e.DrawFocusRectangle();
    }

    /// <summary>
    /// Disposes the designer container; fonts and the image list are released separately in
    /// OnDisposed through the Disposed event.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Lays out a 180 pixel navigation column with the tree and, docked at its bottom, the reset
    /// button; a 1 pixel separator; the filling content area; and a bottom bar. The bar flows right
    /// to left, so Apply is rightmost, then Cancel, then OK. Cancel closes through its DialogResult
    /// without applying. OK has none, so OnOkClick applies first and then closes. Apply starts
    /// disabled.
    /// </summary>
    private void InitializeComponent()
    {
        navigationPanel = new Panel();
        sectionTree = new TreeView();
        resetButton = new Button();
        contentPanel = new Panel();
        separatorLabel = new Label();
        bottomLineLabel = new Label();
        buttonPanel = new FlowLayoutPanel();
        applyButton = new Button();
        cancelButton = new Button();
        okButton = new Button();
        navigationPanel.SuspendLayout();
        buttonPanel.SuspendLayout();
        SuspendLayout();
        navigationPanel.Controls.Add(sectionTree);
        navigationPanel.Controls.Add(resetButton);
        navigationPanel.Dock = DockStyle.Left;
        navigationPanel.Location = new Point(0, 0);
        navigationPanel.Name = StringTable.epw(2071032263);
        navigationPanel.Size = new Size(180, 424);
        navigationPanel.TabIndex = 0;
        sectionTree.Dock = DockStyle.Fill;
        sectionTree.FullRowSelect = true;
        sectionTree.HideSelection = false;
        sectionTree.ItemHeight = 24;
        sectionTree.Location = new Point(0, 0);
        sectionTree.Name = StringTable.epw(2071032311);
        sectionTree.ShowLines = false;
        sectionTree.ShowPlusMinus = false;
        sectionTree.ShowRootLines = false;
        sectionTree.Size = new Size(180, 392);
        sectionTree.TabIndex = 0;
        resetButton.Dock = DockStyle.Bottom;
        resetButton.Location = new Point(0, 392);
        resetButton.Name = StringTable.epw(2071032288);
        resetButton.Size = new Size(180, 32);
        resetButton.TabIndex = 1;
        resetButton.Text = StringTable.epw(2071032082);
        contentPanel.Dock = DockStyle.Fill;
        contentPanel.Location = new Point(181, 0);
        contentPanel.Name = StringTable.epw(2071032070);
        contentPanel.Padding = new Padding(16, 10, 12, 4);
        contentPanel.Size = new Size(539, 424);
        contentPanel.TabIndex = 2;
        separatorLabel.BackColor = SystemColors.ControlDark;
        separatorLabel.Dock = DockStyle.Left;
        separatorLabel.Location = new Point(180, 0);
        separatorLabel.Name = StringTable.epw(2071025367);
        separatorLabel.Size = new Size(1, 424);
        separatorLabel.TabIndex = 1;
        bottomLineLabel.BorderStyle = BorderStyle.Fixed3D;
        bottomLineLabel.Dock = DockStyle.Bottom;
        bottomLineLabel.Location = new Point(0, 424);
        bottomLineLabel.Name = StringTable.epw(2071025346);
        bottomLineLabel.Size = new Size(720, 2);
        bottomLineLabel.TabIndex = 3;
        buttonPanel.Controls.Add(applyButton);
        buttonPanel.Controls.Add(cancelButton);
        buttonPanel.Controls.Add(okButton);
        buttonPanel.Dock = DockStyle.Bottom;
        buttonPanel.FlowDirection = FlowDirection.RightToLeft;
        buttonPanel.Location = new Point(0, 426);
        buttonPanel.Name = StringTable.epw(2071031391);
        buttonPanel.Padding = new Padding(8, 8, 8, 0);
        buttonPanel.Size = new Size(720, 44);
        buttonPanel.TabIndex = 4;
        applyButton.Enabled = false;
        applyButton.Location = new Point(632, 11);
        applyButton.Name = StringTable.epw(2071032117);
        applyButton.Size = new Size(75, 23);
        applyButton.TabIndex = 0;
        applyButton.Text = StringTable.epw(2071032103);
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new Point(551, 11);
        cancelButton.Name = StringTable.epw(2071032107);
        cancelButton.Size = new Size(75, 23);
        cancelButton.TabIndex = 1;
        cancelButton.Text = StringTable.epw(2071032134);
        okButton.Location = new Point(470, 11);
        okButton.Name = StringTable.epw(2071031370);
        okButton.Size = new Size(75, 23);
        okButton.TabIndex = 2;
        okButton.Text = StringTable.epw(2071060728);
        AcceptButton = okButton;
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = cancelButton;
        ClientSize = new Size(720, 470);
        Controls.Add(contentPanel);
        Controls.Add(separatorLabel);
        Controls.Add(navigationPanel);
        Controls.Add(bottomLineLabel);
        Controls.Add(buttonPanel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = StringTable.epw(2071032139);
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = StringTable.epw(2071032167);
        navigationPanel.ResumeLayout(false);
        buttonPanel.ResumeLayout(false);
        ResumeLayout(false);
    }

    private void OnSectionSelected(object sender, TreeViewEventArgs e)
    {
        // A null node hides every panel, since no section key matches.
        ShowSection((sectionTree.SelectedNode == null) ? null : ((string)sectionTree.SelectedNode.Tag));
    }

    private void OnResetClick(object sender, EventArgs e)
    {
        ResetSettings();
    }

    private void OnApplyClick(object sender, EventArgs e)
    {
        ApplySettings();
    }

    private void OnOkClick(object sender, EventArgs e)
    {
        // Settings are saved before DialogResult is set, and setting it closes the modal dialog.
        ApplySettings();
        base.DialogResult = DialogResult.OK;
    }

    private void OnLanguageChanged(object sender, EventArgs e)
    {
        if (!updating)
        {
            LocalizationHelper.CultureItem cultureItem = generalPanel.ItemComboBox.SelectedItem as LocalizationHelper.CultureItem;
            if (cultureItem != null)
            {
                // Only the culture name is stored; the language changes when ApplySettings calls
                // SetLanguage.
                settings.Language = cultureItem.GetCultureName();
                MarkDirty();
            }
        }
    }

    private void OnThemeChanged(object sender, EventArgs e)
    {
        if (!updating && generalPanel.ModeComboBox.SelectedIndex >= 0)
        {
            // The index maps straight to ThemeMode because FillThemes adds the three entries in
            // enum order.
            settings.Theme = (ThemeMode)generalPanel.ModeComboBox.SelectedIndex;
            MarkDirty();
        }
    }

    private void OnToolbarIconsChanged(object sender, EventArgs e)
    {
        if (!updating && generalPanel.LevelComboBox.SelectedIndex >= 0)
        {
            // Index 1 means large icons, matching the false, true order used in LoadValues.
            settings.LargeToolbarIcons = (generalPanel.LevelComboBox.SelectedIndex == 1);
            MarkDirty();
        }
    }

    private void OnCreateBackupChanged(object sender, EventArgs e)
    {
        if (!updating)
        {
            settings.CreateBackup = generalPanel.FirstOptionCheckBox.Checked;
            MarkDirty();
        }
    }

    private void OnShowImageSizeChanged(object sender, EventArgs e)
    {
        if (!updating)
        {
            settings.ShowTreeImageSize = generalPanel.SecondOptionCheckBox.Checked;
            MarkDirty();
        }
    }

    private void OnUseLoaderChanged(object sender, EventArgs e)
    {
        if (!updating)
        {
            settings.UseLoader = generalPanel.ThirdOptionCheckBox.Checked;
            MarkDirty();
        }
    }

    private void OnTrackRecentChanged(object sender, EventArgs e)
    {
        if (!updating)
        {
            settings.TrackRecentFiles = generalPanel.FourthOptionCheckBox.Checked;
            // Enabling or disabling tracking changes whether the count and clear button can be
            // used.
            UpdateRecentFilesControls();
            MarkDirty();
        }
    }

    private void OnMaxRecentChanged(object sender, EventArgs e)
    {
        if (!updating)
        {
            settings.MaxRecentFiles = (int)generalPanel.CountUpDown.Value;
            MarkDirty();
        }
    }

    /// <summary>
    /// Has no updating check because it reacts only to a button click. The list itself is emptied
    /// on apply; this only marks the clear as pending and greys out the button.
    /// </summary>
    private void OnClearRecentClick(object sender, EventArgs e)
    {
        clearRecentPending = true;
        UpdateRecentFilesControls();
        MarkDirty();
    }

    private void OnEditorFontClick(object sender, EventArgs e)
    {
        ChooseFont(fontsPanel.FirstValueLabel, false, SetEditorFont, StringTable.epw(2071064257));
    }

    private void SetEditorFont(string fontName, float fontSize)
    {
        settings.EditorFontName = fontName;
        settings.EditorFontSize = fontSize;
    }

    private void OnTreeFontClick(object sender, EventArgs e)
    {
        ChooseFont(fontsPanel.SecondValueLabel, false, SetTreeFont, SystemFonts.MessageBoxFont.FontFamily.Name);
    }

    private void SetTreeFont(string fontName, float fontSize)
    {
        settings.TreeFontName = fontName;
        settings.TreeFontSize = fontSize;
    }

    private void OnHexFontClick(object sender, EventArgs e)
    {
        // Only the hex font dialog is limited to fixed-pitch fonts.
        ChooseFont(fontsPanel.ThirdValueLabel, true, SetHexFont, StringTable.epw(2071064257));
    }

    private void SetHexFont(string fontName, float fontSize)
    {
        settings.HexFontName = fontName;
        settings.HexFontSize = fontSize;
    }

    private void OnTabListChanged(object sender, EventArgs e)
    {
        // Any change reported by the list closes an open mode editor, whose position would no
        // longer fit the rows.
        EndModeEdit();
    }

    private void OnBytesPerLineChanged(object sender, EventArgs e)
    {
        if (!updating && hexPanel.bytesPerLineComboBox.SelectedIndex >= 0)
        {
            // The index maps into the same array LoadValues filled the combo from.
            settings.HexBytesPerLine = bytesPerLineOptions[hexPanel.bytesPerLineComboBox.SelectedIndex];
            MarkDirty();
        }
    }

    private void OnGroupSizeChanged(object sender, EventArgs e)
    {
        if (!updating && hexPanel.groupSizeComboBox.SelectedIndex >= 0)
        {
            settings.HexGroupSize = groupSizeOptions[hexPanel.groupSizeComboBox.SelectedIndex];
            MarkDirty();
        }
    }

    private void OnShowChangesChanged(object sender, EventArgs e)
    {
        if (!updating)
        {
            settings.HexShowChanges = hexPanel.showChangesCheckBox.Checked;
            MarkDirty();
        }
    }

    private void OnShowThumbnailsChanged(object sender, EventArgs e)
    {
        if (!updating)
        {
            settings.ShowTreeThumbnails = thumbnailsPanel.enableCheckBox.Checked;
            MarkDirty();
        }
    }

    private void OnIconTileSizeChanged(object sender, EventArgs e)
    {
        if (!updating && thumbnailsPanel.modeComboBox.SelectedIndex >= 0)
        {
            // All five tile size combos are filled from ResourceThumbnailView.ThumbnailSizes, so
            // each index maps back into that array.
            settings.IconTileSize = ResourceThumbnailView.ThumbnailSizes[thumbnailsPanel.modeComboBox.SelectedIndex];
            MarkDirty();
        }
    }

    private void OnCursorTileSizeChanged(object sender, EventArgs e)
    {
        if (!updating && thumbnailsPanel.sourceComboBox.SelectedIndex >= 0)
        {
            settings.CursorTileSize = ResourceThumbnailView.ThumbnailSizes[thumbnailsPanel.sourceComboBox.SelectedIndex];
            MarkDirty();
        }
    }

    private void OnBitmapTileSizeChanged(object sender, EventArgs e)
    {
        if (!updating && thumbnailsPanel.formatComboBox.SelectedIndex >= 0)
        {
            settings.BitmapTileSize = ResourceThumbnailView.ThumbnailSizes[thumbnailsPanel.formatComboBox.SelectedIndex];
            MarkDirty();
        }
    }

    private void OnDialogTileSizeChanged(object sender, EventArgs e)
    {
        if (!updating && thumbnailsPanel.qualityComboBox.SelectedIndex >= 0)
        {
            settings.DialogTileSize = ResourceThumbnailView.ThumbnailSizes[thumbnailsPanel.qualityComboBox.SelectedIndex];
            MarkDirty();
        }
    }

    private void OnCatalogTileSizeChanged(object sender, EventArgs e)
    {
        if (!updating && thumbnailsPanel.sizeComboBox.SelectedIndex >= 0)
        {
            settings.CatalogTileSize = ResourceThumbnailView.ThumbnailSizes[thumbnailsPanel.sizeComboBox.SelectedIndex];
            MarkDirty();
        }
    }

    private void OnBitmapFitChanged(object sender, EventArgs e)
    {
        if (!updating && thumbnailsPanel.targetComboBox.SelectedIndex >= 0)
        {
            // The three fit combos share fitModes, where index and value are equal.
            settings.BitmapPreviewFit = fitModes[thumbnailsPanel.targetComboBox.SelectedIndex];
            MarkDirty();
        }
    }

    private void OnIconFitChanged(object sender, EventArgs e)
    {
        if (!updating && thumbnailsPanel.optionComboBox.SelectedIndex >= 0)
        {
            settings.IconPreviewFit = fitModes[thumbnailsPanel.optionComboBox.SelectedIndex];
            MarkDirty();
        }
    }

    private void OnCursorFitChanged(object sender, EventArgs e)
    {
        if (!updating && thumbnailsPanel.limitComboBox.SelectedIndex >= 0)
        {
            settings.CursorPreviewFit = fitModes[thumbnailsPanel.limitComboBox.SelectedIndex];
            MarkDirty();
        }
    }

    private void OnExportFormatChanged(object sender, EventArgs e)
    {
        if (!updating && thumbnailsPanel.outputComboBox.SelectedIndex >= 0)
        {
            // The chosen entry is stored exactly as listed in exportFormats.
            settings.ImageExportFormat = exportFormats[thumbnailsPanel.outputComboBox.SelectedIndex];
            MarkDirty();
        }
    }

    private void OnZoomChanged(object sender, EventArgs e)
    {
        if (!updating && pixelPanel.zoomComboBox.SelectedIndex >= 0)
        {
            // A selection of 0 stores 0, which FormatZoom shows with its fixed label.
            settings.PixelEditorZoom = zoomOptions[pixelPanel.zoomComboBox.SelectedIndex];
            MarkDirty();
        }
    }

    private void OnGridChanged(object sender, EventArgs e)
    {
        if (!updating)
        {
            settings.PixelEditorGrid = pixelPanel.showGridCheckBox.Checked;
            MarkDirty();
        }
    }

    private void OnFirstColorClick(object sender, EventArgs e)
    {
        ChooseCheckerColor(1);
    }

    private void OnSecondColorClick(object sender, EventArgs e)
    {
        ChooseCheckerColor(2);
    }

    private void OnResetColorsClick(object sender, EventArgs e)
    {
        // A fresh AppSettings supplies the default colours; only the two checker colours are
        // reset, and the swatches repaint from the working copy.
        AppSettings appSettings = new AppSettings();
        settings.CheckerColor1 = appSettings.CheckerColor1;
        settings.CheckerColor2 = appSettings.CheckerColor2;
        pixelPanel.firstColorButton.Invalidate();
        pixelPanel.secondColorButton.Invalidate();
        MarkDirty();
    }

    private void OnThreadsChanged(object sender, EventArgs e)
    {
        // The upper bound is checked because threadCounts is rebuilt with each load and sized by
        // the processor count.
        if (!updating && performancePanel.formatComboBox.SelectedIndex >= 0 && performancePanel.formatComboBox.SelectedIndex < threadCounts.Length)
        {
            settings.MaxThreads = threadCounts[performancePanel.formatComboBox.SelectedIndex];
            MarkDirty();
        }
    }

    [Serializable]
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Lazily created on first use in LoadValues and then reused, so every reload passes the
        /// same delegate instances.
        /// </summary>
        public static Func<bool, string> boolLabelSelector;
        public static Func<int, string> intLabelSelector;
        public static Func<string, string> stringLabelSelector;
        public static readonly DelegateCache Shared = new DelegateCache();

        /// <summary>
        /// False is the small toolbar icon size and true the large one.
        /// </summary>
        internal string Format(bool value)
        {
            return value ? LocalizedStrings.atz() : LocalizedStrings.aty();
        }

        internal string Format(int value)
        {
            // Numbers are formatted with the current culture, so labels follow the chosen
            // language's digits and separators.
            return value.ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        internal string Format(string value)
        {
            // Returns the value unchanged, so export formats appear exactly as stored.
            return value;
        }
    }

    private sealed partial class SectionFilter
    {
        /// <summary>
        /// Key captured for SelectSection's search; Matches compares it with each node's Tag as
        /// strings, by value.
        /// </summary>
        public string sectionKey;

        internal bool Matches(TreeNode node)
        {
            return (string)node.Tag == sectionKey;
        }
    }

    private sealed partial class ThreadCountState
    {
        /// <summary>
        /// Processor count captured when LoadValues runs and passed to the automatic entry's label.
        /// </summary>
        public int processorCount;

        /// <summary>
        /// 0 is the automatic choice, which uses one thread per processor.
        /// </summary>
        internal string FormatThreadCount(int count)
        {
            return (count == 0) ? string.Format(LocalizedStrings.avm(), processorCount) : count.ToString(System.Globalization.CultureInfo.CurrentCulture);
        }
    }

    private sealed partial class TabModeEditState
    {
        /// <summary>
        /// State for one open mode editor: its combo, the dialog, the tab info and the row being
        /// edited.
        /// </summary>
        public ComboBox modeCombo;
        public OptionsDialog owner;
        public EditorTabCatalog.EditorTabInfo tab;
        public ListViewItem item;

        /// <summary>
        /// The chosen mode is stored for the tab's type key and shown in the row at once.
        /// </summary>
        internal void OnModeCommitted(object sender, EventArgs e)
        {
            TabModeItem selected = modeCombo.SelectedItem as TabModeItem;
            if (selected == null)
            {
                return;
            }
            // Written to the dialog's working copy only, so Cancel still discards the choice.
            owner.settings.SetDefaultEditorMode(tab.GetTypeKey(), selected.Mode);
            item.SubItems[2].Text = selected.Text;
            owner.MarkDirty();
        }

        /// <summary>
        /// The editor is removed after the combo box's own event has finished, never inside it.
        /// </summary>
        internal void OnModeDropDownClosed(object sender, EventArgs e)
        {
            owner.BeginInvoke(new Action(EndEdit));
        }

        /// <summary>
        /// Leaving the combo also defers closing until the current focus change has finished.
        /// </summary>
        internal void OnModeLeave(object sender, EventArgs e)
        {
            owner.BeginInvoke(new Action(EndEdit));
        }

        /// <summary>
        /// Only this state's own combo box is closed; a newer editor opened meanwhile stays.
        /// </summary>
        private void EndEdit()
        {
            if (owner.modeEditor == modeCombo)
            {
                owner.EndModeEdit();
            }
        }
    }

    private sealed partial class SwatchState
    {
        public Button button;
        /// <summary>
        /// Holds the colour index 1 or 2 passed to SetupSwatch, not a size.
        /// </summary>
        public int tileSize;
        public OptionsDialog host;

        /// <summary>
        /// Fills the button face, inside a margin, with the checker colour it edits: 1 is the
        /// first colour and any other value the second, as in ChooseCheckerColor.
        /// </summary>
        internal void OnPaint(object sender, PaintEventArgs e)
        {
            int argb = (tileSize == 1) ? host.settings.CheckerColor1 : host.settings.CheckerColor2;
            Rectangle bounds = button.ClientRectangle;
            // A 6 pixel margin keeps the button's own border visible around the colour.
            bounds.Inflate(-6, -6);
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(argb)))
            {
                e.Graphics.FillRectangle(brush, bounds);
            }
            using (Pen pen = new Pen(ThemeManager.GetBorderColor()))
            {
                // Width and height are reduced by 1 so the outline stays inside the filled area.
                e.Graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
            }
        }
    }

    /// <summary>
    /// Combo item pairing a mode with its label. BeginModeEdit compares Mode to preselect an entry,
    /// OnModeCommitted stores it, and ToString supplies the displayed text.
    /// </summary>
    private sealed class TabModeItem
    {
        private EditorTabPreference mode;
        private string text;

        public TabModeItem(EditorTabPreference mode, string text)
        {
            Mode = mode;
            Text = text;
        }

        public EditorTabPreference Mode
        {
            get { return mode; }
            private set { mode = value; }
        }

        public string Text
        {
            get { return text; }
            private set { text = value; }
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
