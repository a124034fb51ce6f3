/*
 * Hosts a pixel canvas (PixelSelectionBox) inside a WinForms user control, with a tool bar, a
 * colour sidebar and a status strip around it. A host loads a bitmap with SetImage, reads the
 * result back with GetImage, and hears about edits through the content-changed handlers. The
 * canvas reports edits, picked colours, hover and zoom back through events, which refresh the
 * status labels and the swatches. Whole-image operations run the bitmap through a Magick.NET image
 * via canvas.ApplyTransform, while colour replacement works on raw ARGB pixel values. The
 * editingPrimary flag decides which colour slot the colour editor shows, and updatingEditor keeps
 * editor and canvas from echoing changes back to each other.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Collections.Generic;
using Cyotek.Windows.Forms;
using ImageMagick;

#pragma warning disable 0219, 0414, 0693, 0162, 0169

public sealed partial class PixelEditorControl : UserControl, ICanvasControl
{
    #region 字段 / Fields
    ToolStripButton fillButton;
    ToolStripButton gridButton;
    ToolStripButton backgroundButton;
    ToolStripComboBox tileSizeComboBox;
    #endregion

    #region 实例 / Instance
    /// <summary>
    /// The canvas owns the bitmap, both colours, the tool and the zoom; this control only forwards
    /// commands and mirrors its state.
    /// </summary>
    PixelSelectionBox canvas = new PixelSelectionBox();
    ToolStrip toolStrip = new ToolStrip();
    /// <summary>
    /// Maps each tool to its toolbar button so that SelectTool can keep exactly one of them
    /// checked.
    /// </summary>
    Dictionary<EditorTool, ToolStripButton> toolButtons = new Dictionary<EditorTool, ToolStripButton>();
    Panel sidebar = new Panel();
    Panel primarySwatch = new Panel();
    Panel secondarySwatch = new Panel();
    ColorEditor colorEditor = new ColorEditor();
    ColorGrid colorGrid = new ColorGrid();
    /// <summary>
    /// True while the colour editor shows the primary slot, false while it shows the secondary one;
    /// a swatch click switches it.
    /// </summary>
    bool editingPrimary = true;
    /// <summary>
    /// Set only while SetEditorColor writes the editor, so OnEditorColorChanged can ignore the
    /// change it raises.
    /// </summary>
    bool updatingEditor;
    StatusStrip statusStrip = new StatusStrip();
    ToolStripStatusLabel sizeLabel = new ToolStripStatusLabel();
    ToolStripStatusLabel positionLabel = new ToolStripStatusLabel();
    ToolStripStatusLabel colorLabel = new ToolStripStatusLabel();
    ToolStripStatusLabel zoomLabel = new ToolStripStatusLabel();
    /// <summary>
    /// Set when an image of a new size arrives before the canvas is laid out; OnCanvasResize does
    /// the zoom-to-fit later.
    /// </summary>
    bool pendingZoomToFit;
    /// <summary>
    /// Upper limit for width and height in ParseSize; zero or less there means the 8192 default.
    /// </summary>
    int maxDimension;
    EventHandler contentChanged;
    #endregion

    public PixelEditorControl()
    {
        Dock = DockStyle.Fill;
        canvas.Dock = DockStyle.Fill;
        // Handlers go in before any image is loaded, so the first change already reaches the
        // status labels and the listeners.
        canvas.AddImageChanged(OnImageChanged);
        canvas.AddColorPicked(OnColorPicked);
        canvas.AddHoverChanged(OnHoverChanged);
        canvas.ZoomChanged += OnZoomChanged;
        canvas.Resize += OnCanvasResize;
        BuildToolbar(); BuildSidebar();
        statusStrip.SizingGrip = false;
        // Spring lets the position label take all width the other labels leave over.
        positionLabel.Spring = true; positionLabel.TextAlign = ContentAlignment.MiddleLeft;
        statusStrip.Items.AddRange(new ToolStripItem[] { sizeLabel, positionLabel, colorLabel, zoomLabel });
        // WinForms docks the controls added last first, so the status strip, tool strip and
        // sidebar claim their edges and the Fill-docked canvas gets only the space left.
        Controls.Add(canvas); Controls.Add(sidebar); Controls.Add(toolStrip); Controls.Add(statusStrip);
    }

    /// <summary>
    /// Items of the tile-size box in the same order, so a selected index is also an index into this
    /// array; 0 is selected first.
    /// </summary>
    static readonly int[] TileSizes = { 0, 8, 16, 32, 64, 128 };

    #region 方法 / Methods

    public PixelSelectionBox GetCanvas() { return canvas; }

    public int GetMaxDimension() { return maxDimension; }
    public void SetMaxDimension(int value) { maxDimension = value; }

    public void AddContentChanged(EventHandler handler)
    {
        EventHandler current = contentChanged;
        EventHandler previous;
        // Lock-free add: if another thread swapped the delegate between the read and the exchange,
        // CompareExchange returns that newer value and the loop combines again.
        do { previous = current; EventHandler combined = (EventHandler)Delegate.Combine(previous, handler); current = System.Threading.Interlocked.CompareExchange(ref contentChanged, combined, previous); } while (current != previous);
    }

    public void RemoveContentChanged(EventHandler handler)
    {
        EventHandler current = contentChanged;
        EventHandler previous;
        // Same compare-and-swap retry as the add, with Delegate.Remove in place of Combine.
        do { previous = current; EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler); current = System.Threading.Interlocked.CompareExchange(ref contentChanged, remaining, previous); } while (current != previous);
    }

    /// <summary>
    /// A null hotspot turns the hotspot tool off and hides its button; maxSize becomes the limit
    /// used for later resize input.
    /// </summary>
    public void SetImage(Bitmap image, Point? hotspot, bool allowAlpha, int maxSize)
    {
        SetMaxDimension(maxSize);
        canvas.SetAlphaEnabled(allowAlpha);
        canvas.SetHotspotEnabled(hotspot.HasValue);
        toolButtons[EditorTool.Hotspot].Visible = hotspot.HasValue;
        // The hotspot tool is left before loading, so the canvas never keeps a tool whose button
        // is now hidden.
        if (!hotspot.HasValue && canvas.GetTool() == EditorTool.Hotspot) { SelectTool(EditorTool.Pencil); }
        // Compared before LoadImage, because after it GetBitmap returns the new image; for
        // example, 32x32 replaced by another 32x32 keeps the user's zoom.
        bool sameSize = canvas.GetBitmap() != null && image != null && canvas.GetBitmap().Size == image.Size;
        canvas.LoadImage(image, hotspot);
        if (!sameSize)
        {
            // A canvas 50 pixels wide or less is taken as not yet laid out, so fitting is put off
            // until OnCanvasResize sees a real width.
            if (canvas.Width > 50) { canvas.ZoomToFit(); }
            else { pendingZoomToFit = true; }
        }
        UpdateStatus();
    }

    public Bitmap GetImage() { return canvas.GetEditedImage(); }

    /// <summary>
    /// The grid button is read back from the canvas so it shows the state the canvas has now;
    /// setting Checked may raise OnGridCheckedChanged, which writes the same value back.
    /// </summary>
    public void RefreshCanvas() { canvas.RefreshView(); gridButton.Checked = canvas.ShowPixelGrid; canvas.Invalidate(); }

    #endregion

    #region 工具栏 / Toolbar

    void BuildToolbar()
    {
        toolStrip.GripStyle = ToolStripGripStyle.Hidden;
        toolStrip.ImageScalingSize = new Size(16, 16);
        AddToolButton(EditorTool.Pencil, LocalizedStrings.PencilTool(), IconCache.GetCopyIcon());
        AddToolButton(EditorTool.Eraser, LocalizedStrings.EraserTool(), IconCache.GetPasteIcon());
        AddToolButton(EditorTool.Line, LocalizedStrings.LineTool(), IconCache.GetRedoIcon());
        AddToolButton(EditorTool.Rectangle, LocalizedStrings.RectangleTool(), IconCache.GetUndoIcon());
        AddToolButton(EditorTool.Ellipse, LocalizedStrings.EllipseTool(), IconCache.GetForwardIcon());
        AddToolButton(EditorTool.Fill, LocalizedStrings.FillTool(), IconCache.GetBackIcon());
        AddToolButton(EditorTool.Eyedropper, LocalizedStrings.EyedropperTool(), IconCache.GetUpIcon());
        AddToolButton(EditorTool.Select, LocalizedStrings.SelectionTool(), IconCache.GetDownIcon());
        AddToolButton(EditorTool.Hotspot, LocalizedStrings.HotspotTool(), IconCache.GetEditIcon());
        // Pencil starts checked to match the tool the control selects on its own.
        toolButtons[EditorTool.Pencil].Checked = true;
        toolStrip.Items.Add(new ToolStripSeparator());
        fillButton = new ToolStripButton(LocalizedStrings.FilledText())
        {
            CheckOnClick = true,
            ToolTipText = LocalizedStrings.FilledToolTip() 
        };
        fillButton.CheckedChanged += OnFillCheckedChanged;
        toolStrip.Items.Add(fillButton);
        toolStrip.Items.Add(new ToolStripLabel(LocalizedStrings.TileSizeLabel()));
        tileSizeComboBox = new ToolStripComboBox()
        {
            DropDownStyle = ComboBoxStyle.DropDownList,
            AutoSize = false,
            Width = 50,
            ToolTipText = LocalizedStrings.TileSizeToolTip() 
        };
        // The tile sizes are added as boxed ints, so the list shows 0, 8, 16 and so on, and
        // selecting index 0 hooks no handler yet because the event is attached just after.
        tileSizeComboBox.Items.AddRange(TileSizes.Cast<object>().ToArray());
        tileSizeComboBox.SelectedIndex = 0;
        tileSizeComboBox.SelectedIndexChanged += OnTileSizeChanged;
        toolStrip.Items.Add(tileSizeComboBox);
        toolStrip.Items.Add(new ToolStripSeparator());
        ToolStripDropDownButton editMenu = new ToolStripDropDownButton(LocalizedStrings.EditMenu())
        {
            DisplayStyle = ToolStripItemDisplayStyle.Text
        };
        // The shortcut passed to CreateMenuItem is only shown next to the item text; the keys
        // themselves come through OnCanvasKeyDown and the host's Cut, Copy, Paste and SelectAll
        // calls.
        editMenu.DropDownItems.Add(CreateMenuItem(LocalizedStrings.Cut(), Keys.X | Keys.Control, IconCache.GetCrosshairIcon(), OnCut));
        editMenu.DropDownItems.Add(CreateMenuItem(LocalizedStrings.Copy(), Keys.C | Keys.Control, IconCache.GetGridIcon(), OnCopy));
        editMenu.DropDownItems.Add(CreateMenuItem(LocalizedStrings.Paste(), Keys.V | Keys.Control, IconCache.GetInsertIcon(), OnPaste));
        editMenu.DropDownItems.Add(CreateMenuItem(LocalizedStrings.Delete(), Keys.Delete, IconCache.GetDeleteIcon(), OnDelete));
        editMenu.DropDownItems.Add(new ToolStripSeparator());
        editMenu.DropDownItems.Add(CreateMenuItem(LocalizedStrings.SelectAll(), Keys.A | Keys.Control, null, OnSelectAll));
        editMenu.DropDownItems.Add(CreateMenuItem(LocalizedStrings.SelectNone(), Keys.Escape, null, OnSelectNone));
        toolStrip.Items.Add(editMenu);
        ToolStripDropDownButton imageMenu = new ToolStripDropDownButton(LocalizedStrings.ImageMenu())
        {
            DisplayStyle = ToolStripItemDisplayStyle.Text
        };
        imageMenu.DropDownItems.Add(CreateMenuItem(LocalizedStrings.ScaleImage(), Keys.None, null, OnScaleImage));
        imageMenu.DropDownItems.Add(CreateMenuItem(LocalizedStrings.CanvasSize(), Keys.None, null, OnResizeCanvas));
        imageMenu.DropDownItems.Add(new ToolStripSeparator());
        imageMenu.DropDownItems.Add(CreateMenuItem(LocalizedStrings.FlipHorizontal(), Keys.None, null, OnFlipHorizontal));
        imageMenu.DropDownItems.Add(CreateMenuItem(LocalizedStrings.FlipVertical(), Keys.None, null, OnFlipVertical));
        imageMenu.DropDownItems.Add(CreateMenuItem(LocalizedStrings.RotateClockwise(), Keys.None, null, OnRotate90Clockwise));
        imageMenu.DropDownItems.Add(CreateMenuItem(LocalizedStrings.RotateCounterClockwise(), Keys.None, null, OnRotate90CounterClockwise));
        imageMenu.DropDownItems.Add(CreateMenuItem(LocalizedStrings.Rotate180(), Keys.None, null, OnRotate180));
        imageMenu.DropDownItems.Add(new ToolStripSeparator());
        imageMenu.DropDownItems.Add(CreateMenuItem(LocalizedStrings.Invert(), Keys.None, null, OnInvert));
        imageMenu.DropDownItems.Add(CreateMenuItem(LocalizedStrings.Grayscale(), Keys.None, null, OnGrayscale));
        imageMenu.DropDownItems.Add(CreateMenuItem(LocalizedStrings.Brightness(), Keys.None, null, OnBrightness));
        imageMenu.DropDownItems.Add(CreateMenuItem(LocalizedStrings.Hue(), Keys.None, null, OnHue));
        imageMenu.DropDownItems.Add(CreateMenuItem(LocalizedStrings.ReplaceColor(), Keys.None, null, OnReplaceColor));
        toolStrip.Items.Add(imageMenu);
        toolStrip.Items.Add(new ToolStripSeparator());
        toolStrip.Items.Add(new ToolStripButton(null, IconCache.GetSaveIcon(), OnZoomIn) { ToolTipText = LocalizedStrings.ZoomInToolTip() });
        toolStrip.Items.Add(new ToolStripButton(null, IconCache.GetOpenIcon(), OnZoomOut) { ToolTipText = LocalizedStrings.ZoomOutToolTip() });
        toolStrip.Items.Add(new ToolStripButton(null, IconCache.GetZoomInIcon(), OnZoomToFit) { ToolTipText = LocalizedStrings.ZoomToFitToolTip() });
        gridButton = new ToolStripButton(null, IconCache.GetMailIcon())
        {
            CheckOnClick = true,
            Checked = canvas.ShowPixelGrid,
            ToolTipText = LocalizedStrings.PixelGridToolTip() 
        };
        gridButton.CheckedChanged += OnGridCheckedChanged;
        toolStrip.Items.Add(gridButton);
        backgroundButton = new ToolStripButton(LocalizedStrings.BackgroundText())
        {
            CheckOnClick = true,
            ToolTipText = LocalizedStrings.BackgroundToolTip() 
        };
        backgroundButton.CheckedChanged += OnBackgroundCheckedChanged;
        toolStrip.Items.Add(backgroundButton);
        // Single-key tool shortcuts are read from the canvas, so they only act while the canvas
        // has focus.
        canvas.KeyDown += OnCanvasKeyDown;
    }

    void AddToolButton(EditorTool tool, string toolTip, Image image)
    {
        // Each button gets its own context object, so its Click handler selects the tool it was
        // built for.
        ToolButtonContext context = new ToolButtonContext();
        context.Owner = this;
        context.Tool = tool;
        ToolStripButton button = new ToolStripButton(null, image)
        {
            ToolTipText = toolTip,
            Tag = context.Tool 
        };
        button.Click += context.OnClick;
        toolButtons[context.Tool] = button;
        toolStrip.Items.Add(button);
    }

    static ToolStripMenuItem CreateMenuItem(string text, Keys shortcut, Image image, EventHandler onClick)
    {
        ToolStripMenuItem item = new ToolStripMenuItem(text, image, onClick);
        // Only the displayed shortcut text is set; ShortcutKeys is left unset, so the menu item
        // does not catch the keys on its own.
        if (shortcut != Keys.None) { item.ShortcutKeyDisplayString = new KeysConverter().ConvertToString(shortcut); }
        return item;
    }

    public void SelectTool(EditorTool tool)
    {
        canvas.SetTool(tool);
        // Checks the button of the chosen tool and unchecks every other one, so the toolbar and
        // the canvas agree.
        foreach (KeyValuePair<EditorTool, ToolStripButton> entry in toolButtons) { entry.Value.Checked = entry.Key == tool; }
    }

    void OnCanvasKeyDown(object sender, KeyEventArgs e)
    {
        // Keys with Ctrl, Alt or Shift are left alone, so Ctrl+X or Ctrl+C never reach the tool
        // letters.
        if (e.Modifiers != Keys.None) { return; }
        switch (e.KeyCode)
        {
            case Keys.P: SelectTool(EditorTool.Pencil); break;
            case Keys.E: SelectTool(EditorTool.Eraser); break;
            case Keys.L: SelectTool(EditorTool.Line); break;
            case Keys.R: SelectTool(EditorTool.Rectangle); break;
            case Keys.O: SelectTool(EditorTool.Ellipse); break;
            case Keys.F: SelectTool(EditorTool.Fill); break;
            case Keys.I: SelectTool(EditorTool.Eyedropper); break;
            case Keys.S: SelectTool(EditorTool.Select); break;
            // With the hotspot off, H does nothing, but the key is still marked as handled.
            case Keys.H: if (canvas.IsHotspotEnabled()) { SelectTool(EditorTool.Hotspot); }; break;
            case Keys.X: SwapColors(); break;
            // Unknown keys return before Handled is set, so they pass on to other handlers.
            default: return;
        }
        e.Handled = true;
    }
    #endregion

    #region 侧边栏与调色板 / Palette sidebar

    void BuildSidebar()
    {
        // The sidebar docks left with a fixed width; its children are added grid first, so the
        // swatch panel docks at the very top and the grid fills what is left.
        sidebar.Dock = DockStyle.Left; sidebar.Width = 236; sidebar.Padding = new Padding(6);
        Panel swatchPanel = new Panel { Dock = DockStyle.Top, Height = 58 };
        // Swatches are 52 pixels square at x 0 and 58, which leaves room for the swap button at x
        // 118.
        SetupSwatch(primarySwatch, true, new Point(0, 2));
        SetupSwatch(secondarySwatch, false, new Point(58, 2));
        Button swapButton = new Button { Text = StringTable.Get(2071066663), Location = new Point(118, 4), Size = new Size(30, 24), FlatStyle = FlatStyle.System };
        swapButton.Click += OnSwapClick;
        new ToolTip().SetToolTip(swapButton, LocalizedStrings.SwapColorsToolTip());
        Button transparentButton = new Button { Text = LocalizedStrings.TransparentText(), Location = new Point(118, 30), Size = new Size(100, 24), FlatStyle = FlatStyle.System };
        transparentButton.Click += OnTransparentClick;
        swatchPanel.Controls.AddRange(new Control[] { primarySwatch, secondarySwatch, swapButton, transparentButton });
        colorEditor.Dock = DockStyle.Top; colorEditor.Orientation = Orientation.Vertical; colorEditor.ShowAlphaChannel = true; colorEditor.Height = 250;
        colorEditor.ColorChanged += OnEditorColorChanged;
        colorGrid.Dock = DockStyle.Fill; colorGrid.Palette = Cyotek.Windows.Forms.ColorPalette.Paint; colorGrid.ShowCustomColors = false; colorGrid.AutoAddColors = false;
        colorGrid.EditMode = ColorEditingMode.None; colorGrid.CellSize = new Size(16, 16); colorGrid.Columns = 12;
        colorGrid.MouseDown += OnColorGridMouseDown;
        Label paletteLabel = new Label
        {
            Text = LocalizedStrings.PaletteLabel(),
            Dock = DockStyle.Top,
            Height = 30,
            TextAlign = ContentAlignment.BottomLeft,
            ForeColor = ThemeManager.GetDisabledTextColor() 
        };
        sidebar.Controls.Add(colorGrid); sidebar.Controls.Add(paletteLabel); sidebar.Controls.Add(colorEditor); sidebar.Controls.Add(swatchPanel);
        // Loads the editor with the current primary colour, since editingPrimary starts true.
        SyncColorEditor();
    }

    void SetupSwatch(Panel swatch, bool isPrimary, Point location)
    {
        SwatchContext context = new SwatchContext();
        context.Swatch = swatch;
        context.IsPrimary = isPrimary;
        context.Owner = this;
        // Each swatch gets its own context, so Paint, Click and DoubleClick know which slot they
        // belong to.
        context.Swatch.Location = location; context.Swatch.Size = new Size(52, 52); context.Swatch.Cursor = Cursors.Hand; WindowRedraw.EnableControlFlag(context.Swatch);
        context.Swatch.Paint += context.OnPaint;
        context.Swatch.Click += context.OnClick;
        context.Swatch.DoubleClick += context.OnDoubleClick;
        new ToolTip().SetToolTip(context.Swatch, context.IsPrimary ? LocalizedStrings.PrimaryColorToolTip() : LocalizedStrings.SecondaryColorToolTip());
    }

    /// <summary>
    /// Paints a swatch as a checkerboard under the colour, so transparent or half-transparent
    /// colours stay visible, then a border and the slot number.
    /// </summary>
    static void DrawSwatch(Graphics graphics, Rectangle bounds, Color color, bool selected, string label)
    {
        // With 52x52 bounds the checker covers 4 to 48 in 6-pixel cells starting at 4, 10, … 46;
        // the last cell is clipped to 2 pixels by the Math.Min.
        for (int top = bounds.Top + 4; top < bounds.Bottom - 4; top += 6)
        {
            for (int left = bounds.Left + 4; left < bounds.Right - 4; left += 6)
            {
                // A cell is dark when its column plus row is odd, so cell (0,0) is white and (1,0)
                // light gray.
                bool dark = (((left - bounds.Left - 4) / 6) + ((top - bounds.Top - 4) / 6)) % 2 == 1;
                graphics.FillRectangle(dark ? Brushes.LightGray : Brushes.White, left, top, Math.Min(6, bounds.Right - 4 - left), Math.Min(6, bounds.Bottom - 4 - top));
            }
        }
        // The colour is drawn over the checker; a colour with alpha 0 leaves the checker fully
        // visible.
        using (SolidBrush brush = new SolidBrush(color)) { graphics.FillRectangle(brush, bounds.Left + 4, bounds.Top + 4, bounds.Width - 8, bounds.Height - 8); }
        // The edited slot gets a 3-pixel selection border at offset 1 (49x49 on a 52 swatch); the
        // other gets a 1-pixel border at offset 3 (45x45).
        using (Pen pen = new Pen(selected ? ThemeManager.GetSelectionColor() : ThemeManager.GetBorderColor(), selected ? 3 : 1)) { graphics.DrawRectangle(pen, selected ? 1 : 3, selected ? 1 : 3, bounds.Width - (selected ? 3 : 7), bounds.Height - (selected ? 3 : 7)); }
        // Black text on light or mostly transparent colours, white on dark ones, so the slot
        // number stays readable.
        Color textColor = color.A < 128 || color.GetBrightness() > 0.55 ? Color.Black : Color.White;
        TextRenderer.DrawText(graphics, label, SystemFonts.DefaultFont, new Rectangle(bounds.Left + 4, bounds.Top + 4, bounds.Width - 8, bounds.Height - 8), textColor, TextFormatFlags.Right | TextFormatFlags.Bottom);
    }

    /// <summary>
    /// Opens the dialog on the slot's current colour; only OK applies the choice, and the using
    /// block disposes the dialog either way.
    /// </summary>
    void PickColor(bool primary)
    {
        using (ColorPickerDialog dialog = new ColorPickerDialog { ShowAlphaChannel = true, Color = primary ? canvas.GetPrimaryColor() : canvas.GetSecondaryColor() })
        {
            if (dialog.ShowDialog(FindForm()) == DialogResult.OK) { SetColor(primary, dialog.Color, true); }
        }
    }

    /// <summary>
    /// Sets one slot on the canvas; the editor follows only when that slot is the one it shows and
    /// updateEditor is true.
    /// </summary>
    void SetColor(bool primary, Color color, bool updateEditor)
    {
        if (primary) { canvas.SetPrimaryColor(color); } else { canvas.SetSecondaryColor(color); }
        if (updateEditor && primary == editingPrimary) { SetEditorColor(color); }
        // Both swatches repaint, since the selection border and the colours may both have changed.
        primarySwatch.Invalidate(); secondarySwatch.Invalidate();
    }

    /// <summary>
    /// Swaps both canvas colours, then re-syncs the editor so it shows the new colour of the slot
    /// being edited.
    /// </summary>
    void SwapColors() { Color primary = canvas.GetPrimaryColor(); canvas.SetPrimaryColor(canvas.GetSecondaryColor()); canvas.SetSecondaryColor(primary); SyncColorEditor(); }

    void SyncColorEditor() { SetEditorColor(editingPrimary ? canvas.GetPrimaryColor() : canvas.GetSecondaryColor()); primarySwatch.Invalidate(); secondarySwatch.Invalidate(); }

    void SetEditorColor(Color color)
    {
        updatingEditor = true;
        // The finally clears the flag even if setting the colour throws, so later editor changes
        // are not ignored for good.
        try { colorEditor.Color = color; }
        finally { updatingEditor = false; }
    }
    #endregion

    #region 图像编辑 / Image editing

    /// <summary>
    /// Wraps a Magick action for canvas.ApplyTransform; any exception from the round trip or the
    /// action is shown in an error dialog instead of escaping the menu click.
    /// </summary>
    void ApplyMagick(Action<MagickImage> action)
    {
        ImageActionContext context = new ImageActionContext();
        context.Action = action;
        context.Owner = this;
        try { canvas.ApplyTransform(context.Transform); }
        catch (Exception ex) { ExportDialogs.ShowError(FindForm(), LocalizedStrings.ImageOperationFailed(), ex); }
    }

    /// <summary>
    /// canvasSize true means the canvas is extended or cropped with no scaling; false means the
    /// pixels are rescaled.
    /// </summary>
    void ChangeImageSize(bool canvasSize)
    {
        ResizeContext context = new ResizeContext();
        context.Owner = this;
        context.Primary = canvasSize;
        context.Image = canvas.GetBitmap();
        // With no image loaded there is nothing to size, so no prompt opens.
        if (context.Image == null) { return; }
        // The prompt starts with the current size and checks each input through
        // ResizeContext.Validate.
        string input = InputPrompt.Show(
            FindForm(),
            context.Primary ? LocalizedStrings.CanvasSizeTitle() : LocalizedStrings.ScaleImageTitle(),
            context.Primary ? LocalizedStrings.CanvasSizePrompt() : LocalizedStrings.ScaleImagePrompt(),
            string.Format(StringTable.Get(2071066664), context.Image.Width, context.Image.Height),
            context.Validate);
        // A null input means the prompt was cancelled.
        if (input == null) { return; }
        context.Size = ParseSize(input, context.Image.Size, context.Primary);
        if (context.Primary) { ApplyMagick(context.ApplyCanvas); }
        else { ApplyMagick(context.ApplyScale); }
    }

    /// <summary>
    /// Turns "WxH" or, for scaling only, a percentage into a size; Size.Empty marks any input that
    /// is unreadable or out of range.
    /// </summary>
    Size ParseSize(string text, Size current, bool absoluteOnly)
    {
        text = text.Trim();
        int width, height;
        // Percentages are only read when absoluteOnly is false, so the canvas-size prompt takes
        // width and height alone.
        if (!absoluteOnly && text.EndsWith(StringTable.Get(2071042865)))
        {
            double percent;
            if (!double.TryParse(text.TrimEnd('%').Trim(), out percent) || percent <= 0) { return Size.Empty; }
            // Each side is rounded and kept at least 1; for example, 50 percent of 32x20 gives
            // 16x10, and 1 percent of 32x20 gives 1x1.
            width = Math.Max(1, (int) Math.Round(current.Width * percent / 100));
            height = Math.Max(1, (int) Math.Round(current.Height * percent / 100));
        }
        else
        {
            // Accepts x, X, * or a comma between the numbers, so "64x48", "64*48" and "64,48" all
            // give 64 by 48.
            string[] parts = text.Split(new char[] { 'x', 'X', '*', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2 || !int.TryParse(parts[0].Trim(), out width) || !int.TryParse(parts[1].Trim(), out height)) { return Size.Empty; }
        }
        int limit = GetMaxDimension() > 0 ? GetMaxDimension() : 8192;
        // Both sides must lie between 1 and the limit; with no maximum set, 8192 by 8192 is the
        // largest size accepted.
        return width >= 1 && height >= 1 && width <= limit && height <= limit ? new Size(width, height) : Size.Empty;
    }

    void AdjustBrightness()
    {
        // The validator delegate is built once and kept in ActionCache, so each later prompt
        // reuses it.
        string input = InputPrompt.Show(FindForm(), LocalizedStrings.BrightnessTitle(), LocalizedStrings.BrightnessPrompt(), StringTable.Get(2071066712), ActionCache.BrightnessFormatter ?? (ActionCache.BrightnessFormatter = ActionCache.Instance.ValidateBrightness));
        if (input != null)
        {
            BrightnessContext context = new BrightnessContext();
            // Brightness and contrast must both lie within -100 to 100, the same bounds the
            // validator checks.
            context.Range = ParsePair(input, -100, 100);
            ApplyMagick(context.Apply);
        }
    }

    void AdjustHue()
    {
        string input = InputPrompt.Show(FindForm(), LocalizedStrings.HueTitle(), LocalizedStrings.HuePrompt(), StringTable.Get(2071066700), ActionCache.HueFormatter ?? (ActionCache.HueFormatter = ActionCache.Instance.ValidateHue));
        if (input != null)
        {
            HueContext context = new HueContext();
            // Both numbers share the range -180 to 300, the same bounds ValidateHue uses.
            context.Range = ParsePair(input, -180, 300);
            ApplyMagick(context.Apply);
        }
    }

    /// <summary>
    /// Reads exactly two numbers split by commas, semicolons or spaces; "10, -20" gives {10, -20},
    /// while a single number, three numbers or any value outside min to max gives null.
    /// </summary>
    static double[] ParsePair(string text, double min, double max)
    {
        string[] parts = text.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        double first, second;
        return parts.Length != 2 || !double.TryParse(parts[0], out first) || !double.TryParse(parts[1], out second) || first < min || first > max || second < min || second > max ? null : new double[] { first, second };
    }

    /// <summary>
    /// Replaces the primary colour with the secondary one across the whole image, using the canvas
    /// tolerance.
    /// </summary>
    void ReplaceColor()
    {
        ColorReplacer replacer = new ColorReplacer();
        replacer.FromColor = canvas.GetPrimaryColor();
        replacer.ToColor = canvas.GetSecondaryColor();
        replacer.Tolerance = canvas.GetTolerance();
        // Unlike ApplyMagick, this calls ApplyTransform directly on the bitmap, with no Magick
        // round trip and no error dialog.
        canvas.ApplyTransform(replacer.Apply);
    }

    /// <summary>
    /// Compares the four 8-bit channels of two packed ARGB values; each must differ by at most
    /// tolerance.
    /// </summary>
    static bool ColorsMatch(int first, int second, int tolerance)
    {
        // The & 0xff removes the sign bits that >> copies in for alpha; with tolerance 10,
        // 0xFF102030 and 0xFF152A30 differ by 0, 10, 5 and 0, so they match.
        for (int shift = 0; shift < 32; shift += 8) { if (Math.Abs((first >> shift & 0xff) - (second >> shift & 0xff)) > tolerance) { return false; } }
        return true;
    }
    #endregion

    #region 状态与事件 / State and events

    void UpdateStatus()
    {
        Bitmap image = canvas.GetBitmap();
        sizeLabel.Text = image == null ? string.Empty : string.Format(StringTable.Get(2071066664), image.Width, image.Height);
        // The hotspot is appended to the size text only when the hotspot feature is on and a point
        // is set.
        if (canvas.IsHotspotEnabled()) { if (canvas.GetHotspot().HasValue) { sizeLabel.Text += string.Format(LocalizedStrings.HotspotFormat(), canvas.GetHotspot().Value.X, canvas.GetHotspot().Value.Y); } }
        zoomLabel.Text = canvas.Zoom + StringTable.Get(2071042865);
    }

    void UpdatePixelInfo(Point? position)
    {
        Bitmap image = canvas.GetBitmap();
        // No hover point or no image clears both labels, so stale values are not left when the
        // pointer leaves the canvas.
        if (!position.HasValue || image == null) { positionLabel.Text = colorLabel.Text = string.Empty; return; }
        Color pixel = image.GetPixel(position.Value.X, position.Value.Y);
        positionLabel.Text = string.Format(StringTable.Get(2071066737), position.Value.X, position.Value.Y);
        colorLabel.Text = string.Format(LocalizedStrings.ColorFormat(), pixel.R, pixel.G, pixel.B, pixel.A);
    }

    /// <summary>
    /// Canvas edits refresh the status first, then tell the host listeners that the content
    /// changed.
    /// </summary>
    void OnImageChanged(object sender, EventArgs e) { UpdateStatus(); if (contentChanged != null) { contentChanged(this, EventArgs.Empty); } }

    /// <summary>
    /// The event's IsDefault flag picks the slot: true sets the primary colour, false the
    /// secondary.
    /// </summary>
    void OnColorPicked(object sender, ColorChangedEventArgs e) { SetColor(e.IsDefault, e.Color, true); }

    void OnHoverChanged(object sender, Point? e) { UpdatePixelInfo(e); }

    void OnZoomChanged(object sender, EventArgs e) { zoomLabel.Text = canvas.Zoom + StringTable.Get(2071042865); }

    /// <summary>
    /// Runs the zoom-to-fit put off by SetImage once, at the first resize that gives the canvas a
    /// usable width.
    /// </summary>
    void OnCanvasResize(object sender, EventArgs e) { if (pendingZoomToFit && canvas.Width > 50) { pendingZoomToFit = false; canvas.ZoomToFit(); } }

    void OnFillCheckedChanged(object sender, EventArgs e) { canvas.SetFillShapes(fillButton.Checked); }

    /// <summary>
    /// SelectedIndex indexes TileSizes directly, which relies on the items being added in that
    /// array's order.
    /// </summary>
    void OnTileSizeChanged(object sender, EventArgs e) { canvas.SetTileSize(TileSizes[tileSizeComboBox.SelectedIndex]); }

    /// <summary>
    /// Copies before deleting, so the cut pixels are on the clipboard before the selection is
    /// cleared.
    /// </summary>
    void OnCut(object sender, EventArgs e) { canvas.CopySelection(); canvas.DeleteSelection(); }

    // Copy works without a selection, since the whole image is copied then.
    public bool CanCut() { return canvas.HasSelection(); }

    public bool CanCopy() { return true; }

    public bool CanPaste() { return ClipboardImages.ContainsImage(); }

    public bool CanSelectAll() { return true; }

    /// <summary>
    /// Public entry points route to the same handlers as the Edit menu, so both paths act the same
    /// way.
    /// </summary>
    public void Cut() { OnCut(this, EventArgs.Empty); }

    public void Copy() { OnCopy(this, EventArgs.Empty); }

    public void Paste() { OnPaste(this, EventArgs.Empty); }

    public void SelectAll() { OnSelectAll(this, EventArgs.Empty); }

    void OnCopy(object sender, EventArgs e) { canvas.CopySelection(); }

    void OnPaste(object sender, EventArgs e) { canvas.PasteClipboard(); }

    void OnDelete(object sender, EventArgs e) { canvas.DeleteSelection(); }

    void OnSelectAll(object sender, EventArgs e) { canvas.SelectAll(); }

    void OnSelectNone(object sender, EventArgs e) { canvas.SelectNone(); }

    void OnScaleImage(object sender, EventArgs e) { ChangeImageSize(false); }

    void OnResizeCanvas(object sender, EventArgs e) { ChangeImageSize(true); }

    /// <summary>
    /// Each image command caches its delegate in ActionCache on first use and passes it through
    /// ApplyMagick.
    /// </summary>
    void OnFlipHorizontal(object sender, EventArgs e) { ApplyMagick(ActionCache.FlipHorizontal ?? (ActionCache.FlipHorizontal = ActionCache.Instance.ApplyFlipHorizontal)); }

    void OnFlipVertical(object sender, EventArgs e) { ApplyMagick(ActionCache.FlipVertical ?? (ActionCache.FlipVertical = ActionCache.Instance.ApplyFlipVertical)); }

    void OnRotate90Clockwise(object sender, EventArgs e) { ApplyMagick(ActionCache.Rotate90Clockwise ?? (ActionCache.Rotate90Clockwise = ActionCache.Instance.ApplyRotate90Clockwise)); }

    void OnRotate90CounterClockwise(object sender, EventArgs e) { ApplyMagick(ActionCache.Rotate90CounterClockwise ?? (ActionCache.Rotate90CounterClockwise = ActionCache.Instance.ApplyRotate90CounterClockwise)); }

    void OnRotate180(object sender, EventArgs e) { ApplyMagick(ActionCache.Rotate180 ?? (ActionCache.Rotate180 = ActionCache.Instance.ApplyRotate180)); }

    void OnInvert(object sender, EventArgs e) { ApplyMagick(ActionCache.Invert ?? (ActionCache.Invert = ActionCache.Instance.ApplyInvert)); }

    void OnGrayscale(object sender, EventArgs e) { ApplyMagick(ActionCache.Grayscale ?? (ActionCache.Grayscale = ActionCache.Instance.ApplyGrayscale)); }

    void OnBrightness(object sender, EventArgs e) { AdjustBrightness(); }

    void OnHue(object sender, EventArgs e) { AdjustHue(); }

    void OnReplaceColor(object sender, EventArgs e) { ReplaceColor(); }

    void OnZoomIn(object sender, EventArgs e) { canvas.ZoomIn(); }

    void OnZoomOut(object sender, EventArgs e) { canvas.ZoomOut(); }

    void OnZoomToFit(object sender, EventArgs e) { canvas.ZoomToFit(); }

    /// <summary>
    /// The grid button state is copied straight to the canvas property.
    /// </summary>
    void OnGridCheckedChanged(object sender, EventArgs e) { canvas.ShowPixelGrid = gridButton.Checked; }

    void OnBackgroundCheckedChanged(object sender, EventArgs e) { canvas.SetShowBackground(backgroundButton.Checked); }

    void OnSwapClick(object sender, EventArgs e) { SwapColors(); }

    /// <summary>
    /// Makes the edited slot fully transparent and updates the editor to match.
    /// </summary>
    void OnTransparentClick(object sender, EventArgs e) { SetColor(editingPrimary, Color.Transparent, true); }

    /// <summary>
    /// updateEditor is false here because the colour came from the editor itself, so writing it
    /// back is not needed.
    /// </summary>
    void OnEditorColorChanged(object sender, EventArgs e) { if (!updatingEditor) { SetColor(editingPrimary, colorEditor.Color, false); } }

    void OnColorGridMouseDown(object sender, MouseEventArgs e)
    {
        // HotIndex is the grid cell under the pointer; the range check ignores clicks outside any
        // cell.
        int index = colorGrid.HotIndex;
        // Left button sets the primary colour and right button the secondary; other buttons do
        // nothing.
        if (index >= 0 && index < colorGrid.Colors.Count && (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)) { SetColor(e.Button == MouseButtons.Left, colorGrid.Colors[index], true); }
    }
    #endregion

    private sealed partial class ActionCache
    {
        /// <summary>
        /// Static slots filled on first use with delegates bound to Instance, so each command
        /// builds its delegate only once.
        /// </summary>
        public static Action<MagickImage> FlipHorizontal;
        public static Action<MagickImage> FlipVertical;
        public static Action<MagickImage> Rotate90Clockwise;
        public static Action<MagickImage> Rotate90CounterClockwise;
        public static Action<MagickImage> Rotate180;
        public static Action<MagickImage> Invert;
        public static Action<MagickImage> Grayscale;
        public static Func<string, string> BrightnessFormatter;
        public static Func<string, string> HueFormatter;
        /// <summary>
        /// One shared object that the cached delegates are bound to.
        /// </summary>
        public static readonly ActionCache Instance = new ActionCache();

        /// <summary>
        /// Returns an error text for the prompt, or null when the pair parses within -100 to 100.
        /// </summary>
        internal string ValidateBrightness(string text) { return ParsePair(text, -100, 100) == null ? LocalizedStrings.InvalidNumber() : null; }

        internal string ValidateHue(string text) { return ParsePair(text, -180, 300) == null ? LocalizedStrings.InvalidNumber() : null; }

        /// <summary>
        /// Flop mirrors left to right, which is the horizontal flip; Flip mirrors top to bottom.
        /// </summary>
        internal void ApplyFlipHorizontal(MagickImage image) { image.Flop(); }

        internal void ApplyFlipVertical(MagickImage image) { image.Flip(); }

        /// <summary>
        /// Positive angles turn clockwise, so -90 is a quarter turn the other way.
        /// </summary>
        internal void ApplyRotate90Clockwise(MagickImage image) { image.Rotate(90); }

        internal void ApplyRotate90CounterClockwise(MagickImage image) { image.Rotate(-90); }

        internal void ApplyRotate180(MagickImage image) { image.Rotate(180); }

        /// <summary>
        /// Inverts the colour channels only, so alpha and transparency stay as they were.
        /// </summary>
        internal void ApplyInvert(MagickImage image) { image.Negate(Channels.RGB); }

        internal void ApplyGrayscale(MagickImage image) { image.Grayscale(); }
    }

    private sealed class ColorReplacer
    {
        public Color FromColor;
        public Color ToColor;
        public int Tolerance;

        /// <summary>
        /// Returns null when no pixel matched, so no new bitmap is built for an image that would
        /// not change.
        /// </summary>
        internal Bitmap Apply(Bitmap source)
        {
            // Pixels come back as packed ARGB ints, the same form as Color.ToArgb, so they compare
            // directly with from and to.
            int[] pixels = PixelSelectionBox.GetPixels(source);
            int from = FromColor.ToArgb();
            int to = ToColor.ToArgb();
            bool changed = false;
            for (int index = 0; index < pixels.Length; index++)
            {
                if (ColorsMatch(pixels[index], from, Tolerance)) { pixels[index] = to; changed = true; }
            }
            if (!changed) { return null; }
            // The result is 32-bit ARGB, so a transparent target colour keeps its alpha.
            Bitmap result = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);
            PixelSelectionBox.SetPixels(result, pixels);
            return result;
        }
    }

    private sealed partial class ToolButtonContext
    {
        public PixelEditorControl Owner;
        public EditorTool Tool;

        /// <summary>
        /// Routes a toolbar click through SelectTool so the canvas tool and the button states
        /// change together.
        /// </summary>
        internal void OnClick(object sender, EventArgs e) { Owner.SelectTool(Tool); }
    }

    private sealed partial class SwatchContext
    {
        public Panel Swatch;
        public bool IsPrimary;
        public PixelEditorControl Owner;

        /// <summary>
        /// The slot being edited gets the selection border; the label is 1 for primary and 2 for
        /// secondary.
        /// </summary>
        internal void OnPaint(object sender, PaintEventArgs e) { DrawSwatch(e.Graphics, Swatch.ClientRectangle, IsPrimary ? Owner.canvas.GetPrimaryColor() : Owner.canvas.GetSecondaryColor(), Owner.editingPrimary == IsPrimary, (IsPrimary ? 1 : 2).ToString()); }

        /// <summary>
        /// A click makes this slot the one the colour editor shows.
        /// </summary>
        internal void OnClick(object sender, EventArgs e) { Owner.editingPrimary = IsPrimary; Owner.SyncColorEditor(); }

        /// <summary>
        /// WinForms raises Click before DoubleClick, so the slot becomes the edited one before the
        /// dialog opens.
        /// </summary>
        internal void OnDoubleClick(object sender, EventArgs e) { Owner.PickColor(IsPrimary); }
    }

    private sealed partial class ResizeContext
    {
        public PixelEditorControl Owner;
        public Bitmap Image;
        /// <summary>
        /// True in canvas-size mode, which only accepts absolute sizes and calls ApplyCanvas.
        /// </summary>
        public bool Primary;
        public Size Size;

        /// <summary>
        /// Returns an error text while the input does not parse to a valid size, or null to accept
        /// it.
        /// </summary>
        internal string Validate(string text) { return Owner.ParseSize(text, Image.Size, Primary).IsEmpty ? LocalizedStrings.InvalidNumber() : null; }

        /// <summary>
        /// The canvas grows or shrinks at the right and bottom; new pixels are transparent.
        /// </summary>
        internal void ApplyCanvas(MagickImage image) { image.BackgroundColor = MagickColors.Transparent; image.Extent((uint)Size.Width, (uint)Size.Height, Gravity.Northwest); }

        /// <summary>
        /// IgnoreAspectRatio makes the image exactly the typed size, so 32x32 scaled to 64x16 is
        /// stretched, not fitted.
        /// </summary>
        internal void ApplyScale(MagickImage image) { image.Resize(new MagickGeometry((uint)Size.Width, (uint)Size.Height) { IgnoreAspectRatio = true }); }
    }

    private sealed partial class ImageActionContext
    {
        public Action<MagickImage> Action;
        public PixelEditorControl Owner;

        /// <summary>
        /// Runs the action on a MagickImage copy of the bitmap; the result is a new bitmap.
        /// </summary>
        internal Bitmap Transform(Bitmap source)
        {
            // The source is encoded to PNG, which keeps alpha, before Magick reads it; the using
            // block disposes the Magick image.
            using (MagickImage image = new MagickImage(ResourceImageHelper.EncodeAsPng(source)))
            {
                Action(image);
                // The changed image goes back out as PNG bytes, is decoded as a Bitmap and passed
                // through ConvertTo32bpp before it returns to ApplyTransform.
                return ResourceImageHelper.ConvertTo32bpp(new Bitmap(new System.IO.MemoryStream(image.ToByteArray(MagickFormat.Png))));
            }
        }
    }

    private sealed partial class BrightnessContext
    {
        /// <summary>
        /// Brightness and contrast from ParsePair, both between -100 and 100.
        /// </summary>
        public double[] Range;

        /// <summary>
        /// Range holds the brightness and contrast changes in percent.
        /// </summary>
        internal void Apply(MagickImage image) { image.BrightnessContrast(new Percentage(Range[0]), new Percentage(Range[1])); }
    }

    private sealed partial class HueContext
    {
        /// <summary>
        /// Hue shift and saturation from ParsePair; for example, 90 degrees gives 100 + 90 × 100 /
        /// 180 = 150, and -180 gives 0.
        /// </summary>
        public double[] Range;

        /// <summary>
        /// Range holds the hue shift in degrees and the saturation in percent (100 keeps it).
        /// Modulate takes the hue as a percentage where 100 is no shift and 200 a full turn.
        /// </summary>
        internal void Apply(MagickImage image) { image.Modulate(new Percentage(100), new Percentage(Range[1]), new Percentage(100 + Range[0] * 100 / 180)); }
    }
}
