/*
 * Editor action that moves the caret to the bookmark FindNextAfterMatching returns for the caret
 * line and the stored predicate, then scrolls to it and updates the view; when none is returned,
 * nothing happens.
 */
using System;

public sealed class SelectMatchingAction2 : TextEditorPlus.Actions.EditAction
{
    private Predicate<CaretTracker> _direction;

    public SelectMatchingAction2(Predicate<CaretTracker> direction)
    {
        _direction = direction;
    }

    public override void Execute(EditorContext context)
    {
        var off = context.GetDocument().GetBookmarks().FindNextAfterMatching(context.GetCaret().GetLine(), _direction);
        if (off != null)
        {
            context.GetCaret().SetPosition(off.GetPosition());
            context.ScrollToCaret();
            context.Update();
        }
    }
}
