/*
 * Parses the loaded bytes with BinaryResourceFormat into descriptors and shows one grid row per
 * entry; each row's Tag holds its descriptor. A selection change runs ShowSelected, which sets
 * selected and picks the pane. Text edits and picture replacements change that descriptor, refresh
 * its description cell and call PushEdit. ReadOriginalBytes serializes the list back, unless the
 * entry is read-only. OnBytesLoaded sets isReadOnly before rows are built, because ShowSelected
 * copies it to the text box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Resource_Cracker.Services;

/// <summary>
/// Lists the entries of a table resource, one row per entry; a picture entry can be
/// replaced from a file and a text entry can be edited.
/// </summary>
public sealed class StringTableEditor2 : BinaryDocumentView {
   private bool isReadOnly; // the loaded entry cannot be edited
   /// <summary>
   /// Only ShowSelected sets this; text and picture edits write into it.
   /// </summary>
   private ResourceDescriptor selected;
   private readonly DataGridView grid = new DataGridView();
   private readonly Panel detailPanel = new Panel();
   private readonly TextBox textBox = new TextBox();
   private readonly PictureBox pictureBox = new PictureBox();
   private readonly Button replaceButton = new Button();
   private readonly Label infoLabel = new Label();
   private readonly OpenFileDialog openFileDialog = new OpenFileDialog();
   /// <summary>
   /// One option set shared by text box, grid and toolbar searches, so settings carry between them.
   /// </summary>
   private readonly FormatOptions findOptions = new FormatOptions();
   private List<ResourceDescriptor> entries = new List<ResourceDescriptor>();
   /// <summary>
   /// Never null once loaded, because OnBytesLoaded replaces null with an empty array.
   /// </summary>
   private byte[] data = new byte[0];

   public StringTableEditor2() {
      grid.Dock = DockStyle.Fill;
      grid.ReadOnly = true;
      grid.AllowUserToAddRows = false;
      grid.AllowUserToDeleteRows = false;
      grid.RowHeadersVisible = false;
      grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
      grid.MultiSelect = false;
      grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
      grid.BackgroundColor = ThemeManager.GetBackgroundColor();
      grid.BorderStyle = BorderStyle.None;
      grid.Columns.Add(StringTable.LookupString(2071064529), StringTable.LookupString(2071064529));
      grid.Columns.Add(StringTable.LookupString(2071064516), StringTable.LookupString(2071064516));
      grid.Columns.Add(StringTable.LookupString(2071064527), StringTable.LookupString(2071064527));
      // Fill weights split the width about 30/20/50 across name, tag and description.
      grid.Columns[0].FillWeight = 30f;
      grid.Columns[1].FillWeight = 20f;
      grid.Columns[2].FillWeight = 50f;
      grid.SelectionChanged += this.OnSelectionChanged;
      textBox.Dock = DockStyle.Fill;
      textBox.Multiline = true;
      textBox.ScrollBars = ScrollBars.Vertical;
      textBox.AcceptsReturn = true;
      // Created here and disposed in Dispose.
      textBox.Font = new Font(StringTable.LookupString(2071064257), 9.75f);
      textBox.TextChanged += OnTextBoxChanged;
      pictureBox.Dock = DockStyle.Fill;
      pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
      pictureBox.BackColor = ThemeManager.GetBackgroundColor();
      replaceButton.Text = LocalizedStrings.bnv();
      replaceButton.AutoSize = true;
      replaceButton.Dock = DockStyle.Right;
      replaceButton.Click += OnReplaceClick;
      infoLabel.Dock = DockStyle.Fill;
      infoLabel.TextAlign = ContentAlignment.MiddleLeft;
      infoLabel.Padding = new Padding(8, 0, 0, 0);
      detailPanel.Dock = DockStyle.Bottom;
      detailPanel.Height = 140;
      detailPanel.Padding = new Padding(0, 6, 0, 0);
      // All four children share the panel; ShowSelected decides which are visible.
      detailPanel.Controls.Add(textBox);
      detailPanel.Controls.Add(pictureBox);
      detailPanel.Controls.Add(infoLabel);
      detailPanel.Controls.Add(replaceButton);
      this.Controls.Add(grid);
      this.Controls.Add(detailPanel);
      openFileDialog.Title = LocalizedStrings.bqh();
      openFileDialog.Filter = StringTable.LookupString(2071064563);
   }

   public override void Save(ToolStripBar toolStrip) {
      toolStrip.AddButton(LocalizedStrings.avy(), IconCache.GetWarningIcon(), OnFindClick, LocalizedStrings.bmz());
   }

   /// <summary>
   /// A search runs only when focus is inside the text box or the grid, checked in that order;
   /// otherwise false lets the host handle the key.
   /// </summary>
   public override bool ProcessHostKey(Control control, IWin32Window owner, bool backward) {
      if (TextFinder.IsControlWithin(textBox, control)) {
         TextFinder.FindInTextBox(owner, textBox, findOptions, backward);
         return true;
      }

      if (!TextFinder.IsControlWithin(grid, control)) {
         return false;
      }

      TextFinder.FindInGrid(owner, grid, findOptions, backward);
      return true;
   }

   public override void OnWordWrapChanged(bool enabled) {
      textBox.WordWrap = enabled;
      // With wrapping off, long lines need a horizontal scrollbar too.
      textBox.ScrollBars = enabled ? ScrollBars.Vertical : ScrollBars.Both;
   }

   protected override void OnBytesLoaded(byte[] bytes) {
      data = bytes ?? new byte[0];
      // Read-only only when an entry exists and its project refuses binary edits; with no entry
      // the view stays editable.
      isReadOnly = GetCurrentEntry() != null && !GetCurrentEntry().GetProject().AllowsBinaryEdit();
      List<ResourceDescriptor> parsed;
      // A failed parse throws before entries is replaced, so the previous list is kept.
      if (!BinaryResourceFormat.TryDeserialize(data, out parsed)) {
         throw new FormatException(LocalizedStrings.bqz());
      }

      entries = parsed;
      textBox.ReadOnly = isReadOnly;
      replaceButton.Enabled = !isReadOnly;
      this.PopulateRows();
      OnWordWrapChanged(AppSettings.Current.WordWrap);
   }

   protected override byte[] ReadOriginalBytes() {
      // Read-only returns the loaded bytes untouched; otherwise the entries are serialized against
      // them.
      return isReadOnly ? data : BinaryResourceFormat.Serialize(data, entries);
   }

   // Tints rows whose text or data differ from the copy they were loaded with.
   protected override void OnContentUpdated() {
      foreach (DataGridViewRow dataGridViewRow in grid.Rows) {
         ResourceDescriptor entry = dataGridViewRow.Tag as ResourceDescriptor;
         // Text is compared with GetNote and data with GetExtra byte by byte; a row without a
         // descriptor is never tinted.
         bool changed = entry != null && (entry.GetText() != entry.GetNote() || !BytesEqual(entry.GetData(), entry.GetExtra()));
         dataGridViewRow.DefaultCellStyle.BackColor = changed ? ColorPalette.GetChangedColor() : ThemeManager.GetBackgroundColor();
      }
   }

   private void PopulateRows() {
      grid.Rows.Clear();
      foreach (ResourceDescriptor entry in entries) {
         int index = grid.Rows.Add(new object[]{ entry.GetName(), entry.GetTag(), entry.Describe() });
         // The Tag links the row back to its descriptor for ShowSelected, RefreshRow and the
         // tinting.
         grid.Rows[index].Tag = entry;
      }

      if (grid.Rows.Count > 0) {
         grid.Rows[0].Selected = true;
      } else {
         // With no rows nothing gets selected, so the panes are updated directly and cleared.
         ShowSelected();
      }
   }

   // Shows the pane matching the selected row: the text box for text entries, the
   // picture/replace pane for picture entries, a label otherwise.
   private void ShowSelected() {
      // A current row without a descriptor Tag counts as no selection.
      selected = grid.CurrentRow == null ? null : grid.CurrentRow.Tag as ResourceDescriptor;
      bool showText = selected != null && selected.HasText();
      bool showImage = selected != null && selected.GetIsCompressed();
      textBox.Visible = showText;
      pictureBox.Visible = showImage;
      replaceButton.Visible = showImage;
      infoLabel.Visible = !showText && !showImage;
      if (showText) {
         // This assignment also raises TextChanged; the box is held read-only meanwhile so
         // OnTextBoxChanged skips it.
         textBox.ReadOnly = true;
         textBox.Text = selected.GetText() ?? string.Empty;
         textBox.ReadOnly = isReadOnly;
      }

      if (showImage) {
         // The old image is disposed only after the new one is in place, so the box never shows a
         // disposed image.
         Image image = pictureBox.Image;
         pictureBox.Image = IconCodec.TryLoadImage(selected.GetData());
         if (image != null) {
            image.Dispose();
         }

         // Enablement follows isReadOnly, so a load after a read-only one restores the button.
         replaceButton.Enabled = !isReadOnly;
      }

      if (!showText && !showImage) {
         // Empty when nothing is selected.
         infoLabel.Text = selected == null ? string.Empty : selected.GetTag() + StringTable.LookupString(2071051556) + selected.Describe();
      }
   }

   private void ReplaceImage() {
      // Returns silently for read-only views, no selection, or non-picture entries.
      if (isReadOnly || selected == null || !selected.GetIsCompressed()) {
         return;
      }

      if (openFileDialog.ShowDialog(this.FindForm()) != DialogResult.OK) {
         return;
      }

      byte[] fileBytes;
      try {
         fileBytes = System.IO.File.ReadAllBytes(openFileDialog.FileName);
      } catch (Exception ex) {
         MessageBox.Show(this, ex.Message, LocalizedStrings.bqh(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
         return;
      }

      // Files that are not image data are rejected before the entry changes.
      if (!IconCodec.IsImageData(fileBytes)) {
         MessageBox.Show(this, LocalizedStrings.bnw(), LocalizedStrings.bqh(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
         return;
      }

      // Data first, so the refreshed description and the reloaded picture both show the new bytes
      // before the edit is pushed.
      selected.SetData(fileBytes);
      this.RefreshRow(selected);
      this.ShowSelected();
      PushEdit();
   }

   // Refreshes the description column of the row bound to `entry`.
   private void RefreshRow(ResourceDescriptor entry) {
      foreach (DataGridViewRow dataGridViewRow in grid.Rows) {
         // Reference match on the Tag; stops at the first row; if no row matches nothing changes.
         if (dataGridViewRow.Tag == entry) {
            dataGridViewRow.Cells[2].Value = entry.Describe();
            break;
         }
      }
   }

   private static bool BytesEqual(byte[] first, byte[] second) {
      // Same reference, including two nulls, is equal.
      if (first == second) {
         return true;
      }

      if (first == null || second == null || first.Length != second.Length) {
         return false;
      }

      // Example: {1,2} against {1,3} returns false at index 1.
      for (int i = 0; i < first.Length; i++) {
         if (first[i] != second[i]) {
            return false;
         }
      }

      return true;
   }

   protected override void Dispose(bool disposing) {
      if (disposing) {
         if (pictureBox.Image != null) {
            pictureBox.Image.Dispose();
         }

         openFileDialog.Dispose();
         // The font from the constructor is swapped out before disposal, so the box never holds a
         // disposed font.
         Font font = textBox.Font;
         textBox.Font = SystemFonts.MessageBoxFont;
         font.Dispose();
      }

      base.Dispose(disposing);
   }

   private void OnSelectionChanged(object sender, EventArgs e) {
      ShowSelected();
   }

   private void OnTextBoxChanged(object sender, EventArgs e) {
      // Also skips the programmatic assignment in ShowSelected, because the box is read-only
      // during it.
      if (IsBusy() || selected == null || !selected.HasText() || textBox.ReadOnly) {
         return;
      }

      // Every keystroke updates the descriptor, its row and the edit history.
      selected.SetText(textBox.Text);
      this.RefreshRow(selected);
      PushEdit();
   }

   private void OnReplaceClick(object sender, EventArgs e) {
      ReplaceImage();
   }

   private void OnFindClick(object sender, EventArgs e) {
      // The toolbar button always searches the grid forward.
      TextFinder.FindInGrid(this.FindForm(), grid, findOptions, false);
   }
}
