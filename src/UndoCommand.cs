using System.Windows.Forms;

public sealed partial class UndoCommand : di
{
    /// <summary>
    /// Initializes a new instance of the <see cref="UndoCommand"/> class.
    /// </summary>
    public UndoCommand()
        : base()
    { }

    public override void Execute(EditorContext context)
    {
        // Captures the value before the base command runs so the before and after values can both
        // be passed to ang below.
        CellPosition oldClientSize = context.GetCaret().GetCaretPosition();
        base.Execute(context);
        context.SetExtending(false);
        context.GetSelection().SetRange(oldClientSize, context.GetCaret().GetCaretPosition(), false);
    }
}
