public sealed class RefreshStateCommand : SelectNextCommand
{
    public RefreshStateCommand()
    {
    }

    /// <summary>
    /// The caret is taken before moving so the selection spans the old and the new position.
    /// </summary>
    public override void Execute(EditorContext project)
    {
        CellPosition selectedResourceInfo = project.GetCaret().GetPosition();
        base.Execute(project);
        project.SetExtending(false);
        project.GetSelection().SetRange(selectedResourceInfo, project.GetCaret().GetPosition(), false);
    }
}
