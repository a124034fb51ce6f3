/// <summary>
/// A mutable set of formatting flags plus a prefix. Enabled and Visible start true, the other flags
/// false, and Prefix empty.
/// </summary>
public sealed class FormatOptions
{
    public string Prefix = string.Empty;

    public bool SkipEmpty;

    public bool Overwrite;

    public bool ReadOnly;

    public bool Enabled = true;

    public bool Visible = true;

    public bool Verbose;

    public FormatOptions()
    {
    }
}
