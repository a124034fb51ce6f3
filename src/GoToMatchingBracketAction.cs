/*
 * Moves the caret to the other bracket of the pair that the editor reports as matching, and does
 * nothing when there is no pair. A caret at the open bracket goes to the close bracket, and any
 * other caret goes to the open one. The BracketMatchingStyle setting decides whether the caret
 * lands just after the bracket or on it.
 */
using TextEditorPlus.Actions;
using TextEditorPlus.Common;

public sealed class GoToMatchingBracketAction : EditAction
{
	public GoToMatchingBracketAction()
	{
	}

	public override void Execute(EditorContext textBoxEdit)
	{
		BracketPair matchingBracket = textBoxEdit.GetMatchingBracket();
		if (matchingBracket == null)
		{
			return;
		}
		// Bracket columns are shifted one to the right, so a caret just after the open bracket
		// counts as being at it. An open bracket in column 4 is compared against caret column 5.
		CellPosition tPoint = new CellPosition(matchingBracket.GetOpenPosition().Column + 1, matchingBracket.GetOpenPosition().Row);
		CellPosition tPoint2 = new CellPosition(matchingBracket.GetClosePosition().Column + 1, matchingBracket.GetClosePosition().Row);
		if (tPoint == textBoxEdit.GetCaret().GetPosition())
		{
			if (EditorSettings.GetCurrent().BracketMatchingStyle == BracketMatchingStyle.After)
			{
				textBoxEdit.GetCaret().SetPosition(tPoint2);
			}
			else
			{
				// Styles other than After remove the shift, so the caret lands on the bracket's
				// own column.
				textBoxEdit.GetCaret().SetPosition(new CellPosition(tPoint2.Column - 1, tPoint2.Row));
			}
		}
		else if (EditorSettings.GetCurrent().BracketMatchingStyle == BracketMatchingStyle.After)
		{
			textBoxEdit.GetCaret().SetPosition(tPoint);
		}
		else
		{
			textBoxEdit.GetCaret().SetPosition(new CellPosition(tPoint.Column - 1, tPoint.Row));
		}
		textBoxEdit.UpdateCaret();
	}
}
