using System;
using TextEditorPlus.Actions;

/// <summary>
/// Prepends a line prefix to each line in the selection, or removes it when
/// every line already begins with it.
/// </summary>
public sealed class TrimLinePrefixAction : EditAction
{
    private int m_iSelectionStart;
    private int m_iSelectionEnd;

    public TrimLinePrefixAction()
    {
    }

    /// <summary>
    /// Removes the prefix from each line in the range that begins with it after trimming.
    /// </summary>
    /// <param name="iLineStart">The first line to modify.</param>
    /// <param name="iLineEnd">The last line to modify.</param>
    private void RemovePrefix(TextBuffer owner, string prefix, Selection selection, int iLineStart, int iLineEnd)
    {
        m_iSelectionStart = iLineStart;
        m_iSelectionEnd = iLineEnd;
        // Lines go from last to first so that changing a later line does not shift the offsets of
        // the earlier lines still to be handled.
        for (int i = iLineEnd; i >= iLineStart; --i)
        {
            TextBlock line = owner.GetLine(i);
            if (selection != null && i == iLineEnd && line.GetOffset() == selection.GetStartIndex() + selection.GetLength())
            {
                // the last line starts right after the selection, so it is left alone
                m_iSelectionEnd--;
                continue;
            }
            // The test trims leading whitespace, but removal uses the first occurrence in the
            // untrimmed line. For example, "  //x" with prefix "//" loses the two characters at
            // index 2.
            string sLine = owner.GetText(line.GetOffset(), line.GetTextLength());
            if (sLine.Trim().StartsWith(prefix))
            {
                owner.Remove(line.GetOffset() + sLine.IndexOf(prefix), prefix.Length);
            }
        }
    }

    /// <summary>
    /// Inserts the prefix at the start of each line in the range.
    /// </summary>
    /// <param name="iLineStart">The first line to modify.</param>
    /// <param name="iLineEnd">The last line to modify.</param>
    private void AddPrefix(TextBuffer owner, string prefix, Selection selection, int iLineStart, int iLineEnd)
    {
        m_iSelectionStart = iLineStart;
        m_iSelectionEnd = iLineEnd;
        for (int i = iLineEnd; i >= iLineStart; --i)
        {
            TextBlock line = owner.GetLine(i);

            if (selection != null && i == iLineEnd && line.GetOffset() == selection.GetStartIndex() + selection.GetLength())
            {
                // the last line starts right after the selection, so it is left alone
                m_iSelectionEnd--;
                continue;
            }

            owner.GetText(line.GetOffset(), line.GetTextLength());
            // The prefix goes at column 0, before any indentation.
            owner.Insert(line.GetOffset(), prefix);
        }
    }

    /// <summary>
    /// True if some line within the range does not begin with the prefix.
    /// </summary>
    /// <param name="iLineStart">The first line to check.</param>
    /// <param name="iLineEnd">The last line to check.</param>
    /// <returns>whether a line in the range lacks the prefix</returns>
    private bool HasLineWithoutPrefix(TextBuffer owner, string prefix, Selection selection, int iLineStart, int iLineEnd)
    {
        for (int i = iLineEnd; i >= iLineStart; --i)
        {
            TextBlock line = owner.GetLine(i);
            // Same exclusion as in AddPrefix and RemovePrefix, so the check and the edit cover the
            // same lines.
            if (selection != null && i == iLineEnd && line.GetOffset() == selection.GetStartIndex() + selection.GetLength())
            {
                m_iSelectionEnd--;
                continue;
            }
            if (!owner.GetText(line.GetOffset(), line.GetTextLength()).Trim().StartsWith(prefix))
            {
                return true;
            }
        }
        return false;
    }

    public override void Execute(EditorContext controller)
    {
        if (controller.IsReadOnly())
        {
            return;
        }
        string prefix = null;
        // The prefix comes from the highlighter attributes. With none, the action does nothing.
        if (controller.GetDocument().GetHighlighter().GetAttributes().ContainsKey(StringTable.epw(2070970595)))
        {
            prefix = controller.GetDocument().GetHighlighter().GetAttributes()[StringTable.epw(2070970595)].ToString();
        }
        if (prefix == null || prefix.Length == 0)
        {
            return;
        }
        // All line edits form one undo step. The early returns above come before the batch begins,
        // so no batch is left open.
        controller.GetDocument().GetUndoStack().BeginBatch();

        if (controller.GetSelection().HasSelection())
        {
            bool bAddPrefix = true;
            // The action toggles: the prefix is added when any line lacks it, and removed only
            // when every line has it.
            if (!HasLineWithoutPrefix(controller.GetDocument(), prefix, controller.GetSelection(), controller.GetSelection().GetStart().Row, controller.GetSelection().GetEnd().Row))
            {
                bAddPrefix = false;
            }
            controller.BeginUpdate();
            if (bAddPrefix)
            {
                AddPrefix(controller.GetDocument(), prefix, controller.GetSelection(), controller.GetSelection().GetStart().Row, controller.GetSelection().GetEnd().Row);
            }
            else
            {
                RemovePrefix(controller.GetDocument(), prefix, controller.GetSelection(), controller.GetSelection().GetStart().Row, controller.GetSelection().GetEnd().Row);
            }
            // Pending updates are replaced by one request covering the changed lines.
            controller.GetDocument().GetUpdateQueue().Clear();
            controller.GetDocument().RequestUpdate(new EditRequest(RangeKind.LinesBetween, m_iSelectionStart, m_iSelectionEnd));
            controller.EndUpdate();
            controller.GetDocument().CommitUpdate();
            controller.SetExtending(false);
        }
        else
        {
            controller.BeginUpdate();
            int caretLine = controller.GetCaret().GetLine();
            // Without a selection, only the caret line is toggled.
            if (HasLineWithoutPrefix(controller.GetDocument(), prefix, null, caretLine, caretLine))
            {
                AddPrefix(controller.GetDocument(), prefix, null, caretLine, caretLine);
            }
            else
            {
                RemovePrefix(controller.GetDocument(), prefix, null, caretLine, caretLine);
            }
            controller.GetDocument().GetUpdateQueue().Clear();
            controller.GetDocument().RequestUpdate(new EditRequest(RangeKind.SingleLine, caretLine));
            controller.EndUpdate();
        }
        controller.GetDocument().GetUndoStack().EndBatch();
    }
}
