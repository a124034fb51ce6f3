using System.ComponentModel;

/// <summary>
/// Display name attribute whose text is looked up in the localized strings.
/// </summary>
internal sealed class LocalizedDisplayNameAttribute : DisplayNameAttribute
{
    public LocalizedDisplayNameAttribute(string displayName) : base(displayName)
    {
    }

    public override string DisplayName
    {
        get
        {
            string localized = LocalizedStrings.GetResourceManager().GetString(base.DisplayName);
            if (!string.IsNullOrEmpty(localized))
            {
                return localized;
            }
            return base.DisplayName;
        }
    }
}
