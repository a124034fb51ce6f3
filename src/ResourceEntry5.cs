/*
 * Tracks one resource entry's committed values alongside its current edited state, with undo and
 * redo over that state. The baseline fields hold the bytes, name and language last committed; the
 * ResourceState struct holds the live data, name, language and mark. Every user edit goes through
 * ApplyState, which saves the old state for undo, clears redo, installs the new state and records
 * the change with the owning project. SetState then drops the parsed-resource cache, notifies the
 * project, invalidates the icon and info caches for replaced data and raises the changed event.
 * Refresh copies the current state into the baseline.
 */
using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>リソースの情報を表す情報です。</summary>
public sealed class ResourceEntry5 {
	/// <summary>
	/// Live edited values; IsRenamed, HasDataChanged and IsChanged compare these against the
	/// baseline fields.
	/// </summary>
	private ResourceState state;
	private ResourceEntry2 resource;
	/// <summary>
	/// The SearchException from the last parse attempt; while it is set, GetResource rethrows it
	/// instead of parsing again.
	/// </summary>
	private Exception error;
	private ResourceDocument project;
	private ResourceId module;
	/// <summary>
	/// Baseline bytes; null for an entry constructed as deleted, which makes HasDataChanged true.
	/// </summary>
	private byte[] cachedBytes;
	private ResourceId originalName;
	private ushort originalLanguageId;
	private bool detached;
	private bool locked;
	private ushort flags;
	private uint size;
	private uint offset;
	private uint checksum;
	private ItemFlags memoryFlags;
	private ushort dataVersion;
	private ushort group;
	private ushort priority;
	private int ordinal;
	private EventHandler changed;
	private Stack<ResourceState> undoStack = new Stack<ResourceState>();
	private Stack<ResourceState> redoStack = new Stack<ResourceState>();
	/// <summary>
	/// Guards only resource and error, which GetResource, ClearCache and SetState touch; state and
	/// the stacks are not locked.
	/// </summary>
	private readonly object syncRoot = new object();
	internal ResourceEntry5(ResourceDocument res, ResourceId module, ResourceId name, ushort languageId, byte[] buf, bool deleted, bool locked = false, ushort flags = 0, uint size = 0u, uint offset = 0u, uint checksum = 0u, ItemFlags memoryFlags = 0, ushort dataVersion = 0, ushort group = 0, ushort priority = 0, int index = -1) {
		SetProject(res);
		SetModule(module);
		SetName(name);
		SetLanguageId(languageId);
		// A deleted entry gets no baseline bytes and starts detached and marked, so IsChanged is
		// false until it is unmarked; state.Data still keeps buf.
		SetCachedBytes(deleted ? null : buf);
		SetDetached(deleted);
		SetLocked(locked);
		SetFlags(flags);
		SetSize(size);
		SetOffset(offset);
		SetChecksum(checksum);
		SetMemoryFlags(memoryFlags);
		SetDataVersion(dataVersion);
		SetGroup(group);
		SetPriority(priority);
		SetOrdinal(index);
		state.Data = buf;
		state.Name = name;
		state.LanguageId = languageId;
		state.Marked = deleted;
	}
	public ResourceDocument GetProject() {
		return project;
	}
	private void SetProject(ResourceDocument x) {
		project = x;
	}
	public ResourceId GetTypeId() {
		return module;
	}
	private void SetModule(ResourceId x) {
		module = x;
	}
	public ResourceId GetResourceName() {
		return state.Name;
	}
	public ushort GetLanguage() {
		return state.LanguageId;
	}
	/// <summary>リソースのバイト列を取得します。</summary>
	public byte[] GetData() {
		return state.Data;
	}
	/// <summary>編集前のリソースのバイト列を取得します。</summary>
	public byte[] GetCachedBytes() {
		return cachedBytes;
	}
	public byte[] GetOriginalData() {
		return GetCachedBytes();
	}
	private void SetCachedBytes(byte[] x) {
		cachedBytes = x;
	}
	public ResourceId GetName() {
		return originalName;
	}
	private void SetName(ResourceId x) {
		originalName = x;
	}
	public ushort GetOriginalLanguageId() {
		return originalLanguageId;
	}
	private void SetLanguageId(ushort x) {
		originalLanguageId = x;
	}
	public bool IsDetached2() {
		return detached;
	}
	private void SetDetached(bool x) {
		detached = x;
	}
	/// <summary>書き込みが禁止されているかどうかを示す値を取得します。</summary>
	public bool IsLocked2() {
		return locked;
	}
	private void SetLocked(bool x) {
		locked = x;
	}
	public ushort GetFlags() {
		return flags;
	}
	private void SetFlags(ushort x) {
		flags = x;
	}
	public uint GetSize() {
		return size;
	}
	private void SetSize(uint x) {
		size = x;
	}
	public uint GetOffset() {
		return offset;
	}
	private void SetOffset(uint x) {
		offset = x;
	}
	public uint GetChecksum() {
		return checksum;
	}
	private void SetChecksum(uint x) {
		checksum = x;
	}
	public ItemFlags GetMemoryFlags() {
		return memoryFlags;
	}
	private void SetMemoryFlags(ItemFlags x) {
		memoryFlags = x;
	}
	public ushort GetDataVersion() {
		return dataVersion;
	}
	private void SetDataVersion(ushort x) {
		dataVersion = x;
	}
	public ushort GetGroup() {
		return group;
	}
	private void SetGroup(ushort x) {
		group = x;
	}
	public ushort GetPriority() {
		return priority;
	}
	private void SetPriority(ushort x) {
		priority = x;
	}
	public int GetOrdinal() {
		return ordinal;
	}
	private void SetOrdinal(int x) {
		ordinal = x;
	}
	internal void SetLayout(int x, ushort y, ushort z, ushort w) {
		SetOrdinal(x);
		SetDataVersion(y);
		SetGroup(z);
		SetPriority(w);
	}
	public bool IsMarked() {
		return state.Marked;
	}
	public bool IsRenamed() {
		// A detached entry never counts as renamed; otherwise any difference from the committed
		// name or language does.
		return !IsDetached2() && (!GetName().Equals(state.Name) || GetOriginalLanguageId()!=state.LanguageId);
	}
	public bool HasDataChanged() {
		// The reference check skips the byte comparison when the state still holds the same array
		// as the baseline.
		return IsDetached2() || GetCachedBytes()==null || GetCachedBytes()!=state.Data && !ArrayUtilities.BytesEqual(GetCachedBytes(), state.Data);
	}
	public bool IsChanged() {
		// A marked entry counts as changed only when it is not detached; an unmarked one counts as
		// changed when it is detached, renamed or holds different data.
		if (IsMarked()) {
			return !IsDetached2();
		}
		return IsDetached2() || IsRenamed() || HasDataChanged();
	}
	/// <summary>リソースの設定を一つ前の状態に戻すことができるかどうかを取得します。</summary>
	public bool CanUndo() {
		return undoStack.Count>0;
	}
	/// <summary>リソースの設定を一つ後の状態に進めることができるかどうかを取得します。</summary>
	public bool CanRedo() {
		return redoStack.Count>0;
	}
	public void AddChangedHandler(EventHandler x) {
		EventHandler cchEventHandler = changed;
		EventHandler cchEventHandler2;
		do {
			cchEventHandler2 = cchEventHandler;
			EventHandler value = (EventHandler)Delegate.Combine(cchEventHandler2, x);
			cchEventHandler = Interlocked.CompareExchange(ref changed, value, cchEventHandler2);
		} while (cchEventHandler!=cchEventHandler2);
	}
	public void RemoveChangedHandler(EventHandler x) {
		EventHandler cchEventHandler = changed;
		EventHandler cchEventHandler2;
		do {
			cchEventHandler2 = cchEventHandler;
			EventHandler value = (EventHandler)Delegate.Remove(cchEventHandler2, x);
			cchEventHandler = Interlocked.CompareExchange(ref changed, value, cchEventHandler2);
		} while (cchEventHandler!=cchEventHandler2);
	}
	/// <summary>An icon or cursor group, whose images are its member resources.</summary>
	public bool IsIconOrCursorGroup {
		get { return GetResourceType() == Win32Resources.ResourceTypes.RT_GROUP_ICON || GetResourceType() == Win32Resources.ResourceTypes.RT_GROUP_CURSOR; }
	}
	public Win32Resources.ResourceTypes GetResourceType() {
		Win32Resources.ResourceTypes result;
		// The success flag is discarded, so an id that is not a known type yields whatever
		// TryGetResourceType leaves in result.
		GetTypeId().TryGetResourceType(out result);
		return result;
	}
	/// <summary>リソースのバイト列を設定します。</summary>
	/// <exception cref="ArgumentNullException">新しい値に null を指定しました。</exception>
	/// <exception cref="InvalidOperationException">書き込みが禁止されています。</exception>
	public void SetData(byte[] x) {
		if (x==null) {
			throw new ArgumentNullException(StringTable.Get(2071003630));
		}
		// A lock blocks data edits unless the project allows binary editing, whereas Rename and
		// Mark reject a locked entry outright.
		if (IsLocked2() && !this.GetProject().AllowsBinaryEdit()) {
			throw new InvalidOperationException(GetProject().GetBlockReason() ?? StringTable.Get(2071003563));
		}
		// Equal bytes add no undo step and raise no event.
		if (ArrayUtilities.BytesEqual(x, state.Data))
			return;
		ResourceState newState = state;
		newState.Data = x;
		ApplyState(newState);
	}
	/// <exception cref="InvalidOperationException">書き込みが禁止されています。</exception>
	public void Rename(ResourceId x, ushort y) {
		if (IsLocked2()) {
			throw new InvalidOperationException(StringTable.Get(2071003409));
		}
		if (x.Equals(state.Name) && y==state.LanguageId)
			return;
		// Another entry of the same type with the requested name and language blocks the rename;
		// finding this entry itself is allowed.
		ResourceEntry5 entry = GetProject().FindEntry(GetTypeId(), x, new ushort?(y));
		if (entry!=null && entry!=this) {
			throw new InvalidOperationException(string.Format(StringTable.Get(2071003276), ResourceNames.GetTypeName(GetTypeId()), x, y));
		}
		ResourceState newState = state;
		newState.Name = x;
		newState.LanguageId = y;
		ApplyState(newState);
	}
	public void Mark() {
		if (IsLocked2()) {
			throw new InvalidOperationException(StringTable.Get(2071003451));
		}
		if (state.Marked)
			return;
		ResourceState newState = state;
		newState.Marked = true;
		ApplyState(newState);
	}
	internal void Unmark() {
		ResourceState newState = state;
		newState.Marked = false;
		ApplyState(newState);
	}
	/// <summary>リソースの変更を破棄します。</summary>
	public void RevertChanges() {
		ResourceState newState;
		// A detached entry is reverted by marking it and keeping its other state; otherwise every
		// field is taken from the baseline.
		if (IsDetached2()) {
			newState = state;
			newState.Marked = true;
		} else {
			newState.Data = GetCachedBytes();
			newState.Name = GetName();
			newState.LanguageId = GetOriginalLanguageId();
			newState.Marked = false;
		}
		// Reverting an unchanged entry leaves the undo history untouched.
		if (StatesEqual(newState, state))
			return;
		ApplyState(newState);
	}
	/// <summary>リソースの設定を一つ前の状態に戻します。</summary>
	public void Undo() {
		if (!CanUndo())
			return;
		// Undo and Redo call SetState directly, so they neither clear the other stack nor call
		// RecordChange on the project.
		redoStack.Push(state);
		SetState(undoStack.Pop());
	}
	/// <summary>リソースの設定を一つ後の状態に進めます。</summary>
	public void Redo() {
		if (!CanRedo())
			return;
		undoStack.Push(state);
		SetState(redoStack.Pop());
	}
	public ResourceEntry2 GetResource() {
		lock (syncRoot) {
			// Both outcomes are cached: a parsed object, or a SearchException that later calls
			// rethrow until SetState or ClearCache clears it. Other exception types are not
			// cached.
			if (resource==null && error==null) {
				try {
					resource = ResourceFactory.CreateResourceFromData(GetTypeId(), state.Name, state.LanguageId, state.Data, this.GetProject().GetEntryAdder());
				} catch (SearchException ex) {
					error = ex;
				}
			}
			if (error!=null) {
				throw error;
			}
			return resource;
		}
	}
	public ResourceEntry2 TryGetResource() {
		try {
			return GetResource();
		} catch (SearchException) {
			return null;
		}
	}
	/// <summary>リソースの編集内容を適用します。</summary>
	internal void Refresh() {
		// Commits the current state as the new baseline and clears the detached flag, without
		// touching the undo stacks.
		SetCachedBytes(state.Data);
		SetName(state.Name);
		SetLanguageId(state.LanguageId);
		SetDetached(false);
		if (changed!=null) {
			changed(this, EventArgs.Empty);
		}
	}
	/// <summary>作成したリソース オブジェクトのキャッシュを削除します。</summary>
	internal void ClearCache() {
		lock (syncRoot) {
			resource = null;
			error = null;
		}
	}
	private void ApplyState(ResourceState x) {
		undoStack.Push(state);
		redoStack.Clear();
		SetState(x);
		GetProject().RecordChange(this);
	}
	private void SetState(ResourceState x) {
		// The old array is kept so the icon and info caches can drop entries for data that is no
		// longer current; a state change that keeps the same array skips that step.
		byte[] oldData = state.Data;
		state = x;
		lock (syncRoot) {
			resource = null;
			error = null;
		}
		GetProject().OnEntryChanged(this);
		if (oldData!=null && oldData!=state.Data) {
			IconRenderer.Invalidate(oldData);
			ResourceInfoCache.Invalidate(oldData);
		}
		if (changed!=null) {
			changed(this, EventArgs.Empty);
		}
	}
	private static bool StatesEqual(ResourceState x, ResourceState y) {
		// Data matches when both references are the same, including both null, or when both are
		// present and hold equal bytes.
		return x.Marked==y.Marked && x.LanguageId==y.LanguageId && x.Name.Equals(y.Name) && (x.Data==y.Data || (x.Data!=null && y.Data!=null && ArrayUtilities.BytesEqual(x.Data, y.Data)));
	}
	/// <summary>リソースの情報を表す文字列を返します。</summary>
	public override string ToString() {
		return string.Format(StringTable.Get(2071042988), ResourceNames.GetTypeName(GetTypeId()), GetResourceName(), GetLanguage());
	}
	/// <summary>
	/// A value type, so copying state into newState copies the four fields and the undo stacks hold
	/// separate snapshots, though the Data arrays are shared by reference.
	/// </summary>
	private struct ResourceState {
		/// <summary>リソースの内容を表すバイト列。</summary>
		public byte[] Data;

		public ResourceId Name;

		public ushort LanguageId;

		public bool Marked;
	}
}
