using System.Windows.Forms;
using TextEditorPlus.Actions;
using SD = System.Drawing;

public sealed class CopyAction : EditAction
{

	#region EditAction Members

	/// <summary>
	/// The selection is put on the clipboard, then the caret moves to its start and the selection
	/// is cleared inside one change; read-only editors are skipped.
	/// </summary>
	public override void Execute(EditorContext Area)
	{
		if (!Area.IsReadOnly)
		{
			if (Area.Selection.InSelection())
			{
				Clipboard.SetText(Area.Selection.SelectedText);
				Area.BeginChange();
				Area.Caret.Offset = Area.Selection.Offset;
				Area.Selection.Clear();
				Area.EndChange();
			}
		}
	}

	#endregion

}
