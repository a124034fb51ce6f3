public sealed class SelectionRestoreCommand : CommandBase3 {

    /// <summary>
    /// Takes the selection before and after the base command, then records both in history so undo
    /// can put the selection back.
    /// </summary>
    public override void Execute(EditorContext context) {
        CellPosition before = context.GetSelection().GetPosition();
        base.Execute(context);
        // This command leaves the document marked unmodified.
        context.SetModified(false);
        context.GetHistory().RecordSelection(before, context.GetSelection().GetPosition(), false);
    }
}
