using System.Windows.Forms;
using TextEditorPlus.Actions;

/// <summary>
/// Puts the selected text on the clipboard; the selection stays.
/// </summary>
public sealed class ClipboardCopyAction : EditAction
{
	public override void Execute(EditorContext context)
	{
		context.SetExtending(false);
		if (context.GetSelection().HasSelection())
		{
			Clipboard.SetText(context.GetSelection().GetSelectedText());
		}
	}
}
