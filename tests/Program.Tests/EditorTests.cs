/*
 * Tests the resource editors end to end through their own controls. Each test builds a resource
 * entry from bytes, opens it in an editor hosted on a shown form, changes it by setting grid
 * cells, text boxes or tab pages, and then decodes GetModifiedData with the program's codecs to
 * check what would be saved. The helpers reach private controls by field name through reflection,
 * so renaming a control field breaks these tests rather than the editors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The resource editors: each opens an entry of its kind, makes one change the way its controls
/// do, and its saved bytes are decoded by the program's own codec.
/// </summary>
public class EditorTests
{
    /// <summary>
    /// Each call builds its own empty resource document, so tests share no entries; language 1033
    /// matches the one Decode passes to the factory.
    /// </summary>
    private static ResourceEntry5 AddEntry(Win32Resources.ResourceTypes type, uint name, byte[] data)
    {
        return ResourceDocument.CreateEmpty().AddEntry(new ResourceId(type), new ResourceId(name), 1033, data);
    }

    /// <summary>
    /// The view is shown in a form, as the viewer hosts it, so its grids have handles.
    /// </summary>
    private static T Open<T>(T view, ResourceEntry5 entry) where T : BinaryDocumentView
    {
        // The form is shown before Open so the editor's controls already have handles when the
        // entry is loaded.
        Form form = new Form();
        form.Controls.Add(view);
        form.Show();
        view.Open(entry);
        return view;
    }

    private static T Field<T>(object owner, string name)
    {
        // GetField returns null for an unknown name, so a misspelt field fails here with a
        // NullReferenceException rather than an assertion.
        return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
    }

    private static T Decode<T>(ResourceEntry5 entry, byte[] data) where T : ResourceEntry2
    {
        // Rebuilds a resource object from saved bytes with the entry's own type and name; a
        // factory result of another class fails the cast.
        return (T)ResourceFactory.CreateResourceFromData(entry.GetTypeId(), entry.GetResourceName(), 1033, data, null);
    }

    [Fact]
    public void StringBlockEditorSavesTheEditedRow()
    {
        // String block 2 holds ids 16 to 31, so ids 16 and 17 fill its first two slots.
        StringPage page = new StringPage((ushort)2);
        page[16] = "first";
        page[17] = "second";
        ResourceEntry5 entry = AddEntry(Win32Resources.ResourceTypes.RT_STRING, 2, page.GetBytes());
        StringTableEditor3 editor = Open(new StringTableEditor3(), entry);
        DataGridView grid = Field<DataGridView>(editor, "grid");
        // The grid always shows the block's 16 slots, empty ones included.
        Assert.Equal(16, grid.Rows.Count);
        Assert.Equal("first", grid.Rows[0].Cells[1].Value);

        // Row 1 is id 17 and row 5 is id 21, so one existing string changes and one empty slot
        // gains text.
        grid.Rows[1].Cells[1].Value = "changed";
        grid.Rows[5].Cells[1].Value = "added";

        Dictionary<ushort, string> saved = Decode<StringPage>(entry, editor.GetModifiedData()).GetStrings();
        Assert.Equal(new[] { "first", "changed", "added" }, new ushort[] { 16, 17, 21 }.Select(id => saved[id]));
        // Empty slots are not saved, so only the three strings with text come back.
        Assert.Equal(3, saved.Count);
        // Undo reverts only the latest edit, the string added at id 21, and the decoded block no
        // longer has that id.
        editor.Undo();
        Assert.False(Decode<StringPage>(entry, editor.GetModifiedData()).GetStrings().ContainsKey(21));
    }

    [Fact]
    public void MessageTableEditorSavesTheEditedText()
    {
        byte[] data = StringTableCodec.Build(new List<StringTableCodec.Entry>
        {
            new StringTableCodec.Entry { Id = 1, Flags = 1, Text = "one\r\n" },
            new StringTableCodec.Entry { Id = 0x10, Flags = 0, Text = "sixteen\r\n" },
        });
        StringTableEditor editor = Open(new StringTableEditor(), AddEntry(Win32Resources.ResourceTypes.RT_MESSAGETABLE, 1, data));
        DataGridView grid = Field<DataGridView>(editor, "m_Grid");
        // The text box edits whichever message the current cell's row holds, here the one with id
        // 0x10.
        grid.CurrentCell = grid.Rows[1].Cells[0];

        Field<TextBox>(editor, "m_Text").Text = "changed\r\n";
        // Column 1 of a row is the enabled flag; clearing it on row 0 leaves that message's text
        // untouched.
        grid.Rows[0].Cells[1].Value = false;

        Assert.True(StringTableCodec.Parse(editor.GetModifiedData(), out List<StringTableCodec.Entry> saved, out string error), error);
        // The saved table keeps the messages in id order, with only the second message's text
        // replaced.
        Assert.Equal(new uint[] { 1, 0x10 }, saved.Select(e => e.Id));
        Assert.Equal(new[] { "one\r\n", "changed\r\n" }, saved.Select(e => e.Text));
        Assert.False(saved[0].Enabled);
    }

    [Fact]
    public void MessageTableEditorShowsTheCurrentMessageAfterASave()
    {
        ResourceEntry5 entry = AddEntry(Win32Resources.ResourceTypes.RT_MESSAGETABLE, 1, StringTableCodec.Build(new List<StringTableCodec.Entry>
        {
            new StringTableCodec.Entry { Id = 1, Flags = 1, Text = "one\r\n" },
            new StringTableCodec.Entry { Id = 2, Flags = 1, Text = "two\r\n" },
        }));
        StringTableEditor editor = Open(new StringTableEditor(), entry);
        TextBox text = Field<TextBox>(editor, "m_Text");
        text.Text = "changed\r\n";

        // What the viewer does with the modified editor once File > Save has stored its data.
        entry.SetData(editor.GetModifiedData());
        // Reopening the same editor on the stored bytes has to reload the text box, or the next
        // edit would be applied to stale content.
        editor.Open(entry);
        Assert.Equal("changed\r\n", text.Text);
        text.Text = "again\r\n";

        Assert.True(StringTableCodec.Parse(editor.GetModifiedData(), out List<StringTableCodec.Entry> saved, out string error), error);
        // The second edit lands on the first message again, since reopening keeps the first
        // message current, and the second message is untouched.
        Assert.Equal(new[] { "again\r\n", "two\r\n" }, saved.Select(e => e.Text));
    }

    [Fact]
    public void AcceleratorEditorSavesTheEditedKeyAndRejectsABadOne()
    {
        AcceleratorTable table = new AcceleratorTable();
        table.GetEntries().Add(new AcceleratorEntry(NativeStructs.AcceleratorVirtualKey.VIRTKEY | NativeStructs.AcceleratorVirtualKey.CONTROL, (ushort)'O', 100));
        table.GetEntries().Add(new AcceleratorEntry(NativeStructs.AcceleratorVirtualKey.VIRTKEY, (ushort)NativeStructs.VirtualKeys.VK_F5, 101));
        ResourceEntry5 entry = AddEntry(Win32Resources.ResourceTypes.RT_ACCELERATOR, 1, table.GetBytes());
        AcceleratorTablePanel editor = Open(new AcceleratorTablePanel(), entry);
        DataGridView grid = Field<DataGridView>(editor, "dataGrid");
        // The key column shows a virtual key by its VK_ name, not its number.
        Assert.Equal("VK_F5", grid.Rows[1].Cells[0].Value);

        // Typing a letter in the key column sets that character's code, and checking column 4 adds
        // SHIFT to the flags CONTROL and VIRTKEY already held.
        grid.Rows[0].Cells[0].Value = "S";
        grid.Rows[0].Cells[4].Value = true;

        List<AcceleratorEntry> saved = Decode<AcceleratorTable>(entry, editor.GetModifiedData()).GetEntries();
        Assert.Equal((ushort)'S', saved[0].GetKey());
        Assert.Equal(NativeStructs.AcceleratorVirtualKey.VIRTKEY | NativeStructs.AcceleratorVirtualKey.CONTROL | NativeStructs.AcceleratorVirtualKey.SHIFT, saved[0].GetVirtualKey());
        // Row 1 was not touched, so its command id comes back unchanged.
        Assert.Equal(101u, saved[1].GetCommand());

        // A command of 70000, more than 16 bits can hold, makes GetModifiedData throw
        // FormatException instead of returning bytes.
        grid.Rows[1].Cells[6].Value = "70000";
        Assert.Throws<FormatException>(() => editor.GetModifiedData());
    }

    /// <summary>
    /// The manifest's element names are hidden strings, so the title field (the last text field
    /// of the first group) names its element through its Tag; setting it adds that element.
    /// </summary>
    [Fact]
    public void ManifestEditorSavesTheEditedTitle()
    {
        // The manifest starts with an empty assembly element, so the saved title element has to be
        // its only child.
        string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n<assembly xmlns=\"urn:schemas-microsoft-com:asm.v1\" manifestVersion=\"1.0\"/>";
        ResourceEntry5 entry = AddEntry(Win32Resources.ResourceTypes.RT_MANIFEST, 1, Encoding.UTF8.GetBytes(xml));
        XmlConfigEditor editor = Open(new XmlConfigEditor(), entry);
        // The title box is found by position, the last TextBox in the first control of the tools
        // panel, because its element name is only reachable through Tag.
        TextBox title = Field<Panel>(editor, "toolsPanel").Controls[0].Controls.OfType<TextBox>().Last();
        Assert.Equal(string.Empty, title.Text);

        title.Text = "New";

        byte[] saved = editor.GetModifiedData();
        // Decode also reports the text's encoding, which this test discards; Single fails if the
        // edit added more than one element.
        System.Xml.Linq.XElement element = System.Xml.Linq.XDocument.Parse(ResourceTypeResolver.Decode(saved, out Encoding _)).Root.Elements().Single();
        Assert.Equal((string)title.Tag, element.Name.LocalName);
        Assert.Equal("New", element.Value);
        entry.SetData(saved);
        // A fresh editor opened on the saved bytes must show the title again, so the edit survives
        // a round trip.
        Assert.Equal("New", Field<Panel>(Open(new XmlConfigEditor(), entry), "toolsPanel").Controls[0].Controls.OfType<TextBox>().Last().Text);
    }

    /// <summary>
    /// Find next moves on inside the attribute grid's cell; a rename to a name XML refuses keeps
    /// the attribute, a valid one replaces it.
    /// </summary>
    [Fact]
    public void XmlEditorFindsAndRenamesAttributesInTheGrid()
    {
        XmlEditor editor = Open(new XmlEditor(), AddEntry(Win32Resources.ResourceTypes.RT_MANIFEST, 1, Encoding.UTF8.GetBytes("<a b=\"x b x\"/>")));
        // RefreshSelection fills the attribute grid for the current element, the root here, which
        // Open alone leaves empty.
        typeof(XmlEditor).GetMethod("RefreshSelection", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(editor, null);
        DataGridView grid = Field<DataGridView>(editor, "gridAttributes");
        System.Xml.XmlElement element = Field<System.Xml.XmlDocument>(editor, "currentDocument").DocumentElement;
        FormatOptions query = new FormatOptions { Prefix = "x" };

        // In the value x b x the first find selects the x at index 0; the second moves on within
        // the same cell to the x at index 4.
        TextFinder.FindInGrid(null, grid, query, true);
        TextFinder.FindInGrid(null, grid, query, true);
        Assert.Equal(4, ((TextBox)grid.EditingControl).SelectionStart);
        // Ending the edit commits the cell before the name cell is changed.
        grid.EndEdit();

        // b c is no valid XML name because of the space, so the attribute keeps its name b and its
        // value.
        grid.Rows[0].Cells[0].Value = "b c";
        Assert.Equal("x b x", element.GetAttribute("b"));
        // A valid name moves the value to c and removes b.
        grid.Rows[0].Cells[0].Value = "c";
        Assert.Equal("x b x", element.GetAttribute("c"));
        Assert.False(element.HasAttribute("b"));

        // The content box replaces the text where it stood; the child elements and the whitespace
        // between them stay.
        editor = Open(new XmlEditor(), AddEntry(Win32Resources.ResourceTypes.RT_MANIFEST, 2, Encoding.UTF8.GetBytes("<a>one<b/>\n <c/></a>")));
        typeof(XmlEditor).GetMethod("RefreshSelection", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(editor, null);
        Field<TextBox>(editor, "txtContent").Text = "two";
        // XmlDocument writes empty elements as b with a space before the slash, and the newline
        // and space between b and c are kept.
        Assert.Equal("<a>two<b />\n <c /></a>", Field<System.Xml.XmlDocument>(editor, "currentDocument").DocumentElement.OuterXml);
    }

    /// <summary>
    /// Leaving the Text page parses its text into the tree; a text that does not parse keeps the
    /// Text page with its error shown.
    /// </summary>
    [Fact]
    public void ManifestTextIsParsedWhenItsPageIsLeft()
    {
        XmlConfigEditor editor = Open(new XmlConfigEditor(), AddEntry(Win32Resources.ResourceTypes.RT_MANIFEST, 1, Encoding.UTF8.GetBytes("<assembly/>")));
        TabControl tabs = Field<TabControl>(editor, "tabControl1");
        TextBuffer text = Field<DocumentHost>(editor, "documentHost").GetDocument();
        // Index 2 is the Text page and index 1 the tree page; switching away from 2 is what
        // triggers the parse.
        tabs.SelectedIndex = 2;

        text.SetText("<assembly><description>x</description></assembly>");
        tabs.SelectedIndex = 1;
        // The tree's first node is the root and its first child carries the parsed description
        // element in Tag.
        Assert.Equal("description", ((System.Xml.Linq.XElement)Field<TreeView>(editor, "treeView1").Nodes[0].Nodes[0].Tag).Name.LocalName);

        tabs.SelectedIndex = 2;
        // An unclosed root does not parse, so the switch back to the tree page is undone.
        text.SetText("<assembly>");
        tabs.SelectedIndex = 1;
        Assert.Equal(2, tabs.SelectedIndex);
        Assert.True(Field<Label>(editor, "labelError").Visible);
    }

    /// <summary>
    /// MENU template: an "&amp;File" popup holding a checked item with a shortcut, a separator and a
    /// grayed item; then a right-justified top-level item.
    /// </summary>
    [Fact]
    public void MenuPreviewShowsTheMenu()
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream, Encoding.Unicode);
        // The int zero fills the template's two 16-bit header words before the first item.
        writer.Write(0);
        void Item(ushort option, ushort? id, string text)
        {
            writer.Write(option);
            if (id.HasValue)
            {
                writer.Write(id.Value);
            }
            writer.Write(Encoding.Unicode.GetBytes(text + "\0"));
        }
        Item(0x10, null, "&File");
        Item(0x08, 100, "&Open\tCtrl+O");
        // A separator is written as an item with id 0 and empty text.
        Item(0, 0, "");
        Item(0x81, 101, "E&xit");
        Item(0x4080, 102, "&Help");
        PolicyTreeEditor editor = Open(new PolicyTreeEditor(), AddEntry(Win32Resources.ResourceTypes.RT_MENU, 1, stream.ToArray()));

        ToolStripItemCollection bar = Field<MenuStrip>(editor, "menuStrip").Items;
        Assert.Equal(new[] { "&File", "&Help" }, bar.Cast<ToolStripItem>().Select(i => i.Text));
        Assert.Equal(ToolStripItemAlignment.Right, bar[1].Alignment);
        ToolStripItemCollection file = ((ToolStripMenuItem)bar[0]).DropDownItems;
        Assert.IsType<ToolStripSeparator>(file[1]);
        ToolStripMenuItem open = (ToolStripMenuItem)file[0];
        // The text after the tab in the item's caption is shown as its shortcut display string,
        // not as part of its text.
        Assert.Equal("&Open", open.Text);
        Assert.Equal("Ctrl+O", open.ShortcutKeyDisplayString);
        Assert.True(open.Checked);
        // The separator sits at index 1, so index 2 is the Exit item, which must come out
        // disabled.
        Assert.False(file[2].Enabled);
    }
}
