/*
 * Records one text insertion into a TextBuffer so it can be reversed. Undo removes the inserted
 * span, and Redo inserts the same text again at the stored offset.
 */
using System;
using System.Collections.Generic;

public sealed class InsertTextAction : IHistory {
  private TextBuffer buffer;
  private int offset;
  private string text;

  public InsertTextAction(TextBuffer buffer, int offset, string text) {
    if (buffer == null) {
      throw new ArgumentNullException(StringTable.Get(2070975584));
    }

    // An offset equal to the buffer length is allowed, so text can be appended at the end.
    if (offset < 0 || offset > buffer.GetLength()) {
      throw new ArgumentOutOfRangeException(StringTable.Get(2070975595));
    }

    this.buffer = buffer;
    this.offset = offset;
    this.text = text;
  }

  public void Undo() {
    // History is switched off for the removal and switched back on afterwards. The re-enable runs
    // only if Remove returns normally.
    this.buffer.GetHistory().Enabled = false;
    this.buffer.Remove(this.offset, this.text.Length);
    this.buffer.GetHistory().Enabled = true;
  }

  public void Redo() {
    this.buffer.GetHistory().Enabled = false;
    this.buffer.Insert(this.offset, this.text);
    this.buffer.GetHistory().Enabled = true;
  }
}
