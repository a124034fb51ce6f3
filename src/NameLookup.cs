using System;
using System.Collections.Generic;

/// <summary>
/// Values by name, with names compared with or without case; a missing name gives null.
/// </summary>
public sealed class NameLookup
{
	private readonly Dictionary<string, object> items;

	public NameLookup(bool ignoreCase)
	{
		items = new Dictionary<string, object>(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
	}

	public object this[string name]
	{
		get
		{
			object value;
			items.TryGetValue(name, out value);
			return value;
		}
		set { items[name] = value; }
	}
}
