/*
 * Builds each expected resource either by hand, writing the Win32 binary layout with a
 * BinaryWriter, or from the program's own resource classes. It then compares that with what
 * ResourceTextWriter produces from a script. Scripts are assembled from keywords fetched through
 * K, with Hex, Begin and End wrapping the ones used for numbers and block edges. ListResources is
 * run against files in a temporary folder. DelphiFormReader must reproduce the form's bytes
 * exactly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

/// <summary>
/// Resource scripts: each kind's statement, written with the keywords of the writing half, builds
/// the resource's bytes; a script with data files beside it lists every resource; a form resource
/// reads and writes back the same bytes.
/// </summary>
public class ScriptTests
{
    /// <summary>
    /// The keyword the writing half writes for a hidden string: its first word.
    /// </summary>
    internal static string K(int id)
    {
        // Finds the StringTable type in the assembly that defines ResourceId and calls its static
        // Get through reflection. The text is then cut to its first run of letters, digits and
        // underscores, skipping anything before it.
        string text = (string)typeof(ResourceId).Assembly.GetType("StringTable").GetMethod("Get").Invoke(null, new object[] { id });
        return new string(text.SkipWhile(c => !char.IsLetterOrDigit(c) && c != '_').TakeWhile(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
    }

    /// <summary>
    /// Puts the keyword before the value in uppercase hexadecimal without leading zeros: 0x200
    /// gives the keyword followed by 200.
    /// </summary>
    private static string Hex(uint value) => K(2071041120) + value.ToString("X");

    private static string Begin => K(2071041477);

    private static string End => K(2071041532);

    private static byte[] Bytes(Action<BinaryWriter> write)
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        write(writer);
        // Flushed before ToArray, so nothing written is left in the writer.
        writer.Flush();
        return stream.ToArray();
    }

    /// <summary>
    /// UTF-16LE with one terminating NUL character, the way strings are stored inside these
    /// resources.
    /// </summary>
    private static byte[] Text(string text) => Encoding.Unicode.GetBytes(text + "\0");

    private static byte[] Build(Win32Resources.ResourceTypes type, string script, ResourceId block = null)
    {
        // The false and null arguments are the same for every test; block is set only for the
        // string table.
        return ResourceTextWriter.BuildResourceData(type, script, false, block, null);
    }

    [Fact]
    public void DialogStatementBuildsTheDialogBytes()
    {
        byte[] expected = Bytes(w =>
        {
            // Extended dialog header: version 1, signature 0xFFFF, help ID, extended style, style,
            // then the count of 2 controls.
            w.Write((ushort)1); w.Write((ushort)0xFFFF); w.Write(0u); w.Write(0u); w.Write(0x80C800C4u); w.Write((ushort)2);
            w.Write((short)10); w.Write((short)20); w.Write((short)200); w.Write((short)100);
            // No menu and the default class, each a single zero word, then the caption.
            w.Write((ushort)0); w.Write((ushort)0); w.Write(Text("Hello"));
            // Font: point size 8, weight 400, italic 0, charset 1, then the typeface.
            w.Write((ushort)8); w.Write((ushort)400); w.Write((byte)0); w.Write((byte)1); w.Write(Text("MS Shell Dlg"));
            // The header ends at byte 74; this zero word pads it to 76, so the first control
            // starts on a four-byte boundary.
            w.Write((ushort)0);
            // Control fields: help ID, extended style, style, x, y, width, height, then a 32-bit
            // ID. 0x50010001 is WS_CHILD 0x40000000, WS_VISIBLE 0x10000000, WS_TABSTOP 0x10000 and
            // 1 ORed together, as in the script.
            w.Write(0u); w.Write(0u); w.Write(0x50010001u); w.Write((short)10); w.Write((short)10); w.Write((short)50); w.Write((short)14); w.Write(1);
            // 0xFFFF then 0x80 names the predefined button class by atom, followed by the text and
            // a zero creation-data count. This control ends at byte 112, already aligned, so no
            // padding follows.
            w.Write((ushort)0xFFFF); w.Write((ushort)0x80); w.Write(Text("OK")); w.Write((ushort)0);
            w.Write(0u); w.Write(0x200u); w.Write(0x50810080u); w.Write((short)10); w.Write((short)30); w.Write((short)100); w.Write((short)12); w.Write(1000);
            // A class given by name is written as a string, the empty text is a single zero word,
            // and the zero extra-data count comes last.
            w.Write(Text("MyEdit")); w.Write((ushort)0); w.Write((ushort)0);
        });
        // The second control lists text, ID, class and style before the rectangle and ends with
        // the extended style, all of which land in the item fields above.
        string script = "101 " + K(2071047108) + " 10, 20, 200, 100\n"
            + K(2071040091) + " " + Hex(0x80C800C4) + "\n" + K(2071047157) + " \"Hello\"\n" + K(2071040107) + " 8, \"MS Shell Dlg\", 400, 0, 1\n"
            + Begin + "\n " + K(2071044120) + " \"OK\", 1, 10, 10, 50, 14, WS_CHILD | WS_VISIBLE | WS_TABSTOP | 1\n"
            + " " + K(2071044225) + " \"\", 1000, \"MyEdit\", " + Hex(0x50810080) + ", 10, 30, 100, 12, " + Hex(0x200) + "\n" + End;

        Assert.Equal(expected, Build(Win32Resources.ResourceTypes.RT_DIALOG, script));
    }

    [Fact]
    public void MenuStatementBuildsTheMenuBytes()
    {
        byte[] expected = Bytes(w =>
        {
            // Menu header: version and header size, two zero words.
            w.Write(0u);
            // 0x10 marks a popup, which carries no ID.
            w.Write((ushort)0x10); w.Write(Text("&File"));
            w.Write((ushort)0); w.Write((ushort)100); w.Write(Text("&Open"));
            // A separator is a zero flag, a zero ID and empty text.
            w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)0);
            // 0x80 marks the popup's last item, and 0x01 is MF_GRAYED.
            w.Write((ushort)0x81); w.Write((ushort)101); w.Write(Text("E&xit"));
            // The last top-level item also carries 0x80.
            w.Write((ushort)0x80); w.Write((ushort)102); w.Write(Text("&Help"));
        });
        string script = "1 " + K(2071049420) + "\n" + Begin + "\n " + K(2071049446) + " \"&File\"\n " + Begin
            + "\n  " + K(2071049229) + " \"&Open\", 100\n  " + K(2071049229) + " " + K(2071049236)
            + "\n  " + K(2071049229) + " \"E&xit\", 101, MF_GRAYED\n " + End + "\n " + K(2071049229) + " \"&Help\", 102\n" + End;

        Assert.Equal(expected, Build(Win32Resources.ResourceTypes.RT_MENU, script));
    }

    [Fact]
    public void StringTableStatementBuildsItsBlock()
    {
        // Block 2 holds string IDs 16 to 31, so IDs 16 and 18 fall in it.
        StringPage page = new StringPage((ushort)2);
        page.GetStrings()[16] = "Hello \"x\"\n";
        page.GetStrings()[18] = "Second";
        // Doubled quotes give one quote and backslash-n gives a newline; the second line shows
        // that the comma after the ID may be left out.
        string script = K(2071044473) + "\n" + Begin + "\n 16, \"Hello \"\"x\"\"\\n\"\n 18 \"Second\"\n" + End;

        Assert.Equal(page.SerializeToBytes(), Build(Win32Resources.ResourceTypes.RT_STRING, script, new ResourceId(2u)));
    }

    [Fact]
    public void AcceleratorStatementBuildsTheTable()
    {
        byte[] expected = Bytes(w =>
        {
            // Each entry is flags, key, ID and a padding word. 9 is VIRTKEY 1 plus CONTROL 8, and
            // with VIRTKEY "A" becomes key code 0x41.
            w.Write((ushort)9); w.Write((ushort)'A'); w.Write((ushort)100); w.Write((ushort)0);
            // VK_F1 is 0x70, and 0x80 in the flags marks the last entry.
            w.Write((ushort)0x81); w.Write((ushort)0x70); w.Write((ushort)101); w.Write((ushort)0);
        });
        string script = "1 " + K(2071049322) + "\n" + Begin + "\n \"A\", 100, VIRTKEY | CONTROL\n VK_F1, 101, VIRTKEY\n" + End;

        Assert.Equal(expected, Build(Win32Resources.ResourceTypes.RT_ACCELERATOR, script));
    }

    [Fact]
    public void VersionStatementBuildsTheVersionBytes()
    {
        // The expected bytes come from VersionResource itself, filled with the same values the
        // script states.
        VersionResource version = new VersionResource();
        Win32Resources.VS_FIXEDFILEINFO info = version.GetFixedFileInfo().FileInfo();
        // Version 1,2,3,4 packs two parts into each 32-bit half: 0x10002 and 0x30004.
        info.dwFileVersionMS = 0x10002;
        info.dwFileVersionLS = 0x30004;
        info.dwFileFlagsMask = 0x3F;
        info.dwFileOS = 0x40004;
        info.dwFileType = 1;
        version.GetFixedFileInfo().SetFileInfo(info);
        PrimaryEntry strings = new PrimaryEntry();
        ConfigurationBlock table = new ConfigurationBlock("040904b0");
        table["CompanyName"] = "Acme";
        strings.GetTables().Add(table.GetName(), table);
        version.GetChildren()[strings.GetName()] = strings;
        BinaryEntry variables = new BinaryEntry();
        CodePageTable translation = new CodePageTable("Translation");
        // Language 0x409 paired with code page 1200, matching the script's last value line.
        translation.GetCodePages()[0x409] = 1200;
        variables.GetEntries().Add(translation.GetName(), translation);
        version.GetChildren()[variables.GetName()] = variables;
        string script = "1 " + K(2071049606) + "\n" + K(2071049649) + " 1,2,3,4\n" + K(2071049644) + " 0,0,0,0\n" + K(2071049690) + " " + Hex(0x3F)
            + "\n" + K(2071049698) + " " + Hex(0x40004) + "\n" + K(2071049490) + " 1\n" + Begin
            + "\n " + K(2071049529) + " \"" + strings.GetName() + "\"\n " + Begin + "\n  " + K(2071049529) + " \"040904b0\"\n  " + Begin
            + "\n   " + K(2071049884) + " \"CompanyName\", \"Acme\"\n  " + End + "\n " + End
            + "\n " + K(2071049529) + " \"" + variables.GetName() + "\"\n " + Begin + "\n  " + K(2071049884) + " \"Translation\", " + Hex(0x409) + ", 1200\n " + End + "\n" + End;

        Assert.Equal(version.SerializeToBytes(), Build(Win32Resources.ResourceTypes.RT_VERSION, script));
    }

    [Fact]
    public void ListResourcesReadsEveryStatementAndTheDataFilesBesideIt()
    {
        string folder = Path.Combine(Path.GetTempPath(), "scripts-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try
        {
            // A 40-byte bitmap header, 16 by 16 pixels at 4 bytes each (1024 bytes), then a
            // one-bit mask whose 16-pixel rows are padded to 4 bytes (64 bytes).
            byte[] image = new byte[40 + 16 * 16 * 4 + 16 * 4];
            BitConverter.GetBytes(40).CopyTo(image, 0);
            BitConverter.GetBytes(16).CopyTo(image, 4);
            // A height of 32, twice the width, counts the colour rows and the mask rows together.
            BitConverter.GetBytes(32).CopyTo(image, 8);
            BitConverter.GetBytes((ushort)1).CopyTo(image, 12);
            BitConverter.GetBytes((ushort)32).CopyTo(image, 14);
            IconImage2 icon = new IconImage2 { Data = image };
            // An icon file holding that single image, which the script loads by file name.
            File.WriteAllBytes(Path.Combine(folder, "app.ico"), IconCodec.WriteIconFile(new List<IconImage2> { icon }, false));
            File.WriteAllBytes(Path.Combine(folder, "data.bin"), new byte[] { 1, 2, 3 });
            // Every record expects language 1033, which is 9 | 1 << 10, built from the two numbers
            // of the opening statement.
            string script = K(2071029756) + " 9, 1\n"
                + "1 " + K(2071049322) + "\n" + Begin + "\n \"A\", 100, VIRTKEY\n" + End + "\n"
                + K(2071044473) + "\n" + Begin + "\n 17, \"Text\"\n" + End + "\n"
                + "\"MYDATA\" " + K(2071047833) + " \"data.bin\"\n"
                + "7 \"CUSTOM\" \"data.bin\"\n"
                + "APP " + K(2071044605) + " \"app.ico\"\n";

            List<ResourceTextWriter.ResourceRecord> records = ResourceTextWriter.ListResources(script, folder);

            // Records read type then name. 9, 3, 14 and 6 are the accelerator, icon image, group
            // icon and string table types, and 10 is RT_RCDATA. The icon file yields both image 1
            // and group APP. String 17 lands in block 2, and its record comes last although its
            // statement is second.
            Assert.Equal(new[] { "9/1", "10/MYDATA", "CUSTOM/7", "3/1", "14/APP", "6/2" }, records.Select(r => r.GetResourceType() + "/" + r.GetResourceName()).ToArray());
            Assert.All(records, r => Assert.Equal(1033, r.GetLanguageId()));
            Assert.Equal(new byte[] { 1, 2, 3 }, records[1].GetData());
            Assert.Equal(image, records[3].GetData());
            // The group's bytes are the icon file layout rebuilt with its image referred to by ID
            // 1.
            Assert.Equal(IconCodec.WriteIconFile(new List<KeyValuePair<ushort, IconImage2>> { new KeyValuePair<ushort, IconImage2>(1, icon) }, false), records[4].GetData());
        }
        finally
        {
            // The recursive delete removes the generated files along with the folder.
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void AScriptOutsideTheGrammarIsRejected()
    {
        string accelerators = "1 " + K(2071049322) + "\n" + Begin + "\n \"A\", 100\n" + End + "\n";

        // Two tables with the same type and ID 1 are rejected when listed together.
        Assert.Throws<FormatException>(() => ResourceTextWriter.ListResources(accelerators + accelerators, null));
        // A trailing End with no block left open.
        Assert.Throws<FormatException>(() => Build(Win32Resources.ResourceTypes.RT_ACCELERATOR, accelerators + End));
        // A string with no closing quote, and no End for the block.
        Assert.Throws<FormatException>(() => Build(Win32Resources.ResourceTypes.RT_MENU, "1 " + K(2071049420) + " " + Begin + " " + K(2071049229) + " \"open"));
    }

    [Fact]
    public void FormResourceReadsAndWritesBackTheSameBytes()
    {
        byte[] form = Bytes(w =>
        {
            Action<string> name = text => { w.Write((byte)text.Length); w.Write(Encoding.ASCII.GetBytes(text)); };
            // Signature first, then the root's class name and object name as length-prefixed
            // ASCII; each property is a name followed by a one-byte value type.
            w.Write(Encoding.ASCII.GetBytes("TPF0"));
            name("TForm1"); name("Form1");
            // Type 3 is a 16-bit integer, 6 a short string, and 9 is true with no data.
            name("Left"); w.Write((byte)3); w.Write((short)300);
            name("Caption"); w.Write((byte)6); name("Hello");
            name("Visible"); w.Write((byte)9);
            // Type 11 is a set: names ended by an empty name.
            name("Font.Style"); w.Write((byte)11); name("fsBold"); name("fsItalic"); w.Write((byte)0);
            // Type 1 opens a list of values closed by 0; 18 is a UTF-16 string preceded by its
            // 32-bit character count.
            name("Items.Strings"); w.Write((byte)1); w.Write((byte)6); name("a"); w.Write((byte)18); w.Write(2); w.Write(Encoding.Unicode.GetBytes("bc")); w.Write((byte)0);
            // Type 5 is a 10-byte extended float.
            name("Width"); w.Write((byte)5); w.Write(DelphiFormReader.ToExtendedBytes(1.5));
            // Type 10 is binary data after a 32-bit length.
            name("Data"); w.Write((byte)10); w.Write(3); w.Write(new byte[] { 9, 8, 7 });
            // Type 14 is a collection. The first item carries an order value (type 2, an 8-bit 5)
            // before 1 opens its properties, and 0 closes them.
            name("Columns"); w.Write((byte)14); w.Write((byte)2); w.Write((sbyte)5); w.Write((byte)1); name("Width"); w.Write((byte)2); w.Write((sbyte)64); w.Write((byte)0);
            // The second item has no order value; type 20 is a UTF-8 string, here the two bytes of
            // é. The last zero closes the collection.
            w.Write((byte)1); name("Title"); w.Write((byte)20); w.Write(2); w.Write(new byte[] { 0xC3, 0xA9 }); w.Write((byte)0); w.Write((byte)0);
            // Ends Form1's properties.
            w.Write((byte)0);
            // 0xF2 prefixes a child with flag 2, followed here by an 8-bit 3. Tag is a 32-bit
            // integer (type 4), and the two zeros end Button1's properties and children.
            w.Write((byte)0xF2); w.Write((byte)2); w.Write((sbyte)3); name("TButton"); name("Button1"); name("Tag"); w.Write((byte)4); w.Write(100000); w.Write((byte)0); w.Write((byte)0);
            // Closes Form1's list of children.
            w.Write((byte)0);
        });

        ConfigNode node = DelphiFormReader.ParseFormObject(form);
        // Marked as edited with every value re-encoded, the form is written from its parsed parts.
        node.IsModified = true;
        // Declared as null before it is assigned, so the lambda can call itself for nested values
        // and items.
        Action<ValueDescriptor> edited = null;
        edited = v => { v.IsEnabled = false; v.Children?.ForEach(edited); v.Attributes?.ForEach(g => g.Items.ForEach(f => edited(f.Value))); };
        node.Attributes.Concat(node.Children.SelectMany(c => c.Attributes)).ToList().ForEach(f => edited(f.Value));

        Assert.Equal(new[] { "Form1", "Button1" }, new[] { node.Description, node.Children[0].Description });
        // Attribute 7 is Columns; the Title in its second item decodes from UTF-8 to é.
        Assert.Equal("\u00e9", node.Attributes[7].Value.Attributes[1].Items[0].Value.Label);
        Assert.Equal(form, DelphiFormReader.SerializeForm(node));
        // Without the last byte the root's child list is never closed, so parsing fails.
        Assert.Throws<FormatException>(() => DelphiFormReader.ParseFormObject(form.Take(form.Length - 1).ToArray()));
    }
}
