using System;
using System.Text;

/// <summary>
/// Reads a legacy (16-bit) menu: the same header and item layout as a normal menu, with the item
/// texts as null-terminated ANSI strings. Data that also reads as a normal menu is left to the
/// normal reader.
/// </summary>
internal static class ConfigBlobReader
{
	internal static bool ReadBlob(MenuResource menu, byte[] data)
	{
		if (data == null || data.Length < 4 || BitConverter.ToUInt16(data, 0) != 0)
		{
			return false;
		}
		ushort headerSize = BitConverter.ToUInt16(data, 2);
		int start = 4 + headerSize;
		if (IsZeroTail(data, ScanItems(data, start, true, 0)))
		{
			return false;
		}
		MenuItemList items = new MenuItemList();
		int end = ReadItems(data, start, items, 0);
		if (!IsZeroTail(data, end))
		{
			return false;
		}
		PacketRecord record = new PacketRecord();
		record.SetHeader(headerSize);
		record.GetPayload().AddRange(items);
		menu.SetMenuData(record);
		return true;
	}

	/// <summary>
	/// True when position is inside the data and only zero bytes follow it.
	/// </summary>
	private static bool IsZeroTail(byte[] data, int position)
	{
		if (position < 0 || position > data.Length)
		{
			return false;
		}
		for (int i = position; i < data.Length; i++)
		{
			if (data[i] != 0)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Walks one menu level and its popups without building items; returns the end, or -1 when
	/// the data runs out first.
	/// </summary>
	private static int ScanItems(byte[] data, int position, bool unicode, int depth)
	{
		if (depth > 64)
		{
			return -1;
		}
		ushort option;
		do
		{
			if (position + 2 > data.Length)
			{
				return -1;
			}
			option = BitConverter.ToUInt16(data, position);
			position += 2;
			if ((option & 0x10) == 0)
			{
				position += 2;
			}
			position = SkipText(data, position, unicode);
			if (position < 0)
			{
				return -1;
			}
			if ((option & 0x10) != 0)
			{
				position = ScanItems(data, position, unicode, depth + 1);
				if (position < 0)
				{
					return -1;
				}
			}
		}
		while ((option & 0x80) == 0);
		return position;
	}

	private static int SkipText(byte[] data, int position, bool unicode)
	{
		int width = unicode ? 2 : 1;
		while (position + width <= data.Length)
		{
			bool end = unicode ? BitConverter.ToUInt16(data, position) == 0 : data[position] == 0;
			position += width;
			if (end)
			{
				return position;
			}
		}
		return -1;
	}

	/// <summary>
	/// Reads one level of ANSI items into the list; returns the end, or -1 on malformed data.
	/// </summary>
	private static int ReadItems(byte[] data, int position, MenuItemList items, int depth)
	{
		if (depth > 64)
		{
			return -1;
		}
		ushort option;
		do
		{
			if (position + 2 > data.Length)
			{
				return -1;
			}
			option = BitConverter.ToUInt16(data, position);
			position += 2;
			Header item;
			if ((option & 0x10) == 0)
			{
				if (position + 2 > data.Length)
				{
					return -1;
				}
				MenuItemEntry entry = new MenuItemEntry();
				entry.SetMenuId(BitConverter.ToUInt16(data, position));
				position += 2;
				item = entry;
			}
			else
			{
				item = new MenuPopupNode();
			}
			item.SetOptionBits(option);
			item.SetAnsi(true);
			int textEnd = SkipText(data, position, false);
			if (textEnd < 0)
			{
				return -1;
			}
			// An empty text is kept as no text, as the normal reader does.
			item.SetText(textEnd - position > 1 ? Encoding.GetEncoding(1252).GetString(data, position, textEnd - position - 1) : null);
			position = textEnd;
			if (item is MenuPopupNode popup)
			{
				popup.GetBody().SetIncludeHeader(true);
				position = ReadItems(data, position, popup.GetBody(), depth + 1);
				if (position < 0)
				{
					return -1;
				}
			}
			items.Add(item);
		}
		while ((option & 0x80) == 0);
		return position;
	}
}
