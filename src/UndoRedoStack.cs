/*
 * Keeps edit history as two stacks of IHistory items. Record pushes onto the undo stack and clears
 * redo, Undo moves the top item to the redo stack and replays its Undo, and Redo does the reverse.
 * Record wraps each edit in a batch, so an edit recorded while Owner is set is stored together
 * with a caret item as one BatchHistoryItem. Batches nest through a depth counter, and listeners
 * are kept in delegate fields updated with compare-and-swap loops.
 */
using System;
using System.Collections.Generic;
using System.Threading;

public sealed partial class UndoRedoStack
{
    /// <summary>
    /// When Owner is null, Record adds no caret item and caret history items do nothing.
    /// </summary>
    public DocumentHost Owner;

    private System.Collections.Generic.Stack<IHistory> undoStack;

    private System.Collections.Generic.Stack<IHistory> redoStack;

    private EventHandler undoStateChanged;

    private EventHandler redoStateChanged;

    private ChangeHandler historyChanged;

    /// <summary>
    /// batchDepth counts open batches; batchCount counts items pushed since the outermost batch
    /// opened.
    /// </summary>
    private int batchDepth;

    private int batchCount;

    internal bool RecordingEnabled;

    /// <summary>
    /// False while an undo or redo replays an edit, so the replay is not recorded again.
    /// </summary>
    public bool Enabled
    {
        get { return RecordingEnabled; }
        set { RecordingEnabled = value; }
    }

    public UndoRedoStack()
    {
        undoStack = new System.Collections.Generic.Stack<IHistory>();
        redoStack = new System.Collections.Generic.Stack<IHistory>();
        RecordingEnabled = true;
    }

