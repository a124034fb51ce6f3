using System;
using TextEditorPlus.Actions;

public sealed class PageUpAction : EditAction
{
    public override void Execute(EditorContext textEditor)
    {
        textEditor.SetAutoScroll(false);
        // Scrolls up by one line, clamped so the value never drops below the scroll bar
        // minimum.
        textEditor.GetEditor().GetVerticalScrollBar().Value = Math.Max(textEditor.GetEditor().GetVerticalScrollBar().Minimum, textEditor.GetScrollPosition().Y - textEditor.GetLineHeight());
    }
}
