/*
 * Shows one or more bitmaps side by side in a scrollable control, each over a checkerboard, with
 * optional captions and a selection frame. Setters and zoom commands change the items, selection
 * or zoom state and then call UpdateLayout, which recomputes the zoom when fitting to the window
 * and assigns each item's bounds; OnPaint and OnMouseDown both use those bounds, shifted by the
 * scroll position. The strip disposes the bitmaps it is given when they are replaced, cleared or
 * the control is disposed. Ctrl+wheel zooms, arrow keys move the selection, and a single dropped
 * file is reported through FileDropped.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;

public sealed class ImageStrip : ScrollableControl
{
    /// <summary>
    /// Steps for ZoomIn and ZoomOut; the first and last also bound SetZoom.
    /// </summary>
    private static readonly float[] zoomLevels = new float[] { 0.125f, 0.25f, 0.33f, 0.5f, 0.67f, 1f, 1.5f, 2f, 3f, 4f, 6f, 8f, 12f, 16f, 24f, 32f };

    private readonly List<ImageItem> items = new List<ImageItem>();
    private float zoom = 1f;
    private bool fitToWindow = true;
    /// <summary>
    /// Set by SetZoom and ResetZoom, cleared by SetZoomMode; CanZoom returns its inverse.
    /// </summary>
    private bool explicitZoom;
    private BitmapFitMode fitMode;
    private int selectedIndex = -1;
    private TextureBrush checkerBrush;
    private string emptyText;

    public event EventHandler ZoomChanged;
    public event EventHandler SelectionChanged;
    public event EventHandler<string> FileDropped;

    public ImageStrip()
    {
        SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        AutoScroll = true;
        BackColor = ThemeManager.GetWorkspaceColor();
        AllowDrop = true;

        // Builds a 16x16 tile with two light-grey 8x8 squares on white, which tiles into a
        // checkerboard of 8-pixel squares.
        using (Bitmap checker = new Bitmap(16, 16))
        {
            using (Graphics graphics = Graphics.FromImage(checker))
            {
                graphics.Clear(Color.White);
                graphics.FillRectangle(Brushes.LightGray, 0, 0, 8, 8);
                graphics.FillRectangle(Brushes.LightGray, 8, 8, 8, 8);
            }
            checkerBrush = new TextureBrush(checker);
        }
    }

    public float Zoom
    {
        get { return zoom; }
    }

    public bool FitToWindow
    {
        get { return fitToWindow; }
    }

    public bool CanZoom
    {
        get { return !explicitZoom; }
    }

    public bool HasItems
    {
        get { return items.Count > 0; }
    }

    public int SelectedIndex
    {
        get
        {
            return selectedIndex;
        }
        set
        {
            // Anything outside 0..Count-1 becomes -1, and the event fires only when the stored
            // index changes.
            int index = value < -1 || value >= items.Count ? -1 : value;
            if (index != selectedIndex)
            {
                selectedIndex = index;
                Invalidate();
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public Bitmap SelectedImage
    {
        get
        {
            if (selectedIndex >= 0)
                return items[selectedIndex].image;
            // With no selection the first image stands in; null only when the strip is empty.
            if (items.Count <= 0)
                return null;
            return items[0].image;
        }
    }

    public string EmptyText
    {
        get { return emptyText; }
        set { emptyText = value; }
    }

    public void SetImage(Bitmap bitmap)
    {
        // A single image gets a null caption, so no caption row is reserved.
        SetImages(bitmap == null
            ? new KeyValuePair<string, Bitmap>[0]
            : new KeyValuePair<string, Bitmap>[] { new KeyValuePair<string, Bitmap>(null, bitmap) });
    }

    public void SetImages(IEnumerable<KeyValuePair<string, Bitmap>> images)
    {
        int previousIndex = selectedIndex;
        // Disposes the previous bitmaps, so callers must not keep using images they passed
        // earlier.
        DisposeItems();
        foreach (KeyValuePair<string, Bitmap> pair in images)
        {
            items.Add(new ImageItem { image = pair.Value, caption = pair.Key });
        }
        // Keeps the old index while in range: index 3 with two new items becomes -1, then 0
        // because there is more than one item; a single item stays unselected.
        selectedIndex = previousIndex < items.Count ? previousIndex : -1;
        if (items.Count > 1 && selectedIndex < 0)
            selectedIndex = 0;
        UpdateLayout();
        // Raised even when the index is unchanged, unlike the SelectedIndex setter.
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Clear()
    {
        DisposeItems();
        selectedIndex = -1;
        UpdateLayout();
    }

    public void ZoomIn()
    {
        // FirstOrDefault yields 0 when no step exceeds the zoom by more than 0.001, and the last
        // step is used; zoom 1 goes to 1.5.
        float next = zoomLevels.FirstOrDefault(level => level > zoom + 0.001f);
        SetZoom(next > 0f ? next : zoomLevels.Last(), false);
    }

    public void ZoomOut()
    {
        float previous = zoomLevels.LastOrDefault(level => level < zoom - 0.001f);
        // Zoom 1 goes to 0.67; at 0.125 nothing is lower, the result is 0 and the first step is
        // used.
        SetZoom(previous > 0f ? previous : zoomLevels[0], false);
    }

    public void ActualSize()
    {
        SetZoom(1f, false);
    }

    public void ResetZoom()
    {
        // Fits to the window but never enlarges past actual size.
        explicitZoom = true;
        fitMode = BitmapFitMode.ShrinkOnly;
        fitToWindow = true;
        UpdateLayout();
        ZoomChanged?.Invoke(this, EventArgs.Empty);
    }

    public void SetZoomMode(BitmapFitMode mode)
    {
        explicitZoom = false;
        fitMode = mode;
        // Only ActualSize turns fitting off and resets zoom to 1; every other mode is fitted by
        // UpdateLayout.
        fitToWindow = mode != BitmapFitMode.ActualSize;
        if (mode == BitmapFitMode.ActualSize)
            zoom = 1f;
        UpdateLayout();
        ZoomChanged?.Invoke(this, EventArgs.Empty);
    }

    public void SetZoom(float value, bool fit)
    {
        explicitZoom = true;
        fitToWindow = fit;
        zoom = Math.Max(zoomLevels[0], Math.Min(zoomLevels.Last(), value));
        UpdateLayout();
        ZoomChanged?.Invoke(this, EventArgs.Empty);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            DisposeItems();
            checkerBrush.Dispose();
        }
        base.Dispose(disposing);
    }

    private void DisposeItems()
    {
        foreach (ImageItem item in items)
        {
            item.image.Dispose();
        }
        items.Clear();
    }

    private bool HasCaptions()
    {
        return items.Any(item => item.caption != null);
    }

    private Size MeasureContent(float scale)
    {
        int captionHeight = HasCaptions() ? 18 : 0;
        // Each item adds its scaled width and a 16-pixel gap, plus one more gap at the right edge:
        // widths 100 and 50 at scale 1 give 150 + 48 = 198.
        int width = items.Sum(item => (int)Math.Ceiling(item.image.Width * scale)) + 16 * (items.Count + 1);
        // Height is the tallest scaled image, plus the 18-pixel caption row when any item has a
        // caption, plus 16 pixels above and below.
        int height = items.Count == 0 ? 0 : items.Max(item => (int)Math.Ceiling(item.image.Height * scale)) + captionHeight + 32;
        return new Size(width, height);
    }

    private void UpdateLayout()
    {
        if (items.Count == 0)
        {
            AutoScrollMinSize = Size.Empty;
            Invalidate();
            return;
        }

        if (fitToWindow)
        {
            Size naturalSize = MeasureContent(1f);
            int gaps = 16 * (items.Count + 1);
            int captionHeight = HasCaptions() ? 18 : 0;
            // Fixed gaps are removed from both sides so only the images scale; Math.Max(1, ...)
            // avoids dividing by zero. A 400x300 client with two 100-high images 198 wide gives
            // scaleX = 352 / 150 ≈ 2.35 and a height ratio of 268 / 100 = 2.68, so scale ≈ 2.35.
            float scaleX = (float)(ClientSize.Width - gaps) / Math.Max(1, naturalSize.Width - gaps);
            float scale = Math.Min(scaleX, (float)(ClientSize.Height - 32 - captionHeight) / Math.Max(1, naturalSize.Height - 32 - captionHeight));
            // Fit mode may enlarge up to 32; any other mode caps at 1, so the example above ends
            // at zoom 1.
            float fitted = fitMode == BitmapFitMode.Fit ? Math.Min(zoomLevels.Last(), scale) : Math.Min(1f, scale);
            // A client smaller than the gaps gives a negative scale; the 0.05 floor keeps zoom
            // positive.
            zoom = Math.Max(0.05f, fitted);
        }

        Size contentSize = MeasureContent(zoom);
        int x = 16;
        int y = 16;
        // Content smaller than the client is centred by adding half the spare space to the
        // 16-pixel margin.
        if (contentSize.Width < ClientSize.Width)
            x += (ClientSize.Width - contentSize.Width) / 2;
        if (contentSize.Height < ClientSize.Height)
            y += (ClientSize.Height - contentSize.Height) / 2;

        int maxHeight = items.Max(item => (int)Math.Ceiling(item.image.Height * zoom));
        foreach (ImageItem item in items)
        {
            int width = (int)Math.Ceiling(item.image.Width * zoom);
            int height = (int)Math.Ceiling(item.image.Height * zoom);
            // Items share a bottom edge: each top is offset by the tallest height minus its own.
            item.bounds = new Rectangle(x, y + maxHeight - height, width, height);
            x += width + 16;
        }

        // No scroll area while fitting, since the content is then sized to the client.
        AutoScrollMinSize = fitToWindow ? Size.Empty : contentSize;
        Invalidate();
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        UpdateLayout();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics graphics = e.Graphics;
        graphics.Clear(BackColor);

        if (items.Count == 0)
        {
            if (!string.IsNullOrEmpty(EmptyText))
            {
                TextRenderer.DrawText(graphics, EmptyText, Font, ClientRectangle, ThemeManager.GetControlTextColor(), TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
            }
            return;
        }

        // Bounds are in content coordinates; AutoScrollPosition is zero or negative, so this
        // shifts them into the scrolled view.
        graphics.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
        // Nearest-neighbour keeps pixels sharp when magnifying; bicubic smooths when shrinking.
        graphics.InterpolationMode = zoom >= 1f ? InterpolationMode.NearestNeighbor : InterpolationMode.HighQualityBicubic;
        graphics.PixelOffsetMode = PixelOffsetMode.Half;

        for (int index = 0; index < items.Count; index++)
        {
            ImageItem item = items[index];
            checkerBrush.ResetTransform();
            // Anchors the checkerboard at each image's top-left corner so the pattern lines up
            // with every item.
            checkerBrush.TranslateTransform(item.bounds.X, item.bounds.Y);
            graphics.FillRectangle(checkerBrush, item.bounds);
            graphics.DrawImage(item.image, item.bounds);

            // A frame appears only when there is more than one item to choose from.
            if (index == selectedIndex && items.Count > 1)
            {
                Rectangle frame = item.bounds;
                frame.Inflate(3, 3);
                using (Pen pen = new Pen(ThemeManager.GetSelectionColor(), 2f))
                {
                    graphics.DrawRectangle(pen, frame);
                }
            }

            if (item.caption != null)
            {
                // Extends 8 pixels beyond each side and starts 4 below the image, using the
                // 18-pixel row reserved in MeasureContent.
                Rectangle captionBounds = new Rectangle(item.bounds.X - 8, item.bounds.Bottom + 4, item.bounds.Width + 16, 18);
                TextRenderer.DrawText(graphics, item.caption, Font, captionBounds, index == selectedIndex ? ThemeManager.GetSelectionTextColor() : Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.NoClipping);
            }
        }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        Focus();
        Point point = new Point(e.X - AutoScrollPosition.X, e.Y - AutoScrollPosition.Y);
        for (int index = 0; index < items.Count; index++)
        {
            Rectangle hitArea = items[index].bounds;
            // The hit area grows 8 pixels each way and 18 more at the bottom to take in the
            // caption; clicks outside every item leave the selection as it is.
            hitArea.Inflate(8, 8);
            hitArea.Height += 18;
            if (hitArea.Contains(point))
            {
                SelectedIndex = index;
                return;
            }
        }
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        if ((Control.ModifierKeys & Keys.Control) != 0)
        {
            if (e.Delta > 0)
            {
                ZoomIn();
                return;
            }
            ZoomOut();
            return;
        }
        base.OnMouseWheel(e);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (items.Count > 1)
        {
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right)
            {
                // Clamped to the ends; from no selection (-1) both arrows land on item 0.
                SelectedIndex = Math.Max(0, Math.Min(items.Count - 1, selectedIndex + (e.KeyCode == Keys.Left ? -1 : 1)));
                e.Handled = true;
            }
        }
    }

    protected override bool IsInputKey(Keys keyData)
    {
        // Without this, the arrow keys would move focus instead of reaching OnKeyDown.
        switch (keyData)
        {
            case Keys.Left:
            case Keys.Right:
                return true;
        }
        return base.IsInputKey(keyData);
    }

    protected override void OnDragEnter(DragEventArgs e)
    {
        base.OnDragEnter(e);
        // Copy is offered only when a handler is attached and the drag carries exactly one
        // existing file.
        e.Effect = FileDropped == null || GetDroppedFile(e) == null ? DragDropEffects.None : DragDropEffects.Copy;
    }

    protected override void OnDragDrop(DragEventArgs e)
    {
        base.OnDragDrop(e);
        string path = GetDroppedFile(e);
        if (path != null)
            FileDropped?.Invoke(this, path);
    }

    private static string GetDroppedFile(DragEventArgs e)
    {
        string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
        // Multiple files, a missing path or a directory all give null.
        if (files == null || files.Length != 1 || !File.Exists(files[0]))
            return null;
        return files[0];
    }

    private sealed class ImageItem
    {
        public Bitmap image;
        public string caption;
        public Rectangle bounds;
    }
}
