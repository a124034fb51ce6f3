/*
 * Edits image resources: a single bitmap, icon, cursor or other encoded image, or an icon or
 * cursor group whose members are separate resources. OnBytesLoaded receives the loaded bytes,
 * decides between group and single mode, and fills the image strip and info line. On the first
 * load that has an image, it switches into the pixel editor. Single resources get new bytes back
 * through ApplyData and PushEdit. Group changes rewrite the member resources and the group
 * directory inside one document batch. The updatingEditor flag and the Tag of the X hotspot box
 * keep edit mode, the hotspot boxes and the image list from feeding changes back into one another.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

public sealed partial class ImageResourceEditor : BinaryDocumentView
{
    private ToolStripButton removeButton;
    private ToolStripButton pasteButton;
    private ToolStripDropDownButton addStandardButton;
    /// <summary>
    /// Toolbar items that only make sense for a group. They are collected in Save and shown or
    /// hidden on each load.
    /// </summary>
    private List<ToolStripItem> groupItems;
    /// <summary>
    /// Bytes of the resource as last loaded or applied. ReadOriginalBytes returns them, and
    /// ApplyHotspot may replace them with a rewritten cursor entry.
    /// </summary>
    private byte[] originalData;
    private bool isGroup;
    private FileSystemWatcher watcher;
    private string tempIcoFile;
    /// <summary>
    /// Strip index of the image that was exported for external editing. When the file comes back,
    /// the result goes to this image even if the selection has moved since.
    /// </summary>
    private int currentIconIndex;
    private bool isEditMode;
    private bool editorModified;
    /// <summary>
    /// Index of the group member open in the editor. It is clamped in LoadEditor and restored to
    /// the strip when edit mode ends.
    /// </summary>
    private int editIndex;
    private ToolStripButton isEditModeButton;
    private ToolStripButton findButton;
    private PixelEditorControl bitmapEditor;
    /// <summary>
    /// Set while the editor or its list is being filled, or while the editor's hotspot is copied
    /// into the boxes, so the resulting change events are ignored.
    /// </summary>
    private bool updatingEditor;

    private ImageStrip imageStrip = new ImageStrip();
    private FlowLayoutPanel metaPanel = new FlowLayoutPanel();
    private Label metaLabel = new Label();
    private Label hotspotLabel = new Label();
    private NumericUpDown cursorXNumericUpDown = new NumericUpDown();
    private NumericUpDown cursorYNumericUpDown = new NumericUpDown();
    private List<ItemEntry> iconInfos = new List<ItemEntry>();
    private Timer changedTimer = new Timer();
    /// <summary>
    /// Cleared after the first OnBytesLoaded, so the automatic switch into edit mode happens at
    /// most once.
    /// </summary>
    private bool firstLoad = true;
    private FormatOptions findOptions = new FormatOptions();
    private Panel editorContainerPanel = new Panel();
    private ListBox infoListBox = new ListBox();

    /// <summary>
    /// The ten sizes offered in the Add size drop-down. Each becomes a square image of that width
    /// and height.
    /// </summary>
    private static readonly int[] StandardIconSizes = new int[] { 16, 20, 24, 32, 40, 48, 64, 96, 128, 256 };

    public ImageResourceEditor()
    {
        editorContainerPanel.Dock = DockStyle.Fill;
        editorContainerPanel.Visible = false;

        infoListBox.Dock = DockStyle.Left;
        infoListBox.Width = 130;
        infoListBox.IntegralHeight = false;
        infoListBox.SelectedIndexChanged += ListBox_SelectedIndexChanged;
        editorContainerPanel.Controls.Add(infoListBox);

        imageStrip.Dock = DockStyle.Fill;
        imageStrip.EmptyText = LocalizedStrings.ImageStripEmpty();
        imageStrip.FileDropped += ImageStrip_FileDropped;
        imageStrip.SelectionChanged += ImageStrip_SelectionChanged;

        metaPanel.Dock = DockStyle.Top;
        metaPanel.AutoSize = true;
        metaPanel.Padding = new Padding(4, 4, 4, 2);
        metaPanel.WrapContents = false;

        metaLabel.AutoSize = true;
        metaLabel.Margin = new Padding(3, 6, 20, 3);
        hotspotLabel.Text = LocalizedStrings.Hotspot();
        hotspotLabel.AutoSize = true;
        hotspotLabel.Margin = new Padding(3, 6, 3, 3);
        cursorXNumericUpDown.Width = 60;
        cursorYNumericUpDown.Width = 60;
        cursorXNumericUpDown.Maximum = cursorYNumericUpDown.Maximum = 65535;
        cursorXNumericUpDown.ValueChanged += CursorXNumericUpDown_ValueChanged;
        cursorYNumericUpDown.ValueChanged += CursorYNumericUpDown_ValueChanged;

        metaPanel.Controls.Add(metaLabel);
        metaPanel.Controls.Add(hotspotLabel);
        metaPanel.Controls.Add(cursorXNumericUpDown);
        metaPanel.Controls.Add(new Label { Text = LocalizedStrings.HotspotSeparator(), AutoSize = true, Margin = new Padding(3, 6, 3, 3) });
        metaPanel.Controls.Add(cursorYNumericUpDown);

        // Debounces external file changes: every watcher event restarts this 700 ms timer, and the
        // reload runs only once the events stop.
        changedTimer.Interval = 700;
        changedTimer.Tick += ChangedTimer_Tick;

        Controls.Add(imageStrip);
        Controls.Add(editorContainerPanel);
        // Added last so the Top-docked info panel is laid out before the two Fill controls. Only
        // one of those two is visible at a time.
        Controls.Add(metaPanel);
    }

    /// <summary>
    /// False when there is no current entry, so the hotspot controls stay hidden for an empty view.
    /// </summary>
    private bool IsCursor()
    {
        return GetCurrentEntry() != null && ResourceImageHelper.IsCursorResource(GetCurrentEntry());
    }

    /// <summary>
    /// Group edits are written straight into the document's resources, so the base modified state
    /// counts only for single resources. Pending pixel edits count in either mode.
    /// </summary>
    public override bool IsModified => isEditMode && editorModified || !isGroup && base.IsModified;

    /// <summary>
    /// The pixel canvas gets the first chance to undo. Only when it has nothing to undo does the
    /// base document history apply.
    /// </summary>
    public override bool CanUndo => isEditMode && bitmapEditor.GetCanvas().CanUndo() || base.CanUndo;

    public override bool CanRedo => isEditMode && bitmapEditor.GetCanvas().CanRedo() || base.CanRedo;

    public override void Undo()
    {
        if (isEditMode && bitmapEditor.GetCanvas().CanUndo())
        {
            bitmapEditor.GetCanvas().Undo();
            return;
        }
        base.Undo();
    }

    public override void Redo()
    {
        if (isEditMode && bitmapEditor.GetCanvas().CanRedo())
        {
            bitmapEditor.GetCanvas().Redo();
            return;
        }
        base.Redo();
    }

    public bool IsEditing()
    {
        return isEditMode;
    }

    public PixelEditorControl GetEditor()
    {
        return bitmapEditor;
    }

    /// <summary>
    /// Only refreshes the canvas, and only once the editor has been created lazily by SetEditMode.
    /// </summary>
    public override void NotifyWordWrapChanged()
    {
        if (bitmapEditor != null)
            bitmapEditor.RefreshCanvas();
    }

    /// <summary>
    /// Pending pixel edits are encoded on demand. For a group this also writes the edited member
    /// and the directory through UpdateEntry, and clears editorModified.
    /// </summary>
    public override byte[] GetModifiedData()
    {
        if (isEditMode && editorModified)
            return BuildEditedData();
        return base.GetModifiedData();
    }

    /// <summary>
    /// Claims the find key only for a group whose image list has items and only when the key came
    /// from inside this view. Returning true stops further handling.
    /// </summary>
    public override bool ProcessHostKey(Control sender, IWin32Window window, bool reverse)
    {
        if (!isGroup || infoListBox.Items.Count == 0 || !TextFinder.IsControlWithin(this, sender)) return false;
        FindInImageList(window, reverse);
        return true;
    }

    /// <summary>
    /// Searches the list's display texts, starting from the current selection and wrapping around.
    /// SelectListItem receives the index of the match.
    /// </summary>
    private void FindInImageList(IWin32Window window, bool reverse)
    {
        List<string> list = new List<string>();
        foreach (object item in infoListBox.Items) list.Add(Convert.ToString(item));
        TextFinder.FindInListWrapped(window, findOptions, reverse, list, infoListBox.SelectedIndex, SelectListItem);
    }

    /// <summary>
    /// Builds this view's toolbar. The edit button reflects the current mode, and Find stays hidden
    /// until LoadEditor shows it for groups.
    /// </summary>
    public override void Save(ToolStripBar bar)
    {
        findButton = bar.AddButton(LocalizedStrings.Find(), IconCache.GetWarningIcon(), FindButton_Click, LocalizedStrings.FindToolTip());
        findButton.Visible = false;

        isEditModeButton = bar.AddButton(LocalizedStrings.EditImage(), IconCache.GetDeleteIcon(), EditButton_Click, LocalizedStrings.EditImageTooltip());
        isEditModeButton.Checked = isEditMode;
        bar.AddSeparator();

        bar.AddButton(LocalizedStrings.ImportImage(), IconCache.GetSearchIcon(), ImportButton_Click, LocalizedStrings.ImportImageTooltip());
        pasteButton = bar.AddButton(LocalizedStrings.PasteImage(), IconCache.GetPasteIcon(), PasteButton_Click, LocalizedStrings.PasteImageTooltip());
        bar.AddButton(LocalizedStrings.EditExternally(), IconCache.GetCopyIcon(), ExternalEditButton_Click, LocalizedStrings.EditExternallyTooltip());

        // The group's buttons are made before Open gives the entry; loading shows them for a
        // group.
        int firstGroupItem = bar.Items.Count;
        bar.AddSeparator();
        addStandardButton = new ToolStripDropDownButton(LocalizedStrings.AddSize(), IconCache.GetAddIcon()) { DisplayStyle = ToolStripItemDisplayStyle.ImageAndText, ToolTipText = LocalizedStrings.AddSizeTooltip() };
        foreach (int size in StandardIconSizes)
        {
            // Copied into a local so each menu item's lambda adds its own size.
            int localSize = size;
            addStandardButton.DropDownItems.Add(string.Format(StringTable.Get(2071064077), size), null, (sender, e) => AddStandardSize(localSize));
        }
        addStandardButton.DropDownItems.Add(new ToolStripSeparator());
        addStandardButton.DropDownItems.Add(LocalizedStrings.CustomSize(), null, CustomSize_Click);
        bar.Items.Add(addStandardButton);

        removeButton = bar.AddButton(LocalizedStrings.RemoveImage(), IconCache.GetRemoveIcon(), RemoveButton_Click, LocalizedStrings.RemoveImageTooltip());
        bar.AddButton(LocalizedStrings.ReplaceAll(), IconCache.GetLinkIcon(), ReplaceAllButton_Click, LocalizedStrings.ReplaceAllTooltip());
        // Everything added from firstGroupItem on is group-only: the separator, the Add size
        // drop-down, Remove and Replace all.
        groupItems = bar.Items.Cast<ToolStripItem>().Skip(firstGroupItem).ToList();
        groupItems.ForEach(item => item.Visible = false);
    }

    /// <summary>
    /// Accepts any path whose extension the factory knows. Navigate then loads it as a replacement
    /// image.
    /// </summary>
    public override bool CanNavigate(string path)
    {
        return ResourceEditorFactory.HasKnownExtension(path);
    }

    public override void Navigate(string path)
    {
        // A failed load has already shown its error and returned null, so nothing is replaced.
        Bitmap bitmap = LoadImageFileSafe(path);
        if (bitmap != null)
        {
            using (bitmap)
                ReplaceImage(bitmap);
        }
    }

    /// <summary>
    /// Central reload step, called by the host and also by ApplyData and SetEditMode. In edit mode
    /// it refreshes the editor, except on the first load.
    /// </summary>
    protected override void OnBytesLoaded(byte[] data)
    {
        originalData = data;
        isGroup = ResourceImageHelper.IsGroupResource(GetCurrentEntry());
        // The toolbar may not exist yet, in which case Save creates these items hidden.
        groupItems?.ForEach(item => item.Visible = isGroup);
        hotspotLabel.Visible = cursorXNumericUpDown.Visible = cursorYNumericUpDown.Visible = IsCursor();
        // Index 3 is the separator label between the X and Y boxes, as added in the constructor.
        // It shows and hides with them.
        metaPanel.Controls[3].Visible = IsCursor();
        if (isGroup)
        {
            int index = imageStrip.SelectedIndex;
            iconInfos = ResourceImageHelper.GetIconEntries(GetCurrentEntry());
            imageStrip.SetImages(iconInfos.Select(ToBitmapPair).ToList());
            // Keeps the previous strip selection within the new range. For example, -1 becomes 0,
            // and 5 with three images becomes 2. With no images the result is -1.
            imageStrip.SelectedIndex = Math.Min(Math.Max(0, index), iconInfos.Count - 1);
        }
        else
        {
            imageStrip.SetImage(DecodeBitmap(data));
        }
        UpdateInfo();
        bool wasFirstLoad = firstLoad;
        firstLoad = false;
        if (wasFirstLoad)
        {
            if (HasImages())
            {
                // First load with something to show opens straight into the pixel editor.
                // SetEditMode loads the editor itself, so the method returns here.
                SetEditMode(true);
                return;
            }
        }
        else if (isEditMode)
        {
            LoadEditor();
        }
    }

    /// <summary>
    /// A group counts its member entries, even ones drawn as placeholders. A single resource needs
    /// a decoded image.
    /// </summary>
    private bool HasImages()
    {
        if (isGroup)
            return iconInfos.Count > 0;
        return imageStrip.SelectedImage != null;
    }

    protected override byte[] ReadOriginalBytes()
    {
        return originalData;
    }

    /// <summary>
    /// While this runs, the X box's Tag is non-null, so setting the hotspot values here does not
    /// write them back through ApplyHotspot. Nested calls keep the marker set.
    /// </summary>
    private void UpdateInfo()
    {
        bool wasUpdating = cursorXNumericUpDown.Tag != null;
        cursorXNumericUpDown.Tag = this;
        try
        {
            if (isGroup)
            {
                int index = imageStrip.SelectedIndex;
                if (index >= 0 && index < iconInfos.Count)
                {
                    ItemEntry entry = iconInfos[index];
                    // The plural suffix is empty when the group holds exactly one image.
                    metaLabel.Text = string.Format(LocalizedStrings.GroupInfoFormat(), iconInfos.Count, iconInfos.Count == 1 ? string.Empty : LocalizedStrings.PluralSuffix(), entry.Code, entry.Definition);
                    cursorXNumericUpDown.Value = entry.Definition.HotspotX;
                    cursorYNumericUpDown.Value = entry.Definition.HotspotY;
                }
                else
                {
                    metaLabel.Text = LocalizedStrings.NoImageSelected();
                }
                if (removeButton != null)
                    removeButton.Enabled = index >= 0 && iconInfos.Count > 1;
                return;
            }

            Bitmap image = imageStrip.SelectedImage;
            string details = string.Empty;
            switch (GetCurrentEntry().GetResourceType())
            {
                case Win32Resources.ResourceTypes.RT_BITMAP:
                    PageMargins info = IconCodec.ParseImageInfo(originalData);
                    details = string.Format(StringTable.Get(2071064125), info.BottomMargin);
                    break;
                case Win32Resources.ResourceTypes.RT_ICON:
                    details = string.Format(StringTable.Get(2071064105), IconCodec.GetBitsPerPixel(originalData), IconCodec.IsPngData(originalData) ? StringTable.Get(2071043467) : string.Empty);
                    break;
                case Win32Resources.ResourceTypes.RT_CURSOR:
                    IconImage2 cursor = IconCodec.ParseCursorEntry(originalData);
                    details = string.Format(StringTable.Get(2071064132), cursor.GetBitCount());
                    cursorXNumericUpDown.Value = cursor.HotspotX;
                    cursorYNumericUpDown.Value = cursor.HotspotY;
                    break;
                default:
                    // For other data kinds the extension is shown without its dot and uppercased,
                    // so ".png" becomes "PNG".
                    details = StringTable.Get(2071037266) + ResourceNames.GetDataKind(GetCurrentEntry()).TrimStart('.').ToUpperInvariant() + StringTable.Get(2071064180);
                    break;
            }
            metaLabel.Text = image == null ? LocalizedStrings.NoImage() : string.Format(LocalizedStrings.ImageInfoFormat(), image.Width, image.Height, details, originalData.Length);
        }
        catch (Exception)
        {
            metaLabel.Text = LocalizedStrings.InvalidImageData();
        }
        finally
        {
            cursorXNumericUpDown.Tag = wasUpdating ? this : null;
        }
    }

    /// <summary>
    /// Returns null instead of throwing on undecodable data, so the strip and editor show the empty
    /// state. A cursor entry is first unwrapped to its image bytes and then decoded as icon data.
    /// </summary>
    private Bitmap DecodeBitmap(byte[] data)
    {
        try
        {
            switch (GetCurrentEntry().GetResourceType())
            {
                case Win32Resources.ResourceTypes.RT_BITMAP:
                    return IconCodec.LoadDibImage(data);
                case Win32Resources.ResourceTypes.RT_ICON:
                    return IconCodec.LoadIconAsBitmap(data);
                case Win32Resources.ResourceTypes.RT_CURSOR:
                    return IconCodec.LoadIconAsBitmap(IconCodec.ParseCursorEntry(data).Data);
                default:
                    return ResourceImageHelper.DecodeBytes(data);
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Group members that cannot be decoded still get a thumbnail: a 16×16 misty-rose square
    /// crossed in red. The list then keeps one image per entry.
    /// </summary>
    private static Bitmap LoadIconOrPlaceholder(byte[] data)
    {
        try
        {
            return IconCodec.LoadIconAsBitmap(data);
        }
        catch (Exception)
        {
            Bitmap placeholder = new Bitmap(16, 16);
            using (Graphics graphics = Graphics.FromImage(placeholder))
            {
                graphics.Clear(Color.MistyRose);
                graphics.DrawLine(Pens.Red, 0, 0, 15, 15);
                graphics.DrawLine(Pens.Red, 15, 0, 0, 15);
            }
            return placeholder;
        }
    }

    /// <summary>
    /// Pairs each group member's text form with its thumbnail for the image strip.
    /// </summary>
    private static KeyValuePair<string, Bitmap> ToBitmapPair(ItemEntry entry)
    {
        return new KeyValuePair<string, Bitmap>(entry.Definition.ToString(), LoadIconOrPlaceholder(entry.Definition.Data));
    }

    /// <summary>
    /// Pairs each member's resource id with its definition, as WriteIconFile expects.
    /// </summary>
    private static KeyValuePair<ushort, IconImage2> ToHotspotPair(ItemEntry entry)
    {
        return new KeyValuePair<ushort, IconImage2>(entry.Code, entry.Definition);
    }

    /// <summary>
    /// Accepts a size from 1 to 256, the largest a group directory can hold.
    /// </summary>
    private static string StringSelector(string text)
    {
        int size;
        return int.TryParse(text.Trim(), out size) && size >= 1 && size <= 256 ? null : LocalizedStrings.InvalidNumber();
    }

    /// <summary>
    /// Used to find the member with the largest pixel area, whose hotspot AddSize scales.
    /// </summary>
    private static int DescendingAreaKey(ItemEntry entry)
    {
        return entry.Definition.GetWidth() * entry.Definition.GetHeight();
    }

    /// <summary>
    /// Sort keys for group order: widest first, then deeper bit depth first among equal widths.
    /// </summary>
    private static int PrimarySizeKey(ItemEntry entry)
    {
        return entry.Definition.GetWidth();
    }

    private static int SecondarySizeKey(ItemEntry entry)
    {
        return entry.Definition.GetBitDepth();
    }

    /// <summary>
    /// Leaving edit mode with changes first encodes them. If that fails, the error is shown, the
    /// button is re-checked and the view stays in edit mode.
    /// </summary>
    public void SetEditMode(bool editing)
    {
        if (editing == isEditMode) return;
        byte[] data = null;
        if (!editing && editorModified)
        {
            try
            {
                data = BuildEditedData();
            }
            catch (Exception ex)
            {
                ExportDialogs.ShowError(FindForm(), LocalizedStrings.ConvertImageError(), ex);
                isEditModeButton.Checked = true;
                return;
            }
        }
        using (WindowRedraw.SuspendRedraw(this))
        {
            // Cleared before the data is applied, so the OnBytesLoaded calls below do not reload
            // the editor that is being left.
            isEditMode = editing;
            if (!editing)
            {
                if (data != null && !isGroup)
                {
                    // For a single resource the encoded bytes go in as a new edit. For a group,
                    // BuildEditedData has already written the member, so the group is reloaded
                    // from its current data.
                    ApplyData(data);
                }
                else if (isGroup)
                {
                    // Restores the strip to the member that was being edited before the group is
                    // reloaded.
                    imageStrip.SelectedIndex = editIndex;
                    OnBytesLoaded(GetCurrentEntry().GetData());
                }
            }
            if (editing && bitmapEditor == null)
            {
                // The editor is created on first use and kept afterwards. Its content events drive
                // editorModified.
                bitmapEditor = new PixelEditorControl();
                bitmapEditor.AddContentChanged(BitmapEditor_ContentChanged);
                editorContainerPanel.Controls.Add(bitmapEditor);
                bitmapEditor.BringToFront();
            }
            editorContainerPanel.Visible = editing;
            imageStrip.Visible = !editing;
            if (editing)
            {
                editIndex = imageStrip.SelectedIndex;
                LoadEditor();
            }
            else
            {
                editorModified = false;
            }
        }
        if (isEditModeButton != null)
            isEditModeButton.Checked = editing;
        RaiseContentChanged();
    }

    /// <summary>
    /// Fills the editor from the current data. updatingEditor is set for the whole load, so list
    /// selection and hotspot events raised while filling are ignored.
    /// </summary>
    private void LoadEditor()
    {
        updatingEditor = true;
        try
        {
            Bitmap image = null;
            Point? hotspot = null;
            bool indexed = false;
            int maxSize = 0;
            if (findButton != null)
                findButton.Visible = isGroup;
            if (isGroup)
            {
                infoListBox.Visible = true;
                infoListBox.BeginUpdate();
                infoListBox.Items.Clear();
                foreach (ItemEntry entry in iconInfos)
                    infoListBox.Items.Add(string.Format(StringTable.Get(2071064184), entry.Definition.GetWidth(), entry.Definition.GetHeight(), entry.Definition.GetBitCount()));
                infoListBox.EndUpdate();
                // Clamps the remembered index to the member count. For example, 5 with three
                // members becomes 2, and any value with no members becomes -1, which leaves the
                // editor empty.
                editIndex = Math.Min(Math.Max(0, editIndex), iconInfos.Count - 1);
                if (editIndex >= 0)
                {
                    infoListBox.SelectedIndex = editIndex;
                    IconImage2 definition = iconInfos[editIndex].Definition;
                    image = LoadIconOrPlaceholder(definition.Data);
                    if (IsCursor())
                        hotspot = new Point(definition.HotspotX, definition.HotspotY);
                }
                maxSize = 256;
            }
            else
            {
                infoListBox.Visible = false;
                image = DecodeBitmap(originalData);
                switch (GetCurrentEntry().GetResourceType())
                {
                    case Win32Resources.ResourceTypes.RT_BITMAP:
                        // A bitmap is edited as indexed when its parsed BottomMargin value is
                        // below 32. The same value is passed back when encoding in
                        // BuildEditedData.
                        indexed = IconCodec.ParseImageInfo(originalData).BottomMargin < 32;
                        break;
                    case Win32Resources.ResourceTypes.RT_ICON:
                        maxSize = 256;
                        break;
                    case Win32Resources.ResourceTypes.RT_CURSOR:
                        IconImage2 cursor = IconCodec.ParseCursorEntry(originalData);
                        hotspot = new Point(cursor.HotspotX, cursor.HotspotY);
                        maxSize = 256;
                        break;
                }
            }
            // The decoded image is disposed once SetImage returns. A null image is allowed by the
            // using statement.
            using (image)
                bitmapEditor.SetImage(image, hotspot, indexed, maxSize);
            // A freshly loaded image counts as unmodified even if SetImage raised content events.
            editorModified = false;
        }
        finally
        {
            updatingEditor = false;
        }
    }

    /// <summary>
    /// Copies the canvas hotspot into the boxes with updatingEditor set, so ApplyHotspot does not
    /// push the same point back to the canvas.
    /// </summary>
    private void OnEditorContentChanged()
    {
        editorModified = bitmapEditor.GetCanvas().IsModified();
        Point? hotspot = bitmapEditor.GetCanvas().GetHotspot();
        if (hotspot.HasValue)
        {
            updatingEditor = true;
            try
            {
                cursorXNumericUpDown.Value = hotspot.Value.X;
                cursorYNumericUpDown.Value = hotspot.Value.Y;
            }
            finally
            {
                updatingEditor = false;
            }
        }
        RaiseContentChanged();
    }

    private void OnListSelectionChanged()
    {
        // Ignored while the list is being filled, when nothing is selected, or when the selection
        // has not changed. Reverting after a failure below lands in the last case.
        if (updatingEditor || infoListBox.SelectedIndex < 0 || infoListBox.SelectedIndex == editIndex) return;
        int index = infoListBox.SelectedIndex;
        if (editorModified)
        {
            try
            {
                // Commits the current member's pixel edits before switching, because
                // BuildEditedData writes group members as a side effect.
                BuildEditedData();
            }
            catch (Exception ex)
            {
                ExportDialogs.ShowError(FindForm(), LocalizedStrings.ConvertImageError(), ex);
                infoListBox.SelectedIndex = editIndex;
                return;
            }
        }
        editIndex = index;
        imageStrip.SelectedIndex = index;
        LoadEditor();
        RaiseContentChanged();
    }

    /// <summary>
    /// Encodes the editor's image for the current resource type. For a group it also stores the
    /// result into the edited member and returns the rewritten group data.
    /// </summary>
    private byte[] BuildEditedData()
    {
        using (Bitmap image = bitmapEditor.GetImage())
        {
            Point? editorHotspot = bitmapEditor.GetCanvas().GetHotspot();
            Point hotspot = editorHotspot.HasValue ? editorHotspot.GetValueOrDefault() : Point.Empty;
            if (isGroup)
            {
                // An out-of-range index has no member to write to, so the group's data is returned
                // unchanged.
                if (editIndex < 0 || editIndex >= iconInfos.Count)
                    return GetCurrentEntry().GetData();
                ItemEntry entry = iconInfos[editIndex];
                // PNG encoding is kept when the member was PNG, and forced for images 256 pixels
                // or wider.
                IconImage2 updated = new IconImage2 { Data = IconCodec.BitmapToImageBytes(image, IconCodec.IsPngData(entry.Definition.Data) || image.Width >= 256) };
                updated.HotspotX = (ushort)hotspot.X;
                updated.HotspotY = (ushort)hotspot.Y;
                // Cleared before UpdateEntry so that change notifications raised by the write see
                // no pending edits.
                editorModified = false;
                UpdateEntry(editIndex, updated);
                return GetCurrentEntry().GetData();
            }
            switch (GetCurrentEntry().GetResourceType())
            {
                case Win32Resources.ResourceTypes.RT_BITMAP:
                    // Re-encodes the bitmap with the BottomMargin value parsed from the original
                    // bytes.
                    return IconCodec.BitmapToIndexedDib(image, IconCodec.ParseImageInfo(originalData).BottomMargin);
                case Win32Resources.ResourceTypes.RT_ICON:
                    return IconCodec.BitmapToImageBytes(image, IconCodec.IsPngData(originalData) || image.Width >= 256);
                case Win32Resources.ResourceTypes.RT_CURSOR:
                    return IconCodec.FormatCursorEntry(new IconImage2 { Data = IconCodec.BitmapToImageBytes(image, image.Width >= 256), HotspotX = (ushort)hotspot.X, HotspotY = (ushort)hotspot.Y });
                default:
                    return ResourceImageHelper.EncodeImage(image, ResourceNames.GetDataKind(GetCurrentEntry()));
            }
        }
    }

    /// <summary>
    /// Puts a new picture in place of the selected image, keeping its size, format and hotspot. Any
    /// failure is reported instead of thrown.
    /// </summary>
    private void ReplaceImage(Bitmap image)
    {
        try
        {
            if (isGroup)
            {
                int index = imageStrip.SelectedIndex;
                if (index < 0 || index >= iconInfos.Count)
                {
                    // With no valid selection the picture becomes a new member whose size is its
                    // larger side capped at 256. For example, 300×200 gives 256 and 48×32 gives
                    // 48.
                    AddSize(image, Math.Min(256, Math.Max(image.Width, image.Height)));
                    return;
                }
                ItemEntry entry = iconInfos[index];
                IconImage2 replacement = CreateIconImage(image, entry.Definition.GetWidth(), entry.Definition.GetHeight(), IconCodec.IsPngData(entry.Definition.Data));
                replacement.HotspotX = entry.Definition.HotspotX;
                replacement.HotspotY = entry.Definition.HotspotY;
                UpdateEntry(index, replacement);
                return;
            }
            ApplyData(EncodeForType(image));
        }
        catch (Exception ex)
        {
            ExportDialogs.ShowError(FindForm(), LocalizedStrings.OpenImage(), ex);
        }
    }

    /// <summary>
    /// Icons and cursors are resized to the original image's dimensions, and a cursor keeps its
    /// hotspot. Bitmaps and other kinds take the picture at its own size.
    /// </summary>
    private byte[] EncodeForType(Bitmap image)
    {
        switch (GetCurrentEntry().GetResourceType())
        {
            case Win32Resources.ResourceTypes.RT_BITMAP:
                return IconCodec.BitmapToDib(image);
            case Win32Resources.ResourceTypes.RT_ICON:
                Size size = IconCodec.GetImageSize(originalData);
                return CreateIconImage(image, size.Width, size.Height, IconCodec.IsPngData(originalData)).Data;
            case Win32Resources.ResourceTypes.RT_CURSOR:
                IconImage2 cursor = IconCodec.ParseCursorEntry(originalData);
                IconImage2 replacement = CreateIconImage(image, cursor.GetWidth(), cursor.GetHeight(), false);
                replacement.HotspotX = cursor.HotspotX;
                replacement.HotspotY = cursor.HotspotY;
                return IconCodec.FormatCursorEntry(replacement);
            default:
                return ResourceImageHelper.EncodeImage(image, ResourceNames.GetDataKind(GetCurrentEntry()));
        }
    }

    /// <summary>
    /// Zero dimensions are raised to 1 before resizing. PNG is used when requested or when the
    /// width is 256 or more.
    /// </summary>
    private static IconImage2 CreateIconImage(Bitmap source, int width, int height, bool png)
    {
        using (Bitmap resized = ResourceImageHelper.ResizeBitmap(source, Math.Max(1, width), Math.Max(1, height)))
            return new IconImage2 { Data = IconCodec.BitmapToImageBytes(resized, png || width >= 256) };
    }

    /// <summary>
    /// The view is refreshed first, so originalData holds the new bytes by the time PushEdit
    /// records the edit.
    /// </summary>
    private void ApplyData(byte[] data)
    {
        OnBytesLoaded(data);
        PushEdit();
    }

    /// <summary>
    /// Runs from either hotspot box. It does nothing while the view is busy, while UpdateInfo is
    /// filling the boxes, or for non-cursor resources.
    /// </summary>
    private void ApplyHotspot()
    {
        if (IsBusy() || cursorXNumericUpDown.Tag != null || !IsCursor()) return;
        // These casts fit because both boxes allow only 0 to 65535.
        ushort x = (ushort)cursorXNumericUpDown.Value;
        ushort y = (ushort)cursorYNumericUpDown.Value;
        if (isEditMode)
        {
            // In edit mode the hotspot belongs to the canvas and is saved with the pixels. The
            // check skips echoes from OnEditorContentChanged.
            if (!updatingEditor)
                bitmapEditor.GetCanvas().SetHotspot(new Point(x, y));
            return;
        }
        if (isGroup)
        {
            int index = imageStrip.SelectedIndex;
            if (index < 0 || index >= iconInfos.Count) return;
            IconImage2 current = iconInfos[index].Definition;
            // Unchanged values write nothing, so reloading the boxes causes no document change.
            if (current.HotspotX == x && current.HotspotY == y) return;
            UpdateEntry(index, new IconImage2 { Data = current.Data, HotspotX = x, HotspotY = y });
            return;
        }
        // A single cursor has only its hotspot header rewritten. The image bytes are kept.
        IconImage2 cursor = IconCodec.ParseCursorEntry(originalData);
        if (cursor.HotspotX != x || cursor.HotspotY != y)
        {
            cursor.HotspotX = x;
            cursor.HotspotY = y;
            originalData = IconCodec.FormatCursorEntry(cursor);
            PushEdit();
        }
    }

    /// <summary>
    /// Member resources of a cursor group are typed as cursors, all others as icons.
    /// </summary>
    private ResourceId GetImageType()
    {
        return new ResourceId(IsCursor() ? Win32Resources.ResourceTypes.RT_CURSOR : Win32Resources.ResourceTypes.RT_ICON);
    }

    /// <summary>
    /// Cursor members carry a hotspot header written by FormatCursorEntry. Icon members are the raw
    /// image bytes.
    /// </summary>
    private byte[] EncodeEntryData(IconImage2 image)
    {
        if (!IsCursor())
            return image.Data;
        return IconCodec.FormatCursorEntry(image);
    }

    /// <summary>
    /// Writes the member resource first, then rebuilds the directory from the updated list. Both
    /// writes sit inside one batch that is ended even if encoding throws.
    /// </summary>
    private void UpdateEntry(int index, IconImage2 image)
    {
        ResourceDocument document = GetCurrentEntry().GetProject();
        document.BeginBatch();
        try
        {
            iconInfos[index].Owner.SetData(EncodeEntryData(image));
            iconInfos[index].Definition = image;
            GetCurrentEntry().SetData(BuildGroupData(iconInfos));
        }
        finally
        {
            document.EndBatch();
        }
    }

    private byte[] BuildGroupData(IList<ItemEntry> entries)
    {
        return IconCodec.WriteIconFile(entries.Select(ToHotspotPair).ToList(), IsCursor());
    }

    /// <summary>
    /// The largest existing member is scaled to the chosen size. An empty group falls back to
    /// asking for an image file and a size.
    /// </summary>
    private void AddStandardSize(int size)
    {
        Bitmap source = GetLargestImage();
        if (source == null)
        {
            AddCustomSize();
            return;
        }
        using (source)
            AddSize(source, size);
    }

    private void AddCustomSize()
    {
        Bitmap bitmap = PromptImageFile(LocalizedStrings.SelectSourceImage());
        if (bitmap == null) return;
        using (bitmap)
        {
            int largest = Math.Max(bitmap.Width, bitmap.Height);
            // The suggested size is the image's larger side, capped at 256. An answer that is
            // not a number is ignored.
            string answer = InputPrompt.Show(FindForm(), LocalizedStrings.AddSizeTitle(), LocalizedStrings.SizePrompt(), Math.Min(256, largest).ToString(), StringSelector);
            int size;
            if (answer != null && int.TryParse(answer.Trim(), out size))
                AddSize(bitmap, size);
        }
    }

    private void AddSize(Bitmap source, int size)
    {
        // Adding a width that already exists needs confirmation. Yes adds a second member of that
        // width.
        if (iconInfos.Any(e => e.Definition.GetWidth() == size) && MessageBox.Show(FindForm(), string.Format(LocalizedStrings.SizeExistsFormat(), size), LocalizedStrings.AddSize(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            return;
        try
        {
            IconImage2 created = CreateIconImage(source, size, size, size >= 256);
            if (IsCursor())
            {
                ItemEntry largest = iconInfos.OrderByDescending(DescendingAreaKey).FirstOrDefault();
                if (largest != null && largest.Definition.GetWidth() > 0)
                {
                    // Scales the hotspot of the largest-area member to the new size with integer
                    // division. For example, (10, 20) on a 32×32 image gives (15, 30) at 48.
                    created.HotspotX = (ushort)(largest.Definition.HotspotX * size / largest.Definition.GetWidth());
                    created.HotspotY = (ushort)(largest.Definition.HotspotY * size / Math.Max(1, largest.Definition.GetHeight()));
                }
            }
            ResourceDocument document = GetCurrentEntry().GetProject();
            document.BeginBatch();
            try
            {
                // The new member gets the next free id for its type and the group's language. It
                // is created in the same batch as the directory rewrite.
                ushort id = document.GetNextFreeId(GetImageType());
                ResourceEntry5 resource = document.AddEntry(GetImageType(), new ResourceId((uint)id), GetCurrentEntry().GetLanguage(), EncodeEntryData(created));
                List<ItemEntry> entries = new List<ItemEntry>(iconInfos);
                entries.Add(new ItemEntry { Code = id, Definition = created, Owner = resource });
                // Keeps the directory ordered widest first, then by bit depth.
                entries = entries.OrderByDescending(PrimarySizeKey).ThenByDescending(SecondarySizeKey).ToList();
                GetCurrentEntry().SetData(BuildGroupData(entries));
            }
            finally
            {
                document.EndBatch();
            }
        }
        catch (Exception ex)
        {
            ExportDialogs.ShowError(FindForm(), LocalizedStrings.AddSizeTitle(), ex);
        }
    }

    /// <summary>
    /// Removes the selected member from the directory, never the last one.
    /// </summary>
    private void RemoveSelectedImage()
    {
        int index = imageStrip.SelectedIndex;
        if (index < 0 || index >= iconInfos.Count || iconInfos.Count < 2) return;
        ItemEntry removed = iconInfos[index];
        ResourceDocument document = GetCurrentEntry().GetProject();
        document.BeginBatch();
        try
        {
            List<ItemEntry> entries = new List<ItemEntry>(iconInfos);
            entries.RemoveAt(index);
            GetCurrentEntry().SetData(BuildGroupData(entries));
            // The member resource is marked only when no other group in the document still lists
            // its id, since groups can share members.
            if (!document.GetLiveEntries().Any(r => r != GetCurrentEntry() && ResourceImageHelper.IsGroupResource(r) && ResourceImageHelper.GetIconEntries(r).Any(e => e.Code == removed.Code)))
                removed.Owner.Mark();
        }
        finally
        {
            document.EndBatch();
        }
    }

    /// <summary>
    /// Resizes one chosen file to every member's own dimensions. Each member keeps its PNG state
    /// and hotspot, and all members and the directory are written in one batch.
    /// </summary>
    private void ReplaceAllImages()
    {
        Bitmap bitmap = PromptImageFile(StringTable.Get(2071064465));
        if (bitmap == null) return;
        using (bitmap)
        {
            ResourceDocument document = GetCurrentEntry().GetProject();
            document.BeginBatch();
            try
            {
                foreach (ItemEntry entry in iconInfos)
                {
                    IconImage2 replacement = CreateIconImage(bitmap, entry.Definition.GetWidth(), entry.Definition.GetHeight(), IconCodec.IsPngData(entry.Definition.Data));
                    replacement.HotspotX = entry.Definition.HotspotX;
                    replacement.HotspotY = entry.Definition.HotspotY;
                    entry.Owner.SetData(EncodeEntryData(replacement));
                    entry.Definition = replacement;
                }
                GetCurrentEntry().SetData(BuildGroupData(iconInfos));
            }
            catch (Exception ex)
            {
                ExportDialogs.ShowError(FindForm(), LocalizedStrings.ReplaceAllError(), ex);
            }
            finally
            {
                document.EndBatch();
            }
        }
    }

    /// <summary>
    /// Picks the widest member, with the deepest bit depth among equal widths. The caller owns and
    /// disposes the returned bitmap.
    /// </summary>
    private Bitmap GetLargestImage()
    {
        ItemEntry largest = iconInfos.OrderByDescending(PrimarySizeKey).ThenByDescending(SecondarySizeKey).FirstOrDefault();
        if (largest != null)
            return LoadIconOrPlaceholder(largest.Definition.Data);
        return null;
    }

    private void ImportImage()
    {
        Bitmap bitmap = PromptImageFile(LocalizedStrings.OpenImage());
        if (bitmap != null)
        {
            using (bitmap)
                ReplaceImage(bitmap);
        }
    }

    private void PasteImage()
    {
        Bitmap bitmap = ClipboardImages.GetImage();
        if (bitmap == null)
        {
            MessageBox.Show(FindForm(), LocalizedStrings.ClipboardEmpty(), LocalizedStrings.ClipboardEmptyTitle(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return;
        }
        using (bitmap)
            ReplaceImage(bitmap);
    }

    /// <summary>
    /// Returns null when the dialog is cancelled or when the file fails to load. In the second case
    /// the error has already been shown.
    /// </summary>
    private Bitmap PromptImageFile(string title)
    {
        OpenFileDialog dialog = new OpenFileDialog();
        try
        {
            dialog.Title = title;
            dialog.Filter = ResourceImageHelper.GetProductName();
            return dialog.ShowDialog(FindForm()) == DialogResult.OK ? LoadImageFileSafe(dialog.FileName) : null;
        }
        finally
        {
            dialog.Dispose();
        }
    }

    private Bitmap LoadImageFileSafe(string fileName)
    {
        try
        {
            return ResourceImageHelper.LoadImageFile(fileName);
        }
        catch (Exception ex)
        {
            ExportDialogs.ShowError(FindForm(), LocalizedStrings.OpenImage(), ex);
            return null;
        }
    }

    /// <summary>
    /// Exports the selected image as PNG to a temp folder, watches that one file and opens it in
    /// the shell. Saved changes come back through ReloadExternalFile.
    /// </summary>
    private void EditExternally()
    {
        Bitmap image = imageStrip.SelectedImage;
        if (image == null) return;
        try
        {
            // Only one export is watched at a time; a new export replaces the previous watcher.
            StopWatcher();
            string directoryName = Path.Combine(Path.GetTempPath(), StringTable.Get(2071064498), StringTable.Get(2071055431));
            Directory.CreateDirectory(directoryName);
            // Group exports add the member index to the file name, so different members get
            // different files.
            tempIcoFile = Path.Combine(directoryName, ResourceNames.GetFileName(GetCurrentEntry()) + (isGroup ? StringTable.Get(2071064489) + imageStrip.SelectedIndex.ToString() : string.Empty) + StringTable.Get(2071050312));
            currentIconIndex = imageStrip.SelectedIndex;
            File.WriteAllBytes(tempIcoFile, ResourceImageHelper.EncodeAsPng(image));
            watcher = new FileSystemWatcher(directoryName, Path.GetFileName(tempIcoFile));
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite;
            // Watcher events are marshalled to this control's thread, so the handlers can touch
            // the timer and UI directly.
            watcher.SynchronizingObject = this;
            watcher.Changed += OnFileChanged;
            watcher.Created += OnFileCreated;
            watcher.Renamed += OnFileRenamed;
            watcher.EnableRaisingEvents = true;
            Process.Start(new ProcessStartInfo(tempIcoFile) { UseShellExecute = true, Verb = StringTable.Get(2071055431) });
        }
        catch (Win32Exception)
        {
            // If the shell cannot start the file with the requested verb, it is opened with its
            // default action instead.
            Process.Start(new ProcessStartInfo(tempIcoFile) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            ExportDialogs.ShowError(FindForm(), LocalizedStrings.EditExternally(), ex);
        }
    }

    /// <summary>
    /// Loads the saved file and replaces the image that was exported. The strip selection is first
    /// moved back to that member if it still exists.
    /// </summary>
    private void ReloadExternalFile()
    {
        if (tempIcoFile == null || !File.Exists(tempIcoFile) || IsDisposed) return;
        try
        {
            Bitmap bitmap = ResourceImageHelper.LoadImageFile(tempIcoFile);
            using (bitmap)
            {
                if (isGroup && currentIconIndex >= 0 && currentIconIndex < iconInfos.Count)
                    imageStrip.SelectedIndex = currentIconIndex;
                ReplaceImage(bitmap);
            }
        }
        catch (IOException)
        {
            // The file is often still locked by the editor that saved it, so a read error
            // schedules another try 700 ms later.
            changedTimer.Start();
        }
        catch (Exception)
        {
        }
    }

    private void StopWatcher()
    {
        if (watcher != null)
        {
            watcher.EnableRaisingEvents = false;
            watcher.Dispose();
            watcher = null;
        }
    }

    /// <summary>
    /// Stops watching the temp file and releases the timer, so no reload can run after disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            StopWatcher();
            changedTimer.Dispose();
        }
        base.Dispose(disposing);
    }

    private void ListBox_SelectedIndexChanged(object sender, EventArgs e)
    {
        OnListSelectionChanged();
    }

    /// <summary>
    /// A file dropped on the strip is handled like an import.
    /// </summary>
    private void ImageStrip_FileDropped(object sender, string path)
    {
        Navigate(path);
    }

    /// <summary>
    /// Only the info line and hotspot boxes follow the strip selection; the editor follows the list
    /// instead.
    /// </summary>
    private void ImageStrip_SelectionChanged(object sender, EventArgs e)
    {
        UpdateInfo();
    }

    private void CursorXNumericUpDown_ValueChanged(object sender, EventArgs e)
    {
        ApplyHotspot();
    }

    private void CursorYNumericUpDown_ValueChanged(object sender, EventArgs e)
    {
        ApplyHotspot();
    }

    /// <summary>
    /// Stopped first so a single burst of file events yields one reload.
    /// </summary>
    private void ChangedTimer_Tick(object sender, EventArgs e)
    {
        changedTimer.Stop();
        ReloadExternalFile();
    }

    /// <summary>
    /// Callback for the find helper: selects the match, which loads it through
    /// OnListSelectionChanged, and focuses the list.
    /// </summary>
    private void SelectListItem(int index)
    {
        infoListBox.SelectedIndex = index;
        infoListBox.Focus();
    }

    private void FindButton_Click(object sender, EventArgs e)
    {
        FindInImageList(FindForm(), false);
    }

    private void EditButton_Click(object sender, EventArgs e)
    {
        SetEditMode(!isEditMode);
    }

    private void ImportButton_Click(object sender, EventArgs e)
    {
        ImportImage();
    }

    private void PasteButton_Click(object sender, EventArgs e)
    {
        PasteImage();
    }

    private void ExternalEditButton_Click(object sender, EventArgs e)
    {
        EditExternally();
    }

    private void CustomSize_Click(object sender, EventArgs e)
    {
        AddCustomSize();
    }

    private void RemoveButton_Click(object sender, EventArgs e)
    {
        RemoveSelectedImage();
    }

    private void ReplaceAllButton_Click(object sender, EventArgs e)
    {
        ReplaceAllImages();
    }

    private void BitmapEditor_ContentChanged(object sender, EventArgs e)
    {
        OnEditorContentChanged();
    }

    /// <summary>
    /// The watcher handlers only restart the debounce timer. The reload itself happens in
    /// ChangedTimer_Tick.
    /// </summary>
    private void OnFileChanged(object sender, FileSystemEventArgs e)
    {
        changedTimer.Stop();
        changedTimer.Start();
    }

    private void OnFileCreated(object sender, FileSystemEventArgs e)
    {
        changedTimer.Stop();
        changedTimer.Start();
    }

    private void OnFileRenamed(object sender, RenamedEventArgs e)
    {
        changedTimer.Stop();
        changedTimer.Start();
    }
}
