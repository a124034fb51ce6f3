/*
 * Edit action whose Execute does nothing, leaving the editor context untouched.
 */
using TextEditorPlus.Actions;

public sealed class NoOpEditAction : EditAction
{
    public NoOpEditAction()
    {
    }

    #region EditAction members

    public override void Execute(EditorContext editor)
    {
    }

    #endregion
}
