using System.Windows.Forms;
using System.Xml.XPath;

public sealed partial class RedoCommand : CaretSyncAction
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RedoCommand"/> class.
    /// </summary>
    public RedoCommand()
        : base()
    { }

    public override void Execute(EditorContext context)
    {
        // Captures the value before the base action runs so ang receives both the old and the new
        // value.
        CellPosition oldClientSize = context.GetCaret().GetCaretPosition();
        base.Execute(context);
        context.SetExtending(false);
        context.GetSelection().SetRange(oldClientSize, context.GetCaret().GetCaretPosition(), false);
    }
}
