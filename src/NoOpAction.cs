/*
 * Editor action whose Execute does nothing, leaving the editor context unchanged.
 */
using System.Windows.Forms;
using TextEditorPlus.Actions;
using SD = System.Drawing;

public sealed class NoOpAction : EditAction
{

	#region EditAction Members

	public override void Execute(EditorContext Area)
	{
	}

	#endregion
}
