/*
 * A pixel editor control built on the Cyotek ImageBox. It keeps an editable 32-bit ARGB copy of a
 * loaded bitmap and, from mouse and key events, draws into it with a pencil, eraser, line,
 * rectangle, ellipse, flood fill, eyedropper, hotspot marker and marquee selection. Each edit
 * first pushes a clone of that copy onto a capped undo list, and Restore moves entries between the
 * undo and redo lists. Pasted or lifted pixels sit in a floating bitmap that follows the mouse
 * until CommitFloating draws it into the working image. OnPaint layers the floating pixels, a
 * changed-pixels overlay, a fill preview, tile lines, the hover cell, marching ants and the
 * hotspot cross over the base rendering.
 */
using Cyotek.Windows.Forms;
using Resource_Cracker.Services;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>A 32-bit-per-pixel drawing tool over an ImageBox.</summary>
public sealed partial class PixelSelectionBox : ImageBox
{
    /// <summary>
    /// The image that edits draw into. ToArgb32 always converts it to Format32bppArgb, so GetPixels
    /// and SetPixels can read and write int ARGB values directly. It is also assigned to the base
    /// Image so that ImageBox renders it.
    /// </summary>
    private Bitmap _working;
    /// <summary>
    /// Hotspot position. It is stored in every HistoryEntry, so undo and redo bring it back
    /// together with the pixels.
    /// </summary>
    private Point? _markPoint;
    /// <summary>
    /// Both lists are used as stacks, with the newest entry last. Each entry owns its Bitmap, which
    /// is disposed whenever the entry is dropped.
    /// </summary>
    private readonly List<HistoryEntry> _undo = new List<HistoryEntry>();
    private readonly List<HistoryEntry> _redo = new List<HistoryEntry>();

    // stroke / shape drag state
    private bool _dragging;
    /// <summary>
    /// Button that started the drag. OnMouseUp ends the drag only when this same button is
    /// released, and GetDrawColor uses it to choose the primary or secondary colour for the whole
    /// stroke.
    /// </summary>
    private MouseButtons _dragButton;
    /// <summary>
    /// Drag anchor in image pixels: the start of a line or shape, or the fixed corner of a new
    /// marquee.
    /// </summary>
    private Point _dragFrom;
    /// <summary>
    /// Previous pencil or eraser position. Each move fills the line from here to the new point, so
    /// fast mouse moves leave no gaps.
    /// </summary>
    private Point _lastPoint;
    /// <summary>
    /// Snapshot of _working taken at shape mouse-down. DrawShape copies it back before every
    /// redraw, so only the newest outline remains.
    /// </summary>
    private Bitmap _preview;

    // marquee selection + floating paste
    private Rectangle _selection = Rectangle.Empty;
    /// <summary>
    /// Pixels of a paste or lift that are not yet part of _working; null when nothing floats.
    /// </summary>
    private Bitmap _floating;
    private Point _floatPos;
    private bool _selecting;
    private bool _movingSelection;
    /// <summary>
    /// Cursor offset from _floatPos at the moment of grabbing, so the floating image does not jump
    /// to the cursor.
    /// </summary>
    private Point _moveOffset;

    // changed-pixels highlight against the loaded image
    private Bitmap _original;
    /// <summary>
    /// Translucent pink mask of the pixels that differ from _original. It is null when highlighting
    /// is off or nothing differs.
    /// </summary>
    private Bitmap _changesOverlay;
    private bool _showChanges;

    // flood-fill contiguity tolerance overlay (shown while hovering)
    private Point? _hoverPoint;
    /// <summary>
    /// Translucent blue mask of the region a fill at _hoverPoint would cover. It is kept only while
    /// the Fill tool is active.
    /// </summary>
    private Bitmap _tolOverlay;

    // marching-ants animation for the selection border
    private readonly System.Windows.Forms.Timer _antsTimer = new System.Windows.Forms.Timer();
    /// <summary>
    /// Steps through 0 to 7 on each tick and is used as the dash offset of the black pen, so the
    /// 4-on, 4-off dashes appear to crawl.
    /// </summary>
    private int _antsPhase;

    private EditorTool _tool;
    private Color _primaryColor;
    private Color _secondaryColor;
    private bool _filled;
    /// <summary>
    /// Maximum per-channel difference that IsSimilar accepts. At 0, only exact matches and fully
    /// transparent pixels join a fill region.
    /// </summary>
    private int _tolerance;
    private bool _eraseWithBackground;
    private bool _hotspotEnabled;
    /// <summary>
    /// When false, GetDrawColor forces every drawing colour to alpha 255.
    /// </summary>
    private bool _alphaEnabled = true;
    /// <summary>
    /// Spacing of tile boundary lines in image pixels; OnPaint draws none unless it is above 0.
    /// </summary>
    private int _tileSize;

    /// <summary>
    /// Three separate events, each exposed through an AddChanged or RemoveChanged overload chosen
    /// by the handler's delegate type.
    /// </summary>
    private EventHandler _changed;
    private EventHandler<ColorChangedEventArgs> _colorPicked;
    private EventHandler<Point?> _hoverChanged;

