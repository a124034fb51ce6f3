/// <summary>
/// Holds a count, offset, entries, parse states, a label and a flag byte.
/// </summary>
internal sealed class SegmentInfo
{
    private int count;
    private int offset;
    private SegmentEntry[] entries;
    private ParseState[] states;
    private string label;
    private byte flags;
}
