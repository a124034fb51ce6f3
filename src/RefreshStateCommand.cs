public sealed class RefreshStateCommand : SelectNextCommand
{
    public RefreshStateCommand()
    {
    }

    /// <summary>
    /// The cursor is taken before moving so the navigator gets both the old and the new position.
    /// </summary>
    public override void Execute(EditorContext project)
    {
        CellPosition selectedResourceInfo = project.GetCursor().GetPosition();
        base.Execute(project);
        project.RefreshState(false);
        project.GetNavigator().Navigate(selectedResourceInfo, project.GetCursor().GetPosition(), false);
    }
}
