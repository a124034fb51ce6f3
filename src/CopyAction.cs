using System.Windows.Forms;
using TextEditorPlus.Actions;
using SD = System.Drawing;

public sealed class CopyAction : EditAction
{

	#region EditAction Members

	/// <summary>
	/// The selection is put on the clipboard, then its text is removed and the caret left at its
	/// start inside one change; read-only editors are skipped.
	/// </summary>
	public override void Execute(EditorContext Area)
	{
		if (!Area.IsReadOnly())
		{
			if (Area.GetSelection().HasSelection())
			{
				Clipboard.SetText(Area.GetSelection().GetSelectedText());
				Area.BeginUpdate();
				Area.DeleteSelection();
				Area.EndUpdate();
			}
		}
	}

	#endregion

}
