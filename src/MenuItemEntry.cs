/*
 * Reads and writes one menu item record: a MENUITEMTEMPLATE option word, a 16-bit ID, then
 * whatever the base Header reads or writes after them. It also renders the item as an indented
 * label. ReadFrom and WriteTo use the same field order, so reading and then writing keeps the
 * layout.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>A normal menu item with an ID.</summary>
public sealed class MenuItemEntry : Header
{
    #region Fields

    /// <summary>
    /// This is the MF_SEPARATOR option bit.
    /// </summary>
    private const ushort MfSeparator = 0x0800;

    private ushort menuId;

    #endregion

    #region Internal methods

    internal override IntPtr ReadFrom(IntPtr pointer)
    {
        // One bounds check covers the struct plus the 2-byte ID before either is read.
        BinaryHelpers.CheckBounds(pointer, Marshal.SizeOf(typeof(NativeStructs.MENUITEMTEMPLATE)) + 2); // for mtID
        template = (NativeStructs.MENUITEMTEMPLATE)Marshal.PtrToStructure(pointer, typeof(NativeStructs.MENUITEMTEMPLATE));
        pointer = new IntPtr(pointer.ToInt64() + Marshal.SizeOf(template));
        menuId = (ushort)Marshal.ReadInt16(pointer);
        pointer = new IntPtr(pointer.ToInt64() + 2); // mtID
        // The returned pointer lies past the base class's part, so callers can continue with the
        // next item.
        pointer = base.ReadFrom(pointer);
        return pointer;
    }

    internal override void WriteTo(BinaryWriter writer)
    {
        writer.Write(template.mtOption);
        writer.Write(menuId);
        base.WriteTo(writer);
    }

    #endregion

    #region Public properties

    public ushort GetMenuId() => menuId;

    public void SetMenuId(ushort value) => menuId = value;

    /// <summary>
    /// An item with no option bits, null text and ID 0 also counts as a separator.
    /// </summary>
    public bool IsSeparator() => (template.mtOption & MfSeparator) > 0
            || (template.mtOption == 0 && text == null && menuId == 0);

    #endregion

    #region Public methods

    /// <summary>Provides a string representation with indentation depth support.</summary>
    public override string GetLabel(int indent)
    {
        StringBuilder builder = new();
        // The separator format gets only the indent; the other format also gets the text and
        // menuId.
        if (IsSeparator())
            builder.AppendLine(string.Format(StringTable.epw(2071043736), new string(' ', indent)));
        else
        {
            builder.AppendLine(string.Format(StringTable.epw(2071043772), new string(' ', indent),
                text == null ? string.Empty : text.Replace(StringTable.epw(2071043793), StringTable.epw(2071043801)), menuId));
        }
        return builder.ToString();
    }
    #endregion // Public methods
}
