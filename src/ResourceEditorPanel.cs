/*
 * Implements a dialog-resource editor panel: a palette list of control templates, a design canvas
 * (DocumentCanvas) and a property grid, built in the constructor and wired through event handlers.
 * Loaded bytes become an edited DialogTemplate2 in _dialogResourceItem, and a second copy from
 * LoadResource in _motherDialogItem is kept as the baseline. Comparing the two by position drives
 * the per-item state colouring, the change summary in the toolbar and the original-value lookups
 * used by the property wrappers. Palette entries reach the canvas either by drag and drop,
 * carrying the template caption, or by double-click. Themed palette icons are recoloured copies of
 * embedded bitmaps and are owned and disposed by the panel.
 */
using Resource_Cracker.Editors;
using Resource_Cracker.Editors.Dialog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// Form for editing dialog resources.
/// 
/// Consists of a list of controls, a preview and a property grid.
/// </summary>
public sealed partial class ResourceEditorPanel : BinaryDocumentView {
    #region Fields
    /// <summary>
    /// Maps palette keys, looked up with DialogItemTemplate.GetCaption(), to embedded icon resource
    /// names. Several keys can share one resource name, and UpdateBitmapSources loads each shared
    /// name only once.
    /// </summary>
    private static readonly Dictionary<string, string> _iconResources = new Dictionary<string, string>
    {
        { StringTable.epw(2071055213), StringTable.epw(2071057567) },
        { StringTable.epw(2071057544), StringTable.epw(2071057567) },
        { StringTable.epw(2071057573), StringTable.epw(2071057621) },
        { StringTable.epw(2071057600), StringTable.epw(2071057651) },
        { StringTable.epw(2071057641), StringTable.epw(2071057433) },
        { StringTable.epw(2071057460), StringTable.epw(2071057467) },
        { StringTable.epw(2071057493), StringTable.epw(2071057475) },
        { StringTable.epw(2071057534), StringTable.epw(2071057512) },
        { StringTable.epw(2071057816), StringTable.epw(2071057845) },
        { StringTable.epw(2071057829), StringTable.epw(2071057879) },
        { StringTable.epw(2071057871), StringTable.epw(2071057918) },
        { StringTable.epw(2071057896), StringTable.epw(2071057688) },
        { StringTable.epw(2071057675), StringTable.epw(2071057711) },
        { StringTable.epw(2071057732), StringTable.epw(2071057790) },
        { StringTable.epw(2071057771), StringTable.epw(2071058075) },
        { StringTable.epw(2071058102), StringTable.epw(2071058086) },
        { StringTable.epw(2071058129), StringTable.epw(2071058124) },
        { StringTable.epw(2071058170), StringTable.epw(2071058159) },
        { StringTable.epw(2071057944), StringTable.epw(2071057930) },
        { StringTable.epw(2071057976), StringTable.epw(2071057955) },
        { StringTable.epw(2071058013), StringTable.epw(2071057999) },
        { StringTable.epw(2071058042), StringTable.epw(2071058024) },
        { StringTable.epw(2071058331), StringTable.epw(2071058356) },
        { StringTable.epw(2071058336), StringTable.epw(2071058347) },
        { StringTable.epw(2071058375), StringTable.epw(2071058423) }
    };

    /// <summary>
    /// The template being edited. Its controls are compared index by index with _motherDialogItem's
    /// controls, and it is serialised back in ReadOriginalBytes.
    /// </summary>
    private DialogTemplate2 _dialogResourceItem;
    /// <summary>
    /// Baseline template rebuilt from LoadResource; null when that result is not a DialogTemplate2,
    /// in which case every diff helper reports no changes.
    /// </summary>
    private DialogTemplate2 _motherDialogItem;
    /// <summary>
    /// Reference to the entry's cached bytes at the time the baseline was built. OnBytesLoaded
    /// compares references, not contents, to decide whether the baseline must be rebuilt.
    /// </summary>
    private byte[] _fileRawData;

    private ListBox _listBoxControls = new ListBox();
    private Panel _panelPreview = new Panel();
    private DocumentCanvas _dialogEditor = new DocumentCanvas();
    #region Variables

    private PropertyGrid _propertyGrid = new PropertyGrid();
    private Label _propertyGridLabel = new Label();
    private ToolTip _toolTip;

    private ToolStrip _toolBarPreview = new ToolStrip();

    private ToolStripButton _toolStripButtonBasicLines;
    private ToolStripButton _toolStripButtonControls;
    private Point _controlNameDragPoint;

    private ToolStripLabel _toolStripLabelInfo = new ToolStripLabel();

    private ToolStripComboBox _toolStripComboBoxZoom = new ToolStripComboBox();

    private ContextMenuStrip _contextMenuStrip = new ContextMenuStrip();
    private FormatOptions _dialogOptions = new FormatOptions();
    /// <summary>
    /// Index of the palette item under the last mouse press, or -1 when no drag can start.
    /// </summary>
    private int _controlNameDragIndex = -1;
    #endregion
    #endregion
    #region Initialization
    /// <summary>
    /// Palette icons in the normal text colour, keyed like _iconResources; null before the first
    /// UpdateBitmapSources call.
    /// </summary>
    private Dictionary<string, Bitmap> _smallIconResourcesCached;
    /// <summary>
    /// Palette icons in the selection text colour. They are fully recoloured, so only their alpha
    /// gives them shape.
    /// </summary>
    private Dictionary<string, Bitmap> _smallImageResourcesSelectedCached;

