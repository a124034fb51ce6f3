/// <summary>
/// Rewrites the leading indentation of each non-empty line in the given line range as tabs, using
/// the editor's TabIndent setting, and replaces that line's text in the buffer, from the last line
/// upward.
/// </summary>
public sealed class IndentFormatter : LineTransform
{
    public IndentFormatter()
    {
    }

    protected override void TransformLines(TextBuffer buffer, int firstLine, int lastLine)
    {
        for (int line = lastLine; line >= firstLine; line--)
        {
            TextBlock block = buffer.GetLine(line);
            if (block.GetTextLength() > 0)
            {
                string text = SourceTextHelper.IndentToTabs(buffer.GetText(block.GetOffset(), block.GetTextLength()), EditorSettings.GetProperties().TabIndent);
                buffer.ReplaceText(block.GetOffset(), block.GetTextLength(), text);
            }
        }
    }
}
