using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

/// <summary>
/// Checks a manifest against the ItemLookup schema: the root element, unknown elements and
/// attributes, and values outside an attribute's or setting's fixed list.
/// </summary>
public static class ConfigValidator
{
    public static List<ResourceEntry> Validate(XmlConfigDocument doc)
    {
        List<ResourceEntry> issues = new List<ResourceEntry>();
        XElement root = doc.GetRoot();
        if (root.Name.LocalName != StringTable.Get(2071062681) || root.Name.NamespaceName != StringTable.Get(2071062664))
        {
            Add(issues, DiagnosticLevel.Error, string.Format(LocalizedStrings.ManifestRootError(), root.Name.LocalName), root);
        }
        foreach (XElement element in root.DescendantsAndSelf())
        {
            ItemLookup.ItemGroup group = ItemLookup.FindGroup(element.Name.LocalName, element.Name.NamespaceName);
            ItemLookup.OptionInfo option = ItemLookup.FindOption(element.Name.LocalName);
            if (group == null && option == null)
            {
                Add(issues, DiagnosticLevel.Warning, string.Format(LocalizedStrings.ManifestUnknownElement(), element.Name.LocalName), element);
                continue;
            }
            if (group == null)
            {
                // A setting's text must be one of its listed values; settings with one listed value
                // take free text.
                if (option.GetAliases().Length > 1 && !option.GetAliases().Contains(element.Value.Trim()))
                {
                    Add(issues, DiagnosticLevel.Warning, string.Format(LocalizedStrings.ManifestInvalidValue(), element.Value.Trim(), element.Name.LocalName), element);
                }
                continue;
            }
            foreach (XAttribute attribute in element.Attributes().Where(item => !item.IsNamespaceDeclaration))
            {
                ItemLookup.SchemaItem item = group.GetItems().FirstOrDefault(x => x.GetName() == attribute.Name.LocalName);
                if (item == null)
                {
                    Add(issues, DiagnosticLevel.Info, string.Format(LocalizedStrings.ManifestUnknownAttribute(), attribute.Name.LocalName, element.Name.LocalName), attribute);
                }
                else if (item.GetValues() != null && !item.GetValues().Contains(attribute.Value))
                {
                    Add(issues, DiagnosticLevel.Warning, string.Format(LocalizedStrings.ManifestInvalidValue(), attribute.Value, attribute.Name.LocalName), attribute);
                }
            }
        }
        return issues;
    }

    /// <summary>
    /// The line comes from the parsed text; nodes added since have none and get 0.
    /// </summary>
    private static void Add(List<ResourceEntry> issues, DiagnosticLevel level, string message, XObject target)
    {
        ResourceEntry issue = new ResourceEntry(level, message, target, null);
        issue.SetIndex(((IXmlLineInfo)target).LineNumber);
        issues.Add(issue);
    }
}