    /// <summary>
    /// Builds the layout: a palette on the left, and on the right a split of the preview canvas and
    /// the titled property grid, with the toolbar docked on top. The canvas is given callbacks into
    /// this panel for item state, item images, changes, reordering and dropped palette items.
    /// </summary>
    public ResourceEditorPanel()
    {
        InitializeToolBar();
        InitializeControlView();
        InitializeContextMenuStrip();
        ThemeManager.AddThemeChangedHandler(ApplyTheme);

        _panelPreview.Dock = DockStyle.Fill;
        _panelPreview.AutoScroll = true;
        _panelPreview.BackColor = ThemeManager.GetWorkspaceColor();
        _panelPreview.Controls.Add(_dialogEditor);
        _panelPreview.MouseDown += PanelPreview_MouseDown;
        _dialogEditor.Location = new Point(0, 0);
        _dialogEditor.ContextMenuStrip = _contextMenuStrip;
        // Two SetStateSelector overloads: one asks the panel for each control's diff state by
        // index, the other for icon or bitmap images by resource id.
        _dialogEditor.SetStateSelector(new Func<int, ItemState>(GetItemState));
        _dialogEditor.SetStateSelector(new Func<ResourceId, bool, Image>(GetItemImage));
        _dialogEditor.AddItemDroppedHandler(new EventHandler(OnDialogChange));
        _dialogEditor.AddOrderChangedHandler(OnModifiedEvent);
        _dialogEditor.AddItemDroppedHandler(new EventHandler<TextPositionEventArgs>(OnItemDropped));

        _propertyGrid.Dock = DockStyle.Fill;
        _propertyGrid.ToolbarVisible = true;
        _propertyGrid.HelpVisible = true;
        _propertyGrid.PropertySort = PropertySort.Categorized;
        _propertyGrid.PropertyValueChanged += OnPropertyValueChange;

        _propertyGridLabel.Dock = DockStyle.Top;
        _propertyGridLabel.Height = 22;
        _propertyGridLabel.TextAlign = ContentAlignment.MiddleLeft;
        _propertyGridLabel.Padding = new Padding(4, 0, 0, 0);
        _propertyGridLabel.Font = new Font(SystemFonts.MessageBoxFont, FontStyle.Bold);
        // The label is added after the grid so that, with docking, it sits at the top and the grid
        // fills the rest.
        Panel propertyPanel = new Panel { Dock = DockStyle.Fill };
        propertyPanel.Controls.Add(_propertyGrid);
        propertyPanel.Controls.Add(_propertyGridLabel);
        SplitContainer splitR = new SplitContainer
        {
            Dock = DockStyle.Fill,
            FixedPanel = FixedPanel.Panel2
        };
        splitR.Panel1.Controls.Add(_panelPreview);
        splitR.Panel2.Controls.Add(propertyPanel);

        var lbl = new Label { Text = LocalizedStrings.awe(), Dock = DockStyle.Top, Height = 20, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(4, 0, 0, 0) };

        SplitContainer split = new SplitContainer
        {
            Dock = DockStyle.Fill,
            FixedPanel = FixedPanel.Panel1
        };
        split.Panel1.Controls.Add(_listBoxControls);
        split.Panel1.Controls.Add(lbl);
        split.Panel2.Controls.Add(splitR);
        Controls.Add(split);
        Controls.Add(_toolBarPreview);

        // force splitter
        var fix = false;
        split.SizeChanged += ((o, e) =>
        {
            if (fix) { return; }
            fix = true;

            // set to big so it becomes minimal on full show
            split.SplitterDistance = split.Panel1MinSize;
            splitR.SplitterDistance = 10_0000;
        });
    }
    #endregion
    #region Other Stuff

    /// <summary>
    /// Fills the preview toolbar. The zoom list's index drives the canvas grid size, two toggles
    /// switch grid display and ordering mode, three drop-downs hold alignment, sizing, centring,
    /// spacing and tab-order commands, and a right-aligned label shows the change summary.
    /// </summary>
    private void InitializeToolBar()
    {
        _toolBarPreview.GripStyle = ToolStripGripStyle.Hidden;
        _toolBarPreview.Dock = DockStyle.Top;
        _toolBarPreview.Items.Add(new ToolStripLabel(LocalizedStrings.boh()));

        _toolStripComboBoxZoom.DropDownStyle = ComboBoxStyle.DropDownList;
        _toolStripComboBoxZoom.AutoSize = false;
        _toolStripComboBoxZoom.Width = 70;
        // Four zoom entries. OnZoom turns index i into a grid size of 1 << i, so their order
        // matters.
        _toolStripComboBoxZoom.Items.AddRange(new object[] { StringTable.epw(2071058413), StringTable.epw(2071058193), StringTable.epw(2071058181), StringTable.epw(2071058185) });
        _toolStripComboBoxZoom.SelectedIndex = 0;
        _toolStripComboBoxZoom.ToolTipText = LocalizedStrings.bbw();
        _toolStripComboBoxZoom.SelectedIndexChanged += OnZoom;
        _toolBarPreview.Items.Add(_toolStripComboBoxZoom);

        // Starts checked, matching the canvas grid being shown before any toggle.
        _toolStripButtonControls = new ToolStripButton(LocalizedStrings.bbx())
        {
            CheckOnClick = true,
            Checked = true,
            ToolTipText = LocalizedStrings.bby()
        };
        _toolStripButtonControls.CheckedChanged += Checked_Controls;
        _toolBarPreview.Items.Add(_toolStripButtonControls);
        _toolStripButtonBasicLines = new ToolStripButton(LocalizedStrings.bbz())
        {
            CheckOnClick = true,
            ToolTipText = LocalizedStrings.bca()
        };
        _toolStripButtonBasicLines.CheckedChanged += Checked_Lines;
        _toolBarPreview.Items.Add(_toolStripButtonBasicLines);
        _toolBarPreview.Items.Add(new ToolStripSeparator());

        var ddButtonAlign = new ToolStripDropDownButton(LocalizedStrings.awf()) { ToolTipText = LocalizedStrings.bcb() };
        ddButtonAlign.DropDownItems.Add(LocalizedStrings.bcc(), null, alignLeft_Click);
        ddButtonAlign.DropDownItems.Add(LocalizedStrings.bcd(), null, alignCenter_Click);
        ddButtonAlign.DropDownItems.Add(LocalizedStrings.bce(), null, alignRight_Click);
        ddButtonAlign.DropDownItems.Add(new ToolStripSeparator());
        ddButtonAlign.DropDownItems.Add(LocalizedStrings.bcf(), null, alignTop_Click);
        ddButtonAlign.DropDownItems.Add(LocalizedStrings.bcg(), null, alignMiddle_Click);
        ddButtonAlign.DropDownItems.Add(LocalizedStrings.bch(), null, alignBottom_Click);
        _toolBarPreview.Items.Add(ddButtonAlign);
        var ddButtonSize = new ToolStripDropDownButton(LocalizedStrings.awg()) { ToolTipText = LocalizedStrings.bci() };
        ddButtonSize.DropDownItems.Add(LocalizedStrings.bcj(), null, sameWidth_Click);
        ddButtonSize.DropDownItems.Add(LocalizedStrings.bck(), null, sameHeight_Click);
        ddButtonSize.DropDownItems.Add(LocalizedStrings.bcl(), null, sameSize_Click);
        _toolBarPreview.Items.Add(ddButtonSize);
        var ddButtonSame = new ToolStripDropDownButton(LocalizedStrings.bcm()) { ToolTipText = LocalizedStrings.bcn() };
        ddButtonSame.DropDownItems.Add(LocalizedStrings.bco(), null, centerHorizontally_Click);
        ddButtonSame.DropDownItems.Add(LocalizedStrings.bcp(), null, centerVertically_Click);
        ddButtonSame.DropDownItems.Add(new ToolStripSeparator());
        ddButtonSame.DropDownItems.Add(LocalizedStrings.bcq(), null, spaceAcross_Click);
        ddButtonSame.DropDownItems.Add(LocalizedStrings.bcr(), null, spaceDown_Click);
        ddButtonSame.DropDownItems.Add(new ToolStripSeparator());
        ddButtonSame.DropDownItems.Add(LocalizedStrings.bcs(), null, orderPrevious_Click);
        ddButtonSame.DropDownItems.Add(LocalizedStrings.bct(), null, orderNext_Click);
        _toolBarPreview.Items.Add(ddButtonSame);
        _toolBarPreview.Items.Add(new ToolStripSeparator());

        _toolBarPreview.Items.Add(new ToolStripButton(LocalizedStrings.avw(), IconCache.GetDeleteIcon(), delete_Click) { ToolTipText = LocalizedStrings.bcu(), DisplayStyle = ToolStripItemDisplayStyle.Image });
        _toolStripLabelInfo.Alignment = ToolStripItemAlignment.Right;
        _toolStripLabelInfo.ForeColor = ThemeManager.GetDisabledTextColor();
        _toolBarPreview.Items.Add(_toolStripLabelInfo);
    }

