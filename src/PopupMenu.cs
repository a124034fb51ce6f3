/*
 * Reads and writes an extended popup menu template. It reads the header from memory, skips the
 * extra header bytes, aligns to 4 and hands off to the item list. It writes the header back the
 * same way, and ToString lists the items.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

public sealed class PopupMenu : PointerSerializer {
   private NativeStructs.MENUEXTEMPLATE header;
   private MenuItemList2 items = new MenuItemList2();

   /// <summary>
   /// Version 1 with offset 4, so Serialize(BinaryWriter) writes no padding.
   /// </summary>
   internal void ResetHeader() {
      header.wVersion = 1;
      header.wOffset = 4;
   }

   public MenuItemList2 GetItems() {
      return items;
   }

   public void SetItems(MenuItemList2 value) {
      items = value;
   }

   internal override IntPtr Serialize(IntPtr pointer) {
      header = (NativeStructs.MENUEXTEMPLATE)Marshal.PtrToStructure(pointer, typeof(NativeStructs.MENUEXTEMPLATE));
      // Items begin after the header structure plus wOffset, rounded up to a 4-byte boundary.
      IntPtr itemsPointer = BinaryHelpers.AlignUp4(pointer.ToInt64() + Marshal.SizeOf(header) + header.wOffset);
      return items.ReadFromMemory(itemsPointer);
   }

   internal override void Serialize(BinaryWriter writer) {
      long position = writer.BaseStream.Position;
      writer.Write(header.wVersion);
      writer.Write(header.wOffset);
      // Padding fills whatever part of wOffset goes beyond 4 bytes.
      BinaryHelpers.WritePadding(writer, (ushort)(header.wOffset - 4));
      // Seeks to the item start, wOffset plus 4 bytes past where the header began. Example: offset
      // 4 places items 8 bytes in.
      writer.BaseStream.Seek(position + header.wOffset + 4, SeekOrigin.Begin);
      items.WriteTo(writer);
   }

   public override string ToString() {
      StringBuilder stringBuilder = new StringBuilder(StringTable.LookupString(2071043414));
      stringBuilder.AppendLine();
      stringBuilder.Append(items.ToString());
      return stringBuilder.ToString();
   }
}
