/// <summary> Selection mode: by characters, or by whole lines (from the line number margin). </summary>
public enum EditorCommand
{
	Normal,
	Lines
}
