/*
 * Shows one resource's bytes either in a hex editor or, when the bytes decode as text, in a text
 * editor, and converts between the two when the user toggles modes. Loading keeps the original
 * bytes, the detected encoding and the count of trailing NUL characters, so the text can be turned
 * back into bytes with the same ending. Undo, redo, find and the modified flag all dispatch on
 * textMode. In text mode they also depend on whether the word-wrap overlay text box is showing.
 * Edits in either editor are reported through RaiseContentChanged unless the view is busy.
 */
using Resource_Cracker.Services;
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

public sealed class DualModeEditor : BinaryDocumentView
{
 private TextOverlay textOverlay;
 private ToolStripButton textModeButton;
 private bool textMode;
 private Encoding encoding;
 /// <summary>
 /// Number of NUL characters stripped from the decoded text; ReadOriginalBytes appends them again
 /// before encoding.
 /// </summary>
 private int trailingNullCount;
 /// <summary>
 /// Text of the loaded bytes without trailing NULs, used as the baseline for IsModified in text
 /// mode; null when those bytes are not text.
 /// </summary>
 private string originalText;
 /// <summary>
 /// Bytes as loaded, used to rebuild the hex view and the text baseline when switching modes.
 /// </summary>
 private byte[] originalData;
 private HexEditorControl hexEditor = new HexEditorControl();
 private DocumentHost textEditor = new DocumentHost();
 private FormatOptions findOptions = new FormatOptions();
 public DualModeEditor()
 {
 hexEditor.Dock = DockStyle.Fill;
 hexEditor.AddDataChanged(new EventHandler(OnHexDataChanged));
 hexEditor.AddResized(new EventHandler(OnSaveSelectionRequested));
 textEditor.Dock = DockStyle.Fill;
 textEditor.Visible = false;
 textEditor.SetShowSpaces(false);
 textEditor.SetShowTabs(false);
 textEditor.SetShowEolMarker(false);
 textEditor.SetShowVerticalRuler(false);
 textEditor.Font = new System.Drawing.Font(StringTable.epw(2071064257), 9.75f);
 textEditor.GetDocument().AddTextChanged(new EventHandler<SelectionEventArgs>(OnTextEdited));
 this.Controls.Add(hexEditor);
 this.Controls.Add(textEditor);
 // The overlay's text box is added as a third child control; OnWordWrapChanged decides whether it
 // is shown.
 textOverlay = new TextOverlay(textEditor, false);
 this.Controls.Add(textOverlay.GetTextBox());
 }
 public HexEditorControl GetHexBox()
 {
 return hexEditor;
 }
 public override void NotifyWordWrapChanged()
 {
 AppSettings settings = AppSettings.Current;
 textEditor.Font = settings.EditorFont;
 if (textOverlay != null)
 {
 textOverlay.GetTextBox().Font = textEditor.Font;
 }
 hexEditor.SetFont(AppSettings.CreateFont(settings.HexFontName, settings.HexFontSize, StringTable.epw(2071064257)));
 hexEditor.SetBytesPerLine(settings.HexBytesPerLine);
 hexEditor.SetGroupSize(settings.HexGroupSize);
 hexEditor.SetChangesVisible(settings.HexShowChanges);
 }
 public override void Save(ToolStripBar bar)
 {
 // Builds the toolbar rather than writing data: a text-mode toggle, a find button and a word-wrap
 // button, then syncs the toggle with the loaded data.
 textModeButton = bar.AddCheckButton(LocalizedStrings.bmx(), IconCache.GetImageM(), new EventHandler(OnTextModeClicked), LocalizedStrings.bmy());
 bar.AddButton(LocalizedStrings.avy(), IconCache.GetWarningIcon(), new EventHandler(OnFindClicked), LocalizedStrings.bmz());
 CreateWordWrapButton(bar);
 UpdateTextModeButton();
 }
 private void SaveSelection()
 {
 // Nothing is saved when there is no current entry or the selection is empty.
 if (GetCurrentEntry() == null || hexEditor.GetSelectionLength() <= 0)
 {
 return;
 }
 ExportDialogs.SaveBytesAs(this.FindForm(), hexEditor.GetSelectedBytes(), string.Format(StringTable.epw(2071064304), ResourceNames.GetFileName(GetCurrentEntry()), hexEditor.GetSelectionStart(), hexEditor.GetSelectionLength()), StringTable.epw(2071064302), LocalizedStrings.aym());
 }
 public override bool IsModified
 {
 get
 {
 if (textMode)
 {
 // Text mode compares the editor text to the trimmed original, so a NUL-only tail does not count
 // as a change; with no baseline it reports unmodified.
 return originalText != null && textEditor.GetDocument().GetTextContent() != originalText;
 }
 return hexEditor.HasChanges();
 }
 }
 public override bool CanUndo
 {
 get
 {
 // While the wrap overlay is visible, its own text box history is used instead of the document's
 // undo stack.
 if (textMode && textOverlay != null && textOverlay.IsTextBoxVisible())
 {
 return textOverlay.GetTextBox().CanUndo;
 }
 if (!textMode)
 {
 return hexEditor.CanUndo();
 }
 return textEditor.GetDocument().GetUndoStack().CanUndo();
 }
 }
 public override bool CanRedo
 {
 get
 {
 // Redo is unavailable while the overlay is showing: this branch returns false in text mode and
 // the hex editor's answer otherwise.
 if (!textMode || textOverlay != null && textOverlay.IsTextBoxVisible())
 {
 return !textMode && hexEditor.CanRedo();
 }
 return textEditor.GetDocument().GetUndoStack().CanRedo();
 }
 }
 public override void Undo()
 {
 if (textMode && textOverlay != null && textOverlay.IsTextBoxVisible())
 {
 // Returns before RaiseContentChanged, so an undo inside the overlay does not report a content
 // change here.
 textOverlay.GetTextBox().Undo();
 return;
 }
 if (textMode)
 {
 textEditor.Undo();
 }
 else
 {
 hexEditor.Undo();
 }
 RaiseContentChanged();
 }
 public override void Redo()
 {
 if (textMode && textOverlay != null && textOverlay.IsTextBoxVisible())
 {
 // Mirrors CanRedo: redo does nothing while the overlay is showing.
 return;
 }
 if (textMode)
 {
 textEditor.Redo();
 }
 else
 {
 hexEditor.Redo();
 }
 RaiseContentChanged();
 }
 protected override void OnBytesLoaded(byte[] data)
 {
 originalData = data;
 hexEditor.LoadData(data, GetCurrentEntry().GetCachedBytes());
 string text;
 // Decoding successfully does not switch textMode on; the current mode is kept, and only
 // undecodable data forces hex mode.
 bool isText = ResourceTypeResolver.TryDecode(data, out text, out encoding);
 if (!isText)
 {
 textMode = false;
 }
 if (isText)
 {
 // new char[1] holds a single NUL, so only NULs are trimmed: "abc\0\0" gives a count of 2 and the
 // text "abc".
 trailingNullCount = text.Length - text.TrimEnd(new char[1]).Length;
 originalText = text.TrimEnd(new char[1]);
 textEditor.GetDocument().SetTextContent(originalText);
 // Cleared so that loading the text is not itself an undo step.
 textEditor.GetDocument().GetUndoStack().Reset();
 string trimmed = originalText.TrimStart();
 // Only the exact UTF-16 declaration picks the UTF-16 highlighter; any other text starting with
 // "<?xml" is treated as UTF-8 XML. If the chosen name is not registered, Plain Text is used.
 string syntaxName = (trimmed.StartsWith("<?xml") ? (trimmed.StartsWith("<?xml version=\"1.0\" encoding=\"utf-16\"?>") ? "XML (UTF-16)" : "XML (UTF-8)") : "Plain Text");
 textEditor.GetDocument().SetHighlighter(ExtensionRegistry.GetInstance().FindByName(syntaxName) ?? ExtensionRegistry.GetInstance().FindByName("Plain Text"));
 }
 else
 {
 originalText = null;
 }
 hexEditor.Visible = !textMode;
 textEditor.Visible = textMode;
 UpdateTextModeButton();
 }
 protected override void OnLoadBytes()
 {
 // Cached bytes are pulled in only when the hex view has no pending edits, so user changes are not
 // overwritten.
 if (!hexEditor.HasChanges())
 {
 hexEditor.UpdateData(GetCurrentEntry().GetCachedBytes());
 }
 }
 protected override byte[] ReadOriginalBytes()
 {
 if (textMode)
 {
 // Appending the stored NUL count restores the trailing NULs that were trimmed on load, and the
 // result is encoded with the same encoding.
 return ResourceTypeResolver.Encode(textEditor.GetDocument().GetTextContent() + new string('\0', trailingNullCount), encoding);
 }
 return hexEditor.GetData();
 }
 private void SetTextMode(bool enabled)
 {
 if (enabled == textMode)
 {
 return;
 }
 // The bytes and the modified flag are read before textMode flips, because both depend on the mode
 // being left.
 byte[] data = ReadOriginalBytes();
 bool modified = IsModified;
 textMode = enabled;
 if (enabled)
 {
 string text;
 Encoding textEncoding;
 if (!ResourceTypeResolver.TryDecode(data, out text, out textEncoding))
 {
 // When the current bytes cannot be decoded, the flip is undone and the toggle and views are
 // resynced.
 textMode = false;
 textModeButton.Checked = false;
 hexEditor.Visible = true;
 OnWordWrapChanged(AppSettings.Current.WordWrap);
 return;
 }
 encoding = textEncoding;
 trailingNullCount = text.Length - text.TrimEnd(new char[1]).Length;
 textEditor.GetDocument().SetTextContent(text.TrimEnd(new char[1]));
 textEditor.GetDocument().GetUndoStack().Reset();
 string loadedText;
 Encoding loadedEncoding;
 // The baseline comes from the loaded bytes, not the bytes at switch time, so edits made in hex
 // mode still show as modifications in text mode.
 originalText = (ResourceTypeResolver.TryDecode(originalData, out loadedText, out loadedEncoding) ? loadedText.TrimEnd(new char[1]) : null);
 }
 else
 {
 // The hex view restarts from the original bytes, and text edits are replayed on top only if there
 // were any, so they appear as hex changes.
 hexEditor.LoadData(originalData, GetCurrentEntry().GetCachedBytes());
 if (modified)
 {
 ApplyBytes(data);
 }
 }
 hexEditor.Visible = !textMode;
 OnWordWrapChanged(AppSettings.Current.WordWrap);
 RaiseContentChanged();
 }
 public override void OnWordWrapChanged(bool wordWrap)
 {
 if (WordWrapButton != null && WordWrapButton.Checked != wordWrap)
 {
 // The button is updated only when its state differs, with SuppressWordWrap set for the duration
 // of the assignment.
 SuppressWordWrap = true;
 WordWrapButton.Checked = wordWrap;
 SuppressWordWrap = false;
 }
 if (textOverlay != null)
 {
 // The overlay text box is used only for wrapped text in text mode.
 textOverlay.ShowEditor(wordWrap && textMode, textMode);
 }
 if (!textMode)
 {
 hexEditor.Visible = true;
 }
 }
 public override bool ProcessHostKey(Control focused, IWin32Window owner, bool backwards)
 {
 // The target is the editor that contains the focused control and matches the current mode; false
 // lets the caller handle the key elsewhere.
 if (textMode && textOverlay != null && textOverlay.IsTextBoxVisible() && TextFinder.IsControlWithin(textOverlay.GetTextBox(), focused))
 {
 TextFinder.FindInTextBox(owner, textOverlay.GetTextBox(), findOptions, backwards);
 return (true);
 }
 if (textMode && TextFinder.IsControlWithin(textEditor, focused))
 {
 TextFinder.FindInEditor(owner, textEditor, findOptions, backwards);
 return (true);
 }
 if (!textMode && TextFinder.IsControlWithin(hexEditor, focused))
 {
 TextFinder.FindInBinaryBuffer(owner, hexEditor, findOptions, backwards);
 return (true);
 }
 return (false);
 }
 private void FindNext()
 {
 // Unlike ProcessHostKey, the target is chosen by mode alone, and the search always goes forward.
 if (textMode && textOverlay != null && textOverlay.IsTextBoxVisible())
 {
 TextFinder.FindInTextBox(this.FindForm(), textOverlay.GetTextBox(), findOptions, false);
 }
 else if (textMode)
 {
 TextFinder.FindInEditor(this.FindForm(), textEditor, findOptions, false);
 }
 else
 {
 TextFinder.FindInBinaryBuffer(this.FindForm(), hexEditor, findOptions, false);
 }
 }
 private void ApplyBytes(byte[] data)
 {
 IByteStream stream = hexEditor.GetEditor().GetByteProvider();
 // Only differing bytes in the common range are written: with 10 bytes in the provider and 12 new
 // ones, bytes 0 to 9 are compared and the last 2 are appended at offset 10.
 for (long count = Math.Min(stream.Length, data.Length), i = 0; i < count; i++)
 {
 if (stream.ReadByte(i) != data[i])
 {
 stream.WriteByte(i, data[i]);
 }
 }
 if (data.Length > stream.Length)
 {
 byte[] extra = new byte[data.Length - stream.Length];
 Array.Copy(data, stream.Length, extra, 0L, extra.Length);
 stream.WriteBytes(stream.Length, extra);
 }
 else if (data.Length < stream.Length)
 {
 stream.WriteInt64(data.Length, stream.Length - data.Length);
 }
 hexEditor.GetEditor().Invalidate();
 }
 private void UpdateTextModeButton()
 {
 if (textModeButton == null)
 {
 return;
 }
 string text;
 Encoding textEncoding;
 // The toggle is enabled only when the loaded bytes decode as text; this method does nothing
 // before the toolbar exists.
 textModeButton.Enabled = originalData != null && ResourceTypeResolver.TryDecode(originalData, out text, out textEncoding);
 textModeButton.Checked = textMode;
 }
 private void OnHexDataChanged(object sender, EventArgs e)
 {
 // Changes made while IsBusy() returns true, such as during loads, are not forwarded.
 if (!IsBusy())
 {
 RaiseContentChanged();
 }
 }
 private void OnSaveSelectionRequested(object sender, EventArgs e)
 {
 SaveSelection();
 }
 private void OnTextEdited(object sender, SelectionEventArgs e)
 {
 if (!IsBusy())
 {
 RaiseContentChanged();
 }
 }
 private void OnTextModeClicked(object sender, EventArgs e)
 {
 SetTextMode(textModeButton.Checked);
 }
 private void OnFindClicked(object sender, EventArgs e)
 {
 FindNext();
 }
}
