/*
 * Resource entry for menu resources whose content is held by a PointerSerializer, chosen from the
 * 16-bit type word at the start of the data. Reading from memory selects and fills that
 * serializer, and writing to a stream delegates to it. Either WriteToHandle or SetMenuData must
 * therefore set it first.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

public sealed class MenuResource : ResourceEntry2
{
 private PointerSerializer menuData;
 public MenuResource() : base(IntPtr.Zero, IntPtr.Zero, new ResourceId(Win32Resources.ResourceTypes.RT_MENU), null, BinaryHelpers.PackedEmpty(), 0)
 {
 }
 public MenuResource(nint hModule, nint hResInfo, ResourceId type, ResourceId name, ushort memOptions, int size)
 : base(hModule, hResInfo, type, name, memOptions, size)
 {
 }
 public PointerSerializer GetMenuData()
 {
 return (menuData);
 }
 public void SetMenuData(PointerSerializer value)
 {
 menuData = value;
 }
 internal override nint WriteToHandle(nint baseAddress, nint address)
 {
 // At least two bytes must be readable before the type word is read; type 0 and type 1 are
 // supported, and any other value throws.
 BinaryHelpers.CheckBounds(address, 2);
 ushort menuType = (ushort)Marshal.ReadInt16(address);
 switch (menuType)
 {
 case 0:
 menuData = new PacketRecord();
 break;
 case 1:
 menuData = new PopupMenu();
 break;
 default:
 throw new NotSupportedException(string.Format("DialogInfo type 0xFFFF{0:X4} is not supported", menuType));
 }
 return (menuData.Serialize(address));
 }
 internal override void WriteToStream(BinaryWriter writer)
 {
 menuData.Serialize(writer);
 }
 public override string ToString()
 {
 return (string.Format("Menu - {0} {1}", GetResourceName(), GetMenuData().ToString()));
 }
}
