using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

/// <summary>
/// A parsed application manifest with the values the manifest editor's fields read and write.
/// Elements are found by local name within their parent, so a manifest that puts an element in
/// another schema version's namespace still reads; new elements take the namespace ItemLookup
/// gives for their name.
/// </summary>
public sealed class XmlConfigDocument
{
    private readonly XDocument document;

    private XmlConfigDocument(XDocument document)
    {
        this.document = document;
    }

    /// <summary>
    /// Line information is kept so validation can report the line of each finding.
    /// </summary>
    public static bool TryParse(string text, out XmlConfigDocument doc, out string message)
    {
        doc = null;
        message = null;
        try
        {
            doc = new XmlConfigDocument(XDocument.Parse(text, LoadOptions.SetLineInfo));
            return true;
        }
        catch (XmlException ex)
        {
            message = ex.Message;
            return false;
        }
    }

    public string ToXmlString()
    {
        string text = document.ToString();
        return document.Declaration == null ? text : document.Declaration + Environment.NewLine + text;
    }

    public XElement GetRoot()
    {
        return document.Root;
    }

    public string GetSetting(string key)
    {
        return GetAttributeValue(FindPath(false, StringTable.Get(2071063225)), key);
    }

    public void SetSetting(string key, string value)
    {
        SetAttributeValue(FindPath(value.Length > 0, StringTable.Get(2071063225)), key, value);
    }

    public string GetTitle()
    {
        XElement element = FindPath(false, StringTable.Get(2071063343));
        return element == null ? string.Empty : element.Value;
    }

    /// <summary>
    /// An empty title removes the element.
    /// </summary>
    public void SetTitle(string value)
    {
        XElement element = FindPath(value.Length > 0, StringTable.Get(2071063343));
        if (element == null)
        {
            return;
        }
        if (value.Length == 0)
        {
            element.Remove();
        }
        else
        {
            element.Value = value;
        }
    }

    public string GetPrimaryName()
    {
        return GetAttributeValue(FindExecutionLevel(false), StringTable.Get(2071063286));
    }

    public void SetPrimaryName(string value)
    {
        SetAttributeValue(FindExecutionLevel(value.Length > 0), StringTable.Get(2071063286), value);
    }

    public string GetPrimaryAlias()
    {
        return GetAttributeValue(FindExecutionLevel(false), StringTable.Get(2071063290));
    }

    public void SetPrimaryAlias(string value)
    {
        SetAttributeValue(FindExecutionLevel(value.Length > 0), StringTable.Get(2071063290), value);
    }

    public string GetCaption()
    {
        return GetAttributeValue(FindCompatibility(false, StringTable.Get(2071063190)), StringTable.Get(2071063181));
    }

    public void SetCaption(string value)
    {
        SetAttributeValue(FindCompatibility(value.Length > 0, StringTable.Get(2071063190)), StringTable.Get(2071063181), value);
    }

    /// <summary>
    /// A named item is a supported-system entry whose id is the key; ids compare ignoring case.
    /// </summary>
    public bool HasNamedItem(string key)
    {
        XElement application = FindCompatibility(false, null);
        return application != null && application.Elements().Any(item => IsNamedItem(item, key));
    }

    public void SetNamedItem(string key, bool value)
    {
        XElement application = FindCompatibility(value, null);
        if (application == null)
        {
            return;
        }
        if (!value)
        {
            application.Elements().Where(item => IsNamedItem(item, key)).Remove();
        }
        else if (!application.Elements().Any(item => IsNamedItem(item, key)))
        {
            XElement item = CreateElement(application, StringTable.Get(2071062574));
            item.SetAttributeValue(StringTable.Get(2071063181), key);
            application.Add(item);
        }
    }

    /// <summary>
    /// The entries are the settings block of the application element.
    /// </summary>
    public bool HasEntries()
    {
        return FindSettings(false) != null;
    }

    public void SetEntriesEnabled(bool value)
    {
        XElement settings = FindSettings(value);
        if (!value && settings != null)
        {
            settings.Remove();
        }
    }

    public string GetElementText(string key)
    {
        XElement element = FindChild(FindSettings(false), key);
        return element == null ? string.Empty : element.Value;
    }

    /// <summary>
    /// An empty value removes the entry.
    /// </summary>
    public void SetElementText(string key, string value)
    {
        XElement settings = FindSettings(value.Length > 0);
        XElement element = FindChild(settings, key);
        if (value.Length == 0)
        {
            if (element != null)
            {
                element.Remove();
            }
            return;
        }
        if (element == null)
        {
            element = CreateElement(settings, key);
            settings.Add(element);
        }
        element.Value = value;
    }

