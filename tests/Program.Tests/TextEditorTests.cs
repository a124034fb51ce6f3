/*
 * Exercises the text editor hosted in DocumentHost by driving it through mapped keys, mouse
 * events, editing actions, find, bracket matching and the resource text panel, then checking
 * document text, caret and selection. Most tests build a fresh host with Open so that the caret
 * starts at the document start. CellPosition is used as (column, line) throughout. Clipboard work
 * runs on an STA thread through RunSta.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class TextEditorTests
{
    private static DocumentHost Open(string text)
    {
        DocumentHost host = new DocumentHost();
        host.GetDocument().SetTextContent(text);
        host.GetTextArea().GetCaret().SetPosition(new CellPosition(0, 0));
        return host;
    }

    /// <summary>
    /// The clipboard needs a single-threaded apartment.
    /// </summary>
    private static void RunSta(Action body)
    {
        // An exception thrown on the worker thread would not reach the test thread, so it is
        // captured here and rethrown after Join.
        Exception failure = null;
        Thread thread = new Thread(() =>
        {
            try { body(); }
            catch (Exception ex) { failure = ex; }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        if (failure != null)
        {
            // Wraps the failure so the test fails on the calling thread while keeping the original
            // exception as the inner exception.
            throw new Exception(failure.Message, failure);
        }
    }

    [Fact]
    public void KeyPressRunsTheMappedAction()
    {
        DocumentHost host = Open("abc\ndef");
        EditorContext editor = host.GetTextArea();

        Assert.True(editor.ExecuteKey(Keys.End));
        Assert.Equal(3, editor.GetCaret().GetColumn());
        // The caret is at column 3 after End, so Back removes the 'c' before it.
        Assert.True(editor.ExecuteKey(Keys.Back));
        Assert.Equal("ab\ndef", host.GetDocument().GetTextContent());
        Assert.True(editor.ExecuteKey(Keys.Down));
        Assert.Equal(1, editor.GetCaret().GetLine());
        // Ctrl+Back deletes the word up to the line start and keeps the line break.
        Assert.True(editor.ExecuteKey(Keys.Back | Keys.Control));
        Assert.Equal("ab\n", host.GetDocument().GetTextContent());
        // ExecuteKey returns false for a key combination that has no mapped action.
        Assert.False(editor.ExecuteKey(Keys.F12 | Keys.Alt));
    }

    [Fact]
    public void ClickThatTheLineNumberMarginPassesOnIsAClickInTheText()
    {
        DocumentHost host = Open("abc\ndef\nghi");
        EditorContext editor = host.GetTextArea();
        using (Form form = new Form())
        {
            host.Dock = DockStyle.Fill;
            form.Controls.Add(host);
            form.Show();
            // What the margin does with a Shift+click made with a selection: the point is in the
            // margin, on the second line.
            editor.RaiseMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 1, editor.GetTextArea().Y + editor.GetLineHeight() * 3 / 2, 0));
            Assert.Equal(new CellPosition(0, 1), editor.GetCaret().GetPosition());
            Assert.False(editor.GetSelection().HasSelection());

            // A click on the margin selects the second line; Shift+Up extends that line selection
            // to the first line.
            typeof(Control).GetMethod("OnMouseDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(editor, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 1, editor.GetTextArea().Y + editor.GetLineHeight() * 3 / 2, 0) });
            Assert.Equal("def\n", editor.GetSelection().GetSelectedText());
            editor.ExecuteKey(Keys.Up | Keys.Shift);
            editor.ExecuteKey(Keys.Up | Keys.Shift);
            Assert.Equal("abc\ndef\n", editor.GetSelection().GetSelectedText());
        }
    }

    [Fact]
    public void ShiftMovesExtendTheSelectionAndPlainMovesDropIt()
    {
        DocumentHost host = Open("hello world");
        EditorContext editor = host.GetTextArea();

        // Each Shift+Right extends from the anchor at column 0, giving "he"; Shift+End then
        // extends from the same anchor to the line end.
        editor.ExecuteKey(Keys.Right | Keys.Shift);
        editor.ExecuteKey(Keys.Right | Keys.Shift);
        Assert.Equal("he", editor.GetSelection().GetSelectedText());
        editor.ExecuteKey(Keys.End | Keys.Shift);
        Assert.Equal("hello world", editor.GetSelection().GetSelectedText());
        // A move without Shift clears the selection.
        editor.ExecuteKey(Keys.Left);
        Assert.False(editor.GetSelection().HasSelection());
    }

    [Fact]
    public void TypingReplacesTheSelectionAndUndoRestoresIt()
    {
        DocumentHost host = Open("one two");
        EditorContext editor = host.GetTextArea();
        editor.GetSelection().SelectRange(new CellPosition(4, 0), new CellPosition(7, 0), false);

        editor.InsertText("2");
        Assert.Equal("one 2", host.GetDocument().GetTextContent());
        // The caret ends after the inserted text: 4 characters of "one " plus 1 for "2" gives
        // offset 5.
        Assert.Equal(5, editor.GetCaret().GetOffset());

        // One undo restores both the removed selection and the insert, and redo reapplies them as
        // one step.
        editor.ExecuteKey(Keys.Control | Keys.Z);
        Assert.Equal("one two", host.GetDocument().GetTextContent());
        editor.ExecuteKey(Keys.Control | Keys.Y);
        Assert.Equal("one 2", host.GetDocument().GetTextContent());
    }

    [Fact]
    public void ReadOnlyDocumentIgnoresTyping()
    {
        DocumentHost host = Open("fixed");
        host.SetReadOnly(true);

        // Neither typing nor Delete changes a read-only document.
        host.GetTextArea().InsertText("x");
        host.GetTextArea().ExecuteKey(Keys.Delete);
        Assert.Equal("fixed", host.GetDocument().GetTextContent());
    }

    [Fact]
    public void SelectAllCopyCutAndPasteGoThroughTheActions()
    {
        RunSta(() =>
        {
            DocumentHost host = Open("first\nsecond");
            EditorContext editor = host.GetTextArea();

            new SelectAllAction().Execute(editor);
            Assert.Equal("first\nsecond", editor.GetSelection().GetSelectedText());
            new ClipboardCopyAction().Execute(editor);
            Assert.Equal("first\nsecond", Clipboard.GetText());

            editor.GetSelection().SelectRange(new CellPosition(0, 1), new CellPosition(6, 1), false);
            // As the assertions show, CopyAction both puts "second" on the clipboard and removes
            // it from the document.
            new CopyAction().Execute(editor);
            Assert.Equal("second", Clipboard.GetText());
            Assert.Equal("first\n", host.GetDocument().GetTextContent());

            editor.GetCaret().SetPosition(new CellPosition(0, 0));
            new PasteAction().Execute(editor);
            Assert.Equal("secondfirst\n", host.GetDocument().GetTextContent());
            // Pasting the 6 characters of "second" at offset 0 leaves the caret at offset 6.
            Assert.Equal(6, editor.GetCaret().GetOffset());
        });
    }

    [Fact]
    public void FindSelectsTheNextMatchAndWraps()
    {
        DocumentHost host = Open("alpha beta\ngamma beta");
        EditorContext editor = host.GetTextArea();
        FormatOptions query = new FormatOptions();
        // Prefix carries the search text.
        query.Prefix = "beta";

        TextFinder.FindInEditor(null, host, query, true);
        Assert.Equal(6, editor.GetSelection().GetStartIndex());
        Assert.Equal("beta", editor.GetSelection().GetSelectedText());

        TextFinder.FindInEditor(null, host, query, true);
        Assert.Equal(new CellPosition(6, 1), editor.GetSelection().GetStart());
        Assert.Equal(new CellPosition(10, 1), editor.GetCaret().GetPosition());

        TextFinder.FindInEditor(null, host, query, true);
        // No further match follows, so the search wraps to the first one at offset 6.
        Assert.Equal(6, editor.GetSelection().GetStartIndex());
    }

    [Fact]
    public void MatchingBracketIsFoundAcrossLines()
    {
        DocumentHost host = Open("f(a,\n  (b))");
        EditorContext editor = host.GetTextArea();
        editor.GetCaret().SetPosition(new CellPosition(2, 0));

        BracketPair pair = editor.GetMatchingBracket();
        Assert.Equal(new CellPosition(1, 0), pair.GetOpenPosition());
        Assert.Equal(new CellPosition(5, 1), pair.GetClosePosition());
    }

    [Fact]
    public void TextPanelSavesTheEditedTextAndRejectsBrokenXml()
    {
        byte[] data = System.Text.Encoding.UTF8.GetBytes("<assembly>\n</assembly>");
        ResourceEntry5 entry = ResourceDocument.CreateEmpty().AddEntry(new ResourceId(Win32Resources.ResourceTypes.RT_MANIFEST), new ResourceId(1), 1033, data);
        TextEditorPanel panel = new TextEditorPanel(string.Empty, true);
        Form form = new Form();
        form.Controls.Add(panel);
        form.Show();
        panel.Open(entry);
        EditorContext editor = panel.GetRichEditor().GetTextArea();

        // Column 10 is directly after the 10 characters of "<assembly>".
        editor.GetCaret().SetPosition(new CellPosition(10, 0));
        editor.InsertText("<a/>");
        Assert.True(panel.IsModified);
        Assert.Equal("<assembly><a/>\n</assembly>", System.Text.Encoding.UTF8.GetString(panel.GetModifiedData()));

        // A stray "<" makes the text malformed XML, so GetModifiedData throws FormatException
        // instead of returning bytes.
        editor.InsertText("<");
        Assert.Throws<FormatException>(() => panel.GetModifiedData());
        form.Close();
    }
}
