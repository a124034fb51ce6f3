/*
 * Holds the menu items read in sequence from native memory and writes them back with a binary
 * writer. It also renders them as indented text.
 */
using System.Collections.Generic;
using System.IO;

public sealed class MenuItemList : List<Header>
{
	private bool includeHeader;

	public MenuItemList()
	{
	}

	/// <summary>
	/// Returns the address just past the last item read.
	/// </summary>
	internal nint ReadItems(nint address)
	{
		int count = 0;
		NativeStructs.MENUITEMTEMPLATE template;
		do
		{
			// Caps the loop so data that never sets the end flag fails instead of running on.
			if (++count > 100000)
			{
				throw new SearchException(StringTable.LookupString(2071043419));
			}
			BinaryHelpers.CheckBounds(address, System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeStructs.MENUITEMTEMPLATE)) + 2);
			template = (NativeStructs.MENUITEMTEMPLATE)System.Runtime.InteropServices.Marshal.PtrToStructure(address, typeof(NativeStructs.MENUITEMTEMPLATE));
			// Flag 0x10 in mtOption selects a popup node; otherwise a plain entry is made.
			Header item = ((((uint)template.mtOption & 0x10u) <= 0) ? ((Header)new MenuItemEntry()) : ((Header)new MenuPopupNode()));
			address = item.ReadFrom(address);
			Add(item);
		}
		while ((template.mtOption & 0x80) == 0);
		return address;
	}

	internal bool GetIncludeHeader()
	{
		return includeHeader;
	}

	internal void SetIncludeHeader(bool value)
	{
		includeHeader = value;
	}

	internal void WriteItems(BinaryWriter writer)
	{
		for (int i = 0; i < Count; i++)
		{
			base[i].SetAnsi(GetIncludeHeader());
			// Passes whether the item is a popup and whether it is the last one, so the flags
			// match what ReadItems expects.
			base[i].SetCheckedState(base[i] is MenuPopupNode, i == Count - 1);
			base[i].WriteTo(writer);
		}
	}

	public override string ToString()
	{
		return FormatItems(0);
	}

	public string FormatItems(int indent)
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		// An empty list formats as an empty string, with no opening or closing lines.
		if (Count > 0)
		{
			stringBuilder.AppendLine(string.Format(StringTable.LookupString(2071043428), new string(' ', indent)));
			foreach (Header item in this)
			{
				stringBuilder.Append(item.GetLabel(indent + 1));
			}
			stringBuilder.AppendLine(string.Format(StringTable.LookupString(2071043435), new string(' ', indent)));
		}
		return stringBuilder.ToString();
	}
}
