/// <summary>
/// The one-step left move that the selecting variant runs before widening the selection.
/// </summary>
public class SelectNextMatchAction : MoveCaretAction
{
}
