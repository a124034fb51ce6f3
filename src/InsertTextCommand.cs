/*
 * Undo record for a removal. Undoing puts the saved text back at its offset, and redoing removes
 * the same number of characters there. Both switch the buffer's undo stack off around the edit, so
 * replaying history does not record a new entry.
 */
using System;

/// <summary>
/// History entry that puts text back at an offset on undo and removes it again on redo.
/// </summary>
public sealed class InsertTextCommand : IHistory
{
    private TextBuffer m_oBuffer;
    private int m_oOffset;
    private string m_oToInsert;

    public InsertTextCommand(TextBuffer oBuffer, int offset, string toInsert)
    {
        if (oBuffer == null)
        {
            throw new ArgumentNullException(StringTable.epw(2070975562));
        }
        // The offset may equal the buffer length, which means insertion at the very end.
        if (offset < 0 || offset > oBuffer.GetLength())
        {
            throw new ArgumentOutOfRangeException(StringTable.epw(2070975613));
        }
        m_oBuffer = oBuffer;
        m_oOffset = offset;
        m_oToInsert = toInsert;
    }

    public void Undo()
    {
        m_oBuffer.GetUndoStack().Enabled = false;
        m_oBuffer.Insert(m_oOffset, m_oToInsert);
        m_oBuffer.GetUndoStack().Enabled = true;
    }

    public void Redo()
    {
        m_oBuffer.GetUndoStack().Enabled = false;
        m_oBuffer.Remove(m_oOffset, m_oToInsert.Length);
        m_oBuffer.GetUndoStack().Enabled = true;
    }
}
