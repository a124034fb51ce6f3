/// <summary> What a marker anchored in a line stands for. </summary>
public enum EventKind
{
	None,
	Caret
}
