/// <summary> How a <see cref="HighlightSpan"/> is drawn. </summary>
public enum HighlightStyle
{
	Background
}
