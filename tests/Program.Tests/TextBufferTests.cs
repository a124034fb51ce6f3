/*
 * Exercises TextBuffer: line splitting with both \n and \r\n breaks, offset and row/column
 * conversion, undo and redo, the read-only switch, brace folding, and bookmarks and highlight
 * spans that move with edits. The last test runs random edits against a StringBuilder holding the
 * same text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xunit;

public class TextBufferTests
{
    private static TextBuffer Load(string text)
    {
        TextBuffer buffer = new TextBuffer();
        buffer.SetTextContent(text);
        return buffer;
    }

    [Fact]
    public void EditsAcrossLineBreaksKeepLinesAndOffsets()
    {
        TextBuffer buffer = Load("one\ntwo\r\nthree");
        Assert.Equal(3, buffer.GetLineCount());
        Assert.Equal(2, buffer.GetLine(1).GetBreakLength());

        buffer.Insert(3, "X\nY");
        Assert.Equal("oneX\nY\ntwo\r\nthree", buffer.GetTextContent());
        Assert.Equal(4, buffer.GetLineCount());
        Assert.Equal("Y", buffer.GetLineTextByExtent(buffer.GetLine(1)));
        Assert.Equal(7, buffer.GetLine(2).GetOffset());
        Assert.Equal(2, buffer.GetLineIndex(8));
        CellPosition position = buffer.OffsetToPosition(13);
        Assert.Equal(1, position.Column);
        Assert.Equal(3, position.Row);
        Assert.Equal(13, buffer.GetOffset(position));

        // Joins "oneX" with "three" by removing everything between them.
        buffer.Remove(4, 8);
        Assert.Equal("oneXthree", buffer.GetTextContent());
        Assert.Equal(1, buffer.GetLineCount());
        Assert.Equal(0, buffer.GetLine(0).GetBreakLength());

        // Replacing the X with \r\n\n leaves one\r\n at 0, an empty line at 5 and three at 6.
        buffer.ReplaceText(3, 1, "\r\n\n");
        Assert.Equal(3, buffer.GetLineCount());
        Assert.Equal("three", buffer.GetLineTextByExtent(buffer.GetLine(2)));
        Assert.Equal(6, buffer.GetLine(2).GetOffset());
    }

    [Fact]
    public void UndoAndRedoRestoreTheText()
    {
        TextBuffer buffer = Load("alpha\nbeta");
        buffer.Insert(5, "\ngamma");
        buffer.ReplaceText(0, 5, "A");
        buffer.Remove(1, 1);
        Assert.Equal("Agamma\nbeta", buffer.GetTextContent());

        UndoRedoStack history = buffer.GetUndoStack();
        // Each edit is its own undo step: undoing all restores the original, two redos replay the
        // insert and the replace, and the removal stays redoable.
        while (history.CanUndo())
            history.Undo();
        Assert.Equal("alpha\nbeta", buffer.GetTextContent());
        Assert.Equal(2, buffer.GetLineCount());

        history.Redo();
        history.Redo();
        Assert.Equal("A\ngamma\nbeta", buffer.GetTextContent());
        Assert.True(history.CanRedo());
    }

    [Fact]
    public void ReadOnlyBufferIgnoresEditsButTakesALoad()
    {
        TextBuffer buffer = Load("text");
        buffer.SetReadOnly(true);
        // These edits change neither the text nor the undo history, yet SetTextContent below still
        // replaces the content.
        buffer.Insert(0, "x");
        buffer.Remove(0, 1);
        Assert.Equal("text", buffer.GetTextContent());
        Assert.False(buffer.GetUndoStack().CanUndo());
        buffer.SetTextContent("new");
        Assert.Equal("new", buffer.GetTextContent());
    }

    [Fact]
    public void FoldingARegionHidesItsLinesAndUnfoldingShowsThem()
    {
        TextBuffer buffer = Load("a {\n b\n c\n}\nd");
        buffer.GetFoldingManager().SetFoldingStrategy(new BraceOutlineProvider());
        List<TextRange> foldings = buffer.GetFoldings().GetFoldingsStartingAt(0);
        Assert.Single(foldings);
        Assert.Equal(3, foldings[0].GetEndLine());

        foldings[0].SetPinned(true);
        buffer.GetFoldings().NotifyRangesChanged(EventArgs.Empty);
        Assert.False(buffer.GetFoldingManager().IsFoldingStart(2));
        Assert.Equal(1, buffer.GetVisibleLine(4));
        Assert.Equal(4, buffer.GetLogicalLine(1));
        Assert.Equal(4, buffer.GetNextVisibleLine(0, 1));

        // An edit before the fold keeps it folded.
        buffer.Insert(0, "x\n");
        Assert.True(buffer.GetFoldings().GetFoldingsStartingAt(1)[0].IsPinned());
        Assert.Equal(2, buffer.GetVisibleLine(5));

        buffer.GetFoldings().GetFoldingsStartingAt(1)[0].SetPinned(false);
        Assert.True(buffer.GetFoldingManager().IsFoldingStart(3));
        Assert.Equal(5, buffer.GetVisibleLine(5));
    }

    [Fact]
    public void BookmarkMovesWithAnEditBeforeItAndGoesWithItsLine()
    {
        TextBuffer buffer = Load("first\nsecond\nthird\n");
        CaretTracker bookmark = new CaretTracker(buffer, new CellPosition(2, 2));
        buffer.GetBookmarks().AddItem(bookmark);

        buffer.Insert(0, "new\nlines\n");
        // Two lines inserted ahead raise the value from GetColumn from 2 to 4 while GetRow stays
        // 2; removing one line before it then brings GetColumn to 3.
        Assert.Equal(4, bookmark.GetColumn());
        Assert.Equal(2, bookmark.GetRow());

        buffer.Remove(0, buffer.GetLine(1).GetOffset());
        Assert.Equal(3, bookmark.GetColumn());

        // Removing the bookmark's line removes the bookmark.
        TextBlock line = buffer.GetLine(3);
        // Starting one character early takes the preceding break and all of third, so the
        // bookmark's line disappears.
        buffer.Remove(line.GetOffset() - 1, line.GetTotalLength());
        Assert.Empty(buffer.GetBookmarks().GetItems());
    }

    [Fact]
    public void HighlightSpansFollowEdits()
    {
        TextBuffer buffer = Load("find the word here");
        HighlightSpan hit = new HighlightSpan(9, 4, HighlightStyle.Background, System.Drawing.Color.Yellow);
        buffer.GetMarkers().Add(hit);

        buffer.Insert(0, "please ");
        // Seven inserted characters move the span over word from 9 to 16, and offset 19 is its
        // last character.
        Assert.Equal(16, hit.GetOffset());
        Assert.Contains(hit, buffer.GetMarkers().GetSpansAtOffset(19));

        // Text removed over the span's start leaves what is left of it.
        buffer.Remove(12, 6);
        // Removing offsets 12 to 17 takes the span's first two characters; the remaining two shift
        // to 12 and 13, so offset 15 lies past its end.
        Assert.Equal(12, hit.GetOffset());
        Assert.Equal(2, hit.GetLength());
        Assert.Empty(buffer.GetMarkers().GetSpansAtOffset(15));
    }

    [Fact]
    public void LineTreeStaysConsistentOverManyEdits()
    {
        // The fixed seed repeats the same 400 steps; removals happen only where text follows the
        // offset and take at most 30 characters.
        Random random = new Random(7);
        TextBuffer buffer = new TextBuffer();
        StringBuilder expected = new StringBuilder();
        for (int step = 0; step < 400; step++)
        {
            int offset = random.Next(expected.Length + 1);
            if (random.Next(3) == 0 && offset < expected.Length)
            {
                int length = random.Next(1, Math.Min(30, expected.Length - offset) + 1);
                buffer.Remove(offset, length);
                expected.Remove(offset, length);
            }
            else
            {
                string text = random.Next(2) == 0 ? "ab\ncd\n" : "xyz";
                buffer.Insert(offset, text);
                expected.Insert(offset, text);
            }
        }
        // Splitting on \n gives one more entry than there are breaks, which is the buffer's line
        // count.
        string[] lines = expected.ToString().Split('\n');
        Assert.Equal(lines.Length, buffer.GetLineCount());
        for (int i = 0; i < lines.Length; i++)
        {
            TextBlock line = buffer.GetLine(i);
            Assert.Equal(i, line.GetLineNumber());
            Assert.Equal(lines[i], buffer.GetLineTextByExtent(line));
            Assert.Same(line, buffer.GetLineAtOffset(line.GetOffset()));
        }
    }
}
