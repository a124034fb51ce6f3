using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Hex editor panel.
/// </summary>
public sealed partial class HexEditorControl : UserControl
{
    #region Private Fields
    /// <summary>
    /// The hex box is created with the control and lives for its whole lifetime.
    /// </summary>
    private HexEditorSurface hexBox = new HexEditorSurface();
    private UndoableByteBuffer byteProvider;
    private EventHandler dataChanged;
    private EventHandler selectionChanged;
    private EventHandler caretChanged;
    private EventHandler resized;
    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="HexEditorControl"/> class.
    /// </summary>
    public HexEditorControl()
        : base()
    {
        hexBox.Dock = DockStyle.Fill;
        hexBox.Font = new Font(StringTable.epw(2071064257), 9.75f);
        hexBox.SetScrollBarVisible(true);
        hexBox.SetBytesPerLine(16);
        hexBox.SetLineInfoVisible(true);
        hexBox.SetStringViewVisible(true);
        hexBox.SetColumnInfoVisible(true);
        hexBox.SetShadowSelectionVisible(true);
        hexBox.SetBorderStyle(BorderStyle.None);

        // The theme is applied before the handler is registered so the first paint already uses
        // the current colours.
        ApplyTheme();
        ThemeManager.AddThemeChangedHandler(OnThemeChanged);

        hexBox.AddSelectionStartChangedHandler(OnSelectionStartChanged);
        hexBox.AddSelectionLengthChangedHandler(OnSelectionLengthChanged);
        hexBox.AddCaretChangedHandler(OnCaretChanged);
        ApplyLanguage();

        LocalizationHelper.AddCultureChangedHandler(OnCultureChanged);
        // The static theme and culture handlers are removed on dispose so the control can be
        // collected.
        Disposed += OnDisposed;

        Controls.Add(hexBox);
    }

    /// <summary>
    /// Applies current language.
    /// </summary>
    private void OnCultureChanged(object sender, EventArgs e)
    {
        ApplyLanguage();
    }

    /// <summary>
    /// Applies current theme.
    /// </summary>
    private void OnThemeChanged(object sender, EventArgs e)
    {
        ApplyTheme();
    }

    private void ApplyTheme()
    {
        hexBox.BackColor = ThemeManager.GetBackgroundColor();
        hexBox.ForeColor = ThemeManager.GetTextColor();
        hexBox.SetSelectionBackColor(ThemeManager.GetSelectionColor());
        hexBox.SetSelectionForeColor(ThemeManager.GetSelectionTextColor());
        hexBox.SetInfoForeColor(ThemeManager.GetHighlightBlue());
        hexBox.SetChangedForeColor(ThemeManager.GetErrorColor());
        hexBox.SetShadowSelectionColor(ThemeManager.GetCautionBackColor());
        BackColor = ThemeManager.GetBackgroundColor();
    }


    /// <summary>
    /// Applies current language.
    /// </summary>
    private void ApplyLanguage()
    {
        hexBox.GetBuiltInMenu().CutMenuItemText = LocalizedStrings.apl();
        hexBox.GetBuiltInMenu().CopyMenuItemText = LocalizedStrings.apm();
        hexBox.GetBuiltInMenu().PasteMenuItemText = LocalizedStrings.apn();
        hexBox.GetBuiltInMenu().SelectAllMenuItemText = LocalizedStrings.apq();
    }

    /// <summary>
    /// Contents of HexBox has been changed.
    /// </summary>
    public void AddDataChanged(EventHandler value)
    {
        EventHandler handler;
        EventHandler comparand;
        handler = dataChanged;
        // Lock-free add: retries until no other thread has replaced the delegate between the read
        // and the swap.
        do
        {
            comparand = handler;
            EventHandler value2 = (EventHandler)Delegate.Combine(comparand, value);
            handler = System.Threading.Interlocked.CompareExchange(ref dataChanged, value2, comparand);
        }
        while (handler != comparand);
    }

    /// <summary>
    /// Contents of HexBox has been changed.
    /// </summary>
    public void RemoveDataChanged(EventHandler value)
    {
        // Same compare-and-swap loop as the add, using Delegate.Remove.
        EventHandler handler;
        EventHandler comparand;
        handler = dataChanged;
        do
        {
            comparand = handler;
            EventHandler value2 = (EventHandler)Delegate.Remove(comparand, value);
            handler = System.Threading.Interlocked.CompareExchange(ref dataChanged, value2, comparand);
        }
        while (handler != comparand);
    }