    public PixelSelectionBox()
    {
        // Double buffering limits flicker from the frequent Invalidate calls made by drags and the
        // ants timer.
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        PanMode = ImageBoxPanMode.Middle;
        AllowClickZoom = false;
        AllowDoubleClick = false;
        SelectionMode = ImageBoxSelectionMode.None;
        // Nearest-neighbour scaling keeps zoomed pixels as hard squares instead of blurring them.
        InterpolationMode = InterpolationMode.NearestNeighbor;
        GridDisplayMode = ImageBoxGridDisplayMode.Image;
        GridScale = ImageBoxGridScale.Large;
        PixelGridThreshold = 4;
        ImageBorderStyle = ImageBoxBorderStyle.FixedSingle;
        BackColor = ThemeManager.GetWorkspaceColor();
        SetPrimaryColor(Color.Black);
        SetSecondaryColor(Color.White);
        SetTolerance(0);
        ApplySettings();

        // Marching-ants animation on the selection border.
        _antsTimer.Interval = 150;
        // The timer runs for the control's whole life and is disposed in Dispose. It repaints only
        // while a selection exists, so an idle control is not redrawn every 150 ms.
        _antsTimer.Tick += (s, e) =>
        {
            _antsPhase = (_antsPhase + 1) % 8;
            if (HasSelection())
            {
                Invalidate();
            }
        };
        _antsTimer.Start();
    }

    public EditorTool GetTool()
    {
        return _tool;
    }

    public void SetTool(EditorTool tool)
    {
        if (_tool == tool)
        {
            return;
        }
        // Leaving for any tool other than Select commits the floating pixels and drops the
        // marquee, so no selection lingers under a drawing tool.
        if (tool != EditorTool.Select)
        {
            CommitFloating();
            _selection = Rectangle.Empty;
        }
        _tool = tool;
        // The fill preview is built straight away for the current hover point, so it shows without
        // moving the mouse.
        if (_tool == EditorTool.Fill)
        {
            UpdateToleranceOverlay(_hoverPoint);
        }
        else
        {
            _tolOverlay = DisposeBitmap(_tolOverlay);
        }
        UpdateCursor();
        Invalidate();
    }

    public Color GetPrimaryColor()
    {
        return _primaryColor;
    }

    public void SetPrimaryColor(Color color)
    {
        _primaryColor = color;
    }

    public Color GetSecondaryColor()
    {
        return _secondaryColor;
    }

    public void SetSecondaryColor(Color color)
    {
        _secondaryColor = color;
    }

    public bool GetFilled()
    {
        return _filled;
    }

    public void SetFilled(bool filled)
    {
        _filled = filled;
    }

    public int GetTolerance()
    {
        return _tolerance;
    }

    public void SetTolerance(int tolerance)
    {
        _tolerance = tolerance;
    }

    public bool GetEraseWithBackground()
    {
        return _eraseWithBackground;
    }

    public void SetEraseWithBackground(bool value)
    {
        _eraseWithBackground = value;
    }

    public bool IsHotspotEnabled()
    {
        return _hotspotEnabled;
    }

    public void SetHotspotEnabled(bool value)
    {
        _hotspotEnabled = value;
    }

    public Bitmap GetSourceImage()
    {
        return _working;
    }

    public Point? GetSelectedPoint()
    {
        return _markPoint;
    }

    public bool HasUndo()
    {
        return _undo.Count > 0;
    }

    public bool HasRedo()
    {
        return _redo.Count > 0;
    }

    public bool HasChanges()
    {
        // Floating pixels count as a change because they are not yet part of _working.
        return _undo.Count > 0 || _floating != null;
    }

    /// <summary>True when there's an active marquee or floating paste.</summary>
    public bool HasSelection()
    {
        return _floating != null || !_selection.IsEmpty;
    }

    public bool GetShowChanges()
    {
        return _showChanges;
    }

    public void SetShowChanges(bool value)
    {
        _showChanges = value;
        UpdateChangesOverlay();
        Invalidate();
    }

    /// <summary>
    /// The overloads differ only in delegate type: a plain EventHandler receives image changes,
    /// ColorChangedEventArgs receives eyedropper picks, and Point? receives hover positions.
    /// </summary>
    public void AddChanged(EventHandler handler)
    {
        _changed += handler;
    }

    public void RemoveChanged(EventHandler handler)
    {
        _changed -= handler;
    }

    public void AddChanged(EventHandler<ColorChangedEventArgs> handler)
    {
        _colorPicked += handler;
    }

    public void RemoveChanged(EventHandler<ColorChangedEventArgs> handler)
    {
        _colorPicked -= handler;
    }

    public void AddChanged(EventHandler<Point?> handler)
    {
        _hoverChanged += handler;
    }

    public void RemoveChanged(EventHandler<Point?> handler)
    {
        _hoverChanged -= handler;
    }

    /// <summary>
    /// One-line aliases that forward to the methods above under other names.
    /// </summary>
    public void AddImageChanged(EventHandler handler) => AddChanged(handler);
    public void AddColorPicked(EventHandler<ColorChangedEventArgs> handler) => AddChanged(handler);
    public void AddHoverChanged(EventHandler<Point?> handler) => AddChanged(handler);
    public bool CanUndo() => HasUndo();
    public bool CanRedo() => HasRedo();
    public bool IsModified() => HasChanges();
    public Point? GetHotspot() => GetSelectedPoint();
    public void SetHotspot(Point point) => SelectPoint(point);
    public void ApplyTransform(Func<Bitmap, Bitmap> filter) => ApplyFilter(filter);
    public void PasteClipboard() => PasteFromClipboard();
    public void SetFillShapes(bool filled) => SetFilled(filled);
    public Bitmap GetBitmap() => GetSourceImage();
    public Bitmap GetEditedImage() => GetFlattenedImage();
    public void RefreshView() => ApplySettings();
    public void SetShowBackground(bool value) => SetEraseWithBackground(value);

    /// <summary>
    /// Without alpha, the drawing colours are made opaque.
    /// </summary>
    public void SetAlphaEnabled(bool value)
    {
        _alphaEnabled = value;
    }

    /// <summary>
    /// Draws tile boundaries every size image pixels; 0 draws none.
    /// </summary>
    public void SetTileSize(int size)
    {
        _tileSize = size;
        Invalidate();
    }

