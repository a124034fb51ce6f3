/*
 * Moves the caret one visual line up by turning its current pixel spot into a point one line
 * higher. That point is mapped back to a text position, and the view is scrolled to the caret.
 */
using System.Drawing;

public class EditActionBase : TextEditorPlus.Actions.EditAction {
    public EditActionBase() {
    }

    public override void Execute(EditorContext context) {
        CellPosition caret = context.GetCaret().GetPosition();
        int characterLine = caret.Row;
        int characterWidth = context.GetDocument().GetVisibleLine(characterLine);
        // Nothing moves on the first visible line.
        if(characterWidth > 0) {
            Point position = new Point(context.GetCharacterX(characterLine, caret.Column), context.GetTextArea().Y + (characterWidth - 1) * context.GetCharacterHeight() - context.GetAutoScrollPosition().Y);
            context.GetCaret().SetPosition(context.GetLocationAtClientPoint(position));
            context.ScrollToCaret();
        }
    }
}
