/*
 * Shows menu resource bytes as a live menu bar. On load the bytes are decoded, the items of either
 * menu format are copied into one ConfigItem tree, and that tree is turned into toolstrip items.
 * The ReadItems overloads walk their format recursively, putting popup children into item.children
 * and marking separators with the 0x800 bit so later code tests one bit for both formats.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// Read-only preview of a menu resource: the menu is read through the menu codec and shown as a
/// working menu bar.
/// </summary>
public sealed partial class PolicyTreeEditor : BinaryDocumentView
{
	private readonly MenuStrip menuStrip = new MenuStrip();

	private byte[] data;

	private bool isAlternateFormat;

	private List<ConfigItem> items = new List<ConfigItem>();

	public PolicyTreeEditor()
	{
		menuStrip.Dock = DockStyle.Top;
		menuStrip.ShowItemToolTips = true;
		Controls.Add(menuStrip);
	}

	protected override void OnBytesLoaded(byte[] x)
	{
		// A null load is kept as an empty array, which ReadOriginalBytes then returns.
		data = x ?? new byte[0];
		menuStrip.Items.Clear();
		items = new List<ConfigItem>();
		PointerSerializer menu = LoadAs<MenuResource>(data).GetMenuData();
		PopupMenu extended = menu as PopupMenu;
		isAlternateFormat = extended != null;
		if (extended != null)
		{
			ReadItems(extended.GetItems(), items);
		}
		else
		{
			// Anything not a PopupMenu is cast to PacketRecord, which throws InvalidCastException
			// for any other type.
			ReadItems(((PacketRecord)menu).GetPayload(), items);
		}
		foreach (ToolStripItem item in BuildMenuItems(items))
		{
			menuStrip.Items.Add(item);
		}
	}

	protected override byte[] ReadOriginalBytes()
	{
		return data ?? new byte[0];
	}

	private static void ReadItems(MenuItemList list, List<ConfigItem> target)
	{
		foreach (Header header in list)
		{
			ConfigItem item = new ConfigItem();
			item.title = header.GetText() ?? string.Empty;
			item.flags = (uint)header.GetFlags();
			MenuItemEntry entry = header as MenuItemEntry;
			MenuPopupNode popup = header as MenuPopupNode;
			if (entry != null)
			{
				item.commandId = entry.GetMenuId();
				if (entry.IsSeparator())
				{
					// A normal-format separator gets the 0x800 bit so IsPlaceholder can find it
					// the same way as an extended one.
					item.flags |= 2048U;
				}
			}
			else if (popup != null)
			{
				item.isGroup = true;
				ReadItems(popup.GetBody(), item.children);
			}
			target.Add(item);
		}
	}

	private static void ReadItems(MenuItemList2 list, List<ConfigItem> target)
	{
		foreach (MenuItemResource resource in list)
		{
			ConfigItem item = new ConfigItem();
			item.title = resource.GetItemText() ?? string.Empty;
			item.flags = resource.GetItemType();
			// Extended items keep type and state apart: type goes to flags, where the separator
			// bit is tested, and state to extraFlags.
			item.extraFlags = resource.GetItemState();
			item.commandId = resource.GetItemId();
			// An extended popup is known by being a VersionedRecord; anything else is cast to
			// MenuItemNode for the separator test.
			VersionedRecord popup = resource as VersionedRecord;
			if (popup != null)
			{
				item.isGroup = true;
				ReadItems(popup.GetPayload(), item.children);
			}
			else if (((MenuItemNode)resource).IsSeparatorOrEnd())
			{
				item.flags |= 2048U;
			}
			target.Add(item);
		}
	}

	/// <summary>
	/// MF_SEPARATOR and MFT_SEPARATOR share the bit 0x800.
	/// </summary>
	private bool IsPlaceholder(ConfigItem item)
	{
		return !item.isGroup && (item.flags & 2048U) != 0U;
	}

	private IEnumerable<ToolStripItem> BuildMenuItems(List<ConfigItem> list)
	{
		return new MenuItemEnumerable(this, list);
	}

	private sealed partial class MenuItemEnumerable
	{
		public MenuItemEnumerable(PolicyTreeEditor owner, List<ConfigItem> items) : this(-2)
		{
			this.owner = owner;
			this.itemsArgument = items;
		}
	}
}