    public void AddUndoStateListener(EventHandler handler)
    {
        EventHandler eventHandler = undoStateChanged;
        EventHandler eventHandler2;
        // Retries if another thread changed the delegate between the read and the swap, so no
        // concurrent add or remove is lost.
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
            eventHandler = Interlocked.CompareExchange(ref undoStateChanged, value, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    public void RemoveUndoStateListener(EventHandler handler)
    {
        EventHandler eventHandler = undoStateChanged;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
            eventHandler = Interlocked.CompareExchange(ref undoStateChanged, value, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    public void AddRedoStateListener(EventHandler handler)
    {
        EventHandler eventHandler = redoStateChanged;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
            eventHandler = Interlocked.CompareExchange(ref redoStateChanged, value, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    public void RemoveRedoStateListener(EventHandler handler)
    {
        EventHandler eventHandler = redoStateChanged;
        EventHandler eventHandler2;
        do
        {
            eventHandler2 = eventHandler;
            EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
            eventHandler = Interlocked.CompareExchange(ref redoStateChanged, value, eventHandler2);
        }
        while ((object)eventHandler != eventHandler2);
    }

    public void AddHistoryListener(ChangeHandler handler)
    {
        ChangeHandler current = historyChanged;
        ChangeHandler previous;
        do
        {
            previous = current;
            ChangeHandler value = (ChangeHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref historyChanged, value, previous);
        }
        while ((object)current != previous);
    }

    public void RemoveHistoryListener(ChangeHandler handler)
    {
        ChangeHandler current = historyChanged;
        ChangeHandler previous;
        do
        {
            previous = current;
            ChangeHandler value = (ChangeHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref historyChanged, value, previous);
        }
        while ((object)current != previous);
    }

    public bool CanUndo()
    {
        return undoStack.Count > 0;
    }

    public bool CanRedo()
    {
        return redoStack.Count > 0;
    }

    public int UndoCount()
    {
        return undoStack.Count;
    }

    public int RedoCount()
    {
        return redoStack.Count;
    }

    public void BeginBatch()
    {
        // Only the outermost batch resets the count, so items recorded by nested calls add up.
        if (batchDepth == 0)
        {
            batchCount = 0;
        }

        batchDepth++;
    }

    public void BeginGroup() { BeginBatch(); }

    public void EndGroup() { EndBatch(); }

    public void EndBatch()
    {
        if (batchDepth == 0)
        {
            throw new InvalidOperationException(StringTable.epw(2070975722));
        }

        batchDepth--;
        // With Owner set, one Record pushes the edit and a caret item, so the count is 2 and a
        // batch is built. Without Owner the count is 1, the item stays on its own, and no history
        // event fires. Two Records inside an outer BeginBatch only move the depth between 1 and 2,
        // so the outer EndBatch sees 4 and builds one batch.
        if (batchDepth == 0 && batchCount > 1)
        {
            BatchHistoryItem batch = new BatchHistoryItem(undoStack, batchCount);
            undoStack.Push(batch);
            if (historyChanged != null)
            {
                historyChanged.Invoke(this, new ItemEventArgs(batch));
            }
        }
    }

    public void VerifyNotBatching()
    {
        if (batchDepth != 0)
        {
            // The depth is zeroed before throwing so the stack stays usable; batchCount is left as
            // is until the next outermost BeginBatch resets it.
            batchDepth = 0;
            throw new InvalidOperationException(StringTable.epw(2070975542));
        }
    }

    public void Undo()
    {
        VerifyNotBatching();
        if (undoStack.Count > 0)
        {
            IHistory item = undoStack.Pop();
            // The item moves to the redo stack before its Undo runs, so it is there even if Undo
            // throws. Only the undo listeners are raised, with a null sender and null args.
            redoStack.Push(item);
            item.Undo();
            OnUndoStateChanged();
        }
    }

    public void Redo()
    {
        VerifyNotBatching();
        if (redoStack.Count > 0)
        {
            IHistory item = redoStack.Pop();
            undoStack.Push(item);
            // Likewise, only the redo listeners are raised after a redo.
            item.Redo();
            OnRedoStateChanged();
        }
    }

    public void Record(IHistory item)
    {
        if (item == null)
        {
            throw new ArgumentNullException(StringTable.epw(2070975559));
        }

        // With recording disabled, the item is dropped and the redo stack is kept.
        if (RecordingEnabled)
        {
            BeginBatch();
            undoStack.Push(item);
            batchCount++;
            if (Owner != null)
            {
                // Captures the caret position at the moment Record is called; this item's Undo
                // later moves the caret back there.
                undoStack.Push(new CursorHistoryItem(this, Owner.GetActiveEditor().GetCaret().GetCaretPosition()));
                batchCount++;
            }

            EndBatch();
            // A new edit makes the redo history invalid, so it is cleared.
            ClearRedo();
        }
    }

    public void ClearRedo()
    {
        redoStack.Clear();
    }

    public void Reset()
    {
        // Batching is checked first, so a Reset while a batch is open throws and leaves both
        // stacks unchanged. No state-change listeners are raised.
        VerifyNotBatching();
        undoStack.Clear();
        redoStack.Clear();
        batchCount = 0;
    }

    /// <summary>
    /// Same as Reset, including the throw while batching.
    /// </summary>
    public void ClearAll() { Reset(); }

    public void Clear() { Reset(); }

    protected void OnUndoStateChanged()
    {
        if (undoStateChanged != null)
        {
            undoStateChanged(null, null);
        }
    }

    protected void OnRedoStateChanged()
    {
        if (redoStateChanged != null)
        {
            redoStateChanged(null, null);
        }
    }

    private sealed partial class CursorHistoryItem : IHistory
    {
        private CellPosition position;

        private CellPosition redoPosition;

        private UndoRedoStack owner;

        public CursorHistoryItem(UndoRedoStack owner, CellPosition position)
        {
            this.owner = owner;
            this.position = position;
        }

        /// <summary>
        /// Puts the caret back where it was when the edit was recorded, keeping where it is now for
        /// Redo.
        /// </summary>
        public void Undo()
        {
            // Without an owner nothing is saved, so redoPosition stays null and a later Redo also
            // does nothing.
            if (owner.Owner == null)
            {
                return;
            }
            CaretController caret = owner.Owner.GetActiveEditor().GetCaret();
            redoPosition = caret.GetCaretPosition();
            caret.SetCaretPosition(position);
        }

        public void Redo()
        {
            // Redo moves the caret only after an Undo has stored a position.
            if (owner.Owner == null || (object)redoPosition == null)
            {
                return;
            }
            owner.Owner.GetActiveEditor().GetCaret().SetCaretPosition(redoPosition);
        }
    }
}
