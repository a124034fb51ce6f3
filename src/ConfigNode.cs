/*
 * Keeps a tree node's attribute fields, child nodes and parent link, and offers typed access to
 * the attributes. Every lookup goes through FindAttribute, a case-insensitive scan that returns
 * the first match. Getters return null or the caller's default when the attribute is missing or
 * has the wrong kind. Setters either add a new field or update the one found, and set IsModified.
 */
using System;
using System.Collections.Generic;

public sealed class ConfigNode
{
	public string Description = string.Empty;
	public int Index;
	public int Depth;
	public List<ComponentField> Attributes;
	public byte[] Data;
	public List<ConfigNode> Children;
	/// <summary>
	/// Both attribute setters set this flag, and nothing here clears it.
	/// </summary>
	public bool IsModified;
	public byte[] ExtraData;
	public ConfigNode Parent;
	public string Name = string.Empty;
	public bool IsHidden;
	public ConfigNode()
	{
		// Both lists are created here, so the accessors scan them without null checks.
		Attributes = new List<ComponentField>();
		Children = new List<ConfigNode>();
	}


	//得到该属性键值
	public ComponentField FindAttribute(string x)
	{
		for (int i = 0; i < Attributes.Count; i++)
		{
			// If two names differ only by case, only the first is ever read or updated.
			if (string.Equals(Attributes[i].Name, x, StringComparison.OrdinalIgnoreCase))
			{
				return Attributes[i];
			}
		}

		return null;
	}


	//得到该属性键值(Int32)
	public int GetIntAttribute(string x, int y)
	{
		ComponentField field = FindAttribute(x);
		if (field == null || !AttributeValues.IsInteger(field.Value))
		{
			return y;
		}
		// The integer lives in Offset, which is also where SetIntAttribute puts it when it creates
		// a new Int32 field.
		return (int)field.Value.Offset;
	}


	//得到该属性键值(字符串)
	public string GetStringAttribute(string x)
	{
		ComponentField field = FindAttribute(x);
		if (field == null)
		{
			return null;
		}
		// Ident values are read as text along with the string kinds, and every other kind gives
		// null; a null Label reads as an empty string.
		if (!field.Value.IsStringKind() && field.Value.Kind != ValueTag.Ident)
		{
			return null;
		}
		return field.Value.Label ?? string.Empty;
	}


	//得到该属性键值(字符串)，如果不存在就返回缺省值
	public string GetStringAttributeOr(string x, string y)
	{
		string text = GetStringAttribute(x);
		// The fallback is used only when the attribute gives no text.
		if (text != null)
		{
			return text;
		}
		return y;
	}


	//得到该属性键值(true/false)
	public bool? GetBoolAttribute(string x)
	{
		ComponentField field = FindAttribute(x);
		if (field == null)
		{
			return null;
		}
		if (field.Value.Kind == ValueTag.True)
		{
			return true;
		}
		if (field.Value.Kind == ValueTag.False)
		{
			return false;
		}
		// Any kind other than True or False gives null, just as a missing attribute does.
		return null;
	}


	//设置 Int32 类型属性键
	public void SetIntAttribute(string x, int y)
	{
		ComponentField field = FindAttribute(x);
		if (field == null)
		{
			field = new ComponentField
			{
				Name = x,
				Value = new ValueDescriptor { Kind = ValueTag.Int32, IsEnabled = false, Offset = y }
			};
			Attributes.Add(field);
		}
		else
		{
			AttributeValues.SetValue(field.Value, y);
		}
		IsModified = true;
	}


	//设置字符串属性键
	public void SetStringAttribute(string x, string y)
	{
		ComponentField field = FindAttribute(x);
		if (field == null)
		{
			field = new ComponentField
			{
				Name = x,
				Value = new ValueDescriptor { Kind = ValueTag.LString, IsEnabled = false, Label = y ?? string.Empty }
			};
			Attributes.Add(field);
			IsModified = true;
		}
		else
		{
			// Null is stored as empty text, so a later GetStringAttribute returns an empty string,
			// not null.
			AttributeValues.SetValue(field.Value, y ?? string.Empty);
			IsModified = true;
		}
	}

}
