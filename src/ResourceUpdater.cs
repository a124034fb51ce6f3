/*
 * Queues resource changes and then writes them into an executable file. Non-empty data adds or
 * replaces an entry, while null or empty data deletes one. UpdateFile can make a backup copy first
 * and then applies the queue through the Win32 update-resource calls. If those calls fail with
 * error 50 (not supported) on an image the rewriter accepts, it rebuilds the resource list and
 * patches the file directly. The queue is not cleared after an update, so ClearPending must be
 * called before starting an unrelated batch.
 */
using System;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public sealed class ResourceUpdater
{
    /// <summary>
    /// Kept in insertion order. Entries are applied in sequence, so a later entry for the same
    /// type, name and language wins.
    /// </summary>
    private readonly List<ResourceUpdater.PendingEntry> pending = new List<ResourceUpdater.PendingEntry>();
    private bool backupEnabled = true;
    /// <summary>
    /// Set only when the fallback rewrite was used, and reset to false at the start of each
    /// UpdateFile.
    /// </summary>
    private bool modified;

    public int PendingCount()
    {
        return this.pending.Count;
    }

    public bool IsBackupEnabled()
    {
        return this.backupEnabled;
    }

    public void SetBackupEnabled(bool x)
    {
        this.backupEnabled = x;
    }

    public void AddResource(ResourceId type, ResourceId name, ushort language, byte[] data)
    {
        if (data == null)
        {
            // Null is rejected here because null data is reserved for deletions queued by the
            // three-argument overload.
            throw new ArgumentNullException(StringTable.Get(2071048519));
        }

        this.pending.Add(new ResourceUpdater.PendingEntry
        {
            resourceType = type,
            resourceName = name,
            languageId = language,
            data = data
        });
    }

    public void AddResource(ResourceEntry2 x)
    {
        this.AddResource(x.GetResourceType(), x.GetResourceName(), x.GetLanguage(), x.GetBytes());
    }

    /// <summary>
    /// Queues a deletion of the matching resource.
    /// </summary>
    public void AddResource(ResourceId type, ResourceId name, ushort language)
    {
        this.pending.Add(new ResourceUpdater.PendingEntry
        {
            resourceType = type,
            resourceName = name,
            languageId = language,
            data = null
        });
    }

    public void ClearPending()
    {
        this.pending.Clear();
    }

    /// <summary>
    /// Returns the backup path, or null when backups are off or a backup file already exists. An
    /// existing backup is never overwritten.
    /// </summary>
    public string UpdateFile(string x)
    {
        string text = null;
        if (this.IsBackupEnabled())
        {
            text = x + StringTable.Get(2071048522);
            if (File.Exists(text))
            {
                text = null;
            }
            else
            {
                File.Copy(x, text);
            }
        }

        this.SetModified(false);
        try
        {
            this.ApplyUpdates(x);
        }
        catch (Win32Exception ex) when (ex.NativeErrorCode == 50 && PeImageRewriter.IsSupportedImage(x))
        {
            this.RewriteImage(x);
            this.SetModified(true);
        }

        return text;
    }

    public bool IsModified()
    {
        return this.modified;
    }

    private void SetModified(bool x)
    {
        this.modified = x;
    }

    private void RewriteImage(string x)
    {
        ModuleLoader2 image = ModuleLoader2.Load(x, LoadFlags.None, 0);
        // Only images whose kind is 0 are rewritten; any other kind throws NotSupportedException.
        if ((int)image.GetKind() != 0)
        {
            throw new NotSupportedException(StringTable.Get(2071048573));
        }

        List<RecordBlock> list = image.GetEntries().ToList<RecordBlock>();
        foreach (ResourceUpdater.PendingEntry entry in this.pending)
        {
            // Matches on type, name and language together. FindIndex returns the first match, or
            // −1 when there is none.
            int num = list.FindIndex((RecordBlock m) => entry.resourceType == m.GetTypeId() && entry.resourceName == m.GetName() && entry.languageId == m.GetLanguage());
            // A deletion with no matching entry does nothing.
            if (entry.data == null || entry.data.Length == 0)
            {
                if (num >= 0)
                {
                    list.RemoveAt(num);
                }
            }
            else if (num >= 0)
            {
                list[num] = new RecordBlock(entry.resourceType, entry.resourceName, entry.languageId, entry.data);
            }
            else
            {
                list.Add(new RecordBlock(entry.resourceType, entry.resourceName, entry.languageId, entry.data));
            }
        }

        PeImageRewriter.PatchFile(x, list);
    }

    private void ApplyUpdates(string x)
    {
        IntPtr intPtr = Win32Resources.BeginUpdateResource(x, false);
        if (intPtr == IntPtr.Zero)
        {
            throw CreateWin32Exception(StringTable.Get(2071048885), x);
        }

        try
        {
            foreach (ResourceUpdater.PendingEntry entry in this.pending)
            {
                byte[] array = entry.data;
                // An empty array is passed as null, which tells UpdateResource to delete the
                // entry.
                if (array != null && array.Length == 0)
                {
                    array = null;
                }

                // Failures are ignored for entries queued with null data. An entry queued with an
                // empty array still throws on failure, because its stored data is not null.
                if (!Win32Resources.UpdateResource(intPtr, entry.resourceType.GetHandle(), entry.resourceName.GetHandle(), entry.languageId, array, (uint)((array != null) ? array.Length : 0)) && entry.data != null)
                {
                    throw CreateWin32Exception(StringTable.Get(2071048879), string.Format(StringTable.Get(2071042988), entry.resourceType.GetDisplayName(), entry.resourceName, entry.languageId));
                }
            }
        }
        catch
        {
            // Passing true discards every change made since BeginUpdateResource, so a failure
            // leaves the file unchanged.
            Win32Resources.EndUpdateResource(intPtr, true);
            throw;
        }

        if (!Win32Resources.EndUpdateResource(intPtr, false))
        {
            throw CreateWin32Exception(StringTable.Get(2071048900), x);
        }
    }

    private static Win32Exception CreateWin32Exception(string x, string y)
    {
        // The error code is read first, before any other call can overwrite it. The message
        // combines both texts with the system description of that code.
        int num = Marshal.GetLastWin32Error();
        return new Win32Exception(num, string.Format(StringTable.Get(2071048956), x, y, new Win32Exception(num).Message));
    }

    public void UpdateFileSafely(string x, string y)
    {
        // The temporary file is named after the target path plus a unique GUID, so concurrent runs
        // do not collide.
        string text = y + StringTable.Get(2071037540) + Guid.NewGuid().ToString(StringTable.Get(2071048722)) + StringTable.Get(2071048730);
        File.Copy(x, text, true);
        bool flag = this.IsBackupEnabled();
        // Backups are turned off so the temporary copy gets none; the caller's setting is restored
        // in finally.
        this.SetBackupEnabled(false);
        try
        {
            this.UpdateFile(text);
            FileHelper.ReplaceFile(text, y);
        }
        finally
        {
            this.SetBackupEnabled(flag);
            // Deleting the temporary copy covers a failure before or during the replace.
            if (File.Exists(text))
            {
                File.Delete(text);
            }
        }
    }

    private sealed class PendingEntry
    {
        public ResourceId resourceType;
        public ResourceId resourceName;
        public ushort languageId;
        public byte[] data;
    }
}
