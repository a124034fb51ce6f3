using System;
using TextEditorPlus.Actions;

public sealed class PageUpAction : EditAction
{
    public override void Execute(EditorContext textEditor)
    {
        textEditor.ResetSelection(false);
        // Moves up by one screen of lines, clamped so the value never drops below the scroll bar
        // minimum.
        textEditor.ScrollBars.Vertical.Value = Math.Max(textEditor.ScrollBars.Vertical.Minimum, textEditor.ScrollPosition.Y - textEditor.GetVisibleLines());
    }
}