    /// <summary>
    /// Reads the grid and checker colours from AppSettings.Current; RefreshView calls this again
    /// after the settings change.
    /// </summary>
    public void ApplySettings()
    {
        ShowPixelGrid = AppSettings.Current.PixelEditorGrid;
        GridColor = Color.FromArgb(AppSettings.Current.CheckerColor1);
        GridColorAlternate = Color.FromArgb(AppSettings.Current.CheckerColor2);
        PixelGridColor = Color.FromArgb(96, Color.DimGray);
    }

    /// <summary>
    /// Floating pixels, the marquee and history all belong to the old image, so they are cleared
    /// before _working is replaced. The input is copied through ToArgb32, so the caller keeps
    /// ownership of image. The point is stored without clamping.
    /// </summary>
    public void LoadImage(Bitmap image, Point? point)
    {
        _floating = DisposeBitmap(_floating);
        _selection = Rectangle.Empty;
        ClearHistory();
        Bitmap previous = _working;
        _working = image == null ? null : ToArgb32(image);
        _markPoint = point;
        if (_original != null)
        {
            _original.Dispose();
        }
        _original = _working == null ? null : (Bitmap)_working.Clone();
        Image = _working;
        // The old bitmap is disposed only after Image points at the new one, so ImageBox never
        // holds a disposed bitmap.
        if (previous != null)
        {
            previous.Dispose();
        }
        _hoverPoint = null;
        _tolOverlay = DisposeBitmap(_tolOverlay);
        UpdateChangesOverlay();
    }

    public void ZoomToFit()
    {
        if (_working == null)
        {
            return;
        }
        // A positive PixelEditorZoom setting is used as a fixed zoom without centring; otherwise
        // the zoom is the largest whole multiple that fits.
        int zoom = AppSettings.Current.PixelEditorZoom;
        if (zoom > 0)
        {
            Zoom = zoom;
            return;
        }
        Size size = GetInsideViewPort().Size;
        // The image must fit with a 20-pixel margin. Example: a 500x300 viewport and a 32x32 image
        // give min(480/32, 280/32) = min(15, 8) = 8, so the zoom becomes 800, capped at 3200.
        int factor = Math.Max(1, Math.Min((size.Width - 20) / Math.Max(1, _working.Width), (size.Height - 20) / Math.Max(1, _working.Height)));
        Zoom = Math.Min(3200, factor * 100);
        CenterToImage();
    }

    /// <summary>
    /// Returns a new bitmap that the caller must dispose. Floating pixels are composited with the
    /// same rules CommitFloating uses, but _working is left unchanged.
    /// </summary>
    public Bitmap GetFlattenedImage()
    {
        if (_working == null)
        {
            return null;
        }
        Bitmap result = (Bitmap)_working.Clone();
        if (_floating != null)
        {
            using (Graphics g = Graphics.FromImage(result))
            {
                DrawFloating(g);
            }
        }
        return result;
    }

    /// <summary>
    /// Callers must push before they change _working, because the entry holds the state to return
    /// to. The list is capped at 100 entries by disposing the oldest, and any new edit clears redo.
    /// </summary>
    private void PushUndo()
    {
        _undo.Add(new HistoryEntry { Image = (Bitmap)_working.Clone(), Selection = _markPoint });
        if (_undo.Count > 100)
        {
            _undo[0].Image.Dispose();
            _undo.RemoveAt(0);
        }
        foreach (HistoryEntry entry in _redo)
        {
            entry.Image.Dispose();
        }
        _redo.Clear();
    }

    public void Undo()
    {
        // A floating paste or lift is committed by Restore, so the redo entry keeps its pixels. The
        // undo entry pushed when it was created holds the image from before it, so Restore brings
        // that image back. With nothing to undo, the floating image is dropped instead.
        if (_floating != null && _undo.Count == 0)
        {
            _floating = DisposeBitmap(_floating);
        }
        if (_undo.Count == 0)
        {
            RaiseChanged();
            return;
        }
        Restore(_undo, _redo);
    }

    public void Redo()
    {
        if (_redo.Count > 0)
        {
            Restore(_redo, _undo);
        }
    }

    /// <summary>
    /// Floating pixels are committed first, so they become part of the image saved to the other
    /// list. Bitmaps move between the lists and _working without copying, so each bitmap keeps
    /// exactly one owner. _original is untouched, and RaiseChanged recomputes the overlay against
    /// it.
    /// </summary>
    private void Restore(List<HistoryEntry> from, List<HistoryEntry> to)
    {
        CommitFloating();
        _selection = Rectangle.Empty;
        HistoryEntry entry = from[from.Count - 1];
        from.RemoveAt(from.Count - 1);
        to.Add(new HistoryEntry { Image = _working, Selection = _markPoint });
        _working = entry.Image;
        _markPoint = entry.Selection;
        Image = _working;
        RaiseChanged();
    }

    private void ClearHistory()
    {
        foreach (HistoryEntry entry in _undo)
        {
            entry.Image.Dispose();
        }
        foreach (HistoryEntry entry in _redo)
        {
            entry.Image.Dispose();
        }
        _undo.Clear();
        _redo.Clear();
    }

