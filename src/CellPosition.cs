/*
 * Holds a column and row pair with value equality and row-major ordering; the parameterless
 * constructor sets (-1,-1) to mark an unset position.
 */
using System;

public sealed class CellPosition:IComparable<CellPosition>,IEquatable<CellPosition>
{
    private int column,row;
    public CellPosition(){Column=-1;Row=-1;}
    public CellPosition(int columnValue,int rowValue){Column=columnValue;Row=rowValue;}
    public int Column{get{return column;}set{column=value;}}
    public int Row{get{return row;}set{row=value;}}
    public int RowIndex{get{return Row;}set{Row=value;}}
    public int ColumnIndex{get{return Column;}set{Column=value;}}
    /// <summary>
    /// A position is valid only when both coordinates are zero or more.
    /// </summary>
    public bool IsValid(){return Column>=0&&Row>=0;}
    /// <summary>
    /// For (1,2) this gives 397^2 = 399.
    /// </summary>
    public override int GetHashCode(){return Column*397^Row;}
    public override bool Equals(object other){if(!(other is CellPosition)){return false;}return (CellPosition)other==this;}
    public bool Equals(CellPosition other){return this==other;}
    /// <summary>
    /// Both operands must be non-null, since the operators read their fields directly.
    /// </summary>
    public static bool operator ==(CellPosition left,CellPosition right){return left.Column==right.Column&&left.Row==right.Row;}
    public static bool operator !=(CellPosition left,CellPosition right){return left.Column!=right.Column||left.Row!=right.Row;}
    /// <summary>
    /// Rows compare first, so (5,1) is less than (0,2); columns break ties only within the same
    /// row.
    /// </summary>
    public static bool operator <(CellPosition left,CellPosition right){if(left.Row<right.Row){return true;}return left.Row==right.Row&&left.Column<right.Column;}
    public static bool operator >(CellPosition left,CellPosition right){if(left.Row>right.Row){return true;}return left.Row==right.Row&&left.Column>right.Column;}
    public static bool operator <=(CellPosition left,CellPosition right){return !(left>right);}public static bool operator >=(CellPosition left,CellPosition right){return !(left<right);}
    /// <summary>
    /// Returns -1, 0 or 1 using the same row-major order as the operators.
    /// </summary>
    public int CompareTo(CellPosition other){if(this==other){return 0;}if(this<other){return -1;}return 1;}
}
