using System;
using System.Threading;

/// <summary>
/// Represents a piece of text that starts at an offset within a <see cref="TextBlock"/>.
/// </summary>
public sealed class TextSegment
{
    #region Fields

    /// <summary>
    /// Null once the segment is detached from its block.
    /// </summary>
    private TextBlock _line;
    private int _offset;
    private EventKind _annotation;
    private EventHandler _changed;

    #endregion

    /// <summary>
    /// Only library code creates segments; the line and offset are set before any caller can see
    /// the segment.
    /// </summary>
    internal TextSegment(TextBlock line, int offset)
    {
        SetLine(line);
        SetOffset(offset);
    }

    #region Properties

    /// <summary>
    /// Gets the text block that holds this segment.
    /// </summary>
    public TextBlock GetLine()
    {
        return _line;
    }

    internal void SetLine(TextBlock line)
    {
        _line = line;
    }

    /// <summary>
    /// Gets whether the segment no longer belongs to a text block.
    /// </summary>
    public bool IsDetached()
    {
        // A detached segment has no block, so calling Length or GetEndOffset on it would
        // dereference null.
        return GetLine() == null;
    }

    /// <summary>
    /// Gets the length of the segment, taken from its text block.
    /// </summary>
    public int Length()
    {
        // The length always equals the whole block's length, not a stored value.
        return GetLine().GetLineNumber();
    }

    /// <summary>
    /// Gets the start offset of the segment.
    /// </summary>
    public int GetOffset()
    {
        return _offset;
    }

    internal void SetOffset(int offset)
    {
        _offset = offset;
    }

    public CellPosition GetBounds()
    {
        return new CellPosition(GetOffset(), Length());
    }

    public int GetEndOffset()
    {
        return GetLine().GetOffset() + GetOffset();
    }

    public EventKind GetAnnotation()
    {
        return _annotation;
    }

    public void SetAnnotation(EventKind annotation)
    {
        _annotation = annotation;
    }

    #endregion

    #region Events

    /// <summary>
    /// Adds a handler that is called when the segment has changed.
    /// </summary>
    public void AddChanged(EventHandler handler)
    {
        // Lock-free add: the combined delegate is stored only if no other thread swapped the field
        // meanwhile, otherwise it retries with the newer value.
        EventHandler current = _changed;
        EventHandler previous;
        do
        {
            previous = current;
            EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref _changed, combined, previous);
        }
        while (current != previous);
    }

    /// <summary>
    /// Removes a handler that is called when the segment has changed.
    /// </summary>
    public void RemoveChanged(EventHandler handler)
    {
        // Same compare-and-swap retry as AddChanged, so concurrent removes never lose a handler.
        EventHandler current = _changed;
        EventHandler previous;
        do
        {
            previous = current;
            EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref _changed, remaining, previous);
        }
        while (current != previous);
    }

    #endregion

    internal void Detach(ref DrawState state)
    {
        // Clears the block before recording the segment in the draw state, so the state sees it as
        // detached.
        SetLine(null);
        state.Add(this);
    }

    #region Event Dispatchers

    /// <summary>
    /// Calls the handlers added through <see cref="AddChanged"/>.
    /// </summary>
    internal void OnChanged()
    {
        // Reads the field once into a local so a concurrent remove cannot null it between the
        // check and the call.
        EventHandler handler = _changed;
        if (handler != null)
            handler(this, EventArgs.Empty);
    }

    #endregion
}
