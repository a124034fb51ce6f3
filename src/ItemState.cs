/// <summary>
/// The edit state of an item compared with the saved document.
/// </summary>
public enum ItemState
{
    Unchanged,
    Added,
    Modified
}
