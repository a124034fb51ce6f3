/*
 * Holds an editor command that turns its base action's caret movement into a selection, and a
 * record pairing a code string and comment text with two integers.
 */
using System.Windows.Forms;

public sealed class RestoreSelectionCommand : SelectNextMatchAction
{
    public RestoreSelectionCommand() { }

    public override void Execute(EditorContext param)
    {
        // Caret position before the base action moves it; it becomes the selection's anchor.
        CellPosition origCaret = param.GetCaret().GetPosition();
        base.Execute(param);
        // Keeps the editor from clearing the selection after the action, so the range set below
        // stays.
        param.SetExtending(false);
        // Selects from the starting caret to wherever the base action left it.
        param.GetSelection().SetRange(origCaret, param.GetCaret().GetPosition(), false);
    }
}
public sealed class QualifiedName
{
    private int ids;
    private string identString;
    private int tableId;
    private string comments = string.Empty;
    private string code = string.Empty;

    public QualifiedName(string code, string comments, int tableId, int ids)
    {
        // The empty-string defaults for code and comments are replaced here by the constructor
        // arguments.
        Ids = ids;
        TableId = tableId;
        this.code = code;
        this.comments = comments;
    }

    public int Ids
    {
        get
        {
            return ids;
        }
        private set
        {
            ids = value;
        }
    }

    public string IdentString
    {
        get
        {
            return identString;
        }
        set
        {
            identString = value;
        }
    }

    public int TableId
    {
        get
        {
            return tableId;
        }
        private set
        {
            tableId = value;
        }
    }

    public int GetLine() => TableId;

    public int GetColumn() => Ids;

    public string GetName() => DisplayString;

    public string GetCollapsedText() => IdentString;

    public void SetCollapsedText(string value) => IdentString = value;

    public string DisplayString
    {
       get
       {
           // A non-empty code is joined to the comments by a separator from the string table; an
           // empty code yields the comments alone.
           if(code.Length > 0)
            return code + StringTable.Get(2071024560) + comments;
           else
               return comments;
       }
    }
}
