/// <summary>
/// What a mouse drag on the form designer's surface does: a marquee selection, a move, or a
/// resize by one edge or corner handle.
/// </summary>
internal enum DragMode
{
	None,
	Select,
	Move,
	Left,
	Top,
	Right,
	Bottom,
	TopLeft,
	TopRight,
	BottomLeft,
	BottomRight
}
