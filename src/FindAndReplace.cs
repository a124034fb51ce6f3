using System;
using System.Collections.Generic;
using TextEditorPlus.Actions;

/// <summary>
/// Moves the caret back to the start of the document.
/// </summary>
public class ResetSelectionAction : EditAction
{
    public ResetSelectionAction()
    {
    }

    public override void Execute(EditorContext textEditor)
    {
        // The caret is moved and the view scrolled only when the caret is not already at 0,0.
        if (textEditor.GetCaret().GetOffset() != 0 || textEditor.GetCaret().GetColumn() != 0)
        {
            textEditor.GetCaret().SetLocation(new CellPosition(0, 0));
            textEditor.ScrollToCaret();
        }
    }
}

/// <summary>
/// Index of highlight spans over a text buffer, with a cache of the spans found at each offset.
/// </summary>
public sealed class SpanIndex
{
    private readonly TextBuffer parent;
    private readonly List<HighlightSpan> storedResults = new List<HighlightSpan>();
    private readonly Dictionary<int, List<HighlightSpan>> returnedResultsCache = new Dictionary<int, List<HighlightSpan>>();

    public SpanIndex(TextBuffer store)
    {
        parent = store;
        store.OnTextChange(new EventHandler<SelectionEventArgs>(ResultStoreOnTextChange));
    }

    public TextBuffer GetEditor()
    {
        return parent;
    }

    /// <summary>
    /// Append a span to the index.
    /// </summary>
    public void Add(HighlightSpan result)
    {
        // Any change to the stored spans clears the per-offset cache so that no lookup returns
        // stale lists.
        returnedResultsCache.Clear();
        storedResults.Add(result);
    }

    /// <summary>
    /// Remove all spans matching the predicate.
    /// </summary>
    public void RemoveWhere(Predicate<HighlightSpan> result)
    {
        returnedResultsCache.Clear();
        storedResults.RemoveAll(result);
    }

    /// <summary>
    /// Return all spans containing the given character, oldest first.
    /// </summary>
    public List<HighlightSpan> GetSpansAtOffset(int characterOffset)
    {
        if (!returnedResultsCache.ContainsKey(characterOffset))
        {
            List<HighlightSpan> toReturn = new List<HighlightSpan>();
            for (int i = 0; i < storedResults.Count; i++)
            {
                HighlightSpan cur = storedResults[i];
                // Both ends are inclusive, so GetEnd is the offset of the span's last character.
                if (cur.GetOffset() <= characterOffset && characterOffset <= cur.GetEnd())
                {
                    toReturn.Add(cur);
                }
            }
            // The cached list is returned to callers as it is, so a caller that changes it changes
            // later results for that offset.
            returnedResultsCache[characterOffset] = toReturn;
        }
        return returnedResultsCache[characterOffset];
    }

    /// <summary>
    /// Return all spans overlapping the given character range, oldest first.
    /// </summary>
    public List<HighlightSpan> GetSpansInRange(int characterOffset, int charWidth)
    {
        // For a width of 0, lastCharacter is characterOffset itself, so only spans that contain
        // characterOffset match.
        int lastCharacter = charWidth == 0 ? characterOffset : characterOffset + charWidth - 1;
        List<HighlightSpan> toReturn = new List<HighlightSpan>();
        for (int i = 0; i < storedResults.Count; i++)
        {
            HighlightSpan cur = storedResults[i];
            // A span matches if it contains either end of the range, or if either of its ends lies
            // inside the range.
            if ((cur.GetOffset() <= characterOffset && characterOffset <= cur.GetEnd()) || (cur.GetOffset() <= lastCharacter && lastCharacter <= cur.GetEnd()) || (characterOffset <= cur.GetOffset() && cur.GetOffset() <= lastCharacter || characterOffset <= cur.GetEnd() && cur.GetEnd() <= lastCharacter))
            {
                toReturn.Add(cur);
            }
        }
        return toReturn;
    }

    /// <summary>
    /// Return the spans containing the character at the given position; the row is 0-based.
    /// </summary>
    public List<HighlightSpan> GetSpansAtPosition(CellPosition position)
    {
        // Rows outside the document give an empty list instead of throwing.
        if (position.Row >= parent.DocumentLines() || position.Row < 0)
        {
            return new List<HighlightSpan>();
        }
        TextBlock anchor = parent.StoredLines(position.Row);
        return GetSpansAtOffset(anchor.GetOffset() + position.Column);
    }

    private void ResultStoreOnTextChange(object sender, SelectionEventArgs e)
    {
        // After an edit, cached offsets are out of date. The cache is cleared before the spans are
        // shifted to match the change.
        returnedResultsCache.Clear();
        GetEditor().UpdateSpans<HighlightSpan>(storedResults, e);
    }
}
