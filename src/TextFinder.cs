/*
 * Runs find-next searches over text boxes, an editor document, a hex byte buffer, a grid, string
 * lists and tree views. Each public FindIn method shows FindDialog to fill the caller's
 * FormatOptions, unless a repeat is allowed and a pattern already exists. It then searches from
 * the control's current selection, moves the selection to the hit, and shows a not-found box on a
 * miss. Every text search ends in the string SearchInText, which matches plainly or by regex,
 * forward or backward. Byte buffers are matched raw, or decoded as code page 1252 and UTF-16 with
 * character offsets mapped back to bytes. The dialog writes its choices into the query in place,
 * so a kept query lets later calls search again without it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

public static partial class TextFinder
{
    /// <summary>
    /// Walks up the Parent chain from child, so the result is true when parent is child itself or
    /// any ancestor of it, and false for a null child.
    /// </summary>
    public static bool IsControlWithin(Control parent, Control child)
    {
        for (Control current = child; current != null; current = current.Parent)
            if (ReferenceEquals(current, parent))
                return true;
        return false;
    }

    public static void FindInTextBox(IWin32Window owner, TextBoxBase tbText, FormatOptions query, bool allowInitialEntry)
    {
        if (tbText == null || query == null)
            return;
        // The dialog is skipped only when the caller allows a direct repeat and a pattern is
        // already set; cancelling it ends the call with no not-found message. The other FindIn
        // methods follow the same steps.
        if (!allowInitialEntry || string.IsNullOrEmpty(query.Prefix))
            if (!ShowSearchDialog(owner, query, false))
                return;
        if (!SearchInTextBox(tbText, query))
            ShowNotFoundMessage(owner);
    }

    public static void FindInEditor(IWin32Window owner, DocumentHost tbText, FormatOptions query, bool allowInitialEntry)
    {
        if (tbText == null || query == null)
            return;
        if (!allowInitialEntry || string.IsNullOrEmpty(query.Prefix))
            if (!ShowSearchDialog(owner, query, false))
                return;
        if (!SearchInEditor(tbText, query))
            ShowNotFoundMessage(owner);
    }

    /// <summary>
    /// Passing true to the dialog is what adds the Search As group with the encoding and hex
    /// options for byte searches.
    /// </summary>
    public static void FindInBinaryBuffer(IWin32Window owner, HexEditorControl hexEditor, FormatOptions query, bool allowInitialEntry)
    {
        if (hexEditor == null || query == null)
            return;
        if (!allowInitialEntry || string.IsNullOrEmpty(query.Prefix))
            if (!ShowSearchDialog(owner, query, true))
                return;
        if (!SearchInHexEditor(hexEditor, query))
            ShowNotFoundMessage(owner);
    }

    public static void FindInGrid(IWin32Window owner, DataGridView dgvData, FormatOptions query, bool allowInitialEntry)
    {
        if (dgvData == null || query == null)
            return;
        if (!allowInitialEntry || string.IsNullOrEmpty(query.Prefix))
            if (!ShowSearchDialog(owner, query, false))
                return;
        if (!SearchDataGridViewTextBoxCells(dgvData, query))
            ShowNotFoundMessage(owner);
    }

    /// <summary>
    /// Here start is the current item, and oStart and oLength are the current match inside it,
    /// which only counts when isSelected is true; selectItem gets the item index, match start and
    /// match length.
    /// </summary>
    public static void FindInListWithCallback(IWin32Window owner, FormatOptions query, bool allowInitialEntry, IList<string> items, int start, int oStart, int oLength, bool isSelected, Action<int, int, int> selectItem)
    {
        if (items == null || query == null || selectItem == null)
            return;
        if (!allowInitialEntry || string.IsNullOrEmpty(query.Prefix))
            if (!ShowSearchDialog(owner, query, false))
                return;
        if (!SearchText(items, query, allowInitialEntry, start, oStart, oLength, isSelected, selectItem))
            ShowNotFoundMessage(owner);
    }

    /// <summary>
    /// Unlike the callback variant, only the item index reaches selectItem, and every candidate
    /// item is searched from end to end.
    /// </summary>
    public static void FindInListWrapped(IWin32Window owner, FormatOptions query, bool allowInitialEntry, IList<string> items, int start, Action<int> selectItem)
    {
        if (items == null || query == null || selectItem == null)
            return;
        if (!allowInitialEntry || string.IsNullOrEmpty(query.Prefix))
            if (!ShowSearchDialog(owner, query, false))
                return;
        if (!SearchText(items, query, allowInitialEntry, start, selectItem))
            ShowNotFoundMessage(owner);
    }

    /// <summary>
    /// Flattens the tree depth-first with each parent before its children, so the search order
    /// follows a fully expanded tree from top to bottom; a null selector searches node.Text, and
    /// null texts become empty strings.
    /// </summary>
    public static void FindInTreeWithTextSelector(IWin32Window owner, TreeView tvData, FormatOptions query, bool allowInitialEntry, Func<TreeNode, string> selector)
    {
        if (tvData == null || query == null)
            return;
        List<TreeNode> rNodes = new List<TreeNode>();
        ListTreeNodes(tvData.Nodes, rNodes);
        List<string> strings = new List<string>(rNodes.Count);
        foreach (TreeNode node in rNodes)
        {
            string temp = selector != null ? selector(node) : node.Text;
            strings.Add(temp ?? string.Empty);
        }
        // With no selected node, start is -1, which SearchText treats as invalid: it then starts
        // at the first node and checks all of them.
        int start = tvData.SelectedNode == null ? -1 : rNodes.IndexOf(tvData.SelectedNode);
        // The callback maps the found list index back to its node and selects it.
        FindInListWrapped(owner, query, allowInitialEntry, strings, start, item => tvData.SelectedNode = (item < 0) ? null : rNodes[item]);
    }

    public static void FindInTree(IWin32Window owner, TreeView tvData, FormatOptions query, bool allowInitialEntry)
    {
        FindInTreeWithTextSelector(owner, tvData, query, allowInitialEntry, null);
    }

    /// <summary>
    /// Rows and columns outside the grid return without effect; oLength and cursorOffset are passed
    /// on as the selection start and length inside the cell's editor.
    /// </summary>
    public static void SelectGridCell(DataGridView dgvData, int start, int oStart, int oLength, int cursorOffset)
    {
        if (dgvData == null || start < 0 || oStart < 0 || start >= dgvData.RowCount || oStart >= dgvData.ColumnCount)
            return;
        ActivateCell(dgvData, start, oStart, oLength, cursorOffset);
    }

    /// <summary>
    /// The query is only written when the dialog ends with OK, so a cancelled dialog leaves the
    /// previous options untouched; canSearchUnicode becomes the dialog's binary mode.
    /// </summary>
    static bool ShowSearchDialog(IWin32Window owner, FormatOptions query, bool canSearchUnicode)
    {
        using (FindDialog sear = new FindDialog(query, canSearchUnicode))
        {
            if (sear.ShowDialog(owner) != System.Windows.Forms.DialogResult.OK)
                return false;
            sear.Result(query);
            return true;
        }
    }

    static void ShowNotFoundMessage(IWin32Window owner)
    {
        MessageBox.Show(owner, LocalizedStrings.SearchNotFound(), LocalizedStrings.Find(), MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    /// <summary>
    /// Treats the grid as one row-major sequence of RowCount times ColumnCount cells and walks it
    /// from the current cell, forward or backward with SkipEmpty, wrapping around, until one cell's
    /// text contains a hit.
    /// </summary>
    static bool SearchDataGridViewTextBoxCells(DataGridView dgvData, FormatOptions query)
    {
        int height = dgvData.RowCount;
        int width = dgvData.ColumnCount;

        if (height == 0 || width == 0)
            return false;

        int currentRow = dgvData.CurrentCell == null ? 0 : dgvData.CurrentCell.RowIndex;
        int currentColumn = dgvData.CurrentCell == null ? 0 : dgvData.CurrentCell.ColumnIndex;

        int subStart = 0;
        int subLength = 0;
        // Without an editing selection, the current cell is searched whole: from its start
        // forward, or from int.MaxValue backward, which SearchInText clamps to the text end.
        int searchOffset = query.SkipEmpty ? int.MaxValue : 0;

        TextBoxBase editingTextBox = dgvData.EditingControl as TextBoxBase;
        if (editingTextBox != null && dgvData.IsCurrentCellInEditMode)
        {
            subStart = editingTextBox.SelectionStart;
            subLength = editingTextBox.SelectionLength;
            // With an edit selection, a forward search resumes after it and a backward one before
            // its start; e.g. start 4 and length 3 give offset 7 forward and 4 backward.
            searchOffset = subLength > 0 ? (query.SkipEmpty ? subStart : subStart + subLength) : subStart;
        }

        int count = height * width;
        int current = currentRow * width + currentColumn;
        int direction = query.SkipEmpty ? -1 : 1;
        for (int ctr = 0; ctr < count; ctr++)
        {
            // C# % keeps the sign, so adding count and taking % again folds negative steps back
            // into range; e.g. count 12, current 0, backward, ctr 1 gives ((-1 % 12) + 12) % 12 =
            // 11, the last cell.
            int index = (((current + ctr * direction) % count) + count) % count;
            int row = index / width;
            int column = index % width;
            // The new-row placeholder and check box cells hold no searchable text and are passed
            // over.
            if (dgvData.Rows[row].IsNewRow)
                continue;

            if (dgvData.Rows[row].Cells[column] is DataGridViewCheckBoxCell)
                continue;

            string candidate = GetSearchTextForCell(dgvData, row, column);
            // Only the first visited cell uses the selection-based offset; every later cell is
            // searched in full, starting from its end when going backward.
            int gotoOffset = ctr == 0 ? searchOffset : (query.SkipEmpty ? candidate.Length : 0);
            int resultStart;
            int resultLength;
            if (!SearchInText(candidate, query, gotoOffset, out resultStart, out resultLength))
                continue;

            // Rejects a hit that is exactly the text already selected in the current cell, so the
            // same match is not reported again.
            if (row == currentRow && column == currentColumn && resultStart == subStart && resultLength == subLength && subLength > 0)
                continue;

            ActivateCell(dgvData, row, column, resultStart, resultLength);
            return true;
        }

        return false;
    }

    /// <summary>
    /// The cell being edited is read from its editing control, so uncommitted typing is searched;
    /// other cells use their formatted display value.
    /// </summary>
    static string GetSearchTextForCell(DataGridView dgvData, int row, int column)
    {
        DataGridViewCell cell = dgvData.Rows[row].Cells[column];
        if (dgvData.IsCurrentCellInEditMode && ReferenceEquals(dgvData.CurrentCell, cell))
        {
            TextBoxBase editor = dgvData.EditingControl as TextBoxBase;
            if (editor != null)
                return editor.Text ?? string.Empty;
        }

        object formattedValue = cell.FormattedValue;
        return formattedValue == null ? string.Empty : Convert.ToString(formattedValue);
    }

    /// <summary>
    /// Makes the cell current; only a writable text box cell is put into edit mode with the hit
    /// selected, while other cells just get focus.
    /// </summary>
    static void ActivateCell(DataGridView dgvData, int row, int column, int selectionStart, int selectionLength)
    {
        DataGridViewCell cell = dgvData.Rows[row].Cells[column];
        dgvData.CurrentCell = cell;
        if (cell.ReadOnly || !(cell is DataGridViewTextBoxCell))
        {
            dgvData.Focus();
            return;
        }

        dgvData.Focus();
        // A cell already in edit mode is selected in as it is; BeginEdit can refuse it.
        if (!dgvData.IsCurrentCellInEditMode && !dgvData.BeginEdit(false))
            return;

        TextBoxBase editor = dgvData.EditingControl as TextBoxBase;
        if (editor == null)
            return;

        // Clamps the requested range to the editor's text so Select gets valid bounds; e.g. text
        // length 5, start 7, length 3 gives start 5, length 0.
        int start = Math.Max(0, Math.Min(selectionStart, editor.TextLength));
        int length = Math.Max(0, Math.Min(selectionLength, editor.TextLength - start));
        editor.Select(start, length);
        editor.ScrollToCaret();
        editor.Focus();
    }

    /// <summary>
    /// Searches items in a ring from start, forward or backward with SkipEmpty; the first item
    /// visited is searched from the selection offset and the rest in full, and the first hit is
    /// passed to selectItem with its position.
    /// </summary>
    static bool SearchText(IList<string> items, FormatOptions query, bool allowInitialEntry, int start, int oStart, int oLength, bool isSelected, Action<int, int, int> selectItem)
    {
        int count = items.Count;
        if (count == 0)
            return false;

        // An out-of-range start, including -1 for no current item, restarts at the first item.
        if (start < 0 || start >= count)
            start = 0;

        int searchOffset = query.SkipEmpty ? int.MaxValue : 0;
        if (isSelected)
            searchOffset = oLength > 0 ? (query.SkipEmpty ? oStart : oStart + oLength) : oStart;

        int direction = query.SkipEmpty ? -1 : 1;
        for (int pass = 0; pass < count; pass++)
        {
            int index = start + (pass * direction);
            index = ((index % count) + count) % count;
            // A repeat with no selection skips the start item, so the search moves on to the next
            // item instead of finding the same one.
            if (pass == 0 && allowInitialEntry && !isSelected)
                continue;
            if (pass > 0 && index == start && !isSelected)
                continue;

            string candidate = items[index] ?? string.Empty;
            int gotoOffset = pass == 0 ? searchOffset : (query.SkipEmpty ? candidate.Length : 0);
            int resultStart;
            int resultLength;
            if (!SearchInText(candidate, query, gotoOffset, out resultStart, out resultLength))
                continue;

            // A hit matching the given selection in the start item is not a new match and is
            // passed over.
            if (index == start && resultStart == oStart && resultLength == oLength && oLength > 0)
                continue;

            selectItem(index, resultStart, resultLength);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Item-level search: it reports only which item contains a hit, never where in it.
    /// </summary>
    static bool SearchText(IList<string> items, FormatOptions query, bool allowInitialEntry, int start, Action<int> selectItem)
    {
        int count = items.Count;
        if (count == 0)
            return false;

        bool startIsValid = start >= 0 && start < count;
        if (!startIsValid)
            start = 0;

        int direction = query.SkipEmpty ? -1 : 1;
        // On a repeat from a valid start, the start item itself is left out: the walk begins one
        // step past it and covers count - 1 items. E.g. count 4 and start 2 check 3, 0, 1 forward
        // and 1, 0, 3 backward; otherwise all count items are checked, beginning at start.
        int lastChecked = (allowInitialEntry && startIsValid) ? (start + direction) : start;
        int checkLimit = (allowInitialEntry && startIsValid) ? count - 1 : count;
        for (int pass = 0; pass < checkLimit; pass++)
        {
            int itemIndex = lastChecked + (pass * direction);
            itemIndex = ((itemIndex % count) + count) % count;
            string candidate = items[itemIndex] ?? string.Empty;
            int gotoOffset = query.SkipEmpty ? candidate.Length : 0;
            int resultStart;
            int resultLength;
            if (!SearchInText(candidate, query, gotoOffset, out resultStart, out resultLength))
                continue;

            selectItem(itemIndex);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Recursively appends nodes in pre-order, each node before its subtree.
    /// </summary>
    static void ListTreeNodes(TreeNodeCollection nodes, List<TreeNode> rNodes)
    {
        foreach (TreeNode node in nodes)
        {
            rNodes.Add(node);
            ListTreeNodes(node.Nodes, rNodes);
        }
    }

    /// <summary>
    /// Searches the whole text from just past the selection going forward, or from its start going
    /// backward, wrapping once, then selects and scrolls to the hit.
    /// </summary>
    static bool SearchInTextBox(TextBoxBase tbText, FormatOptions query)
    {
        string text = tbText.Text ?? string.Empty;
        int selectionStart = tbText.SelectionStart;
        int selectionLength = tbText.SelectionLength;
        int startOffset = selectionLength > 0 ? (query.SkipEmpty ? selectionStart : selectionStart + selectionLength) : selectionStart;
        int resultStart;
        int resultLength;

        if (!SearchInText(text, query, startOffset, selectionStart, selectionLength, out resultStart, out resultLength))
            return false;

        tbText.Select(resultStart, resultLength);
        tbText.ScrollToCaret();
        tbText.Focus();
        return true;
    }

    /// <summary>
    /// Searches from startOffset, then once more from the far end (0 forward, text end backward)
    /// unless the first try began there. A wrapped hit equal to the current selection counts as a
    /// miss, so the only occurrence is not reported as found again. E.g. text "ab ab", pattern
    /// "ab", selection 3..5 forward: the search from 5 misses, and the search from 0 finds 0, which
    /// differs from the selection, so the result is true.
    /// </summary>
    static bool SearchInText(string text, FormatOptions query, int startOffset, int selectionStart, int selectionLength, out int resultStart, out int resultLength)
    {
        if (SearchInText(text, query, startOffset, out resultStart, out resultLength))
            return true;

        int wrapOffset = query.SkipEmpty ? text.Length : 0;
        if (startOffset == wrapOffset || !SearchInText(text, query, wrapOffset, out resultStart, out resultLength))
            return false;

        return resultStart != selectionStart || resultLength != selectionLength;
    }

    /// <summary>
    /// Reads the document text and the session's selection, runs the shared wrap-around search,
    /// then converts the hit's offsets to positions to select it, moving the caret to its end.
    /// </summary>
    static bool SearchInEditor(DocumentHost tbText, FormatOptions query)
    {
        string text = tbText.GetDocument().GetText() ?? string.Empty;
        EditorSession session = tbText.GetSession();
        // The caret offset is clamped to the text length before it is used as a search start.
        int selectionOffset = Math.Min(session.GetCaret().GetOffset(), text.Length);
        int searchStartOffset = selectionOffset;
        int selectionLength = 0;
        if (session.GetSelection().HasSelection())
        {
            int startOffset = session.GetSelection().GetStartOffset();
            int endOffset = session.GetSelection().GetEndOffset();
            // Selection ends can come in either order, so the lower one is the start and their
            // distance is the length.
            searchStartOffset = Math.Min(startOffset, endOffset);
            selectionLength = Math.Abs(endOffset - startOffset);
        }

        // Without a selection, the caret offset is the start in both directions.
        int startOffsetForSearch = selectionLength > 0
            ? (query.SkipEmpty ? searchStartOffset : searchStartOffset + selectionLength)
            : selectionOffset;
        int resultStart;
        int resultLength;
        if (!SearchInText(text, query, startOffsetForSearch, searchStartOffset, selectionLength, out resultStart, out resultLength))
            return false;

        CellPosition start = tbText.GetDocument().OffsetToPosition(resultStart);
        CellPosition end = tbText.GetDocument().OffsetToPosition(resultStart + resultLength);
        session.GetSelection().SetSelection(start, end, false);
        session.GetCaret().SetPosition(end);
        session.ScrollToCaret();
        session.GetControl().Focus();
        return true;
    }

    /// <summary>
    /// Same steps as the text box search, but on the byte buffer with long offsets: try from the
    /// selection, then wrap once from the far end, and treat a wrapped hit equal to the selection
    /// as no hit; an empty buffer is never searched.
    /// </summary>
    static bool SearchInHexEditor(HexEditorControl hexEditor, FormatOptions query)
    {
        byte[] data = hexEditor.GetData() ?? new byte[0];
        if (data.Length == 0)
            return false;

        long selectionStart = hexEditor.GetSelectionStart();
        long selectionLength = hexEditor.GetSelectionLength();
        long startOffset = selectionLength > 0 ? (query.SkipEmpty ? selectionStart : selectionStart + selectionLength) : selectionStart;
        long resultStart;
        int resultLength;
        if (!SearchInText(data, query, startOffset, out resultStart, out resultLength))
        {
            long wrapOffset = query.SkipEmpty ? data.Length : 0;
            if (startOffset == wrapOffset || !SearchInText(data, query, wrapOffset, out resultStart, out resultLength))
                return false;
            if (resultStart == selectionStart && resultLength == selectionLength)
                return false;
        }

        hexEditor.SetSelection(resultStart, resultLength);
        return true;
    }

    /// <summary>
    /// Single-pass search with no wrap: finds the first hit at or after startOffset going forward,
    /// or the nearest hit before startOffset going backward (SkipEmpty). resultStart stays -1 on a
    /// miss, and empty text or an empty pattern always misses.
    /// </summary>
    static bool SearchInText(string text, FormatOptions query, int startOffset, out int resultStart, out int resultLength)
    {
        resultStart = -1;
        resultLength = 0;
        if (text.Length == 0 || string.IsNullOrEmpty(query.Prefix))
            return false;

        // Offsets past either end are clamped, so int.MaxValue simply means the end of the text.
        startOffset = Math.Max(0, Math.Min(startOffset, text.Length));
        // Overwrite, which the dialog sets from Match Case, selects ordinal case-sensitive
        // comparison; otherwise case is ignored ordinally.
        StringComparison comparison = query.Overwrite ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

        // ReadOnly is set from the regular-expression box; without it, the pattern is matched
        // literally.
        if (!query.ReadOnly)
        {
            int index;
            if (query.SkipEmpty)
            {
                if (startOffset == 0)
                    return false;
                // LastIndexOf from startOffset - 1 only accepts a match that ends before
                // startOffset; e.g. "abab" with "ab" finds 2 at offset 4 and 0 at offset 2. At
                // offset 0 nothing lies before it, hence the early false.
                index = text.LastIndexOf(query.Prefix, Math.Min(startOffset - 1, text.Length - 1), comparison);
            }
            else
                index = text.IndexOf(query.Prefix, startOffset, comparison);

            if (index < 0)
                return false;

            resultStart = index;
            resultLength = query.Prefix.Length;
            return true;
        }

        // Regex mode: CultureInvariant always, IgnoreCase unless Match Case is set, and
        // RightToLeft when searching backward.
        RegexOptions options = RegexOptions.CultureInvariant;
        if (!query.Overwrite)
            options |= RegexOptions.IgnoreCase;
        if (query.SkipEmpty)
            options |= RegexOptions.RightToLeft;

        Regex reg;
        try
        {
            // An invalid pattern counts as no match rather than an error; matching gives up after
            // two seconds through the timeout, which is also reported as no match.
            reg = new Regex(query.Prefix, options, TimeSpan.FromSeconds(2));
        }
        catch (ArgumentException)
        {
            return false;
        }

        try
        {
            int position = startOffset;
            if (query.SkipEmpty)
            {
                // RightToLeft matching from position yields hits ending at or before it; empty
                // hits are skipped by stepping to one before the match, and the loop stops if that
                // step does not move left.
                while (position > 0)
                {
                    Match match = reg.Match(text, position);
                    if (!match.Success)
                        return false;
                    if (match.Length > 0 && match.Index < startOffset)
                    {
                        resultStart = match.Index;
                        resultLength = match.Length;
                        return true;
                    }
                    int next = match.Index - 1;
                    if (next < 0 || next >= position)
                        return false;
                    position = next;
                }
                return false;
            }

            // Forward, a zero-length hit such as "a*" can give is stepped over one character at a
            // time; e.g. "a*" on "bba" from 0 yields empty matches at 0 and 1, then "a" at 2,
            // returning start 2, length 1.
            while (position <= text.Length)
            {
                Match match = reg.Match(text, position);
                if (!match.Success)
                    return false;
                if (match.Length > 0)
                {
                    resultStart = match.Index;
                    resultLength = match.Length;
                    return true;
                }
                int next = match.Index + 1;
                if (next <= position || next > text.Length)
                    return false;
                position = next;
            }
        }
        catch (RegexMatchTimeoutException)
        {
            return false;
        }

        return false;
    }

    /// <summary>
    /// Byte search with no wrap. Hex mode or a plain case-sensitive pattern compares exact bytes,
    /// while case-insensitive or regex searches decode the buffer first; either way, the nearest
    /// hit in the search direction wins across the encodings tried.
    /// </summary>
    static bool SearchInText(byte[] data, FormatOptions query, long startOffset, out long resultStart, out int resultLength)
    {
        resultStart = -1;
        resultLength = 0;
        startOffset = Math.Max(0, Math.Min(startOffset, data.Length));

        if (query.Verbose || (!query.ReadOnly && query.Overwrite))
        {
            long intermediateResult = -1;
            int intermediateResultLength = 0;
            // The hex text is parsed into one byte pattern; otherwise the pattern is encoded once
            // per chosen encoding, code page 1252 for Enabled and UTF-16 little-endian for
            // Visible.
            List<byte[]> searchForList = new List<byte[]>();
            if (query.Verbose)
                searchForList.Add(BytesInputDialog.ParseHexBytes(query.Prefix));
            else
            {
                if (query.Enabled)
                    searchForList.Add(Encoding.GetEncoding(1252).GetBytes(query.Prefix));
                if (query.Visible)
                    searchForList.Add(Encoding.Unicode.GetBytes(query.Prefix));
            }

            foreach (byte[] searchFor in searchForList)
            {
                // Empty patterns are passed over.
                if (searchFor == null || searchFor.Length == 0)
                    continue;

                int searchResult = query.SkipEmpty ? LastIndexOf(data, searchFor, (int)startOffset) : IndexOf(data, searchFor, (int)startOffset);
                if (searchResult < 0)
                    continue;

                // Keeps the nearest hit: the lowest start forward, the highest backward; e.g.
                // forward from 10, with a 1252 hit at 40 and a UTF-16 hit at 25, gives 25 with the
                // UTF-16 length.
                if (intermediateResult < 0 || (query.SkipEmpty ? searchResult > intermediateResult : searchResult < intermediateResult))
                {
                    intermediateResult = searchResult;
                    intermediateResultLength = searchFor.Length;
                }
            }

            if (intermediateResult < 0)
                return false;

            resultStart = intermediateResult;
            resultLength = intermediateResultLength;
            return true;
        }
        else
        {
            long lastResult = -1;
            int lastResultLength = 0;

            if (query.Enabled)
                SearchInText(data, Encoding.GetEncoding(1252), 0, query, startOffset, ref lastResult, ref lastResultLength);

            // UTF-16 text is decoded from byte 0 and again from byte 1, so strings that start on
            // odd offsets are found too.
            if (query.Visible)
            {
                SearchInText(data, Encoding.Unicode, 0, query, startOffset, ref lastResult, ref lastResultLength);
                SearchInText(data, Encoding.Unicode, 1, query, startOffset, ref lastResult, ref lastResultLength);
            }

            if (lastResult < 0)
                return false;

            resultStart = lastResult;
            resultLength = lastResultLength;
            return true;
        }
    }

    /// <summary>
    /// Runs one decoded search and merges its hit into lastResult and lastResultLength by the same
    /// nearest-hit rule, leaving them alone on a miss.
    /// </summary>
    static void SearchInText(byte[] data, Encoding encoding, int byteOffset, FormatOptions query, long startOffset, ref long lastResult, ref int lastResultLength)
    {
        long thisResult;
        int thisResultLength;
        if (!TrySearchInText(data, encoding, byteOffset, query, startOffset, out thisResult, out thisResultLength))
            return;

        if (lastResult < 0 || (query.SkipEmpty ? thisResult > lastResult : thisResult < lastResult))
        {
            lastResult = thisResult;
            lastResultLength = thisResultLength;
        }
    }

    /// <summary>
    /// Decodes the buffer from byteOffset with the encoding, runs the string search from the
    /// character matching startOffset, then converts the hit back to byte offsets in the whole
    /// buffer.
    /// </summary>
    static bool TrySearchInText(byte[] data, Encoding encoding, int byteOffset, FormatOptions query, long startOffset, out long resultStart, out int resultLength)
    {
        resultStart = -1;
        resultLength = 0;
        if (byteOffset >= data.Length)
            return false;

        int trueLength = data.Length - byteOffset;
        bool isUnicode = encoding.CodePage == Encoding.Unicode.CodePage;
        // UTF-16 needs an even byte count, so an odd trailing byte is dropped; e.g. 10 bytes read
        // from offset 1 leave 9, trimmed to 8.
        if (isUnicode)
            trueLength = trueLength - trueLength % 2;
        if (trueLength <= 0)
            return false;
        byte[] trueData = data;
        // A copy is made only when the view differs from the whole buffer.
        if (byteOffset != 0 || trueLength != data.Length)
        {
            trueData = new byte[trueLength];
            Buffer.BlockCopy(data, byteOffset, trueData, 0, trueLength);
        }

        int valueEnd;
        // startOffset is translated into the view: backward needs bytes before it inside the view,
        // and forward needs it to lie before the view's end.
        if (query.SkipEmpty)
        {
            if (startOffset <= byteOffset)
                return false;
            valueEnd = (int)Math.Min(trueLength, startOffset - byteOffset);
        }
        else
        {
            if (startOffset >= byteOffset + trueLength)
                return false;
            valueEnd = (int)Math.Max(0, startOffset - byteOffset);
        }
        // An odd UTF-16 offset is rounded to a character boundary, up going forward and down going
        // backward; e.g. byteOffset 1 and startOffset 6 give 5, rounded to 6 forward or 4
        // backward.
        if (isUnicode && valueEnd % 2 != 0)
            valueEnd += query.SkipEmpty ? -1 : 1;
        if (valueEnd < 0 || valueEnd > trueLength)
            return false;

        string valueData = encoding.GetString(trueData);
        // GetCharCount turns the byte offset into a character index: half of it for UTF-16, the
        // same value for 1252.
        int startCharacterIndex = valueEnd == 0 ? 0 : encoding.GetCharCount(trueData, 0, valueEnd);
        int resultStartCharacterIndex;
        int resultLengthCharacters;
        if (!SearchInText(valueData, query, startCharacterIndex, out resultStartCharacterIndex, out resultLengthCharacters))
            return false;

        // Character positions are mapped back to bytes by re-encoding the text before the hit and
        // inside it.
        int trueResultStart = encoding.GetByteCount(valueData.Substring(0, resultStartCharacterIndex));
        int trueResultLength = encoding.GetByteCount(valueData.Substring(resultStartCharacterIndex, resultLengthCharacters));

        long resultStartInFile = byteOffset + trueResultStart;
        // A hit is kept only if, in whole-buffer bytes, it starts at or after startOffset going
        // forward, or before it going backward.
        if (query.SkipEmpty ? resultStartInFile >= startOffset : resultStartInFile < startOffset)
            return false;

        resultStart = resultStartInFile; resultLength = trueResultLength;
        return true;
    }

    /// <summary>
    /// Plain scan for the first full match at or after startIndex; an empty or longer pattern never
    /// matches, and the start is clamped into the buffer.
    /// </summary>
    static int IndexOf(byte[] data, byte[] value, int startIndex)
    {
        if (value.Length == 0 || value.Length > data.Length)
            return -1;

        int maxStart = data.Length - value.Length;
        int actualStart = Math.Max(0, Math.Min(startIndex, data.Length));
        for (int ctr = actualStart; ctr <= maxStart; ctr++)
            if (OccursAt(data, ctr, value))
                return ctr;
        return -1;
    }

    static int LastIndexOf(byte[] data, byte[] value, int startIndex)
    {
        if (value.Length == 0 || value.Length > data.Length)
            return -1;

        // The first candidate leaves room for the pattern to end by startIndex, so hits end at or
        // before it; e.g. length 10, a 3-byte pattern and startIndex 6 try 3 down to 0.
        for (int ctr = Math.Min(startIndex, data.Length) - value.Length; ctr >= 0; ctr--)
            if (OccursAt(data, ctr, value))
                return ctr;
        return -1;
    }

    /// <summary>
    /// Compares value byte by byte at start; callers only pass starts that leave room for all of
    /// value.
    /// </summary>
    static bool OccursAt(byte[] data, int start, byte[] value)
    {
        for (int ctr = 0; ctr < value.Length; ctr++)
            if (data[start + ctr] != value[ctr])
                return false;

        return true;
    }

    private sealed partial class FindDialog : DialogFormBase
    {
        /// <summary>
        /// True for byte buffers: it adds the Search As group and lets the hex option reach the
        /// query.
        /// </summary>
        private bool isBinary;
        private TextBox tbSearchFor = new TextBox();
        private RadioButton rbForward = new RadioButton() { Text = LocalizedStrings.Forward(), AutoSize = true, Checked = true };
        private RadioButton rbBackward = new RadioButton() { Text = LocalizedStrings.Backward(), AutoSize = true };
        private CheckBox cbMatchCase = new CheckBox() { Text = LocalizedStrings.MatchCase(), AutoSize = true };
        private CheckBox cbRegex = new CheckBox() { Text = LocalizedStrings.UseRegularExpressions(), AutoSize = true };
        private CheckBox cbAscii = new CheckBox() { Text = LocalizedStrings.Ascii(), AutoSize = true, Checked = true };
        private CheckBox cbUnicode = new CheckBox() { Text = LocalizedStrings.Unicode(), AutoSize = true, Checked = true };
        private CheckBox cbHex = new CheckBox() { Text = LocalizedStrings.Hex(), AutoSize = true };

        /// <summary>
        /// Loads every control from the query using the same field mapping that Result writes back,
        /// then lays out the rows; only the binary dialog gets the encoding group and its hex
        /// handler.
        /// </summary>
        public FindDialog(FormatOptions query, bool isBinary) : base(LocalizedStrings.Find())
        {
            this.isBinary = isBinary;
            OkButton.Text = LocalizedStrings.FindNext();
            this.SetLabelColumnWidth(460);
            tbSearchFor.Text = query.Prefix ?? string.Empty;
            rbBackward.Checked = query.SkipEmpty;
            rbForward.Checked = !query.SkipEmpty;
            cbMatchCase.Checked = query.Overwrite;
            cbRegex.Checked = query.ReadOnly;
            cbAscii.Checked = query.Enabled;
            cbUnicode.Text = LocalizedStrings.UnicodeUtf16();
            cbUnicode.Checked = query.Visible;
            cbHex.Text = LocalizedStrings.HexBytes();
            cbHex.Checked = query.Verbose;
            AddRow(null, new Label() { Text = LocalizedStrings.FindWhat(), AutoSize = true, Margin = new Padding(0, 0, 0, 4) });
            AddRow(null, tbSearchFor);
            AddRow(null, CreateTwoColumnRow(
                CreateGroupBox(LocalizedStrings.Direction(), false, new Control[] { rbForward, rbBackward }),
                CreateGroupBox(LocalizedStrings.Options(), false, new Control[] { cbMatchCase, cbRegex })));
            if (isBinary)
            {
                AddRow(null, CreateGroupBox(LocalizedStrings.SearchAs(), true, new Control[] { cbAscii, cbUnicode, cbHex }));
                cbHex.CheckedChanged += HexCheckedChanged;
                // Run once here so the enabled states match the hex box as loaded from the query.
                UpdateBinaryOptions();
            }
            OkButton.Click += OkButtonClick;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Selecting the whole pattern lets typing replace the previous search text.
            tbSearchFor.SelectAll();
            tbSearchFor.Focus();
        }

        /// <summary>
        /// Copies the chosen options back into the query, in the fields the constructor read.
        /// </summary>
        public void Result(FormatOptions query)
        {
            query.Prefix = tbSearchFor.Text;
            query.SkipEmpty = rbBackward.Checked;
            query.Overwrite = cbMatchCase.Checked;
            query.ReadOnly = cbRegex.Checked;
            query.Enabled = cbAscii.Checked;
            query.Visible = cbUnicode.Checked;
            // The hex box is loaded even in a text dialog, where it is not shown, so isBinary
            // keeps its setting out of the query there.
            query.Verbose = isBinary && cbHex.Checked;
        }

        private void HexCheckedChanged(object sender, EventArgs e)
        {
            UpdateBinaryOptions();
        }

        /// <summary>
        /// A hex pattern is matched byte for byte, so the text options do not apply to it.
        /// </summary>
        private void UpdateBinaryOptions()
        {
            bool text = !cbHex.Checked;
            cbAscii.Enabled = text;
            cbUnicode.Enabled = text;
            cbMatchCase.Enabled = text;
            cbRegex.Enabled = text;
        }

        /// <summary>
        /// Keeps the dialog open while there is nothing to search for: an empty pattern, a hex
        /// pattern without a byte, or a binary text search with no encoding chosen.
        /// </summary>
        private void OkButtonClick(object sender, EventArgs e)
        {
            bool empty = tbSearchFor.Text.Length == 0;
            if (isBinary && cbHex.Checked)
            {
                empty = BytesInputDialog.ParseHexBytes(tbSearchFor.Text).Length == 0;
            }
            else if (isBinary && !cbAscii.Checked && !cbUnicode.Checked)
            {
                empty = true;
            }
            // None keeps the form open so the input can be corrected; OK closes it, after which
            // ShowSearchDialog copies the options.
            DialogResult = empty ? DialogResult.None : DialogResult.OK;
        }
    }
}
