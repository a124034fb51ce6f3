/// <summary> Typing mode of the caret. </summary>
public enum IndentMode
{
	Insert,
	Overwrite
}
