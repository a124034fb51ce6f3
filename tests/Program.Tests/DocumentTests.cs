/*
 * Exercises ResourceDocument.OpenDocument on several kinds of source: the program file itself, PE
 * images built here for 32 and 64 bits, a .res file, a 16-bit NE image, a compressed file and
 * broken inputs. Each test checks the reported source kind and the entries found. PE images start
 * from EmptyPe, a minimal image with an empty resource section followed by a .reloc section
 * holding 16 known bytes, and are filled through the program's own save, so the PE reading tests
 * also depend on saving. Other tests cover saving in place with a backup, and undo, redo and
 * revert on an open document. Each test instance works in its own temporary folder, which is
 * removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

/// <summary>
/// Opening and saving documents through ResourceDocument: one test per source kind, the error
/// paths of the open, and the save routes that run to their end here.
/// </summary>
public class DocumentTests : IDisposable
{
    /// <summary>
    /// The GUID gives each test instance a separate folder, created in the constructor.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "docio-" + Guid.NewGuid().ToString("N"));

    public DocumentTests()
    {
        Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Resource types as ResourceId values built from the standard numeric type ids.
    /// </summary>
    private static readonly ResourceId Version = new ResourceId(Win32Resources.ResourceTypes.RT_VERSION);
    private static readonly ResourceId Manifest = new ResourceId(Win32Resources.ResourceTypes.RT_MANIFEST);
    private static readonly ResourceId Icon = new ResourceId(Win32Resources.ResourceTypes.RT_ICON);
    private static readonly ResourceId GroupIcon = new ResourceId(Win32Resources.ResourceTypes.RT_GROUP_ICON);
    private static readonly ResourceId RcData = new ResourceId(Win32Resources.ResourceTypes.RT_RCDATA);

    /// <summary>
    /// The assembly file of the program under test. It has a version resource and embedded managed
    /// resources.
    /// </summary>
    private static string ProgramPath => typeof(ResourceDocument).Assembly.Location;

    [Fact]
    public void OpenProgramListsItsVersionAndItsManagedResources()
    {
        ResourceDocument document = ResourceDocument.OpenDocument(ProgramPath, LoadFlags.None);

        Assert.Equal(LoadFlags.Executable, document.GetSource());
        byte[] version = document.FindEntry(Version, new ResourceId(1u), null).GetData();
        // VS_VERSION_INFO: wLength covers the block, the key follows the 6-byte header.
        Assert.Equal(version.Length, BitConverter.ToUInt16(version, 0));
        // The key "VS_VERSION_INFO" is 15 UTF-16 characters, so it takes 30 bytes starting right
        // after the header.
        Assert.Equal("VS_VERSION_INFO", Encoding.Unicode.GetString(version, 6, 30));

        string[] names = typeof(ResourceDocument).Assembly.GetManifestResourceNames();
        // Entries whose type PeResourceHelper.IsExpectedKey accepts are compared by name with the
        // manifest resource names. Both lists are sorted, so the order does not matter.
        List<ResourceEntry5> embedded = document.GetEntries().Where(e => PeResourceHelper.IsExpectedKey(e.GetTypeId())).ToList();
        Assert.Equal(names.OrderBy(n => n), embedded.Select(e => e.GetResourceName().GetStringName()).OrderBy(n => n));
        Assert.All(embedded, e => Assert.True(e.IsLocked2()));
        Assert.True(document.AllowsBinaryEdit());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SavedPeReopensWithVersionIconAndManifest(bool pe64)
    {
        // Runs for both a 32-bit and a 64-bit image, because their optional headers differ in size
        // and layout.
        string path = CreatePeWithResources(pe64);

        ResourceDocument document = ResourceDocument.OpenDocument(path, LoadFlags.None);

        // Exactly the four entries that CreatePeWithResources added.
        Assert.Equal(4, document.GetEntries().Count);
        Assert.Equal(IconImage(), document.FindEntry(Icon, new ResourceId(1u), 1033).GetData());
        Assert.Equal(IconGroup(), document.FindEntry(GroupIcon, new ResourceId("MAINICON"), 1033).GetData());
        Assert.Equal(ManifestText(), document.FindEntry(Manifest, new ResourceId(1u), 1033).GetData());
        // The version data is only checked to exist, because its bytes were copied from the
        // program file.
        Assert.NotNull(document.FindEntry(Version, new ResourceId(1u), 1033));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OpenWithLoaderListsTheSameResources(bool pe64)
    {
        string path = CreatePeWithResources(pe64);

        ResourceDocument parsed = ResourceDocument.OpenDocument(path, LoadFlags.None);
        // The Loader flag opens the same file by another route. Its entries must match the parsed
        // ones in order and in content.
        ResourceDocument loaded = ResourceDocument.OpenDocument(path, LoadFlags.Loader);

        Assert.Equal(LoadFlags.Loader, loaded.GetSource());
        Assert.Equal(parsed.GetEntries().Select(Describe), loaded.GetEntries().Select(Describe));
    }

    [Fact]
    public void ResFileWrittenByResourceWriterReadsBack()
    {
        string path = Path.Combine(folder, "a.res");
        // The data is an odd length of 3 bytes, so any padding after the .res record must not
        // appear in it.
        byte[] odd = { 1, 2, 3 };
        // The first record is a named RT_RCDATA with non-default header values. The second has a
        // string type and a numeric name, so both kinds of id appear in both places.
        ResourceWriter.WriteFile(path, new[]
        {
            new RecordBlock(RcData, new ResourceId("NAMED"), 1033, odd, 0x1030, 7u, 2u, 9u),
            new RecordBlock(new ResourceId("CUSTOM"), new ResourceId(5u), 1031, ManifestText(), 0, 0u, 0u, 0u),
        });

        ResourceDocument document = ResourceDocument.OpenDocument(path, LoadFlags.None);

        Assert.Equal(LoadFlags.ResFile, document.GetSource());
        Assert.Equal(2, document.GetEntries().Count);
        ResourceEntry5 first = document.FindEntry(RcData, new ResourceId("NAMED"), 1033);
        Assert.Equal(odd, first.GetData());
        // Memory flags, data version, version and characteristics survive the round trip.
        Assert.Equal(new object[] { (ushort)0x1030, 7u, 2u, 9u }, new object[] { first.GetFlags(), first.GetSize(), first.GetOffset(), first.GetChecksum() });
        Assert.Equal(ManifestText(), document.FindEntry(new ResourceId("CUSTOM"), new ResourceId(5u), 1031).GetData());
    }

    [Fact]
    public void NeExecutableListsItsResourceTable()
    {
        string path = Path.Combine(folder, "a.exe");
        File.WriteAllBytes(path, NeImage());

        ResourceDocument document = ResourceDocument.OpenDocument(path, LoadFlags.None);

        Assert.Equal(LoadFlags.NeExecutable, document.GetSource());
        // Entries read from the NE table report language 0.
        Assert.Equal(Enumerable.Repeat((byte)0x11, 16), document.FindEntry(RcData, new ResourceId(1u), 0).GetData());
        Assert.Equal(Enumerable.Repeat((byte)0x22, 16), document.FindEntry(RcData, new ResourceId("HELLO"), 0).GetData());
    }

    [Fact]
    public void CompressedFileThatCannotBeUnpackedIsReported()
    {
        string path = Path.Combine(folder, "a.dcs");
        // The file is only 20 bytes: the DCS signature and header fields, with no packed data
        // after them.
        File.WriteAllBytes(path, new byte[] { (byte)'D', (byte)'C', (byte)'S', 1, 1, 0, 0, 0, 16, 0, 0, 0, 20, 0, 0, 0, 16, 0, 0, 0 });

        CompositeException error = Assert.Throws<CompositeException>(() => ResourceDocument.OpenDocument(path, LoadFlags.None));
        // The failure arrives as a CompositeException with a SearchException inside it.
        Assert.IsType<SearchException>(error.InnerException);
    }

    [Fact]
    public void MissingFileIsNotFound()
    {
        // A missing path raises FileNotFoundException itself, not wrapped.
        Assert.Throws<FileNotFoundException>(() => ResourceDocument.OpenDocument(Path.Combine(folder, "none.exe"), LoadFlags.None));
    }

    [Fact]
    public void FileThatIsNoExecutableFailsToLoad()
    {
        string path = Path.Combine(folder, "a.txt");
        File.WriteAllText(path, "not an executable");

        CompositeException error = Assert.Throws<CompositeException>(() => ResourceDocument.OpenDocument(path, LoadFlags.None));
        // Text that is not an executable fails with a Win32Exception, reached through
        // GetInnerFailure.
        Assert.IsType<Win32Exception>(error.GetInnerFailure());
    }

    [Fact]
    public void SaveInPlaceWritesChangesRenamesAndRemovalsAndKeepsABackup()
    {
        string path = CreatePeWithResources(false);
        // The file's bytes before any edit, to compare with the backup.
        byte[] before = File.ReadAllBytes(path);
        ResourceDocument document = ResourceDocument.OpenDocument(path, LoadFlags.None);
        // One save combines several kinds of change: new data, a rename to id 2, a removal through
        // Mark and an added entry.
        document.FindEntry(Manifest, new ResourceId(1u), 1033).SetData(new byte[] { 42 });
        document.FindEntry(GroupIcon, new ResourceId("MAINICON"), 1033).Rename(new ResourceId(2u), 1033);
        document.FindEntry(Version, new ResourceId(1u), 1033).Mark();
        // Too large for the room before the next section: the resources move to a new section.
        byte[] extra = Enumerable.Repeat((byte)7, 0x1000).ToArray();
        document.AddEntry(RcData, new ResourceId("EXTRA"), 0, extra);

        // Here Save returns the backup path. With tracking off, as in CreatePeWithResources, it
        // returned null.
        string backup = document.Save();

        // The backup holds the file exactly as it was before the save.
        Assert.Equal(before, File.ReadAllBytes(backup));
        // HasEntries is false after the save.
        Assert.False(document.HasEntries());
        ResourceDocument reopened = ResourceDocument.OpenDocument(path, LoadFlags.None);
        Assert.Equal(new byte[] { 42 }, reopened.FindEntry(Manifest, new ResourceId(1u), 1033).GetData());
        Assert.Null(reopened.FindEntry(GroupIcon, new ResourceId("MAINICON"), null));
        Assert.Equal(IconGroup(), reopened.FindEntry(GroupIcon, new ResourceId(2u), 1033).GetData());
        Assert.Null(reopened.FindEntry(Version, new ResourceId(1u), null));
        Assert.Equal(extra, reopened.FindEntry(RcData, new ResourceId("EXTRA"), 0).GetData());
        // Four entries: the manifest, the renamed group, the icon and the extra data. The version
        // entry is gone.
        Assert.Equal(4, reopened.GetEntries().Count);
        // The section after the resources keeps its data, in place or moved on in the file.
        Assert.Equal(TrailingData(), TrailingSection(before));
        Assert.Equal(TrailingData(), TrailingSection(File.ReadAllBytes(path)));
    }

    [Fact]
    public void UndoRedoAndRevertAllWorkOnTheDocument()
    {
        string path = Path.Combine(folder, "b.res");
        // Two one-byte RT_RCDATA entries with ids 1 and 2.
        ResourceWriter.WriteFile(path, new[] { new RecordBlock(RcData, new ResourceId(1u), 0, new byte[] { 1 }), new RecordBlock(RcData, new ResourceId(2u), 0, new byte[] { 2 }) });
        ResourceDocument document = ResourceDocument.OpenDocument(path, LoadFlags.None);
        ResourceEntry5 one = document.FindEntry(RcData, new ResourceId(1u), 0);
        ResourceEntry5 two = document.FindEntry(RcData, new ResourceId(2u), 0);

        // Changes made between BeginBatch and EndBatch form one group.
        document.BeginBatch();
        one.SetData(new byte[] { 10 });
        two.Mark();
        document.EndBatch();
        // A removed entry no longer takes up its id.
        Assert.Equal(2, document.GetNextFreeId(RcData));

        // One batch is one undo step, and it comes back with redo.
        Assert.Same(one, document.PopUndoGroup());
        Assert.Equal(new byte[] { 1 }, one.GetData());
        Assert.False(two.IsMarked());
        // Once everything is undone back to the opened state, HasEntries is false.
        Assert.False(document.HasEntries());
        Assert.Same(one, document.PopRedoGroup());
        Assert.Equal(new byte[] { 10 }, one.GetData());
        Assert.True(two.IsMarked());

        // RunBatch returns both entries to how they were when opened.
        document.RunBatch();
        Assert.Equal(new byte[] { 1 }, one.GetData());
        Assert.False(two.IsMarked());
        Assert.False(document.HasEntries());
        // Reverting all is itself one step that undo takes back.
        document.PopUndoGroup();
        // Undoing the revert brings back the changed state, so HasEntries is true again.
        Assert.True(document.HasEntries());
        Assert.Equal(new byte[] { 10 }, one.GetData());
    }

    private static string Describe(ResourceEntry5 entry)
    {
        // Type, name, language and base64 data joined with slashes, so that two entry lists
        // compare in order.
        return entry.GetTypeId() + "/" + entry.GetResourceName() + "/" + entry.GetLanguage() + "/" + Convert.ToBase64String(entry.GetData());
    }

    /// <summary>
    /// A PE with an empty .rsrc followed by another section, filled by the program's own save.
    /// </summary>
    private string CreatePeWithResources(bool pe64)
    {
        string path = Path.Combine(folder, pe64 ? "x64.dll" : "x86.dll");
        File.WriteAllBytes(path, EmptyPe(pe64));
        ResourceDocument document = ResourceDocument.OpenDocument(path, LoadFlags.None);
        // The fresh image's resource directory has no entries, so nothing is listed.
        Assert.Empty(document.GetEntries());
        // The version bytes are copied from the program's own file, which gives a complete
        // VS_VERSION_INFO without building one.
        byte[] version = ResourceDocument.OpenDocument(ProgramPath, LoadFlags.None).FindEntry(Version, new ResourceId(1u), null).GetData();
        document.AddEntry(Version, new ResourceId(1u), 1033, version);
        document.AddEntry(Icon, new ResourceId(1u), 1033, IconImage());
        document.AddEntry(GroupIcon, new ResourceId("MAINICON"), 1033, IconGroup());
        document.AddEntry(Manifest, new ResourceId(1u), 1033, ManifestText());
        // With tracking off, Save returns null here instead of a backup path.
        document.SetTrackingEnabled(false);
        Assert.Null(document.Save());
        return path;
    }

    private static byte[] EmptyPe(bool pe64)
    {
        // 0x600 bytes: the headers in the first 0x200, .rsrc at file offset 0x200 and .reloc at
        // 0x400.
        byte[] image = new byte[0x600];
        using (BinaryWriter writer = new BinaryWriter(new MemoryStream(image)))
        {
            // The MZ signature. e_lfanew at 0x3C points to the PE header at 0x40.
            writer.Write((ushort)0x5A4D);
            writer.Seek(0x3C, SeekOrigin.Begin);
            writer.Write(0x40);
            writer.Seek(0x40, SeekOrigin.Begin);
            // "PE\0\0", then the file header: machine (0x14C or 0x8664), two sections, 12 zero
            // bytes for the time stamp and symbol fields, the optional header size and the
            // characteristics.
            writer.Write(0x4550);
            writer.Write((ushort)(pe64 ? 0x8664 : 0x14C));
            writer.Write((ushort)2);
            writer.Write(new byte[12]);
            int optionalSize = pe64 ? 0xF0 : 0xE0;
            writer.Write((ushort)optionalSize);
            // 0x2102 is EXECUTABLE_IMAGE | 32BIT_MACHINE | DLL.
            writer.Write((ushort)0x2102);
            // The optional header starts at 0x40 + 4 + 20 = 0x58.
            int optional = 0x58;
            // The magic value is 0x10B for PE32 and 0x20B for PE32+.
            writer.Write((ushort)(pe64 ? 0x20B : 0x10B));
            // Offset 32 of the optional header holds SectionAlignment and FileAlignment, set to
            // 0x1000 and 0x200.
            writer.Seek(optional + 32, SeekOrigin.Begin);
            writer.Write(0x1000);
            writer.Write(0x200);
            // Offset 56 holds SizeOfImage and SizeOfHeaders. 0x3000 covers the headers plus two
            // 0x1000 sections.
            writer.Seek(optional + 56, SeekOrigin.Begin);
            writer.Write(0x3000);
            writer.Write(0x200);
            // Data directories start at offset 96 in PE32 and 112 in PE32+. The field just before
            // them is NumberOfRvaAndSizes, set to 16.
            int directories = optional + (pe64 ? 112 : 96);
            writer.Seek(directories - 4, SeekOrigin.Begin);
            writer.Write(16);
            // Each directory is 8 bytes, so the resource directory, index 2, is at +16: RVA 0x1000
            // and size 16.
            writer.Seek(directories + 16, SeekOrigin.Begin);
            writer.Write(0x1000);
            writer.Write(16);
            // The section table follows the optional header. Each entry holds the name, virtual
            // size, virtual address, raw size, raw pointer, 12 bytes of relocation and line-number
            // fields, and the characteristics.
            writer.Seek(optional + optionalSize, SeekOrigin.Begin);
            writer.Write(Encoding.ASCII.GetBytes(".rsrc\0\0\0"));
            // A virtual size of 16 covers one resource directory of 16 zero bytes: a root with no
            // entries.
            writer.Write(16);
            writer.Write(0x1000);
            writer.Write(0x200);
            writer.Write(0x200);
            writer.Write(new byte[12]);
            // Initialized data, readable.
            writer.Write(0x40000040);
            writer.Write(Encoding.ASCII.GetBytes(".reloc\0\0"));
            writer.Write(16);
            writer.Write(0x2000);
            writer.Write(0x200);
            writer.Write(0x400);
            writer.Write(new byte[12]);
            // The same flags as .rsrc, plus discardable.
            writer.Write(0x42000040);
            writer.Seek(0x400, SeekOrigin.Begin);
            // The .reloc raw data at 0x400 is the marker that TrailingSection reads back later.
            writer.Write(TrailingData());
        }
        return image;
    }

    /// <summary>
    /// A 16-bit NE image with two RT_RCDATA resources of 16 bytes: ordinal 1 and "HELLO".
    /// </summary>
    private static byte[] NeImage()
    {
        // 0x120 bytes: the headers, the resource table at 0x80 and the resource data from 0x100.
        byte[] image = new byte[0x120];
        using (BinaryWriter writer = new BinaryWriter(new MemoryStream(image)))
        {
            writer.Write((ushort)0x5A4D);
            writer.Seek(0x3C, SeekOrigin.Begin);
            writer.Write(0x40);
            writer.Seek(0x40, SeekOrigin.Begin);
            // NE signature at 0x40.
            writer.Write((ushort)0x454E);
            // Offset 36 of the NE header is the resource table offset and the next word is the
            // resident-name table offset, both relative to the NE header: 0x80 and 0xAC.
            writer.Seek(0x40 + 36, SeekOrigin.Begin);
            writer.Write((ushort)0x40);
            writer.Write((ushort)(0x40 + 44));
            writer.Seek(0x80, SeekOrigin.Begin);
            // An alignment shift of 4: offsets and lengths are counted in 16-byte units.
            writer.Write((ushort)4);
            // Type 0x800A: the high bit marks an integer id, and 10 is RT_RCDATA. Two entries
            // follow after a 4-byte reserved field.
            writer.Write((ushort)0x800A);
            writer.Write((ushort)2);
            writer.Write(0);
            // Each entry is offset, length, flags, id and two reserved words. Offsets 0x10 and
            // 0x11 shifted by 4 give 0x100 and 0x110, and a length of 1 gives 16 bytes. Id 0x8001
            // is the integer 1, and id 36 points at the name 36 bytes into the table.
            foreach (ushort[] entry in new[] { new ushort[] { 0x10, 1, 0x30, 0x8001, 0, 0 }, new ushort[] { 0x11, 1, 0x30, 36, 0, 0 } })
            {
                foreach (ushort value in entry)
                {
                    writer.Write(value);
                }
            }
            // A zero type id ends the type list. "HELLO" follows as a length byte and its text, at
            // 0x80 + 36 = 0xA4.
            writer.Write((ushort)0);
            writer.Write((byte)5);
            writer.Write(Encoding.ASCII.GetBytes("HELLO"));
            writer.Seek(0x100, SeekOrigin.Begin);
            writer.Write(Enumerable.Repeat((byte)0x11, 16).ToArray());
            writer.Write(Enumerable.Repeat((byte)0x22, 16).ToArray());
        }
        return image;
    }

    /// <summary>
    /// A 16x16 32-bit icon image: BITMAPINFOHEADER with the doubled height, pixels, AND mask.
    /// </summary>
    private static byte[] IconImage()
    {
        // The 40-byte header, 16 x 16 pixels of 4 bytes each, and an AND mask of 16 rows of 4
        // bytes (16 bits per row, padded to 32).
        byte[] image = new byte[40 + 16 * 16 * 4 + 16 * 4];
        BitConverter.GetBytes(40).CopyTo(image, 0);
        BitConverter.GetBytes(16).CopyTo(image, 4);
        // The height is 32, twice 16, because the mask rows are counted too.
        BitConverter.GetBytes(32).CopyTo(image, 8);
        BitConverter.GetBytes((ushort)1).CopyTo(image, 12);
        BitConverter.GetBytes((ushort)32).CopyTo(image, 14);
        for (int i = 40; i < 40 + 16 * 16 * 4; i += 4)
        {
            // Fills every pixel with one colour. The mask stays zero.
            BitConverter.GetBytes(0xFF3366CCu).CopyTo(image, i);
        }
        return image;
    }

    /// <summary>
    /// GRPICONDIR with one 14-byte entry pointing at RT_ICON 1.
    /// </summary>
    private static byte[] IconGroup()
    {
        // A 6-byte header (reserved, type, count) and one 14-byte entry.
        byte[] group = new byte[6 + 14];
        BitConverter.GetBytes((ushort)1).CopyTo(group, 2);
        BitConverter.GetBytes((ushort)1).CopyTo(group, 4);
        // Width and height 16, then colour count and reserved left at zero, planes 1 and bit count
        // 32.
        group[6] = 16;
        group[7] = 16;
        BitConverter.GetBytes((ushort)1).CopyTo(group, 10);
        BitConverter.GetBytes((ushort)32).CopyTo(group, 12);
        // The bytes in the resource equal the icon image length: 40 + 1024 + 64 = 1128.
        BitConverter.GetBytes(IconImage().Length).CopyTo(group, 14);
        // The RT_ICON id 1 at offset 18 links the group to the icon entry.
        BitConverter.GetBytes((ushort)1).CopyTo(group, 18);
        return group;
    }

    private static byte[] TrailingData()
    {
        // The bytes 1 through 16, so a match cannot come from a region of zeros.
        return Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
    }

    /// <summary>
    /// The raw data of the section named .reloc, found through the section table.
    /// </summary>
    private static byte[] TrailingSection(byte[] image)
    {
        // e_lfanew. The section table starts after the 4-byte signature, the 20-byte file header
        // and the optional header, whose size is read at pe + 20.
        int pe = BitConverter.ToInt32(image, 0x3C);
        int table = pe + 24 + BitConverter.ToUInt16(image, pe + 20);
        // The section count is read from pe + 6. Each section header is 40 bytes.
        for (int i = 0; i < BitConverter.ToUInt16(image, pe + 6); i++)
        {
            if (Encoding.ASCII.GetString(image, table + i * 40, 6) == ".reloc")
            {
                // PointerToRawData, at +20 in the section header, gives the file offset of the
                // section's data, from which 16 bytes are taken.
                return image.Skip(BitConverter.ToInt32(image, table + i * 40 + 20)).Take(16).ToArray();
            }
        }
        // Returns null when no section has that name, and the comparison with TrailingData then
        // fails.
        return null;
    }

    private static byte[] ManifestText()
    {
        return Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n<assembly xmlns=\"urn:schemas-microsoft-com:asm.v1\" manifestVersion=\"1.0\"/>\r\n");
    }
}
