/*
 * Shows one resource entry at a time in a tab strip with preview, structured editor, script and
 * hex pages, or shows a thumbnail gallery when no entry is loaded. LoadResource swaps the entry,
 * closes any open editors, rebuilds the tab set through UpdateVisibleTabs and then fills only the
 * selected page through LoadActiveTab. The previewLoaded, editorLoaded, scriptLoaded and hexLoaded
 * flags record which pages match the current data. TrySaveCurrent writes the bytes of the most
 * relevant modified editor back into the entry and reloads every page. Preview decoding can run on
 * worker threads, and loadGeneration plus the entry reference let late results be dropped after
 * the selection changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Media;
using System.Threading.Tasks;
using System.Windows.Forms;
using Resource_Cracker.Services;
using Resource_Cracker.Editors;

/// <summary>
/// The public API numbers tab kinds 0 for preview, 1 for editor, 2 for hex and 3 for script. Most
/// public actions that change what is shown end by raising ContentChanged, so a host can requery
/// GetStatusText, the tab list and the undo/redo state.
/// </summary>
public sealed class ResourceViewer : UserControl {
	/// <summary>
	/// Only drives the caption of the preview page. Text is set when decoded content sits in the
	/// editable text editor, Gallery when thumbnails are shown, and Preview otherwise.
	/// OnCultureChanged reads it to choose which translated caption to apply.
	/// </summary>
	enum PageState {
		Preview, Text, Gallery
	}
	readonly TabControl tabs = new TabControl();
	readonly TabPage previewPage = new TabPage(LocalizedStrings.awl());
	readonly TabPage editorPage = new TabPage(LocalizedStrings.awm());
	/// <summary>
	/// Built with the other pages, but the constructor does not put it in the strip; it first
	/// appears when UpdateVisibleTabs computes a layout that includes it.
	/// </summary>
	readonly TabPage scriptPage = new TabPage(LocalizedStrings.awn());
	readonly TabPage hexPage = new TabPage(LocalizedStrings.awo());
	PageState pageState = PageState.Preview;
	readonly Panel previewPanel = new Panel();
	readonly ImageStrip imageStrip = new ImageStrip();
	readonly DocumentHost textView = new DocumentHost();
	readonly Label messageLabel = new Label();
	readonly Label warningBanner = new Label();
	/// <summary>
	/// A second view tied to textView and created in CreatePreviewPage. ApplyWordWrap decides
	/// whether it is shown from the wrap setting and whether read-only text is on screen.
	/// </summary>
	TextOverlay textOverlay;
	ToolStripButton wordWrapButton;
	ToolStripButton findTextButton;
	/// <summary>
	/// True while decoded text is shown, either read-only or in the text editor. It controls
	/// whether the word-wrap button is visible and whether string-table search applies.
	/// </summary>
	bool textShown;
	/// <summary>
	/// Set while code changes wordWrapButton.Checked, so OnWordWrapClick does not treat that change
	/// as a user click and save the setting again.
	/// </summary>
	bool updatingWordWrap;
	TextEditorPanel textEditor;
	/// <summary>
	/// The mime type textEditor was built for. ShowTextEditor reuses the editor only while the
	/// requested type matches this value.
	/// </summary>
	string textEditorMimeType;
	ResourceDocument document;
	readonly ResourceThumbnailView gallery = new ResourceThumbnailView();
	/// <summary>
	/// The category of the first gallery item. It picks the tile size when the gallery opens, and
	/// OnThumbnailSizeChanged stores a new size under it.
	/// </summary>
	LanguageGrouper.DisplayScale galleryScale = LanguageGrouper.DisplayScale.support64;
	readonly ToolStripBar previewToolbar = new ToolStripBar();
	ToolStripButton previewButton;
	ToolStripButton fitButton;
	ToolStripButton actualSizeButton;
	ToolStripButton zoomInButton;
	ToolStripButton zoomOutButton;
	ToolStripButton playSoundButton;
	ToolStripButton stopSoundButton;
	ToolStripButton testDialogButton;
	ToolStripButton openExternalButton;
	ToolStripButton playMediaButton;
	ToolStripButton stopMediaButton;
	ToolStripControlHost seekHost;
	TrackBar seekBar;
	ToolStripLabel timeLabel;
	/// <summary>
	/// True while the user drags the seek bar, so UpdateMediaControls does not move the thumb back
	/// to the playback position during the drag.
	/// </summary>
	bool seeking;
	/// <summary>
	/// When true, the zoom and fit commands go to the media player instead of the image strip.
	/// UpdatePreviewToolbar overwrites it on every call.
	/// </summary>
	bool mediaShown;
	ToolStripSplitButton exportButton;
	ToolStripLabel zoomLabel;
	ToolStripLabel statusLabel;
	SoundPlayer soundPlayer;
	readonly MediaPlayerControl mediaPlayer = new MediaPlayerControl();
	/// <summary>
	/// The structured editor on the editor tab. LoadEditor creates it and CloseEditor disposes it
	/// and sets it back to null.
	/// </summary>
	IDocumentSource editor;
	readonly Panel editorPanel = new Panel();
	readonly Label editorNotice = new Label();
	readonly ToolStripBar editorToolbar = new ToolStripBar();
	ToolStripButton editorSaveButton;
	ToolStripButton editorUndoButton;
	ToolStripButton editorRedoButton;
	ToolStripButton editorRevertButton;
	ToolStripLabel editorStatusLabel;
	TextEditorPanel scriptEditor;
	readonly Panel scriptPanel = new Panel();
	readonly ToolStripBar scriptToolbar = new ToolStripBar();
	ToolStripButton scriptSaveButton;
	ToolStripButton scriptUndoButton;
	ToolStripButton scriptRedoButton;
	bool scriptLoaded;
	readonly HexEditorControl hexEditor = new HexEditorControl();
	readonly ToolStripBar hexToolbar = new ToolStripBar();
	ToolStripTextBox offsetBox;
	ToolStripButton hexSaveButton;
	ToolStripButton hexUndoButton;
	ToolStripButton hexRedoButton;
	ToolStripButton groupingButton;
	ToolStripLabel hexStatusLabel;
	/// <summary>
	/// Null means no entry is loaded. In that state only the preview tab remains and it shows
	/// either a message or the gallery.
	/// </summary>
	ResourceEntry5 resource;
	/// <summary>
	/// These flags say whether each page already reflects the current entry. LoadActiveTab rebuilds
	/// a page only when its flag is false, and ReloadAll and LoadResource clear the flags to force
	/// that rebuild.
	/// </summary>
	bool previewLoaded;
	bool editorLoaded;
	bool hexLoaded;
	/// <summary>
	/// Set only while TrySaveCurrent writes data into the entry. OnResourceChanged checks it so
	/// that the save's own change notification does not start a second reload.
	/// </summary>
	bool savingData;
	/// <summary>
	/// Set while tabs are added, removed or reordered in code. OnTabSelected checks it so that
	/// passing through intermediate selections does not load pages.
	/// </summary>
	bool switchingTabs;
	/// <summary>
	/// LoadResource sets this for a newly loaded entry, and the next UpdateVisibleTabs call
	/// consumes it once. Later calls, for example after an editor fails to load, then keep the
	/// user's selection.
	/// </summary>
	bool chooseDefaultTab;
	/// <summary>
	/// Text search and hex search use separate option objects, so each keeps its own settings
	/// between searches.
	/// </summary>
	readonly FormatOptions textFindOptions = new FormatOptions();
	readonly FormatOptions hexFindOptions = new FormatOptions();
	/// <summary>
	/// The tab kind that was active when ShowSingleTab collapsed the strip. The next
	/// UpdateVisibleTabs call uses it to reopen the same kind of tab for the new entry.
	/// </summary>
	int lastTabKind;
	/// <summary>
	/// Incremented by each LoadPreview call. Asynchronous continuations compare the number they
	/// captured against it and drop their result if a newer preview load has started.
	/// </summary>
	int loadGeneration;
	public ResourceViewer() {
		this.Dock = DockStyle.Fill;
		CreatePreviewPage();
		CreateEditorPage();
		CreateScriptPage();
		CreateHexPage();
		tabs.Dock = DockStyle.Fill;
		tabs.Padding = new Point(10, 7);
		// The script page is left out here; UpdateVisibleTabs rebuilds the set as soon as an entry
		// is loaded.
		tabs.TabPages.AddRange(new TabPage[] {
			previewPage,
			editorPage,
			hexPage
		});
		// Selecting blocks other tabs while no entry is loaded. Deselecting can refuse to leave a
		// tab whose edits were not saved. Selected builds the newly shown page.
		tabs.Selecting += new TabControlCancelEventHandler(OnTabSelecting);
		tabs.Selected += new TabControlEventHandler(OnTabSelected);
		tabs.Deselecting += new TabControlCancelEventHandler(OnTabDeselecting);
		this.Controls.Add(tabs);
		// This handler is registered globally, so Dispose removes it again.
		LocalizationHelper.AddCultureChangedHandler(new EventHandler(OnCultureChanged));
		// Starts in the empty state: a single preview tab that shows the no-resource message.
		LoadResource((ResourceEntry5)null);
	}
	void OnCultureChanged(object sender, EventArgs e) {
		// The culture event can arrive after this control is disposed, because the handler is
		// registered globally; touching controls at that point would fail.
		if (IsDisposed) return;
		editorPage.Text = LocalizedStrings.awm();
		scriptPage.Text = LocalizedStrings.awn();
		hexPage.Text = LocalizedStrings.awo();
		// The preview caption depends on what the page currently shows, so it is chosen from
		// pageState rather than reset to one fixed string.
		previewPage.Text = this.pageState == PageState.Text ? LocalizedStrings.awj() : this.pageState == PageState.Gallery ? LocalizedStrings.awp() : LocalizedStrings.awl();
		LocalizationHelper.TranslateToolStrip(previewToolbar);
		LocalizationHelper.TranslateToolStrip(editorToolbar);
		LocalizationHelper.TranslateToolStrip(scriptToolbar);
		LocalizationHelper.TranslateToolStrip(hexToolbar);
		if (editor != null) LocalizationHelper.TranslateControl(editor.AsControl());
		if (scriptEditor != null) LocalizationHelper.TranslateControl(scriptEditor);
		if (textEditor != null) LocalizationHelper.TranslateControl(textEditor);
		UpdateWarningBanner();
		if (IsGalleryShown()) UpdateGalleryToolbar();
		UpdateEditorToolbar();
		UpdateHexToolbar();
		UpdateScriptToolbar();
		UpdateMediaControls();
		(editor as BinaryDocumentView)?.OnLanguageChanged();
		scriptEditor?.OnLanguageChanged();
		textEditor?.OnLanguageChanged();
		tabs.Invalidate();
		// Tab captions changed, so hosts that mirror them get a chance to redraw.
		ContentChanged?.Invoke(this, EventArgs.Empty);
	}
	/// <summary>
	/// Raised after the tab content has changed, after an edit, undo or redo.
	/// </summary>
	public void AddContentChanged(EventHandler handler) {
		ContentChanged += handler;
	}
	public void RemoveContentChanged(EventHandler handler) {
		ContentChanged -= handler;
	}
	/// <summary>
	/// Raised when the current resource data has been saved.
	/// </summary>
	public void AddSaved(EventHandler handler) {
		Saved += handler;
	}
	public void RemoveSaved(EventHandler handler) {
		Saved -= handler;
	}
	/// <summary>
	/// Raised when an item in the gallery is activated.
	/// </summary>
	public void AddContentChanged(EventHandler<ResourceEntry5> handler) {
		GalleryItemActivated += handler;
	}
	public void RemoveContentChanged(EventHandler<ResourceEntry5> handler) {
		GalleryItemActivated -= handler;
	}
	/// <summary>
	/// These events are private and can only be reached through the Add and Remove methods above.
	/// </summary>
	event EventHandler ContentChanged;
	event EventHandler Saved;
	event EventHandler<ResourceEntry5> GalleryItemActivated;
	public ResourceThumbnailView GetGalleryView() {
		return gallery;
	}
	public ResourceEntry5 GetResource() {
		return resource;
	}
	/// <summary>
	/// The gallery counts as shown only when no entry is loaded; loading an entry runs LoadPreview,
	/// which hides and clears the gallery.
	/// </summary>
	public bool IsGalleryShown() => resource == null && gallery.Visible;
	/// <summary>
	/// Also returns 0 when no tab is selected, which can happen briefly while UpdateVisibleTabs
	/// reorders pages.
	/// </summary>
	public int GetActiveTabKind() => tabs.SelectedTab == editorPage ? 1 : tabs.SelectedTab == scriptPage ? 3 : tabs.SelectedTab == hexPage ? 2 : 0;
	/// <summary>
	/// Falls back when the requested page is not in the strip. Kind 0 on a script-only layout goes
	/// to the script page. Kind 1 or 3 goes to hex when hex is present. Anything else is ignored.
	/// </summary>
	public void SelectTabKind(int kind) {
		var page = kind == 3 ? scriptPage : kind == 1 ? editorPage : kind == 2 ? hexPage : previewPage;
		if (!tabs.TabPages.Contains(page)) {
			if (kind == 0 && IsScriptTabOnly()) {
				page = scriptPage;
			} else if ((kind == 1 || kind == 3) && tabs.TabPages.Contains(hexPage)) {
				page = hexPage;
			} else {
				return;
			}
		}
		// The tab is assigned only when it differs, so no needless Selecting, Deselecting or
		// Selected round runs, with the save it may trigger.
		if (tabs.SelectedTab != page) tabs.SelectedTab = page;
	}
	public bool IsScriptTabOnly() => tabs.TabPages.Contains(scriptPage) && !tabs.TabPages.Contains(previewPage);
	public int GetTabCount() {
		return tabs.TabPages.Count;
	}
	public string GetTabText(int index) {
		return tabs.TabPages[index].Text ?? string.Empty;
	}
	public int GetTabKindAt(int index) {
		TabPage page = tabs.TabPages[index];
		if (page == editorPage) return 1;
		if (page == scriptPage) return 3;
		if (page == hexPage) return 2;
		return 0;
	}
	public bool IsTabIndexSelected(int index) {
		return tabs.SelectedIndex == index;
	}
	public void SelectTabIndex(int index) {
		// An out-of-range index, or the index already selected, leaves the selection alone instead
		// of throwing or firing events.
		if (index < 0 || index >= tabs.TabPages.Count || tabs.SelectedIndex == index) return;
		tabs.SelectedIndex = index;
	}
	public void SelectNextTab() {
		if (tabs.TabPages.Count == 0) return;
		// Wraps around to the first tab. For example, with three tabs and index 2 selected it
		// moves to 0, and with no selection (-1) it moves to 0.
		int index = tabs.SelectedIndex + 1;
		if (index >= tabs.TabPages.Count) index = 0;
		tabs.SelectedIndex = index;
	}
	/// <summary>
	/// Reports whether undo is possible: the active tab's own undo first, then the project-level
	/// undo for the entry. The undo buttons on every toolbar use it for their enabled state.
	/// </summary>
	public bool CanSaveResource() {
		return CanUndoActive() || resource != null && resource.CanUndo();
	}
	/// <summary>
	/// The redo counterpart of CanSaveResource: the active tab's redo first, then the project-level
	/// redo for the entry.
	/// </summary>
	public bool CanExportResource() {
		return CanRedoActive() || resource != null && resource.CanRedo();
	}
	public string GetStatusText() {
		if (resource == null) return string.Empty;
		if (GetActiveTabKind() == 2) return hexEditor.GetStatusText();
		// On the preview tab with images this formats the selected image's width and height and
		// the zoom as a percentage. For example, a 32×32 icon at Zoom 1.5 passes 32, 32 and 150.
		if (GetActiveTabKind() == 0 && imageStrip.Visible && imageStrip.HasItems) {
			Bitmap image = imageStrip.SelectedImage;
			return string.Format(StringTable.epw(2071034438), image.Width, image.Height, imageStrip.Zoom * 100f);
		}
		return string.Empty;
	}
	public void ShowSingleTab() {
		// Already collapsed to just the preview page, so the remembered tab kind is left
		// unchanged.
		if (tabs.TabPages.Count == 1 && tabs.TabPages[0] == previewPage) return;
		this.lastTabKind = GetActiveTabKind();
		switchingTabs = true;
		try {
			if (!tabs.TabPages.Contains(previewPage)) tabs.TabPages.Insert(0, previewPage);
			// The preview page is selected before the others are removed, so removing the selected
			// page never makes the control pick some other tab.
			if (tabs.SelectedTab != previewPage) tabs.SelectedTab = previewPage;
			// Removal runs backwards so that earlier indexes stay valid as pages are deleted.
			for (int i = tabs.TabPages.Count - 1; i >= 0; i--) {
				if (tabs.TabPages[i] != previewPage) tabs.TabPages.RemoveAt(i);
			}
		} finally {
			switchingTabs = false;
		}
	}

	public void UpdateVisibleTabs() {
		// The editor tab is offered for resource types the factory knows, except those it routes
		// to an HTML view.
		bool hasEditor = resource != null && ResourceEditorFactory.IsKnownResourceType(resource) && !ResourceEditorFactory.RequiresHtmlView(resource);
		// The script tab needs a type the text writer supports, plus either a message table or an
		// entry that parses into a resource object.
		bool hasScript = resource != null && ResourceTextWriter.IsResourceTypeSupported(resource.GetResourceType()) && (resource.GetResourceType() == Win32Resources.ResourceTypes.RT_MESSAGETABLE || resource.TryGetResource() != null);
		// When cached info exists for a scriptable entry, the preview page is dropped and the
		// script page leads the layout.
		bool scriptOnly = hasScript && ResourceInfoCache.HasCachedInfo(resource);
		TabPage[] layout = GetTabLayout(hasEditor, hasScript, scriptOnly);
		bool collapsed = !tabs.TabPages.Contains(hexPage);
		bool chooseDefault = chooseDefaultTab;
		// The flag is cleared before any tab switch, so a nested call made while this one runs
		// cannot apply a default tab a second time.
		chooseDefaultTab = false;
		TabPage defaultTab = chooseDefault ? ChooseDefaultTab(hasEditor, hasScript, scriptOnly, collapsed, layout) : null;
		// The strip already matches the layout, so only the default tab, if one was chosen, needs
		// to be applied.
		if (HasTabLayout(layout)) {
			if (defaultTab != null && tabs.SelectedTab != defaultTab) tabs.SelectedTab = defaultTab;
			return;
		}
		// Remembered before the strip changes, because removing pages can move the selection.
		TabPage selected = tabs.SelectedTab;
		switchingTabs = true;
		try {
			foreach (TabPage page in layout) {
				if (!tabs.TabPages.Contains(page))
					tabs.TabPages.Add(page);
			}
			// Backwards again so that indexes stay valid. If the selected page is about to go, the
			// selection moves to the first layout page first.
			for (int i = tabs.TabPages.Count - 1; i >= 0; i--) {
				if (Array.IndexOf(layout, tabs.TabPages[i]) < 0) {
					if (tabs.SelectedTab == tabs.TabPages[i])
						tabs.SelectedTab = layout[0];
					tabs.TabPages.RemoveAt(i);
				}
			}
			// Pages are moved one at a time into their layout position; after the earlier add and
			// remove loops every layout page is present, so IndexOf never returns -1 here. Under
			// Mono the selected index does not follow a moved page, and a change of selection
			// hides the page at the old index, so the selection leaves the strip while pages move
			// and comes back to the shown page, which the change to the target below then hides.
			TabPage shown = tabs.SelectedTab;
			tabs.SelectedIndex = -1;
			for (int position = 0; position < layout.Length; position++) {
				int i = tabs.TabPages.IndexOf(layout[position]);
				if (i != position) {
					tabs.TabPages.RemoveAt(i);
					tabs.TabPages.Insert(position, layout[position]);
				}
			}
			tabs.SelectedTab = shown;
			// The target is chosen in this order. A default tab from a fresh load wins. Otherwise,
			// a strip that was collapsed reopens lastTabKind; for example, kind 1 reopens the
			// editor if the entry has one and otherwise goes to layout[0]. Otherwise the previous
			// selection stays when it is still present.
			TabPage target = selected;
			if (defaultTab != null) {
				target = defaultTab;
			} else if (collapsed) {
				target = (lastTabKind == 1 && hasEditor)
					? editorPage
					: lastTabKind == 2 ? hexPage : (lastTabKind == 3 && hasScript) ? scriptPage : layout[0];
			} else if (target == null || !tabs.TabPages.Contains(target)) {
				target = layout[0];
			}
			if (tabs.TabPages.Contains(target) && tabs.SelectedTab != target) tabs.SelectedTab = target;
		} finally {
			switchingTabs = false;
		}
	}
	/// <summary>
	/// Chooses the tab to select for a newly loaded resource, following the default editor setting.
	/// </summary>
	TabPage ChooseDefaultTab(bool hasEditor, bool hasScript, bool scriptOnly, bool collapsed, TabPage[] layout) {
		EditorTabPreference preference = AppSettings.Current.DefaultEditorMode(resource);
		TabPage preferred = GetPreferredTab(preference, hasEditor, hasScript, scriptOnly);
		if (preferred != null) return preferred;
		return collapsed ? null : layout[0];
	}
	/// <summary>
	/// Preview and Text both map to the preview page, but script-only layouts have no preview page,
	/// so those settings return null there. Hex is in every layout and is always available.
	/// </summary>
	TabPage GetPreferredTab(EditorTabPreference preference, bool hasEditor, bool hasScript, bool scriptOnly) {
		switch (preference) {
		case EditorTabPreference.Preview:
		case EditorTabPreference.Text:
			return scriptOnly ? null : previewPage;
		case EditorTabPreference.Editor:
			return hasEditor ? editorPage : null;
		case EditorTabPreference.Script:
			return hasScript ? scriptPage : null;
		case EditorTabPreference.Hex:
			return hexPage;
		default:
			return null;
		}
	}
	/// <summary>
	/// Six layouts are possible. Preview leads unless the layout is script-only, script comes
	/// before editor, and hex is always last. For example, hasScript without hasEditor and not
	/// script-only gives preview, script, hex.
	/// </summary>
	TabPage[] GetTabLayout(bool hasEditor, bool hasScript, bool scriptOnly) {
		if (scriptOnly) return hasEditor ? new TabPage[] { scriptPage, editorPage, hexPage } : new TabPage[] { scriptPage, hexPage };
		else return hasScript && hasEditor
			? new TabPage[] { previewPage, scriptPage, editorPage, hexPage }
			: (hasScript
				? new TabPage[] { previewPage, scriptPage, hexPage }
				: (hasEditor ? new TabPage[] { previewPage, editorPage, hexPage } : new TabPage[] { previewPage, hexPage }));
	}
	/// <summary>
	/// An order-sensitive comparison, so the same pages in a different order count as a mismatch
	/// and UpdateVisibleTabs reorders them.
	/// </summary>
	bool HasTabLayout(TabPage[] layout) {
		if (tabs.TabPages.Count != layout.Length) return false;
		for (int i = 0; i < layout.Length; i++) {
			if (tabs.TabPages[i] != layout[i]) return false;
		}
		return true;
	}
	/// <summary>
	/// Shows the given resources as thumbnails in the gallery.
	/// </summary>
	public void ShowGallery(IList<ResourceEntry5> items, Image image) {
		// Unloading the entry first makes IsGalleryShown true and collapses the strip to the
		// preview page, which is why index 0 is the preview below.
		if (resource != null) LoadResource((ResourceEntry5)null);
		using (WindowRedraw.SuspendRedraw(this)) {
			tabs.SelectedIndex = 0;
			// LoadPreview hides the gallery and clears its items, so it has to run before the new
			// items are loaded and not after.
			if (!previewLoaded) LoadPreview();
			messageLabel.Visible = false;
			// An empty list falls back to the default scale because there is no first item to
			// categorize.
			galleryScale = items.Count > 0 ? LanguageGrouper.ResourceCategoryOf(items[0]) : LanguageGrouper.DisplayScale.support64;
			pageState = PageState.Gallery;
			previewPage.Text = LocalizedStrings.awp();
			gallery.LoadItems(items, image, LanguageGrouper.TileSizeFor(galleryScale));
			gallery.Visible = true;
			UpdateGalleryToolbar();
		}
		ContentChanged?.Invoke(this, EventArgs.Empty);
	}
	/// <summary>
	/// Brings the pages that are already loaded up to date after the entry's data changed. A hex
	/// page with pending edits is marked unloaded instead of patched, an unmodified editor is
	/// refreshed in place, and a modified one is reopened.
	/// </summary>
	public void ApplyResourceChanges() {
		if (resource == null) return;
		using (WindowRedraw.SuspendRedraw(this)) {
			if (hexLoaded) {
				if (hexEditor.HasChanges()) {
					hexLoaded = false;
				} else {
					hexEditor.UpdateData(resource.GetCachedBytes());
				}
			}
			if (editorLoaded && editor != null) {
				try {
					if (editor.IsModified) {
						editor.Open(resource);
					} else {
						editor.Refresh();
					}
					UpdateEditorToolbar();
				} catch (Exception) {
					CloseEditor();
					editorLoaded = false;
				}
			}
			if (textEditor != null) {
				try {
					textEditor.Open(resource);
				} catch (Exception) {
					CloseTextEditor();
				}
			}
			if (scriptLoaded && scriptEditor != null) {
				try {
					scriptEditor.Open(resource);
					UpdateScriptToolbar();
				} catch (Exception) {
					CloseScript();
					scriptLoaded = false;
				}
			}
			// Pages that were marked unloaded above are rebuilt here only if they are the active
			// tab; the others wait until they are selected.
			LoadActiveTab();
		}
		ContentChanged?.Invoke(this, EventArgs.Empty);
	}
	/// <summary>
	/// Runs after a save and after outside changes to the entry. Preview and hex are only marked
	/// stale and rebuilt lazily. The text, script and structured editors that are open are reopened
	/// right away so they show the new data.
	/// </summary>
	void ReloadAll() {
		using (WindowRedraw.SuspendRedraw(this)) {
			mediaPlayer.CloseMedia();
			previewLoaded = hexLoaded = false;
			if (textEditor != null && resource != null) {
				try {
					textEditor.Open(resource);
				} catch (Exception) {
					CloseTextEditor();
				}
			}
			if (scriptLoaded && scriptEditor != null && resource != null) {
				try {
					scriptEditor.Open(resource);
				} catch (Exception) {
					CloseScript();
					scriptLoaded = false;
				}
			}
			if (editorLoaded && editor != null && resource != null) {
				try {
					editor.Open(resource);
					UpdateEditorToolbar();
				} catch (Exception) {
					CloseEditor();
					editorLoaded = false;
				}
			} else {
				CloseEditor();
				editorLoaded = false;
			}
			LoadActiveTab();
		}
		ContentChanged?.Invoke(this, EventArgs.Empty);
	}
	/// <summary>
	/// Only the selected page is built; other pages load when OnTabSelected fires for them.
	/// </summary>
	void LoadActiveTab() {
		switch (GetActiveTabKind()) {
		case 0:
			if (!previewLoaded)
				LoadPreview();
			break;
		case 1:
			if (!editorLoaded)
				LoadEditor();
			break;
		case 3:
			if (!scriptLoaded)
				LoadScript();
			break;
		case 2:
			if (!hexLoaded)
				LoadHex();
			break;
		default:
			return;
		}
	}
	void LoadPreview() {
		// The flag is set before any await-like path starts, so a nested LoadActiveTab during this
		// load does not start a second preview load.
		previewLoaded = true;
		StopSound();
		mediaPlayer.CloseMedia();
		mediaShown = false;
		// Each call invalidates every pending continuation. For example, entry A starts decoding
		// with generation 5, then the user picks entry B and generation becomes 6; A's
		// continuation sees 5 ≠ 6 and does nothing.
		int generation = ++this.loadGeneration;
		ResourceEntry5 current = resource;
		// Every child of the preview panel is reset to hidden first, so exactly one view is made
		// visible by whichever branch below succeeds.
		previewPanel.SuspendLayout();
		imageStrip.Visible = false;
		textShown = false;
		CloseTextEditor();
		textView.Visible = false;
		if (textOverlay != null) textOverlay.ShowEditor(false, false);
		messageLabel.Visible = false;
		UpdateWarningBanner();
		mediaPlayer.Visible = false;
		if (gallery.GetItemCount() > 0) gallery.ClearItems();
		gallery.Visible = false;
		previewPanel.ResumeLayout(false);
		if (current == null) {
			ShowMessage(LocalizedStrings.aws());
			UpdatePreviewToolbar(false, false, false, false, string.Empty, false);
			return;
		}
		// If the hover preview has not finished, a placeholder message is shown and LoadPreview
		// runs again on the UI thread once it completes, subject to the same generation and entry
		// checks.
		var hoverTask = HoverPreview.WriteAsync(current);
		if (!hoverTask.IsCompleted) {
			ShowMessage(LocalizedStrings.awt());
			UpdatePreviewToolbar(false, false, false, false
				, string.Format(LocalizedStrings.boe(), current.GetData().Length), false);
			hoverTask.ContinueWith(task => {
				if (task.IsFaulted || generation != this.loadGeneration || current != this.resource)
					return;
				LoadPreview();
			}, TaskScheduler.FromCurrentSynchronizationContext());
			return;
		}
		// Entries whose memory flags say their data is unavailable or unreadable get a message
		// before any decoding is tried.
		if (current.GetMemoryFlags() == ItemFlags.Unavailable) {
			ShowMessage(LocalizedStrings.bsq());
			UpdatePreviewToolbar(false, false, false, false, string.Empty, false);
			return;
		} else if (current.GetMemoryFlags() == ItemFlags.Unreadable) {
			ShowMessage(LocalizedStrings.bsr());
			UpdatePreviewToolbar(false, false, false, false, string.Empty, false);
			return;
		}
		if (ResourceImageHelper.CanRender(current)) {
			var blob = IconRenderer.GetBlob(current);
			// A cache hit shows the images synchronously. Otherwise rendering runs on the thread
			// pool and the continuation reads the cache again. If nothing was cached, the loading
			// message stays.
			if (BitmapCache.TryGetCachedBitmaps(blob, out List<KeyValuePair<string, Bitmap>> bitmaps, out string info)) {
				// Already decoded: display synchronously
				ShowBitmaps(bitmaps, info);
				return;
			}
			ShowMessage(LocalizedStrings.awt());
			UpdatePreviewToolbar(true, false, false, false, string.Empty, false);
			Task.Run(() => BitmapCache.RenderAndCache(current, blob)).ContinueWith(task => {
				// The user may have switched to another resource while the images were decoded
				if (task.IsFaulted || generation != this.loadGeneration || current != this.resource)
					return;
				if (BitmapCache.TryGetCachedBitmaps(blob, out List<KeyValuePair<string, Bitmap>> rendered, out string renderedInfo))
					ShowBitmaps(rendered, renderedInfo);
			}, TaskScheduler.FromCurrentSynchronizationContext());
			return;
		}
		ResourceKind kind = MediaSniffer.DetectFormat(current.GetData());
		// hasEditor is true only when the data sniffs as a known kind, the type id is unknown, and
		// the entry still parses. In that case the media branches are skipped.
		bool hasEditor = kind != ResourceKind.None && ResourceFactory.IsUnknownResource(current.GetTypeId()) && current.TryGetResource() != null;
		if (kind != ResourceKind.None && !hasEditor) {
			// Known formats and MIDI go to the media player. An unsupported kind only offers
			// opening externally. Wave data gets the sound play and stop buttons.
			if (MediaSniffer.IsKnownFormat(kind) || kind == ResourceKind.Midi) {
				ShowMedia(current, kind);
				return;
			} else if (kind == ResourceKind.Unsupported) {
				var description = string.Format(StringTable.epw(2071034769)
					, MediaSniffer.GetFormatMimeType(kind), current.GetData().Length);
				ShowMessage(description + StringTable.epw(2071034761));
				UpdatePreviewToolbar(false, false, false, true, description, false);
				return;
			} else if (kind == ResourceKind.Wave) {
				ShowMessage(string.Format(LocalizedStrings.aww(), current.GetData().Length));
				UpdatePreviewToolbar(false, true, false, true
					, string.Format(LocalizedStrings.boe(), current.GetData().Length), false);
				return;
			}
		}
		string extension = ResourceNames.GetDataKind(current);
		// Two more data kinds, named by the entry's extension, get fixed messages. The first
		// behaves like wave data with sound buttons. The other two only offer opening externally,
		// with a caption that names which one it is.
		if (extension == StringTable.epw(2071004011)) {
			ShowMessage(string.Format(LocalizedStrings.aww(), current.GetData().Length));
			UpdatePreviewToolbar(false, true, false, true
				, string.Format(LocalizedStrings.boe(), current.GetData().Length), false);
			return;
		} else if (extension == StringTable.epw(2071004029) || extension == StringTable.epw(2071003960)) {
			ShowMessage(string.Format(LocalizedStrings.awz(), extension == StringTable.epw(2071004029) ? LocalizedStrings.awx() : LocalizedStrings.awy(), current.GetData().Length));
			UpdatePreviewToolbar(false, false, false, true, string.Format(LocalizedStrings.boe(), current.GetData().Length), false);
			return;
		}
		// Form resources are rendered as an image together with their ancestors. Any exception
		// falls through to the text decoding below instead of stopping the preview.
		if (DelphiFormReader.IsFormResource(current)) {
			try {
				var form = DelphiFormReader.ReadFormWithAncestors(current);
				var rendered = NameHelper.RenderForm(form);
				string title = form.Name + (string.IsNullOrEmpty(form.Description)
					? string.Empty
					: StringTable.epw(2071040393) + form.Description);
				ShowBitmaps(new List<KeyValuePair<string, Bitmap>> {
					new KeyValuePair<string, Bitmap>(StringTable.epw(2071034824), rendered.Image)
				}, title);
				// The image was handed to the strip, so it is detached before the render result is
				// disposed; otherwise the bitmap on screen would be disposed with it.
				rendered.Image = null;
				rendered.Dispose();
				return;
			} catch (Exception) {
			}
		}
		// Info that is already cached is shown at once; only a cache miss pays for decoding on a
		// worker thread.
		if (ResourceInfoCache.TryGetInfoDetailed(current, out string text, out string mimeType, out _, out bool editable) && text != null) {
			ShowDecoded(current, text, mimeType, current.GetResourceType() == Win32Resources.ResourceTypes.RT_DIALOG, editable);
			return;
		}
		ShowMessage(LocalizedStrings.awt());
		UpdatePreviewToolbar(false, false, false, false, string.Format(LocalizedStrings.boe(), current.GetData().Length), false);
		Task.Run(() => DecodeContent(current)).ContinueWith(task => {
			if (task.IsFaulted || generation != this.loadGeneration || current != this.resource)
				return;
			var result = task.Result;
			if (result != null)
				ShowDecoded(current, result.Content, result.MimeType, result.IsDialog, result.CanEdit);
		}, TaskScheduler.FromCurrentSynchronizationContext());
	}
	/// <summary>
	/// Decodes the resource data on a worker thread, no UI is touched.
	/// </summary>
	static LoadResult DecodeContent(ResourceEntry5 entry) {
		var text = ResourceInfoCache.GetInfoDetailed(entry, out string mimeType, out string unused, out bool editable);
		if (text != null) {
			return new LoadResult { Content = text, MimeType = mimeType, IsDialog = entry.GetResourceType() == Win32Resources.ResourceTypes.RT_DIALOG, CanEdit = editable };
		} else if (ResourceFactory.IsUnknownResource(entry.GetTypeId())) {
			var result = new LoadResult();
			result.Content = StringTable.epw(2071034867) + LocalizedStrings.bss() + StringTable.epw(2071034853) + ResourceNames.GetTypeName(entry.GetTypeId()) + StringTable.epw(2071035149) + ResourceInfoCache.GetText(entry.GetData(), 4, 5000);
			result.MimeType = StringTable.epw(2071053810);
			return result;
		} else {
			var result = new LoadResult();
			result.Content = string.Format(StringTable.epw(2071034857), entry.GetData().Length, ResourceInfoCache.GetText(entry.GetData(), 4, 5000));
			result.MimeType = StringTable.epw(2071053810);
			return result;
		}
	}
	/// <summary>
	/// Editable content goes to the text editor and the page caption switches to the Text form.
	/// Otherwise any text editor is closed and the read-only view is filled. A null mime type falls
	/// back to the default one.
	/// </summary>
	void ShowDecoded(ResourceEntry5 entry, string text, string mimeType, bool isDialog, bool editable) {
		if (editable) {
			ShowTextEditor(entry, mimeType ?? StringTable.epw(2071053810));
			pageState = PageState.Text;
			previewPage.Text = LocalizedStrings.awj();
		} else {
			CloseTextEditor();
			ShowText(text ?? string.Empty, mimeType ?? StringTable.epw(2071053810));
			pageState = PageState.Preview;
			previewPage.Text = LocalizedStrings.awl();
		}
		UpdatePreviewToolbar(false, false, isDialog, false, string.Format(LocalizedStrings.boe(), entry.GetData().Length), false);
	}
	void ShowTextEditor(ResourceEntry5 entry, string mimeType) {
		textView.Visible = false;
		if (textOverlay != null) textOverlay.ShowEditor(false, false);
		imageStrip.Clear();
		messageLabel.Visible = false;
		textShown = true;
		// A new editor is built only when none exists or the mime type changed; otherwise the
		// existing one is reused and reopened on the entry.
		if (textEditor == null || textEditorMimeType != mimeType) {
			CloseTextEditor();
			textEditorMimeType = mimeType;
			textEditor = new TextEditorPanel(mimeType, mimeType == StringTable.epw(2071063566));
			textEditor.Dock = DockStyle.Fill;
			textEditor.Subscribe(new EventHandler(OnTextEditorChanged));
			previewPanel.Controls.Add(textEditor);
		}
		textEditor.Visible = true;
		// The preview panel stacks several views docked to fill, so the z-order decides which one
		// is seen on top.
		textEditor.BringToFront();
		textEditor.Open(entry);
		ApplyWordWrap();
	}
	void CloseTextEditor() {
		if (textEditor == null) return;
		previewPanel.Controls.Remove(textEditor);
		textEditor.Dispose();
		textEditor = null;
		// Clearing the mime type makes the next ShowTextEditor call build a new editor instead of
		// reusing a disposed reference.
		textEditorMimeType = null;
	}
	/// <summary>
	/// On a load failure the player stays hidden and the exception text is shown, but the toolbar
	/// still gets media mode so the play buttons reflect that the player has no content.
	/// </summary>
	void ShowMedia(ResourceEntry5 entry, ResourceKind kind) {
		string description = string.Format(StringTable.epw(2071034769), MediaSniffer.GetFormatMimeType(kind), entry.GetData().Length);
		imageStrip.Clear();
		try {
			mediaPlayer.LoadMedia(entry.GetData(), MediaSniffer.GetFormatDescription(kind), MediaSniffer.IsKnownFormat(kind));
			mediaPlayer.Visible = true;
			messageLabel.Visible = false;
			mediaShown = true;
			UpdatePreviewToolbar(false, false, false, true, description, true);
		} catch (Exception ex) {
			mediaPlayer.Visible = false;
			mediaShown = true;
			ShowMessage(description + StringTable.epw(2071034696) + ex.Message);
			UpdatePreviewToolbar(false, false, false, true, description, true);
		}
	}
	void ShowBitmaps(List<KeyValuePair<string, Bitmap>> bitmaps, string info) {
		// The fit mode is set before the images so that the first layout of the new images already
		// uses it.
		imageStrip.SetZoomMode(GetFitMode(resource));
		imageStrip.SetImages(bitmaps);
		imageStrip.Visible = true;
		messageLabel.Visible = false;
		UpdatePreviewToolbar(true, false, false, false, info, false);
	}
	BitmapFitMode GetFitMode(ResourceEntry5 entry) {
		// Icons and cursors have their own fit settings. Any stored value outside 0–2 falls back
		// to 0; for example, a stored 5 becomes mode 0.
		int mode = AppSettings.Current.BitmapPreviewFit;
		if (entry != null) {
			switch (entry.GetResourceType()) {
				case Win32Resources.ResourceTypes.RT_ICON:
				case Win32Resources.ResourceTypes.RT_GROUP_ICON:
				case Win32Resources.ResourceTypes.RT_ANIICON:
					mode = AppSettings.Current.IconPreviewFit;
					break;
				case Win32Resources.ResourceTypes.RT_CURSOR:
				case Win32Resources.ResourceTypes.RT_GROUP_CURSOR:
				case Win32Resources.ResourceTypes.RT_ANICURSOR: {
					mode = AppSettings.Current.CursorPreviewFit;
					break;
				}
			}
		}
		if (mode < 0 || mode > 2) mode = 0;
		return (BitmapFitMode)mode;
	}
	void UpdatePreviewToolbar(bool zoom, bool sound, bool dialog, bool openExternal,
		string status, bool media) {
		// Every call overwrites mediaShown, so a non-media preview path also leaves media mode.
		mediaShown = media;
		previewButton.Enabled = resource != null && ExportDialogs.IsImageResource(resource);
		exportButton.Enabled = resource != null;
		zoomInButton.Enabled = zoomOutButton.Enabled = true;
		// Zoom controls appear for images and for playable media.
		bool showZoom = zoom || media && mediaPlayer.IsPlayable();
		foreach (var item in new ToolStripItem[] { fitButton, actualSizeButton, zoomInButton, zoomOutButton, zoomLabel })
			item.Visible = showZoom;
		playSoundButton.Visible = stopSoundButton.Visible = sound;
		stopMediaButton.Visible = playMediaButton.Visible = media;
		seekHost.Visible = timeLabel.Visible = media;
		playMediaButton.Enabled = stopMediaButton.Enabled = mediaPlayer.HasContent();
		seekBar.Enabled = seekHost.Enabled = mediaPlayer.HasTimeline();
		testDialogButton.Visible = dialog;
		// Sound previews also get the open-externally button, even when openExternal is false.
		openExternalButton.Visible = openExternal || sound;
		wordWrapButton.Visible = textShown;
		findTextButton.Visible = IsStringTableShown() || textEditor != null && textEditor.Visible;
		statusLabel.Text = status;
		// The export menu is rebuilt every time because the available actions depend on the
		// current entry.
		BuildExportMenu();
		UpdateZoomLabel();
		if (media) UpdateMediaControls();
	}
	/// <summary>
	/// Only the image strip is cleared here; the callers have already hidden the other views.
	/// </summary>
	void ShowMessage(string message) {
		imageStrip.Clear();
		messageLabel.Text = message;
		messageLabel.Visible = true;
	}
	void ShowText(string text, string mimeType) {
		imageStrip.Clear();
		// The highlighter is looked up by the mime type's name, and the default type's highlighter
		// is used when the lookup fails.
		textView.GetDocument().SetHighlighter(ExtensionRegistry.GetInstance().FindByName(mimeType) ??
			ExtensionRegistry.GetInstance().FindByName(StringTable.epw(2071053810)));
		textView.GetDocument().SetTextContent(text);
		textShown = true;
		ApplyWordWrap();
	}
	void OnWordWrapClick(object sender, EventArgs e) {
		if (updatingWordWrap) return;
		// The choice is saved to settings and then pushed to every open text view through
		// ApplyWordWrap.
		AppSettings.Current.WordWrap = wordWrapButton.Checked;
		AppSettings.Current.Save();
		ApplyWordWrap();
	}
	public void ApplyWordWrap() {
		bool wrap = AppSettings.Current.WordWrap;
		updatingWordWrap = true;
		if (wordWrapButton != null && wordWrapButton.Checked != wrap)
			wordWrapButton.Checked = wrap;
		updatingWordWrap = false;
		if (textOverlay != null) {
			// The overlay serves only read-only text; while a visible text editor is showing it
			// hides the overlay and wraps by itself.
			bool showOverlay = textShown && (textEditor == null || !textEditor.Visible);
			textOverlay.ShowEditor(wrap && showOverlay, showOverlay);
		}
		BinaryDocumentView view = editor as BinaryDocumentView;
		if (view != null)
			view.OnWordWrapChanged(wrap);
		if (textEditor != null) {
			textEditor.OnWordWrapChanged(wrap);
		}
		if (scriptEditor != null) {
			scriptEditor.OnWordWrapChanged(wrap);
		}
	}
	public bool HasGalleryItems() {
		return IsGalleryShown() && gallery.GetSelectedItems().Count > 0;
	}
	public IList<ResourceEntry5> GetGalleryItems() {
		// Outside gallery mode an empty array is returned, never null.
		if (!IsGalleryShown()) return new ResourceEntry5[0];
		return gallery.GetSelectedItems();
	}
	void BuildExportMenu() {
		exportButton.DropDownItems.Clear();
		if (resource == null) return;
		foreach (CommandDescriptor action in ResourceImageHelper.GetExportActions(resource)) {
			// Each menu item's handler captures its own action and reads resource when it is
			// clicked, not when the menu is built.
			exportButton.DropDownItems.Add(action.ToString(), null, (sender, e) => ExportDialogs.SaveResourceWithFormat(FindForm(), resource, action));
		}
	}
	void UpdateGalleryToolbar() {
		previewButton.Enabled = false;
		exportButton.Enabled = false;
		fitButton.Visible = false;
		actualSizeButton.Visible = false;
		zoomInButton.Visible = true;
		zoomOutButton.Visible = true;
		zoomLabel.Visible = true;
		playSoundButton.Visible = stopSoundButton.Visible = false;
		playMediaButton.Visible = stopMediaButton.Visible = false;
		seekHost.Visible = timeLabel.Visible = false;
		testDialogButton.Visible = false;
		openExternalButton.Visible = false;
		wordWrapButton.Visible = false;
		// The zoom buttons step through ThumbnailSizes. At index 0 zoom-out is disabled, at the
		// last index zoom-in is disabled, and a size that is not in the table (index -1) disables
		// both.
		int size = gallery.GetThumbnailSize();
		int index = Array.IndexOf(ResourceThumbnailView.ThumbnailSizes, size);
		zoomInButton.Enabled = index >= 0 && index < ResourceThumbnailView.ThumbnailSizes.Length - 1;
		zoomOutButton.Enabled = index > 0;
		zoomLabel.Text = size.ToString() + StringTable.epw(2070971527);
		int count = gallery.GetItemCount();
		statusLabel.Text = string.Format(count == 1 ? LocalizedStrings.awq() : LocalizedStrings.awr(), count);
	}
	void UpdateZoomLabel() {
		// The gallery's label is set by UpdateGalleryToolbar, so it is left alone here.
		if (IsGalleryShown()) return;
		if (mediaShown) {
			zoomLabel.Text = mediaPlayer.IsPlayable() ? mediaPlayer.GetZoomText() : string.Empty;
			return;
		}
		zoomLabel.Text = imageStrip.HasItems
			? string.Format(StringTable.epw(2070971529), imageStrip.Zoom * 100f, imageStrip.FitToWindow ? StringTable.epw(2070971577) : string.Empty)
			: string.Empty;
	}
	void UpdateMediaControls() {
		// Does nothing before the toolbar exists or when no media is shown.
		if (playMediaButton == null || !mediaShown) return;
		playMediaButton.Text = mediaPlayer.IsPlaying() ? LocalizedStrings.awb() : LocalizedStrings.avz();
		playMediaButton.Enabled = stopMediaButton.Enabled = mediaPlayer.HasContent();
		bool hasTimeline = mediaPlayer.HasTimeline();
		seekBar.Enabled = seekHost.Enabled = hasTimeline;
		if (!seeking && hasTimeline) {
			double duration = mediaPlayer.GetDuration();
			double position = mediaPlayer.GetPosition();
			// The position is mapped onto the 0–1000 seek range and clamped. For example, 30 s of
			// 120 s gives 250. A duration of zero or less gives 0.
			int value = duration <= 0d ? 0 : (int)Math.Max(0d, Math.Min(1000d, Math.Round(position / duration * 1000d)));
			if (seekBar.Value != value) seekBar.Value = value;
		}
		// During a drag the label previews the time under the thumb instead of the playback time.
		timeLabel.Text = seeking ? GetSeekTimeText() : mediaPlayer.GetTimeDisplay();
	}
	string GetSeekTimeText() {
		double duration = mediaPlayer.GetDuration();
		// The thumb value is read as thousandths of the duration. For example, value 500 of a 90 s
		// clip shows 45 s before the separator and 90 s after it.
		return MediaPlayerControl.FormatTime(duration * seekBar.Value / 1000d) + StringTable.epw(2070971566) + MediaPlayerControl.FormatTime(duration);
	}
	void OnSeekScroll(object sender, EventArgs e) {
		ScrollEventArgs scroll = e as ScrollEventArgs;
		// Unless the arguments are scroll arguments of type EndScroll, the drag counts as ongoing,
		// and OnSeekCaptureChanged commits the seek when the mouse is released.
		seeking = scroll == null || scroll.Type != ScrollEventType.EndScroll;
		timeLabel.Text = GetSeekTimeText();
		if (!seeking) {
			mediaPlayer.SeekTo(seekBar.Value / 1000d);
			UpdateMediaControls();
		}
	}
	/// <summary>
	/// On the active tab the matching editor's Undo runs when available; otherwise the project's
	/// UndoEntry is called for the resource.
	/// </summary>
	public void CopySelected() {
		if (CanUndoActive()) {
			// CanUndoActive already confirmed that the editor for this tab kind exists, so the
			// calls below cannot hit a null editor.
			if (GetActiveTabKind() == 1) editor.Undo();
			else if (GetActiveTabKind() == 3) scriptEditor.Undo();
			else if (GetActiveTabKind() == 0) textEditor.Undo();
			else hexEditor.Undo();
		} else if (resource != null) resource.GetProject().UndoEntry(resource);
		// Raised even when nothing was undone, so hosts always refresh their state.
		ContentChanged?.Invoke(this, EventArgs.Empty);
	}
	/// <summary>
	/// On the active tab the matching editor's Redo runs when available; otherwise the project's
	/// RedoEntry is called for the resource.
	/// </summary>
	public void PasteSelected() {
		if (CanRedoActive()) {
			if (GetActiveTabKind() == 1) editor.Redo();
			else if (GetActiveTabKind() == 3) scriptEditor.Redo();
			else if (GetActiveTabKind() == 0) textEditor.Redo();
			else hexEditor.Redo();
		} else if (resource != null) {
			resource.GetProject().RedoEntry(resource);
		}
		ContentChanged?.Invoke(this, EventArgs.Empty);
	}
	public void ZoomIn() {
		// In gallery mode the thumbnail size steps up one entry; in media mode the player zooms;
		// otherwise the image strip zooms and reports through its ZoomChanged event.
		if (IsGalleryShown()) gallery.ChangeThumbnailSize(1);
		else if (mediaShown) {
			mediaPlayer.ZoomIn();
			UpdateZoomLabel();
		} else imageStrip.ZoomIn();
	}
	public void ZoomOut() {
		if (IsGalleryShown()) gallery.ChangeThumbnailSize(-1);
		else if (mediaShown) {
			mediaPlayer.ZoomOut();
			UpdateZoomLabel();
		} else imageStrip.ZoomOut();
	}
	/// <summary>
	/// Despite the name, this sets actual size. The actual-size button calls it.
	/// </summary>
	public void NextFrame() {
		if (mediaShown) {
			mediaPlayer.ZoomToActual();
			UpdateZoomLabel();
		} else imageStrip.ActualSize();
	}
	/// <summary>
	/// Despite the name, this fits to the window. The fit button calls it.
	/// </summary>
	public void PreviousFrame() {
		if (mediaShown) {
			mediaPlayer.ZoomToFit();
			UpdateZoomLabel();
		} else imageStrip.ResetZoom();
	}
	public void ShowGoToDialog() {
		if (resource == null) return;
		// Switching to the hex tab first makes sure the hex page is loaded before its selection
		// and length are read for the prompt.
		SelectTabKind(2);
		var offset = InputPrompt.ShowNumberPrompt(FindForm(), hexEditor.GetSelectionStart(), hexEditor.GetDataLength());
		// A null offset means the prompt was cancelled.
		if (offset != null) {
			hexEditor.SetSelection(offset.Value, 0);
		}
	}
	void GoToOffset() {
		if (resource == null) return;
		// Accepts hex offsets from 0 up to the data length minus one. Math.Max lets offset 0 pass
		// on empty data. For example, with a length of 0x100, 0xFF is accepted and 0x100 is
		// rejected.
		if (!InputPrompt.TryParseHex(offsetBox.Text, out long offset) || offset < 0
			|| offset >= Math.Max(1, hexEditor.GetDataLength())) {
			MessageBox.Show(FindForm()
				, LocalizedStrings.axd(), LocalizedStrings.axe(), MessageBoxButtons.OK, MessageBoxIcon.Information);
			return;
		}
		hexEditor.SetSelection(offset, 0);
	}
	/// <summary>
	/// Tries each viewer in a fixed order and lets the first one that contains the focused control
	/// run the search. It returns false so the host can handle the search key itself.
	/// </summary>
	public bool FindInViewers(Control control, bool backwards) {
		if (control == null) return false;
		if (textEditor != null && textEditor.Visible && textEditor.ProcessHostKey(control, FindForm(), backwards)) return true;
		if (scriptEditor != null && scriptEditor.Visible && scriptEditor.ProcessHostKey(control, FindForm(), backwards)) return true;
		if (textOverlay != null && textOverlay.IsTextBoxVisible() && TextFinder.IsControlWithin(textOverlay.GetTextBox(), control)) {
			TextFinder.FindInTextBox(FindForm(), textOverlay.GetTextBox(), textFindOptions, backwards);
			return true;
		}
		if (textView.Visible && TextFinder.IsControlWithin(textView, control)) {
			TextFinder.FindInEditor(FindForm(), textView, textFindOptions, backwards);
			return true;
		}
		if (IsStringTableShown() && TextFinder.IsControlWithin(previewPage, control)) {
			FindText(backwards);
			return true;
		}
		if (TextFinder.IsControlWithin(hexEditor, control)) {
			TextFinder.FindInBinaryBuffer(FindForm(), hexEditor, hexFindOptions, backwards);
			return true;
		}
		BinaryDocumentView view = editor as BinaryDocumentView;
		if (view != null && view.ProcessHostKey(control, FindForm(), backwards)) return true;
		return false;
	}
	void FindText(bool backwards) {
		// Searches whichever text surface is showing: the editable text editor first, then the
		// overlay text box, then the read-only view.
		if (textEditor != null && textEditor.Visible) {
			textEditor.ProcessHostKey(textEditor.GetRichEditor(), FindForm(), backwards);
			return;
		}
		if (textOverlay != null && textOverlay.IsTextBoxVisible()) {
			TextFinder.FindInTextBox(FindForm(), textOverlay.GetTextBox(), textFindOptions, backwards);
			return;
		}
		TextFinder.FindInEditor(FindForm(), textView, textFindOptions, backwards);
	}
	bool IsStringTableShown() {
		// Find on the preview page is offered only for string tables shown as text.
		return textShown && resource != null && resource.GetResourceType() == Win32Resources.ResourceTypes.RT_STRING;
	}
	void FindInHex() {
		if (resource == null) return;
		TextFinder.FindInBinaryBuffer(FindForm(), hexEditor, hexFindOptions, false);
	}
	public void SelectHexRange(long start, long length) {
		// Selecting the hex tab loads its data first, so the selection applies to the current
		// bytes.
		SelectTabKind(2);
		hexEditor.SetSelection(start, length);
	}
	public void ApplyFontSettings() {
		AppSettings settings = AppSettings.Current;
		hexEditor.SetFont(AppSettings.CreateFont(settings.HexFontName, settings.HexFontSize, StringTable.epw(2071064257)));
		hexEditor.SetBytesPerLine(settings.HexBytesPerLine);
		hexEditor.SetGroupSize(settings.HexGroupSize);
		hexEditor.SetChangesVisible(settings.HexShowChanges);
		textView.Font = AppSettings.CreateFont(settings.EditorFontName, settings.EditorFontSize, StringTable.epw(2071064257));
		if (textOverlay != null) textOverlay.GetTextBox().Font = textView.Font;
		ApplyWordWrap();
		imageStrip.Invalidate();
		if (IsGalleryShown()) {
			gallery.SetThumbnailSize(LanguageGrouper.TileSizeFor(galleryScale));
			UpdateGalleryToolbar();
		} else {
			gallery.Invalidate();
			// The fit mode is reapplied only when the strip has images that support zooming.
			if (imageStrip.Visible && imageStrip.HasItems && imageStrip.CanZoom) imageStrip.SetZoomMode(GetFitMode(resource));
		}
		ApplyEditorSettings();
	}
	void ApplyEditorSettings() {
		BinaryDocumentView view = editor as BinaryDocumentView;
		// The binary document view is the only editor kind that gets told about settings changes.
		if (view != null) view.NotifyWordWrapChanged();
	}
	void CreatePreviewPage() {
		imageStrip.Dock = DockStyle.Fill;
		imageStrip.ZoomChanged += new EventHandler(OnZoomChanged);
		imageStrip.SelectionChanged += new EventHandler(OnImageSelectionChanged);
		// A file dropped on the image strip is handled as a navigation request, which switches to
		// the editor tab.
		imageStrip.FileDropped += new EventHandler<string>(OnNavigateRequested);
		textView.Dock = DockStyle.Fill;
		textView.SetReadOnly(true);
		textView.SetShowSpaces(false);
		textView.SetShowTabs(false);
		textView.SetShowEolMarker(false);
		textView.SetShowVerticalRuler(false);
		textView.Font = new Font(StringTable.epw(2071064257), 9.75f);
		textOverlay = new TextOverlay(textView, true);
		messageLabel.Dock = DockStyle.Fill;
		messageLabel.TextAlign = ContentAlignment.MiddleCenter;
		messageLabel.ForeColor = ThemeManager.GetDisabledTextColor();
		messageLabel.BackColor = ThemeManager.GetBackgroundColor();
		gallery.Dock = DockStyle.Fill;
		gallery.Visible = false;
		gallery.ItemActivated += new EventHandler<ResourceEntry5>(OnGalleryItemActivated);
		gallery.ThumbnailSizeChanged += new EventHandler(OnThumbnailSizeChanged);
		previewPanel.Dock = DockStyle.Fill;
		mediaPlayer.Dock = DockStyle.Fill;
		mediaPlayer.Visible = false;
		mediaPlayer.AddChangedListener(new EventHandler(OnMediaChanged));
		// All these views fill the same panel; the preview code shows one at a time by toggling
		// Visible.
		previewPanel.Controls.Add(gallery);
		previewPanel.Controls.Add(imageStrip);
		previewPanel.Controls.Add(textView);
		previewPanel.Controls.Add(textOverlay.GetTextBox());
		previewPanel.Controls.Add(messageLabel);
		previewPanel.Controls.Add(mediaPlayer);
		previewButton = previewToolbar.AddButton(LocalizedStrings.avu(), IconCache.GetGridIcon(), new EventHandler(OnPreviewClick), LocalizedStrings.axf());
		exportButton = previewToolbar.AddSplitButton(LocalizedStrings.aqj().Replace(StringTable.epw(2071037144), string.Empty), IconCache.GetInfoIcon(), new EventHandler(OnExportClick), LocalizedStrings.axg());
		previewToolbar.AddSeparator();
		fitButton = previewToolbar.AddButton(LocalizedStrings.axi(), IconCache.GetZoomInIcon(), new EventHandler(OnFitClick), LocalizedStrings.axh());
		actualSizeButton = previewToolbar.AddButton(LocalizedStrings.axk(), IconCache.GetZoomOutIcon(), new EventHandler(OnActualSizeClick), LocalizedStrings.axj());
		zoomInButton = previewToolbar.AddButton(string.Empty, IconCache.GetSaveIcon(), new EventHandler(OnZoomInClick), LocalizedStrings.axl());
		zoomOutButton = previewToolbar.AddButton(string.Empty, IconCache.GetOpenIcon(), new EventHandler(OnZoomOutClick), LocalizedStrings.axm());
		zoomLabel = previewToolbar.AddLabel(string.Empty);
		playSoundButton = previewToolbar.AddButton(LocalizedStrings.avz(), IconCache.GetUnlockIcon(), new EventHandler(OnPlaySoundClick), LocalizedStrings.axn());
		stopSoundButton = previewToolbar.AddButton(LocalizedStrings.awa(), null, new EventHandler(OnStopSoundClick), LocalizedStrings.axo());
		playMediaButton = previewToolbar.AddButton(LocalizedStrings.avz(), IconCache.GetUnlockIcon(), new EventHandler(OnPlayMediaClick), LocalizedStrings.axp());
		stopMediaButton = previewToolbar.AddButton(LocalizedStrings.awa(), null, new EventHandler(OnStopMediaClick), LocalizedStrings.axq());
		// The 0–1000 range stands for thousandths of the media duration, as used by
		// UpdateMediaControls and SeekTo.
		seekBar = new TrackBar {
			Minimum = 0,
			Maximum = 1000,
			TickStyle = TickStyle.None,
			AutoSize = false,
			Size = new Size(140, 22),
			BackColor = ThemeManager.GetSurfaceColor()
		};
		seekBar.Scroll += new EventHandler(OnSeekScroll);
		seekBar.MouseCaptureChanged += new EventHandler(OnSeekCaptureChanged);
		seekHost = new ToolStripControlHost(seekBar) {
			AutoSize = false,
			Size = new Size(148, 24),
			Margin = new Padding(2, 0, 2, 0),
			ToolTipText = LocalizedStrings.axr()
		};
		previewToolbar.Items.Add(seekHost);
		timeLabel = previewToolbar.AddLabel(StringTable.epw(2071034470));
		testDialogButton = previewToolbar.AddButton(LocalizedStrings.axs(), IconCache.GetTableIcon(), new EventHandler(OnTestDialogClick), LocalizedStrings.axt());
		openExternalButton = previewToolbar.AddButton(LocalizedStrings.axu(), IconCache.GetImageM(), new EventHandler(OnOpenExternalClick), LocalizedStrings.axv());
		findTextButton = previewToolbar.AddButton(LocalizedStrings.avy(), IconCache.GetWarningIcon(), new EventHandler(OnFindTextClick), LocalizedStrings.bmw());
		findTextButton.Visible = false;
		wordWrapButton = previewToolbar.AddCheckButton(LocalizedStrings.axw(), null, new EventHandler(OnWordWrapClick), LocalizedStrings.axx());
		// Set around the initial Checked assignment so it does not count as a user click.
		updatingWordWrap = true;
		wordWrapButton.Checked = AppSettings.Current.WordWrap;
		updatingWordWrap = false;
		statusLabel = previewToolbar.AddRightAlignedLabel();
		warningBanner.Dock = DockStyle.Top;
		warningBanner.Height = 28;
		warningBanner.TextAlign = ContentAlignment.MiddleLeft;
		warningBanner.Padding = new Padding(28, 0, 8, 0);
		warningBanner.ForeColor = ThemeManager.GetErrorColor();
		warningBanner.BackColor = ThemeManager.GetErrorBackColor();
		warningBanner.Image = CreateWarningIcon();
		warningBanner.ImageAlign = ContentAlignment.MiddleLeft;
		warningBanner.Visible = false;
		previewPage.Controls.Add(previewPanel);
		previewPage.Controls.Add(previewToolbar);
		previewPage.Controls.Add(warningBanner);
	}
	/// <summary>
	/// Draws a 16×16 red triangle with a white glyph on a transparent background. The returned
	/// bitmap belongs to the banner that displays it.
	/// </summary>
	static Bitmap CreateWarningIcon() {
		Bitmap icon = new Bitmap(16, 16);
		using (Graphics g = Graphics.FromImage(icon)) {
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.Clear(Color.Transparent);
			using (Brush fill = new SolidBrush(Color.FromArgb(198, 0, 0))) {
				g.FillPolygon(fill, new Point[] { new Point(8, 1), new Point(15, 15), new Point(1, 15) });
			}
			using (Font font = new Font(StringTable.epw(2071024761), 8f, FontStyle.Bold))
			using (Brush text = new SolidBrush(Color.White)) {
				g.DrawString(StringTable.epw(2071034473), font, text, 4.2f, 2.4f);
			}
		}
		return icon;
	}
	void UpdateWarningBanner() {
		// A document set through SetResourceInfo takes precedence over the entry's own project.
		// The banner shows only for a project that reports IsNew.
		ResourceDocument project = document ?? (resource == null ? null : resource.GetProject());
		warningBanner.Text = LocalizedStrings.bsp();
		warningBanner.Visible = project != null && project.IsNew();
	}
	void CreateScriptPage() {
		scriptPanel.Dock = DockStyle.Fill;
		scriptPage.Controls.Add(scriptPanel);
		scriptPage.Controls.Add(scriptToolbar);
	}
	void CreateEditorPage() {
		editorPanel.Dock = DockStyle.Fill;
		editorNotice.Dock = DockStyle.Top;
		editorNotice.AutoSize = false;
		editorNotice.Height = 26;
		editorNotice.TextAlign = ContentAlignment.MiddleLeft;
		editorNotice.Padding = new Padding(6, 0, 0, 0);
		editorNotice.BackColor = ThemeManager.GetWarningBackColor();
		editorNotice.Visible = false;
		editorPage.Controls.Add(editorPanel);
		editorPage.Controls.Add(editorNotice);
		editorPage.Controls.Add(editorToolbar);
	}
	void CreateHexPage() {
		hexEditor.Dock = DockStyle.Fill;
		hexEditor.AddDataChanged(new EventHandler(OnHexDataChanged));
		hexEditor.AddSelectionChanged(new EventHandler(OnHexSelectionChanged));
		hexEditor.AddCaretChanged(new EventHandler(OnHexCaretChanged));
		offsetBox = hexToolbar.AddTextBox(LocalizedStrings.axy(), 80);
		// Marks Return as an input key so the text box's KeyDown handler receives it instead of
		// the form processing it.
		offsetBox.TextBox.PreviewKeyDown += (sender, e) => {
			if (e.KeyCode == Keys.Return) e.IsInputKey = true;
		};
		offsetBox.KeyDown += new KeyEventHandler(OnOffsetKeyDown);
		hexToolbar.AddButton(LocalizedStrings.apt(), IconCache.GetPrintIcon(), new EventHandler(OnGoToClick), LocalizedStrings.axz());
		hexToolbar.AddButton(LocalizedStrings.avy(), IconCache.GetWarningIcon(), new EventHandler(OnFindHexClick), LocalizedStrings.aya());
		hexToolbar.AddButton(LocalizedStrings.aqm(), IconCache.GetDocumentIcon(), new EventHandler(OnSaveHexClick), LocalizedStrings.ayb());
		hexEditor.AddResized(new EventHandler(OnSaveSelectionRequested));
		hexToolbar.AddSeparator();
		hexSaveButton = hexToolbar.AddButton(LocalizedStrings.avr(), IconCache.GetEraserIcon(), new EventHandler(OnHexSaveClick), LocalizedStrings.ayc());
		hexUndoButton = hexToolbar.AddButton(LocalizedStrings.avs(), IconCache.GetRefreshIcon(), new EventHandler(OnHexUndoClick), LocalizedStrings.ayd());
		hexRedoButton = hexToolbar.AddButton(LocalizedStrings.avt(), IconCache.GetCloseIcon(), new EventHandler(OnHexRedoClick), LocalizedStrings.aye());
		hexToolbar.AddSeparator();
		groupingButton = hexToolbar.AddCheckButton(LocalizedStrings.ayf(), null, new EventHandler(OnGroupingClick), LocalizedStrings.ayg());
		hexStatusLabel = hexToolbar.AddRightAlignedLabel();
		hexPage.Controls.Add(hexEditor);
		hexPage.Controls.Add(hexToolbar);
	}
	void LoadEditor() {
		// The flag is set first so a nested load does not start twice; the failure path below sets
		// it back to false.
		editorLoaded = true;
		CloseEditor();
		// The toolbar is rebuilt on each load because the editor adds its own items to it through
		// Save.
		editorToolbar.Items.Clear();
		editorNotice.Visible = false;
		if (resource == null) return;
		editor = ResourceEditorFactory.CreateResourceEditor(resource, out string notice);
		if (notice != null) {
			editorNotice.Text = notice;
			editorNotice.Visible = true;
		}
		editorSaveButton = editorToolbar.AddButton(LocalizedStrings.avr(), IconCache.GetEraserIcon(), new EventHandler(OnEditorSaveClick), LocalizedStrings.ayc());
		editorUndoButton = editorToolbar.AddButton(LocalizedStrings.avs(), IconCache.GetRefreshIcon(), new EventHandler(OnEditorUndoClick), LocalizedStrings.ayd());
		editorRedoButton = editorToolbar.AddButton(LocalizedStrings.avt(), IconCache.GetCloseIcon(), new EventHandler(OnEditorRedoClick), LocalizedStrings.aye());
		editorRevertButton = editorToolbar.AddButton(LocalizedStrings.awc(), IconCache.GetLinkIcon(), new EventHandler(OnEditorRevertClick), LocalizedStrings.ayh());
		editorToolbar.AddSeparator();
		editor.AsControl().Dock = DockStyle.Fill;
		// The editor stays hidden until Open succeeds, so a failed load never shows a half-filled
		// editor.
		editor.AsControl().Visible = false;
		ApplyEditorSettings();
		editorPanel.Controls.Add(editor.AsControl());
		editor.Save(editorToolbar);
		editorStatusLabel = editorToolbar.AddRightAlignedLabel();
		try {
			editor.Open(resource);
			editor.AsControl().Visible = true;
			ApplyWordWrap();
		} catch (Exception ex) {
			CloseEditor();
			editorToolbar.Items.Clear();
			editorLoaded = false;
			ResourceEditorFactory.RecordSnapshot(resource);
			string message = string.Format(LocalizedStrings.ayi(), ResourceNames.GetTypeName(resource.GetTypeId()), ex.Message);
			UpdateVisibleTabs();
			SelectTabKind(2);
			if (!hexLoaded) LoadHex();
			if (hexStatusLabel != null) hexStatusLabel.Text = message;
			return;
		}
		// The change handler is attached only after a successful open, so the initial load does
		// not report a change.
		editor.Subscribe(new EventHandler(OnEditorChanged));
		UpdateEditorToolbar();
	}
	void LoadHex() {
		hexLoaded = true;
		// With no entry the hex view gets empty data and is read-only.
		hexEditor.LoadData(resource == null ? new byte[0] : resource.GetData(), resource == null ? null : resource.GetCachedBytes());
		// A locked entry is read-only unless its project allows binary editing.
		hexEditor.SetReadOnly(resource == null || resource.IsLocked2() && !resource.GetProject().AllowsBinaryEdit());
		UpdateHexToolbar();
	}
	void CloseEditor() {
		if (editor != null) {
			// Removal uses a new delegate for the same method, which matches the one attached in
			// LoadEditor.
			editor.Unsubscribe(new EventHandler(OnEditorChanged));
			editorPanel.Controls.Remove(editor.AsControl());
			editor.Dispose();
			editor = null;
		}
	}
	/// <summary>
	/// The active tab's modified editor wins. Otherwise the text, script and structured editors are
	/// tried in that order, and the hex data is the last resort. For example, saving from an
	/// unchanged hex tab while the script is modified returns the script's bytes.
	/// </summary>
	byte[] CollectModifiedData() {
		if (GetActiveTabKind() == 0 && textEditor != null && textEditor.Visible && textEditor.IsModified) return textEditor.GetModifiedData();
		if (GetActiveTabKind() == 3 && scriptEditor != null && scriptEditor.IsModified) return scriptEditor.GetModifiedData();
		if (GetActiveTabKind() == 1 && editorLoaded && editor != null && editor.IsModified) return editor.GetModifiedData();
		if (GetActiveTabKind() == 2 && hexLoaded && hexEditor.HasChanges()) return hexEditor.GetData();
		if (textEditor != null && textEditor.Visible && textEditor.IsModified) return textEditor.GetModifiedData();
		if (scriptEditor != null && scriptEditor.IsModified) return scriptEditor.GetModifiedData();
		if (editorLoaded && editor != null && editor.IsModified) return editor.GetModifiedData();
		return hexEditor.GetData();
	}
	void LoadScript() {
		scriptLoaded = true;
		CloseScript();
		scriptToolbar.Items.Clear();
		// Earlier children, including an error label from a failed load, are disposed so the panel
		// starts empty.
		for (int i = scriptPanel.Controls.Count - 1; i >= 0; i--)
			scriptPanel.Controls[i].Dispose();
		if (resource == null) return;
		scriptEditor = new MessageTableEditor();
		scriptEditor.Dock = DockStyle.Fill;
		scriptEditor.Subscribe(new EventHandler(OnEditorChanged));
		scriptPanel.Controls.Add(scriptEditor);
		scriptSaveButton = scriptToolbar.AddButton(LocalizedStrings.avr(), IconCache.GetEraserIcon(), new EventHandler(OnScriptSaveClick), LocalizedStrings.ayc());
		scriptUndoButton = scriptToolbar.AddButton(LocalizedStrings.avs(), IconCache.GetRefreshIcon(), new EventHandler(OnScriptUndoClick), LocalizedStrings.ayd());
		scriptRedoButton = scriptToolbar.AddButton(LocalizedStrings.avt(), IconCache.GetCloseIcon(), new EventHandler(OnScriptRedoClick), LocalizedStrings.aye());
		scriptToolbar.AddSeparator();
		scriptEditor.Save(scriptToolbar);
		try {
			scriptEditor.Open(resource);
			ApplyWordWrap();
			UpdateScriptToolbar();
		} catch (Exception ex) {
			CloseScript();
			scriptLoaded = false;
			scriptToolbar.Items.Clear();
			Label errorLabel = new Label {
				Dock = DockStyle.Fill,
				Text = ex.Message,
				TextAlign = ContentAlignment.MiddleCenter
			};
			scriptPanel.Controls.Add(errorLabel);
		}
	}
	void CloseScript() {
		if (scriptEditor == null) return;
		scriptEditor.Unsubscribe(new EventHandler(OnEditorChanged));
		scriptPanel.Controls.Remove(scriptEditor);
		scriptEditor.Dispose();
		scriptEditor = null;
	}
	void UpdateScriptToolbar() {
		if (scriptSaveButton == null || scriptEditor == null) return;
		bool modified = scriptEditor.IsModified;
		// Saving needs a file-backed project and an entry that is not locked, unless binary
		// editing is allowed. The save button also stays enabled without local changes when the
		// project has entries.
		bool writable = resource != null && resource.GetProject().IsFileBacked() && (!resource.IsLocked2() || resource.GetProject().AllowsBinaryEdit());
		scriptSaveButton.Enabled = writable && (modified || resource.GetProject().HasEntries());
		scriptUndoButton.Enabled = CanSaveResource();
		scriptRedoButton.Enabled = CanExportResource();
	}
	void SaveChanges() {
		// Saved is raised whenever TrySaveCurrent returns true, which includes the cases where
		// there was nothing to save or the changes were discarded.
		if (TrySaveCurrent()) Saved?.Invoke(this, EventArgs.Empty);
	}
	void RevertResource() {
		if (resource == null) return;
		// Pending editor changes are first thrown away by reloading; then, if the stored entry
		// itself has changes, the user is asked whether to revert those too.
		if (HasUnsavedChanges()) RefreshContent();
		if (resource.IsChanged() && MessageBox.Show(this, string.Format(LocalizedStrings.ayj(), resource), LocalizedStrings.awc(),
			MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes) {
			resource.RevertChanges();
		}
	}
	void SaveSelection() {
		// Does nothing without a selection. The suggested file name is formatted from the entry's
		// name and the selection's start and length.
		if (resource == null || hexEditor.GetSelectionLength() <= 0) return;
		ExportDialogs.SaveBytesAs(FindForm(), hexEditor.GetSelectedBytes(),
			string.Format(StringTable.epw(2071064304), ResourceNames.GetFileName(resource), hexEditor.GetSelectionStart(), hexEditor.GetSelectionLength()),
			StringTable.epw(2071064302), LocalizedStrings.aym());
	}
	void SaveHexData() {
		if (resource == null) return;
		// With a selection only the selected bytes are exported; otherwise the whole hex buffer is
		// saved under the entry's name and data kind.
		if (hexEditor.GetSelectionLength() > 0) {
			ExportDialogs.SaveBytesAs(FindForm(), hexEditor.GetSelectedBytes(),
				string.Format(StringTable.epw(2071064304), ResourceNames.GetFileName(resource), hexEditor.GetSelectionStart(), hexEditor.GetSelectionLength()),
				StringTable.epw(2071064302), null);
			return;
		}
		ExportDialogs.SaveBytesAs(FindForm(), hexEditor.GetData(), ResourceNames.GetFileName(resource), ResourceNames.GetDataKind(resource), null);
	}
	void PlaySound() {
		// Any earlier player is stopped and disposed first, so at most one sound plays at a time.
		StopSound();
		try {
			soundPlayer = new SoundPlayer(new MemoryStream(resource.GetData()));
			soundPlayer.Play();
		} catch (Exception ex) {
			ExportDialogs.ShowError(FindForm(), StringTable.epw(2070971600), ex);
		}
	}
	void StopSound() {
		if (soundPlayer != null) {
			soundPlayer.Stop();
			soundPlayer.Dispose();
			soundPlayer = null;
		}
	}
	void TestDialog() {
		// Testing requires the parsed resource to be a DialogTemplate2; otherwise nothing happens.
		// A non-null status from the test is shown in the status label.
		DialogTemplate2 template = resource == null ? null : resource.TryGetResource() as DialogTemplate2;
		if (template == null) return;
		try {
			string status = DialogTester.Show(FindForm(), template);
			if (status != null) statusLabel.Text = status;
		} catch (Exception ex) {
			ExportDialogs.ShowError(FindForm(), LocalizedStrings.axs(), ex);
		}
	}
	void OpenExternally() {
		try {
			// Writes the data to a fixed subfolder of the temp directory under the entry's name
			// plus its data kind, then opens it through the shell. A later export of the same
			// entry overwrites that file.
			string path = Path.Combine(Path.GetTempPath(), StringTable.epw(2071064498), ResourceNames.GetFileName(resource) + ResourceNames.GetDataKind(resource));
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, resource.GetData());
			Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
		} catch (Exception ex) {
			ExportDialogs.ShowError(FindForm(), LocalizedStrings.axu(), ex);
		}
	}
	void OnNavigateRequested(object sender, string target) {
		if (resource == null) return;
		// Switching to the editor tab loads the editor, which then navigates only if it accepts
		// the target.
		SelectTabKind(1);
		if (editor != null && editor.CanNavigate(target)) editor.Navigate(target);
	}
	/// <summary>
	/// Returns true only when the editor accepted the target and navigated to it.
	/// </summary>
	public bool FindInEditor(string target) {
		if (resource == null) return false;
		if (GetActiveTabKind() != 1) SelectTabKind(1);
		if (editor != null && editor.CanNavigate(target)) {
			editor.Navigate(target);
			return true;
		}
		return false;
	}
	public bool CanViewType(string extension) {
		return resource != null && ResourceImageHelper.CanRender(resource) && ResourceEditorFactory.HasKnownExtension(extension);
	}
	void UpdateEditorToolbar() {
		if (editor == null || editorSaveButton == null) return;
		bool modified = editor.IsModified;
		bool writable = resource != null && resource.GetProject().IsFileBacked() && (!resource.IsLocked2() || resource.GetProject().AllowsBinaryEdit());
		editorSaveButton.Enabled = writable && (modified || resource.GetProject().HasEntries());
		editorUndoButton.Enabled = CanSaveResource();
		editorRedoButton.Enabled = CanExportResource();
		editorRevertButton.Enabled = modified || resource.IsChanged();
		// The status text shows unsaved edits first, then saved but changed data, and is empty
		// otherwise.
		editorStatusLabel.Text = modified ? LocalizedStrings.ayk() : resource.IsChanged() ? LocalizedStrings.ayl() : string.Empty;
	}
	void UpdateHexToolbar() {
		if (hexSaveButton == null) return;
		bool modified = hexEditor.HasChanges();
		bool writable = resource != null && resource.GetProject().IsFileBacked() && (!resource.IsLocked2() || resource.GetProject().AllowsBinaryEdit());
		hexSaveButton.Enabled = writable && (modified || resource.GetProject().HasEntries());
		hexUndoButton.Enabled = CanSaveResource();
		hexRedoButton.Enabled = CanExportResource();
		// Grouping can be toggled only while the hex view is editable.
		groupingButton.Enabled = resource != null && !hexEditor.IsReadOnly();
		hexStatusLabel.Text = resource == null ? string.Empty : hexEditor.GetStatusText();
	}
	public bool HasUnsavedChanges() {
		// The text editor counts only while visible; the others count only when their page was
		// loaded.
		if (textEditor != null && textEditor.Visible
			&& textEditor.IsModified) return true;
		else if (editorLoaded && editor != null
			&& editor.IsModified) return true;
		else if (scriptLoaded && scriptEditor != null
			&& scriptEditor.IsModified) return true;
		else return hexLoaded && hexEditor.HasChanges();
	}
	bool CanUndoActive() {
		switch (GetActiveTabKind()) {
		case 0:
			return textEditor != null && textEditor.Visible
				&& textEditor.CanUndo;
		case 1:
			return editorLoaded && editor != null && editor.CanUndo;
		case 3:
			return scriptLoaded && scriptEditor != null && scriptEditor.CanUndo;
		case 2:
			return hexLoaded && hexEditor.CanUndo();
		default:
			return false;
		}
	}
	bool CanRedoActive() {
		switch (GetActiveTabKind()) {
		case 0:
			return textEditor != null && textEditor.Visible && textEditor.CanRedo;
		case 1:
			return editorLoaded && editor != null && editor.CanRedo;
		case 3:
			return scriptLoaded && scriptEditor != null && scriptEditor.CanRedo;
		case 2:
			return hexLoaded && hexEditor.CanRedo();
		}
		return false;
	}
	public void SetResourceInfo(ResourceDocument value) {
		document = value;
		UpdateWarningBanner();
	}
	public void LoadResource(ResourceEntry5 entry) {
		// The handler is detached from the old entry before the field is replaced; afterwards the
		// old entry would no longer be reachable here.
		if (resource != null)
			resource.RemoveChangedHandler(new EventHandler(OnResourceChanged));
		StopSound();
		mediaPlayer.CloseMedia();
		CloseEditor();
		CloseScript();
		CloseTextEditor();
		using (WindowRedraw.SuspendRedraw(this)) {
			resource = entry;
			pageState = PageState.Preview;
			previewPage.Text = LocalizedStrings.awl();
			// Every page is marked stale so the new entry's pages rebuild lazily as they are
			// shown.
			previewLoaded = editorLoaded = scriptLoaded = hexLoaded = false;
			if (resource != null)
				resource.AddChangedHandler(new EventHandler(OnResourceChanged));
			// No entry collapses the strip to the preview page. A real entry rebuilds the layout
			// and picks the default tab once.
			if (resource == null) {
				chooseDefaultTab = false;
				ShowSingleTab();
			} else {
				chooseDefaultTab = true;
				UpdateVisibleTabs();
			}
			LoadActiveTab();
		}
		ContentChanged?.Invoke(this, EventArgs.Empty);
	}
	/// <summary>
	/// Returns true if the current changes have been saved or discarded, or there were none.
	/// </summary>
	public bool TrySaveCurrent() {
		if (resource == null || !HasUnsavedChanges())
			return true;
		byte[] data;
		try {
			// If collecting the data throws, the user can choose to discard the edits, which
			// reloads and counts as done, or keep them, which returns false so a tab change is
			// cancelled.
			data = CollectModifiedData();
		} catch (Exception ex) {
			if (MessageBox.Show(this, string.Format(LocalizedStrings.axa(), resource, ex.Message), LocalizedStrings.axb(), MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes) {
				RefreshContent();
				return true;
			}
			return false;
		}
		// A locked entry is not written. The block reason is shown, the edits are discarded by
		// reloading, and true is returned so navigation can continue.
		if (resource.IsLocked2() && !resource.GetProject().AllowsBinaryEdit()) {
			MessageBox.Show(this
				, resource.GetProject().GetBlockReason() ?? LocalizedStrings.axc()
				, LocalizedStrings.axb(), MessageBoxButtons.OK, MessageBoxIcon.Information);
			RefreshContent();
			return true;
		}
		// Prevent a possible recursive loop
		savingData = true;
		try {
			resource.SetData(data);
		} finally {
			savingData = false;
		}
		// OnResourceChanged was suppressed during SetData, so the pages are reloaded here
		// explicitly.
		ReloadAll();
		return true;
	}
	public void RefreshContent() {
		ReloadAll();
	}
	public HexEditorControl GetHexViewer() => hexEditor;
	public ImageStrip GetBitmapPreview() => imageStrip;
	/// <summary>
	/// Shared by the structured editor and the script editor, so both toolbars are refreshed.
	/// </summary>
	void OnEditorChanged(object sender, EventArgs e) {
		UpdateEditorToolbar();
		UpdateScriptToolbar();
		ContentChanged?.Invoke(this, EventArgs.Empty);
	}
	void OnResourceChanged(object sender, EventArgs e) {
		// Changes caused by this control's own save, or raised while the project is notifying, do
		// not start a reload.
		if (savingData || resource.GetProject().IsNotifying()) return;
		ReloadAll();
	}
	void OnTabDeselecting(object sender, TabControlCancelEventArgs e) {
		// Leaving a tab saves its pending edits; if the user refuses, the tab change is cancelled.
		if (!TrySaveCurrent()) e.Cancel = true;
	}
	void OnTabSelecting(object sender, TabControlCancelEventArgs e) {
		// With no entry loaded only the preview page can be selected.
		if (resource == null && e.TabPage != previewPage) e.Cancel = true;
	}
	void OnTabSelected(object sender, TabControlEventArgs e) {
		// Ignored while code rearranges the tabs; those paths call LoadActiveTab themselves.
		if (switchingTabs) return;
		using (WindowRedraw.SuspendRedraw(this)) {
			LoadActiveTab();
		}
		ContentChanged?.Invoke(this, EventArgs.Empty);
	}
	void OnZoomChanged(object sender, EventArgs e) {
		UpdateZoomLabel();
		ContentChanged?.Invoke(this, EventArgs.Empty);
	}
	void OnImageSelectionChanged(object sender, EventArgs e) {
		ContentChanged?.Invoke(this, EventArgs.Empty);
	}
	void OnGalleryItemActivated(object sender, ResourceEntry5 item) {
		GalleryItemActivated?.Invoke(this, item);
	}
	void OnThumbnailSizeChanged(object sender, EventArgs e) {
		// The new size is stored under the gallery's current scale and saved right away.
		LanguageGrouper.SetTileSize(galleryScale, gallery.GetThumbnailSize());
		AppSettings.Current.Save();
		UpdateGalleryToolbar();
	}
	void OnMediaChanged(object sender, EventArgs e) {
		UpdateMediaControls();
	}
	void OnPreviewClick(object sender, EventArgs e) {
		ExportDialogs.ShowPreview(FindForm(), resource);
	}
	void OnExportClick(object sender, EventArgs e) {
		ExportDialogs.SaveResourceWithFormat(FindForm(), resource, null);
	}
	void OnFitClick(object sender, EventArgs e) {
		PreviousFrame();
	}
	void OnActualSizeClick(object sender, EventArgs e) {
		NextFrame();
	}
	void OnZoomInClick(object sender, EventArgs e) {
		ZoomIn();
	}
	void OnZoomOutClick(object sender, EventArgs e) {
		ZoomOut();
	}
	void OnPlaySoundClick(object sender, EventArgs e) {
		PlaySound();
	}
	void OnStopSoundClick(object sender, EventArgs e) {
		StopSound();
	}
	void OnPlayMediaClick(object sender, EventArgs e) {
		mediaPlayer.TogglePlayback();
		UpdateMediaControls();
	}
	void OnStopMediaClick(object sender, EventArgs e) {
		mediaPlayer.StopPlayback();
		UpdateMediaControls();
	}
	void OnSeekCaptureChanged(object sender, EventArgs e) {
		// Commits a drag that OnSeekScroll left open, once the bar releases mouse capture; a
		// capture change with no drag in progress is ignored.
		if (seekBar.Capture || !seeking) return;
		seeking = false;
		mediaPlayer.SeekTo(seekBar.Value / 1000d);
		UpdateMediaControls();
	}
	void OnTestDialogClick(object sender, EventArgs e) {
		TestDialog();
	}
	void OnOpenExternalClick(object sender, EventArgs e) {
		OpenExternally();
	}
	void OnFindTextClick(object sender, EventArgs e) {
		FindText(false);
	}
	void OnHexDataChanged(object sender, EventArgs e) {
		UpdateHexToolbar();
		ContentChanged?.Invoke(this, EventArgs.Empty);
	}
	void OnHexSelectionChanged(object sender, EventArgs e) {
		UpdateHexToolbar();
		ContentChanged?.Invoke(this, EventArgs.Empty);
	}
	void OnHexCaretChanged(object sender, EventArgs e) {
		// The grouping button mirrors the state at the caret, which can differ between positions.
		if (groupingButton != null) groupingButton.Checked = hexEditor.IsGroupingEnabled();
		UpdateHexToolbar();
	}
	void OnOffsetKeyDown(object sender, KeyEventArgs e) {
		if (e.KeyCode != Keys.Return) return;
		// The key is marked handled and suppressed so Return only jumps to the offset and goes no
		// further.
		e.Handled = true;
		e.SuppressKeyPress = true;
		GoToOffset();
	}
	void OnGoToClick(object sender, EventArgs e) {
		ShowGoToDialog();
	}
	void OnFindHexClick(object sender, EventArgs e) {
		FindInHex();
	}
	void OnSaveHexClick(object sender, EventArgs e) {
		SaveHexData();
	}
	void OnSaveSelectionRequested(object sender, EventArgs e) {
		SaveSelection();
	}
	void OnHexSaveClick(object sender, EventArgs e) {
		SaveChanges();
	}
	void OnHexUndoClick(object sender, EventArgs e) {
		CopySelected();
	}
	void OnHexRedoClick(object sender, EventArgs e) {
		PasteSelected();
	}
	void OnGroupingClick(object sender, EventArgs e) {
		hexEditor.SetGroupingEnabled(groupingButton.Checked);
	}
	void OnTextEditorChanged(object sender, EventArgs e) {
		ContentChanged?.Invoke(this, EventArgs.Empty);
	}
	void OnEditorSaveClick(object sender, EventArgs e) {
		SaveChanges();
	}
	void OnEditorUndoClick(object sender, EventArgs e) {
		CopySelected();
	}
	void OnEditorRedoClick(object sender, EventArgs e) {
		PasteSelected();
	}
	void OnEditorRevertClick(object sender, EventArgs e) {
		RevertResource();
	}
	void OnScriptSaveClick(object sender, EventArgs e) {
		SaveChanges();
	}
	void OnScriptUndoClick(object sender, EventArgs e) {
		CopySelected();
	}
	void OnScriptRedoClick(object sender, EventArgs e) {
		PasteSelected();
	}
	protected override void Dispose(bool disposing) {
		// Detaches the global culture handler and the entry handler and releases sound, media and
		// editors, so outside objects no longer reach this control through its handlers.
		if (disposing) {
			LocalizationHelper.RemoveCultureChangedHandler(new EventHandler(OnCultureChanged));
			StopSound();
			mediaPlayer.CloseMedia();
			CloseEditor();
			CloseScript();
			CloseTextEditor();
			if (resource != null)
				resource.RemoveChangedHandler(new EventHandler(OnResourceChanged));
		}
		base.Dispose(disposing);
	}
	/// <summary>
	/// Carries a worker thread's decoding result back to the UI thread, where ShowDecoded applies
	/// it.
	/// </summary>
	sealed class LoadResult {
		public string Content;
		public string MimeType;
		public bool IsDialog;
		public bool CanEdit;
	}
}
