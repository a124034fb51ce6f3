using System.Drawing;

public class EditActionBase : TextEditorPlus.Actions.EditAction {
    public EditActionBase() {
    }

    public override void Execute(EditorContext context) {
        CellPosition caret = context.GetSelection().GetLastCaret();
        int characterLine = caret.Row();
        int characterWidth = context.GetVisibleText().GetLineLength(characterLine);
        // Nothing moves when the caret's line is empty.
        if(characterWidth > 0) {
            // The caret column is kept. The pixel point is mapped back to a text index with the
            // scroll offset taken out.
            Point position = new Point(context.GetCharacterX(characterLine, caret.Column()), context.GetTextArea().Y + (characterWidth - 1) * context.GetCharacterHeight() - context.GetAutoScrollPosition().Y);
            context.GetSelection().MoveTo(context.PositionToIndex(position));
            context.ScrollToCaret();
        }
    }
}