    /// <summary>
    /// Shared end step of every edit: rebuild the changes overlay, repaint, then notify the
    /// _changed subscribers.
    /// </summary>
    private void RaiseChanged()
    {
        UpdateChangesOverlay();
        Invalidate();
        _changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The filter receives _working itself. Returning null or that same instance means no change,
    /// and no undo entry is pushed.
    /// </summary>
    public void ApplyFilter(Func<Bitmap, Bitmap> filter)
    {
        if (_working == null)
        {
            return;
        }
        CommitFloating();
        Bitmap result = filter(_working);
        if (result == null || result == _working)
        {
            return;
        }
        PushUndo();
        _working.Dispose();
        _working = ToArgb32(result);
        if (result != _working)
        {
            result.Dispose();
        }
        _selection = Rectangle.Empty;
        // The hotspot is clamped only against the new bottom-right edge. Example: shrinking from
        // 32x32 to 16x16 moves (20,5) to (15,5).
        if (_markPoint.HasValue)
        {
            _markPoint = new Point(Math.Min(_markPoint.Value.X, _working.Width - 1), Math.Min(_markPoint.Value.Y, _working.Height - 1));
        }
        Image = _working;
        RaiseChanged();
    }

    /// <summary>
    /// The equality test uses the unclamped point, and each accepted move pushes undo so it can be
    /// undone. Example: (-3,40) on a 32x32 image is stored as (0,31).
    /// </summary>
    public void SelectPoint(Point point)
    {
        if (_working == null || _markPoint == point)
        {
            return;
        }
        PushUndo();
        _markPoint = new Point(Clamp(point.X, 0, _working.Width - 1), Clamp(point.Y, 0, _working.Height - 1));
        RaiseChanged();
    }

    public override void SelectAll()
    {
        if (_working == null)
        {
            return;
        }
        // SetTool commits only when the tool actually changes, so the explicit CommitFloating
        // covers the case where Select was already active.
        SetTool(EditorTool.Select);
        CommitFloating();
        _selection = new Rectangle(Point.Empty, _working.Size);
        Invalidate();
    }

    public override void SelectNone()
    {
        CommitFloating();
        _selection = Rectangle.Empty;
        Invalidate();
    }

    /// <summary>
    /// Returns a new bitmap that the caller must dispose. Floating pixels take precedence over the
    /// marquee, and null means there is nothing to return.
    /// </summary>
    public Bitmap GetSelectionImage()
    {
        if (_floating != null)
        {
            return (Bitmap)_floating.Clone();
        }
        if (_working == null || _selection.IsEmpty)
        {
            return null;
        }
        return _working.Clone(_selection, PixelFormat.Format32bppArgb);
    }

    public void DeleteSelection()
    {
        // Dropping floating pixels needs no new undo entry, because the entry pushed at paste or
        // lift already holds the earlier state.
        if (_floating != null)
        {
            _floating = DisposeBitmap(_floating);
            _selection = Rectangle.Empty;
            RaiseChanged();
            return;
        }
        if (_working == null || _selection.IsEmpty)
        {
            return;
        }
        PushUndo();
        ClearRectangle(_selection);
        RaiseChanged();
    }

    public void PasteImage(Bitmap image)
    {
        if (_working == null || image == null)
        {
            return;
        }
        SetTool(EditorTool.Select);
        CommitFloating();
        PushUndo();
        _floating = ToArgb32(image);
        // The paste lands at the image pixel under the viewport's top-left corner, clamped to zero
        // or more, so it appears in view when scrolled. Its rectangle may extend past the image's
        // right or bottom edge.
        Point origin = PointToImage(GetInsideViewPort().Location, true);
        _floatPos = new Point(Math.Max(0, origin.X), Math.Max(0, origin.Y));
        _selection = new Rectangle(_floatPos, _floating.Size);
        RaiseChanged();
    }

    /// <summary>
    /// Copies the marquee into _floating and then clears the source area, so moving it leaves the
    /// background colour or transparency behind. It relies on _selection lying inside the image,
    /// which the marquee drag ensures by intersecting with the bounds.
    /// </summary>
    private void LiftSelection()
    {
        PushUndo();
        _floating = _working.Clone(_selection, PixelFormat.Format32bppArgb);
        _floatPos = _selection.Location;
        ClearRectangle(_selection);
    }

    /// <summary>
    /// Pushes no undo entry of its own; the entry from the paste or lift covers it. _selection is
    /// kept, so the marquee still frames the committed pixels.
    /// </summary>
    public void CommitFloating()
    {
        if (_floating == null || _working == null)
        {
            return;
        }
        using (Graphics g = Graphics.FromImage(_working))
        {
            DrawFloating(g);
        }
        _floating = DisposeBitmap(_floating);
        UpdateChangesOverlay();
        Invalidate();
    }

    private void DrawFloating(Graphics g)
    {
        g.InterpolationMode = InterpolationMode.NearestNeighbor;
        g.PixelOffsetMode = PixelOffsetMode.Half;
        // With erase-with-background on, SourceCopy replaces the destination pixels including
        // their alpha; otherwise the floating pixels are alpha-blended over the image.
        g.CompositingMode = GetEraseWithBackground() ? CompositingMode.SourceCopy : CompositingMode.SourceOver;
        g.DrawImage(_floating, new Rectangle(_floatPos, _floating.Size), 0, 0, _floating.Width, _floating.Height, GraphicsUnit.Pixel);
    }

    private void ClearRectangle(Rectangle rect)
    {
        Color color = GetEraseWithBackground() ? GetSecondaryColor() : Color.Transparent;
        using (Graphics g = Graphics.FromImage(_working))
        using (SolidBrush brush = new SolidBrush(color))
        {
            // SourceCopy makes Color.Transparent actually write alpha 0; blending a transparent
            // brush would leave the pixels unchanged.
            g.CompositingMode = CompositingMode.SourceCopy;
            g.FillRectangle(brush, rect);
        }
    }

    private Point ToImagePoint(Point location)
    {
        PointF point = PointToImage((float)location.X, (float)location.Y, false);
        // Flooring instead of casting keeps points left of or above the image negative. Example:
        // -0.3 floors to -1, which IsInImage rejects, whereas a cast would give 0.
        return new Point((int)Math.Floor(point.X), (int)Math.Floor(point.Y));
    }

    private bool IsInImage(Point point)
    {
        return _working != null && point.X >= 0 && point.Y >= 0 && point.X < _working.Width && point.Y < _working.Height;
    }

    private Color GetDrawColor(MouseButtons button)
    {
        // The right button selects the secondary colour. The eraser ignores the button and uses
        // the background colour or transparency. Example: with alpha disabled, ARGB(128,255,0,0)
        // becomes (255,255,0,0).
        Color color = button == MouseButtons.Right ? GetSecondaryColor() : GetPrimaryColor();
        if (_tool == EditorTool.Eraser)
        {
            color = GetEraseWithBackground() ? GetSecondaryColor() : Color.Transparent;
        }
        return _alphaEnabled ? color : Color.FromArgb(255, color);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        // Only the left and right buttons are handled here. Other buttons go to the base control,
        // which pans on the middle button.
        if (_working == null || e.Button != MouseButtons.Left && e.Button != MouseButtons.Right)
        {
            base.OnMouseDown(e);
            return;
        }
        Focus();
        Point point = ToImagePoint(e.Location);
        switch (_tool)
        {
            case EditorTool.Pencil:
            case EditorTool.Eraser:
                BeginStroke(e.Button, point);
                // The first pixel is painted at once, so a click without any movement still marks
                // a pixel.
                SetPixel(point, GetDrawColor(e.Button));
                Invalidate();
                return;
            case EditorTool.Line:
            case EditorTool.Rectangle:
            case EditorTool.Ellipse:
                BeginStroke(e.Button, point);
                // The snapshot is taken after BeginStroke's PushUndo, so the undo entry and the
                // preview hold the same starting image.
                _preview = (Bitmap)_working.Clone();
                DrawShape(point, ModifierKeys);
                return;
            case EditorTool.Fill:
                if (IsInImage(point))
                {
                    // Undo is pushed in advance and dropped again if the fill changes nothing, so
                    // clicks that have no effect leave no history.
                    PushUndo();
                    if (FloodFill(point, GetDrawColor(e.Button)))
                    {
                        RaiseChanged();
                        return;
                    }
                    DropLastUndo();
                }
                return;
            case EditorTool.Eyedropper:
                if (IsInImage(point))
                {
                    // IsDefault is true for a left-click pick and false for a right-click pick.
                    _colorPicked?.Invoke(this, new ColorChangedEventArgs { Color = _working.GetPixel(point.X, point.Y), IsDefault = e.Button == MouseButtons.Left });
                }
                return;
            case EditorTool.Hotspot:
                if (IsHotspotEnabled() && IsInImage(point))
                {
                    SelectPoint(point);
                }
                return;
            case EditorTool.Select:
                if (e.Button == MouseButtons.Left)
                {
                    // Grabbing inside the floating pixels starts moving them, while keeping the
                    // grab offset.
                    if (_floating != null && new Rectangle(_floatPos, _floating.Size).Contains(point))
                    {
                        _movingSelection = true;
                        _moveOffset = new Point(point.X - _floatPos.X, point.Y - _floatPos.Y);
                        return;
                    }
                    // The first drag inside a plain marquee lifts its pixels into a floating image
                    // before moving them.
                    if (_floating == null && _selection.Contains(point))
                    {
                        LiftSelection();
                        _movingSelection = true;
                        _moveOffset = new Point(point.X - _floatPos.X, point.Y - _floatPos.Y);
                        RaiseChanged();
                        return;
                    }
                    // A click anywhere else commits any floating pixels and starts a new marquee.
                    CommitFloating();
                    _selecting = true;
                    _dragFrom = point;
                    _selection = Rectangle.Empty;
                    Invalidate();
                }
                return;
            default:
                return;
        }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (_working == null)
        {
            return;
        }
        Point point = ToImagePoint(e.Location);
        Point? hover = IsInImage(point) ? point : (Point?)null;
        // The hover event fires on every move, even within the same pixel. SetHoverPoint filters
        // out repeats before doing its costlier work.
        _hoverChanged?.Invoke(this, hover);
        SetHoverPoint(hover);
        if (_dragging)
        {
            switch (_tool)
            {
                case EditorTool.Pencil:
                case EditorTool.Eraser:
                    // Pencil moves change _working directly without RaiseChanged; the stroke
                    // raises it once, in OnMouseUp.
                    foreach (Point linePoint in GetLinePoints(_lastPoint, point))
                    {
                        SetPixel(linePoint, GetDrawColor(_dragButton));
                    }
                    _lastPoint = point;
                    Invalidate();
                    return;
                case EditorTool.Line:
                case EditorTool.Rectangle:
                case EditorTool.Ellipse:
                    DrawShape(point, ModifierKeys);
                    return;
                default:
                    return;
            }
        }
        if (_selecting)
        {
            // MakeRectangle includes both corner pixels, and the result is clipped to the image so
            // that LiftSelection can copy it.
            _selection = Rectangle.Intersect(MakeRectangle(_dragFrom, point), new Rectangle(Point.Empty, _working.Size));
            Invalidate();
            return;
        }
        if (_movingSelection && _floating != null)
        {
            // Floating pixels may be dragged partly outside the image; the marquee follows them.
            _floatPos = new Point(point.X - _moveOffset.X, point.Y - _moveOffset.Y);
            _selection = new Rectangle(_floatPos, _floating.Size);
            Invalidate();
        }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        // A stroke or shape ends only on release of the button that began it, and then raises one
        // change for the whole stroke.
        if (_dragging && e.Button == _dragButton)
        {
            _dragging = false;
            _preview = DisposeBitmap(_preview);
            RaiseChanged();
        }
        if (_selecting)
        {
            // Finishing a marquee only repaints, because selecting does not change the image.
            _selecting = false;
            Invalidate();
        }
        if (_movingSelection)
        {
            _movingSelection = false;
            RaiseChanged();
        }
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        SetHoverPoint(null);
        _hoverChanged?.Invoke(this, null);
    }

    /// <summary>
    /// The hover cell is hidden under the Select tool, while a fill preview is shown, and during
    /// shape drags, where the shape itself marks the cursor.
    /// </summary>
    private bool ShouldDrawHoverCursor()
    {
        if (!_hoverPoint.HasValue || _working == null || !IsInImage(_hoverPoint.Value))
        {
            return false;
        }
        if (_tool == EditorTool.Select)
        {
            return false;
        }
        if (_tool == EditorTool.Fill && _tolOverlay != null)
        {
            return false;
        }
        if (_dragging && (_tool == EditorTool.Line || _tool == EditorTool.Rectangle || _tool == EditorTool.Ellipse))
        {
            return false;
        }
        return true;
    }

    private void SetHoverPoint(Point? point)
    {
        // Skipping repeated points avoids rebuilding the fill overlay, which scans the whole
        // image, on moves within the same pixel.
        if (_hoverPoint == point)
        {
            return;
        }
        _hoverPoint = point;
        if (_tool == EditorTool.Fill)
        {
            UpdateToleranceOverlay(point);
        }
        Invalidate();
    }

    private void UpdateToleranceOverlay(Point? point)
    {
        _tolOverlay = DisposeBitmap(_tolOverlay);
        if (!point.HasValue || _working == null || !IsInImage(point.Value))
        {
            return;
        }
        int[] pixels = GetPixels(_working);
        int target = pixels[point.Value.Y * _working.Width + point.Value.X];
        // If the hovered pixel already equals the primary colour, no preview is shown.
        if (target == GetPrimaryColor().ToArgb())
        {
            return;
        }
        bool[] region = FindRegion(point.Value, pixels, target);
        int highlight = Color.FromArgb(90, 40, 140, 255).ToArgb();
        bool any = false;
        for (int index = 0; index < pixels.Length; index++)
        {
            any |= region[index];
            // The pixel array is reused as the overlay buffer: region pixels become translucent
            // blue and all others become 0, which is fully transparent.
            pixels[index] = region[index] ? highlight : 0;
        }
        if (!any)
        {
            return;
        }
        _tolOverlay = new Bitmap(_working.Width, _working.Height, PixelFormat.Format32bppArgb);
        SetPixels(_tolOverlay, pixels);
    }

    private void BeginStroke(MouseButtons button, Point point)
    {
        // One undo entry per stroke, so a whole stroke or shape is undone in one step.
        PushUndo();
        _dragging = true;
        _dragButton = button;
        _dragFrom = _lastPoint = point;
    }

    /// <summary>
    /// Removes the entry pushed in advance by the Fill case when the fill changes nothing.
    /// </summary>
    private void DropLastUndo()
    {
        _undo[_undo.Count - 1].Image.Dispose();
        _undo.RemoveAt(_undo.Count - 1);
    }

    private void UpdateCursor()
    {
        switch (_tool)
        {
            case EditorTool.Select:
                Cursor = Cursors.Default;
                return;
            case EditorTool.Hotspot:
                Cursor = Cursors.Cross;
                return;
            default:
                Cursor = Cursors.Cross;
                return;
        }
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        // Returning true marks the key as handled. Ctrl+X is implemented as copy followed by
        // delete.
        switch (keyData)
        {
            case Keys.Delete:
                DeleteSelection();
                return true;
            case Keys.Escape:
                SelectNone();
                return true;
            case Keys.Control | Keys.A:
                SelectAll();
                return true;
            case Keys.Control | Keys.C:
                CopySelection();
                return true;
            case Keys.Control | Keys.X:
                CopySelection();
                DeleteSelection();
                return true;
            case Keys.Control | Keys.V:
                PasteFromClipboard();
                return true;
            default:
                return base.ProcessCmdKey(ref msg, keyData);
        }
    }

    public void CopySelection()
    {
        // With no floating pixels or marquee, the whole flattened image is copied. Both sources
        // return new bitmaps, which the using block disposes.
        using (Bitmap image = GetSelectionImage() ?? GetFlattenedImage())
        {
            if (image != null)
            {
                ClipboardImages.SetImage(image);
            }
        }
    }

    public void PasteFromClipboard()
    {
        using (Bitmap image = ClipboardImages.GetImage())
        {
            PasteImage(image);
        }
    }

    private void SetPixel(Point point, Color color)
    {
        // Line and shape points that fall outside the image are skipped here instead of by each
        // caller.
        if (IsInImage(point))
        {
            _working.SetPixel(point.X, point.Y, color);
        }
    }

    private void DrawShape(Point end, Keys modifiers)
    {
        // The snapshot is restored with SourceCopy, so transparent pixels come back exactly
        // instead of blending.
        using (Graphics g = Graphics.FromImage(_working))
        {
            g.CompositingMode = CompositingMode.SourceCopy;
            g.DrawImage(_preview, new Rectangle(Point.Empty, _working.Size), 0, 0, _working.Width, _working.Height, GraphicsUnit.Pixel);
        }
        // Shift squares rectangles and ellipses. The side is the larger of the two distances, and
        // each axis keeps its direction. Example: from (10,10) to (14,7), the size is 4 and the
        // end becomes (14,6).
        if ((modifiers & Keys.Shift) != 0 && _tool != EditorTool.Line)
        {
            int size = Math.Max(Math.Abs(end.X - _dragFrom.X), Math.Abs(end.Y - _dragFrom.Y));
            end = new Point(_dragFrom.X + Math.Sign(end.X - _dragFrom.X) * size, _dragFrom.Y + Math.Sign(end.Y - _dragFrom.Y) * size);
        }
        Color color = GetDrawColor(_dragButton);
        IEnumerable<Point> points;
        switch (_tool)
        {
            case EditorTool.Line:
                points = GetLinePoints(_dragFrom, end);
                break;
            case EditorTool.Rectangle:
                points = GetRectanglePoints(MakeRectangle(_dragFrom, end), GetFilled());
                break;
            default:
                points = GetEllipsePoints(MakeRectangle(_dragFrom, end), GetFilled());
                break;
        }
        foreach (Point point in points)
        {
            SetPixel(point, color);
        }
        Invalidate();
    }

    /// <summary>
    /// Normalises two corners into a rectangle that includes both pixels. Example: (3,5) and (1,2)
    /// give X=1, Y=2, width 3, height 4.
    /// </summary>
    private static Rectangle MakeRectangle(Point a, Point b)
    {
        return Rectangle.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X) + 1, Math.Max(a.Y, b.Y) + 1);
    }

    /// <summary>
    /// Returns false when no pixel changed, which tells OnMouseDown to drop its undo entry. The
    /// region may contain pixels already equal to the replacement; these are skipped.
    /// </summary>
    private bool FloodFill(Point start, Color color)
    {
        int width = _working.Width;
        int[] pixels = GetPixels(_working);
        int target = pixels[start.Y * width + start.X];
        int replacement = color.ToArgb();
        if (target == replacement)
        {
            return false;
        }
        bool[] region = FindRegion(start, pixels, target);
        bool changed = false;
        for (int index = 0; index < pixels.Length; index++)
        {
            if (region[index] && pixels[index] != replacement)
            {
                pixels[index] = replacement;
                changed = true;
            }
        }
        if (!changed)
        {
            return false;
        }
        SetPixels(_working, pixels);
        return true;
    }

    /// <summary>
    /// An explicit stack instead of recursion avoids deep call chains on large areas. The fill is
    /// 4-connected. Every pixel is compared with the start colour, not with its neighbour, so the
    /// tolerance cannot drift across a gradient.
    /// </summary>
    private bool[] FindRegion(Point start, int[] pixels, int target)
    {
        int width = _working.Width;
        int height = _working.Height;
        bool[] region = new bool[pixels.Length];
        Stack<int> pending = new Stack<int>();
        pending.Push(start.Y * width + start.X);
        while (pending.Count > 0)
        {
            int index = pending.Pop();
            // An index can be pushed more than once; the region check skips indices already
            // visited.
            if (region[index] || !IsSimilar(pixels[index], target, GetTolerance()))
            {
                continue;
            }
            region[index] = true;
            int x = index % width;
            int y = index / width;
            if (x > 0)
            {
                pending.Push(index - 1);
            }
            if (x < width - 1)
            {
                pending.Push(index + 1);
            }
            if (y > 0)
            {
                pending.Push(index - width);
            }
            if (y < height - 1)
            {
                pending.Push(index + width);
            }
        }
        return region;
    }

    private static bool IsSimilar(int a, int b, int tolerance)
    {
        if (a == b)
        {
            return true;
        }
        // Two fully transparent pixels count as equal whatever their RGB values.
        if ((a >> 24 & 255) == 0 && (b >> 24 & 255) == 0)
        {
            return true;
        }
        // The shifts 0, 8, 16 and 24 test blue, green, red and alpha in turn. Example: with
        // tolerance 10, FF102030 and FF1A2030 match because red differs by 10; a difference of 11
        // would not match.
        for (int shift = 0; shift < 32; shift += 8)
        {
            if (Math.Abs((a >> shift & 255) - (b >> shift & 255)) > tolerance)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Copies one row at a time using the bitmap's Stride, so any row padding is skipped. The
    /// result has Width*Height entries in row-major order.
    /// </summary>
    public static int[] GetPixels(Bitmap bitmap)
    {
        int[] pixels = new int[bitmap.Width * bitmap.Height];
        BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        try
        {
            for (int row = 0; row < bitmap.Height; row++)
            {
                Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)row * data.Stride), pixels, row * bitmap.Width, bitmap.Width);
            }
        }
        finally
        {
            bitmap.UnlockBits(data);
        }
        return pixels;
    }

    /// <summary>
    /// pixels must hold at least Width*Height entries, laid out as GetPixels returns them.
    /// </summary>
    public static void SetPixels(Bitmap bitmap, int[] pixels)
    {
        BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
        try
        {
            for (int row = 0; row < bitmap.Height; row++)
            {
                Marshal.Copy(pixels, row * bitmap.Width, new IntPtr(data.Scan0.ToInt64() + (long)row * data.Stride), bitmap.Width);
            }
        }
        finally
        {
            bitmap.UnlockBits(data);
        }
    }

    /// <summary>
    /// Always returns a new bitmap, so the caller keeps ownership of source. SourceCopy keeps the
    /// source alpha as it is, and the pixel source rectangle draws the image at 1:1 size regardless
    /// of its resolution.
    /// </summary>
    private static Bitmap ToArgb32(Bitmap source)
    {
        Bitmap result = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);
        using (Graphics g = Graphics.FromImage(result))
        {
            g.CompositingMode = CompositingMode.SourceCopy;
            g.DrawImage(source, new Rectangle(0, 0, source.Width, source.Height), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel);
        }
        return result;
    }

    private static int Clamp(int value, int min, int max)
    {
        return Math.Max(min, Math.Min(max, value));
    }

    /// <summary>
    /// Returns null so callers can dispose and clear a field in one assignment.
    /// </summary>
    private static Bitmap DisposeBitmap(Bitmap bitmap)
    {
        if (bitmap != null)
        {
            bitmap.Dispose();
        }
        return null;
    }

    private void UpdateChangesOverlay()
    {
        _changesOverlay = DisposeBitmap(_changesOverlay);
        // No overlay is built when the sizes differ, for example after a filter resized the image,
        // because pixel indices would no longer line up.
        if (!_showChanges || _working == null || _original == null || _original.Size != _working.Size)
        {
            return;
        }
        int[] current = GetPixels(_working);
        int[] original = GetPixels(_original);
        int highlight = Color.FromArgb(110, 255, 0, 160).ToArgb();
        bool any = false;
        for (int index = 0; index < current.Length; index++)
        {
            bool changed = current[index] != original[index];
            any |= changed;
            current[index] = changed ? highlight : 0;
        }
        if (any)
        {
            _changesOverlay = new Bitmap(_working.Width, _working.Height, PixelFormat.Format32bppArgb);
            SetPixels(_changesOverlay, current);
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        if (_working == null)
        {
            return;
        }
        Graphics g = e.Graphics;
        g.InterpolationMode = InterpolationMode.NearestNeighbor;
        g.PixelOffsetMode = PixelOffsetMode.Half;
        // The base control has already drawn _working. The overlays are mapped from image to
        // screen coordinates with GetOffsetRectangle so they follow zoom and scroll.
        if (_floating != null)
        {
            g.DrawImage(_floating, GetOffsetRectangle(new Rectangle(_floatPos, _floating.Size)));
        }
        if (_changesOverlay != null)
        {
            g.DrawImage(_changesOverlay, GetOffsetRectangle(new Rectangle(Point.Empty, _working.Size)));
        }
        if (_tolOverlay != null)
        {
            g.DrawImage(_tolOverlay, GetOffsetRectangle(new Rectangle(Point.Empty, _working.Size)));
        }
        // The pixel offset is reset so the one-pixel lines below fall on cell boundaries.
        g.PixelOffsetMode = PixelOffsetMode.Default;

        if (_tileSize > 0)
        {
            using (Pen pen = new Pen(Color.FromArgb(160, Color.DodgerBlue)))
            {
                // Lines start at one tile in and skip the image edges. Example: tile size 16 and
                // width 48 give lines at x=16 and x=32.
                for (int x = _tileSize; x < _working.Width; x += _tileSize)
                {
                    RectangleF line = GetOffsetRectangle(new RectangleF(x, 0, 0, _working.Height));
                    g.DrawLine(pen, line.X, line.Top, line.X, line.Bottom);
                }
                for (int y = _tileSize; y < _working.Height; y += _tileSize)
                {
                    RectangleF line = GetOffsetRectangle(new RectangleF(0, y, _working.Width, 0));
                    g.DrawLine(pen, line.Left, line.Y, line.Right, line.Y);
                }
            }
        }

        if (ShouldDrawHoverCursor())
        {
            RectangleF cell = GetOffsetRectangle(new RectangleF(_hoverPoint.Value.X, _hoverPoint.Value.Y, 1f, 1f));
            using (Pen outer = new Pen(Color.White, 2f))
            using (Pen inner = new Pen(Color.Black, 1f))
            {
                // A white 2-pixel outline under a black 1-pixel outline stays visible on any pixel
                // colour.
                float width = Math.Max(1f, cell.Width - 1f);
                float height = Math.Max(1f, cell.Height - 1f);
                g.DrawRectangle(outer, cell.X, cell.Y, width, height);
                g.DrawRectangle(inner, cell.X, cell.Y, width, height);
            }
        }

        if (!_selection.IsEmpty)
        {
            Rectangle rect = Rectangle.Round(GetOffsetRectangle(new RectangleF(_selection.X, _selection.Y, _selection.Width, _selection.Height)));
            using (Pen solid = new Pen(Color.White))
            using (Pen dashed = new Pen(Color.Black) { DashPattern = new float[] { 4f, 4f }, DashOffset = _antsPhase })
            {
                // The width and height are reduced by one so the right and bottom edges fall
                // inside the selected area.
                g.DrawRectangle(solid, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
                g.DrawRectangle(dashed, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
            }
        }

        if (IsHotspotEnabled() && _markPoint.HasValue)
        {
            RectangleF cell = GetOffsetRectangle(new RectangleF(_markPoint.Value.X, _markPoint.Value.Y, 1f, 1f));
            float centerX = cell.X + cell.Width / 2f;
            float centerY = cell.Y + cell.Height / 2f;
            // Each arm is at least 8 screen pixels, or 1.5 cells when zoomed in. The white halo is
            // drawn before the red cross so the cross stays on top.
            float arm = Math.Max(8f, cell.Width * 1.5f);
            using (Pen halo = new Pen(Color.White, 3f))
            using (Pen cross = new Pen(Color.Red, 1f))
            {
                foreach (Pen pen in new[] { halo, cross })
                {
                    g.DrawLine(pen, centerX - arm, centerY, centerX + arm, centerY);
                    g.DrawLine(pen, centerX, centerY - arm, centerX, centerY + arm);
                    g.DrawRectangle(pen, cell.X, cell.Y, Math.Max(1f, cell.Width - 1f), Math.Max(1f, cell.Height - 1f));
                }
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _antsTimer.Dispose();
            // Image is cleared before _working is disposed, so the base control never paints a
            // disposed bitmap.
            Image = null;
            ClearHistory();
            _working = DisposeBitmap(_working);
            _floating = DisposeBitmap(_floating);
            _original = DisposeBitmap(_original);
            _changesOverlay = DisposeBitmap(_changesOverlay);
            _tolOverlay = DisposeBitmap(_tolOverlay);
            _preview = DisposeBitmap(_preview);
        }
        base.Dispose(disposing);
    }

    private sealed class ShapeBounds
    {
        public double Left;
        public double Top;
        public double Right;
        public double Bottom;
    }

    /// <summary>
    /// One history snapshot. It owns its Bitmap and stores the hotspot alongside it.
    /// </summary>
    private sealed class HistoryEntry
    {
        public Bitmap Image;
        public Point? Selection;
    }
}
