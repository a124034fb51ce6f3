/*
 * Property-grid category attribute whose display text comes from the localized resource table
 * under the category name, falling back to the name itself when the lookup is missing or empty.
 */
using System.ComponentModel;

internal sealed class LocalizedCategoryAttribute : CategoryAttribute
{
    private readonly string categoryKey;

    public LocalizedCategoryAttribute(string category)
        : base(category)
    {
        categoryKey = category;
    }

    protected override string GetLocalizedString(string value)
    {
        string @string = LocalizedStrings.GetResourceManager().GetString(categoryKey);
        if (!string.IsNullOrEmpty(@string))
        {
            return @string;
        }

        return categoryKey;
    }
}