    /// <summary>
    /// Selection of HexBox has been changed.
    /// </summary>
    public void AddSelectionChanged(EventHandler value)
    {
        EventHandler handler;
        EventHandler comparand;
        handler = selectionChanged;
        do
        {
            comparand = handler;
            EventHandler value2 = (EventHandler)Delegate.Combine(comparand, value);
            handler = System.Threading.Interlocked.CompareExchange(ref selectionChanged, value2, comparand);
        }
        while (handler != comparand);
    }

    /// <summary>
    /// Selection of HexBox has been changed.
    /// </summary>
    public void RemoveSelectionChanged(EventHandler value)
    {
        EventHandler handler;
        EventHandler comparand;
        handler = selectionChanged;
        do
        {
            comparand = handler;
            EventHandler value2 = (EventHandler)Delegate.Remove(comparand, value);
            handler = System.Threading.Interlocked.CompareExchange(ref selectionChanged, value2, comparand);
        }
        while (handler != comparand);
    }

    /// <summary>
    /// Caret of HexBox has been moved.
    /// </summary>
    public void AddCaretChanged(EventHandler value)
    {
        EventHandler handler;
        EventHandler comparand;
        handler = caretChanged;
        do
        {
            comparand = handler;
            EventHandler value2 = (EventHandler)Delegate.Combine(comparand, value);
            handler = System.Threading.Interlocked.CompareExchange(ref caretChanged, value2, comparand);
        }
        while (handler != comparand);
    }

    /// <summary>
    /// Caret of HexBox has been moved.
    /// </summary>
    public void RemoveCaretChanged(EventHandler value)
    {
        EventHandler handler;
        EventHandler comparand;
        handler = caretChanged;
        do
        {
            comparand = handler;
            EventHandler value2 = (EventHandler)Delegate.Remove(comparand, value);
            handler = System.Threading.Interlocked.CompareExchange(ref caretChanged, value2, comparand);
        }
        while (handler != comparand);
    }

    public void AddResized(EventHandler value)
    {
        EventHandler handler;
        EventHandler comparand;
        handler = resized;
        do
        {
            comparand = handler;
            EventHandler value2 = (EventHandler)Delegate.Combine(comparand, value);
            handler = System.Threading.Interlocked.CompareExchange(ref resized, value2, comparand);
        }
        while (handler != comparand);
    }

    public void RemoveResized(EventHandler value)
    {
        EventHandler handler;
        EventHandler comparand;
        handler = resized;
        do
        {
            comparand = handler;
            EventHandler value2 = (EventHandler)Delegate.Remove(comparand, value);
            handler = System.Threading.Interlocked.CompareExchange(ref resized, value2, comparand);
        }
        while (handler != comparand);
    }

    /// <summary>
    /// Gets the internal HexBox control.
    /// </summary>
    public HexEditorSurface GetEditor()
    {
        return hexBox;
    }

    /// <summary>
    /// Replaces array.
    /// </summary>
    /// <param name="data">New array.</param>
    public void LoadData(byte[] data, byte[] readOnlyData)
    {
        // The selection start is kept so the view can return to the same offset after the data is
        // swapped.
        long oldPosition = hexBox.GetSelectionStart();
        if (byteProvider != null)
        {
            // The handler is detached from the old provider so it no longer raises change events
            // for discarded data.
            byteProvider.UnsubscribeChanged(OnByteProviderChanged);
        }
        // Null data becomes an empty array so the provider always has an array.
        byteProvider = new UndoableByteBuffer(data != null ? data : new byte[0], readOnlyData);
        byteProvider.SubscribeChanged(OnByteProviderChanged);
        hexBox.SetByteProvider((IByteStream)byteProvider);
        AddCustomMenuItem();

        // The old position is restored only if it still lies inside the new data; position 0 needs
        // no restore.
        if (oldPosition > 0 && oldPosition < byteProvider.Length)
        {
            hexBox.SetSelection(oldPosition, 0);
            hexBox.ScrollToByte(oldPosition);
        }
        dataChanged?.Invoke(this, EventArgs.Empty);
    }

