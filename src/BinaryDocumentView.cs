/*
 * Shows one resource entry's bytes in a view supplied by a subclass, and keeps an undo and redo
 * history of those bytes. Open passes the entry's data into the view through ApplyBytes and the
 * OnBytesLoaded hook, then reads the view back through ReadOriginalBytes to get the baseline.
 * After a user edit, a subclass calls PushEdit, which reads the view back, records the previous
 * bytes when they differ and notifies ContentChanged subscribers. The busy flag is set only while
 * OnBytesLoaded runs, so loading bytes into the view is never counted as an edit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using Resource_Cracker.Services;

/// <summary>コンテンツを表すビューのベース コントロール</summary>
public class BinaryDocumentView : UserControl, IDocumentSource {
	private byte[] originalBytes;
	/// <summary>
	/// Baseline read back from the view right after Open; IsModified compares currentBytes with it
	/// and is false while either is null.
	/// </summary>
	private byte[] loadedBytes;
	private byte[] currentBytes;
	private ResourceEntry2 cachedResource;
	/// <summary>
	/// Lets LoadResource try only once per Open or Refresh, so a failed build that leaves null is
	/// not retried.
	/// </summary>
	private bool resourceLoaded;
	private ResourceEntry5 currentEntry;
	private bool busy;
	private EventHandler contentChanged;
	protected ToolStripButton WordWrapButton;
	protected bool SuppressWordWrap;
	/// <summary>
	/// Holds earlier values of currentBytes. Example: after edits A to B to C it holds A and B with
	/// C current; Undo then moves C to redoStack and shows B.
	/// </summary>
	private Stack<byte[]> undoStack = new Stack<byte[]>();
	private Stack<byte[]> redoStack = new Stack<byte[]>();
	/// <summary>新しい <see cref="BinaryDocumentView"/> クラスのインスタンスを初期化します。</summary>
	public BinaryDocumentView() {
		Dock = DockStyle.Fill;
	}
	public Control AsControl() {
		return this;
	}
	/// <summary>現在表示しているリソースの情報を取得します。</summary>
	protected ResourceEntry5 GetCurrentEntry() {
		return currentEntry;
	}
	private void SetCurrentEntry(ResourceEntry5 x) {
		currentEntry = x;
	}
	/// <summary>表示するリソースの情報を更新中であるかどうかを示す値を取得します。</summary>
	protected bool IsBusy() {
		return busy;
	}
	private void SetBusy(bool x) {
		busy = x;
	}
	/// <summary>現在表示しているリソースのオブジェクトを取得します。</summary>
	protected ResourceEntry2 LoadResource() {
		if (!resourceLoaded) {
			resourceLoaded = true;
			cachedResource = null;
			// The object is built from the entry's pre-edit cached bytes with its original name
			// and language, not from its edited state; a SearchException leaves null.
			if (GetCurrentEntry()!=null && GetCurrentEntry().GetCachedBytes()!=null) {
				try {
					cachedResource = ResourceFactory.CreateResourceFromData(GetCurrentEntry().GetTypeId(), GetCurrentEntry().GetName(), GetCurrentEntry().GetOriginalLanguageId(), GetCurrentEntry().GetCachedBytes(), GetCurrentEntry().GetProject().GetEntryAdder());
				} catch (SearchException) {
					cachedResource = null;
				}
			}
		}
		return cachedResource;
	}
	/// <summary>リソースのバイト列が現在ビューに表示されている内容と異なるかどうかを示す値を取得します。</summary>
	[Browsable(false)]
	public virtual bool IsModified {
		get { return currentBytes!=null && loadedBytes!=null && !ArrayUtilities.BytesEqual(currentBytes, loadedBytes); }
	}
	/// <summary>元に戻す操作を行うことができるかどうかを示す値を取得します。</summary>
	[Browsable(false)]
	public virtual bool CanUndo {
		get { return undoStack.Count>0; }
	}
	/// <summary>やり直す操作を行うことができるかどうかを示す値を取得します。</summary>
	[Browsable(false)]
	public virtual bool CanRedo {
		get { return redoStack.Count>0; }
	}
	/// <summary>リソースのバイト列が変更された時に呼び出されるイベント ハンドラーを追加します。</summary>
	/// <param name="value">追加するイベント ハンドラー。</param>
	public void Subscribe(EventHandler value) {
		// Lock-free add: the combined delegate is swapped in only if no other thread changed the
		// field since it was read; otherwise the loop retries with the newer value.
		EventHandler cchEventHandler = contentChanged;
		EventHandler cchEventHandler2;
		do {
			cchEventHandler2 = cchEventHandler;
			EventHandler value2 = (EventHandler)Delegate.Combine(cchEventHandler2, value);
			cchEventHandler = Interlocked.CompareExchange(ref contentChanged, value2, cchEventHandler2);
		} while (cchEventHandler!=cchEventHandler2);
	}
	/// <summary>リソースのバイト列が変更された時に呼び出されるイベント ハンドラーを削除します。</summary>
	/// <param name="value">削除するイベント ハンドラー。</param>
	public void Unsubscribe(EventHandler value) {
		EventHandler cchEventHandler = contentChanged;
		EventHandler cchEventHandler2;
		do {
			cchEventHandler2 = cchEventHandler;
			EventHandler value2 = (EventHandler)Delegate.Remove(cchEventHandler2, value);
			cchEventHandler = Interlocked.CompareExchange(ref contentChanged, value2, cchEventHandler2);
		} while (cchEventHandler!=cchEventHandler2);
	}
	public void Open(ResourceEntry5 cr) {
		SetCurrentEntry(cr);
		resourceLoaded = false;
		originalBytes = cr.GetData();
		undoStack.Clear();
		redoStack.Clear();
		ApplyBytes(originalBytes);
		// The baseline is what the view reads back, not the raw input, so differences that come
		// only from the view's own encoding do not count as modifications.
		loadedBytes = SaveResultToBuffer();
		currentBytes = loadedBytes;
		RaiseContentChanged();
	}
	/// <summary>リソースの表示を読み込み直します。</summary>
	/// <remarks>変更の通知は発生しません。</remarks>
	public void Refresh() {
		if (GetCurrentEntry()==null)
			return;
		// Makes the next LoadResource rebuild the object; the undo history and byte fields stay as
		// they are.
		resourceLoaded = false;
		OnLoadBytes();
		OnContentUpdated();
	}
	protected virtual void OnLoadBytes() {
	}
	/// <summary>指定したバイト列を読み込み、ビューを変更します。</summary>
	protected virtual void OnBytesLoaded(byte[] buf) {
	}
	/// <summary>リソースのバイト列を取得します。</summary>
	public virtual byte[] GetModifiedData() {
		return ReadOriginalBytes();
	}
	/// <summary>最後に行った操作を取り消します。</summary>
	public virtual void Undo() {
		if (undoStack.Count==0)
			return;
		// The current bytes go to the redo stack before the swap so Redo can return to them;
		// ApplyBytes reloads the view with busy set, so this is not recorded as an edit.
		redoStack.Push(currentBytes);
		currentBytes = undoStack.Pop();
		ApplyBytes(currentBytes);
		RaiseContentChanged();
	}
	/// <summary>最後に取り消した操作を再び実行します。</summary>
	public virtual void Redo() {
		if (redoStack.Count==0)
			return;
		undoStack.Push(currentBytes);
		currentBytes = redoStack.Pop();
		ApplyBytes(currentBytes);
		RaiseContentChanged();
	}
	public virtual void Save(ToolStripBar x) {
	}
	public virtual bool ProcessHostKey(Control sender, IWin32Window parentWindow, bool regex) {
		return false;
	}
	/// <summary>折り返しが変更された時に発行されます。</summary>
	/// <param name="enabled">変更後の折り返しの状態。</param>
	public virtual void OnWordWrapChanged(bool enabled) {
	}
	/// <summary>折り返しボタンを設定します。</summary>
	protected void CreateWordWrapButton(ToolStripBar x) {
		WordWrapButton = x.AddCheckButton(LocalizedStrings.GetWordWrapText(), null, new EventHandler(OnWordWrapButtonClick), LocalizedStrings.GetWordWrapToolTip());
		// Raised around the programmatic Checked assignment, so that if the assignment invokes
		// OnWordWrapButtonClick, the saved setting is not rewritten.
		SuppressWordWrap = true;
		WordWrapButton.Checked = AppSettings.Current.WordWrap;
		SuppressWordWrap = false;
	}
	private void OnWordWrapButtonClick(object sender, EventArgs e) {
		if (SuppressWordWrap)
			return;
		AppSettings.Current.WordWrap = WordWrapButton.Checked;
		AppSettings.Current.Save();
		// The first ResourceViewer ancestor applies word wrap and ends the method, so
		// OnWordWrapChanged runs only when there is no such ancestor.
		for (Control control = this; control!=null; control = control.Parent) {
			ResourceViewer viewer = control as ResourceViewer;
			if (viewer!=null) {
				viewer.ApplyWordWrap();
				return;
			}
		}
		OnWordWrapChanged(WordWrapButton.Checked);
	}
	/// <summary>折り返しが変更された時に発行されます。</summary>
	public virtual void NotifyWordWrapChanged() {
	}
	/// <summary>検索による選択を解除します。</summary>
	public virtual void DeselectResult() {
	}
	/// <summary>検索文字列に一致する項目を選択します。</summary>
	/// <param name="text">検索文字列。</param>
	/// <returns>一致する項目が見つかり選択された場合は true、見つからなかった場合は false。</returns>
	public virtual bool SelectResult(string text) {
		return false;
	}
	public virtual bool CanNavigate(string x) {
		return false;
	}
	public virtual void Navigate(string x) {
	}
	/// <summary>表示言語が変更された時に呼び出されます。</summary>
	public virtual void OnLanguageChanged() {
	}
	/// <summary>変更を新しいリソースのバイト列に適応します。</summary>
	protected void PushEdit() {
		if (IsBusy() || GetCurrentEntry()==null)
			return;
		byte[] array = TryReadBytes();
		// Unreadable or unchanged bytes add no undo step, but the view is still refreshed and
		// subscribers are still notified.
		if (array==null || currentBytes!=null && ArrayUtilities.BytesEqual(array, currentBytes)) {
			OnContentUpdated();
			RaiseContentChanged();
			return;
		}
		// A new edit clears the redo stack, discarding any undone steps.
		undoStack.Push(currentBytes);
		redoStack.Clear();
		currentBytes = array;
		OnContentUpdated();
		RaiseContentChanged();
	}
	/// <summary>ビューの表示を更新します。</summary>
	protected virtual void OnContentUpdated() {
	}
	/// <summary>指定したバイト列から、現在表示しているリソースのオブジェクトを作成します。</summary>
	protected T LoadAs<T>(byte[] x) where T : ResourceEntry2 {
		// Unlike LoadResource, this uses the entry's current name and language; the cast throws
		// InvalidCastException if the factory returns another ResourceEntry2 type.
		return (T)(ResourceFactory.CreateResourceFromData(GetCurrentEntry().GetTypeId(), GetCurrentEntry().GetResourceName(), GetCurrentEntry().GetLanguage(), x, GetCurrentEntry().GetProject().GetEntryAdder()));
	}
	/// <summary>リソースのバイト列が変更された時に発生するイベントを発行します。</summary>
	protected void RaiseContentChanged() {
		if (contentChanged!=null) {
			contentChanged(this, EventArgs.Empty);
		}
	}
	private void ApplyBytes(byte[] buf) {
		// The finally clears busy even if OnBytesLoaded throws, so later PushEdit calls are not
		// blocked.
		SetBusy(true);
		try {
			OnBytesLoaded(buf);
		} finally {
			SetBusy(false);
		}
		OnContentUpdated();
	}
	/// <summary>現在のビューを使用して、編集されたリソースのバイト列を取得します。</summary>
	protected virtual byte[] SaveResultToBuffer() {
		return TryReadBytes();
	}
	private byte[] TryReadBytes() {
		// Any exception from ReadOriginalBytes becomes null, which PushEdit and IsModified treat
		// as nothing readable.
		try {
			return ReadOriginalBytes();
		} catch (Exception) {
			return null;
		}
	}
	/// <summary>リソースのバイト列を返します。</summary>
	protected virtual byte[] ReadOriginalBytes() {
		return originalBytes;
	}
}
