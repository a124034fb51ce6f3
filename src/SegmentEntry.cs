/// <summary>
/// One entry of a SegmentInfo. SegmentInfo only declares its array and nothing reads an entry, so
/// no members are declared.
/// </summary>
internal sealed class SegmentEntry
{
}