    /// <summary>
    /// Sets up the owner-drawn palette. Icons are cached before the DrawItem handler is attached so
    /// the first paint finds them.
    /// </summary>
    private void InitializeControlView()
    {
        _listBoxControls.Dock = DockStyle.Fill;
        _listBoxControls.IntegralHeight = false;
        _listBoxControls.BorderStyle = BorderStyle.None;
        _listBoxControls.DrawMode = DrawMode.OwnerDrawFixed;
        _listBoxControls.ItemHeight = 22;
        UpdateBitmapSources();
        _listBoxControls.DrawItem += _listControls_DrawItem;
        _listBoxControls.Items.AddRange(DialogItemTemplate.LoadTemplates());
        _listBoxControls.MouseDown += _listControls_MouseDown;
        _listBoxControls.MouseMove += _listControls_MouseMove;
        _listBoxControls.MouseUp += _listControls_MouseUp;
        _listBoxControls.DoubleClick += OnControlsListBoxDoubleClick;
        _toolTip = new ToolTip();
        _toolTip.SetToolTip(_listBoxControls, LocalizedStrings.bbv());
    }

    /// <summary>
    /// Theme change handler. It returns early once disposed, releases the old icon caches, rebuilds
    /// them in the new colours and repaints the palette.
    /// </summary>
    private void ApplyTheme(object sender, EventArgs e)
    {
        if (IsDisposed) { return; }
        _panelPreview.BackColor = ThemeManager.GetWorkspaceColor();
        RecolourClock(_smallIconResourcesCached);
        RecolourClock(_smallImageResourcesSelectedCached);
        UpdateBitmapSources();
        _listBoxControls.Invalidate();
    }

    /// <summary>
    /// Recolours all icons used in the listbox.
    /// </summary>
    private void UpdateBitmapSources()
    {
        _smallIconResourcesCached = new Dictionary<string, Bitmap>();
        _smallImageResourcesSelectedCached = new Dictionary<string, Bitmap>();

        var blackAndWhiteIcons = new Dictionary<string, Bitmap>();

        // load and cache all the icons
        foreach (KeyValuePair<string, string> entry in _iconResources)
        {
            // Reuses an already loaded source bitmap when another key names the same resource.
            Bitmap test;
            if (!blackAndWhiteIcons.TryGetValue(entry.Value, out test))
            {
                test = LoadIconResource(entry.Value);

                if (test == null) { continue; }
                blackAndWhiteIcons[entry.Value] = test;
            }

            _smallIconResourcesCached[entry.Key] = RecolourResourceIcon(test, ThemeManager.GetTextColor(), true);
            _smallImageResourcesSelectedCached[entry.Key] = RecolourResourceIcon(test, ThemeManager.GetSelectionTextColor(), false);
        }

        // The source bitmaps are released because every cached icon is a new bitmap made by
        // RecolourResourceIcon.
        foreach (KeyValuePair<string, Bitmap> entry in blackAndWhiteIcons)
            entry.Value.Dispose();
    }

    /// <summary>
    /// Returns null when no embedded resource has the prefixed name. Otherwise it returns a copy,
    /// because a GDI+ Bitmap built from a stream needs that stream for its lifetime, and this
    /// stream is closed when the method returns.
    /// </summary>
    private static Bitmap LoadIconResource(string name)
    {
        using (Stream stream = typeof(ResourceEditorPanel).Assembly.GetManifestResourceStream(StringTable.epw(2071058237) + name))
        {
            if (stream == null)
            {
                return null;
            }

            using (var source = new Bitmap(stream))
            {
                return new Bitmap(source);
            }
        }
    }

