/*
 * Keeps the editable resource entries of one loaded module, text script or other file source, and
 * saves them in the format they came from or to a new path. OpenDocument, OpenFromTextFile and
 * CreateEmpty build the entry list. AddEntry and the entries themselves change it, calling
 * RecordChange and OnEntryChanged so that the undo and redo stacks and the lazily built lookup
 * indexes stay current. BeginBatch and EndBatch gather changes into one undo group. Save and
 * SaveAs pick a writer by source and target, and each branch that writes ends in CommitChanges,
 * which drops marked entries, prunes history and raises Saved.
 */
using Resource_Cracker.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

public sealed partial class ResourceDocument
{
    /// <summary>
    /// Non-null only between the outermost BeginBatch and its EndBatch. While it is set,
    /// RecordChange appends to it instead of pushing a one-entry group.
    /// </summary>
    private List<ResourceEntry5> _pendingUndoGroup;
    /// <summary>
    /// Nesting depth of BeginBatch calls. Only the step from 0 to 1 creates the pending group, and
    /// only the return to 0 flushes it.
    /// </summary>
    private int _undoCollectionDepth;
    private string _fileName;
    private LoadFlags _source;
    private bool _isNew;
    private bool _isLocked;
    private bool _allowsBinaryEdit;
    /// <summary>
    /// Message reported by EnsureEmbeddedEditable when changed embedded entries cannot be written.
    /// When it is null, that method falls back to a default string.
    /// </summary>
    private string _blockReason;
    private EventHandler<ResourceEntry5> _entryUpdated;
    private EventHandler<ResourceEntry5> _entryAdded;
    private EventHandler _saved;
    /// <summary>
    /// Set to true only while CommitChanges refreshes the entries, and returned by IsNotifying.
    /// </summary>
    private bool _notificationSuppressed;
    /// <summary>
    /// Lazy lookup by type, name and language. Null means stale, and EnsureIndex rebuilds it on the
    /// next FindEntry.
    /// </summary>
    private Dictionary<ResourceDocument.ResourceKey, ResourceEntry5> _entriesByKey;
    /// <summary>
    /// The same lazy lookup without language. It holds the first entry in list order for each type
    /// and name pair.
    /// </summary>
    private Dictionary<ResourceDocument.ResourceNameKey, ResourceEntry5> _entriesByName;
    private List<ResourceEntry5> _entries = new List<ResourceEntry5>();
    /// <summary>
    /// Guards _entries and the two indexes in the methods that lock it. The undo and redo stacks
    /// are changed without it.
    /// </summary>
    private readonly object _syncLock = new object();
    /// <summary>
    /// Each element is one undo group, and the last element is the top. A group can hold the same
    /// entry more than once when a batch records it repeatedly.
    /// </summary>
    private List<List<ResourceEntry5>> undoStack = new List<List<ResourceEntry5>>();
    private List<List<ResourceEntry5>> redoStack = new List<List<ResourceEntry5>>();
    /// <summary>
    /// When false, CreateBackup makes no copy, and Save's direct updater path turns the updater's
    /// own backup off.
    /// </summary>
    private bool _trackingEnabled = true;

    private ResourceDocument(string fileName, LoadFlags source)
    {
        SetFilePath(fileName);
        SetSource(source);
    }

    public string GetFilePath()
    {
        return _fileName;
    }

    private void SetFilePath(string value)
    {
        _fileName = value;
    }

    public LoadFlags GetSource()
    {
        return _source;
    }

    private void SetSource(LoadFlags value)
    {
        _source = value;
    }

    public bool IsNew()
    {
        return _isNew;
    }

    private void SetIsNew(bool value)
    {
        _isNew = value;
    }

    /// <summary>
    /// Hands out the backing list itself as a read-only view. Callers therefore see entries added
    /// or removed later, including marked ones.
    /// </summary>
    public IReadOnlyList<ResourceEntry5> GetEntries()
    {
        return _entries;
    }

    /// <summary>
    /// Entries that are not marked. The filter is lazy and runs again at each enumeration.
    /// </summary>
    public IEnumerable<ResourceEntry5> GetLiveEntries()
    {
        return System.Linq.Enumerable.Where(_entries, DelegateCache.LiveEntryFilter ?? (DelegateCache.LiveEntryFilter = new Func<ResourceEntry5, bool>(DelegateCache.Shared.IsLive)));
    }

    public bool HasEntries()
    {
        // True when any entry, marked or not, reports IsChanged. Save uses this to skip writing
        // when nothing changed.
        return System.Linq.Enumerable.Any(_entries, DelegateCache.HasEntryPredicate ?? (DelegateCache.HasEntryPredicate = new Func<ResourceEntry5, bool>(DelegateCache.Shared.HasChanges)));
    }

    public bool IsFileBacked()
    {
        // CreateEmpty uses ScriptFile, so an empty document counts as file-backed even before it
        // has a path.
        return GetSource() == LoadFlags.Executable || GetSource() == LoadFlags.ResFile || GetSource() == LoadFlags.ScriptFile || GetSource() == LoadFlags.CompressedFile || GetSource() == LoadFlags.NeExecutable;
    }

    public bool IsLocked()
    {
        return _isLocked;
    }

    private void SetIsLocked(bool value)
    {
        _isLocked = value;
    }

    public bool AllowsBinaryEdit()
    {
        return _allowsBinaryEdit;
    }

    private void SetAllowsBinaryEdit(bool value)
    {
        _allowsBinaryEdit = value;
    }

    public string GetBlockReason()
    {
        return _blockReason;
    }

    private void SetBlockReason(string value)
    {
        _blockReason = value;
    }

    public bool HasUndoGroups()
    {
        // True only when some group still has an entry that can be undone, which matches the
        // groups PopUndoGroup would not skip.
        return System.Linq.Enumerable.Any(undoStack, DelegateCache.LiveGroupFilter ?? (DelegateCache.LiveGroupFilter = new Func<List<ResourceEntry5>, bool>(DelegateCache.Shared.IsLive)));
    }

    public bool HasRedoGroups()
    {
        // Mirrors HasUndoGroups for redo: a group counts when any of its entries can be redone.
        return System.Linq.Enumerable.Any(redoStack, DelegateCache.NonEmptyGroupCheck ?? (DelegateCache.NonEmptyGroupCheck = new Func<List<ResourceEntry5>, bool>(DelegateCache.Shared.HasChanges)));
    }

    public bool IsTrackingEnabled()
    {
        return _trackingEnabled;
    }

    public void SetTrackingEnabled(bool value)
    {
        _trackingEnabled = value;
    }

    public void AddEntryUpdated(EventHandler<ResourceEntry5> handler)
    {
        // Lock-free add. The code reads the current delegate, combines it with the handler, and
        // swaps it in only if no other thread replaced it meanwhile. Otherwise it retries with the
        // value CompareExchange returned. Every Add and Remove method below uses this same
        // pattern.
        EventHandler<ResourceEntry5> eventHandler = _entryUpdated;
        EventHandler<ResourceEntry5> comparand;
        do
        {
            comparand = eventHandler;
            EventHandler<ResourceEntry5> value = (EventHandler<ResourceEntry5>)Delegate.Combine(comparand, handler);
            eventHandler = Interlocked.CompareExchange(ref _entryUpdated, value, comparand);
        }
        while (eventHandler != comparand);
    }

