/*
 * Renders resource previews on one background worker so their results land in shared caches, and
 * coordinates requests through four slots guarded by syncRoot. Enqueue files ordinary requests.
 * WriteAsync files a priority request and returns a task that finishes when that entry's render
 * completes. ProcessQueue takes pending before deferred and marks the item current while
 * rendering, then finishing while its completion is signaled. A request matches an existing slot
 * only when both the entry and its data array are the same references, so changed data counts as a
 * new request.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Prepara en segundo plano las vistas previas de los recursos.
/// </summary>
public static partial class HoverPreview
{
    /// <summary>
    /// Item the worker is rendering right now; set and cleared only by ProcessQueue under syncRoot.
    /// </summary>
    private static HoverPreview.QueueItem current;
    /// <summary>
    /// Next item to render. A priority item here is not displaced by Enqueue or CancelPending.
    /// </summary>
    private static HoverPreview.QueueItem pending;
    /// <summary>
    /// Holds one ordinary request that arrived while pending was a priority item; a later one
    /// overwrites it.
    /// </summary>
    private static HoverPreview.QueueItem deferred;
    /// <summary>
    /// Item just rendered whose completion is being signaled outside the lock; it still counts as
    /// tracked so duplicates are not queued.
    /// </summary>
    private static HoverPreview.QueueItem finishing;
    /// <summary>
    /// 1 while a worker task runs. It is set by CompareExchange in StartWorker and reset to 0 by
    /// ProcessQueue under syncRoot.
    /// </summary>
    private static int workerActive;
    private static readonly object syncRoot = new object();

    /// <summary>
    /// Pone en cola la vista previa del recurso indicado.
    /// </summary>
    public static void Enqueue(ResourceEntry5 entry)
    {
        if (!CanPreview(entry))
        {
            return;
        }

        byte[] data = entry.GetData();
        lock (syncRoot)
        {
            if (IsTracked(entry, data))
            {
                return;
            }

            HoverPreview.QueueItem item = new HoverPreview.QueueItem { Request = entry, Data = data };
            if (pending == null || !pending.IsPriority)
            {
                pending = item;
            }
            else
            {
                deferred = item;
            }

            // StartWorker is called while holding syncRoot, and the worker resets workerActive
            // under the same lock only after finding both slots empty. So either the running
            // worker sees this item, or the flag is already 0 and a new worker starts.
            StartWorker();
        }
    }

    /// <summary>
    /// Descarta las vistas previas pendientes que no son prioritarias.
    /// </summary>
    public static void CancelPending()
    {
        lock (syncRoot)
        {
            // A priority pending item survives so that tasks returned by WriteAsync still
            // complete; only ordinary work is dropped.
            if (pending != null && !pending.IsPriority)
            {
                pending = null;
            }

            deferred = null;
        }
    }

    /// <summary>
    /// Solicita con prioridad la vista previa del recurso y devuelve una tarea que finaliza al completarse.
    /// </summary>
    public static Task WriteAsync(ResourceEntry5 entry)
    {
        if (!CanPreview(entry))
        {
            return Task.CompletedTask;
        }

        byte[] data = entry.GetData();
        lock (syncRoot)
        {
            // An existing request for the same entry and data is reused. A pending match is
            // promoted to priority so Enqueue cannot displace it.
            if (current != null && current.Matches(entry, data))
            {
                return current.Completion.Task;
            }

            if (pending != null && pending.Matches(entry, data))
            {
                pending.IsPriority = true;
                return pending.Completion.Task;
            }

            if (finishing != null && finishing.Matches(entry, data))
            {
                return finishing.Completion.Task;
            }

            if (pending != null)
            {
                // The displaced pending item is completed with true before being dropped, so
                // anyone awaiting it does not wait forever.
                pending.Completion.TrySetResult(true);
                pending = null;
            }

            HoverPreview.QueueItem item = new HoverPreview.QueueItem { Request = entry, Data = data, IsPriority = true };
            pending = item;
            StartWorker();
            return item.Completion.Task;
        }
    }

    private static bool CanPreview(ResourceEntry5 entry)
    {
        return entry != null && !entry.IsMarked() && entry.GetData() != null;
    }

    private static bool IsTracked(ResourceEntry5 entry, byte[] data)
    {
        if (current == null || !current.Matches(entry, data))
        {
            if (pending == null || !pending.Matches(entry, data))
            {
                if (deferred == null || !deferred.Matches(entry, data))
                {
                    return finishing != null && finishing.Matches(entry, data);
                }
            }
        }

        return true;
    }

    private static void StartWorker()
    {
        // Only the caller that flips the flag from 0 to 1 starts a task, so at most one
        // ProcessQueue loop runs.
        if (Interlocked.CompareExchange(ref workerActive, 1, 0) != 0)
        {
            return;
        }

        Task.Run(new Action(ProcessQueue));
    }

    private static void ProcessQueue()
    {
        while (true)
        {
            HoverPreview.QueueItem item;
            lock (syncRoot)
            {
                // Pending requests go first; the deferred one runs once pending is empty.
                item = pending ?? deferred;
                if (item == null)
                {
                    workerActive = 0;
                    return;
                }

                if (item == pending)
                {
                    pending = null;
                }
                else
                {
                    deferred = null;
                }

                current = item;
            }

            Exception error = null;
            try
            {
                // Rendering runs outside the lock so new requests can be queued meanwhile. An
                // exception is handed to the item's task instead of ending the worker.
                RenderPreview(item.Request, item.Data);
            }
            catch (Exception ex)
            {
                error = ex;
            }

            lock (syncRoot)
            {
                current = null;
                finishing = item;
            }

            if (error != null)
            {
                item.Completion.TrySetException(error);
            }
            else
            {
                item.Completion.TrySetResult(true);
            }

            lock (syncRoot)
            {
                finishing = null;
            }
        }
    }

    private static void RenderPreview(ResourceEntry5 entry, byte[] data)
    {
        // The data reference is compared again after each slow step. If the entry's data was
        // replaced meanwhile, the work is abandoned because its result would describe stale
        // content.
        if (entry.GetData() != data)
        {
            return;
        }

        entry.TryGetResource();
        if (entry.GetData() != data)
        {
            return;
        }

        string type, description;
        string info = ResourceInfoCache.GetInfo(entry, out type, out description);
        if (entry.GetData() != data)
        {
            return;
        }

        if (ResourceImageHelper.CanRender(entry))
        {
            // Results from the caches are not used here; each call is made only so the cache holds
            // the result when the preview is shown.
            BitmapCache.RenderAndCache(entry, IconRenderer.GetBlob(entry));
            return;
        }

        ResourceKind kind = MediaSniffer.DetectFormat(data);
        if (kind == ResourceKind.AnimatedCursor)
        {
            CursorDecoder.CacheFrames(data);
            return;
        }

        if (info == null && !MediaSniffer.IsKnownFormat(kind) && kind != ResourceKind.Text)
        {
            ResourceInfoCache.GetText(data, 4, 5000);
        }
    }

    private sealed partial class QueueItem
    {
        public ResourceEntry5 Request;
        public byte[] Data;
        public bool IsPriority;
        public readonly TaskCompletionSource<bool> Completion = new TaskCompletionSource<bool>();

        public bool Matches(ResourceEntry5 entry, byte[] data)
        {
            // Uses reference equality on both fields, so equal content in a different array does
            // not match.
            return Request == entry && Data == data;
        }
    }
}
