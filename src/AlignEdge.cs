/// <summary>
/// The edge or centre line the form designer aligns selected components to.
/// </summary>
internal enum AlignEdge
{
	Left,
	Right,
	Top,
	Bottom,
	HorizontalCenter,
	VerticalCenter
}
