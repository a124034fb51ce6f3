using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// Each resource type: real bytes (from the program's own file, laid out as the resource compiler
/// does, or written by the program's own writers) decode through ResourceFactory to the type's
/// structure and encode back to the same bytes.
/// </summary>
public class CodecTests
{
    private static T Decode<T>(Win32Resources.ResourceTypes type, byte[] data, uint name = 1u) where T : ResourceEntry2
    {
        ResourceEntry2 resource = ResourceFactory.CreateResourceFromData(new ResourceId(type), new ResourceId(name), 1033, data, null);
        Assert.Equal(data, resource.GetBytes());
        return Assert.IsType<T>(resource);
    }

    private static byte[] Hex(string text)
    {
        return Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(i * 2, 2), 16)).ToArray();
    }

    private static byte[] OfProgram(Win32Resources.ResourceTypes type)
    {
        ResourceDocument document = ResourceDocument.OpenDocument(typeof(ResourceFactory).Assembly.Location, LoadFlags.None);
        return document.FindEntry(new ResourceId(type), new ResourceId(1u), null).GetData();
    }

    [Fact]
    public void VersionOfTheProgram()
    {
        VersionResource version = Decode<VersionResource>(Win32Resources.ResourceTypes.RT_VERSION, OfProgram(Win32Resources.ResourceTypes.RT_VERSION));

        PrimaryEntry strings = Assert.IsType<PrimaryEntry>(version["StringFileInfo"]);
        BinaryEntry translations = Assert.IsType<BinaryEntry>(version["VarFileInfo"]);
        Assert.Equal(Path.GetFileName(typeof(ResourceFactory).Assembly.Location) + "\0", strings.GetFirstTable()["OriginalFilename"]);
        Assert.Equal(strings.GetFirstTable().GetMajorVersion(), translations.FirstEntry().GetCodePages().Keys.Single());
        Assert.Equal(0xFEEF04BDu, version.GetFixedFileInfo().FileInfo().dwSignature);
    }

    [Fact]
    public void ManifestOfTheProgram()
    {
        ManifestResource manifest = Decode<ManifestResource>(Win32Resources.ResourceTypes.RT_MANIFEST, OfProgram(Win32Resources.ResourceTypes.RT_MANIFEST));

        Assert.Equal("assembly", manifest.GetXmlDocument().DocumentElement.LocalName);
    }

    [Theory]
    // DIALOGEX "About": DS_SETFONT, 8 pt "MS Shell Dlg" weight 400, an OK button (id 1) and a static (id -1).
    [InlineData("0100FFFF0000000000000000C000C880020000000000BA005F0000000000410062006F007500740000000800900100014D00530020005300680065006C006C00200044006C0067000000000000000000000000000100015081004A0032000E0001000000FFFF80004F004B00000000000000000000000000000002500700070064000800FFFFFFFFFFFF8200480065006C006C006F0000000000",
        typeof(DialogTemplate), "About", "MS Shell Dlg", "1,-1")]
    // DIALOG "Classic": menu #100, 8 pt "MS Sans Serif", one OK button.
    [InlineData("C000C8800000000001000A00140096003C00FFFF6400000043006C0061007300730069006300000008004D0053002000530061006E0073002000530065007200690066000000000000000150000000000500280032000E000100FFFF80004F004B0000000000",
        typeof(DialogTemplate3), "Classic", "MS Sans Serif", "1")]
    // A 16-bit dialog "Old": byte count and ANSI names, 8 pt "Helv", one OK button of class 0x80.
    [InlineData("C000C880010A00140096003C0000004F6C6400080048656C76000500280032000E00010000000150804F4B0000",
        typeof(DialogTemplate3), "Old", "Helv", "1")]
    public void Dialog(string hex, Type form, string caption, string font, string ids)
    {
        DialogBase dialog = Decode<DialogTemplate2>(Win32Resources.ResourceTypes.RT_DIALOG, Hex(hex)).GetData();

        Assert.IsType(form, dialog);
        Assert.Equal(caption, dialog.GetCaption());
        Assert.Equal(font, dialog.GetFontName());
        Assert.Equal(8, dialog.GetFontSize());
        Assert.Equal(ids, string.Join(",", dialog.GetControls().Select(ValueConversions.GetIntValue)));
        Assert.Equal(NativeStructs.DialogItemClass.Button, dialog.GetControls()[0].ItemClass());
        Assert.Equal("OK", dialog.GetControls()[0].Primary().GetStringName());
        if (dialog is DialogTemplate ex)
        {
            Assert.Equal(new object[] { (ushort)400, false, (byte)1 }, new object[] { ex.FontWeight, ex.Italic, ex.CharSet });
        }
    }

    [Theory]
    // MENU: popup "&File" holding "&Open" (100), a separator and "E&xit" (101).
    [InlineData("0000000090002600460069006C00650000000000640026004F00700065006E00000000000000000080006500450026007800690074000000")]
    // The same menu as a 16-bit menu with ANSI texts.
    [InlineData("0000000090002646696C650000006400264F70656E00000000000080006500452678697400")]
    public void Menu(string hex)
    {
        PacketRecord menu = Assert.IsType<PacketRecord>(Decode<MenuResource>(Win32Resources.ResourceTypes.RT_MENU, Hex(hex)).GetMenuData());

        MenuPopupNode file = Assert.IsType<MenuPopupNode>(menu.GetPayload().Single());
        Assert.Equal("&File", file.GetText());
        Assert.Equal(new ushort[] { 100, 0, 101 }, file.GetBody().Cast<MenuItemEntry>().Select(e => e.GetMenuId()));
        Assert.True(((MenuItemEntry)file.GetBody()[1]).IsSeparator());
    }

    [Fact]
    public void MenuEx()
    {
        PopupMenu menu = Assert.IsType<PopupMenu>(Decode<MenuResource>(Win32Resources.ResourceTypes.RT_MENU, Hex("010004000000000000000000000000000000000081002600460069006C0065000000000000000000000000000000000064000000800026004F00700065006E0000000000")).GetMenuData());

        VersionedRecord file = Assert.IsType<VersionedRecord>(menu.GetItems().Single());
        Assert.Equal("&File", file.GetItemText());
        Assert.Equal(100u, file.GetPayload().Single().GetItemId());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void StringTable(bool eightBit)
    {
        StringPage page = new StringPage((ushort)1);
        page[1] = "Hello";
        page[7] = "World";
        page.SetStringsLoaded(eightBit);

        StringPage read = Decode<StringPage>(Win32Resources.ResourceTypes.RT_STRING, page.GetBytes());

        Assert.Equal(page.GetStrings(), read.GetStrings());
        Assert.Equal(eightBit, read.IsStringsLoaded());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Accelerators(bool legacy)
    {
        AcceleratorTable table = new AcceleratorTable();
        table.GetEntries().Add(new AcceleratorEntry(NativeStructs.AcceleratorVirtualKey.VIRTKEY | NativeStructs.AcceleratorVirtualKey.CONTROL, (ushort)'S', 101));
        table.GetEntries().Add(new AcceleratorEntry(NativeStructs.AcceleratorVirtualKey.VIRTKEY, 0x70, 102));
        table.SetLegacy(legacy);

        AcceleratorTable read = Decode<AcceleratorTable>(Win32Resources.ResourceTypes.RT_ACCELERATOR, table.GetBytes());

        Assert.Equal(new ushort[] { (ushort)'S', 0x70 }, read.GetEntries().Select(e => e.GetKey()));
        Assert.Equal(NativeStructs.AcceleratorVirtualKey.VIRTKEY | NativeStructs.AcceleratorVirtualKey.CONTROL, read.GetEntries()[0].GetVirtualKey());
        Assert.Equal(legacy, read.IsLegacy());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void IconAndCursorGroups(bool cursor)
    {
        byte[] image;
        using (Bitmap bitmap = new Bitmap(16, 16))
        {
            image = IconCodec.BitmapToImageBytes(bitmap, false);
        }
        byte[] data = IconCodec.WriteIconFile(new[] { new KeyValuePair<ushort, IconImage2>(7, new IconImage2 { Data = image }) }, cursor);

        ResourceDataEntry entry = cursor
            ? (ResourceDataEntry)Decode<CursorGroupResource>(Win32Resources.ResourceTypes.RT_GROUP_CURSOR, data).GetEntries().Single()
            : Decode<GroupIconResource>(Win32Resources.ResourceTypes.RT_GROUP_ICON, data).GetEntries().Single();

        Assert.Equal(7, entry.GetImageId());
        Assert.Equal(image.Length + (cursor ? 4 : 0), (int)entry.GetBytesInRes());
    }

    [Fact]
    public void BitmapFontAndFontDirectory()
    {
        byte[] dib;
        using (Bitmap bitmap = new Bitmap(4, 2))
        {
            dib = IconCodec.BitmapToDib(bitmap);
        }
        Assert.Equal(4, Decode<BitmapResource>(Win32Resources.ResourceTypes.RT_BITMAP, dib).GetBitmapPayload().GetInfoHeader().biWidth);
        Assert.Equal(new byte[] { 1, 2, 3 }, Decode<FontResourceTemplate>(Win32Resources.ResourceTypes.RT_FONT, new byte[] { 1, 2, 3 }).GetFontData());

        // One font: its ordinal, the 113-byte FONTDIRENTRY head, an empty device name and "Face".
        byte[] directory = new byte[] { 1, 0, 5, 0 }.Concat(new byte[113]).Concat(new byte[] { 0, (byte)'F', (byte)'a', (byte)'c', (byte)'e', 0 }).ToArray();
        FontResource font = Decode<FontDirectory>(Win32Resources.ResourceTypes.RT_FONTDIR, directory).GetEntries().Single();
        Assert.Equal(new object[] { (ushort)5, string.Empty, "Face" }, new object[] { font.GetOrdinal(), font.GetDeviceName(), font.GetFaceName() });
    }

    [Fact]
    public void MessageTable()
    {
        List<StringTableCodec.Entry> entries = new List<StringTableCodec.Entry>
        {
            new StringTableCodec.Entry { Id = 1, Flags = 1, Text = "First\r\n" },
            new StringTableCodec.Entry { Id = 2, Flags = 0, Text = "Second" },
            new StringTableCodec.Entry { Id = 10, Flags = 1, Text = "Tenth" },
        };
        byte[] data = StringTableCodec.Build(entries);

        Assert.True(StringTableCodec.Parse(data, out List<StringTableCodec.Entry> read, out string error));

        Assert.Null(error);
        Assert.Equal(2u, BitConverter.ToUInt32(data, 0));
        Assert.Equal(entries.Select(e => e.Id + e.Text + e.Enabled), read.Select(e => e.Id + e.Text + e.Enabled));
        Assert.Equal(data, StringTableCodec.Build(read));
        Assert.False(StringTableCodec.Parse(data.Take(20).ToArray(), out read, out error));
    }

    [Fact]
    public void ResourcesWithSerializedValuesListEveryValue()
    {
        MemoryStream stream = new MemoryStream();
        using (System.Resources.ResourceWriter writer = new System.Resources.ResourceWriter(stream))
        {
            writer.AddResource("a", "first");
            writer.AddResource("b", new List<Point> { new Point(1, 2) });
            writer.AddResource("c", 7);
        }

        Assert.True(BinaryResourceFormat.TryDeserialize(stream.ToArray(), out List<ResourceDescriptor> values));

        Assert.Equal("a,b,c", string.Join(",", values.Select(v => v.GetName()).OrderBy(n => n)));
        Assert.Equal("7", values.Single(v => v.GetName() == "c").GetText());
    }
}
