using TextEditorPlus.Actions;

/// <summary>
/// Runs an edit over the selection, or over the whole buffer when nothing is selected.
/// </summary>
public abstract class SelectionEditAction : EditAction
{
    protected EditorContext Context;

    public override void Execute(EditorContext x)
    {
        // When jyl() is true, nothing runs and Context is left unchanged.
        if (x.jyl())
        {
            return;
        }
        Context = x;
        // jzj() and jzk() bracket the range edit. Refresh happens only after both.
        x.jzj();
        if (x.jyp().jkh())
        {
            ApplyToRange(x.jyv(), x.jyp().jjz(), x.jyp().anh());
        }
        else
        {
            // The whole buffer is edited, from offset 0 up to kuv().
            ApplyToRange(x.jyv(), 0, x.jyv().kuv());
        }
        x.jyq().kfy();
        x.jzk();
        x.Refresh();
    }

    protected abstract void ApplyToRange(TextBuffer p0, int p1, int p2);
}
