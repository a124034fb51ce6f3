/*
 * Shows one opened resource document as a split view, with a tree of its live entries grouped by
 * type on the left and a ResourceViewer on the right. Entry events from the document update the
 * tree one node at a time, keeping viewById and the sorted order of type nodes and resource nodes
 * in step. A tree selection passes through BeforeSelect, where the viewer must commit, and then
 * AfterSelect, and is applied to the viewer later through BeginInvoke. While updatingTree is set,
 * selection handling is held back until endTreeUpdate. Thumbnails for icon and cursor resources
 * wait in a concurrent queue, and a timer applies them in small time-limited batches. The context
 * menu, keyboard, clipboard and drag-and-drop commands all pass through the same selection helpers
 * and the IsEditingAllowed check.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Resource_Cracker.Services;

/// <summary>
/// Represents the explorer UI of a single opened resource file.
/// </summary>
public sealed class ResourceTreePanel : UserControl
{
    /// <summary>Flags that applying the selection to the viewer is already posted.</summary>
    private bool isViewActionPosted;

    /// <summary>Font used for regular nodes.</summary>
    private Font regularFont;

    /// <summary>Font used for modified nodes and for the tree itself.</summary>
    private Font boldFont;

    /// <summary>Node highlighted as the current drop target.</summary>
    private TreeNode selectedGuideTarget;

    /// <summary>Node that was selected last, used to repaint it when the selection moves.</summary>
    private TreeNode lastSelectedNode;

    /// <summary>Node currently under the mouse.</summary>
    private TreeNode hotNode;

    /// <summary>Flags if tree node is currently dragged, in case tree itself is the drag/drop source.</summary>
    private bool isTreeNodeDragged;

    /// <summary>Flags if tree is currently updating at the moment.</summary>
    private bool updatingTree;

    /// <summary>Flags that the selection changed while the tree was updating.</summary>
    private bool selectionChanged;

    /// <summary>Flags that the selection is changed by history navigation.</summary>
    private bool isNavigating;

    /// <summary>Image list used to render tree.</summary>
    private ImageList imageList;

    /// <summary>Flags that a gallery refresh is already posted.</summary>
    private bool isGalleryRefreshPosted;

    /// <summary>Resource currently under the mouse.</summary>
    private ResourceEntry5 hoveredResource;

    #region Actions

    /// <summary>
    /// Context menu items, created once in initializeContextMenu; their visibility and enabled
    /// state are worked out again in explorerContextMenu_Opening each time the menu opens.
    /// </summary>
    private ToolStripMenuItem saveMenuItem;
    private ToolStripMenuItem exportMenuItem;
    private ToolStripMenuItem saveAllMenuItem;
    private ToolStripMenuItem convertMenuItem;
    private ToolStripMenuItem copyMenuItem;
    private ToolStripMenuItem replaceMenuItem;
    private ToolStripMenuItem pasteMenuItem;
    private ToolStripMenuItem renameMenuItem;
    private ToolStripMenuItem deleteMenuItem;
    private ToolStripMenuItem deleteAllMenuItem;
    private ToolStripMenuItem addMenuItem;
    private ToolStripMenuItem createMenuItem;
    private ToolStripMenuItem propertiesMenuItem;
    private ToolStripMenuItem viewerCopyMenuItem;
    private ToolStripMenuItem revertMenuItem;
    /// <summary>
    /// Action to run after the context menu closes. setClosedActionCallback sets it, and
    /// explorerContextMenu_Closed clears it before posting it, so it runs at most once per close.
    /// </summary>
    private Action viewClosedCallback;

    #endregion Actions

    /// <summary>
    /// Set once in the constructor; all document access goes through GetDocument.
    /// </summary>
    private ResourceDocument document;

    #region UI

    /// <summary>
    /// Panel1 holds the tree and keeps its size when the control is resized, because it is the
    /// fixed panel; Panel2 holds the viewer.
    /// </summary>
    private readonly SplitContainer splitContainer = new SplitContainer();
    private readonly NativeTreeView tree = new NativeTreeView();
    private readonly ResourceViewer viewer = new ResourceViewer();
    private readonly ContextMenuStrip explorerContextMenu = new ContextMenuStrip();

    #endregion UI

    /// <summary>
    /// Maps each resource shown in the tree to its node. buildTree, buildNodeView and
    /// removeTreeNode keep it in step with the nodes, and its keys drive label refreshes, thumbnail
    /// requests and history lookups.
    /// </summary>
    private readonly Dictionary<ResourceEntry5, TreeNode> viewById = new Dictionary<ResourceEntry5, TreeNode>();
    /// <summary>
    /// Navigation history of selected resources and type nodes; recordHistory keeps at most 200
    /// entries.
    /// </summary>
    private readonly List<NavigationEntry> history = new List<NavigationEntry>();
    /// <summary>
    /// Position of the current entry in history; -1 means the history is empty.
    /// </summary>
    private int historyIndex = -1;
    /// <summary>
    /// Its token goes with each BitmapScanQueue request. RefreshThumbnails cancels it and puts a
    /// new source in its place when thumbnails are switched off, so later requests are not already
    /// cancelled.
    /// </summary>
    private CancellationTokenSource imageResourceLoadCancellation = new CancellationTokenSource();
    /// <summary>
    /// Resources waiting for their thumbnail to be applied to the tree; loadImageResourcesFromQueue
    /// drains it on the UI thread.
    /// </summary>
    private readonly ConcurrentQueue<ResourceEntry5> imageResourcesToLoad = new ConcurrentQueue<ResourceEntry5>();
    /// <summary>
    /// The bitmap instance last applied to each resource (the caller's bitmap, not the scaled
    /// copy). ApplyResourceImageToNode compares by reference against it to skip work that would
    /// change nothing.
    /// </summary>
    private readonly Dictionary<ResourceEntry5, Bitmap> resourceImageAssignments = new Dictionary<ResourceEntry5, Bitmap>();
    /// <summary>
    /// Image list key given to each resource that ever got a thumbnail. Entries are never removed,
    /// so a later thumbnail for the same resource replaces its old slot instead of adding another
    /// image.
    /// </summary>
    private readonly Dictionary<ResourceEntry5, string> imageKeysByResource = new Dictionary<ResourceEntry5, string>();
    /// <summary>
    /// Drives the batched thumbnail loader; it runs only while the queue has items.
    /// </summary>
    private readonly System.Windows.Forms.Timer imageResourcesLoadingTimer = new System.Windows.Forms.Timer();
    /// <summary>
    /// Delays the hover preview; onTreeMouseMove restarts it whenever the hovered resource changes.
    /// </summary>
    private readonly System.Windows.Forms.Timer tooltipShowTimer = new System.Windows.Forms.Timer();

    /// <summary>
    /// Initializes a new instance of the ResourceTreePanel class.
    /// </summary>
    public ResourceTreePanel(ResourceDocument res, ImageList imageList)
    {
        // Must come first, because buildTree, the context menu handlers and the title all read the
        // document through GetDocument.
        this.setDocument(res);
        viewer.SetResourceInfo(res);

        this.Dock = DockStyle.Fill;

        // The tree font comes from settings, with the message box font family as the fallback
        // family name.
        regularFont = AppSettings.CreateFont(AppSettings.Current.TreeFontName, AppSettings.Current.TreeFontSize, SystemFonts.MessageBoxFont.FontFamily.Name);
        // Both fonts belong to the panel; ApplyFontSettings swaps them and Dispose releases them.
        boldFont = new Font(regularFont, FontStyle.Bold);

        // A private copy of the shared image list, same size and 32-bit for alpha, so thumbnails
        // added for this document do not change the list passed in.
        this.imageList = new ImageList
        {
            ColorDepth = ColorDepth.Depth32Bit,
            ImageSize = imageList.ImageSize
        };

        // The base images are copied in order so the fixed indices used here (2, 3, 8 and the
        // values in _imageIndicesByResourceType) point at the same pictures as in the source list;
        // thumbnails are added after them.
        for (int index = 0; index < imageList.Images.Count; index++)
        {
            this.imageList.Images.Add(imageList.Images[index]);
        }

        // 40 ms between thumbnail batches gives the UI loop time to handle input between batches.
        imageResourcesLoadingTimer.Interval = 40;
        imageResourcesLoadingTimer.Tick += this.onImageResourcesLoadingTimerTick;

        // The preview appears only if the hovered resource stays the same for 50 ms, because every
        // change restarts this timer.
        tooltipShowTimer.Interval = 50;
        tooltipShowTimer.Tick += this.onTooltipShowTimerTick;

        tree.Dock = DockStyle.Fill;
        tree.ImageList = this.imageList;
        // Row height is the bold font height plus 6, but at least 20; for example a bold font 15
        // px high gives 21.
        tree.ItemHeight = calculateTreeItemHeight(boldFont);
        tree.HideSelection = false;
        // With the bold font set on the control, the native tree sizes node bounds for bold text,
        // so the bold labels drawn by onTreeDrawNode fit inside them.
        tree.Font = boldFont;
        // The control still draws lines, buttons and icons; onTreeDrawNode draws only the
        // highlight and the text.
        tree.DrawMode = TreeViewDrawMode.OwnerDrawText;
        tree.DrawNode += this.onTreeDrawNode;
        // Registered with the static ThemeManager and removed again in Dispose.
        ThemeManager.AddThemeChangedHandler(this.onApplicationThemeChanged);
        tree.AllowDrop = true;
        tree.ContextMenuStrip = explorerContextMenu;
        // BeforeSelect can cancel a selection change when the viewer does not commit its pending
        // edits.
        tree.BeforeSelect += this.onTreeBeforeSelect;
        tree.AfterSelect += this.onTreeAfterSelect;
        tree.NodeMouseClick += this.onTreeNodeMouseClick;
        tree.NodeMouseDoubleClick += this.onTreeNodeMouseDoubleClick;
        tree.MouseMove += this.onTreeMouseMove;
        tree.MouseLeave += this.onTreeMouseLeave;
        tree.GotFocus += this.onTreeGotFocus;
        tree.LostFocus += this.onTreeLostFocus;
        tree.HandleCreated += this.onTreeHandleCreated;
        tree.KeyDown += this.onTreeKeyDown;
        tree.ItemDrag += this.onTreeItemDrag;
        tree.DragEnter += this.onTreeDragEnter;
        // DragOver shares the DragEnter handler, so the effect and the highlighted drop target
        // follow the mouse.
        tree.DragOver += this.onTreeDragEnter;
        tree.DragLeave += this.onTreeDragLeave;
        tree.DragDrop += this.onTreeDragDrop;
        tree.AfterExpand += this.onTreeAfterExpand;
        // Scroll bar and mouse wheel messages from the native tree trigger thumbnail requests for
        // rows that come into view.
        tree.AddWindowMessageHandler(this.onTreeScrolled);
        // Collapsing a type node puts back the closed-folder image; onTreeAfterExpand sets the
        // open one.
        tree.AfterCollapse += (sender, e) =>
        {
            if (e.Node.Tag is ResourceId)
            {
                e.Node.ImageIndex = 2;
            }
        };

        // Two overloads: a plain content change only raises StateChanged, while the typed one
        // carries a resource the viewer wants selected.
        viewer.AddContentChanged(new EventHandler(this.onViewerContentChanged));
        viewer.AddContentChanged(new EventHandler<ResourceEntry5>(this.onViewerNavigationRequested));
        viewer.AddSaved(this.onViewerSaved);

        splitContainer.Dock = DockStyle.Fill;
        splitContainer.FixedPanel = FixedPanel.Panel1;
        splitContainer.Panel1.Controls.Add(tree);
        splitContainer.Panel2.Controls.Add(viewer);

        Controls.Add(splitContainer);

        this.initializeContextMenu();

        viewer.ApplyFontSettings();

        // Document events may come from other threads; onSolutionAddedResource moves itself onto
        // the UI thread with BeginInvoke.
        res.AddEntryUpdated(new EventHandler<ResourceEntry5>(this.onSolutionAddedResource));
        res.AddSaved(new EventHandler(this.onSolutionUpdatedResource));

        // The tree is built only after all handlers and the context menu exist, because building
        // it schedules the first thumbnail load.
        this.buildTree();

        // Captured by the handler below so the splitter is placed automatically only once.
        bool splitterPositioned = false;

        splitContainer.SizeChanged += (sender, e) =>
        {
            // Waits for the first size at which the container is at least 500 px wide, so a 240 px
            // tree pane leaves room for the viewer. Later resizes keep whatever position the user
            // chose.
            if (splitterPositioned || splitContainer.Width < 500)
            {
                return;
            }

            // Set before the attempt, so an InvalidOperationException from SplitterDistance is
            // ignored and never retried.
            splitterPositioned = true;

            try
            {
                splitContainer.SplitterDistance = 240;
            }
            catch (InvalidOperationException)
            {
            }
        };
    }

    /// <summary>
    /// Default icon index per standard resource type, pointing into the copied image list. Types
    /// missing here fall back to index 8 in getImageIndexForResourceType.
    /// </summary>
    private static readonly Dictionary<Win32Resources.ResourceTypes, int> _imageIndicesByResourceType = new Dictionary<Win32Resources.ResourceTypes, int>
    {
        { Win32Resources.ResourceTypes.RT_CURSOR, 15 },
        { Win32Resources.ResourceTypes.RT_BITMAP, 4 },
        { Win32Resources.ResourceTypes.RT_ICON, 4 },
        { Win32Resources.ResourceTypes.RT_MENU, 6 },
        { Win32Resources.ResourceTypes.RT_DIALOG, 5 },
        { Win32Resources.ResourceTypes.RT_STRING, 10 },
        { Win32Resources.ResourceTypes.RT_FONTDIR, 18 },
        { Win32Resources.ResourceTypes.RT_FONT, 18 },
        { Win32Resources.ResourceTypes.RT_ACCELERATOR, 11 },
        { Win32Resources.ResourceTypes.RT_RCDATA, 16 },
        { Win32Resources.ResourceTypes.RT_MESSAGETABLE, 20 },
        { Win32Resources.ResourceTypes.RT_GROUP_CURSOR, 15 },
        { Win32Resources.ResourceTypes.RT_GROUP_ICON, 12 },
        { Win32Resources.ResourceTypes.RT_VERSION, 7 },
        { Win32Resources.ResourceTypes.RT_DLGINCLUDE, 5 },
        { Win32Resources.ResourceTypes.RT_PLUGPLAY, 0 },
        { Win32Resources.ResourceTypes.RT_VXD, 0 },
        { Win32Resources.ResourceTypes.RT_ANICURSOR, 19 },
        { Win32Resources.ResourceTypes.RT_ANIICON, 19 },
        { Win32Resources.ResourceTypes.RT_HTML, 13 },
        { Win32Resources.ResourceTypes.RT_MANIFEST, 13 }
    };

    /// <summary>
    /// Gets the document displayed by this panel.
    /// </summary>
    public ResourceDocument GetDocument()
    {
        return document;
    }

    private void setDocument(ResourceDocument res)
    {
        document = res;
    }

    /// <summary>
    /// Gets the viewer displaying the selected resource.
    /// </summary>
    public ResourceViewer GetEditor()
    {
        return viewer;
    }

    /// <summary>
    /// Expands the first node of the tree.
    /// </summary>
    public void ExpandFirstNode()
    {
        if (tree.Nodes.Count > 0)
        {
            tree.ExpandNodeWithoutFlicker(tree.Nodes[0]);
        }
    }

    /// <summary>
    /// Gets the control containing the tree of loaded resources.
    /// </summary>
    public TreeView GetTreeView()
    {
        return tree;
    }

    /// <summary>
    /// Occurs when the selection, history or modification state changes.
    /// </summary>
    public event EventHandler StateChanged;

    /// <summary>
    /// Occurs when another tree node is selected.
    /// </summary>
    public event EventHandler SelectionChanged;

    /// <summary>
    /// Occurs when dropped or pasted files should be opened as documents of their own.
    /// </summary>
    public event EventHandler<string[]> FilesDropped;

    /// <summary>
    /// Occurs when the viewer saved its content.
    /// </summary>
    public event EventHandler Saved;

    /// <summary>
    /// Gets the resource assigned to the currently selected tree node.
    /// </summary>
    public ResourceEntry5 GetSelectedResource()
    {
        // Null both when nothing is selected and when a type node is selected, because type nodes
        // carry a ResourceId tag.
        return this.tree.SelectedNode == null ? null : (this.tree.SelectedNode.Tag as ResourceEntry5);
    }

    /// <summary>
    /// Gets the resource type currently selected in tree node or parent of selected resource.
    /// </summary>
    public ResourceId GetSelectedType()
    {
        if (this.tree.SelectedNode == null)
        {
            return null;
        }

        ResourceEntry5 item = this.tree.SelectedNode.Tag as ResourceEntry5;

        // For a resource node this is the node's type id; for a type node it is the tag itself.
        return item == null ? this.tree.SelectedNode.Tag as ResourceId : item.GetTypeId();
    }

    /// <summary>
    /// Returns true if currently selected item is resource type.
    /// </summary>
    public bool IsTypeSelected()
    {
        // Type nodes are the only nodes tagged with a ResourceId; resource nodes carry a
        // ResourceEntry5.
        return tree.SelectedNode != null && tree.SelectedNode.Tag is ResourceId;
    }

    /// <summary>
    /// Gets all resources of the selected resource type.
    /// </summary>
    public List<ResourceEntry5> GetSelectedResourcesOfType()
    {
        ResourceId selectedType = GetSelectedType();

        if (selectedType != null)
        {
            // Built from the document's live entries, not from the tree, so the order follows
            // GetLiveEntries rather than the sorted tree order.
            return this.GetDocument().GetLiveEntries().Where(resource => resource.GetTypeId().Equals(selectedType)).ToList();
        }

        // An empty list rather than null, so callers can check Count directly.
        return new List<ResourceEntry5>();
    }

    /// <summary>
    /// Determines if there are any unsaved changes.
    /// </summary>
    public bool HasPendingChanges()
    {
        return this.GetDocument().HasEntries() || viewer.HasUnsavedChanges();
    }

    /// <summary>
    /// Gets the title of the panel for the tab.
    /// </summary>
    public string GetWindowTitle()
    {
        // The file name, or the untitled label when there is no path, followed by "*" while
        // HasPendingChanges is true.
        return (string.IsNullOrEmpty(this.GetDocument().GetFilePath()) ? LocalizedStrings.UntitledDocument() : Path.GetFileName(this.GetDocument().GetFilePath())) + (HasPendingChanges() ? "*" : string.Empty);
    }

    #region Event Handling

    private void onApplicationThemeChanged(object sender, EventArgs e)
    {
        // The handler stays registered until Dispose, so a theme change can arrive for a panel
        // that is already disposed.
        if (!this.IsDisposed)
        {
            tree.ApplyThemeColors();
        }
    }

    private void raiseStateChanged()
    {
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Handlers are removed first so no theme or document event reaches a panel that is
            // being torn down.
            ThemeManager.RemoveThemeChangedHandler(this.onApplicationThemeChanged);

            // Removing a newly built delegate works because delegates compare equal when they
            // share target and method.
            GetDocument().RemoveEntryUpdated(new EventHandler<ResourceEntry5>(this.onSolutionAddedResource));
            GetDocument().RemoveSaved(new EventHandler(this.onSolutionUpdatedResource));

            // Clears the viewer before the panel goes away.
            viewer.LoadResource(null);

            // Stops background thumbnail rendering that was queued with this source's token.
            imageResourceLoadCancellation.Cancel();

            imageResourcesLoadingTimer.Dispose();
            tooltipShowTimer.Dispose();
            HoverPreview.CancelPending();

            explorerContextMenu.Dispose();

            regularFont.Dispose();
            boldFont.Dispose();
        }

        // The image list is disposed only after base.Dispose has disposed the child controls, so
        // the tree never refers to a disposed list while it is still alive.
        base.Dispose(disposing);

        if (disposing)
        {
            this.imageList.Dispose();
        }
    }

    #endregion Event Handling

    #region Tree and Icon

    /// <summary>
    /// Determines whether the specified resource node displays a pixel image thumbnail.
    /// </summary>
    private static bool shouldRenderImageIcon(ResourceEntry5 resourceNode)
    {
        // Only these four types get pixel thumbnails; every other type keeps its default icon.
        switch (resourceNode.GetResourceType())
        {
            case Win32Resources.ResourceTypes.RT_CURSOR:
            case Win32Resources.ResourceTypes.RT_ICON:
            case Win32Resources.ResourceTypes.RT_GROUP_CURSOR:
            case Win32Resources.ResourceTypes.RT_GROUP_ICON:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// Requests thumbnails for the specified resources.
    /// </summary>
    private void requestThumbnailsForResources(IEnumerable<ResourceEntry5> resources)
    {
        // With thumbnails switched off in settings nothing is queued or rendered.
        if (!AppSettings.Current.ShowTreeThumbnails)
        {
            return;
        }

        List<ResourceEntry5> requestedResources = new List<ResourceEntry5>();

        foreach (ResourceEntry5 node in resources)
        {
            // Marked resources and types without thumbnails are skipped.
            if (!node.IsMarked() && shouldRenderImageIcon(node))
            {
                imageResourcesToLoad.Enqueue(node);

                requestedResources.Add(node);
            }
        }

        if (requestedResources.Count > 0)
        {
            // Rendering is asked for at the tree's image width and tied to the current
            // cancellation token; the timer picks the results up later.
            BitmapScanQueue.Enqueue(requestedResources, new[] { imageList.ImageSize.Width }, imageResourceLoadCancellation.Token);
        }

        // Starts the timer if anything is waiting, including items from earlier requests.
        processThumbnails();
    }

    /// <summary>
    /// Starts the timer processing the queued thumbnails.
    /// </summary>
    private void processThumbnails()
    {
        // The Enabled check keeps a running timer from being started twice; the IsDisposed check
        // keeps a disposed panel from starting it again.
        if (!IsDisposed && !imageResourcesToLoad.IsEmpty && !imageResourcesLoadingTimer.Enabled)
        {
            imageResourcesLoadingTimer.Start();
        }
    }

    /// <summary>
    /// Loads a batch of queued thumbnails, yielding to the UI loop between batches so the tree
    /// stays responsive even when a file contains a lot of images.
    /// </summary>
    private void loadImageResourcesFromQueue()
    {
        // Stopped for the length of the batch; processThumbnails at the end starts it again only
        // if items remain.
        imageResourcesLoadingTimer.Stop();

        if (IsDisposed)
        {
            return;
        }

        // A tick handles at most 48 dequeues or about 12 ms of work. For example, 200 queued items
        // need at least five ticks, 40 ms apart.
        const int batchSize = 48;
        const long batchBudgetMilliseconds = 12;

        int imageSize = imageList.ImageSize.Width;

        List<ResourceEntry5> deferred = new List<ResourceEntry5>();

        int processed = 0;

        Stopwatch stopwatch = Stopwatch.StartNew();

        // Time is checked before each dequeue, so one slow item can run past the budget, but no
        // new item starts after it.
        while (processed < batchSize && stopwatch.ElapsedMilliseconds < batchBudgetMilliseconds)
        {
            ResourceEntry5 node;

            if (!imageResourcesToLoad.TryDequeue(out node))
            {
                break;
            }

            processed++;

            // A resource marked after it was queued leaves the queue without a thumbnail.
            if (node.IsMarked())
            {
                continue;
            }

            ResourceBlob blob;
            Bitmap image;

            try
            {
                // The blob is taken before the thumbnail lookup so the check below can compare the
                // data the thumbnail was made from.
                blob = IconRenderer.GetBlob(node);

                // TryGetThumbnail returns false until background rendering has produced an image
                // for this size.
                if (!IconRenderer.TryGetThumbnail(blob, imageSize, out image))
                {
                    // The thumbnail is not rendered yet, retry on next batch.
                    deferred.Add(node);

                    continue;
                }
            }
            catch (Exception)
            {
                // Errors are handled like missing thumbnails: the resource is queued again for a
                // later tick.
                deferred.Add(node);

                continue;
            }

            TreeNode treeNode;

            // Apply only when the thumbnail was rendered from the current data of the resource.
            if (blob.Data == node.GetData() && viewById.TryGetValue(node, out treeNode))
            {
                try
                {
                    ApplyResourceImageToNode(treeNode, node, image);
                }
                catch (Exception ex) when (IsExpectedPreviewLoadFailure(ex))
                {
                }
            }
        }

        // Deferred items are queued again only after the loop so the same batch does not dequeue
        // them again.
        foreach (ResourceEntry5 node in deferred)
        {
            imageResourcesToLoad.Enqueue(node);
        }

        // Starts the next tick only while items remain, so an empty queue leaves the timer
        // stopped.
        processThumbnails();
    }

    /// <summary>
    /// Determines whether an exception encountered while loading a thumbnail is one of the expected
    /// failure modes that must not abort the preview loader.
    /// </summary>
    private static bool IsExpectedPreviewLoadFailure(Exception exception)
    {
        // These failure types are the ones the loader ignores; any other exception is not caught
        // by the filters that use this method.
        return exception is OutOfMemoryException
            || exception is ArgumentException
            || exception is InvalidOperationException
            || exception is ExternalException;
    }

    /// <summary>
    /// Assigns the specified node view with resource image, <b>without</b> ownership transfer.
    /// Passing null restores the default icon of the resource type.
    /// </summary>
    private void ApplyResourceImageToNode(TreeNode node, ResourceEntry5 resource, Bitmap image)
    {
        Bitmap assignedImage;

        // Applying the same bitmap instance again would change nothing, so it returns early.
        if (resourceImageAssignments.TryGetValue(resource, out assignedImage) && ReferenceEquals(assignedImage, image))
        {
            return;
        }

        // Restoring the default keeps the resource's image list key and slot, so a later thumbnail
        // reuses them.
        if (image == null)
        {
            resourceImageAssignments.Remove(resource);

            int defaultIndex = getImageIndexForResourceType(resource);

            node.SelectedImageIndex = node.ImageIndex = defaultIndex;

            return;
        }

        Bitmap clonedImage = null;

        try
        {
            // The image list gets a scaled copy, because the caller keeps ownership of the bitmap
            // passed in.
            clonedImage = this.clone(image);

            // Replace the existing node image, or create a new one.

            string stringKey;

            // A resource that had a thumbnail before gets its slot overwritten; if the key is no
            // longer in the list, nothing is replaced and the lookup below leaves the node's icon
            // unchanged.
            if (imageKeysByResource.TryGetValue(resource, out stringKey))
            {
                int imageIndex = imageList.Images.IndexOfKey(stringKey);

                if (imageIndex >= 0)
                {
                    imageList.Images[imageIndex] = clonedImage;
                }
            }
            else
            {
                // The key is a fixed prefix plus the number of keys given out so far; keys are
                // never removed, so each resource gets its own key, for example prefix plus "2"
                // for the third resource.
                stringKey = StringTable.Get(2071029970) + imageKeysByResource.Count.ToString();

                imageKeysByResource[resource] = stringKey;

                imageList.Images.Add(stringKey, clonedImage);
            }

            // The caller's bitmap, not the copy, is recorded, since that is what the reference
            // check at the top compares.
            resourceImageAssignments[resource] = image;

            int index = imageList.Images.IndexOfKey(stringKey);

            if (index >= 0)
            {
                node.SelectedImageIndex = node.ImageIndex = index;
            }

            // From here on the copy stays with the image list, so finally must not dispose it.
            clonedImage = null;
        }
        catch (Exception ex) when (IsExpectedPreviewLoadFailure(ex))
        {
            // On an expected failure the node falls back to its type's default icon and the
            // assignment is forgotten, so a later attempt is not skipped.
            resourceImageAssignments.Remove(resource);

            int defaultIndex = getImageIndexForResourceType(resource);

            node.SelectedImageIndex = node.ImageIndex = defaultIndex;
        }
        finally
        {
            // Reached with a non-null copy only when something failed before the copy went to the
            // image list.
            if (clonedImage != null)
            {
                clonedImage.Dispose();
            }
        }
    }

    /// <summary>
    /// Creates disposable copy of the specified image, scaled to the tree image size.
    /// </summary>
    private Bitmap clone(Bitmap source)
    {
        Size imageSize = imageList.ImageSize;

        // Premultiplied 32-bit ARGB at exactly the tree's image size.
        Bitmap target = new Bitmap(imageSize.Width, imageSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

        try
        {
            using (Graphics graphics = Graphics.FromImage(target))
            {
                // Clearing to transparent keeps uncovered pixels see-through.
                graphics.Clear(Color.Transparent);

                // The source is stretched to the full target rectangle without keeping its aspect
                // ratio.
                graphics.DrawImage(source, new Rectangle(Point.Empty, imageSize));
            }

            return target;
        }
        catch
        {
            // The new bitmap is released before the exception goes on to the caller's filter.
            target.Dispose();

            throw;
        }
    }

    /// <summary>
    /// Requests thumbnails for the specified resource and, for icons and cursors, for their groups.
    /// </summary>
    private void requestThumbnailsForResource(ResourceEntry5 resource)
    {
        // Marked resources and types without thumbnails get nothing.
        if (resource.IsMarked() || !shouldRenderImageIcon(resource))
        {
            return;
        }

        List<ResourceEntry5> resources = new List<ResourceEntry5> { resource };

        // For single icons and cursors, every group resource now in the tree is requested too.
        if (resource.GetResourceType() == Win32Resources.ResourceTypes.RT_ICON || resource.GetResourceType() == Win32Resources.ResourceTypes.RT_CURSOR)
        {
            resources.AddRange(viewById.Keys.Where(ResourceImageHelper.IsGroupResource));
        }

        this.requestThumbnailsForResources(resources);
    }

    private static int calculateTreeItemHeight(Font font)
    {
        // Keeps rows at least 20 px high even with small fonts.
        return Math.Max(20, font.Height + 6);
    }

    /// <summary>
    /// Applies the current tree font settings.
    /// </summary>
    public void ApplyFontSettings()
    {
        AppSettings settings = AppSettings.Current;

        // Always builds a new font from current settings; it is kept or disposed below.
        Font font = AppSettings.CreateFont(settings.TreeFontName, settings.TreeFontSize, SystemFonts.MessageBoxFont.FontFamily.Name);

        // Font.Equals compares family, size, style and unit, so unchanged settings leave the
        // current fonts in place and the new one is disposed.
        if (!font.Equals(regularFont))
        {
            // The old fonts stay alive until the tree uses the new bold font, so the control never
            // holds a disposed font.
            Font previousRegularFont = regularFont;
            Font previousBoldFont = boldFont;

            regularFont = font;
            boldFont = new Font(font, FontStyle.Bold);

            // Redraw is held off and the tree is updated in one batch, so changing font and row
            // height shows no half-drawn rows.
            using (WindowRedraw.SuspendRedraw(tree))
            {
                tree.BeginUpdate();
                tree.Font = boldFont;
                tree.ItemHeight = calculateTreeItemHeight(boldFont);
                tree.Invalidate();
                tree.EndUpdate();
            }

            previousRegularFont.Dispose();
            previousBoldFont.Dispose();
        }
        else
        {
            font.Dispose();
        }

        // Labels depend on the image-size setting and thumbnails on the thumbnail setting, so both
        // are refreshed even when the font did not change.
        this.refreshNodeLabels();
        this.RefreshThumbnails();
        viewer.ApplyFontSettings();
    }

    private void refreshNodeLabels()
    {
        // With no resource nodes there is nothing to relabel, and the BeginUpdate and EndUpdate
        // pair is skipped.
        if (viewById.Count == 0)
        {
            return;
        }

        tree.BeginUpdate();

        try
        {
            foreach (KeyValuePair<ResourceEntry5, TreeNode> resourceNodeView in viewById)
            {
                // updateNodeView changes only labels that differ and otherwise repaints visible
                // rows.
                this.updateNodeView(resourceNodeView.Value, resourceNodeView.Key);
            }
        }
        finally
        {
            tree.EndUpdate();
        }
    }

    /// <summary>
    /// Loads the thumbnails when they are enabled, or restores the default icons otherwise.
    /// </summary>
    public void RefreshThumbnails()
    {
        if (AppSettings.Current.ShowTreeThumbnails)
        {
            // Requests thumbnails for every resource in the tree; requestThumbnailsForResources
            // filters out types that have none.
            this.requestThumbnailsForResources(viewById.Keys);

            return;
        }

        // Switching thumbnails off cancels pending renders and puts a new source in place, so a
        // later switch back on starts with a token that is not cancelled.
        imageResourceLoadCancellation.Cancel();
        imageResourceLoadCancellation = new CancellationTokenSource();

        ResourceEntry5 ignored;

        // Empties the queue without handling any of the items.
        while (imageResourcesToLoad.TryDequeue(out ignored))
        {
        }

        imageResourcesLoadingTimer.Stop();

        // ToList takes a snapshot of the nodes with thumbnails before the calls below remove their
        // assignments.
        foreach (KeyValuePair<ResourceEntry5, TreeNode> pair in viewById.Where(pair => resourceImageAssignments.ContainsKey(pair.Key)).ToList())
        {
            this.ApplyResourceImageToNode(pair.Value, pair.Key, null);
        }
    }

    private static int compareResourceIds(ResourceId x, ResourceId y)
    {
        // Ordinal ids sort before named ids.
        if (x.IsOrdinal() != y.IsOrdinal())
        {
            return x.IsOrdinal() ? -1 : 1;
        }

        if (!x.IsOrdinal())
        {
            // Names compare case-insensitively by code point, so "about" and "ABOUT" are equal.
            return string.Compare(x.GetStringName(), y.GetStringName(), StringComparison.OrdinalIgnoreCase);
        }

        // Ordinals compare numerically, so 3 comes before 14.
        return x.GetOrdinal().CompareTo(y.GetOrdinal());
    }

    private static int compareResources(ResourceEntry5 x, ResourceEntry5 y)
    {
        // Resources sort by name with the rules above, and by language number when the names are
        // equal.
        int result = compareResourceIds(x.GetResourceName(), y.GetResourceName());

        if (result == 0)
        {
            return x.GetLanguage().CompareTo(y.GetLanguage());
        }

        return result;
    }

    /// <summary>
    /// Rebuilds the whole tree from the live entries of the document.
    /// </summary>
    private void buildTree()
    {
        // Set for the whole rebuild, so BeforeSelect does not ask the viewer to save and
        // AfterSelect only records a selection change; endTreeUpdate deals with it afterwards.
        updatingTree = true;

        tree.BeginUpdate();

        try
        {
            // The map is cleared with the nodes so it never points at nodes that are gone.
            tree.Nodes.Clear();
            viewById.Clear();

            // Groups entries by type; the list keeps each type once, in first-seen order, before
            // it is sorted.
            Dictionary<ResourceId, List<ResourceEntry5>> resourcesByType = new Dictionary<ResourceId, List<ResourceEntry5>>();
            List<ResourceId> types = new List<ResourceId>();

            foreach (ResourceEntry5 resource in this.GetDocument().GetLiveEntries())
            {
                List<ResourceEntry5> resources;

                if (!resourcesByType.TryGetValue(resource.GetTypeId(), out resources))
                {
                    resources = new List<ResourceEntry5>();
                    resourcesByType[resource.GetTypeId()] = resources;
                    types.Add(resource.GetTypeId());
                }

                resources.Add(resource);
            }

            types.Sort(compareResourceIds);

            foreach (ResourceId type in types)
            {
                // Type nodes show the closed-folder image and the open-folder image while
                // selected.
                TreeNode typeNode = new TreeNode(this.getResourceDisplayLabel(type, false))
                {
                    Tag = type,
                    ImageIndex = 2,
                    SelectedImageIndex = 3
                };

                List<ResourceEntry5> resources = resourcesByType[type];

                // Sorting each group by name, then language, gives the same order buildNodeView
                // keeps when it inserts nodes one at a time.
                resources.Sort(compareResources);

                // Child nodes are built first and added in one AddRange call.
                TreeNode[] children = new TreeNode[resources.Count];

                for (int index = 0; index < resources.Count; index++)
                {
                    ResourceEntry5 resource = resources[index];

                    int imageIndex = getImageIndexForResourceType(resource);

                    TreeNode child = new TreeNode(getResourceLabel(resource))
                    {
                        Tag = resource,
                        ImageIndex = imageIndex,
                        SelectedImageIndex = imageIndex
                    };

                    children[index] = child;
                    viewById[resource] = child;
                }

                typeNode.Nodes.AddRange(children);
                tree.Nodes.Add(typeNode);
            }
        }
        finally
        {
            tree.EndUpdate();
            // Runs after EndUpdate so a selection change during the rebuild is handled once the
            // tree is complete.
            this.endTreeUpdate();
        }

        // Thumbnails are scheduled only after the tree exists, because they are applied through
        // viewById.
        this.scheduleInitialThumbnails();
    }

    private void scheduleInitialThumbnails()
    {
        // BeginInvoke needs a window handle, so without one the call waits for HandleCreated; the
        // handler removes itself and then posts this method again.
        if (!this.IsHandleCreated)
        {
            EventHandler handler = null;

            handler = (sender, e) =>
            {
                this.HandleCreated -= handler;
                this.BeginInvoke(new Action(this.scheduleInitialThumbnails));
            };

            this.HandleCreated += handler;

            return;
        }

        if (!this.IsDisposed)
        {
            // Posting lets construction and the current message finish before thumbnail requests
            // start.
            this.BeginInvoke(new Action(this.loadInitialThumbnails));
        }
    }

    private void loadInitialThumbnails()
    {
        if (this.IsDisposed || this.GetDocument() == null)
        {
            return;
        }

        // Requests thumbnails for the image types that show them, then queues background scans for
        // every live entry.
        this.requestThumbnailsForResources(this.GetDocument().GetLiveEntries());
        this.prefetchThumbnails();
    }

    private void prefetchThumbnails()
    {
        if (this.IsDisposed || this.GetDocument() == null)
        {
            return;
        }

        // Entries are grouped by LanguageGrouper.TileSizeOfResource, and each group is scanned at
        // the size given by its key.
        foreach (IGrouping<int, ResourceEntry5> group in this.GetDocument().GetLiveEntries().GroupBy(LanguageGrouper.TileSizeOfResource))
        {
            BitmapScanQueue.Enqueue(group, new[] { group.Key }, imageResourceLoadCancellation.Token);
        }
    }

    /// <summary>
    /// Requests thumbnails for the resources visible in expanded type nodes.
    /// </summary>
    private void requestVisibleThumbnails()
    {
        // Does nothing after disposal or while thumbnails are switched off.
        if (this.IsDisposed || !AppSettings.Current.ShowTreeThumbnails)
        {
            return;
        }

        List<ResourceEntry5> visibleResources = new List<ResourceEntry5>();

        foreach (TreeNode typeNode in tree.Nodes)
        {
            // Only children of expanded type nodes that the native tree reports as visible are
            // requested, so scrolling through a large file loads images as rows come into view.
            if (typeNode.IsExpanded)
            {
                foreach (TreeNode child in typeNode.Nodes)
                {
                    ResourceEntry5 resource = child.Tag as ResourceEntry5;

                    if (resource != null && child.IsVisible)
                    {
                        visibleResources.Add(resource);
                    }
                }
            }
        }

        if (visibleResources.Count > 0)
        {
            this.requestThumbnailsForResources(visibleResources);
        }
    }

    private TreeNode findTypeNode(ResourceId type)
    {
        // A linear search of the top-level nodes; nodes whose tag is not a ResourceId give a null
        // comparand and never match.
        return tree.Nodes.Cast<TreeNode>().FirstOrDefault(node => type.Equals(node.Tag as ResourceId));
    }

    private TreeNode getOrCreateTypeNode(ResourceId type)
    {
        TreeNode typeNode = this.findTypeNode(type);

        if (typeNode != null)
        {
            return typeNode;
        }

        typeNode = new TreeNode(this.getResourceDisplayLabel(type, false))
        {
            Tag = type,
            ImageIndex = 2,
            SelectedImageIndex = 3
        };

        int index = 0;

        // Finds the first type node that sorts at or after the new type, so the top level stays
        // sorted.
        while (index < tree.Nodes.Count && compareResourceIds((ResourceId)tree.Nodes[index].Tag, type) < 0)
        {
            index++;
        }

        tree.Nodes.Insert(index, typeNode);

        return typeNode;
    }

    /// <summary>
    /// Gets the index of the default image for the specified resource.
    /// </summary>
    private static int getImageIndexForResourceType(ResourceEntry5 resource)
    {
        // Resources that DelphiFormReader recognises as forms get the dialog icon whatever their
        // type.
        if (DelphiFormReader.IsFormResource(resource))
        {
            return _imageIndicesByResourceType[Win32Resources.ResourceTypes.RT_DIALOG];
        }

        int imageIndex;
        Win32Resources.ResourceTypes type;

        // Custom types, or standard types without an entry in the map, use the fallback image 8.
        if (!resource.GetTypeId().TryGetResourceType(out type) || !_imageIndicesByResourceType.TryGetValue(type, out imageIndex))
        {
            return 8;
        }

        return imageIndex;
    }

    /// <summary>
    /// Creates the tree node for the specified resource and inserts it in sorted order.
    /// </summary>
    private TreeNode buildNodeView(ResourceEntry5 resource)
    {
        // Creates the type node when this is the first resource of its type.
        TreeNode parent = this.getOrCreateTypeNode(resource.GetTypeId());

        int imageIndex = getImageIndexForResourceType(resource);

        string resourceImageKey;

        // A node rebuilt for a resort keeps its thumbnail. Both maps are checked because restoring
        // the default icon removes the assignment but keeps the key.
        if (resourceImageAssignments.ContainsKey(resource) && imageKeysByResource.TryGetValue(resource, out resourceImageKey))
        {
            imageIndex = imageList.Images.IndexOfKey(resourceImageKey);
        }

        TreeNode child = new TreeNode()
        {
            Tag = resource,
            ImageIndex = imageIndex,
            SelectedImageIndex = imageIndex
        };

        // Sets the label, including the optional size suffix and the "*" marker.
        this.updateNodeView(child, resource);

        int indexOfChild = 0;

        // Linear insertion point that keeps the name-then-language order of compareResources.
        while (indexOfChild < parent.Nodes.Count && compareResources((ResourceEntry5)parent.Nodes[indexOfChild].Tag, resource) < 0)
        {
            indexOfChild++;
        }

        parent.Nodes.Insert(indexOfChild, child);

        // New resources expand their type node, except during tree updates such as a resort, so
        // the user's collapsed state is not undone.
        if (!updatingTree)
        {
            parent.Expand();
        }

        viewById[resource] = child;

        // The type label may gain or lose its "*" once the new child is counted.
        this.updateResourceTypeNodeView(parent);

        return child;
    }

    private string getResourceDisplayLabel(ResourceId type, bool modified)
    {
        string label = ResourceNames.GetResourceLabel(type);

        // For types that PeResourceHelper.IsExpectedKey accepts, the document's block reason is
        // shown in brackets when it is not empty.
        if (PeResourceHelper.IsExpectedKey(type) && !string.IsNullOrEmpty(this.GetDocument().GetBlockReason()))
        {
            label = label + " [" + this.GetDocument().GetBlockReason() + "]";
        }

        if (modified)
        {
            label += "*";
        }

        return label;
    }

    private static string getResourceLabel(ResourceEntry5 node)
    {
        // Resources for which IsLocked2 is true show only their string name; the others show the
        // formatted id with language.
        string label = node.IsLocked2() ? node.GetResourceName().GetStringName() : ResourceNames.FormatResourceId(node.GetResourceName(), node.GetLanguage());

        if (AppSettings.Current.ShowTreeImageSize)
        {
            // The size suffix appears, after two spaces, only when the setting is on and a size
            // can be read.
            string dimension = ImageSizeReader.GetResourceSize(node);

            if (dimension != null)
            {
                label = label + "  [" + dimension + "]";
            }
        }

        // The "*" suffix also decides the bold font of type nodes in onTreeDrawNode.
        if (node.IsChanged())
        {
            label += "*";
        }

        return label;
    }

    private void updateNodeView(TreeNode view, ResourceEntry5 item)
    {
        string label = getResourceLabel(item);

        // Changing Text makes the control repaint the row itself; an unchanged label still gets a
        // repaint so changes in font or colour state show up.
        if (view.Text != label)
        {
            view.Text = label;
        }
        else if (view.IsVisible)
        {
            tree.Invalidate(view.Bounds);
        }
    }

    private void updateResourceTypeNodeView(TreeNode node)
    {
        // The type is shown as modified when isResourceTypeModified finds changed children or
        // marked entries.
        string label = this.getResourceDisplayLabel((ResourceId)node.Tag, isResourceTypeModified(node));

        if (node.Text != label)
        {
            node.Text = label;
        }
    }

    #endregion Tree and Icon

    #region Tree Rendering

    private bool isResourceTypeModified(TreeNode node)
    {
        ResourceEntry5 resource = node.Tag as ResourceEntry5;

        if (resource != null)
        {
            return resource.IsChanged();
        }

        ResourceId type = node.Tag as ResourceId;

        if (type == null)
        {
            return false;
        }

        // Type nodes aggregate the state of their children and of removed resources of the type.
        return node.Nodes.Cast<TreeNode>().Any(child => child.Tag is ResourceEntry5 && ((ResourceEntry5)child.Tag).IsChanged())
            || this.GetDocument().GetEntries().Any(entry => entry.IsMarked() && entry.GetTypeId().Equals(type));
    }

    private void onTreeDrawNode(object sender, DrawTreeNodeEventArgs e)
    {
        // Nothing is drawn for rows without a visible area.
        if (e.Bounds.Width <= 0 || e.Bounds.Height <= 0)
        {
            return;
        }

        ResourceEntry5 resource = e.Node.Tag as ResourceEntry5;

        string label = e.Node.Text ?? string.Empty;

        // Resource nodes are bold when changed; type nodes are bold when their label ends with
        // "*".
        Font font = (resource != null ? resource.IsChanged() : label.EndsWith("*")) ? boldFont : regularFont;

        bool isSelected = e.Node == tree.SelectedNode;

        bool isFocused = tree.Focused;

        bool isHot = hotNode == e.Node;

        // The highlight covers only the text width, not the whole row.
        Rectangle textBounds = measureNodeTextBounds(e, label, font);

        Rectangle rowBounds = e.Bounds;

        int clientWidth = tree.ClientSize.Width;

        // The background is filled to the right edge of the client area so no highlight left
        // behind by an earlier hot or selected state remains.
        if (clientWidth > rowBounds.X)
        {
            rowBounds.Width = clientWidth - rowBounds.X;
        }

        // Removes the clip so the fill can reach past e.Bounds.
        e.Graphics.ResetClip();

        using (SolidBrush backgroundBrush = new SolidBrush(tree.BackColor))
        {
            e.Graphics.FillRectangle(backgroundBrush, rowBounds);
        }

        this.drawThemedItemBackground(e.Graphics, textBounds, isSelected, isFocused, isHot);

        // Focused selection without visual styles uses the selection text colour; resources for
        // which IsDetached2 is true use the success colour; all others use the tree's text colour.
        Color textColor = isSelected && isFocused && !tree.IsVisualStyleApplied() ? ThemeManager.GetSelectionTextColor() : resource != null && resource.IsDetached2() ? ThemeManager.GetSuccessColor() : tree.ForeColor;

        // NoPrefix keeps "&" in names literal, and the flags match the ones used for measuring so
        // text and highlight line up.
        TextRenderer.DrawText(e.Graphics, label, font, e.Bounds, textColor, TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
    }

    /// <summary>
    /// Calculates the bounds of the node text as rendered by GDI.
    /// </summary>
    private Rectangle measureNodeTextBounds(DrawTreeNodeEventArgs view, string text, Font font)
    {
        // Measured with the same flags as the drawing, then padded by 4 px; for example 57 px of
        // text gives a 61 px highlight.
        int measuredWidth = TextRenderer.MeasureText(view.Graphics, text, font, new Size(int.MaxValue, view.Bounds.Height), TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding).Width;
        Rectangle bounds = view.Bounds;
        bounds.Width = Math.Max(1, measuredWidth) + 4;
        return bounds;
    }

    /// <summary>
    /// Sets the node under the mouse and repaints the previous and the new one.
    /// </summary>
    private void setHotNode(TreeNode node)
    {
        // Only a change of hot node repaints, so mouse moves inside one row cost nothing.
        if (hotNode == node)
        {
            return;
        }

        TreeNode previousNode = hotNode;
        hotNode = node;
        // The old row is repainted to clear its highlight, and the new one to draw it.
        invalidateSelectionNode(previousNode);
        invalidateSelectionNode(node);
    }

    /// <summary>
    /// Invalidates the full row of the specified node, if it is visible.
    /// </summary>
    private void invalidateSelectionNode(TreeNode nodeView)
    {
        // Nodes that are removed, detached or scrolled away need no repaint.
        if (nodeView == null || nodeView.TreeView == null || !nodeView.IsVisible)
        {
            return;
        }

        Rectangle bounds = nodeView.Bounds;

        if (bounds.Height <= 0 || bounds.X >= tree.ClientSize.Width)
        {
            return;
        }

        // Repaints from 2 px left of the node to the right edge; for example bounds at x 40 in a
        // 300 px client area give x 38 and width 262.
        bounds.X = Math.Max(0, bounds.X - 2);
        bounds.Width = tree.ClientSize.Width - bounds.X;

        tree.Invalidate(bounds);
    }

    /// <summary>
    /// Renders the selection or hot background of a node, flat in the theme colors or with the
    /// Explorer visual style when it is applied to the tree.
    /// </summary>
    private void drawThemedItemBackground(Graphics graphics, Rectangle nodeBounds, bool isSelected, bool isFocused, bool isHot)
    {
        // Rows that are neither selected nor hot keep the background already filled by
        // onTreeDrawNode.
        if (!isSelected && !isHot)
        {
            return;
        }

        if (!tree.IsVisualStyleApplied())
        {
            // Without visual styles, a focused selection uses the selection colour and hot or
            // unfocused rows use the raised colour.
            using (SolidBrush fillBrush = new SolidBrush(isSelected && isFocused ? ThemeManager.GetSelectionColor() : ThemeManager.GetRaisedColor()))
            {
                graphics.FillRectangle(fillBrush, nodeBounds);
            }

            return;
        }

        // TREEVIEW item states: 2 hot, 3 selected, 5 selected without focus, 6 hot and selected.
        int nodeStateId = isSelected && isFocused ? (isHot ? 6 : 3) : (isSelected ? 5 : 2);

        // The state number is worked out first; for example a selected row without focus uses 5
        // whether or not it is hot.
        if (!VisualStyleRenderer.IsSupported)
        {
            return;
        }

        VisualStyleElement itemBackgroundState = VisualStyleElement.CreateElement("TREEVIEW", 1, nodeStateId);

        // Falls back to the Explorer theme class when the plain TREEVIEW item part is not defined.
        if (!VisualStyleRenderer.IsElementDefined(itemBackgroundState))
        {
            itemBackgroundState = VisualStyleElement.CreateElement("EXPLORER::TREEVIEW", 1, nodeStateId);
        }

        // If neither class defines the state, no background is drawn.
        if (!VisualStyleRenderer.IsElementDefined(itemBackgroundState))
        {
            return;
        }

        VisualStyleRenderer renderer = new VisualStyleRenderer(itemBackgroundState);
        renderer.DrawBackground(graphics, nodeBounds);
    }

    #endregion Tree Rendering

    #region Tree Management

    private void removeTreeNode(ResourceEntry5 node)
    {
        TreeNode nodeView;

        if (!viewById.TryGetValue(node, out nodeView))
        {
            return;
        }

        // The parent is kept because the type node may have to go once its last child is removed.
        TreeNode folderToRemove = nodeView.Parent;

        bool shouldClearSelection = tree.SelectedNode == nodeView;

        // The replacement selection is the next sibling, then the previous one, then the type node
        // itself.
        TreeNode newSelection = nodeView.NextNode ?? nodeView.PrevNode ?? folderToRemove;

        // The map entry is removed first, so lookups during the selection changes below no longer
        // find the resource.
        viewById.Remove(node);

        // Removing the selected node moves the selection; the flag keeps that move from asking the
        // viewer to save or from loading a resource.
        updatingTree = true;

        try
        {
            nodeView.Remove();

            // An empty type node is removed too, and the selection moves to a neighbouring type
            // node.
            if (folderToRemove != null && folderToRemove.Nodes.Count == 0)
            {
                newSelection = folderToRemove.NextNode ?? folderToRemove.PrevNode;

                folderToRemove.Remove();
            }
            else if (folderToRemove != null)
            {
                this.updateResourceTypeNodeView(folderToRemove);
            }
        }
        finally
        {
            this.endTreeUpdate();
        }

        // Only the removal of the selected node touches the viewer.
        if (shouldClearSelection)
        {
            viewer.LoadResource(null);

            if (tree.SelectedNode != newSelection)
            {
                // A real selection change goes through AfterSelect, which loads the viewer, so
                // this path returns early.
                tree.SelectedNode = newSelection;

                return;
            }

            // When the control already selected the replacement during removal, the viewer is
            // loaded directly.
            viewer.LoadResource(newSelection == null ? null : newSelection.Tag as ResourceEntry5);

            raiseStateChanged();
        }
    }

    private void onSolutionAddedResource(object sender, ResourceEntry5 node)
    {
        // Document events may be raised off the UI thread; the call is posted again with the same
        // arguments.
        if (InvokeRequired)
        {
            BeginInvoke(new Action(() => this.onSolutionAddedResource(sender, node)));

            return;
        }

        TreeNode existingView;

        bool hadViewForNode = viewById.TryGetValue(node, out existingView);

        // Three cases: a marked resource leaves the tree, an unknown one gets a new node, and a
        // known one is relabelled or moved.
        if (node.IsMarked())
        {
            this.removeTreeNode(node);

            // If the type node is still there because other children remain, its label is
            // refreshed, since the marked entry now counts as a change.
            TreeNode typeNode = this.findTypeNode(node.GetTypeId());

            if (typeNode != null)
            {
                this.updateResourceTypeNodeView(typeNode);
            }
        }
        else if (!hadViewForNode)
        {
            this.buildNodeView(node);
        }
        else
        {
            TreeNode parent = existingView.Parent;

            int indexInParentView = existingView.Index;

            // A rename can break the sort order; for example renaming 5 to 20 next to sibling 10
            // makes the next-sibling check true, and the node is moved.
            bool shouldResort = (indexInParentView > 0 && compareResources((ResourceEntry5)parent.Nodes[indexInParentView - 1].Tag, node) > 0)
                || (indexInParentView < parent.Nodes.Count - 1 && compareResources((ResourceEntry5)parent.Nodes[indexInParentView + 1].Tag, node) < 0);

            if (shouldResort)
            {
                bool wasSelected = tree.SelectedNode == existingView;

                // The selected node is removed and built again, so the flag suppresses the save
                // prompt and selection handling until endTreeUpdate.
                updatingTree = true;

                try
                {
                    existingView.Remove();
                    viewById.Remove(node);

                    existingView = this.buildNodeView(node);

                    if (wasSelected)
                    {
                        // Selects the rebuilt node again so the user keeps the same resource
                        // selected.
                        tree.SelectedNode = existingView;
                    }
                }
                finally
                {
                    this.endTreeUpdate();
                }
            }
            else
            {
                this.updateNodeView(existingView, node);
                this.updateResourceTypeNodeView(parent);
            }
        }

        // In every case the thumbnail, the open gallery and listeners of StateChanged are updated.
        this.requestThumbnailsForResource(node);
        this.scheduleGalleryRefresh(node);
        this.raiseStateChanged();
    }

    private void onSolutionUpdatedResource(object sender, EventArgs e)
    {
        tree.BeginUpdate();

        try
        {
            // After a save every label is rebuilt so "*" markers and bold fonts disappear.
            foreach (KeyValuePair<ResourceEntry5, TreeNode> resourceNodeView in viewById)
            {
                this.updateNodeView(resourceNodeView.Value, resourceNodeView.Key);
            }

            foreach (TreeNode node in tree.Nodes)
            {
                this.updateResourceTypeNodeView(node);
            }
        }
        finally
        {
            tree.EndUpdate();
        }

        // Lets the viewer pick up the saved state after the tree is updated.
        viewer.ApplyResourceChanges();

        this.raiseStateChanged();
    }

    private void onTreeBeforeSelect(object sender, TreeViewCancelEventArgs e)
    {
        // Outside tree updates the selection moves only if the viewer committed its pending edits;
        // otherwise the move is cancelled.
        if (!updatingTree && !viewer.TrySaveCurrent())
        {
            e.Cancel = true;
        }
    }

    private void onTreeMouseMove(object sender, MouseEventArgs e)
    {
        TreeViewHitTestInfo hitTestResult = tree.HitTest(e.Location);

        // The hot highlight shows only over the icon or the label.
        setHotNode(hitTestResult.Node != null && (hitTestResult.Location & (TreeViewHitTestLocations.Image | TreeViewHitTestLocations.Label)) != 0 ? hitTestResult.Node : null);

        ResourceEntry5 resource = hitTestResult.Node == null ? null : hitTestResult.Node.Tag as ResourceEntry5;

        // The preview area is wider than the hot area (indent and the space right of the label
        // count too), but the expand button never counts.
        if (resource != null && !isTreeHitTestLocationValid(hitTestResult.Location))
        {
            resource = null;
        }

        // Moving within the same resource returns early, so the delay timer is not restarted on
        // every pixel.
        if (resource == hoveredResource)
        {
            return;
        }

        hoveredResource = resource;

        tooltipShowTimer.Stop();

        // No preview for empty space, marked resources or the resource already open in the viewer;
        // any pending preview is cancelled.
        if (resource == null || resource.IsMarked() || resource == viewer.GetResource())
        {
            HoverPreview.CancelPending();

            return;
        }

        // Until the mouse rests for a while, avoid showing any preview.

        tooltipShowTimer.Start();
    }

    private static bool isTreeHitTestLocationValid(TreeViewHitTestLocations hitTestLocation)
    {
        return (hitTestLocation & (TreeViewHitTestLocations.Image | TreeViewHitTestLocations.Label |
            TreeViewHitTestLocations.Indent | TreeViewHitTestLocations.RightOfLabel | TreeViewHitTestLocations.StateImage)) != 0
            && (hitTestLocation & TreeViewHitTestLocations.PlusMinus) == 0;
    }

    /// <summary>
    /// Shows the preview of the resource the mouse rests on.
    /// </summary>
    private void showHoverPreview()
    {
        // Runs once per rest of the mouse; the timer is stopped so it does not fire again.
        tooltipShowTimer.Stop();

        ResourceEntry5 resource = hoveredResource;

        // Checked again because the selection or the resource may have changed during the 50 ms
        // wait.
        if (resource == null || resource.IsMarked() || resource == viewer.GetResource())
        {
            return;
        }

        HoverPreview.Enqueue(resource);
    }

    private void onTreeAfterSelect(object sender, TreeViewEventArgs e)
    {
        // The owner-drawn highlight does not move by itself, so the old row is repainted when the
        // selection leaves it.
        if (lastSelectedNode != e.Node)
        {
            invalidateSelectionNode(lastSelectedNode);
            lastSelectedNode = e.Node;
        }

        invalidateSelectionNode(lastSelectedNode);

        // During updates the change is only noted; endTreeUpdate acts on it.
        if (this.updatingTree)
        {
            this.selectionChanged = true;

            return;
        }

        this.selectionChanged = false;

        this.onSelectionChanged();
    }

    /// <summary>
    /// Ends a tree update and applies a selection change that happened during it.
    /// </summary>
    private void endTreeUpdate()
    {
        // Called in finally blocks after a tree update; it clears the flag before acting on a
        // selection change seen during the update.
        updatingTree = false;

        if (!selectionChanged)
        {
            return;
        }

        selectionChanged = false;

        // A change that ended with nothing selected is dropped.
        if (tree.SelectedNode != null)
        {
            this.onSelectionChanged();
        }
    }

    private void onSelectionChanged()
    {
        setHotNode(null);

        // History navigation sets isNavigating so moving through history does not record new
        // entries.
        if (!isNavigating)
        {
            this.recordHistory();
        }

        TreeNode node = tree.SelectedNode;

        // Type nodes show one tab for the gallery; resource nodes show the tabs that fit the
        // resource.
        if (node != null && node.Tag is ResourceId)
        {
            viewer.ShowSingleTab();
        }
        else
        {
            viewer.UpdateVisibleTabs();
        }

        SelectionChanged?.Invoke(this, EventArgs.Empty);

        if (tree.IsHandleCreated)
        {
            // Paints the new selection at once, before the viewer does the slower load posted
            // below.
            tree.Update();
        }

        // Fast changes, such as holding an arrow key, share one posted load, which reads whatever
        // is selected when it runs.
        if (isViewActionPosted)
        {
            return;
        }

        isViewActionPosted = true;

        this.BeginInvoke(new Action(this.applySelectionToViewer));
    }

    private void applySelectionToViewer()
    {
        // Cleared first so a selection change made during the load posts a new one.
        isViewActionPosted = false;

        if (this.IsDisposed)
        {
            return;
        }

        TreeNode node = tree.SelectedNode;

        ResourceEntry5 resource = node == null ? null : node.Tag as ResourceEntry5;

        // Type nodes show a gallery of their resources.
        if (node != null && node.Tag is ResourceId)
        {
            this.showTypeGallery(node);
        }
        else if (viewer.GetResource() != resource || viewer.IsGalleryShown())
        {
            viewer.LoadResource(resource);
        }

        raiseStateChanged();
    }

    #endregion Tree Management

    #region Navigation

    public bool CanNavigateBack()
    {
        // Going back needs an entry before the current one.
        return historyIndex > 0;
    }

    public bool CanNavigateForward()
    {
        // False while history is empty, because historyIndex is then -1.
        return historyIndex >= 0 && historyIndex < history.Count - 1;
    }

    public void NavigateBack()
    {
        this.navigate(-1);
    }

    public void NavigateForward()
    {
        this.navigate(1);
    }

    private void recordHistory()
    {
        TreeNode node = tree.SelectedNode;

        if (node == null)
        {
            return;
        }

        // An entry holds a resource and its type, or only a type for type nodes.
        NavigationEntry entry = new NavigationEntry();

        ResourceEntry5 resource = node.Tag as ResourceEntry5;

        if (resource != null)
        {
            entry.resource = resource;
            entry.type = resource.GetTypeId();
        }
        else
        {
            entry.type = node.Tag as ResourceId;

            // Nodes tagged with neither a resource nor a type are not recorded.
            if (entry.type == null)
            {
                return;
            }
        }

        // Selecting the current entry again adds nothing.
        if (historyIndex >= 0 && historyIndex < history.Count && isSameEntry(history[historyIndex], entry))
        {
            return;
        }

        if (historyIndex + 1 < history.Count)
        {
            // A new entry drops the forward part of history; for example at index 3 of 6 entries,
            // entries 4 and 5 go and the new one becomes index 4.
            history.RemoveRange(historyIndex + 1, history.Count - (historyIndex + 1));
        }

        history.Add(entry);
        historyIndex = history.Count - 1;

        // A 201st entry pushes out the oldest, and the index moves down by one so it still points
        // at the newest entry.
        if (history.Count > 200)
        {
            history.RemoveAt(0);
            historyIndex--;
        }
    }

    private static bool isSameEntry(NavigationEntry x, NavigationEntry y)
    {
        // Resource entries compare by reference, so a resource entry never equals a type-only
        // entry, even for the same type.
        if (x.resource != null || y.resource != null)
        {
            return x.resource == y.resource;
        }

        return x.type != null && x.type.Equals(y.type);
    }

    private void navigate(int step)
    {
        // The target is one step away, after stale entries are skipped.
        int index = historyIndex + step;

        // Skip entries whose resources no longer exist.
        while (index >= 0 && index < history.Count && this.findHistoryNode(history[index]) == null)
        {
            // Stale entries are removed from history. Going forward, the next entry moves into the
            // same index; going back, the index steps down. For example, going forward from 1 with
            // entry 2 stale checks the former entry 3 at index 2.
            history.RemoveAt(index);

            if (step < 0)
            {
                index--;
            }
        }

        if (index < 0 || index >= history.Count)
        {
            // No target left: the current index is clamped to the shortened list and listeners are
            // told that history changed.
            historyIndex = Math.Max(-1, Math.Min(historyIndex, history.Count - 1));

            raiseStateChanged();

            return;
        }

        historyIndex = index;

        TreeNode node = this.findHistoryNode(history[index]);

        if (tree.SelectedNode != node)
        {
            // Keeps onSelectionChanged from recording this move, which would cut off the forward
            // history.
            isNavigating = true;

            try
            {
                // BeforeSelect can still refuse, in which case the selection does not change but
                // historyIndex has already moved.
                tree.SelectedNode = node;
            }
            finally
            {
                isNavigating = false;
            }
        }

        node.EnsureVisible();

        raiseStateChanged();
    }

    private TreeNode findHistoryNode(NavigationEntry entry)
    {
        if (entry.resource != null)
        {
            TreeNode node;

            // Resources that are marked or no longer have a node count as stale.
            if (entry.resource.IsMarked() || !viewById.TryGetValue(entry.resource, out node))
            {
                return null;
            }

            return node;
        }

        if (entry.type != null)
        {
            return this.findTypeNode(entry.type);
        }

        return null;
    }

    #endregion Navigation

    #region Gallery

    private void showTypeGallery(TreeNode typeNode)
    {
        // Resources come in the tree's sorted order.
        List<ResourceEntry5> resources = typeNode.Nodes.Cast<TreeNode>().Select(node => node.Tag as ResourceEntry5).ToList();

        // The gallery uses the default icon of the first resource's type, or none for an empty
        // type.
        Image icon = resources.Count > 0 ? imageList.Images[getImageIndexForResourceType(resources[0])] : null;

        viewer.ShowGallery(resources, icon);
    }

    private void scheduleGalleryRefresh(ResourceEntry5 resource)
    {
        // A refresh is posted only when the gallery of the changed resource's type is open and
        // none is posted yet, so a batch of changes refreshes it once.
        if (isGalleryRefreshPosted || !this.IsHandleCreated || !viewer.IsGalleryShown() || !IsTypeSelected() || !resource.GetTypeId().Equals(tree.SelectedNode.Tag as ResourceId))
        {
            return;
        }

        isGalleryRefreshPosted = true;

        this.BeginInvoke(new Action(this.refreshGallery));
    }

    private void refreshGallery()
    {
        // Cleared first so changes during the refresh can post another.
        isGalleryRefreshPosted = false;

        // Checked again because the selection may have changed before the posted call ran.
        if (viewer.IsGalleryShown() && IsTypeSelected())
        {
            this.showTypeGallery(tree.SelectedNode);
        }
    }

    #endregion Gallery

    #region Tree Selection

    private void onTreeNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
    {
        if (e.Button == MouseButtons.Right)
        {
            // A right-click selects the node so the context menu acts on it; BeforeSelect can
            // still refuse.
            tree.SelectedNode = e.Node;
        }
    }

    private void onTreeNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
    {
        ResourceEntry5 child = e.Node.Tag as ResourceEntry5;

        // A double-click only acts on the resource already loaded in the viewer; it then moves to
        // the next viewer tab.
        if (e.Button != MouseButtons.Left || child == null || viewer.GetResource() != child)
        {
            return;
        }

        // Double-clicks on the expand button only expand or collapse.
        if ((tree.HitTest(e.Location).Location & TreeViewHitTestLocations.PlusMinus) != 0)
        {
            return;
        }

        viewer.SelectNextTab();
    }

    private void onTreeKeyDown(object sender, KeyEventArgs e)
    {
        switch (e.KeyData)
        {
            case Keys.Delete:
                if (CanEditSelection())
                {
                    DeleteSelection();
                }
                // The key counts as handled even when editing is not allowed.
                e.Handled = true;
                break;

            case Keys.F2:
                if (CanEditSelection())
                {
                    RenameResource();
                }
                e.Handled = true;
                break;

            case Keys.Alt | Keys.Enter:
                OpenResourceEditor();
                // Alt+Enter opens the properties; SuppressKeyPress also stops the key press from
                // reaching the control.
                e.Handled = e.SuppressKeyPress = true;
                break;
        }
    }

    /// <summary>
    /// Selects the node of the specified resource and scrolls it into view.
    /// </summary>
    public bool SelectResource(ResourceEntry5 node)
    {
        TreeNode nodeView;

        // Resources without a node, for example marked ones, cannot be selected.
        if (node == null || !viewById.TryGetValue(node, out nodeView))
        {
            return false;
        }

        tree.SelectedNode = nodeView;

        nodeView.EnsureVisible();

        // False when BeforeSelect refused the change because the viewer kept its edits.
        return tree.SelectedNode == nodeView;
    }

    /// <summary>
    /// Recursively expands all tree nodes.
    /// </summary>
    public void ExpandAllNodes()
    {
        tree.ExpandAll();
    }

    /// <summary>
    /// Recursively collapses all tree nodes.
    /// </summary>
    public void CollapseAllNodes()
    {
        tree.CollapseAll();
    }

    /// <summary>
    /// Gets all resources in tree order.
    /// </summary>
    private List<ResourceEntry5> getAllResources()
    {
        // Lists resources in tree order, type by type, which is the order FindBytes searches.
        return tree.Nodes.Cast<TreeNode>().SelectMany(typeNode => typeNode.Nodes.Cast<TreeNode>()).Select(node => node.Tag as ResourceEntry5).ToList();
    }

    #endregion Tree Selection

    #region Context menu

    private void initializeContextMenu()
    {
        this.saveMenuItem = new ToolStripMenuItem(LocalizedStrings.SaveLabel(), IconCache.GetDocumentIcon(), this.saveMenuItem_Click)
        {
            ToolTipText = LocalizedStrings.SaveTooltip()
        };

        this.exportMenuItem = new ToolStripMenuItem(LocalizedStrings.ExportLabel(), IconCache.GetInfoIcon(), this.exportMenuItem_Click)
        {
            ToolTipText = LocalizedStrings.ExportTooltip()
        };

        this.saveAllMenuItem = new ToolStripMenuItem(LocalizedStrings.SaveAllLabel(), IconCache.GetDocumentIcon(), this.saveAllMenuItem_Click)
        {
            ToolTipText = LocalizedStrings.SaveAllTooltip()
        };

        // Has no click handler of its own; populateConvertMenu refills its submenu each time the
        // menu opens.
        this.convertMenuItem = new ToolStripMenuItem(LocalizedStrings.ConvertLabel(), IconCache.GetInfoIcon())
        {
            ToolTipText = LocalizedStrings.ConvertTooltip()
        };

        this.copyMenuItem = new ToolStripMenuItem(LocalizedStrings.CopyLabel(), IconCache.GetGridIcon(), this.copyMenuItem_Click)
        {
            ShortcutKeyDisplayString = StringTable.Get(2071058242)
        };

        this.replaceMenuItem = new ToolStripMenuItem(LocalizedStrings.ReplaceLabel(), IconCache.GetSearchIcon(), this.replaceMenuItem_Click);

        this.pasteMenuItem = new ToolStripMenuItem(LocalizedStrings.PasteLabel(), IconCache.GetPasteIcon(), this.pasteMenuItem_Click)
        {
            ShortcutKeyDisplayString = StringTable.Get(2071058295)
        };

        this.addMenuItem = new ToolStripMenuItem(LocalizedStrings.AddLabel(), IconCache.GetAddIcon(), this.addMenuItem_Click);

        this.createMenuItem = new ToolStripMenuItem(LocalizedStrings.CreateLabel());

        // ResourceTypeMenu fills the submenu with one entry per creatable type, each calling
        // CreateResource.
        ResourceTypeMenu.PopulateMenu(this.createMenuItem.DropDownItems, new Action<Win32Resources.ResourceTypes>(this.CreateResource));

        this.renameMenuItem = new ToolStripMenuItem(LocalizedStrings.RenameLabel(), IconCache.GetCopyIcon(), this.renameMenuItem_Click)
        {
            ShortcutKeyDisplayString = StringTable.Get(2071029791)
        };

        this.deleteMenuItem = new ToolStripMenuItem(LocalizedStrings.DeleteLabel(), IconCache.GetDeleteIcon(), this.deleteMenuItem_Click)
        {
            ShortcutKeyDisplayString = StringTable.Get(2071058276)
        };

        this.deleteAllMenuItem = new ToolStripMenuItem(LocalizedStrings.DeleteAllLabel(), IconCache.GetDeleteAllIcon(), this.deleteAllMenuItem_Click);

        this.viewerCopyMenuItem = new ToolStripMenuItem(LocalizedStrings.ViewerCopyLabel(), IconCache.GetRefreshIcon(), this.viewerCopyMenuItem_Click);

        this.revertMenuItem = new ToolStripMenuItem(LocalizedStrings.RevertLabel(), IconCache.GetLinkIcon(), this.revertMenuItem_Click);

        this.propertiesMenuItem = new ToolStripMenuItem(LocalizedStrings.PropertiesLabel(), IconCache.GetErrorIcon(), this.propertiesMenuItem_Click)
        {
            ShortcutKeyDisplayString = StringTable.Get(2071029760)
        };

        // The order here fixes the groups that separators divide; which separators show is decided
        // in explorerContextMenu_Opening.
        this.explorerContextMenu.Items.AddRange(new ToolStripItem[]
        {
            this.saveAllMenuItem,
            this.convertMenuItem,
            this.saveMenuItem,
            this.exportMenuItem,
            this.copyMenuItem,
            new ToolStripSeparator(),
            this.replaceMenuItem,
            this.pasteMenuItem,
            this.addMenuItem,
            this.createMenuItem,
            this.renameMenuItem,
            this.deleteMenuItem,
            this.deleteAllMenuItem,
            new ToolStripSeparator(),
            this.viewerCopyMenuItem,
            this.revertMenuItem,
            new ToolStripSeparator(),
            this.propertiesMenuItem
        });

        this.explorerContextMenu.Opening += this.explorerContextMenu_Opening;
        this.explorerContextMenu.Closed += this.explorerContextMenu_Closed;
    }

    /// <summary>
    /// Sets the action to run once the context menu has closed.
    /// </summary>
    private void setClosedActionCallback(Action callback)
    {
        viewClosedCallback = callback;
    }

    private void explorerContextMenu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
    {
        // Taken and cleared before the checks, so a callback is never kept past its menu close.
        Action callback = viewClosedCallback;

        viewClosedCallback = null;

        if (callback == null || IsDisposed || !IsHandleCreated)
        {
            return;
        }

        // Posted so the action, such as the save-all dialog, runs after the menu has closed.
        BeginInvoke(callback);
    }

    private void explorerContextMenu_Opening(object sender, CancelEventArgs e)
    {
        ResourceEntry5 singleSelection = GetSelectedResource();

        bool singleSelectionAvailable = singleSelection != null;

        bool typeSelected = IsTypeSelected();

        // The resource list is only built when a type node is selected.
        List<ResourceEntry5> multipleSelection = typeSelected ? GetSelectedResourcesOfType() : null;

        saveMenuItem.Visible = singleSelectionAvailable;

        // Export appears only for resources that ResourceImageHelper reports as having export
        // options.
        exportMenuItem.Visible = singleSelectionAvailable && ResourceImageHelper.HasExportOptions(singleSelection);

        bool multipleSelectionAvailable = typeSelected && multipleSelection.Count > 0;

        saveAllMenuItem.Visible = multipleSelectionAvailable;

        this.populateConvertMenu(multipleSelectionAvailable ? multipleSelection : null);

        copyMenuItem.Visible = singleSelectionAvailable && ExportDialogs.IsImageResource(singleSelection);

        bool isLocked = singleSelectionAvailable && singleSelection.IsLocked2();

        bool isProtectedType = IsTypeSelected() && PeResourceHelper.IsExpectedKey(GetSelectedType());

        // Locked resources can still have their data replaced when the document allows binary
        // editing; rename and delete stay hidden for them.
        replaceMenuItem.Visible = singleSelectionAvailable && (!isLocked || GetDocument().AllowsBinaryEdit());
        renameMenuItem.Visible = singleSelectionAvailable && !isLocked;
        deleteMenuItem.Visible = singleSelectionAvailable && !isLocked;
        viewerCopyMenuItem.Visible = singleSelectionAvailable;
        revertMenuItem.Visible = singleSelectionAvailable;
        propertiesMenuItem.Visible = singleSelectionAvailable;
        // Delete All is hidden for types that PeResourceHelper.IsExpectedKey accepts.
        deleteAllMenuItem.Visible = IsTypeSelected() && !isProtectedType;

        pasteMenuItem.Enabled = CanPaste();

        createMenuItem.Text = LocalizedStrings.CreateLabel();
        // Create is offered only for Win32 documents that are backed by a file.
        createMenuItem.Available = GetDocument().GetSource() == LoadFlags.Win32 && GetDocument().IsFileBacked();

        viewerCopyMenuItem.Enabled = singleSelectionAvailable && viewer.CanSaveResource();
        // Revert is enabled for changed resources and for resources with unsaved edits in the
        // viewer.
        revertMenuItem.Enabled = singleSelectionAvailable && (singleSelection.IsChanged() || viewer.HasUnsavedChanges());

        // Show a separator only when an available item precedes it.
        bool itemBefore = false;

        // For example, with a type node that has no resources selected, no item before the first
        // separator is available, so that separator stays hidden.
        foreach (ToolStripItem menuItem in explorerContextMenu.Items)
        {
            if (menuItem is ToolStripSeparator)
            {
                menuItem.Visible = itemBefore;

                itemBefore = false;
            }
            else if (menuItem.Available)
            {
                itemBefore = true;
            }
        }

        // Hide trailing separators.
        for (int index = explorerContextMenu.Items.Count - 1; index >= 0; index--)
        {
            ToolStripItem menuItem = explorerContextMenu.Items[index];

            if (menuItem is ToolStripSeparator)
            {
                menuItem.Visible = false;
            }
            else if (menuItem.Available)
            {
                break;
            }
        }
    }

    private IWin32Window getDialogOwner()
    {
        return this.FindForm();
    }

    /// <summary>
    /// Commits the pending changes of the viewer; returns false when the user cancelled.
    /// </summary>
    public bool IsEditingAllowed()
    {
        // Every command that reads or changes data calls this first, so pending viewer edits are
        // committed or the command stops.
        return viewer.TrySaveCurrent();
    }

    /// <summary>
    /// Saves the document to its file.
    /// </summary>
    public bool TrySave()
    {
        if (!IsEditingAllowed())
        {
            return false;
        }

        if (!confirmLockedSave())
        {
            return false;
        }

        try
        {
            // Tracking follows the CreateBackup setting on every save.
            this.GetDocument().SetTrackingEnabled(AppSettings.Current.CreateBackup);
            this.GetDocument().Save();

            return true;
        }
        catch (Exception ex)
        {
            // Failures are shown with the file name and end with false instead of throwing.
            ExportDialogs.ShowError(getDialogOwner(), LocalizedStrings.SaveFailedTitle() + StringTable.Get(2071040393) + Path.GetFileName(this.GetDocument().GetFilePath()), ex);

            return false;
        }
    }

    private bool confirmLockedSave()
    {
        // Documents that are not locked save without asking.
        if (!this.GetDocument().IsLocked())
        {
            return true;
        }

        // Only OK continues; Cancel stops the save.
        return MessageBox.Show(getDialogOwner(), LocalizedStrings.LockedSaveWarning(), LocalizedStrings.SaveFailedTitle(), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) == DialogResult.OK;
    }

    /// <summary>
    /// Saves the document to the specified file.
    /// </summary>
    public bool SaveAs(string path)
    {
        if (!IsEditingAllowed())
        {
            return false;
        }

        if (!confirmLockedSave())
        {
            return false;
        }

        try
        {
            // Unlike TrySave, this path does not set tracking before saving.
            this.GetDocument().SaveAs(path);

            return true;
        }
        catch (Exception ex)
        {
            ExportDialogs.ShowError(getDialogOwner(), LocalizedStrings.SaveAsFailedTitle() + StringTable.Get(2071040393) + Path.GetFileName(path), ex);

            return false;
        }
    }

    /// <summary>
    /// Saves the gallery items or the selected resource to files.
    /// </summary>
    public void ShowResourceDetails()
    {
        if (!IsEditingAllowed())
        {
            return;
        }

        // An open gallery with items is saved as a whole in place of the selected resource.
        if (viewer.IsGalleryShown() && viewer.HasGalleryItems())
        {
            ExportDialogs.SaveResources(getDialogOwner(), viewer.GetGalleryItems());

            return;
        }

        if (GetSelectedResource() != null)
        {
            ExportDialogs.SaveResource(getDialogOwner(), GetSelectedResource());
        }
    }

    /// <summary>
    /// Saves the selected resource in a chosen format.
    /// </summary>
    public void ShowResourceErrors()
    {
        if (GetSelectedResource() != null && IsEditingAllowed())
        {
            ExportDialogs.SaveResourceWithFormat(getDialogOwner(), GetSelectedResource(), null);
        }
    }

    /// <summary>
    /// Saves the selected resource as text.
    /// </summary>
    public void ShowResourcePreview()
    {
        if (GetSelectedResource() != null && IsEditingAllowed())
        {
            ExportDialogs.SaveAsText(getDialogOwner(), GetSelectedResource());
        }
    }

    /// <summary>
    /// Saves the selected resource as a resource file.
    /// </summary>
    public void ShowResourceInfoDialog()
    {
        if (GetSelectedResource() != null && IsEditingAllowed())
        {
            ExportDialogs.SaveAsResourceFile(getDialogOwner(), GetSelectedResource());
        }
    }

    /// <summary>
    /// Runs as the closed callback of the context menu, after the menu is gone.
    /// </summary>
    private void saveSelectedType()
    {
        if (IsEditingAllowed() && IsTypeSelected())
        {
            ExportDialogs.SaveResources(getDialogOwner(), GetSelectedResourcesOfType());
        }
    }

    /// <summary>
    /// Fills the convert submenu with the export formats of the specified resources.
    /// </summary>
    private void populateConvertMenu(List<ResourceEntry5> resources)
    {
        // Old submenu items are removed and disposed before the menu is rebuilt.
        while (convertMenuItem.DropDownItems.Count > 0)
        {
            ToolStripItem item = convertMenuItem.DropDownItems[0];

            convertMenuItem.DropDownItems.RemoveAt(0);

            item.Dispose();
        }

        if (resources == null || resources.Count == 0)
        {
            // Without resources the convert menu is hidden.
            convertMenuItem.Visible = false;

            return;
        }

        List<CommandDescriptor> actions = new List<CommandDescriptor>();

        HashSet<string> keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        bool showMenu = false;

        foreach (ResourceEntry5 resource in resources)
        {
            List<CommandDescriptor> resourceActions;

            try
            {
                // A resource whose actions cannot be listed is skipped, and the rest still count.
                resourceActions = ResourceImageHelper.GetExportActions(resource);
            }
            catch (Exception)
            {
                continue;
            }

            foreach (CommandDescriptor action in resourceActions)
            {
                if (!action.GetVisible())
                {
                    showMenu = true;
                }

                // Actions are kept once per GetTooltip value, compared case-insensitively; that
                // value is also passed on as the target extension.
                if (keys.Add(action.GetTooltip()))
                {
                    actions.Add(action);
                }
            }
        }

        convertMenuItem.Visible = showMenu;

        if (!showMenu)
        {
            return;
        }

        // A copy of the list is taken for the click handlers, so they keep the resources seen when
        // the menu opened.
        List<ResourceEntry5> selection = resources.ToList();

        foreach (CommandDescriptor action in actions)
        {
            string extension = action.GetTooltip();

            // Each item saves all selected resources in its format to a folder; the foreach
            // variable is captured fresh for each item.
            convertMenuItem.DropDownItems.Add(action.ToString(), null, (sender, e) => ExportDialogs.SaveResourcesToFolder(getDialogOwner(), selection, extension));
        }
    }

    /// <summary>
    /// Shows the properties of the selected resource.
    /// </summary>
    public void OpenResourceEditor()
    {
        if (GetSelectedResource() != null)
        {
            ExportDialogs.ShowProperties(getDialogOwner(), GetSelectedResource());
        }
    }

    public bool CanCopySelection()
    {
        // Copying needs a selected resource, or a selected type with at least one resource.
        return GetSelectedResource() != null || (IsTypeSelected() && GetSelectedResourcesOfType().Count > 0);
    }

    /// <summary>
    /// Copies the selected resource or all resources of the selected type to the clipboard.
    /// </summary>
    public void CopySelection()
    {
        if (!CanCopySelection() || !IsEditingAllowed())
        {
            return;
        }

        try
        {
            List<ResourceEntry5> resources;

            // A type selection copies every resource of the type; a resource selection copies only
            // that resource.
            if (GetSelectedResource() == null)
            {
                resources = GetSelectedResourcesOfType();
            }
            else
            {
                resources = new List<ResourceEntry5>();
                resources.Add(GetSelectedResource());
            }

            ClipboardImages.CopyResources(resources);
        }
        catch (Exception ex)
        {
            ExportDialogs.ShowError(getDialogOwner(), LocalizedStrings.CopyFailedTitle(), ex);
        }
    }

    /// <summary>
    /// Copies the selection to the clipboard and removes it.
    /// </summary>
    public void CutSelection()
    {
        // Cutting needs both copy and edit rights on the selection.
        if (!CanCopySelection() || !CanEditSelection())
        {
            return;
        }

        if (!IsEditingAllowed())
        {
            return;
        }

        // The source is removed only when the copy to the clipboard succeeded.
        try
        {
            ClipboardImages.CopyResources(GetSelectedResource() == null ? GetSelectedResourcesOfType() : new List<ResourceEntry5> { GetSelectedResource() });
        }
        catch (Exception ex)
        {
            ExportDialogs.ShowError(getDialogOwner(), LocalizedStrings.CopyFailedTitle(), ex);

            return;
        }

        if (GetSelectedResource() != null)
        {
            DeleteSelection();

            return;
        }

        // A cut type is marked as a whole, without the confirmation that Delete All shows.
        this.markResources(GetSelectedResourcesOfType());
    }

    public bool CanPaste()
    {
        try
        {
            // Errors while reading the clipboard count as nothing to paste.
            return ClipboardImages.ContainsResources() || ClipboardImages.ContainsImage() || Clipboard.ContainsFileDropList();
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Pastes resources, files or an image from the clipboard.
    /// </summary>
    public void PasteFromClipboard()
    {
        if (!IsEditingAllowed())
        {
            return;
        }

        try
        {
            // Resources take priority over file lists, and file lists over images.
            if (ClipboardImages.ContainsResources())
            {
                this.pasteResources(ClipboardImages.GetResources());
            }
            else if (Clipboard.ContainsFileDropList())
            {
                // Pasted files go the same way as dropped files, with no fixed type.
                this.AddFiles(Clipboard.GetFileDropList().Cast<string>().ToArray(), null);
            }
            else if (ClipboardImages.ContainsImage())
            {
                this.pasteImage();
            }
        }
        catch (Exception ex)
        {
            ExportDialogs.ShowError(getDialogOwner(), LocalizedStrings.PasteTitle(), ex);
        }
    }

    private void pasteResources(List<ResourceRecord> records)
    {
        ResourceEntry5 lastResource = null;

        bool? overwrite = null;

        // Changes are grouped in one batch, which EndBatch always closes, even when the loop stops
        // early.
        this.GetDocument().BeginBatch();

        try
        {
            foreach (ResourceRecord record in records)
            {
                ResourceEntry5 existing = this.GetDocument().FindEntry(record.SourceRef, record.TargetRef, record.Flags);

                // Existing locked resources are skipped unless the document allows binary editing.
                if (existing != null && existing.IsLocked2() && !this.GetDocument().AllowsBinaryEdit())
                {
                    continue;
                }

                if (existing == null)
                {
                    lastResource = this.GetDocument().AddEntry(record.SourceRef, record.TargetRef, record.Flags, record.Payload);

                    continue;
                }

                // Only the first conflict asks; the answer applies to every later conflict in the
                // same paste.
                if (!overwrite.HasValue)
                {
                    DialogResult answer = MessageBox.Show(getDialogOwner(), string.Format(LocalizedStrings.OverwritePrompt(), ResourceNames.GetTypeName(record.SourceRef), ResourceNames.FormatResourceId(record.TargetRef, record.Flags)), LocalizedStrings.PasteTitle(), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                    if (answer == DialogResult.Cancel)
                    {
                        // Cancel stops the remaining records; resources already added stay.
                        break;
                    }

                    overwrite = answer == DialogResult.Yes;
                }

                if (overwrite.Value)
                {
                    existing.SetData(record.Payload);

                    lastResource = existing;
                }
                else
                {
                    // Declining to overwrite adds the record under the next free id of its type.
                    lastResource = this.GetDocument().AddEntry(record.SourceRef, new ResourceId((uint)this.GetDocument().GetNextFreeId(record.SourceRef)), record.Flags, record.Payload);
                }
            }
        }
        finally
        {
            this.GetDocument().EndBatch();
        }

        // When nothing was added, lastResource is null and SelectResource returns false without
        // changing the selection.
        SelectResource(lastResource);
    }

    private void pasteImage()
    {
        // A fixed file under the temp folder, overwritten by every image paste.
        string path = Path.Combine(Path.GetTempPath(), StringTable.Get(2071029808), StringTable.Get(2071029806));

        Directory.CreateDirectory(Path.GetDirectoryName(path));

        using (Bitmap image = ClipboardImages.GetImage())
        {
            if (image == null)
            {
                return;
            }

            ResourceImageHelper.SaveImage(image, path);
        }

        ResourceEntry5 selected = GetSelectedResource();

        // An image pasted onto a resource that can be rendered replaces its image; otherwise it is
        // added as a new bitmap resource.
        if (selected != null && ResourceImageHelper.CanRender(selected))
        {
            FileSearch.SetIconFromFile(selected, path);

            return;
        }

        this.AddResourceFromFile(path, new ResourceId(Win32Resources.ResourceTypes.RT_BITMAP));
    }

    /// <summary>
    /// Gets the language of the selected resource, or the most used language of the document.
    /// </summary>
    private ushort getDefaultLanguage()
    {
        if (GetSelectedResource() != null)
        {
            return GetSelectedResource().GetLanguage();
        }

        // Picks the most used language; on a tie, the language seen first wins because the
        // ordering is stable; an empty document gives 1033.
        return this.GetDocument().GetLiveEntries()
            .GroupBy(resource => resource.GetLanguage())
            .OrderByDescending(group => group.Count())
            .Select(group => group.Key)
            .DefaultIfEmpty((ushort)1033)
            .First();
    }

    private string validateNewResourceId(ResourceId type, ResourceId name, ushort language)
    {
        // Null means the id is free; otherwise ResourceDialog shows the message.
        if (this.GetDocument().FindEntry(type, name, language) == null)
        {
            return null;
        }

        return LocalizedStrings.ResourceExistsMessage();
    }

    /// <summary>
    /// Adds a resource from the specified file, asking for the file when the path is null.
    /// </summary>
    public ResourceEntry5 AddResourceFromFile(string path, ResourceId type)
    {
        if (!IsEditingAllowed())
        {
            return null;
        }

        // A null path asks the user for a file.
        if (path == null)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = LocalizedStrings.OpenFileTitle();
                dialog.Filter = FileSearch.ResourceFileFilter();

                if (dialog.ShowDialog(getDialogOwner()) != DialogResult.OK)
                {
                    return null;
                }

                path = dialog.FileName;
            }
        }

        // Supported files are opened and the user picks one of their resources; other files are
        // added as raw data.
        if (FileSearch.IsSupportedFile(path))
        {
            ResourceEntry5 source = ResourceLoader2.PickResource(getDialogOwner(), path, null);

            if (source == null)
            {
                return null;
            }

            string description = string.Format(LocalizedStrings.AddResourceMessage(), ResourceNames.GetTypeName(source.GetTypeId()) + StringTable.Get(2071040393) + source.GetResourceName()?.ToString(), source.GetData().Length);

            // The dialog suggests the next free id and the picked resource's language.
            using (ResourceDialog dialog = new ResourceDialog(LocalizedStrings.AddResourceTitle(), description, source.GetTypeId(), true, new ResourceId((uint)this.GetDocument().GetNextFreeId(source.GetTypeId())), source.GetLanguage(), this.validateNewResourceId))
            {
                if (dialog.ShowDialog(getDialogOwner()) != DialogResult.OK)
                {
                    return null;
                }

                try
                {
                    ResourceEntry5 added = FileSearch.ReplaceResourceFromNode(this.GetDocument(), dialog.GetValue(), dialog.GetName(), dialog.GetLanguage(), source);

                    SelectResource(added);

                    return added;
                }
                catch (Exception ex)
                {
                    ExportDialogs.ShowError(getDialogOwner(), LocalizedStrings.AddResourceTitle(), ex);

                    return null;
                }
            }
        }

        // Without a given type, one is chosen from the file path.
        type = type ?? FileSearch.GetResourceTypeForPath(path);

        // The message shows the file name and its size in bytes.
        string fileDescription = string.Format(LocalizedStrings.AddResourceMessage(), Path.GetFileName(path), new FileInfo(path).Length);

        using (ResourceDialog dialog = new ResourceDialog(LocalizedStrings.AddResourceTitle(), fileDescription, type, true, new ResourceId((uint)this.GetDocument().GetNextFreeId(type)), getDefaultLanguage(), this.validateNewResourceId))
        {
            if (dialog.ShowDialog(getDialogOwner()) != DialogResult.OK)
            {
                return null;
            }

            try
            {
                ResourceEntry5 added = FileSearch.ReplaceResource(this.GetDocument(), dialog.GetValue(), dialog.GetName(), dialog.GetLanguage(), path);

                SelectResource(added);

                return added;
            }
            catch (Exception ex)
            {
                ExportDialogs.ShowError(getDialogOwner(), LocalizedStrings.AddResourceTitle(), ex);

                return null;
            }
        }
    }

    /// <summary>
    /// Creates a new empty resource of the specified type.
    /// </summary>
    public void CreateResource(Win32Resources.ResourceTypes resourceType)
    {
        // Creation works only for Win32 documents.
        if (!IsEditingAllowed() || this.GetDocument().GetSource() != LoadFlags.Win32)
        {
            return;
        }

        ResourceId type = new ResourceId(resourceType);

        using (ResourceDialog dialog = new ResourceDialog(LocalizedStrings.AddResourceTitle(), string.Format(LocalizedStrings.CreateResourceMessage(), ResourceNames.GetTypeName(type)), type, false, new ResourceId((uint)this.GetDocument().GetNextFreeId(type)), getDefaultLanguage(), this.validateNewResourceId))
        {
            if (dialog.ShowDialog(getDialogOwner()) != DialogResult.OK)
            {
                return;
            }

            Win32Resources.ResourceTypes selectedType;

            // Stops when the type chosen in the dialog is not a standard resource type.
            if (!dialog.GetValue().TryGetResourceType(out selectedType))
            {
                return;
            }

            try
            {
                ResourceEntry5 created = ResourceTypeMenu.CreateResource(this.GetDocument(), selectedType, dialog.GetName(), dialog.GetLanguage());

                SelectResource(created);
            }
            catch (Exception ex)
            {
                ExportDialogs.ShowError(getDialogOwner(), LocalizedStrings.AddResourceTitle(), ex);
            }
        }
    }

    /// <summary>
    /// Opens the dropped files that are documents and adds the others as resources.
    /// </summary>
    public void AddFiles(string[] files, ResourceId type)
    {
        // FileSearch.EnumerateStrings yields the document paths among the files; duplicates are
        // removed case-insensitively.
        string[] documentFiles = files.SelectMany(file => FileSearch.EnumerateStrings(file)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();

        if (documentFiles.Length != 0)
        {
            // Document files are passed on to listeners to open as their own documents.
            FilesDropped?.Invoke(this, documentFiles);
        }

        // The other files that exist are added one by one; the first cancelled or failed add stops
        // the rest.
        foreach (string file in files.Except(documentFiles).Where(File.Exists))
        {
            if (this.AddResourceFromFile(file, type) == null)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Replaces the data of the selected resource from the specified file, asking for the file when the path is null.
    /// </summary>
    public void ReplaceResource(string path)
    {
        ResourceEntry5 resource = GetSelectedResource();

        if (resource == null || !IsEditingAllowed())
        {
            return;
        }

        if (path == null)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = string.Format(LocalizedStrings.ReplaceFileTitle(), ResourceNames.GetTypeName(resource.GetTypeId()) + StringTable.Get(2071040393) + ResourceNames.FormatResourceId(resource.GetResourceName(), resource.GetLanguage()));
                dialog.Filter = FileSearch.ResourceFileFilter();

                // Resources that can be rendered switch to the image filter from
                // ResourceImageHelper.
                if (ResourceImageHelper.CanRender(resource))
                {
                    dialog.Filter = ResourceImageHelper.GetProductName();
                }

                if (dialog.ShowDialog(getDialogOwner()) != DialogResult.OK)
                {
                    return;
                }

                path = dialog.FileName;
            }
        }

        try
        {
            // A supported file given for an image resource type copies icon resources from a
            // resource picked in that file; anything else goes through SetIconFromFile.
            if (FileSearch.IsSupportedFile(path) && FileSearch.IsImageResourceType(resource.GetTypeId()))
            {
                ResourceEntry5 source = ResourceLoader2.PickResource(getDialogOwner(), path, resource.GetTypeId());

                if (source == null)
                {
                    return;
                }

                FileSearch.CopyIconResources(resource, source);

                return;
            }

            FileSearch.SetIconFromFile(resource, path);
        }
        catch (Exception ex)
        {
            ExportDialogs.ShowError(getDialogOwner(), LocalizedStrings.ReplaceFailedTitle(), ex);
        }
    }

    /// <summary>
    /// Renames the selected resource.
    /// </summary>
    public void RenameResource()
    {
        ResourceEntry5 resource = GetSelectedResource();

        if (resource == null || !IsEditingAllowed())
        {
            return;
        }

        // The resource's own current id counts as free, so confirming the dialog without changes
        // passes.
        Func<ResourceId, ResourceId, ushort, string> validator = (type, name, language) =>
        {
            ResourceEntry5 existing = this.GetDocument().FindEntry(type, name, language);

            return existing == null || existing == resource ? null : LocalizedStrings.ResourceExistsMessage();
        };

        using (ResourceDialog dialog = new ResourceDialog(LocalizedStrings.RenameTitle(), null, resource.GetTypeId(), false, resource.GetResourceName(), resource.GetLanguage(), validator))
        {
            if (dialog.ShowDialog(getDialogOwner()) != DialogResult.OK)
            {
                return;
            }

            try
            {
                // Renaming raises document events that may move the node; SelectResource then
                // finds it in its new place.
                resource.Rename(dialog.GetName(), dialog.GetLanguage());

                SelectResource(resource);
            }
            catch (Exception ex)
            {
                ExportDialogs.ShowError(getDialogOwner(), LocalizedStrings.RenameTitle(), ex);
            }
        }
    }

    public bool CanEditSelection()
    {
        // Locked resources cannot be edited, and neither can types accepted by
        // PeResourceHelper.IsExpectedKey.
        if (GetSelectedResource() != null)
        {
            return !GetSelectedResource().IsLocked2();
        }

        return IsTypeSelected() && !PeResourceHelper.IsExpectedKey(GetSelectedType());
    }

    /// <summary>
    /// Deletes the selected resource, or all resources of the selected type after confirmation.
    /// </summary>
    public void DeleteSelection()
    {
        // A selected type deletes all its resources after confirmation.
        if (IsTypeSelected())
        {
            DeleteSelectedWithConfirm();

            return;
        }

        ResourceEntry5 resource = GetSelectedResource();

        if (resource == null)
        {
            return;
        }

        viewer.RefreshContent();

        // Deleting goes through FileSearch.DeleteIconResources; the tree updates when the document
        // reports the entry as marked.
        FileSearch.DeleteIconResources(resource);
    }

    /// <summary>
    /// Deletes all resources of the selected type after confirmation.
    /// </summary>
    public void DeleteSelectedWithConfirm()
    {
        List<ResourceEntry5> resources = GetSelectedResourcesOfType();

        if (resources.Count == 0)
        {
            return;
        }

        // Shows the count and type label, and continues only on OK.
        if (MessageBox.Show(getDialogOwner(), string.Format(LocalizedStrings.DeleteAllPrompt(), resources.Count, ResourceNames.GetResourceLabel(GetSelectedType())), LocalizedStrings.DeleteTitle(), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) != DialogResult.OK)
        {
            return;
        }

        this.markResources(resources);
    }

    private void markResources(List<ResourceEntry5> resources)
    {
        viewer.RefreshContent();

        // All marks share one batch, and EndBatch always closes it.
        this.GetDocument().BeginBatch();

        try
        {
            foreach (ResourceEntry5 resource in resources)
            {
                resource.Mark();
            }
        }
        finally
        {
            this.GetDocument().EndBatch();
        }
    }

    private void copyViewerSelection()
    {
        viewer.CopySelected();
    }

    private void revertSelected()
    {
        ResourceEntry5 resource = GetSelectedResource();

        if (resource == null)
        {
            return;
        }

        viewer.RefreshContent();

        // Reverting raises document events that refresh the label and the tree.
        resource.RevertChanges();
    }

    /// <summary>
    /// Undoes the last change group and selects the affected resource.
    /// </summary>
    public void SelectFirstResource()
    {
        if (!IsEditingAllowed())
        {
            return;
        }

        // PopUndoGroup returns the resource affected by the undone group, if any; marked resources
        // are not selected.
        ResourceEntry5 resource = this.GetDocument().PopUndoGroup();

        if (resource != null && !resource.IsMarked())
        {
            SelectResource(resource);
        }

        raiseStateChanged();
    }

    /// <summary>
    /// Redoes the last undone change group and selects the affected resource.
    /// </summary>
    public void SelectLastResource()
    {
        if (!IsEditingAllowed())
        {
            return;
        }

        // Redo works like undo, using PopRedoGroup.
        ResourceEntry5 resource = this.GetDocument().PopRedoGroup();

        if (resource != null && !resource.IsMarked())
        {
            SelectResource(resource);
        }

        raiseStateChanged();
    }

    /// <summary>
    /// Searches the resource data for the first occurrence of any of the byte patterns,
    /// starting after the current position, and selects the match.
    /// </summary>
    public bool FindBytes(List<byte[]> patterns, bool searchAll)
    {
        // No patterns or a refused viewer commit ends the search at once.
        if (patterns.Count == 0 || !IsEditingAllowed())
        {
            return false;
        }

        List<ResourceEntry5> resources = getAllResources();

        ResourceEntry5 selected = GetSelectedResource();

        // The search starts at the selected resource, or at the first one when nothing is
        // selected.
        int startIndex = selected == null ? 0 : Math.Max(resources.IndexOf(selected), 0);

        // With the hex tab (kind 2) active, the search continues one byte past the selection
        // start; for example a selection at 16 searches from 17.
        long startOffset = selected != null && viewer.GetActiveTabKind() == 2 ? viewer.GetHexViewer().GetSelectionStart() + 1L : 0L;

        if (resources.Count == 0)
        {
            return false;
        }

        List<KeyValuePair<ResourceEntry5, long>> searchList = new List<KeyValuePair<ResourceEntry5, long>>();

        if (searchAll)
        {
            for (int index = 0; index < resources.Count; index++)
            {
                // Search-all rotates the list so resources after the selected one come next; with
                // 5 resources and start 3 the order is 3, 4, 0, 1, 2, and only the first uses the
                // start offset.
                searchList.Add(new KeyValuePair<ResourceEntry5, long>(resources[(startIndex + index) % resources.Count], index == 0 ? startOffset : 0L));
            }
        }
        else
        {
            // Without search-all only the selected resource is searched, or the first one if none
            // is selected.
            searchList.Add(new KeyValuePair<ResourceEntry5, long>(selected ?? resources[0], startOffset));
        }

        if (startOffset > 0L)
        {
            // Wrap around to the beginning of the first resource.
            searchList.Add(new KeyValuePair<ResourceEntry5, long>(searchList[0].Key, 0L));
        }

        // Searched in parallel with at least one thread; AsOrdered with FirstOrDefault returns the
        // match earliest in the list, not the one found first.
        ByteMatch match = searchList
            .AsParallel()
            .AsOrdered()
            .WithDegreeOfParallelism(Math.Max(1, AppSettings.Current.ThreadCount))
            .Select(pair =>
            {
                long length;
                long offset = findPattern(pair.Key.GetData(), patterns, pair.Value, out length);

                return offset >= 0L ? new ByteMatch(pair.Key, offset, length) : null;
            })
            .FirstOrDefault(item => item != null);

        if (match != null)
        {
            SelectResource(match.resource);
            // Selects the resource, then marks the match in the hex viewer.
            viewer.SelectHexRange(match.offset, match.length);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Finds the earliest offset at or after the start offset where any of the patterns occurs.
    /// </summary>
    private static long findPattern(byte[] data, List<byte[]> patterns, long startOffset, out long length)
    {
        // -1 means no match; length is 0 until a match is found.
        long found = -1L;

        length = 0L;

        // Empty and null patterns are ignored.
        foreach (byte[] pattern in patterns.Where(pattern => pattern != null && pattern.Length > 0))
        {
            // A pattern longer than the data never enters the loop.
            for (long offset = startOffset; offset <= data.Length - pattern.Length; offset++)
            {
                // Once a match is known, later patterns scan only offsets before it, so the
                // earliest offset wins; for example in "xABC" with patterns "BC" then "AB", "BC"
                // matches at 2, and "AB" then matches at 1 and is returned.
                if (found >= 0L && offset >= found)
                {
                    break;
                }

                bool matches = true;

                for (int index = 0; index < pattern.Length; index++)
                {
                    if (data[offset + index] != pattern[index])
                    {
                        matches = false;
                        break;
                    }
                }

                if (matches)
                {
                    found = offset;
                    length = pattern.Length;
                    break;
                }
            }
        }

        return found;
    }

    #endregion Context menu

    #region Drag and drop

    private void onTreeItemDrag(object sender, ItemDragEventArgs e)
    {
        TreeNode node = e.Item as TreeNode;

        ResourceEntry5 item = node == null ? null : node.Tag as ResourceEntry5;

        // Only left-button drags of resource nodes export anything.
        if (item == null || e.Button != MouseButtons.Left)
        {
            return;
        }

        string path;

        try
        {
            // Uses the export action for the image format chosen in settings.
            CommandDescriptor action = ResourceImageHelper.FindExportAction(item, AppSettings.Current.ImageExportFormat);

            // Each drag gets its own temp folder named from the first 8 hex digits of a new GUID,
            // so repeated drags do not reuse one file.
            string directory = Path.Combine(Path.GetTempPath(), StringTable.Get(2071029808), StringTable.Get(2071029854), Guid.NewGuid().ToString("N").Substring(0, 8));

            Directory.CreateDirectory(directory);

            // The file name is the resource's name plus the action's GetTooltip value as the
            // extension.
            path = Path.Combine(directory, ResourceNames.GetFileName(item) + action.GetTooltip());

            // The file is written before the drag starts, so the drop target finds it.
            action.GetHandler().Invoke(item, path);
        }
        catch (Exception ex)
        {
            ExportDialogs.ShowError(getDialogOwner(), LocalizedStrings.DragExportFailedMessage(), ex);

            return;
        }

        DataObject dragData = new DataObject();

        dragData.SetData(DataFormats.FileDrop, new string[] { path });

        // Marks the drag as coming from this tree so onTreeDragEnter refuses it.
        isTreeNodeDragged = true;

        try
        {
            // DoDragDrop returns only when the drag ends; finally clears the flag even on failure.
            tree.DoDragDrop(dragData, DragDropEffects.Copy);
        }
        finally
        {
            isTreeNodeDragged = false;
        }
    }

    private void onTreeDragEnter(object sender, DragEventArgs e)
    {
        // Drags from this tree and data without files are refused, and any drop highlight is
        // cleared.
        if (isTreeNodeDragged || !e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            e.Effect = DragDropEffects.None;

            setDropGuideTarget(null);

            return;
        }

        e.Effect = DragDropEffects.Copy;

        // Screen coordinates are converted to find the node under the pointer.
        TreeNode target = tree.GetNodeAt(tree.PointToClient(new Point(e.X, e.Y)));

        setDropGuideTarget(target);
    }

    /// <summary>
    /// Sets which node to highlight as the drop target.
    /// </summary>
    private void setDropGuideTarget(TreeNode target)
    {
        // Only a change of target touches node colours.
        if (selectedGuideTarget == target)
        {
            return;
        }

        // The previous node is reset only if it is still in a tree.
        if (selectedGuideTarget != null && selectedGuideTarget.TreeView != null)
        {
            selectedGuideTarget.BackColor = Color.Empty;
        }

        selectedGuideTarget = target;

        if (selectedGuideTarget != null)
        {
            selectedGuideTarget.BackColor = ThemeManager.GetRaisedColor();
        }
    }

    private void onTreeDragDrop(object sender, DragEventArgs e)
    {
        // Read before the highlight is cleared.
        TreeNode target = selectedGuideTarget;

        setDropGuideTarget(null);

        string[] filesToAdd = e.Data.GetData(DataFormats.FileDrop) as string[];

        if (filesToAdd == null || filesToAdd.Length == 0)
        {
            return;
        }

        // Dropping on a type node adds the files as that type; any other target leaves the type to
        // be chosen from each path.
        ResourceId type = target == null ? null : target.Tag as ResourceId;

        // Added asynchronously so the drag source is released before any dialog opens.
        this.BeginInvoke(new Action(() => this.AddFiles(filesToAdd, type)));
    }

    #endregion Drag and drop

    #region Event Handling

    private void onImageResourcesLoadingTimerTick(object sender, EventArgs e)
    {
        loadImageResourcesFromQueue();
    }

    private void onTooltipShowTimerTick(object sender, EventArgs e)
    {
        showHoverPreview();
    }

    private void onTreeMouseLeave(object sender, EventArgs e)
    {
        // Leaving the tree cancels any pending preview and clears the hot row.
        hoveredResource = null;

        tooltipShowTimer.Stop();

        HoverPreview.CancelPending();

        setHotNode(null);
    }

    private void onTreeGotFocus(object sender, EventArgs e)
    {
        // Selection colours depend on focus, so the selected row is repainted on focus changes.
        invalidateSelectionNode(tree.SelectedNode);
    }

    private void onTreeLostFocus(object sender, EventArgs e)
    {
        invalidateSelectionNode(tree.SelectedNode);
    }

    private void onTreeHandleCreated(object sender, EventArgs e)
    {
        // Gives the tree its style once its handle exists.
        WindowRedraw.ApplyTreeViewStyle(tree);
    }

    private void onTreeDragLeave(object sender, EventArgs e)
    {
        setDropGuideTarget(null);
    }

    private void onTreeAfterExpand(object sender, TreeViewEventArgs e)
    {
        if (e.Node.Tag is ResourceId)
        {
            // Show the opened folder icon.
            e.Node.ImageIndex = 3;
        }

        // Expanding shows new rows, which may need thumbnails.
        this.requestVisibleThumbnails();
    }

    private void onTreeScrolled(object sender, EventArgs e)
    {
        // Scrolling shows new rows, which may need thumbnails.
        this.requestVisibleThumbnails();
    }

    private void onViewerContentChanged(object sender, EventArgs e)
    {
        raiseStateChanged();
    }

    private void onViewerNavigationRequested(object sender, ResourceEntry5 item)
    {
        // The viewer asked to open this resource; it is selected like a user click.
        this.SelectResource(item);
    }

    private void onViewerSaved(object sender, EventArgs e)
    {
        // Passes the viewer's saved notification on to this panel's listeners.
        Saved?.Invoke(this, EventArgs.Empty);
    }

    private void saveMenuItem_Click(object sender, EventArgs e)
    {
        this.ShowResourceDetails();
    }

    private void exportMenuItem_Click(object sender, EventArgs e)
    {
        this.ShowResourceErrors();
    }

    private void saveAllMenuItem_Click(object sender, EventArgs e)
    {
        // Save All is deferred until the menu has closed.
        this.setClosedActionCallback(this.saveSelectedType);
    }

    private void copyMenuItem_Click(object sender, EventArgs e)
    {
        this.CopySelection();
    }

    private void replaceMenuItem_Click(object sender, EventArgs e)
    {
        this.ReplaceResource(null);
    }

    private void pasteMenuItem_Click(object sender, EventArgs e)
    {
        this.PasteFromClipboard();
    }

    private void addMenuItem_Click(object sender, EventArgs e)
    {
        this.AddResourceFromFile(null, null);
    }

    private void renameMenuItem_Click(object sender, EventArgs e)
    {
        this.RenameResource();
    }

    private void deleteMenuItem_Click(object sender, EventArgs e)
    {
        this.DeleteSelection();
    }

    private void deleteAllMenuItem_Click(object sender, EventArgs e)
    {
        this.DeleteSelectedWithConfirm();
    }

    private void viewerCopyMenuItem_Click(object sender, EventArgs e)
    {
        this.copyViewerSelection();
    }

    private void revertMenuItem_Click(object sender, EventArgs e)
    {
        this.revertSelected();
    }

    private void propertiesMenuItem_Click(object sender, EventArgs e)
    {
        this.OpenResourceEditor();
    }

    #endregion Event Handling

    /// <summary>
    /// History entry: resource is null for type nodes, and type is set in every recorded entry.
    /// </summary>
    private sealed class NavigationEntry
    {
        public ResourceEntry5 resource;
        public ResourceId type;
    }

    /// <summary>
    /// A match found by FindBytes: the resource, the byte offset and the pattern length.
    /// </summary>
    private sealed class ByteMatch
    {
        public ResourceEntry5 resource;
        public long offset;
        public long length;

        public ByteMatch(ResourceEntry5 resource, long offset, long length)
        {
            this.resource = resource;
            this.offset = offset;
            this.length = length;
        }
    }

    /// <summary>
    /// Tree view that reports scrolling, applies the theme and can expand nodes without flicker.
    /// </summary>
    private sealed class NativeTreeView : TreeView
    {
        /// <summary>
        /// Decimal forms of the standard Win32 codes for WM_SETREDRAW, WM_VSCROLL and
        /// WM_MOUSEWHEEL.
        /// </summary>
        private const int WM_SETREDRAW = 11;
        private const int WM_VSCROLL = 277;
        private const int WM_MOUSEWHEEL = 522;

        /// <summary>
        /// Subscribers told after scroll or wheel messages.
        /// </summary>
        private EventHandler windowMessage;
        /// <summary>
        /// True only when the light theme was set successfully and visual styles are on; drawing
        /// code checks it to choose themed or flat highlights.
        /// </summary>
        private bool visualStyleApplied;

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("uxtheme.dll", EntryPoint = "SetWindowTheme", CharSet = CharSet.Unicode)]
        private static extern int SetWindowTheme(IntPtr hWnd, string subAppName, string subIdList);

        public void AddWindowMessageHandler(EventHandler handler)
        {
            windowMessage += handler;
        }

        public void RemoveWindowMessageHandler(EventHandler handler)
        {
            windowMessage -= handler;
        }

        protected override void WndProc(ref Message m)
        {
            // The message is handled first, so subscribers see the new scroll position; only
            // scroll-bar and wheel messages are reported.
            base.WndProc(ref m);

            if (m.Msg == WM_VSCROLL || m.Msg == WM_MOUSEWHEEL)
            {
                if (windowMessage != null)
                {
                    windowMessage.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool IsVisualStyleApplied()
        {
            return visualStyleApplied;
        }

        public void ApplyThemeColors()
        {
            // Without a handle there is no window to theme; OnHandleCreated calls this again.
            if (!this.IsHandleCreated)
            {
                return;
            }

            if (ThemeManager.IsDarkMode())
            {
                SetWindowTheme(this.Handle, StringTable.Get(2071025171), null);
                visualStyleApplied = false;
            }
            else
            {
                // SetWindowTheme returns 0 on success, and the themed renderer is used only when
                // the application also renders with visual styles.
                visualStyleApplied = SetWindowTheme(this.Handle, StringTable.Get(2071025388), null) == 0 && Application.RenderWithVisualStyles;
            }

            this.BackColor = ThemeManager.GetBackgroundColor();
            this.ForeColor = ThemeManager.GetTextColor();
            this.Invalidate();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            // Redraw is off while the base creates the control and the theme is applied, so the
            // tree is not painted in default colours first.
            SendMessage(this.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);

            try
            {
                base.OnHandleCreated(e);
                ApplyThemeColors();
            }
            finally
            {
                // Redraw is turned on again even if creation throws, and the whole control is
                // repainted.
                SendMessage(this.Handle, WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);
                this.Invalidate();
            }
        }

        public void ExpandNodeWithoutFlicker(TreeNode node)
        {
            // Without a handle the node is expanded normally, since window messages cannot be sent
            // yet.
            if (!this.IsHandleCreated)
            {
                node.Expand();

                return;
            }

            BeginUpdate();
            // Redraw is turned off as well as BeginUpdate, so the expansion shows no partly drawn
            // rows.
            SendMessage(this.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);

            try
            {
                node.Expand();
            }
            finally
            {
                // Redraw is turned back on in finally, then EndUpdate and a full invalidate paint
                // the expanded tree once.
                SendMessage(this.Handle, WM_SETREDRAW, new IntPtr(1), IntPtr.Zero);
                EndUpdate();
                this.Invalidate();
            }
        }
    }
}
