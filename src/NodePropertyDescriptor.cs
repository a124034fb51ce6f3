using System;
using System.ComponentModel;

/// <summary>
/// One form property in the designer's property grid. Reads come from the value itself; writes go
/// through DesignerForm.SetEntryValue, which also keeps the form tree and the preview in step.
/// </summary>
internal sealed class NodePropertyDescriptor : PropertyDescriptor
{
	private readonly DesignerForm designer;
	private readonly MatchCandidate candidate;
	private readonly ComponentField field;
	private readonly ValueDescriptor value;

	public NodePropertyDescriptor(DesignerForm designer, MatchCandidate candidate, ComponentField field, ValueDescriptor value, string name)
		: base(name, null)
	{
		this.designer = designer;
		this.candidate = candidate;
		this.field = field;
		this.value = value;
	}

	public override Type ComponentType
	{
		get { return typeof(CustomTypeDescriptorAdapter); }
	}

	/// <summary>
	/// Only single scalar or set values are edited; lists, collections and binary data are shown
	/// by their summary text.
	/// </summary>
	public override bool IsReadOnly
	{
		get { return !DesignerForm.IsSimpleValue(this.value); }
	}

	public override Type PropertyType
	{
		get
		{
			switch (this.value.Kind)
			{
			case ValueTag.False:
			case ValueTag.True:
				return typeof(bool);
			case ValueTag.Int8:
			case ValueTag.Int16:
			case ValueTag.Int32:
			case ValueTag.Int64:
				return typeof(int);
			case ValueTag.Extended:
			case ValueTag.Single:
			case ValueTag.Currency:
			case ValueTag.Date:
			case ValueTag.Double:
				return typeof(double);
			default:
				return typeof(string);
			}
		}
	}

	public override object GetValue(object component)
	{
		Type type = this.PropertyType;
		if (type == typeof(bool))
		{
			return this.value.Kind == ValueTag.True;
		}
		if (type == typeof(int))
		{
			return (int)this.value.Offset;
		}
		if (type == typeof(double))
		{
			return this.value.Ratio;
		}
		return DesignerForm.FormatLiteral(this.value);
	}

	public override void SetValue(object component, object newValue)
	{
		this.designer.SetEntryValue(this.candidate, this.field, newValue);
		this.OnValueChanged(component, EventArgs.Empty);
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
		return false;
	}
}
