/// <summary>
/// Runs the base command, then selects from the caret's prior position to its new one, with
/// extending off.
/// </summary>
public sealed class SelectionRestoreCommand : CommandBase3 {

    public override void Execute(EditorContext context) {
        CellPosition before = context.GetCaret().GetPosition();
        base.Execute(context);
        context.SetExtending(false);
        context.GetSelection().SetRange(before, context.GetCaret().GetPosition(), false);
    }
}
