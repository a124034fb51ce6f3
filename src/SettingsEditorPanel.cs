/*
 * Edits a version resource stored as bytes. OnBytesLoaded parses the data into the fixed-info
 * fields, the flag check boxes, a per-translation cache of string tables and the translations
 * grid. ReadOriginalBytes reparses the current entry's bytes, applies the edited values and
 * serializes the result. The stringTables cache holds every string table, but stringsGrid shows
 * only the one named by currentTableKey, so StoreCurrentTable must copy the grid back before the
 * selection changes or bytes are built. Edits call PushEdit, and OnContentUpdated compares the
 * controls with LoadResource's result to bold and colour what differs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// VERSION resource editor.
/// </summary>
public sealed class SettingsEditorPanel : BinaryDocumentView
{
	#region Static
	/// <summary>
	/// Flag bits that each get a check box, in display order. ReadOriginalBytes ORs them into a
	/// mask (1|2|4|8|16|32 = 0x3F) and keeps any original bit outside that mask unchanged.
	/// </summary>
	private static readonly UInt32[] flagsVals = new UInt32[] { 1, 2, 4, 8, 16, 32 };
	/// <summary>
	/// Items of fileOsCombo. FormatListValue matches a value to an item by the prefix "0x" plus
	/// eight hex digits, and ParseNumber reads an item back through its "0x" prefix, so every entry
	/// must keep that form.
	/// </summary>
	private static readonly Object[] fileOs = new Object[] { "0x00000000", "0x00000001", "0x00000002", "0x00000003", "0x00000004", "0x00040000" };
	/// <summary>
	/// Items of fileTypeCombo, matched and parsed the same way as fileOs. The list order sets only
	/// the display order and plays no part in lookup.
	/// </summary>
	private static readonly Object[] fileTypeL = new Object[] { "0x00000001", "0x00000002", "0x00000003", "0x00000000", "0x00000004", "0x00000005", "0x00000007" };
	/// <summary>
	/// Keys offered by the add-string drop-down, minus those already in the grid. flagsQ gives a
	/// tooltip for exactly these keys, so the two must change together.
	/// </summary>
	private static readonly String[] stringKeys = new String[] { "040904B0", "041D04B0", "041A04B0", "041404E4", "040A04B0", "041604B0", "040C04B0", "040704B0", "041F04B0", "040104E3", "040409E4", "040204B1" };
	/// <summary>
	/// Maps a flag bit to its check-box caption; any value outside flagsVals gives an empty
	/// caption.
	/// </summary>
	private static String flagsSFL(UInt32 x)
	{
		switch (x)
		{
			case 1: return LocalizedStrings.FlagDebug();
			case 2: return LocalizedStrings.FlagPrerelease();
			case 4: return LocalizedStrings.FlagPatched();
			case 8: return LocalizedStrings.FlagPrivateBuild();
			case 0x10: return LocalizedStrings.FlagInfoInferred();
			case 0x20: return LocalizedStrings.FlagSpecialBuild();
			default: return String.Empty;
		}
	}
	#endregion
	/// <summary>
	/// Key of the table that stringsGrid shows, or null when none is shown. While it is null,
	/// StoreCurrentTable does nothing.
	/// </summary>
	private String currentTableKey;
	/// <summary>
	/// True while ShowSelectedTable refills the grid. ShowSelectedTable and StoreCurrentTable
	/// return early while it is set, so clearing the rows is not stored back into the cache.
	/// </summary>
	private Boolean updating;
	/// <summary>
	/// Derived from the panel font and used to mark changed controls. Dispose puts the normal font
	/// back on controls that still use it before disposing it.
	/// </summary>
	private Font boldFont;
	private readonly TextBox fileVersionBox = new TextBox();
	private readonly TextBox productVersionBox = new TextBox();
	private readonly TextBox flagsMaskBox = new TextBox();
	private readonly ComboBox fileOsCombo = new ComboBox();
	private readonly ComboBox fileTypeCombo = new ComboBox();
	private readonly TextBox fileSubtypeBox = new TextBox();
	/// <summary>
	/// Filled in flagsVals order by CreateFixedInfoGroup. Each box's Tag holds its bit as a boxed
	/// UInt32, which the code reads back with (UInt32) casts.
	/// </summary>
	private readonly List<CheckBox> flagChecks = new List<CheckBox>();
	private readonly ComboBox translationCombo = new ComboBox();
	private readonly DataGridView stringsGrid = new DataGridView();
	private readonly DataGridView translationsGrid = new DataGridView();
	private readonly ErrorProvider errorProvider = new ErrorProvider();

	/// <summary>
	/// Cache of all string tables by translation key. Each list keeps row order, and
	/// ReadOriginalBytes writes entries in that order.
	/// </summary>
	private Dictionary<String, List<KeyValuePair<String, String>>> stringTables = new Dictionary<String, List<KeyValuePair<String, String>>>();
	/// <summary>
	/// Kept between searches, so each Find starts with the previous options.
	/// </summary>
	private FormatOptions findOptions = new FormatOptions();
	private readonly TooltipHelper toolTips = new TooltipHelper();
	#region Constructor
	/// <summary>
	/// Initializes a new instance of the SettingsEditorPanel class.
	/// </summary>
	public SettingsEditorPanel()
	{
		// Turned off again by WindowRedraw.SetControlFlag(grid, false) in ResetGrid.
		WindowRedraw.EnableControlFlag(this.stringsGrid);
		WindowRedraw.EnableControlFlag(this.translationsGrid);
		// Built from the font in effect at construction, so it matches this.Font, which
		// MarkControl switches back to.
		this.boldFont = new Font(this.Font, FontStyle.Bold);
		this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
		// Three rows: fixed info sized to its content, strings taking the remaining height, and
		// translations fixed at 130 pixels.
		TableLayoutPanel tableLayout = new TableLayoutPanel();
		tableLayout.Dock = DockStyle.Fill;
		tableLayout.ColumnCount = 1;
		tableLayout.RowCount = 3;
		tableLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
		tableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100.0f));
		tableLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 130.0f));
		tableLayout.Padding = new Padding(4);
		tableLayout.Controls.Add(this.CreateFixedInfoGroup(), 0, 0);
		tableLayout.Controls.Add(this.CreateStringsGroup(), 0, 1);
		tableLayout.Controls.Add(this.CreateTranslationsGroup(), 0, 2);
		this.Controls.Add(tableLayout);
	}
	#endregion
	/// <summary>
	/// Tooltip text for a flag bit. Values outside flagsVals give null.
	/// </summary>
	private static String flagsSF(UInt32 x)
	{
		switch (x)
		{
			case 1: return LocalizedStrings.FlagDebugTip();
			case 2: return LocalizedStrings.FlagPrereleaseTip();
			case 4: return LocalizedStrings.FlagPatchedTip();
			case 8: return LocalizedStrings.FlagPrivateBuildTip();
			case 0x10: return LocalizedStrings.FlagInfoInferredTip();
			case 0x20: return LocalizedStrings.FlagSpecialBuildTip();
			default: return null;
		}
	}
	/// <summary>
	/// Tooltip for each key in stringKeys. Any other key gives null, which UpdateRowToolTip turns
	/// into an empty tooltip.
	/// </summary>
	private static String flagsQ(String x)
	{
		switch (x)
		{
			case "040904B0": return LocalizedStrings.StandardKeyTip1();
			case "041D04B0": return LocalizedStrings.StandardKeyTip2();
			case "041A04B0": return LocalizedStrings.StandardKeyTip3();
			case "041404E4": return LocalizedStrings.StandardKeyTip4();
			case "040A04B0": return LocalizedStrings.StandardKeyTip5();
			case "041604B0": return LocalizedStrings.StandardKeyTip6();
			case "040C04B0": return LocalizedStrings.StandardKeyTip7();
			case "040704B0": return LocalizedStrings.StandardKeyTip8();
			case "041F04B0": return LocalizedStrings.StandardKeyTip9();
			case "040104E3": return LocalizedStrings.StandardKeyTip10();
			case "040409E4": return LocalizedStrings.StandardKeyTip11();
			case "040204B1": return LocalizedStrings.StandardKeyTip12();
			default: return null;
		}
	}
	/// <summary>
	/// Puts one tooltip, taken from the trimmed key, on both the key and value cells. The
	/// placeholder new row is skipped because it holds no committed value.
	/// </summary>
	private static void UpdateRowToolTip(DataGridViewRow nrow)
	{
		if (nrow == null || nrow.IsNewRow)
			return;
		// Convert.ToString turns a null cell value into an empty string, so Trim never receives
		// null.
		String str = flagsQ(Convert.ToString(nrow.Cells[0].Value).Trim());
		String tip = String.IsNullOrEmpty(str) ? String.Empty : TooltipHelper.Wrap(str);
		nrow.Cells[0].ToolTipText = tip;
		nrow.Cells[1].ToolTipText = tip;
	}

	#region Search
	/// <summary>
	/// Adds a Find button to the host toolbar that runs a forward search.
	/// </summary>
	public override void Save(ToolStripBar bar)
	{
		bar.AddButton(LocalizedStrings.FindButton(), IconCache.GetWarningIcon(), this.OnFindClick, LocalizedStrings.FindButtonTip());
	}
	/// <summary>
	/// When focus is outside this panel it returns false and leaves the key unhandled. Otherwise it
	/// searches in the requested direction and reports the key as handled.
	/// </summary>
	public override Boolean ProcessHostKey(Control control, IWin32Window owner, Boolean reverse)
	{
		if (!TextFinder.IsControlWithin(this, control))
			return false;
		this.Find(owner, reverse);
		return true;
	}
	/// <summary>
	/// Builds two parallel lists. names holds each searchable text, and setters holds, at the same
	/// index, an action that focuses that control and selects a range. focusIndex marks the focused
	/// entry so the search starts there, with its current selection when it is editable text.
	/// Entries go in this order: text boxes, combos, check boxes, string cells, then translation
	/// cells.
	/// </summary>
	private void Find(IWin32Window owner, Boolean reverse)
	{
		List<String> names = new List<String>();
		List<Action<Int32, Int32>> setters = new List<Action<Int32, Int32>>();
		Int32 focusIndex = 0;
		Int32 selectionStart = 0;
		Int32 selectionLength = 0;
		Boolean hasSelection = false;
		Boolean hasFocus = false;
		// The lambda captures the local counters and lists. Because of hasFocus, only the first
		// focused control found sets focusIndex.
		Action<Control> addControl = control =>
		{
			TextBoxBase textBox = control as TextBoxBase;
			ComboBox comboBox = control as ComboBox;
			// A DropDownList combo cannot select text, so it counts as not editable: a match only
			// focuses it, and no selection is reported for it.
			Boolean editable = textBox != null || (comboBox != null && comboBox.DropDownStyle != ComboBoxStyle.DropDownList);
			names.Add(control.Text ?? String.Empty);
			setters.Add((start, length) =>
			{
				control.Focus();
				if (textBox != null)
					textBox.Select(start, length);
				else if (editable)
					comboBox.Select(start, length);
			});
			if (!hasFocus && control.ContainsFocus)
			{
				hasFocus = true;
				focusIndex = names.Count - 1;
				hasSelection = editable;
				if (textBox != null)
				{
					selectionStart = textBox.SelectionStart;
					selectionLength = textBox.SelectionLength;
				}
				else if (editable)
				{
					selectionStart = comboBox.SelectionStart;
					selectionLength = comboBox.SelectionLength;
				}
			}
		};
		addControl(this.fileVersionBox);
		addControl(this.productVersionBox);
		addControl(this.fileSubtypeBox);
		addControl(this.flagsMaskBox);
		addControl(this.fileOsCombo);
		addControl(this.fileTypeCombo);
		addControl(this.translationCombo);
		// Check boxes are searched by caption. A match only focuses the box, and no selection is
		// recorded for it.
		foreach (CheckBox check in this.flagChecks)
		{
			CheckBox checkBox = check;
			names.Add(checkBox.Text ?? String.Empty);
			setters.Add((start, length) => checkBox.Focus());
			if (!hasFocus && checkBox.ContainsFocus)
			{
				hasFocus = true;
				focusIndex = names.Count - 1;
			}
		}
		SettingsEditorPanel.CollectGridCells(this.stringsGrid, names, setters, ref focusIndex, ref selectionStart, ref selectionLength, ref hasSelection, ref hasFocus);
		SettingsEditorPanel.CollectGridCells(this.translationsGrid, names, setters, ref focusIndex, ref selectionStart, ref selectionLength, ref hasSelection, ref hasFocus);
		// TextFinder reports the matching index and range, and the callback passes them to the
		// setter at that index.
		TextFinder.FindInListWithCallback(owner, this.findOptions, reverse, names, focusIndex, selectionStart, selectionLength, hasSelection, (index, start, length) => setters[index](start, length));
	}
	/// <summary>
	/// Adds each text cell row by row, skipping the placeholder row and check-box cells. The cell
	/// being edited contributes the editing control's live text and selection, so the search sees
	/// uncommitted input.
	/// </summary>
	private static void CollectGridCells(
		DataGridView grid,
		List<String> names,
		List<Action<Int32, Int32>> setters,
		ref Int32 focusIndex,
		ref Int32 selectionStart,
		ref Int32 selectionLength,
		ref Boolean hasSelection,
		ref Boolean hasFocus)
	{
		foreach (DataGridViewRow nrow in grid.Rows)
		{
			if (nrow.IsNewRow)
				continue;
			foreach (DataGridViewCell cell in nrow.Cells)
			{
				if (cell is DataGridViewCheckBoxCell)
					continue;
				// FormattedValue is the text as displayed, which can differ from the stored Value.
				String text = Convert.ToString(cell.FormattedValue) ?? String.Empty;
				TextBoxBase editor = null;
				if (grid.IsCurrentCellInEditMode && grid.CurrentCell == cell)
				{
					TextBoxBase editingBox = grid.EditingControl as TextBoxBase;
					if (editingBox != null)
					{
						editor = editingBox;
						text = editingBox.Text ?? String.Empty;
					}
				}
				names.Add(text);
				// The indexes are copied into locals so the setter later selects this cell by
				// position.
				Int32 rowIndex = cell.RowIndex;
				Int32 columnIndex = cell.ColumnIndex;
				setters.Add((start, length) => TextFinder.SelectGridCell(grid, rowIndex, columnIndex, start, length));
				// A cell counts as focused only when the grid holds focus and the cell is current.
				// Without an editing box, hasSelection is false and no selection is passed.
				if (!hasFocus && grid.ContainsFocus && grid.CurrentCell == cell)
				{
					hasFocus = true;
					focusIndex = names.Count - 1;
					hasSelection = editor != null;
					if (editor != null)
					{
						selectionStart = editor.SelectionStart;
						selectionLength = editor.SelectionLength;
					}
				}
			}
		}
	}
	#endregion
	#region Layout
	/// <summary>
	/// Four columns of label/field pairs, two pairs per row in rows 0 to 2. Row 3 holds the flags
	/// label and a flow panel that spans the remaining three columns.
	/// </summary>
	private GroupBox CreateFixedInfoGroup()
	{
		GroupBox groupverFixedInfo = new GroupBox();
		groupverFixedInfo.Text = LocalizedStrings.FixedInfoGroup();
		groupverFixedInfo.Dock = DockStyle.Fill;
		groupverFixedInfo.AutoSize = true;
		groupverFixedInfo.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		TableLayoutPanel tableFixedInfo = new TableLayoutPanel();
		tableFixedInfo.Dock = DockStyle.Top;
		tableFixedInfo.AutoSize = true;
		tableFixedInfo.ColumnCount = 4;
		tableFixedInfo.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
		tableFixedInfo.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50.0f));
		tableFixedInfo.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
		tableFixedInfo.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50.0f));

		// The combos keep the default editable style, so the user can type a value that is not in
		// the list, and ParseNumber reads it.
		this.fileOsCombo.Items.AddRange(SettingsEditorPanel.fileOs);
		this.fileTypeCombo.Items.AddRange(SettingsEditorPanel.fileTypeL);
		this.AddField(tableFixedInfo, LocalizedStrings.FileVersionLabel(), this.fileVersionBox, 0, 0, LocalizedStrings.FileVersionTip());
		this.AddField(tableFixedInfo, LocalizedStrings.ProductVersionLabel(), this.productVersionBox, 2, 0, LocalizedStrings.ProductVersionTip());
		this.AddField(tableFixedInfo, LocalizedStrings.FileOsLabel(), this.fileOsCombo, 0, 1, LocalizedStrings.FileOsTip());
		this.AddField(tableFixedInfo, LocalizedStrings.FileTypeLabel(), this.fileTypeCombo, 2, 1, LocalizedStrings.FileTypeTip());
		this.AddField(tableFixedInfo, LocalizedStrings.FileSubtypeLabel(), this.fileSubtypeBox, 0, 2, LocalizedStrings.FileSubtypeTip());
		this.AddField(tableFixedInfo, LocalizedStrings.FlagsMaskLabel(), this.flagsMaskBox, 2, 2, LocalizedStrings.FlagsMaskTip());

		FlowLayoutPanel flowFlags = new FlowLayoutPanel();
		flowFlags.Dock = DockStyle.Fill;
		flowFlags.AutoSize = true;
		flowFlags.WrapContents = true;

		// One check box per bit, in flagsVals order, with the bit stored in Tag.
		foreach (UInt32 flag in SettingsEditorPanel.flagsVals)
		{
			CheckBox check = new CheckBox();
			check.Text = SettingsEditorPanel.flagsSFL(flag);
			check.Tag = flag;
			check.AutoSize = true;
			this.toolTips.SetTip(check, SettingsEditorPanel.flagsSF(flag));
			check.CheckedChanged += this.OnFlagChanged;
			this.flagChecks.Add(check);
			flowFlags.Controls.Add(check);
		}

		Label informLabel = new Label();
		informLabel.Text = LocalizedStrings.FlagsLabel();
		informLabel.AutoSize = true;
		informLabel.Anchor = AnchorStyles.Left;
		informLabel.Margin = new Padding(3, 6, 3, 3);
		this.toolTips.SetTip(informLabel, LocalizedStrings.FlagsTip());
		tableFixedInfo.Controls.Add(informLabel, 0, 3);
		tableFixedInfo.Controls.Add(flowFlags, 1, 3);
		tableFixedInfo.SetColumnSpan(flowFlags, 3);

		// Hooked after setup. Any later Text assignment, including those in OnBytesLoaded, raises
		// TextChanged and reaches PushEdit.
		foreach (Control contr in new Control[] { this.fileVersionBox, this.productVersionBox, this.fileSubtypeBox, this.flagsMaskBox, this.fileOsCombo, this.fileTypeCombo })
		{
			contr.TextChanged += this.OnFieldTextChanged;
		}
		groupverFixedInfo.Controls.Add(tableFixedInfo);

		return groupverFixedInfo;
	}
	/// <summary>
	/// Puts the label at (col, row) and the control in the next column, filling its cell. Both get
	/// the same tooltip.
	/// </summary>
	private void AddField(
		TableLayoutPanel tlp, 
		String labelText, 
		Control contr, 
		Int32 col, 
		Int32 row, 
		String toolTip)
	{
		Label label = new Label();
		label.Text = labelText;
		label.AutoSize = true;
		label.Anchor = AnchorStyles.Left;
		this.toolTips.SetTip(label, toolTip);
		this.toolTips.SetTip(contr, toolTip);
		tlp.Controls.Add(label, col, row);
		contr.Dock = DockStyle.Fill;
		tlp.Controls.Add(contr, col + 1, row);
	}
	/// <summary>
	/// A toolstrip above the strings grid holds the translation selector, the add and remove
	/// translation buttons, and a drop-down of standard keys.
	/// </summary>
	private GroupBox CreateStringsGroup()
	{
		GroupBox gvi = new GroupBox();
		gvi.Text = LocalizedStrings.StringsGroup();
		gvi.Dock = DockStyle.Fill;

		ToolStrip tstrip = new ToolStrip();
		tstrip.GripStyle = ToolStripGripStyle.Hidden;
		tstrip.RenderMode = ToolStripRenderMode.System;
		tstrip.Dock = DockStyle.Top;
		tstrip.Items.Add(new ToolStripLabel(LocalizedStrings.LanguageLabel()) { ToolTipText = TooltipHelper.Wrap(LocalizedStrings.LanguageTip()) });

		// DropDownList limits the choice to existing translation keys. Find therefore treats this
		// combo as not editable.
		this.translationCombo.DropDownStyle = ComboBoxStyle.DropDownList;
		this.toolTips.SetTip(this.translationCombo, LocalizedStrings.LanguageTip());
		this.translationCombo.Width = 280;
		// A selection change stores the old table and shows the new one.
		this.translationCombo.SelectedIndexChanged += (sender, e) => this.ShowSelectedTable();
		tstrip.Items.Add(new ToolStripControlHost(this.translationCombo));
		ToolStripButton tbuttonLAdd;
		tstrip.Items.Add(tbuttonLAdd = new ToolStripButton(LocalizedStrings.AddButton(), IconCache.GetAddIcon(), (sender, e) => this.AddTranslation()));
		tbuttonLAdd.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
		ToolStripButton tbuttonLRem;
		tstrip.Items.Add(tbuttonLRem = new ToolStripButton(LocalizedStrings.RemoveButton(), IconCache.GetRemoveIcon(), (sender, e) => this.RemoveTranslation()));
		tbuttonLRem.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
		tstrip.Items.Add(new ToolStripSeparator());
		ToolStripDropDownButton dbutton;
		tstrip.Items.Add(dbutton = new ToolStripDropDownButton(LocalizedStrings.AddStringButton(), IconCache.GetAddIcon()));
		dbutton.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
		// The menu is rebuilt each time it opens and lists only stringKeys not yet used in the
		// grid. groupKey gives each item's closure its own key.
		dbutton.DropDownOpening += (sender, e) =>
		{
			HashSet<String> usedKeys = new HashSet<String>(this.GetUsedKeys());
			dbutton.DropDownItems.Clear();
			foreach (String key in SettingsEditorPanel.stringKeys.Where(k => !usedKeys.Contains(k)))
			{
				String groupKey = key;
				dbutton.DropDownItems.Add(groupKey, null, (s, a) => this.AddStringRow(groupKey));
			}
		};

		this.stringsGrid.Dock = DockStyle.Fill;
		// Users can add rows through the placeholder new row. GetUsedKeys, StoreCurrentTable,
		// OnContentUpdated and CollectGridCells skip it through IsNewRow.
		this.stringsGrid.AllowUserToAddRows = true;
		this.stringsGrid.AllowUserToDeleteRows = true;
		this.stringsGrid.AllowUserToResizeRows = false;
		this.stringsGrid.RowHeadersWidth = 24;
		this.stringsGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
		this.stringsGrid.BackgroundColor = ThemeManager.GetBackgroundColor();
		this.stringsGrid.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = LocalizedStrings.KeyHeader(), FillWeight = 30.0f, ToolTipText = TooltipHelper.Wrap(LocalizedStrings.KeyHeaderTip()) });
		this.stringsGrid.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = LocalizedStrings.ValueHeader(), FillWeight = 70.0f, ToolTipText = TooltipHelper.Wrap(LocalizedStrings.ValueHeaderTip()) });
		// A row index below zero is a header and gets no tooltip update. Every committed value
		// change calls PushEdit.
		this.stringsGrid.CellValueChanged += (sender, e) =>
		{
			if (e.RowIndex >= 0)
				SettingsEditorPanel.UpdateRowToolTip(this.stringsGrid.Rows[e.RowIndex]);
			this.PushEdit();
		};
		this.stringsGrid.UserDeletedRow += (sender, e) => this.PushEdit();

		// The grid is added before the toolstrip, so the Top-docked strip takes its edge first and
		// the Fill-docked grid takes the rest.
		gvi.Controls.Add(this.stringsGrid);
		gvi.Controls.Add(tstrip);

		return gvi;
	}
	/// <summary>
	/// Two columns, language name and decimal code page, which ReadTranslations parses back.
	/// </summary>
	private GroupBox CreateTranslationsGroup()
	{
		GroupBox tslc = new GroupBox();
		tslc.Text = LocalizedStrings.TranslationsGroup();
		tslc.Dock = DockStyle.Fill;

		this.translationsGrid.Dock = DockStyle.Fill;
		this.translationsGrid.AllowUserToAddRows = true;
		this.translationsGrid.AllowUserToDeleteRows = true;
		this.translationsGrid.AllowUserToResizeRows = false;
		this.translationsGrid.RowHeadersWidth = 24;
		this.translationsGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
		this.translationsGrid.BackgroundColor = ThemeManager.GetBackgroundColor();
		this.translationsGrid.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = LocalizedStrings.LanguageHeader(), FillWeight = 50.0f, ToolTipText = TooltipHelper.Wrap(LocalizedStrings.LanguageHeaderTip()) });
		this.translationsGrid.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = LocalizedStrings.CodePageHeader(), FillWeight = 50.0f, ToolTipText = TooltipHelper.Wrap(LocalizedStrings.CodePageHeaderTip()) });
		// Adding rows only sets tooltips. Cell edits and deletions call PushEdit.
		this.translationsGrid.RowsAdded += this.OnTranslationRowsAdded;
		this.translationsGrid.CellValueChanged += this.OnTranslationCellChanged;
		this.translationsGrid.UserDeletedRow += this.OnTranslationRowDeleted;
		tslc.Controls.Add(this.translationsGrid);

		return tslc;
	}
	#endregion
	/// <summary>
	/// Fills the fixed fields as text: versions as returned, mask and subtype as "0x" plus eight
	/// hex digits, OS and type through FormatListValue, and each flag box from its bit.
	/// </summary>
	protected override void OnBytesLoaded(Byte[] data)
	{
		VersionResource res = this.LoadAs<VersionResource>(data);
		VersionInfoBlock info = res.GetFixedFileInfo();
		this.fileVersionBox.Text = info.FileVersion();
		this.productVersionBox.Text = info.ProductVersion();
		this.flagsMaskBox.Text = "0x" + info.FileFlagsMask().ToString("X8");
		this.fileSubtypeBox.Text = "0x" + info.FileSubtype().ToString("X8");
		this.fileOsCombo.Text = SettingsEditorPanel.FormatListValue(info.FileOs(), SettingsEditorPanel.fileOs);
		this.fileTypeCombo.Text = SettingsEditorPanel.FormatListValue(info.FileType(), SettingsEditorPanel.fileTypeL);

		foreach (CheckBox check in this.flagChecks)
		{
			check.Checked = (info.FileFlags() & (UInt32)check.Tag) != 0;
		}

		// The previous key is remembered so a reload keeps the same translation selected if it
		// still exists. currentTableKey is cleared first, so the selection change below does not
		// store the old grid rows into the newly loaded cache.
		String previousKey = this.currentTableKey;
		this.currentTableKey = null;

		this.stringTables.Clear();
		PrimaryEntry hsub = SettingsEditorPanel.FindStringFileInfo(res);
		if (hsub != null)
		{
			foreach (KeyValuePair<String, ConfigurationBlock> subsh in hsub.GetTables())
			{
				// Each table becomes a list of key/value pairs in the order that
				// GetEntries().Values yields them.
				this.stringTables[subsh.Key] = subsh.Value.GetEntries().Values.Select(x => new KeyValuePair<String, String>(x.GetKey(), x.GetValue())).ToList();
			}
		}
		this.translationCombo.Items.Clear();
		foreach (String langid in this.stringTables.Keys)
		{
			this.translationCombo.Items.Add(new GroupItem(langid));
		}
		// FindIndex returns -1 when the previous key is null or absent, and Math.Max then picks
		// the first item. Example: items [A, B] with previous B give 1, and previous C gives -1,
		// then 0.
		Int32 defndx = this.translationCombo.Items.Cast<GroupItem>().ToList().FindIndex(item => item.GetKey() == previousKey);
		this.translationCombo.SelectedIndex = this.translationCombo.Items.Count == 0 ? -1 : Math.Max(0, defndx);
		// With no tables the index stays -1 and no table is shown, so the grid is cleared here
		// directly.
		if (this.translationCombo.Items.Count == 0)
		{
			this.stringsGrid.Rows.Clear();
		}

		this.translationsGrid.Rows.Clear();
		CodePageTable hvar = SettingsEditorPanel.FindTranslationTable(res);
		if (hvar != null)
		{
			foreach (KeyValuePair<UInt16, UInt16> l in hvar.GetCodePages())
			{
				// Code pages are shown in decimal, the only form ReadTranslations accepts back.
				this.translationsGrid.Rows.Add(new Object[] { ResourceNames.GetLanguageName(l.Key), l.Value.ToString() });
			}
		}
	}
	/// <summary>
	/// Stores the grid into the cache first, then reparses the current entry's bytes so parts the
	/// panel does not show carry over. It then overwrites the fixed fields, string tables and
	/// translations. ParseVersion, ParseField and ReadTranslations throw FormatException on bad
	/// input, the first two after marking the control through errorProvider, and the exception
	/// leaves this method.
	/// </summary>
	protected override Byte[] ReadOriginalBytes()
	{
		this.StoreCurrentTable();
		VersionResource res = this.LoadAs<VersionResource>(this.GetCurrentEntry().GetData());

		VersionInfoBlock info = res.GetFixedFileInfo();
		info.SetFileVersion(this.ParseVersion(this.fileVersionBox));
		info.SetProductVersion(this.ParseVersion(this.productVersionBox));
		info.SetFileFlagsMask(this.ParseField(this.flagsMaskBox, this.flagsMaskBox.Text));
		info.SetFileOs(this.ParseField(this.fileOsCombo, this.fileOsCombo.Text));
		info.SetFileType(this.ParseField(this.fileTypeCombo, this.fileTypeCombo.Text));
		info.SetFileSubtype(this.ParseField(this.fileSubtypeBox, this.fileSubtypeBox.Text));

		// knownFlags ends as 0x3F. Example: original flags 0x41, Debug unchecked and Patched
		// checked give 0x40 | 0x04 = 0x44.
		UInt32 knownFlags = 0;
		foreach (UInt32 flag in SettingsEditorPanel.flagsVals)
			knownFlags |= flag;
		UInt32 newFlags = info.FileFlags() & (~knownFlags); //Unknown flags
		foreach (CheckBox check in this.flagChecks)
		{
			if (check.Checked)
				newFlags |= (UInt32)check.Tag;
		}
		info.SetFileFlags(newFlags);

		PrimaryEntry hsub = SettingsEditorPanel.FindStringFileInfo(res);
		// A string-file block is created only when tables exist, and it is inserted as the first
		// child.
		if (hsub == null && this.stringTables.Count > 0)
		{
			hsub = new PrimaryEntry();
			res.GetChildren().Insert(0, hsub.GetName(), hsub);
		}
		if (hsub != null)
		{
			// Takes a snapshot of the old tables, then clears and rebuilds them in stringTables
			// order. Tables removed in the editor are dropped, and blocks for keys that remain are
			// reused instead of recreated.
			Dictionary<String, ConfigurationBlock> oit = new Dictionary<String, ConfigurationBlock>(hsub.GetTables());
			hsub.GetTables().Clear();
			foreach (KeyValuePair<String, List<KeyValuePair<String, String>>> curl in this.stringTables)
			{
				if (!oit.TryGetValue(curl.Key, out ConfigurationBlock subh))
					subh = new ConfigurationBlock(curl.Key);
				// Entries follow the same pattern: old entries are captured, the collection is
				// cleared, and entries are re-added in list order. An existing GroupValue is
				// reused before the indexer sets its value.
				Dictionary<String, GroupValue> ostr = new Dictionary<String, GroupValue>(subh.GetEntries());
				subh.GetEntries().Clear();
				foreach (KeyValuePair<String, String> val in curl.Value)
				{
					if (ostr.TryGetValue(val.Key, out GroupValue str))
					{
						subh.GetEntries().Add(val.Key, str);
					}
					subh[val.Key] = val.Value;
				}
				hsub.GetTables().Add(curl.Key, subh);
			}
		}

		// Throws FormatException on a bad code page, which stops the build.
		List<KeyValuePair<UInt16, UInt16>> curls = this.ReadTranslations();
		CodePageTable hvar = SettingsEditorPanel.FindTranslationTable(res);
		// When rows exist but no translation block does, a new BinaryEntry holding a "Translation"
		// table is appended at the end.
		if (hvar == null && curls.Count > 0)
		{
			BinaryEntry hnew = new BinaryEntry();
			hvar = new CodePageTable("Translation");
			hnew.GetEntries().Add(hvar.GetName(), hvar);
			res.GetChildren().Add(hnew.GetName(), hnew);
		}
		if (hvar != null)
		{
			// Replaces the pairs with the grid rows, assigning each by language id.
			hvar.GetCodePages().Clear();
			foreach (KeyValuePair<UInt16, UInt16> pair in curls)
			{
				hvar.GetCodePages()[pair.Key] = pair.Value;
			}
		}

		return res.GetBytes();
	}

	/// <summary>
	/// Marks each control that differs from LoadResource's result, or every control when there is
	/// no resource. Numeric fields are compared after parsing, so "0x10" and "16" match. Text that
	/// fails to parse becomes UInt32.MaxValue before the comparison.
	/// </summary>
	protected override void OnContentUpdated()
	{
		VersionResource res = this.LoadResource() as VersionResource;
		VersionInfoBlock info = res == null ? null : res.GetFixedFileInfo();

		this.MarkControl(this.fileVersionBox, info == null || this.fileVersionBox.Text != info.FileVersion());
		this.MarkControl(this.productVersionBox, info == null || this.productVersionBox.Text != info.ProductVersion());
		this.MarkControl(this.flagsMaskBox, info == null || SettingsEditorPanel.TryParseNumber(this.flagsMaskBox.Text) != info.FileFlagsMask());
		this.MarkControl(this.fileSubtypeBox, info == null || SettingsEditorPanel.TryParseNumber(this.fileSubtypeBox.Text) != info.FileSubtype());
		this.MarkControl(this.fileOsCombo, info == null || SettingsEditorPanel.TryParseNumber(this.fileOsCombo.Text) != info.FileOs());
		this.MarkControl(this.fileTypeCombo, info == null || SettingsEditorPanel.TryParseNumber(this.fileTypeCombo.Text) != info.FileType());

		foreach (CheckBox check in this.flagChecks)
		{
			Boolean diff = info == null || ((info.FileFlags() & (UInt32)check.Tag) != 0) != check.Checked;
			check.Font = diff ? this.boldFont : this.Font;
			check.BackColor = diff ? ColorPalette.GetChangedColor() : Color.Transparent;
		}

		List<KeyValuePair<UInt16, UInt16>> curls;
		ConfigurationBlock subh = null;
		// String rows are compared only with the table named by currentTableKey. A row counts as
		// changed when its key is missing or its value differs.
		PrimaryEntry hsub = res == null ? null : SettingsEditorPanel.FindStringFileInfo(res);
		if (hsub != null && this.currentTableKey != null)
			hsub.GetTables().TryGetValue(this.currentTableKey, out subh);
		foreach (DataGridViewRow nrow in this.stringsGrid.Rows)
		{
			if (nrow.IsNewRow)
				continue;	
			String val1 = Convert.ToString(nrow.Cells[0].Value);
			String val2 = Convert.ToString(nrow.Cells[1].Value);
			GroupValue nst = null;
			Boolean diff = subh == null || !subh.GetEntries().TryGetValue(val1, out nst) || nst.GetValue() != val2;
			nrow.DefaultCellStyle.BackColor = diff ? ColorPalette.GetChangedColor() : Color.Empty;
			nrow.DefaultCellStyle.Font = diff ? this.boldFont : null;
		}

		CodePageTable hvar = res == null ? null : SettingsEditorPanel.FindTranslationTable(res);
		// A bad code page marks the whole translations grid as changed instead of letting the
		// exception escape.
		try
		{
			curls = this.ReadTranslations();
		}
		catch (FormatException)
		{
			curls = null;
		}			
		// SequenceEqual also compares order, so reordered rows count as a change.
		Boolean ndiff = hvar == null || curls == null || !curls.SequenceEqual(hvar.GetCodePages().ToList());
		this.translationsGrid.DefaultCellStyle.BackColor = ndiff ? ColorPalette.GetChangedColor() : ThemeManager.GetBackgroundColor();
	}
	/// <summary>
	/// Used for the text fields and combos. Check boxes use a transparent back colour instead of
	/// the theme colour.
	/// </summary>
	private void MarkControl(Control contr, Boolean isDiff)
	{
		contr.BackColor = isDiff ? ColorPalette.GetChangedColor() : ThemeManager.GetBackgroundColor();
		contr.Font = isDiff ? this.boldFont : this.Font;
	}
	#region Update controls
	/// <summary>
	/// Returns keys of committed rows, with null values turned into empty strings. Evaluation is
	/// deferred until the caller enumerates.
	/// </summary>
	private IEnumerable<String> GetUsedKeys()
	{
		return this.stringsGrid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => Convert.ToString(r.Cells[0].Value));
	}
	/// <summary>
	/// It updates the <see cref="stringsGrid"/> control when changing a translation block.
	/// </summary>
	private void ShowSelectedTable()
	{
		// The old grid must be stored under the old key before currentTableKey changes. Otherwise
		// its rows would be saved under the new key.
		if (this.updating)
			return;
		this.StoreCurrentTable();
		GroupItem cldx = this.translationCombo.SelectedItem as GroupItem;
		this.currentTableKey = cldx == null ? null : cldx.GetKey();
		this.updating = true;
		try
		{
			this.stringsGrid.Rows.Clear();	
			if (this.currentTableKey != null)
			{
				// The indexer needs the key to exist. Combo items are added and removed together
				// with their stringTables entries.
				foreach (KeyValuePair<String, String> data in this.stringTables[this.currentTableKey])
				{
					Int32 rid = this.stringsGrid.Rows.Add(new Object[] { data.Key, data.Value });
					SettingsEditorPanel.UpdateRowToolTip(this.stringsGrid.Rows[rid]);
				}
			}
		}
		finally
		{
			this.updating = false;
		}
		// Runs after the refill so the row highlights match the table now shown.
		this.OnContentUpdated();
	}
	/// <summary>
	/// It updates the current <see cref="stringTables"/> list items from the <see cref="stringsGrid"/> control.
	/// </summary>
	private void StoreCurrentTable()
	{
		// Grouping by key keeps the first row of each key in grid order. Example: rows (A,1),
		// (B,2), (A,3) are stored as (A,1), (B,2).
		if (this.currentTableKey == null || this.updating)
			return;
		this.stringTables[this.currentTableKey] = (from r in this.stringsGrid.Rows.Cast<DataGridViewRow>()
							   where !r.IsNewRow
							   let key = Convert.ToString(r.Cells[0].Value)
							   let val = Convert.ToString(r.Cells[1].Value)
							   group new KeyValuePair<String, String>(key, val) by key into keyg
							   select keyg.First()).ToList();
	}
	/// <summary>
	/// Adds a row with an empty value and opens its value cell for editing with the text selected.
	/// </summary>
	private void AddStringRow(String verKey)
	{
		Int32 dind = this.stringsGrid.Rows.Add(new Object[] { verKey, String.Empty });
		SettingsEditorPanel.UpdateRowToolTip(this.stringsGrid.Rows[dind]);
		this.stringsGrid.CurrentCell = this.stringsGrid.Rows[dind].Cells[1];
		this.stringsGrid.BeginEdit(true);
	}
	private void AddTranslation()
	{
		// Reads a language and an optional decimal code page, separated by spaces, commas or
		// semicolons. A missing code page defaults to 0x4B0. A null result means the prompt was
		// cancelled.
		String ndata = InputPrompt.Show(this, LocalizedStrings.AddTranslationTitle(), LocalizedStrings.AddTranslationPrompt(), "0409 1200", null);
		if (ndata == null)
			return;
		try
		{
			// Input that is blank after splitting leaves datas empty, so datas[0] throws
			// IndexOutOfRangeException, which the catch below reports.
			String[] datas = ndata.Split(new Char[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
			UInt16 datalang = ResourceNames.ParseLanguageId(datas[0]);
			UInt16 datacpp = datas.Length > 1 ? UInt16.Parse(datas[1], CultureInfo.InvariantCulture) : (UInt16)0x4B0;
			// The key is eight uppercase hex digits, language then code page. Example: code page
			// text "1200" parses to 1200 = 0x4B0 and becomes "04B0".
			String newl = String.Format("{0:X4}{1:X4}", datalang, datacpp);
			// A duplicate key is reported in the same message box as parse errors.
			if (this.stringTables.ContainsKey(newl))
				throw new FormatException(LocalizedStrings.TranslationExists());
			this.StoreCurrentTable();
			this.stringTables[newl] = new List<KeyValuePair<String, String>>();
			this.translationCombo.Items.Add(new GroupItem(newl));
			// Selecting the new item shows its empty table through ShowSelectedTable.
			this.translationCombo.SelectedIndex = this.translationCombo.Items.Count - 1;
			this.PushEdit();
		}
		catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is IndexOutOfRangeException)
		{
			MessageBox.Show(this, ex.Message, LocalizedStrings.AddTranslationTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
	}
	/// <summary>
	/// currentTableKey is cleared before the item is removed, so the following selection change
	/// does not store the grid under the removed key.
	/// </summary>
	private void RemoveTranslation()
	{
		GroupItem cldx = this.translationCombo.SelectedItem as GroupItem;
		if (cldx == null)
			return;
		String code = cldx.GetKey();
		this.stringTables.Remove(code);
		this.currentTableKey = null;
		this.translationCombo.Items.Remove(cldx);
		if(this.translationCombo.Items.Count > 0)
		{
			this.translationCombo.SelectedIndex = 0;
		} 
		else
		{
			this.stringsGrid.Rows.Clear();
		}
		this.PushEdit();
	}
	/// <summary>
	/// Rows blank in both cells are skipped. NumberStyles.None accepts only plain decimal digits,
	/// so "1200" parses but "0x4B0", "-1" or " 1200" throws FormatException.
	/// </summary>
	private List<KeyValuePair<UInt16, UInt16>> ReadTranslations()
	{
		List<KeyValuePair<UInt16, UInt16>> trans = new List<KeyValuePair<UInt16, UInt16>>();
		foreach (DataGridViewRow nrow in this.translationsGrid.Rows)
		{
			if (nrow.IsNewRow)
				continue;
			String val1 = Convert.ToString(nrow.Cells[0].Value);
			String val2 = Convert.ToString(nrow.Cells[1].Value);
			if (String.IsNullOrWhiteSpace(val1) && String.IsNullOrWhiteSpace(val2))
				continue;
			if (!UInt16.TryParse(val2, NumberStyles.None, CultureInfo.InvariantCulture, out UInt16 val))
				throw new FormatException(String.Format(LocalizedStrings.InvalidCodePage(), val2));
			trans.Add(new KeyValuePair<UInt16, UInt16>(ResourceNames.ParseLanguageId(val1), val));
		}
		return trans;
	}
	#endregion
	#region Convert
	private String ParseVersion(Control contr)
	{
		String[] verstr = contr.Text.Trim().Split('.');
		if(verstr.Length < 1 || verstr.Length > 4 || verstr.Any(x => !UInt16.TryParse(x, NumberStyles.None, CultureInfo.InvariantCulture, out _)))
		{
			this.errorProvider.SetError(contr, LocalizedStrings.InvalidVersion());
			throw new FormatException(String.Format(LocalizedStrings.InvalidVersionFormat(), contr.Text));
		}
		this.errorProvider.SetError(contr, String.Empty);
		return String.Join(".", verstr.Concat(Enumerable.Repeat("0", 4 - verstr.Length)));
	}
	/// <summary>
	/// Clears the control's error on success, or sets it and rethrows on failure, so the user sees
	/// which field failed.
	/// </summary>
	private UInt32 ParseField(Control contr, String data)
	{
		try
		{
			UInt32 retn = SettingsEditorPanel.ParseNumber(data);
			this.errorProvider.SetError(contr, String.Empty);
			return retn;
		}
		catch(FormatException)
		{
			this.errorProvider.SetError(contr, LocalizedStrings.InvalidNumber());
			throw;
		}
	}
	/// <summary>
	/// Trims the text and cuts it at the first space, so combo text with trailing words still
	/// parses. A "0x" prefix selects hex, and anything else is plain decimal. Example: "0x00040000
	/// abc" gives 0x40000, "16" gives 16, and "-1" throws.
	/// </summary>
	private static UInt32 ParseNumber(String data) //Parse version flags and type and OS
	{
		data = (data ?? String.Empty).Trim();
		Int32 nspace = data.IndexOf(' ');
		if (nspace > 0)
			data = data.Substring(0, nspace);
		if(!(data.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? UInt32.TryParse(data.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out UInt32 ret) : UInt32.TryParse(data, NumberStyles.None, CultureInfo.InvariantCulture, out ret)))
		{
			throw new FormatException(String.Format(LocalizedStrings.InvalidNumberFormat(), data));
		}
		return ret;
	}
	/// <summary>
	/// Returns UInt32.MaxValue instead of throwing, for comparisons in OnContentUpdated.
	/// </summary>
	private static UInt32 TryParseNumber(String data) //Parse version flags and type and OS
	{
		try
		{
			return SettingsEditorPanel.ParseNumber(data);
		}
		catch (FormatException)
		{
			return UInt32.MaxValue;
		}
	}
	/// <summary>
	/// Formats the value as "0x" plus eight uppercase hex digits and returns the first list item
	/// that starts with it, or the bare hex text. Example: 4 gives "0x00000004".
	/// </summary>
	private static String FormatListValue(UInt32 val, Object[] lists) //Version flags and type and OS to string
	{
		String hex = "0x" + val.ToString("X8");
		return lists.Cast<String>().FirstOrDefault(x => x.StartsWith(hex, StringComparison.OrdinalIgnoreCase)) ?? hex;
	}
	#endregion
	#region Version data
	/// <summary>
	/// Returns the first child that is a PrimaryEntry, or null when there is none.
	/// </summary>
	private static PrimaryEntry FindStringFileInfo(VersionResource res)
	{
		foreach (DictionaryEntry o in res.GetChildren())
		{
			if (o.Value is PrimaryEntry)
			{
				return (PrimaryEntry)o.Value;
			}
		}
		return null;
	}
	/// <summary>
	/// Takes the first BinaryEntry child and returns its first entry. The result is null when there
	/// is no such child or it is empty.
	/// </summary>
	private static CodePageTable FindTranslationTable(VersionResource res)
	{
		foreach (DictionaryEntry o in res.GetChildren())
		{
			if (o.Value is BinaryEntry x)
			{
				return x.GetEntries().Values.FirstOrDefault();
			}
		}
		return null;
	}
	#endregion
	#region Dispose
	/// <summary>
	/// Controls still using boldFont get the normal font back before boldFont is disposed, so no
	/// control is left holding a disposed font.
	/// </summary>
	protected override void Dispose(Boolean disposing)
	{
		if (disposing)
		{
			SettingsEditorPanel.ResetGrid(this.stringsGrid);
			SettingsEditorPanel.ResetGrid(this.translationsGrid);
			this.ResetFont(this.fileVersionBox);
			this.ResetFont(this.productVersionBox);
			this.ResetFont(this.flagsMaskBox);
			this.ResetFont(this.fileSubtypeBox);
			this.ResetFont(this.fileOsCombo);
			this.ResetFont(this.fileTypeCombo);
			foreach (CheckBox check in this.flagChecks)
			{
				this.ResetFont(check);
			}
			if (this.boldFont != null)
			{
				this.boldFont.Dispose();
				this.boldFont = null;
			}
			this.errorProvider.Clear();
			this.errorProvider.Dispose();
			this.toolTips.RemoveAll();
			this.toolTips.Dispose();
		}
		base.Dispose(disposing);
	}
	private void ResetFont(Control contr)
	{
		if (contr != null && !contr.IsDisposed && contr.Font == this.boldFont)
		{
			contr.Font = this.Font;
		}
	}
	/// <summary>
	/// Ends any cell edit, drops per-row and default grid fonts, and turns off the redraw flag set
	/// in the constructor.
	/// </summary>
	private static void ResetGrid(DataGridView grid)
	{
		if (grid == null || grid.IsDisposed)
			return;
		grid.ShowCellToolTips = false;
		grid.CancelEdit();
		foreach (DataGridViewRow nrow in grid.Rows)
		{
			nrow.DefaultCellStyle.Font = null;
		}
		grid.DefaultCellStyle.Font = null;
		WindowRedraw.SetControlFlag(grid, false);
	}
	#endregion
	#region Events handling
	private void OnFindClick(Object sender, EventArgs e)
	{
		this.Find(this.FindForm(), false);
	}
	private void OnFlagChanged(Object sender, EventArgs e)
	{
		this.PushEdit();
	}
	private void OnFieldTextChanged(Object sender, EventArgs e)
	{
		this.PushEdit();
	}
	/// <summary>
	/// Rows can arrive in batches, so every added row except the placeholder gets the column
	/// tooltips.
	/// </summary>
	private void OnTranslationRowsAdded(Object sender, DataGridViewRowsAddedEventArgs e)
	{
		for (Int32 i = 0; i < e.RowCount; i++)
		{
			DataGridViewRow nrow = this.translationsGrid.Rows[e.RowIndex + i];
			if (!nrow.IsNewRow)
			{
				nrow.Cells[0].ToolTipText = TooltipHelper.Wrap(LocalizedStrings.LanguageHeaderTip());
				nrow.Cells[1].ToolTipText = TooltipHelper.Wrap(LocalizedStrings.CodePageHeaderTip());
			}
		}
	}
	private void OnTranslationCellChanged(Object sender, DataGridViewCellEventArgs e)
	{
		this.PushEdit();
	}
	private void OnTranslationRowDeleted(Object sender, DataGridViewRowEventArgs e)
	{
		this.PushEdit();
	}
	#endregion
	/// <summary>
	/// Item for translationCombo that wraps a translation key. ToString shows the language name,
	/// the decimal code page and the key when the key is eight hex digits, and the bare key
	/// otherwise; "04B0" as the last four digits shows 1200.
	/// </summary>
	private sealed class GroupItem
	{
		private String key;
		public GroupItem(String key)
		{
			this.key = key;
		}
		public String GetKey()
		{
			return this.key;
		}
		public override String ToString()
		{
			UInt16 language, codePage;
			if (this.GetKey().Length == 8
				&& UInt16.TryParse(this.GetKey().Substring(0, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out language)
				&& UInt16.TryParse(this.GetKey().Substring(4, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out codePage))
			{
				return String.Format("{0}, {1} ({2})", ResourceNames.GetLanguageName(language), codePage, this.GetKey());
			}
			return this.GetKey();
		}
	}
}