    /// <summary>
    /// Returns a new 32-bit ARGB bitmap with the same alpha as the original and the colour bytes
    /// replaced by the given colour. With onlyNeutral set, only near-grey pixels are replaced.
    /// Otherwise every pixel is replaced. The caller owns the result, and the original is left
    /// unchanged.
    /// </summary>
    private static Bitmap RecolourResourceIcon(Bitmap original, Color color, bool onlyNeutral)
    {
        var image = new Bitmap(original.Width, original.Height, PixelFormat.Format32bppArgb);
        Rectangle rectangle = new Rectangle(0, 0, original.Width, original.Height);
        BitmapData data1 = original.LockBits(rectangle, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        BitmapData data2 = image.LockBits(rectangle, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
        try
        {
            // Copies one row at a time, width * 4 bytes, while each row's start uses the stride,
            // because a row may be padded. For example, a 16-pixel row copies 64 bytes.
            int arraySize = original.Width * 4;
            var buf = new byte[arraySize];
            for (int y = 0; y < original.Height; y++)
            {
                IntPtr scanSource = IntPtr.Add(data1.Scan0, y * data1.Stride);
                IntPtr scanResult = IntPtr.Add(data2.Scan0, y * data2.Stride);
                System.Runtime.InteropServices.Marshal.Copy(scanSource, buf, 0, arraySize);
                // Pixel bytes sit in memory as B, G, R, A. The alpha byte i + 3 is never written,
                // so transparency is kept.
                for (int i = 0; i + 3 < arraySize; i += 4)
                {
                    byte pixB = buf[i];
                    byte pixG = buf[i + 1];
                    // A pixel is neutral when red is within 11 of green and green is within 11 of
                    // blue. For example, R200 G205 B210 counts (differences 5 and 5) and is
                    // recoloured, while R255 G0 B0 is left as it is when onlyNeutral is true.
                    bool whiteish = Math.Abs(buf[i + 2] - pixG) < 12 && Math.Abs(pixG - pixB) < 12; // allow a leeway in colour
                    if (!onlyNeutral || whiteish)
                    {
                        buf[i] = color.B;
                        buf[i + 1] = color.G;
                        buf[i + 2] = color.R;
                    }
                }
                System.Runtime.InteropServices.Marshal.Copy(buf, 0, scanResult, arraySize);
            }
        }
        finally
        {
            original.UnlockBits(data1);
            image.UnlockBits(data2);
        }
        return image;
    }

    /// <summary>
    /// Draw each item in _listControls :
    /// 
    /// Draw back ground.
    /// 
    /// Draw the icon recoloured for the selection state.
    /// 
    /// Draw text.
    /// </summary>
    private void _listControls_DrawItem(object sender, DrawItemEventArgs e)
    {
        // Index -1 is passed when the list paints with no items.
        if (e.Index < 0) { return; }

        if (!(_listBoxControls.Items[e.Index] is DialogItemTemplate item)) { return; }

        bool selected = (e.State & DrawItemState.Selected) != 0;

        // draw back ground
        using (Brush brush = new SolidBrush(selected ? ThemeManager.GetSelectionColor() : ThemeManager.GetBackgroundColor()))
            e.Graphics.FillRectangle(brush, e.Bounds);

        // read value from cached dictionary
        var bitmaps = selected ? _smallImageResourcesSelectedCached : _smallIconResourcesCached;
        Bitmap bitmap = null;
        // The null-conditional call covers the window before the caches exist. A key missing from
        // the cache leaves bitmap null, so no icon is drawn.
        bitmaps?.TryGetValue(item.GetCaption(), out bitmap);
        if (bitmap != null)
        {
            // Centres the icon vertically. For example, with a 22-pixel item and a 16-pixel icon
            // the icon starts 3 pixels below the item's top.
            int left = e.Bounds.Top + ((e.Bounds.Size.Height - bitmap.Height) / 2);
            e.Graphics.DrawImage(bitmap,
                e.Bounds.Left + 4, left);
        }

        // Draw the text that should go with the item alongside the image
        var left2 = e.Bounds.Left + 24;
        var top = e.Bounds.Top;
        var minWidth = 0;
        var maxWidth = Math.Max(minWidth, e.Bounds.Width - 28);
        Rectangle bounds = new Rectangle(left2, top, maxWidth, e.Bounds.Height);
        TextRenderer.DrawText(
            e.Graphics,
            item.ResolveCaption(),
            e.Font,
            bounds,
            selected ? ThemeManager.GetSelectionTextColor() : ThemeManager.GetTextColor(),
            TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter
        );
        e.DrawFocusRectangle();
    }

    /// <summary>
    /// Builds the canvas context menu. ContextMenuState holds the items so its Opening handler can
    /// enable them against the current selection and clipboard, and its click handlers call the
    /// canvas.
    /// </summary>
    private void InitializeContextMenuStrip()
    {
        var state = new ContextMenuState();
        state.Owner = this;
        state.OpenMenuItem = new ToolStripMenuItem(LocalizedStrings.apl(), IconCache.GetCrosshairIcon(), state.OnOpenClick) { ShortcutKeyDisplayString = StringTable.epw(2071058269) };
        state.ImportMenuItem = new ToolStripMenuItem(LocalizedStrings.apm(), IconCache.GetGridIcon(), state.OnImportClick) { ShortcutKeyDisplayString = StringTable.epw(2071058242) };
        state.ExportMenuItem = new ToolStripMenuItem(LocalizedStrings.apn(), IconCache.GetSaveIcon(), state.OnExportClick) { ShortcutKeyDisplayString = StringTable.epw(2071058295) };
        state.CopyMenuItem = new ToolStripMenuItem(LocalizedStrings.biv(), IconCache.GetDeleteIcon(), state.OnCopyClick) { ShortcutKeyDisplayString = StringTable.epw(2071058276) };
        state.RenameMenuItem = new ToolStripMenuItem(LocalizedStrings.apq(), null, state.OnRenameClick) { ShortcutKeyDisplayString = StringTable.epw(2071058286) };
        state.PreviousMenuItem = new ToolStripMenuItem(LocalizedStrings.bcs(), IconCache.GetSettingsIcon(), state.OnPreviousClick);
        state.NextMenuItem = new ToolStripMenuItem(LocalizedStrings.bct(), IconCache.GetUserIcon(), state.OnNextClick);
        var tsmiProperties = new ToolStripMenuItem(LocalizedStrings.boi(), IconCache.GetTableIcon(), state.OnPropertiesClick);

        _contextMenuStrip.Items.AddRange(new ToolStripItem[] {
state.OpenMenuItem, state.ImportMenuItem, state.ExportMenuItem, state.CopyMenuItem, new ToolStripSeparator(), state.RenameMenuItem, new ToolStripSeparator(),
state.PreviousMenuItem, state.NextMenuItem, new ToolStripSeparator(), tsmiProperties});
        _contextMenuStrip.Opening += state.OnOpening;
    }

    /// <summary>
    /// Adds two buttons to the host toolbar: one opens the control picker (HandleEditMenuSelection)
    /// and one runs TestDialog through properties_Click.
    /// </summary>
    public override void Save(ToolStripBar host)
    {
        host.AddButton(LocalizedStrings.avy(), IconCache.GetWarningIcon(), selectItem_Click, LocalizedStrings.bmz());
        host.AddSeparator();
        host.AddButton(LocalizedStrings.axs(), IconCache.GetTableIcon(), properties_Click, LocalizedStrings.bcz());
    }

    /// <summary>
    /// Returns false, leaving the key to the host, when focus is outside this panel or no dialog is
    /// loaded. Otherwise it opens the picker and reports the key as handled.
    /// </summary>
    public override bool ProcessHostKey(Control focusControl, IWin32Window window, bool toAdd)
    {
        if (!TextFinder.IsControlWithin(this, focusControl) || _dialogResourceItem == null || _dialogResourceItem.GetData() == null) { return false; }
        HandleEditMenuSelection(window, toAdd);
        return true;
    }

    /// <summary>
    /// Builds a searchable list in which entry 0 is the dialog and entry k is control k - 1, each
    /// control shown as three values joined by the same separator. The search begins at the focused
    /// control's entry; for example, a focus on controls[2] gives a start of 3. PropertyPickerState
    /// maps the chosen entry back to a control.
    /// </summary>
    private void HandleEditMenuSelection(IWin32Window owner, bool toAdd)
    {
        var state = new PropertyPickerState();
        state.Owner = this;
        state.CurrentResource = _dialogResourceItem.GetData();
        var strList = new List<string>();
        strList.Add((state.CurrentResource is DialogTemplate ? StringTable.epw(2071056513) : StringTable.epw(2071056531)) + state.CurrentResource.GetCaption());
        foreach (DialogItemRecord item in state.CurrentResource.GetControls())
            strList.Add(ValueConversions.GetUpperText(item) + StringTable.epw(2071040393) + ValueConversions.GetIntValue(item).ToString(CultureInfo.InvariantCulture) + StringTable.epw(2071040393) + ValueConversions.GetLinkedName(item));
        int num = 0;
        if (_dialogEditor.GetFocusedItem() != null)
        {
            int num2 = state.CurrentResource.GetControls().IndexOf(_dialogEditor.GetFocusedItem());
            if (num2 >= 0)
            {
                num = num2 + 1;
            }
        }
        TextFinder.FindInListWrapped(owner, _dialogOptions, toAdd, strList, num, new Action<int>(state.OnItemPicked));
    }

    /// <summary>
    /// Parses the new bytes into the edited template. The baseline is rebuilt only when there is
    /// none yet, when the entry's cached byte array is a different object from the one stored, or
    /// when the loaded array is the same object as the entry's data. The thumbnail cache is cleared
    /// along with the rebuild.
    /// </summary>
    protected override void OnBytesLoaded(byte[] data)
    {
        _dialogResourceItem = LoadAs<DialogTemplate2>(data);
        if (_fileRawData == null || _fileRawData != GetCurrentEntry().GetCachedBytes() || data == GetCurrentEntry().GetData())
        {
            _fileRawData = GetCurrentEntry().GetCachedBytes() ?? new byte[0];
            _motherDialogItem = LoadResource() as DialogTemplate2;
            _dialogEditor.ClearThumbnailCache();
        }
        // True only when the canvas already held a document, meaning this is a reload rather than
        // the first load.
        bool shouldNotShowSomePanels = _dialogEditor.GetDocument() != null;
        _dialogEditor.SetDocument(_dialogResourceItem.GetData(), shouldNotShowSomePanels);
        UpdateProperties();
    }

    /// <summary>
    /// Refreshes the raw-byte reference and the baseline. A missing cache is stored as an empty
    /// array so that later reference checks see a non-null value.
    /// </summary>
    protected override void OnLoadBytes()
    {
        _fileRawData = GetCurrentEntry().GetCachedBytes() ?? new byte[0];
        _motherDialogItem = LoadResource() as DialogTemplate2;
    }

    /// <summary>
    /// Serialises the edited template when one is loaded; before any load it defers to the base
    /// class.
    /// </summary>
    protected override byte[] ReadOriginalBytes()
    {
        if (_dialogResourceItem == null)
        {
            return base.ReadOriginalBytes();
        }
        return _dialogResourceItem.GetBytes();
    }

    protected override void OnContentUpdated()
    {
        _dialogEditor.Invalidate();
        UpdateInfoLabel();
        _propertyGrid.Refresh();
    }
    #endregion
    #region Update

    /// <summary>
    /// Writes a change summary against the baseline. For example, 5 current controls against 3
    /// baseline controls, where two of the first three differ, give changed 2, added 2 and removed
    /// 0. The label switches to the warning colour when any part is present.
    /// </summary>
    private void UpdateInfoLabel()
    {
        var diff = new ResourceDiffState();
        if (_dialogResourceItem == null)
        {
            _toolStripLabelInfo.Text = string.Empty;
            return;
        }
        if (_motherDialogItem == null)
        {
            _toolStripLabelInfo.Text = LocalizedStrings.bcv();
            return;
        }
        diff.OriginalNodes = _dialogResourceItem.GetData().GetControls();
        diff.EditedNodes = _motherDialogItem.GetData().GetControls();
        // Only indices present in both lists are compared. Extra entries on either side are
        // counted as added or removed instead.
        int changed = Enumerable.Range(0, Math.Min(diff.OriginalNodes.Count, diff.EditedNodes.Count)).Count(new Func<int, bool>(diff.IsChanged));
        int added = Math.Max(diff.OriginalNodes.Count - diff.EditedNodes.Count, 0);
        int removed = Math.Max(diff.EditedNodes.Count - diff.OriginalNodes.Count, 0);
        var parts = new List<string>();
        if (!IsDialogHeaderUnchanged())
        {
            parts.Add(StringTable.epw(2071056561));
        }
        if (changed > 0)
        {
            parts.Add(changed.ToString() + StringTable.epw(2071056593));
        }
        if (added > 0)
        {
            parts.Add(added.ToString() + StringTable.epw(2071056576));
        }
        if (removed > 0)
        {
            parts.Add(removed.ToString() + StringTable.epw(2071056629));
        }
        _toolStripLabelInfo.Text = string.Format(LocalizedStrings.bcw(), diff.OriginalNodes.Count, parts.Count > 0 ? StringTable.epw(2071051521) + string.Join(StringTable.epw(2071037266), parts) : string.Empty);
        _toolStripLabelInfo.ForeColor = parts.Count > 0 ? ThemeManager.GetWarningColor() : ThemeManager.GetDisabledTextColor();
    }

    /// <summary>
    /// Compares the dialog header fields one by one, with menu and window class compared by their
    /// name text. It requires both templates to be loaded, which UpdateInfoLabel checks before
    /// calling it.
    /// </summary>
    private bool IsDialogHeaderUnchanged()
    {
        DialogBase current = _dialogResourceItem.GetData();
        DialogBase original = _motherDialogItem.GetData();
        return current.GetX() == original.GetX()
            && current.GetY() == original.GetY()
            && current.GetWidth() == original.GetWidth()
            && current.GetHeight() == original.GetHeight()
            && current.GetStyle() == original.GetStyle()
            && current.GetExStyle() == original.GetExStyle()
            && current.GetCaption() == original.GetCaption()
            && current.GetFontName() == original.GetFontName()
            && current.GetFontSize() == original.GetFontSize()
            && ValueConversions.GetNameText(current.GetMenu()) == ValueConversions.GetNameText(original.GetMenu())
            && ValueConversions.GetNameText(current.GetWindowClass()) == ValueConversions.GetNameText(original.GetWindowClass());
    }

    /// <summary>
    /// Called by the canvas for each control. Controls are paired with the baseline by position, so
    /// an index past the baseline's count is Added. With no baseline, everything is Unchanged.
    /// </summary>
    private ItemState GetItemState(int index)
    {
        if (_motherDialogItem == null || _dialogResourceItem == null)
        {
            return ItemState.Unchanged;
        }
        List<DialogItemRecord> originalItems = _motherDialogItem.GetData().GetControls();
        if (index >= originalItems.Count)
        {
            return ItemState.Added;
        }
        if (!ValueConversions.ValuesEqual(_dialogResourceItem.GetData().GetControls()[index], originalItems[index]))
        {
            return ItemState.Modified;
        }
        return ItemState.Unchanged;
    }

    private Image GetItemImage(ResourceId id, bool icon)
    {
        if (GetCurrentEntry() != null)
        {
            return RenderImage(GetCurrentEntry(), id, icon);
        }
        return null;
    }

    /// <summary>
    /// Finds an icon group or bitmap resource with the given id in the entry's project, trying the
    /// entry's language first and then a null language. For icons it picks the image whose width is
    /// nearest the system icon size, with ties going to the highest bit depth. For example, with a
    /// 32-pixel system size, 32-pixel images beat 16 and 48, and a 32-bit one beats an 8-bit one.
    /// Returns null when nothing matches.
    /// </summary>
    public static Image RenderImage(ResourceEntry5 entry, ResourceId id, bool icon)
    {
        ResourceDocument document = entry.GetProject();
        var type = new ResourceId(icon ? Win32Resources.ResourceTypes.RT_GROUP_ICON : Win32Resources.ResourceTypes.RT_BITMAP);
        ResourceEntry5 image = document.FindEntry(type, id, entry.GetLanguage());
        if (image == null)
        {
            image = document.FindEntry(type, id, null);
        }
        if (image == null)
        {
            return null;
        }
        if (!icon)
        {
            return ResourceImageHelper.LoadBitmap(image);
        }
        // The key-selector delegates are created on first use and stored in SortKeyCache's static
        // fields for later calls.
        ItemEntry best = ResourceImageHelper.GetIconEntries(image)
            .OrderBy(SortKeyCache.OrderKeySelector ?? (SortKeyCache.OrderKeySelector = SortKeyCache.Instance.GetPrimaryKey))
            .ThenByDescending(SortKeyCache.ThenByKeySelector ?? (SortKeyCache.ThenByKeySelector = SortKeyCache.Instance.GetSecondaryKey))
            .FirstOrDefault();
        if (best != null)
        {
            return IconCodec.LoadIconAsBitmap(best.Definition.Data);
        }
        return null;
    }

    private void OnDialogChange(object sender, EventArgs e)
    {
        UpdateProperties();
    }

    /// <summary>
    /// The canvas order-change callback: records the edit and refreshes the grid so shown values
    /// follow the new order.
    /// </summary>
    private void OnModifiedEvent(object sender, EventArgs e)
    {
        PushEdit();
        _propertyGrid.Refresh();
    }

    /// <summary>
    /// Drop handler: the dropped text is matched against the captions of the standard templates,
    /// and a text with no match is ignored.
    /// </summary>
    private void OnItemDropped(object sender, TextPositionEventArgs e)
    {
        var state = new MouseSelectionState();
        state.Args = e;
        DialogItemTemplate template = DialogItemTemplate.StandardItems.FirstOrDefault(state.Matches);
        if (template != null)
        {
            AddItem(template, state.Args.GetPosition());
        }
    }

    /// <summary>
    /// Builds a control from the template at the given location with the canvas's next free id,
    /// adds it and focuses the canvas. Nothing happens while no dialog is loaded.
    /// </summary>
    private void AddItem(DialogItemTemplate template, Point location)
    {
        if (_dialogResourceItem == null)
        {
            return;
        }
        DialogItemRecord item = template.BuildItem(ValueConversions.IsAbhValue(_dialogResourceItem.GetData()), location, _dialogEditor.NextFreeId());
        _dialogEditor.AddItems(new DialogItemRecord[] { item });
        _dialogEditor.Focus();
    }

    /// <summary>
    /// After a grid edit the canvas re-lays out, the edit is recorded, and the title is refreshed,
    /// since it shows the class name and id, which the edit may have changed.
    /// </summary>
    private void OnPropertyValueChange(object sender, PropertyValueChangedEventArgs e)
    {
        _dialogEditor.ReloadLayout();
        PushEdit();
        UpdatePropertyTitle();
    }

    /// <summary>
    /// With no selection the grid shows the dialog itself, through DialogExProperties for a
    /// DialogTemplate and DialogProperties otherwise. With a selection it gets one
    /// ControlProperties wrapper per control, so one grid edit applies to all of them.
    /// </summary>
    private void UpdateProperties()
    {
        if (_dialogResourceItem == null)
        {
            _propertyGrid.SelectedObject = null;
            return;
        }
        IList<DialogItemRecord> list = _dialogEditor.GetSelectedItems();
        if (list.Count == 0)
        {
            _propertyGrid.SelectedObject = _dialogResourceItem.GetData() is DialogTemplate
                ? new DialogExProperties(this, (DialogTemplate)_dialogResourceItem.GetData())
                : (object)new DialogProperties(this, _dialogResourceItem.GetData());
        }
        else
        {
            _propertyGrid.SelectedObjects = list.Select<DialogItemRecord, object>(GetControlDisplayString).ToArray();
        }
        UpdatePropertyTitle();
    }

    public override void OnLanguageChanged()
    {
        _listBoxControls.Invalidate();
        if (_toolTip != null)
        {
            _toolTip.SetToolTip(_listBoxControls, LocalizedStrings.bbv());
        }
        UpdatePropertyTitle();
        UpdateProperties();
    }
    #endregion

    /// <summary>
    /// The title names the dialog resource, or the single selected control's class and id, or the
    /// count of selected controls.
    /// </summary>
    private void UpdatePropertyTitle()
    {
        var list = _dialogEditor.GetSelectedItems();
        if (_dialogResourceItem == null)
        {
            _propertyGridLabel.Text = string.Empty;
            return;
        }
        if (list.Count == 0)
        {
            _propertyGridLabel.Text = (_dialogResourceItem.GetData() is DialogTemplate ? StringTable.epw(2071046117) : StringTable.epw(2071046128)) + StringTable.epw(2071040393) + GetCurrentEntry().GetResourceName()?.ToString();
        }
        else if (list.Count == 1)
        {
            DialogItemRecord item = list[0];
            _propertyGridLabel.Text = string.Format(LocalizedStrings.bcy(), item.ItemClassName(), ValueConversions.GetIntValue(item));
        }
        else
        {
            _propertyGridLabel.Text = string.Format(LocalizedStrings.bcx(), list.Count);
        }
    }

    /// <summary>
    /// Returns the baseline control at the same index as the given control. It returns null when
    /// there is no baseline, when the control is not in the edited list, or when its index is past
    /// the baseline's end.
    /// </summary>
    internal DialogItemRecord FindOriginalNode(DialogItemRecord controlItem)
    {
        if (_motherDialogItem == null || _dialogResourceItem == null) { return null; }

        int location = _dialogResourceItem.GetData().GetControls().IndexOf(controlItem);
        if (location < 0 || location >= _motherDialogItem.GetData().GetControls().Count) { return null; }
        return _motherDialogItem.GetData().GetControls()[location];
    }

    internal DialogBase GetOriginalResource()
    {
        if (_motherDialogItem != null)
        {
            return _motherDialogItem.GetData();
        }
        return null;
    }

    internal int IndexOfNode(DialogItemRecord controlItem)
    {
        if (_dialogResourceItem != null)
        {
            return _dialogResourceItem.GetData().GetControls().IndexOf(controlItem);
        }
        return -1;
    }

    #region ToolStripComboBoxValues

    /// <summary>
    /// Shows the dialog through DialogTester. A non-empty result message is shown as information,
    /// and any exception is caught and shown as a warning so it does not leave the panel.
    /// </summary>
    private void TestDialog()
    {
        if (_dialogResourceItem == null) { return; }
        try
        {
            string message = DialogTester.Show(FindForm(), _dialogResourceItem);
            if (!string.IsNullOrEmpty(message))
            {
                MessageBox.Show(this, message, LocalizedStrings.axs(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }
        catch (Exception exc)
        {
            MessageBox.Show(this, string.Format(LocalizedStrings.bda(), exc.Message), LocalizedStrings.axs(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
    #endregion ToolStripComboBoxValues

    /// <summary>
    /// The shortcuts are taken only while the canvas has focus, so other controls in the panel,
    /// such as the property grid, keep their own handling of these keys.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message m, Keys keyData)
    {
        if (_dialogEditor.Focused)
        {
            switch (keyData)
            {
                case Keys.Control | Keys.C:
                    _dialogEditor.CopySelection();
                    return true;
                case Keys.Control | Keys.X:
                    _dialogEditor.CutSelection();
                    return true;
                case Keys.Control | Keys.V:
                    _dialogEditor.PasteItems();
                    return true;
                case Keys.Control | Keys.A:
                    _dialogEditor.SelectAll();
                    return true;
                case Keys.Delete:
                    _dialogEditor.DeleteSelection();
                    return true;
            }
        }

        return base.ProcessCmdKey(ref m, keyData);
    }

    /// <summary>
    /// Unhooks the theme handler and releases what this panel created: the bold label font, the
    /// context menu, the tooltip and both icon caches.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            ThemeManager.RemoveThemeChangedHandler(ApplyTheme);
            _propertyGridLabel.Font.Dispose();
            _contextMenuStrip.Dispose();
            _toolTip?.Dispose();
            RecolourClock(_smallIconResourcesCached);
            RecolourClock(_smallImageResourcesSelectedCached);
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Disposes every bitmap in the dictionary and empties it; a null dictionary is ignored.
    /// </summary>
    private static void RecolourClock(Dictionary<string, Bitmap> d)
    {
        if (d == null) { return; }
        foreach (var bmp in d.Values)
            bmp.Dispose();
        d.Clear();
    }

    private void PanelPreview_MouseDown(object sender, MouseEventArgs e)
    {
        _dialogEditor.Focus();
    }

    /// <summary>
    /// Index 0 gives a grid size of 1, then 2, 4 and 8 for the later entries.
    /// </summary>
    private void OnZoom(object sender, EventArgs e)
    {
        _dialogEditor.SetGridSize(1 << _toolStripComboBoxZoom.SelectedIndex);
        _dialogEditor.Invalidate();
    }

    private void Checked_Controls(object sender, EventArgs e)
    {
        _dialogEditor.SetShowGrid(_toolStripButtonControls.Checked);
        _dialogEditor.Invalidate();
    }

    private void Checked_Lines(object sender, EventArgs e)
    {
        _dialogEditor.SetOrderingEnabled(_toolStripButtonBasicLines.Checked);
        _dialogEditor.Focus();
    }
    private void alignLeft_Click(object sender, EventArgs e)
    {
        _dialogEditor.AlignItems(DocumentCanvas.AlignMode.Left);
    }

    private void alignCenter_Click(object sender, EventArgs e)
    {
        _dialogEditor.AlignItems(DocumentCanvas.AlignMode.Center);
    }

    private void alignRight_Click(object sender, EventArgs e)
    {
        _dialogEditor.AlignItems(DocumentCanvas.AlignMode.Right);
    }

    private void alignTop_Click(object sender, EventArgs e)
    {
        _dialogEditor.AlignItems(DocumentCanvas.AlignMode.Top);
    }

    private void alignMiddle_Click(object sender, EventArgs e)
    {
        _dialogEditor.AlignItems(DocumentCanvas.AlignMode.Middle);
    }

    private void alignBottom_Click(object sender, EventArgs e)
    {
        _dialogEditor.AlignItems(DocumentCanvas.AlignMode.Bottom);
    }

    private void sameWidth_Click(object sender, EventArgs e)
    {
        _dialogEditor.MatchItemSize(true, false);
    }

    private void sameHeight_Click(object sender, EventArgs e)
    {
        _dialogEditor.MatchItemSize(false, true);
    }

    private void sameSize_Click(object sender, EventArgs e)
    {
        _dialogEditor.MatchItemSize(true, true);
    }

    private void centerHorizontally_Click(object sender, EventArgs e)
    {
        _dialogEditor.CenterSelection(true, false);
    }

    private void centerVertically_Click(object sender, EventArgs e)
    {
        _dialogEditor.CenterSelection(false, true);
    }

    private void spaceAcross_Click(object sender, EventArgs e)
    {
        _dialogEditor.DistributeEvenly(true);
    }

    private void spaceDown_Click(object sender, EventArgs e)
    {
        _dialogEditor.DistributeEvenly(false);
    }

    private void orderPrevious_Click(object sender, EventArgs e)
    {
        _dialogEditor.ReorderSelected(-1);
    }

    private void orderNext_Click(object sender, EventArgs e)
    {
        _dialogEditor.ReorderSelected(1);
    }

    private void delete_Click(object sender, EventArgs e)
    {
        _dialogEditor.DeleteSelection();
    }

    #region ControlListBox

    /// <summary>
    /// Records where a possible drag starts; an index of -1 from a press on empty space stops
    /// MouseMove from dragging.
    /// </summary>
    private void _listControls_MouseDown(object sender, MouseEventArgs e)
    {
        _controlNameDragIndex = _listBoxControls.IndexFromPoint(e.Location);
        _controlNameDragPoint = e.Location;
    }

    private void _listControls_MouseMove(object sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left || _controlNameDragIndex < 0) { return; }

        // No reason to initiate dragging if the mouse didn't actually move
        if (Math.Abs(e.X - _controlNameDragPoint.X) < SystemInformation.DragSize.Width)
        {
            if (Math.Abs(e.Y - _controlNameDragPoint.Y) < SystemInformation.DragSize.Height) { return; }
        }

        var item = (DialogItemTemplate)_listBoxControls.Items[_controlNameDragIndex];
        // Reset before DoDragDrop so one press starts at most one drag.
        _controlNameDragIndex = -1;

        DataObject data = new DataObject();
        // The drag carries only the template caption, which OnItemDropped matches back to a
        // template.
        data.SetData(StringTable.epw(2071056612), item.GetCaption());
        _listBoxControls.DoDragDrop(data, DragDropEffects.Copy);
    }

    private void _listControls_MouseUp(object sender, MouseEventArgs e)
    {
        _controlNameDragIndex = -1;
    }

    /// <summary>
    /// Double-click adds the selected template at a fixed position, 7,7, when a dialog is loaded.
    /// </summary>
    private void OnControlsListBoxDoubleClick(object sender, EventArgs e)
    {
        var item = _listBoxControls.SelectedItem as DialogItemTemplate;
        if (item != null && _dialogResourceItem != null)
        {
            AddItem(item, new Point(7, 7));
        }
    }
    #endregion

    void selectItem_Click(object sender, EventArgs e)
    {
        HandleEditMenuSelection(FindForm(), false);
    }

    void properties_Click(object sender, EventArgs e)
    {
        TestDialog();
    }

    /// <summary>
    /// Wraps a control for the property grid; UpdateProperties uses it as the selector for the
    /// selected controls.
    /// </summary>
    private object GetControlDisplayString(DialogItemRecord controlItem)
    {
        return new ControlProperties(this, controlItem);
    }
    #region Classes

    [Serializable]
    private sealed partial class SortKeyCache
    {
        public static Func<ItemEntry, int> OrderKeySelector;
        public static Func<ItemEntry, int> ThenByKeySelector;
        public static readonly SortKeyCache Instance = new SortKeyCache();

        /// <summary>
        /// A dialog shows its icons at the system icon size, so the image closest to it comes first.
        /// </summary>
        public int GetPrimaryKey(ItemEntry entry)
        {
            return Math.Abs(entry.Definition.GetWidth() - SystemInformation.IconSize.Width);
        }

        /// <summary>
        /// Bit depth, sorted in descending order, so the deepest of equally sized images wins.
        /// </summary>
        public int GetSecondaryKey(ItemEntry entry)
        {
            return entry.Definition.GetBitDepth();
        }
    }

    private sealed partial class ContextMenuState
    {
        public ResourceEditorPanel Owner;
        public ToolStripMenuItem OpenMenuItem;
        public ToolStripMenuItem ImportMenuItem;
        public ToolStripMenuItem ExportMenuItem;
        public ToolStripMenuItem CopyMenuItem;
        public ToolStripMenuItem RenameMenuItem;
        public ToolStripMenuItem PreviousMenuItem;
        public ToolStripMenuItem NextMenuItem;

        public void OnOpenClick(object sender, EventArgs e)
        {
            Owner._dialogEditor.CutSelection();
        }

        public void OnImportClick(object sender, EventArgs e)
        {
            Owner._dialogEditor.CopySelection();
        }

        public void OnExportClick(object sender, EventArgs e)
        {
            Owner._dialogEditor.PasteItems();
        }

        public void OnCopyClick(object sender, EventArgs e)
        {
            Owner._dialogEditor.DeleteSelection();
        }

        public void OnRenameClick(object sender, EventArgs e)
        {
            Owner._dialogEditor.SelectAll();
        }

        public void OnPreviousClick(object sender, EventArgs e)
        {
            Owner._dialogEditor.ReorderSelected(-1);
        }

        public void OnNextClick(object sender, EventArgs e)
        {
            Owner._dialogEditor.ReorderSelected(1);
        }

        public void OnPropertiesClick(object sender, EventArgs e)
        {
            Owner._propertyGrid.Focus();
        }

        /// <summary>
        /// Commands that act on the selection are enabled only while controls are selected.
        /// </summary>
        public void OnOpening(object sender, CancelEventArgs e)
        {
            bool selected = Owner._dialogEditor.GetSelectedItems().Count > 0;
            OpenMenuItem.Enabled = selected;
            ImportMenuItem.Enabled = selected;
            ExportMenuItem.Enabled = Owner._dialogEditor.CanPaste();
            CopyMenuItem.Enabled = selected;
            // Enabled whenever a document is loaded, since its handler selects every control.
            RenameMenuItem.Enabled = Owner._dialogEditor.GetDocument() != null;
            PreviousMenuItem.Enabled = selected;
            NextMenuItem.Enabled = selected;
        }
    }

    private sealed partial class ResourceDiffState
    {
        public List<DialogItemRecord> OriginalNodes;
        public List<DialogItemRecord> EditedNodes;

        /// <summary>
        /// The index must be valid in both lists; UpdateInfoLabel keeps it below the shorter count.
        /// </summary>
        public bool IsChanged(int index)
        {
            return !ValueConversions.ValuesEqual(OriginalNodes[index], EditedNodes[index]);
        }
    }

    private sealed partial class PropertyPickerState
    {
        public DialogBase CurrentResource;
        public ResourceEditorPanel Owner;

        /// <summary>
        /// Index 0 is the dialog itself, so the controls follow one place after their list index.
        /// </summary>
        public void OnItemPicked(int index)
        {
            Owner._dialogEditor.SelectItem(index <= 0 || index > CurrentResource.GetControls().Count ? null : CurrentResource.GetControls()[index - 1]);
            Owner._dialogEditor.Focus();
        }
    }

    private sealed partial class MouseSelectionState
    {
        public TextPositionEventArgs Args;

        /// <summary>
        /// A template matches when its caption equals the dropped text exactly.
        /// </summary>
        public bool Matches(DialogItemTemplate template)
        {
            return template.GetCaption() == Args.GetText();
        }
    }
    #endregion
}
