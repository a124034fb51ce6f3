/*
 * Drives the hex editor control and its byte buffer without a window, feeding keystrokes straight
 * into the surface's protected key handlers. It then checks the resulting bytes, caret, change
 * flag and undo history through the control. Most tests load data, get the surface from the
 * control, place the selection, then type or press keys. The last test works on the buffer alone.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

public class HexEditorTests
{
    private static void Press(Control control, Keys key)
    {
        // Calls the protected OnKeyDown through reflection, so the key reaches the surface's
        // handling with no message loop or focus.
        typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyEventArgs(key) });
    }

    private static void Type(Control control, string text)
    {
        // Looked up once and invoked for each character, so a string of hex digits arrives as
        // separate key presses.
        MethodInfo onKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
        foreach (char c in text)
        {
            onKeyPress.Invoke(control, new object[] { new KeyPressEventArgs(c) });
        }
    }

    [Fact]
    public void TypingOverAByteChangesItAndUndoRestoresIt()
    {
        using (HexEditorControl editor = new HexEditorControl())
        {
            byte[] original = { 0x10, 0x20, 0x30 };
            editor.LoadData(original, original);
            HexEditorSurface surface = editor.GetEditor();
            // Puts the caret at offset 1 with nothing selected, so typing overwrites the second
            // byte.
            editor.SetSelection(1, 0);

            Type(surface, "ab");

            Assert.Equal(new byte[] { 0x10, 0xAB, 0x30 }, editor.GetData());
            Assert.True(editor.HasChanges());
            // Two hex digits fill one byte, after which the caret has moved on to the next offset.
            Assert.Equal(2, surface.GetSelectionStart());
            // Both digits went into one undo step.
            editor.Undo();
            Assert.Equal(original, editor.GetData());
            // Undoing brings the bytes back to what was loaded, so the control no longer reports
            // changes.
            Assert.False(editor.HasChanges());
            editor.Redo();
            Assert.Equal(0xAB, editor.GetData()[1]);
        }
    }

    [Fact]
    public void InsertModeAddsBytesAndBackspaceRemovesThem()
    {
        using (HexEditorControl editor = new HexEditorControl())
        {
            editor.LoadData(new byte[] { 1, 2 }, null);
            HexEditorSurface surface = editor.GetEditor();
            // Insert switches to insert mode, so the typed byte goes in front of the existing ones
            // instead of replacing the first.
            Press(surface, Keys.Insert);

            Type(surface, "ff");
            Assert.Equal(new byte[] { 0xFF, 1, 2 }, editor.GetData());

            // Backspace removes the inserted byte before the caret, and that removal is itself
            // undoable.
            Press(surface, Keys.Back);
            Assert.Equal(new byte[] { 1, 2 }, editor.GetData());
            editor.Undo();
            Assert.Equal(new byte[] { 0xFF, 1, 2 }, editor.GetData());
        }
    }

    [Fact]
    public void TypingAtTheEndAppendsAndCharacterColumnWritesWholeBytes()
    {
        using (HexEditorControl editor = new HexEditorControl())
        {
            editor.LoadData(new byte[] { 0 }, null);
            HexEditorSurface surface = editor.GetEditor();
            // End puts the caret after the last byte, where typing appends a new byte.
            Press(surface, Keys.End);
            Type(surface, "7");
            // A single digit sets only the new byte's high nibble, so 7 gives 0x70 and the low
            // nibble stays zero.
            Assert.Equal(new byte[] { 0, 0x70 }, editor.GetData());

            editor.SetSelection(0, 0);
            // Tab moves input to the character column, where one typed character writes its whole
            // code as a byte: 'A' becomes 0x41.
            Press(surface, Keys.Tab);
            Type(surface, "A");
            Assert.Equal(new byte[] { (byte)'A', 0x70 }, editor.GetData());
        }
    }

    [Fact]
    public void ReadOnlyViewIgnoresTypingAndDeleting()
    {
        using (HexEditorControl editor = new HexEditorControl())
        {
            editor.LoadData(new byte[] { 5, 6 }, null);
            editor.SetReadOnly(true);
            HexEditorSurface surface = editor.GetEditor();
            Type(surface, "12");
            Press(surface, Keys.Delete);
            Assert.Equal(new byte[] { 5, 6 }, editor.GetData());
        }
    }

    [Fact]
    public void SelectionIsClampedToTheData()
    {
        using (HexEditorControl editor = new HexEditorControl())
        {
            editor.LoadData(new byte[10], null);
            // Start 12 is past the last index of ten bytes, so it becomes 9; length 5 is then cut
            // to the one byte left, 10 - 9.
            editor.SetSelection(12, 5);
            Assert.Equal(9, editor.GetSelectionStart());
            Assert.Equal(1, editor.GetSelectionLength());
            Assert.Equal(new byte[1], editor.GetSelectedBytes());
        }
    }

    [Fact]
    public void CommitMakesTheBytesTheBaselineAndDropsHistory()
    {
        UndoableByteBuffer buffer = new UndoableByteBuffer(new byte[] { 1, 2, 3 }, new byte[] { 1, 2, 3 });
        // Afterwards only the last byte remains, so two bytes from offset 0 are gone.
        buffer.WriteInt64(0, 2);
        Assert.Equal(new byte[] { 3 }, buffer.ToArray3());
        buffer.Undo();
        Assert.Equal(new byte[] { 1, 2, 3 }, buffer.ToArray3());
        // Once the change is undone, offset 0 no longer reports true.
        Assert.False(buffer.IsValidOffset(0));

        buffer.WriteByte(2, 9);
        Assert.True(buffer.IsValidOffset(2));
        // Commit clears the undo history and the modified flag, yet offset 2 still reports true
        // afterwards.
        buffer.Commit(new byte[] { 1, 2, 3 });
        Assert.False(buffer.CanUndo());
        Assert.False(buffer.IsModified());
        Assert.True(buffer.IsValidOffset(2));
    }
}
