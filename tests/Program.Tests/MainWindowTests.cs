/*
 * These tests drive the main window's work through ResourceTreePanel and MainForm on copies of the
 * program's own assembly, which has real resources. They check the tree layout, rename with undo,
 * delete with revert, a locked entry, adding a type, copying between documents, closing tabs,
 * switching viewer pages, and the thumbnail cache. Document changes reach the tree through work
 * the panel posts to its handle, so each change is followed by Application.DoEvents before the
 * tree is read. Private members of MainForm and ResourceViewer are reached by name through
 * reflection. Forms are collected in a list and disposed with the temp folder after each test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The main window's jobs through MainForm and ResourceTreePanel: the tree over an opened file,
/// rename, delete, undo, revert, add by type, copy and paste between two documents, closing a
/// tab, and the thumbnail cache the tree draws from.
/// </summary>
public class MainWindowTests : IDisposable
{
    /// <summary>
    /// The type id VersionOf looks up, paired with ordinal 1.
    /// </summary>
    private static readonly ResourceId Version = new ResourceId(Win32Resources.ResourceTypes.RT_VERSION);

    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder and form list.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "mainwindow-" + Guid.NewGuid().ToString("N"));
    private readonly List<Form> forms = new List<Form>();

    public MainWindowTests()
    {
        Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
        foreach (Form form in forms)
        {
            form.Dispose();
        }
        // The folder is deleted recursively along with every copied program in it.
        Directory.Delete(folder, true);
    }

    private string CopyOfProgram()
    {
        string path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".exe");
        // The assembly that defines ResourceDocument is copied, so opening and changing a document
        // never touches the running file.
        File.Copy(typeof(ResourceDocument).Assembly.Location, path);
        return path;
    }

    // The panel posts its work to its own handle, so it lives on a shown form.
    private ResourceTreePanel Show(ResourceDocument document)
    {
        Form form = new Form();
        forms.Add(form);
        ResourceTreePanel panel = new ResourceTreePanel(document, new ImageList()) { Dock = DockStyle.Fill };
        form.Controls.Add(panel);
        form.Show();
        // Runs the work the panel has already posted, so the tree is filled before the panel is
        // returned.
        Application.DoEvents();
        return panel;
    }

    private static TreeNode NodeOf(ResourceTreePanel panel, ResourceEntry5 entry)
    {
        // Searches two levels, type nodes and then their children, comparing each Tag to the entry
        // by reference. Returns null when the entry has no node.
        return panel.GetTreeView().Nodes.Cast<TreeNode>().SelectMany(type => type.Nodes.Cast<TreeNode>()).FirstOrDefault(node => node.Tag == entry);
    }

    private static ResourceEntry5 VersionOf(ResourceTreePanel panel)
    {
        // Looks up the version resource with ordinal 1, passing null for the language.
        return panel.GetDocument().FindEntry(Version, new ResourceId(1u), null);
    }

    [Fact]
    public void OpenedFileListsEachTypeWithItsResources()
    {
        ResourceTreePanel panel = Show(ResourceDocument.OpenDocument(CopyOfProgram(), LoadFlags.None));
        List<ResourceEntry5> entries = panel.GetDocument().GetLiveEntries().ToList();

        TreeView tree = panel.GetTreeView();
        // There is one top-level node per distinct type among the live entries.
        Assert.Equal(entries.Select(e => e.GetTypeId()).Distinct().Count(), tree.Nodes.Count);
        Assert.All(entries, e => Assert.NotNull(NodeOf(panel, e)));
        // Each child node's entry must have the type stored in its parent's Tag.
        Assert.All(tree.Nodes.Cast<TreeNode>(), type => Assert.All(type.Nodes.Cast<TreeNode>(), node => Assert.Equal(type.Tag, ((ResourceEntry5)node.Tag).GetTypeId())));
    }

    [Fact]
    public void RenameMarksTheNodeAndUndoRestoresTheName()
    {
        ResourceTreePanel panel = Show(ResourceDocument.OpenDocument(CopyOfProgram(), LoadFlags.None));
        ResourceEntry5 version = VersionOf(panel);
        panel.SelectResource(version);

        // What Resource > Rename does once its dialog is confirmed.
        version.Rename(new ResourceId(7u), version.GetLanguage());
        Application.DoEvents();
        Assert.EndsWith("*", NodeOf(panel, version).Text);

        // Edit > Undo with the tree focused.
        panel.SelectFirstResource();
        Application.DoEvents();
        // Ordinal 1 is the name the version resource had before the rename, and the node loses its
        // star.
        Assert.Equal(1, version.GetResourceName().GetOrdinal());
        Assert.False(NodeOf(panel, version).Text.EndsWith("*"));
    }

    [Fact]
    public void DeleteRemovesTheNodeAndRevertBringsItBack()
    {
        ResourceTreePanel panel = Show(ResourceDocument.OpenDocument(CopyOfProgram(), LoadFlags.None));
        ResourceEntry5 version = VersionOf(panel);
        panel.SelectResource(version);

        // Deleting only marks the entry, so the object still exists. Its node is gone and the
        // panel reports pending changes.
        panel.DeleteSelection();
        Application.DoEvents();
        Assert.True(version.IsMarked());
        Assert.Null(NodeOf(panel, version));
        Assert.True(panel.HasPendingChanges());

        // Resource > Revert.
        version.RevertChanges();
        Application.DoEvents();
        Assert.False(version.IsMarked());
        Assert.NotNull(NodeOf(panel, version));
    }

    [Fact]
    public void DeleteKeyLeavesALockedResource()
    {
        ResourceTreePanel panel = Show(ResourceDocument.OpenDocument(CopyOfProgram(), LoadFlags.None));
        // First throws if the copied program has no locked entry, so the test depends on that file
        // having one.
        ResourceEntry5 locked = panel.GetDocument().GetLiveEntries().First(e => e.IsLocked2());
        panel.SelectResource(locked);

        // The private key handler is called with Delete, as if the key were pressed in the tree.
        typeof(ResourceTreePanel).GetMethod("onTreeKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { panel.GetTreeView(), new KeyEventArgs(Keys.Delete) });
        Application.DoEvents();
        Assert.False(locked.IsMarked());
        Assert.NotNull(NodeOf(panel, locked));
    }

    [Fact]
    public void AddByTypeAddsATypeNodeWithTheNewResource()
    {
        ResourceTreePanel panel = Show(ResourceDocument.OpenDocument(CopyOfProgram(), LoadFlags.None));
        int types = panel.GetTreeView().Nodes.Count;

        // What Resource > Add by type creates once its dialog is confirmed.
        ResourceEntry5 added = ResourceTypeMenu.CreateResource(panel.GetDocument(), Win32Resources.ResourceTypes.RT_BITMAP, new ResourceId(5u), 1033);
        Application.DoEvents();

        Assert.Equal(types + 1, panel.GetTreeView().Nodes.Count);
        Assert.NotNull(NodeOf(panel, added));
    }

    [Fact]
    public void CopiedResourcePastesIntoAnotherDocument()
    {
        ResourceTreePanel source = Show(ResourceDocument.OpenDocument(CopyOfProgram(), LoadFlags.None));
        ResourceTreePanel target = Show(ResourceDocument.CreateEmpty());
        ResourceEntry5 version = VersionOf(source);
        source.SelectResource(version);

        source.CopySelection();
        // Once the source has copied, the empty target reports that it can paste.
        Assert.True(target.CanPaste());
        target.PasteFromClipboard();
        Application.DoEvents();

        ResourceEntry5 pasted = VersionOf(target);
        Assert.NotNull(pasted);
        // The pasted entry is found under the same type and ordinal 1 and carries byte-equal data.
        Assert.Equal(version.GetData(), pasted.GetData());
        Assert.NotNull(NodeOf(target, pasted));
    }

    [Fact]
    public void ClosingATabRemovesItAndItsPanel()
    {
        MainForm form = new MainForm();
        forms.Add(form);
        form.Show();
        TabControl tabs = (TabControl)typeof(MainForm).GetField("tabResources", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        int before = tabs.TabCount;

        // ShowDocument opens the document in a new tab and selects it. The tab's Tag holds its
        // tree panel.
        typeof(MainForm).GetMethod("ShowDocument", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { ResourceDocument.OpenDocument(CopyOfProgram(), LoadFlags.None) });
        TabPage page = tabs.SelectedTab;
        ResourceTreePanel panel = (ResourceTreePanel)page.Tag;
        Assert.Equal(before + 1, tabs.TabCount);

        // CloseTab returns true when the tab was closed, and the panel is disposed with it.
        bool closed = (bool)typeof(MainForm).GetMethod("CloseTab", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { page });

        Assert.True(closed);
        Assert.Equal(before, tabs.TabCount);
        Assert.True(panel.IsDisposed);
    }

    [Fact]
    public void ClosingBothTabsWhileAnotherWindowHasTheFocusShowsTheNextTabThenTheWelcomePanel()
    {
        MainForm form = new MainForm();
        forms.Add(form);
        form.Show();
        TabControl tabs = (TabControl)typeof(MainForm).GetField("tabResources", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        MethodInfo showDocument = typeof(MainForm).GetMethod("ShowDocument", BindingFlags.Instance | BindingFlags.NonPublic);
        showDocument.Invoke(form, new object[] { ResourceDocument.OpenDocument(CopyOfProgram(), LoadFlags.None) });
        showDocument.Invoke(form, new object[] { ResourceDocument.OpenDocument(CopyOfProgram(), LoadFlags.None) });
        // The first tab is selected, so closing it should bring up the second.
        tabs.SelectedIndex = 0;
        TabPage next = tabs.TabPages[1];
        // As after a message box: the form's active control is the tree of the selected page,
        // the window system's focus is in another window.
        Form other = new Form();
        forms.Add(other);
        TextBox box = new TextBox();
        other.Controls.Add(box);
        other.Show();
        MethodInfo closeTab = typeof(MainForm).GetMethod("CloseTab", BindingFlags.Instance | BindingFlags.NonPublic);
        // Focusing the tree and then the other form's box leaves the form's active control inside
        // the selected page while the window focus is elsewhere. The assertions check that this
        // state holds before each close.
        void CloseSelectedTab()
        {
            ((ResourceTreePanel)tabs.SelectedTab.Tag).GetTreeView().Focus();
            box.Focus();
            Assert.False(tabs.SelectedTab.ContainsFocus);
            Assert.True(tabs.SelectedTab.Contains(form.ActiveControl));
            closeTab.Invoke(form, new object[] { tabs.SelectedTab });
        }

        CloseSelectedTab();
        // The next tab becomes selected and visible even though focus was never in the form.
        Assert.Same(next, tabs.SelectedTab);
        Assert.True(next.Visible);

        CloseSelectedTab();
        Assert.Equal(0, tabs.TabCount);
        // Closing the last tab leaves no tabs and shows quickStartPanel.
        Assert.True(((Control)typeof(MainForm).GetField("quickStartPanel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).Visible);
    }

    [Fact]
    public void CloseOthersKeepsOnlyTheTabUnderTheMenu()
    {
        MainForm form = new MainForm();
        forms.Add(form);
        form.Show();
        TabControl tabs = (TabControl)typeof(MainForm).GetField("tabResources", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        MethodInfo fileNew = typeof(MainForm).GetMethod("MenuFileNew_Execute", BindingFlags.Instance | BindingFlags.NonPublic);
        // File > New runs twice and gives two tabs, each with a tree panel. The first of them is
        // the one to keep.
        fileNew.Invoke(form, null);
        TabPage kept = tabs.SelectedTab;
        fileNew.Invoke(form, null);
        Assert.IsType<ResourceTreePanel>(tabs.SelectedTab.Tag);
        Assert.NotSame(kept, tabs.SelectedTab);

        // Setting tabUnderMenu does what a right click on a tab would do. The handler then closes
        // every other tab.
        typeof(MainForm).GetField("tabUnderMenu", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, kept);
        typeof(MainForm).GetMethod("CmsTab_CloseOthers", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });

        Assert.Equal(new[] { kept }, tabs.TabPages.Cast<TabPage>());
    }

    [Fact]
    public void ViewerShowsTheNextResourcesPageAfterAStringTableGrid()
    {
        ResourceTreePanel panel = Show(ResourceDocument.CreateEmpty());
        StringPage page = new StringPage((ushort)1);
        page[1] = "first";
        // String block 1 holds ids 0 to 15, so id 1 is its second slot.
        ResourceEntry5 strings = panel.GetDocument().AddEntry(new ResourceId(Win32Resources.ResourceTypes.RT_STRING), new ResourceId(1u), 1033, page.GetBytes());
        ResourceEntry5 bitmap;
        using (Bitmap image = new Bitmap(4, 2))
        {
            bitmap = panel.GetDocument().AddEntry(new ResourceId(Win32Resources.ResourceTypes.RT_BITMAP), new ResourceId(3u), 1033, IconCodec.BitmapToDib(image));
        }
        ResourceViewer viewer = panel.GetEditor();
        TabControl tabs = (TabControl)typeof(ResourceViewer).GetField("tabs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(viewer);
        // The viewer shows the bitmap, then the strings, then the string table's grid page, in
        // that order.
        panel.SelectResource(bitmap);
        Application.DoEvents();
        panel.SelectResource(strings);
        Application.DoEvents();
        // The string table's grid tab.
        tabs.SelectedTab = (TabPage)typeof(ResourceViewer).GetField("editorPage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(viewer);
        Application.DoEvents();

        panel.SelectResource(bitmap);
        Application.DoEvents();
        // Going back to the bitmap must leave only the selected page visible, so the grid page is
        // hidden.
        Assert.Equal(new[] { tabs.SelectedTab }, tabs.TabPages.Cast<TabPage>().Where(shown => shown.Visible));
    }

    [Fact]
    public void ThumbnailIsSharedUntilItsDataIsInvalidated()
    {
        ResourceDocument document = ResourceDocument.CreateEmpty();
        using (Bitmap bitmap = new Bitmap(40, 20))
        {
            ResourceEntry5 entry = document.AddEntry(new ResourceId(Win32Resources.ResourceTypes.RT_BITMAP), new ResourceId(1u), 1033, IconCodec.BitmapToDib(bitmap));
            // The blob is the key the thumbnail cache uses.
            ResourceBlob blob = IconRenderer.GetBlob(entry);

            Assert.True(IconRenderer.TryGetThumbnail(blob, 32, out Bitmap first));
            Assert.True(IconRenderer.TryGetThumbnail(blob, 32, out Bitmap second));
            // A second request for the same blob and size returns the same Bitmap instance. A
            // 40x20 image still gets a square 32x32 thumbnail.
            Assert.Same(first, second);
            Assert.Equal(new Size(32, 32), first.Size);

            // Invalidating by the entry's data drops the cached thumbnail, so the next request
            // builds a new one.
            IconRenderer.Invalidate(entry.GetData());
            Assert.True(IconRenderer.TryGetThumbnail(blob, 32, out Bitmap third));
            Assert.NotSame(first, third);
        }
    }

    [Fact]
    public void ThumbnailKeepsTheImageProportions()
    {
        using (Bitmap wide = new Bitmap(100, 50))
        using (Graphics g = Graphics.FromImage(wide))
        {
            g.Clear(Color.Red);
            // The scale is 40/100 = 0.4, so the height is 50*0.4 = 20 and the top offset is
            // (40-20)/2 = 10. Row 5 and row 35 lie outside the image and stay transparent.
            using (Bitmap thumbnail = IconRenderer.CreateThumbnail(wide, 40))
            {
                // 100x50 fits as 40x20, centred from row 10 to row 29.
                Assert.Equal(0, thumbnail.GetPixel(20, 5).A);
                Assert.Equal(Color.Red.ToArgb(), thumbnail.GetPixel(20, 20).ToArgb());
                Assert.Equal(0, thumbnail.GetPixel(20, 35).A);
            }
        }
    }
}
