/*
 * Node for a span stored as a start offset and a length; _lLargeInt holds the start and
 * _lSignature the length. Its methods shrink the span from either end or cut a piece from its
 * middle, splitting into two nodes when both sides remain.
 */
using System;

internal sealed class OffsetRange : Node
{
    private long _lSignature;
    private long _lLargeInt;

    public OffsetRange(long value1, long value2)
    {
        _lLargeInt = value1;
        _lSignature = value2;
    }

    public long GetOffset() => _lLargeInt;

    public override long Extent() => _lSignature;

    public void SetOffset(long value)
    {
        _lLargeInt = value;
    }

    public void TrimEnd(long step)
    {
        // A step equal to the length leaves an empty span; a longer step throws.
        if (step > _lSignature)
            throw new ArgumentOutOfRangeException(StringTable.LookupString(2071038634));

        _lSignature -= step;
    }

    public void Advance(long step)
    {
        if (step > _lSignature)
            throw new ArgumentOutOfRangeException(StringTable.LookupString(2071038685));

        _lLargeInt += step;
        _lSignature -= step;
    }

    /// <summary>
    /// Removes index units starting size units into the span. With start 100, length 50, size 10
    /// and index 5, this node keeps 100 with length 10, and a new node at 115 with length 35 is
    /// inserted after it through owner.
    /// </summary>
    public override void Extent(long size, long index)
    {
        if (size > _lSignature)
            throw new ArgumentOutOfRangeException(StringTable.LookupString(2071038656));

        if (size + index > _lSignature)
            throw new ArgumentOutOfRangeException(StringTable.LookupString(2071038667));

        var curIndex = size;
        var curSignature = _lLargeInt;
        var curDistance = _lSignature - index - curIndex;
        var curIndex2 = _lLargeInt + size + index;

        if (curIndex > 0 &&
            curDistance > 0)
        {
            _lLargeInt = curSignature;
            _lSignature = curIndex;
            owner.InsertAfter(this, new OffsetRange(curIndex2, curDistance));
            return;
        }

        // With nothing after the cut, this node keeps only the front part. With nothing before it,
        // the node becomes the rear part.
        if (curIndex > 0)
        {
            _lLargeInt = curSignature;
            _lSignature = curIndex;
            return;
        }

        _lLargeInt = curIndex2;
        _lSignature = curDistance;
    }
}