    public void RemoveEntryUpdated(EventHandler<ResourceEntry5> handler)
    {
        EventHandler<ResourceEntry5> eventHandler = _entryUpdated;
        EventHandler<ResourceEntry5> comparand;
        do
        {
            comparand = eventHandler;
            // Delegate.Remove returns the list unchanged when the handler was never added, so the
            // loop still ends after one pass.
            EventHandler<ResourceEntry5> value = (EventHandler<ResourceEntry5>)Delegate.Remove(comparand, handler);
            eventHandler = Interlocked.CompareExchange(ref _entryUpdated, value, comparand);
        }
        while (eventHandler != comparand);
    }

    public void AddEntryAdded(EventHandler<ResourceEntry5> handler)
    {
        EventHandler<ResourceEntry5> eventHandler = _entryAdded;
        EventHandler<ResourceEntry5> comparand;
        do
        {
            comparand = eventHandler;
            EventHandler<ResourceEntry5> value = (EventHandler<ResourceEntry5>)Delegate.Combine(comparand, handler);
            eventHandler = Interlocked.CompareExchange(ref _entryAdded, value, comparand);
        }
        while (eventHandler != comparand);
    }

    public void RemoveEntryAdded(EventHandler<ResourceEntry5> handler)
    {
        EventHandler<ResourceEntry5> eventHandler = _entryAdded;
        EventHandler<ResourceEntry5> comparand;
        do
        {
            comparand = eventHandler;
            EventHandler<ResourceEntry5> value = (EventHandler<ResourceEntry5>)Delegate.Remove(comparand, handler);
            eventHandler = Interlocked.CompareExchange(ref _entryAdded, value, comparand);
        }
        while (eventHandler != comparand);
    }

