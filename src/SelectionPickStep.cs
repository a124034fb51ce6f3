/// <summary>
/// Moves the caret backward: at column 0 the base move runs unchanged; otherwise the target is the
/// offset SourceTextHelper.SkipRunBackward returns for the caret. If a pinned range is found at
/// that target, the caret goes to the range's start when it already sits at that range's end, and
/// to the range's end otherwise; the view then scrolls to the caret.
/// </summary>
public class SelectionPickStep : MoveCaretAction
{
    public override void Execute(EditorContext param)
    {
        CellPosition target;
        CellPosition caret = param.GetCaret().GetPosition();

        if (param.GetCaret().GetColumn() == 0)
        {
            base.Execute(param);
            return;
        }

        param.GetCaret().ValidateCaret();
        int offset = SourceTextHelper.SkipRunBackward(param.GetBuffer(), param.GetCaret().GetOffset());
        target = param.GetBuffer().OffsetToPosition(offset);

        foreach (TextRange range in param.GetBuffer().GetRanges().GetRangesAt(target.Row, target.Column))
        {
            if (range.IsPinned())
            {
                if (caret.Column == range.GetEndColumn() && caret.Row == range.GetEndLine())
                {
                    target = new CellPosition(range.GetStartColumn(), range.GetStartLine());
                    break;
                }
                target = new CellPosition(range.GetEndColumn(), range.GetEndLine());
                break;
            }
        }

        param.GetCaret().SetPosition(target);
        param.ScrollToCaret();
    }
}
