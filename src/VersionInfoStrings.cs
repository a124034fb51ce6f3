/// <summary>
/// Holds version text fields that all start as empty strings, plus four flags that start as false.
/// </summary>
public sealed class VersionInfoStrings
{
    public string title = string.Empty;
    public string author = string.Empty;
    public string company = string.Empty;
    public string product = string.Empty;
    public bool isEnabled;
    public bool isHidden;
    public bool isReadOnly;
    public bool isSystem;
    public string copyright = string.Empty;
    public string description = string.Empty;
    public string version = string.Empty;
    public string comments = string.Empty;
}
