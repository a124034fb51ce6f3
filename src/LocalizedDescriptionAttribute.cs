using System.ComponentModel;

/// <summary>
/// Description attribute whose text is looked up in the localized strings.
/// </summary>
internal sealed class LocalizedDescriptionAttribute : DescriptionAttribute
{
    public LocalizedDescriptionAttribute(string description) : base(description)
    {
    }

    public override string Description
    {
        get
        {
            // The stored description is the lookup key. A null or empty result falls back to the
            // key text itself.
            string localized = LocalizedStrings.GetResourceManager().GetString(base.Description);
            if (!string.IsNullOrEmpty(localized))
            {
                return localized;
            }
            return base.Description;
        }
    }
}
