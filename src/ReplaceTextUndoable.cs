/*
 * Undo entry for a text replacement at one offset. It swaps old and new text while recording is
 * off, so it is never pushed again.
 */
using System;

public sealed class ReplaceTextUndoable : IHistory {
   private TextBuffer buffer;
   private int offset;
   private string newText;
   private string oldText;

   public ReplaceTextUndoable(TextBuffer buffer, int offset, string oldText, string newText) {
      if (buffer == null) {
         throw new ArgumentNullException(StringTable.LookupString(2070975902));
      }

      // Offset may equal the buffer length, which allows a replacement at the end.
      if (offset < 0 || offset > buffer.GetLength()) {
         throw new ArgumentOutOfRangeException(StringTable.LookupString(2070975873));
      }

      this.buffer = buffer;
      this.offset = offset;
      this.newText = newText;
      this.oldText = oldText;
   }

   public void Undo() {
      buffer.GetUndoStack().Enabled = false;
      // Replaces as many characters as newText has. Example: offset 5, old "cat", new "horse"
      // removes 5 characters and inserts "cat".
      buffer.ReplaceText(offset, newText.Length, oldText);
      buffer.GetUndoStack().Enabled = true;
   }

   public void Redo() {
      buffer.GetUndoStack().Enabled = false;
      buffer.ReplaceText(offset, oldText.Length, newText);
      buffer.GetUndoStack().Enabled = true;
   }
}
