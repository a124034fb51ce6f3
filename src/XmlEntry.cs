/*
 * XmlEntry captures an XmlElement's inner text, a CellStyle built from that element, and an
 * optional boolean attribute. ElementTypeDescriptor exposes an XElement to property-grid style
 * consumers through ICustomTypeDescriptor. Its properties are the schema group's item names for
 * the element, followed by the element's other attributes that are not namespace declarations, and
 * each becomes an AttributePropertyDescriptor. DelegateCache lazily stores the two LINQ delegates
 * in static fields. PropertyContext carries the element, its group and the editor into each
 * descriptor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

public sealed class XmlEntry
{
    private readonly string text;
    private readonly CellStyle element;
    private readonly bool enabled;

    public XmlEntry(XmlElement source)
    {
        element = new CellStyle(source);
        text = source.InnerText;

        if (source.Attributes[StringTable.GetString(2070971048)] != null)
        {
            // bool.Parse accepts only "true" or "false" (case-insensitive, surrounding whitespace
            // allowed) and throws on any other value. When the attribute is absent, enabled stays
            // false.
            enabled = bool.Parse(source.Attributes[StringTable.GetString(2070971048)].InnerText);
        }
    }

    public string GetText()
    {
        return text;
    }

    public CellStyle GetElement()
    {
        return element;
    }

    public bool IsEnabled()
    {
        return enabled;
    }
}

internal sealed partial class ElementTypeDescriptor : ICustomTypeDescriptor
{
    private readonly XElement element;
    private readonly XmlConfigEditor editor;

    public ElementTypeDescriptor(XElement element, XmlConfigEditor editor)
    {
        this.element = element;
        this.editor = editor;
    }

    public PropertyDescriptorCollection GetProperties()
    {
        PropertyContext context = new PropertyContext();
        context.Owner = this;
        // Definition is null when no group matches the element's local name and namespace; then
        // only the element's own attributes are listed.
        context.Definition = ItemLookup.FindGroup(element.Name.LocalName, element.Name.NamespaceName);

        List<string> names = new List<string>();

        if (context.Definition != null)
        {
            names.AddRange(context.Definition.GetItems().Select(DelegateCache.NameSelector ?? (DelegateCache.NameSelector = DelegateCache.Instance.GetName)));
        }

        foreach (XAttribute attribute in element.Attributes().Where(DelegateCache.AttributeFilter ?? (DelegateCache.AttributeFilter = DelegateCache.Instance.IsIncluded)))
        {
            // Schema names come first and duplicates are skipped. For example, schema items a, b
            // and attributes b, c give a, b, c.
            if (!names.Contains(attribute.Name.LocalName))
            {
                names.Add(attribute.Name.LocalName);
            }
        }

        return new PropertyDescriptorCollection(names.Select<string, PropertyDescriptor>(context.CreateDescriptor).ToArray());
    }

    public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
    {
        // The attribute filter is ignored, and the full list is always returned.
        return GetProperties();
    }

    public AttributeCollection GetAttributes()
    {
        return AttributeCollection.Empty;
    }

    public string GetClassName()
    {
        return element.Name.LocalName;
    }

    public string GetComponentName()
    {
        return null;
    }

    public TypeConverter GetConverter()
    {
        return null;
    }

    public EventDescriptor GetDefaultEvent()
    {
        return null;
    }

    public PropertyDescriptor GetDefaultProperty()
    {
        return null;
    }

    public object GetEditor(Type editorBaseType)
    {
        return null;
    }

    public EventDescriptorCollection GetEvents()
    {
        return EventDescriptorCollection.Empty;
    }

    public EventDescriptorCollection GetEvents(Attribute[] attributes)
    {
        return EventDescriptorCollection.Empty;
    }

    public object GetPropertyOwner(PropertyDescriptor pd)
    {
        // The descriptor itself is reported as the owner of every property.
        return this;
    }

    [Serializable]
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// These delegates are filled on first use in GetProperties and reused afterwards.
        /// </summary>
        public static Func<ItemLookup.SchemaItem, string> NameSelector;
        public static Func<XAttribute, bool> AttributeFilter;
        public static readonly DelegateCache Instance = new DelegateCache();

        public DelegateCache()
        {
        }

        public string GetName(ItemLookup.SchemaItem item)
        {
            return item.GetName();
        }

        /// <summary>
        /// Namespace declarations are not shown as properties.
        /// </summary>
        public bool IsIncluded(XAttribute attribute)
        {
            return !attribute.IsNamespaceDeclaration;
        }
    }

    private sealed partial class PropertyContext
    {
        public ElementTypeDescriptor Owner;
        public ItemLookup.ItemGroup Definition;

        public PropertyContext()
        {
        }

        public PropertyDescriptor CreateDescriptor(string name)
        {
            // Every descriptor shares the same element, group and editor; only the name differs.
            return new AttributePropertyDescriptor(Owner.element, name, Definition, Owner.editor);
        }
    }
}
