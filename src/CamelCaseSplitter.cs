/*
 * Inserts a space wherever an uppercase letter directly follows a lowercase one in the selected
 * range, then writes the result back over that same range.
 */
using System.Text;

public sealed class CamelCaseSplitter : SelectionEditAction
{
    public CamelCaseSplitter()
    {
    }

    protected override void ApplyToRange(TextBuffer buffer, int start, int count)
    {
        StringBuilder builder = new StringBuilder();
        string text = buffer.GetText(start, count);
        // NUL is not lowercase, so the first character never gets a space before it.
        char previous = '\0';
        foreach (char current in text)
        {
            if (char.IsUpper(current) && char.IsLower(previous))
            {
                builder.Append(' ');
            }
            builder.Append(current);
            previous = current;
        }
        buffer.ReplaceText(start, count, builder.ToString());
    }
}