    /// <summary>
    /// A missing element or attribute reads as an empty string.
    /// </summary>
    public string GetAttributeValue(XElement element, string name)
    {
        XAttribute attribute = element == null ? null : element.Attribute(name);
        return attribute == null ? string.Empty : attribute.Value;
    }

    /// <summary>
    /// An empty value removes the attribute.
    /// </summary>
    public void SetAttributeValue(XElement element, string name, string value)
    {
        if (element != null)
        {
            element.SetAttributeValue(name, string.IsNullOrEmpty(value) ? null : value);
        }
    }

    /// <summary>
    /// Attributes whose schema lists fixed values start at the first of them; a setting entry
    /// starts with its first value as text.
    /// </summary>
    public XElement AppendElementWithDefaults(XElement parent, string name)
    {
        XElement element = CreateElement(parent, name);
        ItemLookup.ItemGroup group = ItemLookup.FindGroup(name, element.Name.NamespaceName);
        if (group != null)
        {
            foreach (ItemLookup.SchemaItem item in group.GetItems())
            {
                if (item.GetValues() != null)
                {
                    element.SetAttributeValue(item.GetName(), item.GetValues()[0]);
                }
            }
        }
        ItemLookup.OptionInfo option = ItemLookup.FindOption(name);
        if (group == null && option != null)
        {
            element.Value = option.GetAliases()[0];
        }
        parent.Add(element);
        return element;
    }

    public XComment AddComment(XElement parent, string text)
    {
        XComment comment = new XComment(text);
        parent.Add(comment);
        return comment;
    }

    /// <summary>
    /// Moves the node past its previous (step &lt; 0) or next sibling element or comment; returns
    /// false when there is none.
    /// </summary>
    public bool MoveNode(XNode node, int step)
    {
        if (node.Parent == null)
        {
            return false;
        }
        XNode target = step < 0 ? node.PreviousNode : node.NextNode;
        while (target is XText)
        {
            target = step < 0 ? target.PreviousNode : target.NextNode;
        }
        if (target == null)
        {
            return false;
        }
        node.Remove();
        if (step < 0)
        {
            target.AddBeforeSelf(node);
        }
        else
        {
            target.AddAfterSelf(node);
        }
        return true;
    }

    private XElement FindExecutionLevel(bool create)
    {
        return FindPath(create, StringTable.Get(2071063273), StringTable.Get(2071063065), StringTable.Get(2071063048), StringTable.Get(2071063248));
    }

    /// <summary>
    /// The compatibility application element, or the named child of it.
    /// </summary>
    private XElement FindCompatibility(bool create, string name)
    {
        return name == null
            ? FindPath(create, StringTable.Get(2071062865), StringTable.Get(2071062965))
            : FindPath(create, StringTable.Get(2071062865), StringTable.Get(2071062965), name);
    }

    private XElement FindSettings(bool create)
    {
        return FindPath(create, StringTable.Get(2071062965), StringTable.Get(2071062951));
    }

    private static bool IsNamedItem(XElement element, string key)
    {
        XAttribute id = element.Attribute(StringTable.Get(2071063181));
        return element.Name.LocalName == StringTable.Get(2071062574) && id != null && string.Equals(id.Value, key, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Walks the named children from the root; with create set, missing elements are added.
    /// </summary>
    private XElement FindPath(bool create, params string[] names)
    {
        XElement current = document.Root;
        foreach (string name in names)
        {
            if (current == null)
            {
                return null;
            }
            XElement child = FindChild(current, name);
            if (child == null && create)
            {
                child = CreateElement(current, name);
                current.Add(child);
            }
            current = child;
        }
        return current;
    }

    private static XElement FindChild(XElement parent, string name)
    {
        return parent == null ? null : parent.Elements().FirstOrDefault(item => item.Name.LocalName == name);
    }

    /// <summary>
    /// The namespace comes from the schema group of that name under the parent's namespace, or
    /// from the setting of that name; an unknown name takes the parent's namespace.
    /// </summary>
    private static XElement CreateElement(XElement parent, string name)
    {
        ItemLookup.ItemGroup group = ItemLookup.FindGroup(name, parent.Name.NamespaceName);
        ItemLookup.OptionInfo option = ItemLookup.FindOption(name);
        XNamespace ns = group != null ? group.GetKind() : option != null ? option.GetKind() : parent.Name.NamespaceName;
        return new XElement(ns + name);
    }
}
