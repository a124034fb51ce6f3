/// <summary>
/// The horizontal alignment of a cell's text.
/// </summary>
public enum Alignment
{
    Left,
    Center
}
