/*
 * A StyledSpan of length 1, optionally styled, that returns no font of its own, always centers and
 * reports ShouldKeepUnchanged as true.
 */
using System.Drawing;

public sealed class HeaderItem : StyledSpan
{
    public HeaderItem()
    {
        SetLength(1);
    }

    public HeaderItem(CellStyle style)
    {
        SetLength(1);
        SetStyle(style);
    }

    public override Font CreateFont()
    {
        return null;
    }

    public override Alignment GetAlignment()
    {
        return Alignment.Center;
    }

    public override bool ShouldKeepUnchanged()
    {
        return true;
    }
}
