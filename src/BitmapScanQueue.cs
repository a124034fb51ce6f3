/*
 * Asks the icon renderer or the dialog bitmap cache to produce images in the background, one entry
 * and size pair at a time. Enqueue turns each usable entry and each positive, distinct size into a
 * work item, registers its key in the pending map and starts the worker. The queue, the pending
 * map and the running flag are static and shared by all callers. A single worker task drains the
 * queue, and when it stops it restarts itself if items are still waiting. RenderItem only reports
 * success or failure, and the worker loop ignores that result.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Drawing;

public static class BitmapScanQueue
{
    /// <summary>
    /// Holds 1 while a worker task is running and 0 otherwise; it changes only through Interlocked,
    /// so two callers cannot both start a worker.
    /// </summary>
    private static int workerRunning;

    private static readonly ConcurrentQueue<WorkItem> queue = new ConcurrentQueue<WorkItem>();

    /// <summary>
    /// Maps each entry-and-size key to the token of the request that queued it; a key present here
    /// stops the same pair from being queued again.
    /// </summary>
    private static readonly ConcurrentDictionary<ScanKey, CancellationToken> pending = new ConcurrentDictionary<ScanKey, CancellationToken>();

    private static int GetWorkerCount()
    {
        return Math.Max(1, Math.Min(4, Resource_Cracker.Services.AppSettings.Current.ThreadCount));
    }

    public static void Enqueue(IEnumerable<ResourceEntry5> entries, IEnumerable<int> requestedSizes, CancellationToken token)
    {
        if (entries == null || requestedSizes == null)
        {
            return;
        }

        // Non-positive and repeated sizes are dropped. For example, sizes {32, 0, 32, 16} become
        // {32, 16}, so each entry gets two work items. With no sizes left, the method returns
        // without starting a worker.
        int[] sizes = requestedSizes.Where(s => s > 0).Distinct().ToArray();
        if (sizes.Length == 0)
        {
            return;
        }

        bool flag = false;
        foreach (ResourceEntry5 item in entries)
        {
            // Marked entries and entries without data are skipped; the key reads the data too, so
            // it must be non-null here.
            if (item != null && !item.IsMarked() && item.GetData() != null)
            {
                foreach (int num in sizes)
                {
                    ScanKey key = new ScanKey(item, num);
                    // TryAdd skips pairs already pending, unless the pending request was cancelled: a
                    // new request takes its key over. Keys are removed only when a cancelled item is
                    // dropped, so each pair is queued at most once unless it was cancelled.
                    CancellationToken queued;
                    if (pending.TryAdd(key, token) || (pending.TryGetValue(key, out queued) && queued.IsCancellationRequested && pending.TryUpdate(key, token, queued)))
                    {
                        queue.Enqueue(new WorkItem
                        {
                            Item = item,
                            Index = num,
                            Token = token,
                            Key = key
                        });
                        flag = true;
                    }
                }
            }
        }

        // The worker starts only if at least one item was actually queued.
        if (flag)
        {
            StartWorker();
        }
    }

    private static void StartWorker()
    {
        // Only the caller that flips the flag from 0 to 1 starts a task; the others return, since
        // the running worker will reach their items.
        if (Interlocked.CompareExchange(ref workerRunning, 1, 0) != 0)
        {
            return;
        }

        Task.Run(delegate
        {
            try
            {
                while (queue.TryDequeue(out WorkItem result))
                {
                    // A cancelled item ends this loop; items still queued are picked up by the
                    // worker that the finally block restarts.
                    if (result.Token.IsCancellationRequested)
                    {
                        // The key goes only if no newer request has taken it over.
                        ((ICollection<KeyValuePair<ScanKey, CancellationToken>>)pending).Remove(new KeyValuePair<ScanKey, CancellationToken>(result.Key, result.Token));
                        break;
                    }

                    // A failing item is swallowed, so the rest of the queue is still processed.
                    try
                    {
                        RenderItem(result.Item, result.Index);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            finally
            {
                // The flag is cleared before the queue is checked. An Enqueue that ran while the
                // flag was still 1 returned without starting a worker, so its items would
                // otherwise sit unprocessed.
                Interlocked.Exchange(ref workerRunning, 0);
                if (!queue.IsEmpty)
                {
                    StartWorker();
                }
            }
        });
    }

    private static bool RenderItem(ResourceEntry5 entry, int size)
    {
        try
        {
            // Entries the icon renderer accepts become a thumbnail from their blob at the
            // requested size; all others go to the dialog bitmap cache. Any exception counts as
            // failure.
            if (IconRenderer.CanRender(entry))
            {
                if (IconRenderer.TryGetThumbnail(IconRenderer.GetBlob(entry), size, out var _))
                {
                    return true;
                }

                return false;
            }

            string iconName;
            Bitmap image;
            return DialogBitmapCache.TryGetRendered(entry, size, out iconName, out image);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Index carries the requested size, and Key is the same key stored in pending, so the
    /// cancelled path can remove exactly that entry.
    /// </summary>
    private sealed class WorkItem
    {
        public ResourceEntry5 Item;

        public int Index;

        public CancellationToken Token;

        public ScanKey Key;
    }

    /// <summary>
    /// Identifies a request by the entry object, the data array it held when the key was made, and
    /// the size; both objects are compared by reference, so an entry whose data array is replaced
    /// gets a new key.
    /// </summary>
    private sealed class ScanKey : IEquatable<ScanKey>
    {
        private readonly ResourceEntry5 entry;

        private readonly byte[] data;

        private readonly int size;

        private readonly int hash;

        public ScanKey(ResourceEntry5 entry, int size)
        {
            this.entry = entry;
            data = entry.GetData();
            this.size = size;
            // The hash is computed once from identity hashes; for example, identity hashes 10 and
            // 3 with size 32 give 10*31 + 3*17 + 32 = 393.
            hash = System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(entry) * 31 + System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(data) * 17 + size;
        }

        public bool Equals(ScanKey other)
        {
            if (other != null && other.size == size && (object)other.entry == entry)
            {
                return other.data == data;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ScanKey);
        }

        public override int GetHashCode()
        {
            return hash;
        }
    }
}
