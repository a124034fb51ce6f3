/*
 * Describes a match candidate to property-grid consumers as a flat set of property descriptors,
 * with no attributes, events, converter or editor. GetProperties uses exactly one source: the
 * target's child at the candidate's index when that index is in range, else every pattern item,
 * else every attribute of the source, and otherwise returns an empty collection. The designer and
 * candidate are handed on to each descriptor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

internal sealed class CustomTypeDescriptorAdapter : ICustomTypeDescriptor
{
	private readonly DesignerForm designer;
	private readonly MatchCandidate candidate;
	
	public CustomTypeDescriptorAdapter(DesignerForm designer, MatchCandidate candidate)
	{
		this.designer = designer;
		this.candidate = candidate;
	}
	
	public AttributeCollection GetAttributes()
	{
		return AttributeCollection.Empty;
	}
	
	public string GetClassName()
	{
		// Without a source, both the class name and the component name are empty strings.
		if (candidate.Source!=null) {
			return candidate.Source.Name;
		}
		return string.Empty;
	}
	
	public string GetComponentName()
	{
		if (candidate.Source!=null) {
			return candidate.Source.Description;
		}
		return string.Empty;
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
	
	public EventDescriptorCollection GetEvents(Attribute[] attributes)
	{
		return EventDescriptorCollection.Empty;
	}
	
	public EventDescriptorCollection GetEvents()
	{
		return EventDescriptorCollection.Empty;
	}
	
	public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
	{
		// The attribute filter is ignored, so filtered and unfiltered requests return the same
		// descriptors.
		return GetProperties();
	}
	
	public PropertyDescriptorCollection GetProperties()
	{
		List<PropertyDescriptor> List = new List<PropertyDescriptor>();
		// Example: with index 2 and three children, one descriptor for child 2 is returned; an
		// index of 3 or a negative index falls through to the pattern and source branches.
		if (candidate.Index>=0 && candidate.Target!=null && candidate.Target.Value.Children!=null && candidate.Index<candidate.Target.Value.Children.Count) {
			List.Add(new NodePropertyDescriptor(designer, candidate, candidate.Target, candidate.Target.Value.Children[candidate.Index], StringTable.Get(2071050695)));
		} else if (candidate.Pattern!=null) {
			for (int i = 0; i<candidate.Pattern.Items.Count; i++) {
				List.Add(new NodePropertyDescriptor(designer, candidate, candidate.Pattern.Items[i], candidate.Pattern.Items[i].Value, candidate.Pattern.Items[i].Name));
			}
		} else if (candidate.Source!=null) {
			for (int i = 0; i<candidate.Source.Attributes.Count; i++) {
				ComponentField field = candidate.Source.Attributes[i];
				List.Add(new NodePropertyDescriptor(designer, candidate, field, field.Value, field.Name));
			}
		}
		return new PropertyDescriptorCollection(List.ToArray());
	}
	
	public object GetPropertyOwner(PropertyDescriptor pd)
	{
		// The adapter itself is reported as the owner of every descriptor it creates.
		return this;
	}
}
