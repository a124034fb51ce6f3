/*
 * Sets each folding's pinned flag to whether its status is Selected or PartiallySelected, then
 * raises one change notification afterward.
 */
using System;
using System.Windows.Forms;

using TextEditorPlus.Actions;

public sealed class ClearMarksAction : EditAction
{
	public override void Execute(EditorContext e){
		foreach (TextRange line in e.GetDocument().GetFoldingManager().GetFoldings()) {
			line.SetPinned(line.GetKind() == ItemStatus.Selected || line.GetKind() == ItemStatus.PartiallySelected);
		}
		e.GetDocument().GetFoldingManager().NotifyRangesChanged(EventArgs.Empty);
	}
}
