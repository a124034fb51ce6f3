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
        hexBox.ibt(true);
        hexBox.ibt(16);
        hexBox.ibx(true);
        hexBox.iby(true);
        hexBox.ibu(true);
        hexBox.ica(true);
        hexBox.ibs(BorderStyle.None);

        // The theme is applied before the handler is registered so the first paint already uses
        // the current colours.
        ApplyTheme();
        ThemeManager.AddThemeChangedHandler(OnThemeChanged);

        hexBox.iby(OnSelectionStartChanged);
        hexBox.ica(OnSelectionLengthChanged);
        hexBox.ibs(OnCaretChanged);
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
        hexBox.ibu(ThemeManager.GetSelectionColor());
        hexBox.ibv(ThemeManager.GetSelectionTextColor());
        hexBox.ibt(ThemeManager.GetHighlightBlue());
        hexBox.ibw(ThemeManager.GetErrorColor());
        hexBox.ibx(ThemeManager.GetCautionBackColor());
        BackColor = ThemeManager.GetBackgroundColor();
    }


    /// <summary>
    /// Applies current language.
    /// </summary>
    private void ApplyLanguage()
    {
        hexBox.kvv().CutMenuItemText = LocalizedStrings.apl();
        hexBox.kvv().CopyMenuItemText = LocalizedStrings.apm();
        hexBox.kvv().PasteMenuItemText = LocalizedStrings.apn();
        hexBox.kvv().SelectAllMenuItemText = LocalizedStrings.apq();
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
        long oldPosition = hexBox.kwi();
        if (byteProvider != null)
        {
            // The handler is detached from the old provider so it no longer raises change events
            // for discarded data.
            byteProvider.UnsubscribeChanged(OnByteProviderChanged);
        }
        // Null data becomes an empty array so the provider always has an array.
        byteProvider = new UndoableByteBuffer(data != null ? data : new byte[0], readOnlyData);
        byteProvider.SubscribeChanged(OnByteProviderChanged);
        hexBox.ibs((IByteStream)byteProvider);
        AddCustomMenuItem();

        // The old position is restored only if it still lies inside the new data; position 0 needs
        // no restore.
        if (oldPosition > 0 && oldPosition < byteProvider.Length)
        {
            hexBox.ibs(oldPosition, 0);
            hexBox.ibu(oldPosition);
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
        state.CustomItem.Click += state.eib;
        contextMenuStrip.Opening += state.eib;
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

    public bool CanEditSelection()
    {
        return byteProvider != null && byteProvider.CanUndo();
    }

    public bool CanCopy()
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
    /// Gets value if caret is visible.
    /// </summary>
    public bool IsCaretVisible()
    {
        return hexBox.kwt();
    }

    /// <summary>
    /// Sets value if caret is visible.
    /// </summary>
    /// <param name="value"></param>
    public void SetCaretVisible(bool value)
    {
        hexBox.ibs(value);
    }

    /// <summary>
    /// Gets the value whether grouping is enabled.
    /// </summary>
    public bool IsGroupingEnabled()
    {
        return hexBox.kxg();
    }

    /// <summary>
    /// Sets the value whether grouping is enabled.
    /// </summary>
    /// <param name="value"></param>
    public void SetGroupingEnabled(bool value)
    {
        hexBox.icb(value);
    }

    /// <summary>
    /// Number of visible bytes per line.
    /// </summary>
    public int GetBytesPerLine()
    {
        return hexBox.kvq();
    }

    /// <summary>
    /// Number of visible bytes per line.
    /// </summary>
    public void SetBytesPerLine(int value)
    {
        hexBox.ibt(value);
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
        return hexBox.kvz();
    }

    /// <summary>
    /// Sets the group size.
    /// </summary>
    public void SetGroupSize(int value)
    {
        hexBox.ibu(value);
    }

    /// <summary>
    /// Gets if hex characters are upper case.
    /// </summary>
    /// <returns></returns>
    public bool IsUpperCase()
    {
        return hexBox.kxe();
    }

    /// <summary>
    /// Sets if hex characters are upper case.
    /// </summary>
    /// <param name="value"></param>
    public void SetUpperCase(bool value)
    {
        hexBox.ibz(value);
    }

    /// <summary>
    /// Gets the selection start position.
    /// </summary>
    public long GetSelectionStart()
    {
        return hexBox.kwi();
    }

    /// <summary>
    /// The length of selected bytes.
    /// </summary>
    public long GetSelectionLength()
    {
        return hexBox.kwm();
    }

    /// <summary>
    /// Gets selected bytes.
    /// </summary>
    /// <returns></returns>
    public byte[] GetSelectedBytes()
    {
        byte[] bytes = GetData();
        // With no selection the whole contents are returned, not an empty array.
        if (hexBox.kwm() <= 0)
        {
            return bytes;
        }

        byte[] result = new byte[hexBox.kwm()];
        // Copies from the selection start; assumes start plus length lies inside the data.
        Array.Copy(bytes, hexBox.kwi(), result, 0, result.Length);
        return result;
    }

    /// <summary>
    /// Gets summary.
    /// </summary>
    public string GetStatusText()
    {
        string result = string.Format(LocalizedStrings.ayn(), hexBox.kwi());
        if (hexBox.kwm() > 0)
        {
            result += StringTable.epw(2071033446) + string.Format(LocalizedStrings.ayo(), hexBox.kwm());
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
        hexBox.ibs(byteIndex, System.Math.Max(0, System.Math.Min(length, byteProvider.Length - byteIndex)));
        // The caret is first moved to the selection end so the whole range scrolls into view, then
        // back to the start.
        hexBox.ibu(byteIndex + System.Math.Max(0, length - 1));
        hexBox.ibu(byteIndex);
        hexBox.Focus();
    }

    /// <summary>
    /// Select all.
    /// </summary>
    public void SelectAllBytes()
    {
        hexBox.ica();
    }

    public void CutSelection()
    {
        hexBox.ici();
    }

    public void CopySelection()
    {
        hexBox.icm();
    }

    public void PasteSelection()
    {
        hexBox.icj();
    }

    public void DeleteSelection()
    {
        hexBox.ick();
    }

    /// <summary>
    /// Gets if paste operation is in HexBox.
    /// </summary>
    /// <returns></returns>
    public bool CanPaste()
    {
        return hexBox.kvx();
    }

    public bool CanDeleteSelection()
    {
        // Deletion needs a selection and is refused while the caret is shown.
        return !hexBox.kwt() && hexBox.kwl();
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
        public void eib(object sender, EventArgs e)
        {
            Owner.resized?.Invoke(Owner, EventArgs.Empty);
        }

        /// <summary>
        /// The custom item is enabled only while bytes are selected.
        /// </summary>
        public void eib(object sender, System.ComponentModel.CancelEventArgs e)
        {
            CustomItem.Enabled = Owner.GetSelectionLength() > 0;
        }
    }
}
