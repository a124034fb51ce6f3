/*
 * Public fields for a key type node and a value type node, plus a dictionary of ConfigNode entries
 * that starts empty.
 */
using System.Collections.Generic;

public sealed class TypeMap
{
	public TypeMap()
	{
	}

	public ConfigNode keyType;

	public ConfigNode valueType;

	public Dictionary<ConfigNode, ConfigNode> entries = new Dictionary<ConfigNode, ConfigNode>();
}
