using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Lists the resources of one type as thumbnails. The thumbnails are rendered in the background
/// and put in place by a timer; until then each item shows the type's icon.
/// </summary>
public sealed class ResourceThumbnailView : ListView
{
    /// <summary>
    /// The sizes the zoom steps go through, smallest first.
    /// </summary>
    public static readonly int[] ThumbnailSizes = new int[] { 16, 24, 32, 48, 64, 96, 128, 192, 256 };

    private readonly System.Windows.Forms.Timer loadTimer = new System.Windows.Forms.Timer();
    private readonly List<ListViewItem> pendingItems = new List<ListViewItem>();
    private CancellationTokenSource cancellation = new CancellationTokenSource();
    private Image placeholder;
    private int thumbnailSize = 64;

    public event EventHandler<ResourceEntry5> ItemActivated;

    public event EventHandler ThumbnailSizeChanged;

    public ResourceThumbnailView()
    {
        View = View.LargeIcon;
        MultiSelect = true;
        HideSelection = false;
        LargeImageList = CreateImageList();
        loadTimer.Interval = 100;
        loadTimer.Tick += (sender, e) => LoadPendingThumbnails();
    }

    public void LoadItems(IList<ResourceEntry5> items, Image image, int size)
    {
        ClearItems();
        placeholder = image;
        thumbnailSize = size;
        LargeImageList.Dispose();
        LargeImageList = CreateImageList();
        BeginUpdate();
        foreach (ResourceEntry5 entry in items)
        {
            ListViewItem item = new ListViewItem(ResourceNames.FormatResourceId(entry.GetResourceName(), entry.GetLanguage()), 0) { Tag = entry };
            Items.Add(item);
            pendingItems.Add(item);
        }
        EndUpdate();
        BitmapScanQueue.Enqueue(items, new[] { size }, cancellation.Token);
        loadTimer.Start();
    }

    /// <summary>
    /// Also cancels the thumbnails still queued for the old items.
    /// </summary>
    public void ClearItems()
    {
        loadTimer.Stop();
        cancellation.Cancel();
        cancellation.Dispose();
        cancellation = new CancellationTokenSource();
        pendingItems.Clear();
        Items.Clear();
    }

    public int GetItemCount()
    {
        return Items.Count;
    }

    public IList<ResourceEntry5> GetSelectedItems()
    {
        return SelectedItems.Cast<ListViewItem>().Select(item => (ResourceEntry5)item.Tag).ToList();
    }

    public int GetThumbnailSize()
    {
        return thumbnailSize;
    }

    /// <summary>
    /// Renders the listed items again at the new size.
    /// </summary>
    public void SetThumbnailSize(int size)
    {
        if (size == thumbnailSize)
        {
            return;
        }
        List<ResourceEntry5> entries = Items.Cast<ListViewItem>().Select(item => (ResourceEntry5)item.Tag).ToList();
        LoadItems(entries, placeholder, size);
    }

    /// <summary>
    /// Moves the given number of steps through ThumbnailSizes, stopping at either end.
    /// </summary>
    public void ChangeThumbnailSize(int steps)
    {
        int index = Array.IndexOf(ThumbnailSizes, thumbnailSize);
        int next = Math.Max(0, Math.Min(ThumbnailSizes.Length - 1, (index < 0 ? Array.IndexOf(ThumbnailSizes, 64) : index) + steps));
        if (ThumbnailSizes[next] == thumbnailSize)
        {
            return;
        }
        SetThumbnailSize(ThumbnailSizes[next]);
        ThumbnailSizeChanged?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnItemActivate(EventArgs e)
    {
        base.OnItemActivate(e);
        if (SelectedItems.Count > 0)
        {
            ItemActivated?.Invoke(this, (ResourceEntry5)SelectedItems[0].Tag);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            loadTimer.Dispose();
            cancellation.Cancel();
            cancellation.Dispose();
        }
        base.Dispose(disposing);
    }

    private ImageList CreateImageList()
    {
        ImageList list = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(thumbnailSize, thumbnailSize) };
        // Index 0 is the placeholder every item starts with.
        list.Images.Add(placeholder != null ? IconRenderer.CreateThumbnail(placeholder, thumbnailSize) : new Bitmap(thumbnailSize, thumbnailSize));
        return list;
    }

    /// <summary>
    /// Works for at most 30 ms per tick so the window stays responsive; the timer stops once every
    /// item has been tried.
    /// </summary>
    private void LoadPendingThumbnails()
    {
        Stopwatch stopwatch = Stopwatch.StartNew();
        while (pendingItems.Count > 0 && stopwatch.ElapsedMilliseconds < 30)
        {
            ListViewItem item = pendingItems[0];
            pendingItems.RemoveAt(0);
            ResourceEntry5 entry = (ResourceEntry5)item.Tag;
            if (entry.IsMarked() || entry.GetData() == null)
            {
                continue;
            }
            Bitmap image;
            if (IconRenderer.CanRender(entry))
            {
                IconRenderer.TryGetThumbnail(IconRenderer.GetBlob(entry), thumbnailSize, out image);
            }
            else
            {
                string text;
                Bitmap rendered;
                DialogBitmapCache.EnsureRendered(entry, thumbnailSize);
                DialogBitmapCache.TryGetRendered(entry, thumbnailSize, out text, out rendered);
                image = rendered == null ? null : IconRenderer.CreateThumbnail(rendered, thumbnailSize);
            }
            if (image != null)
            {
                LargeImageList.Images.Add(image);
                item.ImageIndex = LargeImageList.Images.Count - 1;
            }
        }
        if (pendingItems.Count == 0)
        {
            loadTimer.Stop();
        }
    }
}
