/*
 * Toggles all foldings together: if any is pinned, all are unpinned; otherwise all are pinned.
 * Listeners are then notified.
 */
using System;

public sealed class ToggleAllEditAction:TextEditorPlus.Actions.EditAction
{
    public ToggleAllEditAction(){}
    public override void Execute(EditorContext context)
    {
        bool pin=true;
        foreach(var range in context.GetDocument().GetFoldingManager().GetFoldings()){if(range.IsPinned()){pin=false;break;}}
        foreach(var item in context.GetDocument().GetFoldingManager().GetFoldings()){item.SetPinned(pin);}
        // Raised once, after all foldings have changed.
        context.GetDocument().GetFoldingManager().NotifyRangesChanged(EventArgs.Empty);
    }
}