    private void AddCustomMenuItem()
    {
        ContextMenuState state = new ContextMenuState();
        state.Owner = this;
        ContextMenuStrip contextMenuStrip = hexBox.ContextMenuStrip;
        // The item name guards against adding it twice when data is loaded again.
        if (contextMenuStrip == null || contextMenuStrip.Items.ContainsKey(StringTable.epw(2071033462)))
        {
            return;
        }
        state.CustomItem = new ToolStripMenuItem(LocalizedStrings.aym(), IconCache.GetDocumentIcon());
        state.CustomItem.Name = StringTable.epw(2071033462);
        state.CustomItem.Click += state.OnCustomItemClick;
        contextMenuStrip.Opening += state.OnMenuOpening;
        // Inserted at index 3, or at the end when the menu has fewer items.
        contextMenuStrip.Items.Insert(Math.Min(3, contextMenuStrip.Items.Count), state.CustomItem);
    }

    /// <summary>
    /// Replaces contents with given contents.
    /// </summary>
    /// <param name="data">Contents to set.</param>
    public void UpdateData(byte[] data)
    {
        if (byteProvider == null)
        {
            return;
        }

        byteProvider.Commit(data);
        hexBox.Invalidate();
        dataChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Get contents of HexBox.
    /// </summary>
    public byte[] GetData()
    {
        if (byteProvider != null)
        {
            return byteProvider.ToArray3();
        }
        else
        {
            return new byte[0];
        }
    }

    /// <summary>
    /// Gets lenght of array.
    /// </summary>
    public long GetDataLength()
    {
        if (byteProvider != null)
        {
            return byteProvider.Length;
        }
        else
        {
            return (long)0;
        }
    }

    /// <summary>
    /// Gets if contents have been changed.
    /// </summary>
    /// <returns></returns>
    public bool HasChanges()
    {
        return byteProvider != null && byteProvider.IsModified();
    }

    public bool CanUndo()
    {
        return byteProvider != null && byteProvider.CanUndo();
    }

    public bool CanRedo()
    {
        return byteProvider != null && byteProvider.CanRedo();
    }

    public void Undo()
    {
        if (byteProvider != null)
        {
            byteProvider.Undo();
            hexBox.Invalidate();
        }
    }

    public void Redo()
    {
        if (byteProvider != null)
        {
            byteProvider.Redo();
            hexBox.Invalidate();
        }
    }

    /// <summary>
    /// Gets whether the view is read-only.
    /// </summary>
    public bool IsReadOnly()
    {
        return hexBox.IsReadOnly();
    }

    /// <summary>
    /// Sets whether the view is read-only.
    /// </summary>
    /// <param name="value"></param>
    public void SetReadOnly(bool value)
    {
        hexBox.SetReadOnly(value);
    }

    /// <summary>
    /// Gets the value whether grouping is enabled.
    /// </summary>
    public bool IsGroupingEnabled()
    {
        return hexBox.IsGroupSeparatorVisible();
    }

    /// <summary>
    /// Sets the value whether grouping is enabled.
    /// </summary>
    /// <param name="value"></param>
    public void SetGroupingEnabled(bool value)
    {
        hexBox.SetGroupSeparatorVisible(value);
    }

    /// <summary>
    /// Number of visible bytes per line.
    /// </summary>
    public int GetBytesPerLine()
    {
        return hexBox.GetBytesPerLine();
    }

    /// <summary>
    /// Number of visible bytes per line.
    /// </summary>
    public void SetBytesPerLine(int value)
    {
        hexBox.SetBytesPerLine(value);
    }

    /// <summary>
    /// Gets the font used for hex characters.
    /// </summary>
    public Font GetFont()
    {
        return hexBox.Font;
    }

    /// <summary>
    /// Sets the font used for hex characters.
    /// </summary>
    public void SetFont(Font value)
    {
        hexBox.Font = value;
    }

    /// <summary>
    /// Gets the group size.
    /// </summary>
    public int GetGroupSize()
    {
        return hexBox.GetGroupSize();
    }

    /// <summary>
    /// Sets the group size.
    /// </summary>
    public void SetGroupSize(int value)
    {
        hexBox.SetGroupSize(value);
    }

    /// <summary>
    /// Gets whether changed bytes are shown in their colour.
    /// </summary>
    /// <returns></returns>
    public bool AreChangesVisible()
    {
        return hexBox.AreChangesVisible();
    }

    /// <summary>
    /// Sets whether changed bytes are shown in their colour.
    /// </summary>
    /// <param name="value"></param>
    public void SetChangesVisible(bool value)
    {
        hexBox.SetChangesVisible(value);
    }

    /// <summary>
    /// Gets the selection start position.
    /// </summary>
    public long GetSelectionStart()
    {
        return hexBox.GetSelectionStart();
    }

    /// <summary>
    /// The length of selected bytes.
    /// </summary>
    public long GetSelectionLength()
    {
        return hexBox.GetSelectionLength();
    }

    /// <summary>
    /// Gets selected bytes.
    /// </summary>
    /// <returns></returns>
    public byte[] GetSelectedBytes()
    {
        byte[] bytes = GetData();
        // With no selection the whole contents are returned, not an empty array.
        if (hexBox.GetSelectionLength() <= 0)
        {
            return bytes;
        }

        byte[] result = new byte[hexBox.GetSelectionLength()];
        // Copies from the selection start; assumes start plus length lies inside the data.
        Array.Copy(bytes, hexBox.GetSelectionStart(), result, 0, result.Length);
        return result;
    }

    /// <summary>
    /// Gets summary.
    /// </summary>
    public string GetStatusText()
    {
        string result = string.Format(LocalizedStrings.ayn(), hexBox.GetSelectionStart());
        if (hexBox.GetSelectionLength() > 0)
        {
            result += StringTable.epw(2071033446) + string.Format(LocalizedStrings.ayo(), hexBox.GetSelectionLength());
        }
        result += StringTable.epw(2071033446) + string.Format(LocalizedStrings.ayq(), GetDataLength());
        if (byteProvider != null && byteProvider.IsModified())
        {
            result += StringTable.epw(2071033446) + LocalizedStrings.ayp();
        }
        return result;
    }

    /// <summary>
    /// Selects given contents at given point with given length.
    /// </summary>
    /// <param name="byteIndex"></param>
    /// <param name="length"></param>
    public void SetSelection(long byteIndex, long length)
    {
        // Empty or missing data has no valid index, so nothing is selected.
        if (byteProvider == null || byteProvider.Length == 0)
        {
            return;
        }

        // Clamps the start to 0..length-1 and the length to what remains; for example with 10
        // bytes, index 12 and length 5 gives index 9 and length 1.
        byteIndex = System.Math.Max(0, System.Math.Min(byteProvider.Length - 1, byteIndex));
        hexBox.SetSelection(byteIndex, System.Math.Max(0, System.Math.Min(length, byteProvider.Length - byteIndex)));
        // The caret is first moved to the selection end so the whole range scrolls into view, then
        // back to the start.
        hexBox.ScrollToByte(byteIndex + System.Math.Max(0, length - 1));
        hexBox.ScrollToByte(byteIndex);
        hexBox.Focus();
    }

    /// <summary>
    /// Select all.
    /// </summary>
    public void SelectAllBytes()
    {
        hexBox.SelectAll();
    }

    public void CopySelection()
    {
        hexBox.CopySelection();
    }

    public void CopySelectionAsHex()
    {
        hexBox.CopySelectionAsHex();
    }

    public void CutSelection()
    {
        hexBox.CutSelection();
    }

    public void PasteClipboard()
    {
        hexBox.PasteClipboard();
    }

    /// <summary>
    /// Gets whether there is a selection to copy.
    /// </summary>
    /// <returns></returns>
    public bool CanCopy()
    {
        return hexBox.HasSelection();
    }

    public bool CanPaste()
    {
        // Pasting is refused while the view is read-only.
        return !hexBox.IsReadOnly() && hexBox.CanPaste();
    }

    #region Event handlers
    private void OnByteProviderChanged(object sender, EventArgs e)
    {
        dataChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnSelectionStartChanged(object sender, EventArgs e)
    {
        selectionChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnSelectionLengthChanged(object sender, EventArgs e)
    {
        selectionChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnCaretChanged(object sender, EventArgs e)
    {
        caretChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Unhooks the static handlers registered in the constructor, since they would otherwise keep
    /// this control alive.
    /// </summary>
    private void OnDisposed(object sender, EventArgs e)
    {
        LocalizationHelper.RemoveCultureChangedHandler(OnCultureChanged);
        ThemeManager.RemoveThemeChangedHandler(OnThemeChanged);
    }
    #endregion

    private sealed partial class ContextMenuState
    {
        public HexEditorControl Owner;
        public ToolStripMenuItem CustomItem;

        public ContextMenuState()
        {
        }

        /// <summary>
        /// The custom item asks the owner's listeners to save the selection.
        /// </summary>
        public void OnCustomItemClick(object sender, EventArgs e)
        {
            Owner.resized?.Invoke(Owner, EventArgs.Empty);
        }

        /// <summary>
        /// The custom item is enabled only while bytes are selected.
        /// </summary>
        public void OnMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            CustomItem.Enabled = Owner.GetSelectionLength() > 0;
        }
    }
}
