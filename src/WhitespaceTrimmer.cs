public sealed class WhitespaceTrimmer : LineTransform
{
    /// <summary>
    /// Removes the leading whitespace from each line in [startLine, endLine]; whitespace that fills
    /// a whole line is removed entirely.
    /// </summary>
    protected override void TransformLines(TextBuffer buffer, int startLine, int endLine)
    {
        for (int line = startLine; line <= endLine; line++)
        {
            TextBlock block = buffer.GetBlock(line);
            int count = 0;
            for (int position = block.GetOffset(); position < block.GetOffset() + block.GetTextLength() && char.IsWhiteSpace(buffer.GetChar(position)); position++)
            {
                count++;
            }
            if (count > 0)
            {
                buffer.Remove(block.GetOffset(), count);
            }
        }
    }
}
