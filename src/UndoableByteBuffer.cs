/*
 * Holds an editable list of bytes beside a parallel list of flags marking bytes that differ from a
 * reference or were written since. Every edit becomes a ChangeRecord that is applied, pushed on
 * the undo stack, and clears the redo stack; Undo and Redo move records between the two stacks,
 * reverting or reapplying them. Every change raises the content event, and inserts and deletes
 * also raise the length event. IsModified compares against a snapshot of the bytes taken at
 * construction and at Commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Byte buffer with undo and redo that tracks which bytes differ from a reference.
/// </summary>
public sealed class UndoableByteBuffer : IByteStream, IOffsetValidator
{
    private List<byte> bytes;
    private List<bool> changed;
    private byte[] original;
    private EventHandler lengthChanged;
    private EventHandler contentChanged;
    private Stack<ChangeRecord> undoStack = new Stack<ChangeRecord>();
    private Stack<ChangeRecord> redoStack = new Stack<ChangeRecord>();

    public UndoableByteBuffer(byte[] data, byte[] reference)
    {
        // The caller's array is cloned, so later changes to it do not reach the buffer. A byte is
        // flagged when there is no reference, when it lies past the reference's end, or when it
        // differs from it: data {1,2,3} against reference {1,9} gives false, true, true.
        original = (byte[])data.Clone();
        bytes = new List<byte>(data);
        changed = new List<bool>(data.Length);
        for (int i = 0; i < data.Length; i++)
        {
            changed.Add(reference == null || i >= reference.Length || reference[i] != data[i]);
        }
    }

    /// <summary>
    /// Makes the current bytes the new baseline, recomputes the flags against the new reference,
    /// and discards all undo and redo history.
    /// </summary>
    public void Commit(byte[] reference)
    {
        original = bytes.ToArray();
        for (int i = 0; i < changed.Count; i++)
        {
            changed[i] = reference == null || i >= reference.Length || reference[i] != bytes[i];
        }
        undoStack.Clear();
        redoStack.Clear();
    }

    public void Subscribe(EventHandler handler) => lengthChanged += handler;
    public void Unsubscribe(EventHandler handler) => lengthChanged -= handler;
    public void SubscribeChanged(EventHandler handler) => contentChanged += handler;
    public void UnsubscribeChanged(EventHandler handler) => contentChanged -= handler;

    public byte[] ToArray3() => bytes.ToArray();

    public bool IsModified() => bytes.Count != original.Length || !bytes.SequenceEqual(original);
    public bool CanUndo() => undoStack.Count > 0;
    public bool CanRedo() => redoStack.Count > 0;

    public long Length => bytes.Count;

    /// <summary>
    /// True only for an in-range offset whose flag is set.
    /// </summary>
    public bool IsValidOffset(long offset) => offset >= 0 && offset < changed.Count && changed[(int)offset];

    public byte ReadByte(long offset) => bytes[(int)offset];

    public void WriteByte(long offset, byte value)
    {
        // Writing the value already there records nothing.
        if (bytes[(int)offset] == value)
        {
            return;
        }
        // With nothing to redo, a second write to the same single byte folds into the last record
        // instead of adding one, and clears CanMerge so a third write starts a new record. Writing
        // 0x41 then 0x42 at offset 5 leaves one record, and one Undo restores the byte from before
        // both writes.
        if (undoStack.Count > 0 && redoStack.Count == 0)
        {
            ChangeRecord last = undoStack.Peek();
            if (last.Kind == ChangeKind.Overwrite && last.Offset == offset && last.NewBytes.Length == 1 && last.CanMerge)
            {
                last.CanMerge = false;
                last.NewBytes[0] = value;
                bytes[(int)offset] = value;
                RaiseChanged(false);
                return;
            }
        }
        PushChange(new ChangeRecord
        {
            Kind = ChangeKind.Overwrite,
            Offset = offset,
            NewBytes = new[] { value },
            OldBytes = new[] { bytes[(int)offset] },
            OldChanged = new[] { changed[(int)offset] },
            CanMerge = true
        });
    }

    public void WriteBytes(long offset, byte[] data)
    {
        if (data.Length == 0)
        {
            return;
        }
        // Inserts a copy of data at offset; every inserted byte is flagged as changed.
        PushChange(new ChangeRecord { Kind = ChangeKind.Insert, Offset = offset, NewBytes = (byte[])data.Clone() });
    }

    /// <summary>
    /// Removes length bytes starting at offset; the record keeps the removed bytes and their flags
    /// so Undo can put both back.
    /// </summary>
    public void WriteInt64(long offset, long length)
    {
        if (length <= 0)
        {
            return;
        }
        PushChange(new ChangeRecord
        {
            Kind = ChangeKind.Delete,
            Offset = offset,
            NewBytes = bytes.GetRange((int)offset, (int)length).ToArray(),
            OldChanged = changed.GetRange((int)offset, (int)length).ToArray()
        });
    }

    public void Undo()
    {
        if (undoStack.Count == 0)
        {
            return;
        }
        ChangeRecord record = undoStack.Pop();
        // A record that has been undone can no longer absorb a later write.
        record.CanMerge = false;
        RevertChange(record);
        redoStack.Push(record);
        RaiseChanged(record.Kind != ChangeKind.Overwrite);
    }

    public void Redo()
    {
        if (redoStack.Count == 0)
        {
            return;
        }
        ChangeRecord record = redoStack.Pop();
        ApplyChange(record);
        undoStack.Push(record);
        RaiseChanged(record.Kind != ChangeKind.Overwrite);
    }

    public bool HasChanges() => IsModified();

    public void ApplyChanges()
    {
    }

    public bool SupportsWriteByte() => true;
    public bool SupportsInsertBytes() => true;
    public bool SupportsDeleteBytes() => true;

    private void PushChange(ChangeRecord record)
    {
        ApplyChange(record);
        undoStack.Push(record);
        redoStack.Clear();
        RaiseChanged(record.Kind != ChangeKind.Overwrite);
    }

    private void ApplyChange(ChangeRecord record)
    {
        int offset = (int)record.Offset;
        switch (record.Kind)
        {
            case ChangeKind.Overwrite:
                for (int i = 0; i < record.NewBytes.Length; i++)
                {
                    bytes[offset + i] = record.NewBytes[i];
                    // Overwritten bytes are always flagged, even when the new value matches the
                    // reference; RevertChange restores the saved flags.
                    changed[offset + i] = true;
                }
                break;
            case ChangeKind.Insert:
                bytes.InsertRange(offset, record.NewBytes);
                changed.InsertRange(offset, Enumerable.Repeat(true, record.NewBytes.Length));
                break;
            case ChangeKind.Delete:
                bytes.RemoveRange(offset, record.NewBytes.Length);
                changed.RemoveRange(offset, record.NewBytes.Length);
                break;
        }
    }

    private void RevertChange(ChangeRecord record)
    {
        int offset = (int)record.Offset;
        switch (record.Kind)
        {
            case ChangeKind.Overwrite:
                for (int i = 0; i < record.OldBytes.Length; i++)
                {
                    bytes[offset + i] = record.OldBytes[i];
                    changed[offset + i] = record.OldChanged[i];
                }
                break;
            case ChangeKind.Insert:
                bytes.RemoveRange(offset, record.NewBytes.Length);
                changed.RemoveRange(offset, record.NewBytes.Length);
                break;
            case ChangeKind.Delete:
                bytes.InsertRange(offset, record.NewBytes);
                changed.InsertRange(offset, record.OldChanged);
                break;
        }
    }

    private void RaiseChanged(bool structural)
    {
        if (structural)
        {
            lengthChanged?.Invoke(this, EventArgs.Empty);
        }
        contentChanged?.Invoke(this, EventArgs.Empty);
    }

    private enum ChangeKind
    {
        Overwrite,
        Insert,
        Delete
    }

    private sealed class ChangeRecord
    {
        public ChangeKind Kind;
        public long Offset;
        public byte[] NewBytes;
        public byte[] OldBytes;
        public bool[] OldChanged;
        public bool CanMerge;
    }
}
