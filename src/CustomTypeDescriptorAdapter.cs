using System;
using System.Collections.Generic;
using System.ComponentModel;

internal sealed class CustomTypeDescriptorAdapter : ICustomTypeDescriptor
{
	private readonly DesignerForm gnf;
	private readonly MatchCandidate gng;
	
	public CustomTypeDescriptorAdapter(DesignerForm designer, MatchCandidate candidate)
	{
		gnf = designer;
		gng = candidate;
	}
	
	public AttributeCollection GetAttributes()
	{
		return AttributeCollection.Empty;
	}
	
	public string GetClassName()
	{
		if (gng.Source!=null) {
			return gng.Source.Name;
		}
		return string.Empty;
	}
	
	public string GetComponentName()
	{
		if (gng.Source!=null) {
			return gng.Source.Description;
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
		return GetProperties();
	}
	
	public PropertyDescriptorCollection GetProperties()
	{
		List<PropertyDescriptor> List = new List<PropertyDescriptor>();
		// Priority order: a single indexed item of the target, then the pattern fields, then the
		// source fields; an index out of range falls through to the next case.
		if (gng.Index>=0 && gng.Target!=null && gng.Target.Value.Children!=null && gng.Index<gng.Target.Value.Children.Count) {
			List.Add(new NodePropertyDescriptor(gnf, gng, gng.Target, gng.Target.Value.Children[gng.Index], StringTable.Get(2071050695)));
		} else if (gng.Pattern!=null) {
			for (int i = 0; i<gng.Pattern.Items.Count; i++) {
				List.Add(new NodePropertyDescriptor(gnf, gng, gng.Pattern.Items[i], gng.Pattern.Items[i].Value, gng.Pattern.Items[i].Name));
			}
		} else if (gng.Source!=null) {
			for (int i = 0; i<gng.Source.Attributes.Count; i++) {
				ComponentField field = gng.Source.Attributes[i];
				List.Add(new NodePropertyDescriptor(gnf, gng, field, field.Value, field.Name));
			}
		}
		return new PropertyDescriptorCollection(List.ToArray());
	}
	
	public object GetPropertyOwner(PropertyDescriptor pd)
	{
		// The adapter itself is the owner that descriptors receive, not the wrapped candidate.
		return this;
	}
}
