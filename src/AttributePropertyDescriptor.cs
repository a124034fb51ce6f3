/*
 * Exposes one XML attribute of an element as a string property that a property-grid style editor
 * can read and edit. Reads come straight from the element, while writes go through the editor so
 * it applies the change. The optional item group supplies schema choices for the converter. The
 * editor's baseline decides whether the value counts as changed.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

internal sealed class AttributePropertyDescriptor : PropertyDescriptor
{
	private readonly XElement element;

	private readonly string attributeName;

	private readonly ItemLookup.ItemGroup group;

	private readonly XmlConfigEditor editor;

	public override Type PropertyType => typeof(string);

	public override Type ComponentType => typeof(ElementTypeDescriptor);

	public override bool IsReadOnly => false;

	public override TypeConverter Converter
	{
		get
		{
			// Finds the schema item whose name equals this attribute; with no group or no such
			// item, the default converter is used.
			ItemLookup.SchemaItem schemaItem = ((group == null) ? null : group.GetItems().FirstOrDefault(MatchesName));
			if (schemaItem == null || schemaItem.GetValues() == null)
			{
				return base.Converter;
			}
			// A schema item that lists values gets a converter built from those values.
			return new StringListConverter(schemaItem.GetValues());
		}
	}

	/// <summary>
	/// The property is grouped under a category named after the element's local name.
	/// </summary>
	public AttributePropertyDescriptor(XElement ele, string propertyName, ItemLookup.ItemGroup resourceDescription, XmlConfigEditor schema)
		: base(propertyName, new Attribute[1]
		{
			new CategoryAttribute(ele.Name.LocalName)
		})
	{
		element = ele;
		attributeName = propertyName;
		group = resourceDescription;
		editor = schema;
	}

	public override object GetValue(object component)
	{
		XAttribute xAttribute = element.Attribute(attributeName);
		if (xAttribute != null)
		{
			return xAttribute.Value;
		}
		// A missing attribute reads as an empty string, so absent and empty values look the same
		// to callers.
		return string.Empty;
	}

	public override void SetValue(object component, object value)
	{
		// A null value is written as an empty string.
		editor.UpdateElement(element, attributeName, (value != null) ? value.ToString() : string.Empty);
	}

	public override bool CanResetValue(object component)
	{
		return false;
	}

	public override void ResetValue(object component)
	{
	}

	public override bool ShouldSerializeValue(object component)
	{
		string text = (string)GetValue(component);
		string text2 = editor.ReadFromBaseline(element, attributeName);
		if (text2 != null)
		{
			// No baseline value means the property is never reported as changed.
			return text != text2;
		}
		return false;
	}

	private bool MatchesName(ItemLookup.SchemaItem x)
	{
		return x.GetName() == attributeName;
	}
}
