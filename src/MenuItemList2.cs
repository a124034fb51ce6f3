using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>A list of menu items with a string representation.</summary>
public sealed class MenuItemList2 : List<MenuItemResource>
{
    private const byte MfrPopup = 0x01;
    private const byte MfrEnd = 0x80;

    /// <summary>Creates an empty instance.</summary>
    public MenuItemList2() { }

    #region Internal methods

    /// <summary>Reads the menu template recursively.</summary>
    /// <returns>Pointer to the end of the MENUEX template.</returns>
    internal IntPtr ReadFromMemory(IntPtr pointer)
    {
        var count = 0;
        NativeStructs.MENUEXITEMTEMPLATE template;
        do
        {
            // Caps the item count at 100,000 so data without an end flag cannot loop forever.
            if ((count += 1) > 100000) // guard against malformed data
                throw new SearchException(StringTable.epw(2071043419));
            // Each MENUEX item starts on a 4-byte boundary.
            pointer = BinaryHelpers.AlignUp4(pointer.ToInt64());
            BinaryHelpers.CheckBounds(pointer, Marshal.SizeOf(typeof(NativeStructs.MENUEXITEMTEMPLATE)));
            template = (NativeStructs.MENUEXITEMTEMPLATE)Marshal.PtrToStructure(pointer, typeof(NativeStructs.MENUEXITEMTEMPLATE));
            MenuItemResource item = null;
            if ((template.bResInfo & MfrPopup) > 0)
                item = new VersionedRecord(); // popup with a submenu
            else
                item = new MenuItemNode();
            pointer = item.ReadFromMemory(pointer);
            Add(item);
        } while ((template.bResInfo & MfrEnd) <= 0);
        return pointer;
    }

    internal void WriteTo(BinaryWriter writer)
    {
        for (var i = 0; i < Count; i++)
        {
            BinaryHelpers.PadStreamTo4(writer); // Align4
            // Popup and end flags are recomputed from position on write, so list order decides
            // which item ends the level.
            this[i].SetResourceFlags(this[i] is VersionedRecord, i == Count - 1);
            this[i].Serialize(writer);
        }
    }

    #endregion

    #region Public methods

    /// <summary>Returns the formatted menu text.</summary>
    public override string ToString() => ToFormattedString(0);

    /// <summary>Provides a string representation with indentation depth support.</summary>
    public string ToFormattedString(int indent)
    {
        StringBuilder builder = new();
        // An empty list produces an empty string with no surrounding lines.
        if (Count > 0)
        {
            builder.AppendLine(string.Format(StringTable.epw(2071043428), new string(' ', indent)));
            foreach (var item in this)
                builder.Append(item.GetDisplayText(indent + 1));
            builder.AppendLine(string.Format(StringTable.epw(2071043435), new string(' ', indent)));
        }
        return builder.ToString();
    }

    #endregion
}
