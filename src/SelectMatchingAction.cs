using System;
using TextEditorPlus.Actions;

/// <summary>Applies a selection based on a predicate and refreshes the whole text area.</summary>
public sealed class SelectMatchingAction : EditAction
{
    private Predicate<CaretTracker> predicate;

    public SelectMatchingAction(Predicate<CaretTracker> predicate) => this.predicate = predicate;

    public override void Execute(EditorContext context)
    {
        context.GetDocument().GetBookmarks().RemoveWhere(predicate);

        context.GetDocument().RequestUpdate(new EditRequest(RangeKind.WholeTextArea));
        context.GetDocument().CommitUpdate();
    }
}
