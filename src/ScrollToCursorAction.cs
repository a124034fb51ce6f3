/*
 * Turns off auto-scroll and moves the vertical scroll bar one line height below the current scroll
 * position, capped at its Maximum.
 */
using System;

public sealed class ScrollToCursorAction : TextEditorPlus.Actions.EditAction
{
    public override void Execute(EditorContext context)
    {
        context.SetAutoScroll(false);
        context.GetEditor().GetVerticalScrollBar().Value = Math.Min(context.GetEditor().GetVerticalScrollBar().Maximum, context.GetLineHeight() + context.GetScrollPosition().Y);
    }
}
