using TextEditorPlus.Actions;

/// <summary>
/// Runs an edit over the selection, or over the whole buffer when nothing is selected.
/// </summary>
public abstract class SelectionEditAction : EditAction
{
    protected EditorContext Context;

    public override void Execute(EditorContext x)
    {
        // When IsReadOnly() is true, nothing runs and Context is left unchanged.
        if (x.IsReadOnly())
        {
            return;
        }
        Context = x;
        // BeginUpdate() and EndUpdate() bracket the range edit. Refresh happens only after both.
        x.BeginUpdate();
        if (x.GetSelection().HasSelection())
        {
            ApplyToRange(x.GetDocument(), x.GetSelection().GetStartIndex(), x.GetSelection().GetLength());
        }
        else
        {
            // The whole buffer is edited, from offset 0 up to GetLength().
            ApplyToRange(x.GetDocument(), 0, x.GetDocument().GetLength());
        }
        x.GetCaret().ValidateCaret();
        x.EndUpdate();
        x.Refresh();
    }

    protected abstract void ApplyToRange(TextBuffer p0, int p1, int p2);
}
