/*
 * Hosts one text buffer in a Windows Forms control, with one fill-docked editor session and an
 * optional second session split below it. Both sessions share the buffer. The buffer's commit
 * event drives TextAreaUpdatedHandler, which replays the queued repaint requests on each session.
 * BeginUpdate and EndUpdate nest through a counter, and while it is above zero, Refresh and queue
 * processing are held back until the outermost EndUpdate. Loading and saving go through streams
 * using the host's encoding, while the display flags are read from and written to the editor
 * settings object rather than the host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

using TextEditorPlus.Actions;
using TextEditorPlus.Document;

public sealed class DocumentHost : UserControl
{
	protected Panel editorHost = new Panel();
	/// <summary>
	/// Created and removed together with secondaryTextArea by ToggleSplitView, and null while the
	/// view is not split.
	/// </summary>
	Splitter							  textAreaSplitter;
	EditorSession					   primaryTextArea;
	/// <summary>
	/// Null unless the view is split, so every repaint and caret step below checks it before use.
	/// </summary>
	EditorSession					 secondaryTextArea;
	/// <summary>
	/// Changed only through SetFilePath, so listeners hear each change.
	/// </summary>
	string					   fileName = null;
	/// <summary>
	/// Nesting depth of BeginUpdate calls; EndUpdate never lets it drop below zero.
	/// </summary>
	int						  updateLevel = 0;
	
	TextBuffer				   document = null;
	bool					   modified;
	/// <summary>
	/// Null means no explicit choice, and GetEncoding then falls back to the editor settings.
	/// </summary>
	Encoding	   encoding;
	
	/// <summary>
	/// The session whose editor got focus last; context-menu actions and the caret scroll in
	/// EndUpdate act on it.
	/// </summary>
	EditorSession activeTextAreaControl;
	
	EventHandler fileNameChanged;
	EventHandler activeEditorChanged;
	
	protected Dictionary<Keys, EditAction> keyBindings = new Dictionary<Keys, EditAction>();
	
	public DocumentHost()
	{
		ControlMapEditor.EnsureLoaded();
		
		SetStyle(ControlStyles.ContainerControl , true);
		
		editorHost.Dock = DockStyle.Fill;
		
		SetDocument(new TextBuffer());
		
		primaryTextArea = new EditorSession(this);
		// The primary session is active from the start, so GetActiveEditor has a value before any
		// focus event arrives.
		SetActiveTextAreaControl(primaryTextArea);
		// Focus on either session's editor makes that session the active one through
		// ActivateEditor.
		primaryTextArea.Editor().GotFocus += new EventHandler(PrimaryTextArea_GotFocus);
	
		primaryTextArea.Dock = DockStyle.Fill;
		editorHost.Controls.Add(primaryTextArea);
		OnEditorCreated(primaryTextArea);
		
		this.Controls.Add(editorHost);
		
		this.ResizeRedraw = true;
		// This is subscribed here rather than in SetDocument because the first SetDocument call
		// skips it. Later buffer swaps subscribe themselves, so each buffer gets the handler once.
		GetDocument().AddUpdateCommitted(new EventHandler<SelectionEventArgs>(TextAreaUpdatedHandler));
		// RefreshViews dereferences primaryTextArea, so it can only run after the session is
		// created above.
		RefreshViews();
		CreateContextMenuStrip();
		// One menu strip is shared by the sessions, and OpeningContextMenu recomputes its items
		// against whichever session is active.
		SetContextMenuStripForTextArea(primaryTextArea);
	}
	
	public Encoding GetEncoding()
	{
		return encoding ?? EditorSettings.GetProperties().GetEncoding();
	}
	
	public void SetEncoding(Encoding value)
	{
		encoding = value;
	}
	
	public string GetFilePath()
	{
		return fileName;
	}
	
	public void SetFilePath(string value)
	{
		// Comparison is by string value, so setting the same path again raises no FileNameChanged.
		if (fileName != value) 
		{
			fileName = value;
			OnFileNameChanged(EventArgs.Empty);
		}
	}
	
	public TextBuffer GetDocument()
	{
		return document;
	}
	
	public TextBuffer GetBuffer() => GetDocument();
	
	public TextBuffer Buffer() => GetDocument();
	
	/// <summary>
	/// The text area of the active view.
	/// </summary>
	public EditorContext GetTextArea() => GetActiveEditor().Editor();
	
	public EditorContext Editor() => GetTextArea();
	
	public EditorSession GetSession() => GetActiveEditor();
	
	public EditorSession GetView() => GetActiveEditor();
	
	public void SetDocument(TextBuffer value)
	{
		if (value == null) 
		{
			throw new ArgumentNullException(StringTable.LookupString(2070975740));
		}
		// Remember whether a buffer was already attached, because only a swap adds the commit
		// subscription here.
		bool replacing = document != null;
		if (document != null)
		{
			// Removing a fresh delegate works because delegates compare by target and method. The
			// old document then stops raising TextChanged and repaint requests on this control.
			document.RemoveTextChanged(new EventHandler<SelectionEventArgs>(DocumentAboutToBeChanged));
			document.RemoveUpdateCommitted(new EventHandler<SelectionEventArgs>(TextAreaUpdatedHandler));
		}
		document = value;
		// The undo stack is told its owning host, and Dispose resets this to null.
		document.GetUndoStack().Owner = this;
		// Buffer text changes are re-raised as this control's TextChanged through
		// DocumentAboutToBeChanged.
		document.AddTextChanged(new EventHandler<SelectionEventArgs>(DocumentAboutToBeChanged));
		if (replacing)
			document.AddUpdateCommitted(new EventHandler<SelectionEventArgs>(TextAreaUpdatedHandler));
	}
	
	public bool CanUndo()
	{
		return GetDocument().GetUndoStack().CanUndo();
	}
	
	public bool CanRedo()
	{
		return GetDocument().GetUndoStack().CanRedo();
	}
	
	[Browsable(false),
	DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public override string Text 
	{
		get 
		{
			return GetDocument().GetTextContent();
		}
		set 
		{
			GetDocument().SetTextContent(value);
		}
	}
	
	public bool IsReadOnly()
	{
		return GetDocument().IsReadOnly();
	}
	
	public void SetReadOnly(bool value)
	{
		GetDocument().SetReadOnly(value);
	}
	
	public bool IsUpdating()
	{
		return updateLevel > 0;
	}
	
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
	Browsable(false)]
	protected override Size DefaultSize 
	{
		get 
		{
			return new Size(100, 100);
		}
	}
	
	public EditorSession GetActiveEditor()
	{
		return activeTextAreaControl;
	}
	
	void SetActiveTextAreaControl(EditorSession newControl)
	{
		activeTextAreaControl = newControl;
	}
	
	public bool GetShowSpaces()
	{
		return EditorSettings.GetProperties().ShowSpaces;
	}
	
	public void SetShowSpaces(bool value)
	{
		// The flag is written to the settings object, not to this host; RefreshViews then
		// refreshes the rulers of both sessions.
		EditorSettings.GetProperties().ShowSpaces = value;
		RefreshViews();
	}
	
	public bool GetShowTabs()
	{
		return EditorSettings.GetProperties().ShowTabs;
	}
	
	public void SetShowTabs(bool value)
	{
		EditorSettings.GetProperties().ShowTabs = value;
		RefreshViews();
	}
	
	public bool GetShowEolMarker()
	{
		return EditorSettings.GetProperties().ShowEOLMarker;
	}
	
	public void SetShowEolMarker(bool value)
	{
		EditorSettings.GetProperties().ShowEOLMarker = value;
		RefreshViews();
	}
	
	public void SetShowEolMarkers(bool value) => SetShowEolMarker(value);
	
	public bool GetShowLineEndings()
	{
		return GetShowEolMarker();
	}
	
	public void SetShowLineEndings(bool value)
	{
		SetShowEolMarker(value);
	}
	
	public bool GetShowVerticalRuler()
	{
		return EditorSettings.GetProperties().ShowVerticalRuler;
	}
	
	public void SetShowVerticalRuler(bool value)
	{
		EditorSettings.GetProperties().ShowVerticalRuler = value;
		RefreshViews();
	}
	
	public bool GetShowInvalidLines()
	{
		return EditorSettings.GetProperties().ShowInvalidLines;
	}
	
	public void SetShowInvalidLines(bool value)
	{
		EditorSettings.GetProperties().ShowInvalidLines = value;
		RefreshViews();
	}
	
	bool wordWrap;
	bool toolbarVisible;
	
	/// <summary>
	/// Read by the editing actions that treat wrapped text differently; lines are drawn unwrapped.
	/// </summary>
	public bool GetWordWrap()
	{
		return wordWrap;
	}
	
	public void SetWordWrap(bool value)
	{
		wordWrap = value;
	}
	
	/// <summary>
	/// The host has no toolbar of its own; the flag is kept for the callers that ask.
	/// </summary>
	public bool IsToolbarVisible()
	{
		return toolbarVisible;
	}
	
	public void SetToolbarVisible(bool value)
	{
		toolbarVisible = value;
	}
	
	public override Font Font 
	{
		get 
		{
			return base.Font;
		}
		set 
		{
			base.Font = value;
			// A null font still reaches the base control but not the settings or font cache, which
			// keep their previous font.
			if (value != null) 
			{
				EditorSettings.GetProperties().Font = value;
				FontCache.SetBaseFont(value);
				RefreshViews();
			}
		}
	}
	
	bool showMatchingBracket;
	
	public bool GetCursorVisible()
	{
		return showMatchingBracket;
	}
	
	public void SetCursorVisible(bool value)
	{
		showMatchingBracket = value;
	}
	
	int indentationSize = 4;
	int tabIndent = 4;
	IndentStyle indentStyle = IndentStyle.Smart;
	
	public int GetTabSize()
	{
		return tabIndent;
	}
	
	public void SetTabSize(int value)
	{
		tabIndent = value;
	}
	
	public int GetIndentSize()
	{
		return indentationSize;
	}
	
	public void SetIndentSize(int value)
	{
		indentationSize = value;
	}
	
	public IndentStyle GetIndentStyle()
	{
		return indentStyle;
	}
	
	public void SetIndentStyle(IndentStyle value)
	{
		indentStyle = value;
	}
	
	public void AddFileNameChanged(EventHandler handler)
	{
		fileNameChanged += handler;
	}
	
	public void RemoveFileNameChanged(EventHandler handler)
	{
		fileNameChanged -= handler;
	}
	
	/// <summary>
	/// This is the same event that OnTextChanged raises, so subscribers also hear every buffer edit
	/// forwarded by DocumentAboutToBeChanged.
	/// </summary>
	public void AddTextChanged(EventHandler handler)
	{
		TextChanged += handler;
	}
	
	public void RemoveTextChanged(EventHandler handler)
	{
		TextChanged -= handler;
	}
	
	public void AddActiveEditorChanged(EventHandler handler)
	{
		activeEditorChanged += handler;
	}
	
	public void RemoveActiveEditorChanged(EventHandler handler)
	{
		activeEditorChanged -= handler;
	}
	
	ContextMenuStrip	 contextMenuStrip;
	ToolStripMenuItem	 contextmenuUndo;
	ToolStripMenuItem	 contextmenuRedo;
	ToolStripMenuItem	 contextmenuSelectAll;
	ToolStripMenuItem	 contextmenuCut;
	ToolStripMenuItem	 contextmenuCopy;
	ToolStripMenuItem	 contextmenuPaste;
	
	/// <summary>
	/// The items are built once. Their enabled state is not set here but each time the menu opens.
	/// </summary>
	void CreateContextMenuStrip()
	{
		contextmenuUndo					= new ToolStripMenuItem(LocalizedStrings.GetUndoText(), null, new EventHandler(ContextMenuUndo));
		contextmenuRedo					= new ToolStripMenuItem(LocalizedStrings.GetRedoText(), null, new EventHandler(ContextMenuRedo));
		contextmenuCut					= new ToolStripMenuItem(LocalizedStrings.GetCutText(), null, new EventHandler(ContextMenuCut));
		contextmenuCopy					= new ToolStripMenuItem(LocalizedStrings.GetCopyText(), null, new EventHandler(ContextMenuCopy));
		contextmenuPaste				= new ToolStripMenuItem(LocalizedStrings.GetPasteText(), null, new EventHandler(ContextMenuPaste));
		contextmenuSelectAll			= new ToolStripMenuItem(LocalizedStrings.GetSelectAllText(), null, new EventHandler(ContextMenuSelectAll));
		contextMenuStrip = new ContextMenuStrip();
		contextMenuStrip.Items.Add(contextmenuUndo);
		contextMenuStrip.Items.Add(contextmenuRedo);
		contextMenuStrip.Items.Add(new ToolStripSeparator());
		contextMenuStrip.Items.Add(contextmenuCut);
		contextMenuStrip.Items.Add(contextmenuCopy);
		contextMenuStrip.Items.Add(contextmenuPaste);
		contextMenuStrip.Items.Add(new ToolStripSeparator());
		contextMenuStrip.Items.Add(contextmenuSelectAll);
		contextMenuStrip.Opening += new CancelEventHandler(OpeningContextMenu);
		// Also set on the host itself, so right-clicking outside the editors shows the same menu.
		ContextMenuStrip = contextMenuStrip;
	}
	
	void SetContextMenuStripForTextArea(EditorSession a)
	{
		// A missing session or editor is skipped instead of throwing.
		if (a != null && a.Editor() != null)
			a.Editor().ContextMenuStrip = contextMenuStrip;
	}
	
	void OpeningContextMenu(object sender, CancelEventArgs e)
	{
		// A missing active editor counts as read-only with no selection, which leaves Select All
		// as the only item that can be enabled.
		EditorContext editor = GetActiveEditor() == null ? null : GetActiveEditor().Editor();
		bool isReadOnly = editor == null || editor.IsReadOnly();
		bool hasSelection = editor != null && editor.GetSelection().HasSelection();
		
		// Undo and Redo ask the buffer's stack, not the session, so they reflect edits made in
		// either view.
		contextmenuUndo.Enabled = !isReadOnly && GetDocument().GetUndoStack().CanUndo();
		contextmenuRedo.Enabled = !isReadOnly && GetDocument().GetUndoStack().CanRedo();
		contextmenuCut.Enabled = !isReadOnly & hasSelection;
		contextmenuCopy.Enabled = hasSelection;
		contextmenuPaste.Enabled = !isReadOnly && CanPaste();
		// Select All needs at least one character, so an empty buffer disables it.
		contextmenuSelectAll.Enabled = GetDocument() != null && GetDocument().GetTextLength() > 0;
	}
	
	/// <summary>
	/// Execute an action triggered by a context menu handler
	/// </summary>
	/// <param name="action">The action to be executed</param>
	void ExecuteContextMenuAction(EditAction action)
	{
		// Without an active session the action is dropped instead of being run against nothing.
		if (GetActiveEditor() == null)
			return;
		action.Execute(GetActiveEditor().Editor());
	}
	
	/// <summary>
	/// Determine whether we can paste data from the clipboard
	/// </summary>
	static bool CanPaste()
	{
		try
		{
			// Clipboard access can throw, for instance when another process holds the clipboard
			// open, so any failure counts as nothing to paste.
			return Clipboard.ContainsText();
		}
		catch (Exception)
		{
			return false;
		}
	}
	
	public bool SetModifiedFlag(bool value)
	{
		// Reports whether the flag actually flipped. Example: with modified false,
		// SetModifiedFlag(true) returns true and a second identical call returns false.
		bool changed = value != modified;
		modified = value;
		return changed;
	}
	
	public bool IsModified()
	{
		return modified;
	}
	
	public void BeginUpdate()
	{
		// Each call must be matched by EndUpdate. While the count is above zero, Refresh and the
		// processing of queued repaints are held back.
		updateLevel++;
	}
	
	/// <summary>
	/// Loads the file fileName
	/// </summary>
	public void LoadFile(string fileName, bool autoLoadHighlighting, bool autodetectEncoding)
	{
		// The stream is opened read-only and is closed once LoadFromStream returns or throws.
		using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read)) 
		{
			LoadFromStream(fileName, fs, autoLoadHighlighting, autodetectEncoding);
		}
	}
	
	public void LoadFromStream(string fileName, Stream stream, bool autoLoadHighlighting, bool autodetectEncoding)
	{
		// The whole load runs inside an update, so clearing and refilling the text do not repaint
		// one by one. The finally keeps the count balanced if reading throws.
		BeginUpdate();
		try
		{
		// The old text, undo history and bookmarks are dropped before reading, so a failed read
		// leaves an empty buffer.
		document.SetTextContent(string.Empty);
		document.GetUndoStack().ClearAll();
		document.GetBookmarks().Clear();
		
		if (autoLoadHighlighting) 
		{
			// A failure while choosing the highlighter or outline source is shown in a message
			// box, and the load carries on without them.
			try
			{
				document.SetHighlighter(ExtensionRegistry.GetInstance().FindByFileName(fileName));
				IOutlineSource outlineSource = null;
				// The outline source is picked by comparing the highlighter's name to fixed table
				// entries. With no highlighter, or no match, null is passed to the folding
				// manager.
				if (document.GetHighlighter() != null)
				{
					string name = document.GetHighlighter().GetName();
					if (name == StringTable.LookupString(2070971273))
					{
						outlineSource = new BraceOutlineProvider();
					}
					else if (name == StringTable.LookupString(2070971324))
					{
						outlineSource = new RegionOutlineProvider();
					}
					else if (name == StringTable.LookupString(2070971297))
					{
						outlineSource = new RegionFoldingStrategy();
					}
					else if (name == StringTable.LookupString(2070971344))
					{
						outlineSource = new XmlSyntaxChecker();
					}
				}
				document.GetFoldingManager().SetFoldingStrategy(outlineSource);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.ToString(), LocalizedStrings.GetErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
		
		if (autodetectEncoding) 
		{
			// The current encoding is given to ReadAllText as its fallback, and that same encoding
			// is then stored as the explicit one.
			Encoding defaultEncoding = GetEncoding();
			GetDocument().SetTextContent(TextFileReader.ReadAllText(stream, defaultEncoding));
			SetEncoding(defaultEncoding);
		} 
		else 
		{
			// This branch reads from stream with the current encoding.
			using (StreamReader fileReader = new StreamReader(stream, GetEncoding())) 
			{
				string content = fileReader.ReadToEnd();
				GetDocument().SetTextContent(content);
			}
		}
		
		SetFilePath(fileName);
		// Repaint requests queued by the load are discarded, and the whole view is refreshed after
		// EndUpdate instead.
		GetDocument().GetUpdateQueue().Clear();
		}
		finally
		{
			EndUpdate();
		}
		// This runs after EndUpdate because Refresh does nothing while the update count is above
		// zero.
		RefreshViews();
		Refresh();
	}
	
	public bool CanRoundTripEncoding()
	{
		// Without an explicit encoding, or with a Unicode one, no encode-and-decode check is made
		// and the answer is true.
		if (encoding == null || TextFileReader.IsUnicodeEncoding(encoding)) 
		{
			return true;
		}
		
		string currentText = document.GetTextContent();
		// The whole text is encoded, decoded and compared. Example: an accented e under ASCII
		// comes back as a substitute character, so the result is false.
		return encoding.GetString(encoding.GetBytes(currentText)) == currentText;
	}
	
	public void SaveFile(string fileName)
	{
		// FileMode.Create truncates an existing file, and the path is updated only after the write
		// returns.
		using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write)) 
		{
			WriteToStream(fs);
		}
		SetFilePath(fileName);
	}
	
	public void WriteToStream(Stream fileStream)
	{
		// The writer is flushed but not disposed, so the caller's stream stays open. The UTF-8
		// fallback covers GetEncoding returning null.
		StreamWriter stream = new StreamWriter(fileStream, GetEncoding() ?? Encoding.UTF8);
		
		foreach (TextBlock line in GetDocument().GetLineSegments())
		{
			stream.Write(GetDocument().GetText(line.GetOffset(), line.GetTextLength()));
			// Every break that starts with CR or LF is written as the configured LineTerminator.
			// Example: a line ending in CR LF has its '\r' checked and gets one terminator, so
			// mixed endings come out uniform. A line with zero break length gets none.
			if (line.GetBreakLength() > 0) 
			{
				switch (GetDocument().GetCharAt(line.GetOffset() + line.GetTextLength()))
				{
					case '\n':
					case '\r':
						stream.Write(EditorSettings.GetProperties().LineTerminator);
						break;
					default:
						throw new InvalidOperationException(LocalizedStrings.GetUnknownNewlineText());
				}
			}
		}
		stream.Flush();
	}
	
	public override void Refresh()
	{
		if (IsUpdating()) 
		{
			return;
		}
		base.Refresh();
	}
	
	public void RefreshViews()
	{
		// The second session's ruler is refreshed only when the view is split.
		primaryTextArea.RefreshRuler();
		if (secondaryTextArea != null) 
		{
			secondaryTextArea.RefreshRuler();
		}
	}
	
	public void ToggleSplitView()
	{
		if (secondaryTextArea == null) 
		{
			// A new session for the same host is docked at the bottom, with half of the host's
			// current height.
			secondaryTextArea = new EditorSession(this);
			secondaryTextArea.Dock = DockStyle.Bottom;
			secondaryTextArea.Height = Height / 2;
			secondaryTextArea.Editor().GotFocus += new EventHandler(SecondaryTextArea_GotFocus);
			
			textAreaSplitter = new Splitter();
			textAreaSplitter.BorderStyle = BorderStyle.FixedSingle;
			textAreaSplitter.Height = 8;
			textAreaSplitter.Dock = DockStyle.Bottom;
			
			// The splitter is added before the session, and WinForms docks later-added controls
			// first. The session therefore takes the bottom edge and the splitter sits between it
			// and the primary session.
			editorHost.Controls.Add(textAreaSplitter);
			editorHost.Controls.Add(secondaryTextArea);
			
			OnEditorCreated(secondaryTextArea);
			secondaryTextArea.RefreshRuler();
			SetContextMenuStripForTextArea(secondaryTextArea);
		}
		else 
		{
			// The primary session is made active before the second one is disposed, so
			// GetActiveEditor never returns the disposed session.
			ActivateEditor(primaryTextArea);
			editorHost.Controls.Remove(secondaryTextArea);
			editorHost.Controls.Remove(textAreaSplitter);
			
			secondaryTextArea.Dispose();
			textAreaSplitter.Dispose();
			secondaryTextArea = null;
			textAreaSplitter = null;
		}
	}
	
	public void Undo()
	{
		// A read-only buffer ignores undo even when history exists.
		if (GetDocument().IsReadOnly()) 
		{
			return;
		}
		if (GetDocument().GetUndoStack().CanUndo()) 
		{
			BeginUpdate();
			GetDocument().GetUndoStack().Undo();
			// The whole area is queued for repaint, and both carets are validated because undone
			// text can leave a caret past the new end.
			GetDocument().RequestUpdate(new EditRequest(RangeKind.WholeTextArea));
			primaryTextArea.Editor().ValidateCaret();
			if (secondaryTextArea != null) 
			{
				secondaryTextArea.Editor().ValidateCaret();
			}
			// EndUpdate commits the queued request and, at the outermost level, scrolls the active
			// session to its caret.
			EndUpdate();
		}
	}
	
	public void Execute() => Undo();
	
	public void Redo()
	{
		if (GetDocument().IsReadOnly()) 
		{
			return;
		}
		if (GetDocument().GetUndoStack().CanRedo()) 
		{
			BeginUpdate();
			GetDocument().GetUndoStack().Redo();
			GetDocument().RequestUpdate(new EditRequest(RangeKind.WholeTextArea));
			primaryTextArea.Editor().ValidateCaret();
			if (secondaryTextArea != null) 
			{
				secondaryTextArea.Editor().ValidateCaret();
			}
			EndUpdate();
		}
	}
	
	public void EndUpdate()
	{
		// The count is clamped at zero, so an unmatched EndUpdate cannot make it negative.
		// CommitUpdate runs on every call, but TextAreaUpdatedHandler ignores commits made while
		// still nested.
		updateLevel = Math.Max(0, updateLevel - 1);
		GetDocument().CommitUpdate();
		if (!IsUpdating()) 
		{
			GetActiveEditor().Document().ScrollToCaret();
		}
	}
	
	protected void ActivateEditor(EditorSession newControl)
	{
		// The event fires only on an actual switch, so refocusing the same session raises nothing.
		if (GetActiveEditor() != newControl)
		{
			SetActiveTextAreaControl(newControl);
			activeEditorChanged?.Invoke(this, EventArgs.Empty);
		}
	}
	
	/// <summary>
	/// Empty hook, called once for each newly created session.
	/// </summary>
	protected void OnEditorCreated(EditorSession newControl)
	{
	}
	
	void DocumentAboutToBeChanged(object sender, EventArgs e)
	{
		OnTextChanged(e);
	}
	
	protected override void Dispose(bool disposing)
	{
		if (disposing) 
		{
			// The buffer is detached from this host before the controls go away: its undo history
			// is cleared and the commit handler removed.
			GetDocument().GetUndoStack().ClearAll();
			GetDocument().RemoveUpdateCommitted(new EventHandler<SelectionEventArgs>(TextAreaUpdatedHandler));
			
			if (contextMenuStrip != null) 
			{
				contextMenuStrip.Dispose();
				contextMenuStrip = null;
			}
			
			if (editorHost != null)
			{
				if (secondaryTextArea != null) 
				{
					secondaryTextArea.Dispose();
					textAreaSplitter.Dispose();
					secondaryTextArea = null;
					textAreaSplitter = null;
				}
				
				if (primaryTextArea != null) 
				{
					primaryTextArea.Dispose();
				}
				editorHost.Dispose();
				editorHost = null;
			}
			// The highlighter and the undo owner are cleared last, after the sessions are
			// disposed.
			document.SetHighlighter(null);
			document.GetUndoStack().Owner = null;
		} 
		base.Dispose(disposing);
	}
	
	protected void OnFileNameChanged(EventArgs e)
	{
		fileNameChanged?.Invoke(this, e);
	}
	
	void TextAreaUpdatedHandler(object sender, EventArgs e)
	{
		// While an update is open, requests stay queued and are handled on the commit from the
		// outermost EndUpdate.
		if (IsUpdating())
			return;
		
		foreach (EditRequest update in GetDocument().GetUpdateQueue()) {
			// Each request kind is replayed on the primary session and, when split, on the second
			// one.
			switch (update.GetAction()) {
				case RangeKind.PositionToEnd:
					primaryTextArea.Editor().UpdateToEnd(update.GetRange().Row);
					if (secondaryTextArea != null) 
					{
						secondaryTextArea.Editor().UpdateToEnd(update.GetRange().Row);
					}
					break;
				case RangeKind.SingleLine:
				// PositionToLineEnd is treated like SingleLine, so the entire row is repainted.
				case RangeKind.PositionToLineEnd:
					primaryTextArea.Editor().UpdateLine(update.GetRange().Row);
					if (secondaryTextArea != null) 
					{
						secondaryTextArea.Editor().UpdateLine(update.GetRange().Row);
					}
					break;
				case RangeKind.SinglePosition:
					// The start and end column are the same, covering one position on the row.
					primaryTextArea.Editor().UpdateLine(update.GetRange().Row, update.GetRange().Column, update.GetRange().Column);
					if (secondaryTextArea != null) 
					{
						secondaryTextArea.Editor().UpdateLine(update.GetRange().Row, update.GetRange().Column, update.GetRange().Column);
					}
					break;
				case RangeKind.LinesBetween:
					// The range's Column and Row are passed as the two line arguments. Example:
					// Column 3 and Row 7 call UpdateLines(3, 7) on each session.
					primaryTextArea.Editor().UpdateLines(update.GetRange().Column, update.GetRange().Row);
					if (secondaryTextArea != null) 
					{
						secondaryTextArea.Editor().UpdateLines(update.GetRange().Column, update.GetRange().Row);
					}
					break;
				case RangeKind.WholeTextArea:
					primaryTextArea.Editor().Invalidate();
					if (secondaryTextArea != null) 
					{
						secondaryTextArea.Editor().Invalidate();
					}
					break;
			}
		}
		// The queue is cleared after dispatch, so the next commit does not repaint the same ranges
		// again.
		GetDocument().GetUpdateQueue().Clear();
	}
	
	void PrimaryTextArea_GotFocus(object sender, EventArgs e)
	{
		ActivateEditor(primaryTextArea);
	}
	
	void ContextMenuUndo(object sender, EventArgs e)
	{
		Undo();
	}
	
	void ContextMenuRedo(object sender, EventArgs e)
	{
		Redo();
	}
	
	void ContextMenuCut(object sender, EventArgs e)
	{
		ExecuteContextMenuAction(new CopyAction());
	}
	
	void ContextMenuCopy(object sender, EventArgs e)
	{
		ExecuteContextMenuAction(new ClipboardCopyAction());
	}
	
	void ContextMenuPaste(object sender, EventArgs e)
	{
		ExecuteContextMenuAction(new PasteAction());
	}
	
	void ContextMenuSelectAll(object sender, EventArgs e)
	{
		ExecuteContextMenuAction(new SelectAllAction());
	}
	
	void SecondaryTextArea_GotFocus(object sender, EventArgs e)
	{
		ActivateEditor(secondaryTextArea);
	}
}