    public void AddSaved(EventHandler handler)
    {
        EventHandler eventHandler = _saved;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler value = (EventHandler)Delegate.Combine(comparand, handler);
            eventHandler = Interlocked.CompareExchange(ref _saved, value, comparand);
        }
        while (eventHandler != comparand);
    }

    public void RemoveSaved(EventHandler handler)
    {
        EventHandler eventHandler = _saved;
        EventHandler comparand;
        do
        {
            comparand = eventHandler;
            EventHandler value = (EventHandler)Delegate.Remove(comparand, handler);
            eventHandler = Interlocked.CompareExchange(ref _saved, value, comparand);
        }
        while (eventHandler != comparand);
    }

    public bool IsNotifying()
    {
        // True only during CommitChanges' refresh pass.
        return _notificationSuppressed;
    }

    private void SetNotifying(bool value)
    {
        _notificationSuppressed = value;
    }

    public static ResourceDocument OpenDocument(string fileName, LoadFlags flags)
    {
        ModuleLoader2 loader = ModuleLoader2.Load(fileName, flags, AppSettings.Current.ThreadCount);
        // The document's source is the kind the loader detected, not the flags passed in. Save
        // later chooses its writer by this detected kind.
        ResourceDocument document = new ResourceDocument(fileName, loader.GetKind());
        bool hasPrimary = false;
        bool hasSecondary = false;
        foreach (RecordBlock record in loader.GetEntries())
        {
            document._entries.Add(new ResourceEntry5(document, record.GetTypeId(), record.GetName(), record.GetLanguage(), record.GetPayload(), false, false, record.GetMemoryFlags(), record.GetDataVersion(), record.GetVersion(), record.GetCharacteristics(), record.GetCategory(), record.GetNeFlags(), record.GetNeHandle(), record.GetNeUsage(), record.GetFileOffset()));
            // Category None and Secondary records are tallied separately, and IsNew becomes true
            // only when both kinds appear. For example, one None and one Secondary record give
            // true, while two None records give false.
            if (record.GetCategory() == ItemFlags.None)
            {
                hasPrimary = true;
            }
            if (record.GetCategory() == ItemFlags.Secondary)
            {
                hasSecondary = true;
            }
        }
        document.SetIsNew(hasSecondary & hasPrimary);

        // Embedded resources are read only from managed assemblies. Other files get an empty set,
        // whose lock and edit flags then decide IsLocked and AllowsBinaryEdit.
        EmbeddedResourceSet embedded = PeResourceHelper.IsManagedAssembly(fileName) ? PeResourceHelper.ReadEmbeddedResources(fileName) : new EmbeddedResourceSet();
        document.SetIsLocked(embedded.IsLocked());
        // Binary editing of embedded resources is allowed only for documents opened with the
        // Executable flag, even when the embedded set would permit it.
        document.SetAllowsBinaryEdit(flags == LoadFlags.Executable && embedded.AllowsBinaryEdit());
        if (embedded.HasResources() && embedded.GetResources().Count > 0)
        {
            document.SetBlockReason(embedded.GetBlockReason());
            // When the embedded set gives no reason, a document not opened as Executable gets a
            // string from StringTable. EnsureEmbeddedEditable then reports that string instead of
            // its own default.
            if (document.GetBlockReason() == null && flags != LoadFlags.Executable)
            {
                document.SetBlockReason(StringTable.GetString(2071005020));
            }
            foreach (ResourceEntry4 resource in embedded.GetResources())
            {
                // Embedded resources become entries under the PeResourceHelper.ExpectedKey type,
                // with language 0 and file offset -1. AddEntry refuses that type, so such entries
                // come only from here.
                document._entries.Add(new ResourceEntry5(document, PeResourceHelper.ExpectedKey, new ResourceId(resource.Name()), 0, resource.Data(), false, true, 0, 0u, 0u, 0u, ItemFlags.None, 0, 0, 0, -1));
            }
        }
        return document;
    }

    public static ResourceDocument CreateEmpty()
    {
        return new ResourceDocument(null, LoadFlags.ScriptFile);
    }

    public static ResourceDocument OpenFromTextFile(string path)
    {
        // With the full path, ListResources receives an absolute directory regardless of the
        // current working directory.
        string fullPath = Path.GetFullPath(path);
        try
        {
            List<ResourceTextWriter.ResourceRecord> records = ResourceTextWriter.ListResources(File.ReadAllText(fullPath), Path.GetDirectoryName(fullPath));
            ResourceDocument document = new ResourceDocument(fullPath, LoadFlags.ScriptFile);
            foreach (ResourceTextWriter.ResourceRecord record in records)
            {
                // A record without data becomes an empty byte array, so entries read from text
                // never carry null data.
                document._entries.Add(new ResourceEntry5(document, record.GetResourceType(), record.GetResourceName(), record.GetLanguageId(), record.GetData() ?? new byte[0], false, false, 0, 0u, 0u, 0u, ItemFlags.None, 0, 0, 0, -1));
            }
            return document;
        }
        catch (FormatException ex)
        {
            // Parse errors are rethrown as CompositeException with the same message, carrying the
            // FormatException. Other exceptions, such as file errors, pass through unchanged.
            throw new CompositeException(ex.Message, ex, null);
        }
    }

    public ResourceEntry5 FindEntry(ResourceId type, ResourceId name, ushort? languageId)
    {
        // A null type or name returns null before any locking or index building.
        if (type == null || name == null)
        {
            return null;
        }
        lock (_syncLock)
        {
            EnsureIndex();
            ResourceEntry5 entry;
            // Without a language, the name index returns the first matching entry in list order,
            // whatever its language. With a language, only the exact triple matches.
            if (!languageId.HasValue)
            {
                _entriesByName.TryGetValue(new ResourceNameKey(type, name), out entry);
            }
            else
            {
                _entriesByKey.TryGetValue(new ResourceKey(type, name, languageId.Value), out entry);
            }
            return entry;
        }
    }

    /// <summary>
    /// Builds both indexes in one pass over _entries, skipping marked entries and entries that lack
    /// a type or name. On duplicates the earlier entry wins. For example, two unmarked entries with
    /// type 3, name 1 and language 1033 leave only the first reachable by FindEntry. FindEntry
    /// calls this under _syncLock.
    /// </summary>
    private void EnsureIndex()
    {
        if (_entriesByKey != null)
        {
            return;
        }
        _entriesByKey = new Dictionary<ResourceKey, ResourceEntry5>();
        _entriesByName = new Dictionary<ResourceNameKey, ResourceEntry5>();
        foreach (ResourceEntry5 entry in _entries)
        {
            if (!entry.IsMarked() && entry.GetTypeId() != null && entry.GetResourceName() != null)
            {
                ResourceKey key = new ResourceKey(entry.GetTypeId(), entry.GetResourceName(), entry.GetLanguage());
                if (!_entriesByKey.ContainsKey(key))
                {
                    _entriesByKey.Add(key, entry);
                }
                ResourceNameKey nameKey = new ResourceNameKey(entry.GetTypeId(), entry.GetResourceName());
                if (!_entriesByName.ContainsKey(nameKey))
                {
                    _entriesByName.Add(nameKey, entry);
                }
            }
        }
    }

    private void InvalidateIndex()
    {
        // Dropping both dictionaries is enough, because the next FindEntry rebuilds them from
        // _entries.
        _entriesByKey = null;
        _entriesByName = null;
    }

    public void FillInfoCacheAsync()
    {
        InfoCacheFillRequest request = new InfoCacheFillRequest();
        lock (_syncLock)
        {
            // The entries are copied under the lock so the background fill works on a fixed list
            // while edits continue.
            request.Entries = _entries.ToList();
        }
        // The suspension stays open until InfoCacheFillRequest.Run disposes it at the end of the
        // fill.
        request.Releaser = EventSuspension.Suspend();
        // The fill uses between 1 and 2 threads: a setting of 0 gives 1, and 8 gives 2.
        request.ThreadCount = Math.Max(1, Math.Min(2, AppSettings.Current.ThreadCount));
        // The task is not awaited, so this method returns at once. The end of the fill shows only
        // through the disposal of the releaser.
        Task.Run(new Action(request.Run));
    }

    public CipherHandler GetEntryAdder()
    {
        // Wraps GetEntryData, with its exact-language-then-any-language lookup, as a CipherHandler
        // delegate bound to this document.
        return new CipherHandler(GetEntryData);
    }

    public ResourceEntry5 AddEntry(ResourceId type, ResourceId name, ushort languageId, byte[] data)
    {
        // Entries under the embedded-resource type key cannot be added here; they come only from
        // OpenDocument.
        if (PeResourceHelper.IsExpectedKey(type))
        {
            throw new InvalidOperationException(StringTable.GetString(2071005028));
        }
        // The duplicate check uses the exact language, so the same type and name under another
        // language is accepted.
        if (FindEntry(type, name, languageId) != null)
        {
            throw new InvalidOperationException(string.Format(StringTable.GetString(2071003276), ResourceNames.GetTypeName(type), name, languageId));
        }
        // NE executable sources pass 48 in this slot of the constructor, and all other sources
        // pass 0.
        ushort memoryFlags = GetSource() == LoadFlags.NeExecutable ? (ushort)48 : (ushort)0;
        ResourceEntry5 entry = new ResourceEntry5(this, type, name, languageId, data, true, false, 0, 0u, 0u, 0u, ItemFlags.None, memoryFlags, 0, 0, -1);
        lock (_syncLock)
        {
            _entries.Add(entry);
            // The index is invalidated inside the lock so that the new entry is found on the next
            // lookup.
            InvalidateIndex();
        }
        // EntryAdded handlers run outside the lock and before Unmark, so they observe the entry
        // before it is unmarked.
        _entryAdded?.Invoke(this, entry);
        entry.Unmark();
        return entry;
    }

    public void BeginBatch()
    {
        // Only the outermost BeginBatch creates a group, and nested calls just raise the count.
        // For example, Begin, Begin, End, End yields one group.
        if (_undoCollectionDepth++ == 0)
        {
            _pendingUndoGroup = new List<ResourceEntry5>();
        }
    }

    public void EndBatch()
    {
        // An unmatched EndBatch is ignored rather than driving the depth below zero.
        if (_undoCollectionDepth <= 0)
        {
            return;
        }
        _undoCollectionDepth--;
        if (_undoCollectionDepth > 0)
        {
            return;
        }
        List<ResourceEntry5> group = _pendingUndoGroup;
        _pendingUndoGroup = null;
        // An empty batch leaves both stacks untouched. A non-empty one becomes the new top and
        // discards redo history, as any new change does.
        if (group != null && group.Count > 0)
        {
            undoStack.Add(group);
            redoStack.Clear();
        }
    }

    /// <summary>
    /// Finds the next free ordinal for a type: the largest ordinal name among unmarked entries of
    /// that type plus one, clamped to 65535. Ordinals 1 and 5 give 6, and no ordinal entries give 1
    /// through DefaultIfEmpty(0). String names are ignored.
    /// </summary>
    public ushort GetNextFreeId(ResourceId type)
    {
        LanguageIdFilter filter = new LanguageIdFilter();
        filter.target = type;
        int maxId = System.Linq.Enumerable.Max(System.Linq.Enumerable.DefaultIfEmpty(System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(GetLiveEntries(), new Func<ResourceEntry5, bool>(filter.Matches)), DelegateCache.EntryIdSelector ?? (DelegateCache.EntryIdSelector = new Func<ResourceEntry5, int>(DelegateCache.Shared.SelectId))), 0));
        return (ushort)Math.Min(65535, maxId + 1);
    }

    /// <summary>
    /// Pops groups from the top, discarding any in which no entry can still be undone, and undoes
    /// the first usable one. Returns that group's first entry, or null once the stack runs empty.
    /// </summary>
    public ResourceEntry5 PopUndoGroup()
    {
        while (undoStack.Count > 0)
        {
            List<ResourceEntry5> group = undoStack[undoStack.Count - 1];
            undoStack.RemoveAt(undoStack.Count - 1);
            if (System.Linq.Enumerable.Any(group, DelegateCache.CanUndoEntry ?? (DelegateCache.CanUndoEntry = new Func<ResourceEntry5, bool>(DelegateCache.Shared.CheckCanUndo))))
            {
                ApplyUndo(group);
                return group[0];
            }
        }
        return null;
    }

    /// <summary>
    /// Mirrors PopUndoGroup: discards groups with nothing left to redo, redoes the first usable one
    /// and returns its first entry, or null.
    /// </summary>
    public ResourceEntry5 PopRedoGroup()
    {
        while (redoStack.Count > 0)
        {
            List<ResourceEntry5> group = redoStack[redoStack.Count - 1];
            redoStack.RemoveAt(redoStack.Count - 1);
            if (System.Linq.Enumerable.Any(group, DelegateCache.CanRedoEntry ?? (DelegateCache.CanRedoEntry = new Func<ResourceEntry5, bool>(DelegateCache.Shared.CheckCanRedo))))
            {
                ApplyRedo(group);
                return group[0];
            }
        }
        return null;
    }

    /// <summary>
    /// Undoes the most recent group containing the entry, even when newer groups sit above it;
    /// those groups stay in place. When the entry is in no group, it is undone alone and neither
    /// stack changes.
    /// </summary>
    public void UndoEntry(ResourceEntry5 entry)
    {
        UndoMatcher matcher = new UndoMatcher();
        matcher.entry = entry;
        if (!matcher.entry.CanUndo())
        {
            return;
        }
        int index = undoStack.FindLastIndex(new Predicate<List<ResourceEntry5>>(matcher.ContainsEntry));
        if (index < 0)
        {
            matcher.entry.Undo();
            return;
        }
        List<ResourceEntry5> group = undoStack[index];
        undoStack.RemoveAt(index);
        ApplyUndo(group);
    }

    /// <summary>
    /// Mirrors UndoEntry: the newest redo group containing the entry is redone and moves back to
    /// the undo stack. An entry in no group is redone alone.
    /// </summary>
    public void RedoEntry(ResourceEntry5 entry)
    {
        RedoMatcher matcher = new RedoMatcher();
        matcher.entry = entry;
        if (!matcher.entry.CanRedo())
        {
            return;
        }
        int index = redoStack.FindLastIndex(new Predicate<List<ResourceEntry5>>(matcher.ContainsEntry));
        if (index < 0)
        {
            matcher.entry.Redo();
            return;
        }
        List<ResourceEntry5> group = redoStack[index];
        redoStack.RemoveAt(index);
        ApplyRedo(group);
    }

    /// <summary>
    /// Undoes in reverse recording order, so later changes are reverted before earlier ones, then
    /// pushes the group for redo.
    /// </summary>
    private void ApplyUndo(List<ResourceEntry5> group)
    {
        for (int i = group.Count - 1; i >= 0; i--)
        {
            group[i].Undo();
        }
        redoStack.Add(group);
    }

    /// <summary>
    /// Replays in recording order, the opposite of ApplyUndo, and returns the group to the undo
    /// stack without clearing redo.
    /// </summary>
    private void ApplyRedo(List<ResourceEntry5> group)
    {
        foreach (ResourceEntry5 entry in group)
        {
            entry.Redo();
        }
        undoStack.Add(group);
    }

    /// <summary>
    /// Reverts every entry inside one batch, so any changes recorded through RecordChange during
    /// the reverts land in a single undo group.
    /// </summary>
    public void RunBatch()
    {
        BeginBatch();
        try
        {
            // Iterates a copy so that changes to _entries during the reverts cannot invalidate the
            // loop.
            foreach (ResourceEntry5 entry in _entries.ToList())
            {
                entry.RevertChanges();
            }
        }
        finally
        {
            // Calling EndBatch in finally keeps the depth balanced when a revert throws, so later
            // changes do not stay stuck in a pending group.
            EndBatch();
        }
    }

    /// <summary>
    /// Writes back to the current path in the source's own format. Returns the backup path, or null
    /// when no backup was made or nothing changed. Each branch calls CommitChanges only after its
    /// write returns, so a failed write leaves entries and history uncommitted.
    /// </summary>
    public string Save()
    {
        if (!IsFileBacked())
        {
            throw CreateNotFileBackedException();
        }
        if (!HasEntries())
        {
            return null;
        }
        if (GetSource() == LoadFlags.ScriptFile)
        {
            // A document from CreateEmpty has no path yet, so Save refuses it.
            if (string.IsNullOrEmpty(GetFilePath()))
            {
                throw new InvalidOperationException(StringTable.GetString(2071003304));
            }
            string scriptBackup = SaveScript(GetFilePath(), true);
            CommitChanges();
            return scriptBackup;
        }
        if (GetSource() == LoadFlags.ResFile)
        {
            string resBackup = SaveResFile(GetFilePath(), true);
            CommitChanges();
            return resBackup;
        }
        if (GetSource() == LoadFlags.CompressedFile)
        {
            string compressedBackup = SaveCompressed(GetFilePath(), true);
            CommitChanges();
            return compressedBackup;
        }
        if (GetSource() == LoadFlags.NeExecutable)
        {
            string neBackup = SaveNeExecutable(GetFilePath(), GetFilePath(), true);
            CommitChanges();
            return neBackup;
        }
        // The remaining sources are executables. Changed embedded entries are refused here unless
        // binary editing is allowed.
        EnsureEmbeddedEditable();
        if (!HasExternalEntries())
        {
            // With no changed embedded entries, the updater rewrites native resources in place and
            // keeps its own backup when tracking is on.
            ResourceUpdater updater = CreateUpdater();
            updater.SetBackupEnabled(IsTrackingEnabled());
            string updateResult = updater.UpdateFile(GetFilePath());
            CommitChanges();
            return updateResult;
        }
        // Embedded changes need two passes, so they run on a temp copy beside the file: native
        // resources first, then embedded ones, then the copy replaces the original. The backup is
        // taken before any of this.
        string backupPath = CreateBackup(GetFilePath());
        string tempPath = GetFilePath() + StringTable.GetString(2071037540) + Guid.NewGuid().ToString(StringTable.GetString(2071048722)) + StringTable.GetString(2071003376);
        File.Copy(GetFilePath(), tempPath, true);
        try
        {
            WriteNativeResources(tempPath);
            PeResourceHelper.ReplaceEmbeddedResources(tempPath, CollectEmbeddedResources());
            FileHelper.ReplaceFile(tempPath, GetFilePath());
        }
        finally
        {
            // The temp copy is deleted whether or not the replace succeeded.
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
        }
        CommitChanges();
        return backupPath;
    }

    /// <summary>
    /// Saves to targetPath, converting to script or resource-file format when the target's suffix
    /// calls for it. Afterwards it adopts the new path, and for conversions the new source kind as
    /// well. The conversion, NE and compressed branches make no backup of the original.
    /// </summary>
    public void SaveAs(string targetPath)
    {
        if (!IsFileBacked())
        {
            throw CreateNotFileBackedException();
        }
        // A case-insensitive full-path comparison sends saves to the document's own file through
        // Save. A pathless document skips this check.
        if (!string.IsNullOrEmpty(GetFilePath()) && string.Equals(Path.GetFullPath(targetPath), Path.GetFullPath(GetFilePath()), StringComparison.OrdinalIgnoreCase))
        {
            Save();
            return;
        }
        // The first StringTable suffix selects script export for any source, and the next check
        // does the same for the resource-file format.
        if (targetPath.EndsWith(StringTable.GetString(2071003387), StringComparison.OrdinalIgnoreCase))
        {
            SaveScript(targetPath, false);
            SetFilePath(targetPath);
            SetSource(LoadFlags.ScriptFile);
            CommitChanges();
            return;
        }
        if (targetPath.EndsWith(StringTable.GetString(2071048408), StringComparison.OrdinalIgnoreCase))
        {
            SaveResFile(targetPath, false);
            SetFilePath(targetPath);
            SetSource(LoadFlags.ResFile);
            CommitChanges();
            return;
        }
        // Script and resource-file sources cannot be written to a target with any other suffix.
        if (GetSource() == LoadFlags.ScriptFile || GetSource() == LoadFlags.ResFile)
        {
            throw new InvalidOperationException(StringTable.GetString(2071003373));
        }
        if (GetSource() == LoadFlags.CompressedFile)
        {
            SaveCompressed(targetPath, false);
            SetFilePath(targetPath);
            CommitChanges();
            return;
        }
        if (GetSource() == LoadFlags.NeExecutable)
        {
            // The NE image is read from the current file and written to the target, leaving the
            // current file as it was.
            SaveNeExecutable(GetFilePath(), targetPath, false);
            SetFilePath(targetPath);
            CommitChanges();
            return;
        }
        EnsureEmbeddedEditable();
        if (!HasExternalEntries())
        {
            // With no embedded changes, the updater writes the result to targetPath, reading from
            // the current file.
            CreateUpdater().UpdateFileSafely(GetFilePath(), targetPath);
        }
        else
        {
            // Embedded changes use a temp copy beside the target, as Save does, but make no
            // backup.
            string tempPath = targetPath + StringTable.GetString(2071037540) + Guid.NewGuid().ToString(StringTable.GetString(2071048722)) + StringTable.GetString(2071048730);
            File.Copy(GetFilePath(), tempPath, true);
            try
            {
                WriteNativeResources(tempPath);
                PeResourceHelper.ReplaceEmbeddedResources(tempPath, CollectEmbeddedResources());
                FileHelper.ReplaceFile(tempPath, targetPath);
            }
            finally
            {
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }
        }
        // The document moves to the new path only after the write succeeds; its source kind stays
        // as it was.
        SetFilePath(targetPath);
        CommitChanges();
    }

    private InvalidOperationException CreateNotFileBackedException()
    {
        return new InvalidOperationException(StringTable.GetString(2071003187));
    }

    /// <summary>
    /// Refuses when any embedded entry has changed and binary editing is off, using the document's
    /// block reason or a default string.
    /// </summary>
    private void EnsureEmbeddedEditable()
    {
        if (HasExternalEntries() && !AllowsBinaryEdit())
        {
            throw new InvalidOperationException(GetBlockReason() ?? StringTable.GetString(2071003563));
        }
    }

    private bool HasExternalEntries()
    {
        return System.Linq.Enumerable.Any(_entries, DelegateCache.IsExternalEntry ?? (DelegateCache.IsExternalEntry = new Func<ResourceEntry5, bool>(DelegateCache.Shared.CheckIsExternal)));
    }

    /// <summary>
    /// Gathers changed, unmarked embedded entries keyed by string name with ordinal comparison. A
    /// later entry with the same name overwrites an earlier one.
    /// </summary>
    private Dictionary<string, byte[]> CollectEmbeddedResources()
    {
        Dictionary<string, byte[]> resources = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        foreach (ResourceEntry5 entry in _entries)
        {
            if (entry.IsLocked2() && entry.HasDataChanged() && !entry.IsMarked())
            {
                resources[entry.GetResourceName().GetStringName()] = entry.GetData();
            }
        }
        return resources;
    }

    /// <summary>
    /// Skips the updater entirely when no non-embedded entry changed, so a save that touches only
    /// embedded resources leaves native resources alone. The updater's backup is off because the
    /// callers handle backups.
    /// </summary>
    private void WriteNativeResources(string path)
    {
        if (!System.Linq.Enumerable.Any(_entries, DelegateCache.NeedsWriteFilter ?? (DelegateCache.NeedsWriteFilter = new Func<ResourceEntry5, bool>(DelegateCache.Shared.CheckNeedsWrite))))
        {
            return;
        }
        ResourceUpdater updater = CreateUpdater();
        updater.SetBackupEnabled(false);
        updater.UpdateFile(path);
    }

    /// <summary>
    /// Rewrites an NE image in memory from the current entries and writes it to targetPath through
    /// a temp file. It then reads the new resource table back to update each entry's layout.
    /// Returns the backup path or null.
    /// </summary>
    private string SaveNeExecutable(string sourcePath, string targetPath, bool createBackup)
    {
        byte[] original = File.ReadAllBytes(sourcePath);
        byte[] rewritten;
        try
        {
            // CollectNeRecords runs inside the try, so its UnsupportedMemoryFlags error is also
            // reported through DescribeImageError.
            rewritten = NeSegmentRewriter.RewriteImage(original, CollectNeRecords());
        }
        catch (ImageFormatException ex)
        {
            throw new InvalidOperationException(DescribeImageError(ex.GetErrorCode()), ex);
        }
        string backupPath = null;
        string tempPath = targetPath + StringTable.GetString(2071037540) + Guid.NewGuid().ToString(StringTable.GetString(2071048722)) + StringTable.GetString(2071048730);
        try
        {
            File.WriteAllBytes(tempPath, rewritten);
            // The backup is made only after the rewritten image reached the temp file, so a failed
            // write leaves no new backup.
            backupPath = createBackup ? CreateBackup(sourcePath) : null;
            File.Copy(tempPath, targetPath, true);
        }
        finally
        {
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
        }
        List<RecordBlock> records;
        // When the new table cannot be read, entry layouts keep their old values.
        if (ResourceTableReader.TryRead(rewritten, out records))
        {
            bool[] used = new bool[records.Count];
            lock (_syncLock)
            {
                foreach (ResourceEntry5 entry in _entries)
                {
                    if (entry.IsMarked() || entry.IsLocked2())
                    {
                        continue;
                    }
                    // For each entry, this looks among unused records with the same type, name and
                    // language. It prefers one whose payload equals the entry's bytes and
                    // otherwise takes the first. For example, if r0 has other bytes and r1 has the
                    // entry's bytes, r1 is chosen and r0 stays free for a later entry with the
                    // same key.
                    int match = -1;
                    int firstMatch = -1;
                    for (int i = 0; i < records.Count; i++)
                    {
                        if (!used[i] && Matches(entry, records[i]))
                        {
                            if (firstMatch < 0)
                            {
                                firstMatch = i;
                            }
                            byte[] payload = records[i].GetPayload();
                            if (payload != null && entry.GetData() != null && payload.Length == entry.GetData().Length && ArrayUtilities.BytesEqual(payload, entry.GetData()))
                            {
                                match = i;
                                break;
                            }
                        }
                    }
                    if (match < 0)
                    {
                        match = firstMatch;
                    }
                    if (match >= 0)
                    {
                        // Marking the record as used keeps two entries from taking the same
                        // record's layout.
                        used[match] = true;
                        RecordBlock record = records[match];
                        entry.SetLayout(record.GetFileOffset(), record.GetNeFlags(), record.GetNeHandle(), record.GetNeUsage());
                    }
                }
            }
        }
        return backupPath;
    }

    private static bool Matches(ResourceEntry5 entry, RecordBlock record)
    {
        // Entries match records by type, name and exact language.
        return entry.GetTypeId().Equals(record.GetTypeId()) && entry.GetResourceName().Equals(record.GetName()) && entry.GetLanguage() == record.GetLanguage();
    }

    private static string DescribeImageError(ImageErrorCode code)
    {
        // Maps each image error code to its localized message; codes not listed get the generic
        // unknown message.
        switch (code)
        {
            case ImageErrorCode.InvalidHeader:
                return LocalizedStrings.ImageErrorInvalidHeader();
            case ImageErrorCode.UnsupportedFormat:
                return LocalizedStrings.ImageErrorUnsupportedFormat();
            case ImageErrorCode.TruncatedImage:
                return LocalizedStrings.ImageErrorTruncatedImage();
            case ImageErrorCode.InvalidSegmentTable:
                return LocalizedStrings.ImageErrorInvalidSegmentTable();
            case ImageErrorCode.InvalidResourceTable:
                return LocalizedStrings.ImageErrorInvalidResourceTable();
            case ImageErrorCode.UnsupportedMemoryFlags:
                return LocalizedStrings.ImageErrorUnsupportedMemoryFlags();
            case ImageErrorCode.ImageTooLarge:
                return LocalizedStrings.ImageErrorImageTooLarge();
            default:
                return LocalizedStrings.ImageErrorUnknown();
        }
    }

    /// <summary>
    /// Builds records for unmarked, non-embedded entries. Any such entry with nonzero memory flags
    /// aborts the whole save with UnsupportedMemoryFlags.
    /// </summary>
    private List<RecordBlock> CollectNeRecords()
    {
        List<RecordBlock> records = new List<RecordBlock>();
        lock (_syncLock)
        {
            foreach (ResourceEntry5 entry in _entries)
            {
                if (entry.IsMarked() || entry.IsLocked2())
                {
                    continue;
                }
                if ((int)entry.GetMemoryFlags() != 0)
                {
                    throw new ImageFormatException(ImageErrorCode.UnsupportedMemoryFlags);
                }
                ushort version = entry.GetDataVersion();
                // A detached entry with data version 0 is written with 48. Detached entries also
                // pass ordinal -1 instead of their own.
                if (entry.IsDetached2() && version == 0)
                {
                    version = 48;
                }
                records.Add(new RecordBlock(entry.GetTypeId(), entry.GetResourceName(), entry.GetLanguage(), entry.GetData(), version, entry.GetGroup(), entry.GetPriority(), entry.IsDetached2() ? -1 : entry.GetOrdinal(), 0));
            }
        }
        return records;
    }

    /// <summary>
    /// Backs up first, then decompresses the whole file into a work file in the system temp folder
    /// and lets the updater rewrite resources there. The result is compressed into a temp file
    /// beside the target and copied over it. Both temporary files are removed in finally.
    /// </summary>
    private string SaveCompressed(string targetPath, bool createBackup)
    {
        string backupPath = createBackup ? CreateBackup(GetFilePath()) : null;
        byte[] decompressed = CabinetCodec.DecompressCabinetBlocks(File.ReadAllBytes(GetFilePath()));
        string workPath = Path.Combine(Path.GetTempPath(), StringTable.GetString(2071003640) + Guid.NewGuid().ToString(StringTable.GetString(2071048722)) + StringTable.GetString(2071064302));
        string tempPath = targetPath + StringTable.GetString(2071037540) + Guid.NewGuid().ToString(StringTable.GetString(2071048722)) + StringTable.GetString(2071048730);
        try
        {
            File.WriteAllBytes(workPath, decompressed);
            ResourceUpdater updater = CreateUpdater();
            updater.SetBackupEnabled(false);
            updater.UpdateFile(workPath);
            File.WriteAllBytes(tempPath, CabinetCodec.CompressData(File.ReadAllBytes(workPath)));
            File.Copy(tempPath, targetPath, true);
        }
        finally
        {
            if (File.Exists(workPath))
            {
                File.Delete(workPath);
            }
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
        }
        return backupPath;
    }

    private string SaveScript(string targetPath, bool createBackup)
    {
        // Makes a backup only when saving in place to a path that already exists; a new or
        // pathless script gets none.
        string backupPath = createBackup && !string.IsNullOrEmpty(GetFilePath()) && File.Exists(GetFilePath()) ? CreateBackup(GetFilePath()) : null;
        List<ResourceEntry5> entries;
        lock (_syncLock)
        {
            // Takes a snapshot of unmarked, non-embedded entries under the lock, and the export
            // then runs without the lock.
            entries = System.Linq.Enumerable.Where(_entries, DelegateCache.IconEntryFilter ?? (DelegateCache.IconEntryFilter = new Func<ResourceEntry5, bool>(DelegateCache.Shared.MatchesIconEntry))).ToList();
        }
        ResourceExporter.ExportResources(entries, targetPath);
        return backupPath;
    }

    /// <summary>
    /// Writes unmarked, non-embedded entries into a temp file beside the target, then copies it
    /// over the target.
    /// </summary>
    private string SaveResFile(string targetPath, bool createBackup)
    {
        string backupPath = createBackup ? CreateBackup(GetFilePath()) : null;
        string tempPath = targetPath + StringTable.GetString(2071037540) + Guid.NewGuid().ToString(StringTable.GetString(2071048722)) + StringTable.GetString(2071048730);
        try
        {
            ResourceWriter.WriteFile(tempPath, CollectResRecords());
            File.Copy(tempPath, targetPath, true);
        }
        finally
        {
            if (File.Exists(tempPath))
            {
                File.Delete(tempPath);
            }
        }
        return backupPath;
    }

    private List<RecordBlock> CollectResRecords()
    {
        List<RecordBlock> records = new List<RecordBlock>();
        lock (_syncLock)
        {
            foreach (ResourceEntry5 entry in _entries)
            {
                if (!entry.IsMarked() && !entry.IsLocked2())
                {
                    records.Add(new RecordBlock(entry.GetTypeId(), entry.GetResourceName(), entry.GetLanguage(), entry.GetData(), entry.GetFlags(), entry.GetSize(), entry.GetOffset(), entry.GetChecksum()));
                }
            }
        }
        return records;
    }

    /// <summary>
    /// Returns null both when tracking is off and when a backup already exists. An existing backup
    /// is never overwritten, so it keeps the earliest saved state.
    /// </summary>
    private string CreateBackup(string path)
    {
        if (!IsTrackingEnabled())
        {
            return null;
        }
        string backupPath = path + StringTable.GetString(2071048522);
        if (File.Exists(backupPath))
        {
            return null;
        }
        File.Copy(path, backupPath);
        return backupPath;
    }

    /// <summary>
    /// Queues operations for entries that are changed and not embedded. First come three-argument
    /// calls for marked or renamed entries, under their original name and language. Then come
    /// data-carrying calls for every unmarked one, under its current name and language. A renamed
    /// entry therefore appears twice, at its old key and its new one.
    /// </summary>
    private ResourceUpdater CreateUpdater()
    {
        ResourceUpdater updater = new ResourceUpdater();
        List<ResourceEntry5> persisted = System.Linq.Enumerable.Where(_entries, DelegateCache.PersistedEntryFilter ?? (DelegateCache.PersistedEntryFilter = new Func<ResourceEntry5, bool>(DelegateCache.Shared.MatchesPersisted))).ToList();
        foreach (ResourceEntry5 entry in System.Linq.Enumerable.Where(persisted, DelegateCache.EntryMetadataFilter ?? (DelegateCache.EntryMetadataFilter = new Func<ResourceEntry5, bool>(DelegateCache.Shared.MatchesMetadata))))
        {
            updater.AddResource(entry.GetTypeId(), entry.GetName(), entry.GetOriginalLanguageId());
        }
        foreach (ResourceEntry5 entry in System.Linq.Enumerable.Where(persisted, DelegateCache.EntryDataFilter ?? (DelegateCache.EntryDataFilter = new Func<ResourceEntry5, bool>(DelegateCache.Shared.MatchesData))))
        {
            updater.AddResource(entry.GetTypeId(), entry.GetResourceName(), entry.GetLanguage(), entry.GetData());
        }
        return updater;
    }

    /// <summary>
    /// Finalizes a successful write. Marked entries leave the list, undo and redo groups lose
    /// entries no longer present, and empty groups are dropped. Each remaining entry is then
    /// refreshed, and Saved is raised last.
    /// </summary>
    private void CommitChanges()
    {
        lock (_syncLock)
        {
            _entries.RemoveAll(DelegateCache.DisposedEntryPredicate ?? (DelegateCache.DisposedEntryPredicate = new Predicate<ResourceEntry5>(DelegateCache.Shared.CheckDisposed)));
            InvalidateIndex();
        }
        foreach (List<ResourceEntry5> group in undoStack.Concat(redoStack))
        {
            // IsRemoved searches _entries linearly, so this step costs roughly group entries times
            // list length.
            group.RemoveAll(new Predicate<ResourceEntry5>(IsRemoved));
        }
        undoStack.RemoveAll(DelegateCache.EmptyUndoGroup ?? (DelegateCache.EmptyUndoGroup = new Predicate<List<ResourceEntry5>>(DelegateCache.Shared.CheckEmptyUndo)));
        redoStack.RemoveAll(DelegateCache.EmptyRedoGroup ?? (DelegateCache.EmptyRedoGroup = new Predicate<List<ResourceEntry5>>(DelegateCache.Shared.CheckEmptyRedo)));
        // The flag stays set for the whole refresh pass and is cleared even when a refresh throws.
        SetNotifying(true);
        try
        {
            foreach (ResourceEntry5 entry in _entries)
            {
                entry.Refresh();
            }
        }
        finally
        {
            SetNotifying(false);
        }
        _saved?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Entries call this when they change. Inside a batch the entry joins the pending group.
    /// Outside a batch it becomes a single-entry group on top and redo history is discarded.
    /// </summary>
    internal void RecordChange(ResourceEntry5 entry)
    {
        if (_pendingUndoGroup != null)
        {
            _pendingUndoGroup.Add(entry);
            return;
        }
        undoStack.Add(new List<ResourceEntry5>() { entry });
        redoStack.Clear();
    }

    internal void OnEntryChanged(ResourceEntry5 entry)
    {
        // Lookups are invalidated because a change may alter an entry's key. Icon and cursor
        // changes also clear the cache of every group-icon and group-cursor entry.
        InvalidateIndex();
        Win32Resources.ResourceTypes type = entry.GetResourceType();
        if (type == Win32Resources.ResourceTypes.RT_ICON || type == Win32Resources.ResourceTypes.RT_CURSOR)
        {
            foreach (ResourceEntry5 other in System.Linq.Enumerable.Where(_entries, DelegateCache.IconCursorFilter ?? (DelegateCache.IconCursorFilter = new Func<ResourceEntry5, bool>(DelegateCache.Shared.MatchesIconCursor))))
            {
                other.ClearCache();
            }
        }
        _entryUpdated?.Invoke(this, entry);
    }

    private byte[] GetEntryData(ResourceId type, ResourceId name, ushort languageId)
    {
        // Prefers the exact language, then any language of the same type and name, and returns
        // null when neither exists.
        ResourceEntry5 entry = FindEntry(type, name, languageId);
        if (entry == null)
        {
            entry = FindEntry(type, name, null);
        }
        if (entry != null)
        {
            return entry.GetData();
        }
        return null;
    }

    private bool IsRemoved(ResourceEntry5 entry)
    {
        // CommitChanges uses this after removing marked entries: it is true for entries no longer
        // in _entries.
        return !_entries.Contains(entry);
    }

    [Serializable]
    private sealed partial class DelegateCache
    {
        /// <summary>
        /// Each static field is filled with a delegate over Shared on first use and reused
        /// afterwards; null only means not yet created.
        /// </summary>
        public static Func<ResourceEntry5, bool> LiveEntryFilter;
        public static Func<ResourceEntry5, bool> HasEntryPredicate;
        /// <summary>
        /// This field and SpareFilter serve the group checks IsLive(List) and HasChanges(List).
        /// </summary>
        public static Func<ResourceEntry5, bool> SpareEntryPredicate;
        public static Func<List<ResourceEntry5>, bool> LiveGroupFilter;
        public static Func<ResourceEntry5, bool> SpareFilter;
        public static Func<List<ResourceEntry5>, bool> NonEmptyGroupCheck;
        public static Action<ResourceEntry5> EntryAction;
        public static Func<ResourceEntry5, int> EntryIdSelector;
        public static Func<ResourceEntry5, bool> CanUndoEntry;
        public static Func<ResourceEntry5, bool> CanRedoEntry;
        public static Func<ResourceEntry5, bool> IsExternalEntry;
        public static Func<ResourceEntry5, bool> NeedsWriteFilter;
        public static Func<ResourceEntry5, bool> IconEntryFilter;
        public static Func<ResourceEntry5, bool> PersistedEntryFilter;
        public static Func<ResourceEntry5, bool> EntryMetadataFilter;
        public static Func<ResourceEntry5, bool> EntryDataFilter;
        public static Predicate<ResourceEntry5> DisposedEntryPredicate;
        public static Predicate<List<ResourceEntry5>> EmptyUndoGroup;
        public static Predicate<List<ResourceEntry5>> EmptyRedoGroup;
        public static Func<ResourceEntry5, bool> IconCursorFilter;
        public static readonly DelegateCache Shared = new DelegateCache();

        internal bool IsLive(ResourceEntry5 entry)
        {
            return !entry.IsMarked();
        }

        internal bool HasChanges(ResourceEntry5 entry)
        {
            return entry.IsChanged();
        }

        // A group counts only while one of its entries can still be undone, as PopUndoGroup
        // requires.
        internal bool IsLive(List<ResourceEntry5> group)
        {
            return System.Linq.Enumerable.Any(group, SpareEntryPredicate ?? (SpareEntryPredicate = new Func<ResourceEntry5, bool>(Shared.CheckCanUndo)));
        }

        internal bool HasChanges(List<ResourceEntry5> group)
        {
            return System.Linq.Enumerable.Any(group, SpareFilter ?? (SpareFilter = new Func<ResourceEntry5, bool>(Shared.CheckCanRedo)));
        }

        internal void Prepare(ResourceEntry5 entry)
        {
            string category;
            string subtype;
            // GetInfo is called only for its effect on the cache; the out values are discarded.
            ResourceInfoCache.GetInfo(entry, out category, out subtype);
        }

        internal int SelectId(ResourceEntry5 entry)
        {
            // GetNextFreeId applies this only to entries LanguageIdFilter passed, whose names are
            // ordinals.
            return entry.GetResourceName().GetOrdinal();
        }

        internal bool CheckCanUndo(ResourceEntry5 entry)
        {
            return entry.CanUndo();
        }

        internal bool CheckCanRedo(ResourceEntry5 entry)
        {
            return entry.CanRedo();
        }

        // Embedded entries are involved in a save only when one of them was changed.
        internal bool CheckIsExternal(ResourceEntry5 entry)
        {
            return entry.IsLocked2() && entry.IsChanged();
        }

        internal bool CheckNeedsWrite(ResourceEntry5 entry)
        {
            return !entry.IsLocked2() && entry.IsChanged();
        }

        internal bool MatchesIconEntry(ResourceEntry5 entry)
        {
            // SaveScript exports the entries this selects: unmarked and not embedded.
            return !entry.IsMarked() && !entry.IsLocked2();
        }

        internal bool MatchesPersisted(ResourceEntry5 entry)
        {
            return !entry.IsLocked2() && entry.IsChanged();
        }

        // A removed or renamed entry deletes the resource under its original name and language.
        internal bool MatchesMetadata(ResourceEntry5 entry)
        {
            return entry.IsMarked() || entry.IsRenamed();
        }

        internal bool MatchesData(ResourceEntry5 entry)
        {
            return !entry.IsMarked();
        }

        internal bool CheckDisposed(ResourceEntry5 entry)
        {
            // Marked entries are the ones CommitChanges removes from the list.
            return entry.IsMarked();
        }

        internal bool CheckEmptyUndo(List<ResourceEntry5> group)
        {
            return group.Count == 0;
        }

        internal bool CheckEmptyRedo(List<ResourceEntry5> group)
        {
            return group.Count == 0;
        }

        internal bool MatchesIconCursor(ResourceEntry5 entry)
        {
            return entry.GetResourceType() == Win32Resources.ResourceTypes.RT_GROUP_ICON || entry.GetResourceType() == Win32Resources.ResourceTypes.RT_GROUP_CURSOR;
        }
    }

    private sealed partial class InfoCacheFillRequest
    {
        public List<ResourceEntry5> Entries;
        /// <summary>
        /// Number of parallel workers, 1 or 2 as FillInfoCacheAsync sets it.
        /// </summary>
        public int ThreadCount;
        public IDisposable Releaser;

        // Fills the info cache for every entry in the background; the busy state ends with it.
        internal void Run()
        {
            try
            {
                Parallel.ForEach(Entries, new ParallelOptions { MaxDegreeOfParallelism = ThreadCount }, DelegateCache.EntryAction ?? (DelegateCache.EntryAction = new Action<ResourceEntry5>(DelegateCache.Shared.Prepare)));
            }
            finally
            {
                // Disposing in finally ends the suspension even when the fill throws.
                Releaser.Dispose();
            }
        }
    }

    private sealed partial class LanguageIdFilter
    {
        public ResourceId target;

        // Only ordinal names of the target type take part in the next free id.
        internal bool Matches(ResourceEntry5 entry)
        {
            return entry.GetTypeId().Equals(target) && entry.GetResourceName().IsOrdinal();
        }
    }

    private sealed partial class RedoMatcher
    {
        public ResourceEntry5 entry;

        internal bool ContainsEntry(List<ResourceEntry5> group)
        {
            // Matches with List.Contains, so FindLastIndex finds the newest group holding the
            // entry.
            return group.Contains(entry);
        }
    }

    private sealed partial class UndoMatcher
    {
        public ResourceEntry5 entry;

        internal bool ContainsEntry(List<ResourceEntry5> group)
        {
            return group.Contains(entry);
        }
    }

    /// <summary>
    /// Composite key for exact-language lookups. Equals compares the language first, since it is
    /// the cheapest check.
    /// </summary>
    private struct ResourceKey : IEquatable<ResourceKey>
    {
        private readonly ResourceId _type;
        private readonly ResourceId _name;
        private readonly ushort _languageId;

        public ResourceKey(ResourceId type, ResourceId name, ushort languageId)
        {
            _type = type;
            _name = name;
            _languageId = languageId;
        }

        public bool Equals(ResourceKey other)
        {
            return _languageId == other._languageId && _type.Equals(other._type) && _name.Equals(other._name);
        }

        public override bool Equals(object obj)
        {
            return obj is ResourceKey && Equals((ResourceKey)obj);
        }

        public override int GetHashCode()
        {
            // Mixes type, name and language. For example, type hash 3, name hash 5 and language
            // 1033 give 3*31 + 5*17 + 1033 = 1211. Arithmetic wraps on overflow in the default
            // unchecked context.
            return _type.GetHashCode() * 31 + _name.GetHashCode() * 17 + _languageId;
        }
    }

    /// <summary>
    /// Key for lookups that ignore language, used by FindEntry when no language is given.
    /// </summary>
    private struct ResourceNameKey : IEquatable<ResourceNameKey>
    {
        private readonly ResourceId _type;
        private readonly ResourceId _name;

        public ResourceNameKey(ResourceId type, ResourceId name)
        {
            _type = type;
            _name = name;
        }

        public bool Equals(ResourceNameKey other)
        {
            return _type.Equals(other._type) && _name.Equals(other._name);
        }

        public override bool Equals(object obj)
        {
            return obj is ResourceNameKey && Equals((ResourceNameKey)obj);
        }

        public override int GetHashCode()
        {
            // Weighting the type by 31 keeps swapped type and name hashes from usually colliding.
            return _type.GetHashCode() * 31 + _name.GetHashCode();
        }
    }
}
