/// <summary>
/// Lower-cases the selected range of a TextBuffer by reading its text, calling ToLower and writing
/// it back at the same location.
/// </summary>
public sealed class LowerCaseTransform : SelectionEditAction
{
    public LowerCaseTransform()
    {
    }

    protected override void ApplyToRange(TextBuffer e, int location, int length)
    {
        string text = e.GetText(location, length).ToLower();

        e.SetCharacter(location, length, text);
    }
}
