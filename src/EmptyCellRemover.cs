/*
 * Compacts a range of lines by dropping empty ones and moving the rest up: it reads each line's
 * text, filters the list, writes the kept values back from the first line on, then clears the
 * leftover lines at the end of the range.
 */
using System.Collections.Generic;

using Resource_Cracker.Services;

/// <summary>Removes empty lines from the selected range, moving the remaining lines up.</summary>
public sealed class EmptyCellRemover : SelectionEditAction
{
    public EmptyCellRemover()
    {
    }

    protected override void ApplyToRange(TextBuffer editor, int first, int last)
    {
        List<string> values = new List<string>();
        for (int index = first; index <= last; index++)
        {
            TextBlock line = editor.GetLineClass(index);
            values.Add(editor.GetData(line.GetOffset(), line.GetTextLength()));
        }

        // The bound is re-read after each removal and stops before the last value, so the range's
        // final value is kept even when empty; index steps back so the value that moved into the
        // slot is checked too.
        for (int index = 0; index < values.Count - 1; index++)
        {
            if (values[index] == string.Empty)
            {
                values.RemoveAt(index);
                index--;
            }
        }

        for (int index = 0; index < values.Count; index++)
        {
            TextBlock line = editor.GetLineClass(first + index);
            editor.SetData(line.GetOffset(), line.GetTextLength(), values[index].ToString());
        }

        // Runs once per removed value and always addresses line first + values.Count with that
        // line's total length, so each pass acts on whatever line then follows the kept values.
        for (int index = first + values.Count; index <= last; index++)
        {
            TextBlock line = editor.GetLineClass(first + values.Count);
            editor.SetData(line.GetOffset(), line.GetTotalLength());
        }
    }
}
