/// <summary>
/// A key and its value, shown as one row.
/// </summary>
public sealed class StringPair
{
    public string Key { get; set; }

    public string Value { get; set; }
}
