/*
 * Converts, copies and compares dialog item records, which are DialogItemEntry or DialogControl
 * objects, and maps resource ids to and from display text.
 */
using System;
using System.Windows.Forms;

public static class ValueConversions
{
    public static string GetUpperText(DialogItemRecord item){return item.ItemClassName().ToUpperInvariant();}
    public static bool IsAbhValue(DialogBase dialog){return (object)dialog is DialogTemplate;}
    /// <summary>
    /// Anything that is not a DialogItemEntry is cast to DialogControl, so a record of any other
    /// type throws InvalidCastException.
    /// </summary>
    public static int GetIntValue(DialogItemRecord item){var entry=(object)item as DialogItemEntry;if(entry==null){return ((DialogControl)(object)item).ControlId();}return entry.ControlId();}
    /// <summary>
    /// DialogControl stores a short, so the value wraps to 16 bits; for example, 70000 is stored as
    /// 4464.
    /// </summary>
    public static void SetIntValue(DialogItemRecord item,int value){var entry=(object)item as DialogItemEntry;if(entry!=null){entry.ControlId(value);return;}((DialogControl)(object)item).ControlId((short)value);}
    public static string GetNameText(ResourceId id){if(id==null){return string.Empty;}if(!id.IsOrdinal()){return id.GetStringName();}return StringTable.Get(2071056480)+id.GetOrdinal().ToString();}
    /// <summary>
    /// Text of '#' followed by a number from 0 to 65535 becomes an ordinal id. Anything else, such
    /// as "#" or "#70000", becomes a string name.
    /// </summary>
    public static ResourceId ParseName(string text){if(string.IsNullOrEmpty(text)){return null;}ushort ordinal;if(text.Length>1&&text[0]=='#'&&ushort.TryParse(text.Substring(1),out ordinal)){return new ResourceId((uint)ordinal);}return new ResourceId(text);}
    public static string GetLinkedName(DialogItemRecord item){if(item.Primary()!=null&&!item.Primary().IsOrdinal()){return item.Primary().GetStringName();}return string.Empty;}
    /// <summary>
    /// Builds a new ResourceId so the clone does not share id objects with the source.
    /// </summary>
    private static ResourceId CopyId(ResourceId id){if(id==null){return null;}if(!id.IsOrdinal()){return new ResourceId(id.GetStringName());}return new ResourceId((uint)id.GetOrdinal());}
    public static DialogItemRecord CreateValue(bool asEntry){if(!asEntry){return new DialogControl();}return new DialogItemEntry();}
    public static DialogItemRecord CloneValue(DialogItemRecord item,bool asEntry){var copy=CreateValue(asEntry);copy.SetX(item.GetX());copy.SetY(item.GetY());copy.SetShort(item.ReadShort());copy.WriteSmallField(item.ReadSmallField());copy.SetStyle(item.GetStyle());copy.SetExtendedStyle(item.GetExStyle());copy.SetPrimary(CopyId(item.Primary()));copy.SetSecondary(CopyId(item.Secondary()));copy.SetData(item.Data()==null?null:(byte[])item.Data().Clone());SetIntValue(copy,GetIntValue(item));return copy;}
    /// <summary>
    /// Names compare by display text, and class names compare case-insensitively. A null data array
    /// counts as equal to an empty one, and Secondary is not compared.
    /// </summary>
    public static bool ValuesEqual(DialogItemRecord first,DialogItemRecord second){if(first.GetX()==second.GetX()&&first.GetY()==second.GetY()&&first.ReadShort()==second.ReadShort()&&first.ReadSmallField()==second.ReadSmallField()&&first.GetStyle()==second.GetStyle()&&first.GetExStyle()==second.GetExStyle()&&GetIntValue(first)==GetIntValue(second)&&GetNameText(first.Primary())==GetNameText(second.Primary())&&GetUpperText(first)==GetUpperText(second)){return System.Linq.Enumerable.SequenceEqual<byte>((System.Collections.Generic.IEnumerable<byte>)(first.Data()??new byte[0]),(System.Collections.Generic.IEnumerable<byte>)(second.Data()??new byte[0]));}return false;}
}
