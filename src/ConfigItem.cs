using System.Collections.Generic;

/// <summary>
/// One menu item as the menu preview reads it: flags are the item's option word (MENU) or type
/// (MENUEX), extraFlags its MENUEX state; a group holds its submenu in children.
/// </summary>
public sealed class ConfigItem
{
	public string title;

	public uint flags;

	public uint extraFlags;

	public uint commandId;

	public bool isGroup;

	public List<ConfigItem> children = new List<ConfigItem>();
}
