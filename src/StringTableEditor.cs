/*
 * Edits a string-table resource in a grid. Loading parses the bytes with StringTableCodec into
 * Entry objects, and each entry is kept in its row's Tag and shown as ID, enabled checkbox and
 * one-line summary. The text box below shows and edits the current row's full text. Text and
 * checkbox edits update the Tag entry and call PushEdit, and ReadOriginalBytes rebuilds bytes from
 * the Tags in grid order. OnContentUpdated highlights rows that differ from the resource's
 * original data. Data that fails to parse disables the view and is passed back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

public sealed class StringTableEditor : BinaryDocumentView
{
	private ToolStripButton m_Add;
	private ToolStripButton m_Delete;
	/// <summary>
	/// Bytes from the last load, returned as-is when parsing failed.
	/// </summary>
	private byte[] m_Data;
	private bool m_Valid;
	/// <summary>
	/// Set around programmatic changes to m_Text so that SaveCell and OnDetails do not treat them
	/// as user edits.
	/// </summary>
	private bool m_ignoreChanges;
	private DataGridView m_Grid = new DataGridView();
	private TextBox m_Text = new TextBox();
	private Label m_Error = new Label();
	private FormatOptions m_FindOptions = new FormatOptions();
	/// <summary>
	/// Entries parsed from the original data, keyed by Id, against which rows are compared for
	/// highlighting.
	/// </summary>
	private Dictionary<uint, StringTableCodec.Entry> m_Original = new Dictionary<uint, StringTableCodec.Entry>();
	private Font m_ModifiedFont;

	public StringTableEditor()
	{
		WindowRedraw.EnableControlFlag(m_Grid);
		m_Grid.Dock = DockStyle.Fill;
		m_Grid.AllowUserToAddRows = false;
		m_Grid.AllowUserToDeleteRows = false;
		m_Grid.AllowUserToResizeRows = false;
		m_Grid.RowHeadersVisible = false;
		m_Grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
		m_Grid.MultiSelect = true;
		m_Grid.BackgroundColor = ThemeManager.GetBackgroundColor();
		m_Grid.BorderStyle = BorderStyle.None;
		m_Grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
		m_Grid.RowTemplate.Height = 22;
		m_Grid.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;

		DataGridViewTextBoxColumn colId = new DataGridViewTextBoxColumn { HeaderText = LocalizedStrings.CmdBrowse_ID, ReadOnly = true, FillWeight = 18 };
		colId.DefaultCellStyle.Font = new Font(Font, FontStyle.Regular);

		DataGridViewCheckBoxColumn colValid = new DataGridViewCheckBoxColumn { HeaderText = LocalizedStrings.CmdBrowse_Valid, FillWeight = 12 };
		DataGridViewTextBoxColumn colCmd = new DataGridViewTextBoxColumn { HeaderText = LocalizedStrings.CmdBrowse_Command, ReadOnly = true, FillWeight = 70 };

		m_Grid.Columns.Add(colId);
		m_Grid.Columns.Add(colValid);
		m_Grid.Columns.Add(colCmd);
		m_Grid.SelectionChanged += delegate(object sender, EventArgs e) { OnDetails(); };
		// Commits checkbox edits at once, so CellValueChanged fires on each click rather than when
		// the cell loses focus.
		m_Grid.CurrentCellDirtyStateChanged += delegate
		{
			if (m_Grid.IsCurrentCellDirty)
			{
				m_Grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
			}
		};
		m_Grid.CellValueChanged += ValidCellChanged;
		m_Text.Dock = DockStyle.Fill;
		m_Text.Multiline = true;
		m_Text.ScrollBars = ScrollBars.Both;
		m_Text.AcceptsReturn = true;
		m_Text.WordWrap = true;
		m_Text.Font = new Font(FontFamily.GenericMonospace, 9.75f);
		m_Text.TextChanged += SaveCell;
		Panel details = new Panel { Dock = DockStyle.Bottom, Height = 140 };
		Label labText = new Label { Text = LocalizedStrings.CmdBrowse_Param, Dock = DockStyle.Top, Height = 20, Padding = new Padding(4, 4, 0, 0) };
		details.Controls.Add(m_Text);
		details.Controls.Add(labText);
		m_Error.Dock = DockStyle.Top;
		m_Error.AutoSize = true;
		m_Error.Visible = false;
		m_Error.ForeColor = Color.DarkRed;
		m_Error.Padding = new Padding(6);
		// Bold font for changed rows, owned by this view and disposed in Dispose.
		m_ModifiedFont = new Font(m_Grid.Font, FontStyle.Bold);

		Controls.Add(m_Grid);
		Controls.Add(details);
		Controls.Add(m_Error);
	}

	/// <summary>
	/// m_Add and m_Delete remain null until this runs, which is why the load path checks m_Add
	/// before using either button.
	/// </summary>
	public override void Save(ToolStripBar Toolbar)
	{
		Toolbar.AddButton(LocalizedStrings.Main_Find, IconCache.GetWarningIcon(), FindClick, LocalizedStrings.CmdBrowse_FindDesc);
		m_Add = Toolbar.AddButton(LocalizedStrings.Main_Add, IconCache.GetAddIcon(), AddClick, LocalizedStrings.CmdBrowse_AddDesc);
		m_Delete = Toolbar.AddButton(LocalizedStrings.Main_Delete, IconCache.GetDeleteIcon(), DeleteClick, LocalizedStrings.CmdBrowse_DeleteDesc);
	}

	/// <summary>
	/// Declines the key unless the focused control is inside this view; otherwise it runs a find
	/// and reports the key as handled.
	/// </summary>
	public override bool ProcessHostKey(Control Cmd, IWin32Window Owner, bool Alt)
	{
		if (!TextFinder.IsControlWithin(this, Cmd))
		{
			return false;
		}
		FindText(Owner, Alt, Cmd);
		return true;
	}

	private void FindText(IWin32Window Owner, bool Alt, Control Cmd)
	{
		List<string> segments = new List<string>();
		// Row r maps to segment 2r for its ID and 2r+1 for its text. With row 3 current, the
		// search starts at segment 6, or at 7 with the text box's selection when focus is in the
		// text box.
		int selSegment = m_Grid.CurrentRow == null ? 0 : m_Grid.CurrentRow.Index * 2;
		int selStart = 0;
		int selLength = 0;
		bool fromSource = false;

		if (m_Grid.CurrentRow != null && Cmd != null && TextFinder.IsControlWithin(m_Text, Cmd))
		{
			selSegment = m_Grid.CurrentRow.Index * 2 + 1;
			fromSource = true;
			selStart = m_Text.SelectionStart;
			selLength = m_Text.SelectionLength;
		}

		foreach (DataGridViewRow row in m_Grid.Rows)
		{
			StringTableCodec.Entry entry = row.Tag as StringTableCodec.Entry;
			// Rows without an Entry fall back to cell text and an empty string, so every row still
			// adds exactly two segments and the indices stay paired.
			segments.Add(entry == null ? Convert.ToString(row.Cells[0].Value) : FormatId(entry.Id));
			segments.Add(entry == null ? string.Empty : (entry.Text ?? string.Empty));
		}

		TextFinder.FindInListWithCallback(Owner, m_FindOptions, Alt, segments, selSegment, selStart, selLength, fromSource, SelectMatch);
	}

	protected override void OnBytesLoaded(byte[] ContentData)
	{
		m_Data = ContentData ?? new byte[0];

		string error;
		m_Valid = StringTableCodec.Parse(m_Data, out List<StringTableCodec.Entry> blocks, out error);
		m_Grid.Rows.Clear();
		// Clearing the text box raises TextChanged, and the flag keeps SaveCell from treating that
		// as an edit.
		m_ignoreChanges = true;
		m_Text.Clear();
		m_ignoreChanges = false;

		if (!m_Valid)
		{
			m_Error.Text = error ?? LocalizedStrings.CmdBrowse_InvalidData;
			m_Error.Visible = true;
			m_Grid.Enabled = false;
			m_Text.Enabled = false;
			// Both buttons are created together in Save, so checking m_Add covers m_Delete.
			if (m_Add != null)
			{
				m_Add.Enabled = false;
				m_Delete.Enabled = false;
			}
			return;
		}

		m_Error.Visible = false;
		m_Grid.Enabled = true;
		m_Text.Enabled = true;
		if (m_Add != null)
		{
			m_Add.Enabled = true;
			m_Delete.Enabled = true;
		}

		List<StringTableCodec.Entry> defaults;
		string defaultsError;
		// Parses the resource's original bytes, or null when there is no current entry. If that
		// yields no list, m_Original stays empty and every row is highlighted as changed.
		StringTableCodec.Parse(GetCurrentEntry() == null ? null : GetCurrentEntry().GetOriginalData(), out defaults, out defaultsError);

		m_Original = new Dictionary<uint, StringTableCodec.Entry>();
		if (defaults != null)
		{
			foreach (StringTableCodec.Entry def in defaults)
			{
				m_Original[def.Id] = def;
			}
		}

		// Layout is suspended during the bulk add, and finally resumes it even if adding a row
		// throws.
		m_Grid.SuspendLayout();
		try
		{
			foreach (StringTableCodec.Entry entry in blocks)
			{
				int rowIndex = m_Grid.Rows.Add(FormatId(entry.Id), entry.Enabled, Summary(entry.Text));
				m_Grid.Rows[rowIndex].Tag = entry;
			}
		}
		finally
		{
			m_Grid.ResumeLayout();
		}

		if (m_Grid.Rows.Count > 0)
		{
			// Setting CurrentCell raises SelectionChanged while loading, so the details are filled
			// in directly.
			m_Grid.CurrentCell = m_Grid.Rows[0].Cells[0];
			// OnDetails skips the selection change made while the view is busy.
			ShowDetails();
		}
	}

	protected override byte[] ReadOriginalBytes()
	{
		if (!m_Valid)
		{
			// Unparsed data is returned byte for byte, so saving keeps it unchanged.
			return m_Data ?? new byte[0];
		}
		List<StringTableCodec.Entry> list = new List<StringTableCodec.Entry>();
		foreach (DataGridViewRow row in m_Grid.Rows)
		{
			StringTableCodec.Entry entry = row.Tag as StringTableCodec.Entry;
			if (entry != null)
			{
				list.Add(entry);
			}
		}
		// Bytes are built in grid order; AddClick inserts new rows in ascending Id order.
		return StringTableCodec.Build(list);
	}

	protected override void OnContentUpdated()
	{
		if (!m_Valid)
		{
			return;
		}
		foreach (DataGridViewRow row in m_Grid.Rows)
		{
			StringTableCodec.Entry entry = row.Tag as StringTableCodec.Entry;
			bool changed;

			if (entry == null)
			{
				changed = false;
			}
			else
			{
				StringTableCodec.Entry defValue;
				// A row counts as changed when its Id is absent from the original or its text or
				// enabled state differs. For example, a newly added Id is always highlighted.
				changed = !m_Original.TryGetValue(entry.Id, out defValue) || defValue.Text != entry.Text || defValue.Enabled != entry.Enabled;
			}

			// Color.Empty and a null font fall back to the grid's default style.
			row.DefaultCellStyle.BackColor = changed ? ColorPalette.GetChangedColor() : Color.Empty;
			row.DefaultCellStyle.Font = changed ? m_ModifiedFont : null;
		}
	}

	private void OnDetails()
	{
		// Skipped while the view is busy or during programmatic updates; the load path calls
		// ShowDetails itself.
		if (IsBusy() || m_ignoreChanges)
		{
			return;
		}
		ShowDetails();
	}

	private void ShowDetails()
	{
		DataGridViewRow row = m_Grid.CurrentRow;
		StringTableCodec.Entry entry = row == null ? null : row.Tag as StringTableCodec.Entry;
		m_ignoreChanges = true;
		m_Text.Text = entry == null ? string.Empty : (entry.Text ?? string.Empty);
		// The text box is disabled when the row has no entry or the data is invalid.
		m_Text.Enabled = entry != null && m_Valid;
		m_ignoreChanges = false;
	}

	private void SaveCell(object sender, EventArgs e)
	{
		if (IsBusy() || m_ignoreChanges || !m_Valid)
		{
			return;
		}

		DataGridViewRow row = m_Grid.CurrentRow;
		StringTableCodec.Entry block = row == null ? null : row.Tag as StringTableCodec.Entry;
		if (block == null)
		{
			return;
		}

		// The entry keeps the full text, while the grid cell gets only the shortened summary.
		block.Text = m_Text.Text;
		row.Cells[2].Value = Summary(block.Text);
		PushEdit();
	}

	private void ValidCellChanged(object sender, DataGridViewCellEventArgs e)
	{
		// Reacts only to the checkbox column (index 1); row index -1 is the header.
		if (IsBusy() || e.RowIndex < 0 || e.ColumnIndex != 1)
		{
			return;
		}
		DataGridViewRow row = m_Grid.Rows[e.RowIndex];
		StringTableCodec.Entry block = row.Tag as StringTableCodec.Entry;
		if (block == null)
		{
			return;
		}
		// Convert.ToBoolean turns a null cell value into false.
		block.Enabled = Convert.ToBoolean(row.Cells[1].Value);
		PushEdit();
	}

	private void FindClick(object sender, EventArgs e)
	{
		FindText(FindForm(), false, null);
	}

	private void AddClick(object sender, EventArgs e)
	{
		if (!m_Valid)
		{
			return;
		}

		// A null result means the prompt was cancelled.
		string text = InputPrompt.Show(FindForm(), LocalizedStrings.CmdBrowse_Identifier, LocalizedStrings.CmdBrowse_IdentifierPrompt, string.Empty, null);
		if (text == null)
		{
			return;
		}

		if (!TryParseId(text, out uint id))
		{
			MessageBox.Show(FindForm(), LocalizedStrings.CmdBrowse_InvalidId, LocalizedStrings.CmdBrowse_Identifier, MessageBoxButtons.OK, MessageBoxIcon.Information);
			return;
		}

		if (FindRow(id) != null)
		{
			MessageBox.Show(FindForm(), LocalizedStrings.CmdBrowse_AlreadyExists, LocalizedStrings.CmdBrowse_Identifier, MessageBoxButtons.OK, MessageBoxIcon.Information);
			return;
		}

		StringTableCodec.Entry block = new StringTableCodec.Entry { Id = id, Text = string.Empty, Flags = 1 };
		int insertAt = 0;
		// Walks the rows to the first Id that is not smaller, keeping the grid sorted. With Ids
		// 0x1, 0x5 and 0x9 and a new 0x6, insertAt ends at 2.
		for (; insertAt < m_Grid.Rows.Count && ((StringTableCodec.Entry)m_Grid.Rows[insertAt].Tag).Id < id; insertAt++) { }
		m_Grid.Rows.Insert(insertAt, FormatId(id), true, string.Empty);
		m_Grid.Rows[insertAt].Tag = block;
		m_Grid.ClearSelection();
		m_Grid.CurrentCell = m_Grid.Rows[insertAt].Cells[0];
		PushEdit();
	}

	private void DeleteClick(object sender, EventArgs e)
	{
		if (!m_Valid)
		{
			return;
		}

		List<DataGridViewRow> rows = new List<DataGridViewRow>();
		foreach (DataGridViewRow row in m_Grid.SelectedRows)
		{
			rows.Add(row);
		}
		// With nothing selected, the current row alone is deleted.
		if (rows.Count == 0 && m_Grid.CurrentRow != null)
		{
			rows.Add(m_Grid.CurrentRow);
		}
		if (rows.Count == 0)
		{
			return;
		}

		// Rows are collected first, because removing rows while enumerating SelectedRows would
		// change that collection.
		foreach (DataGridViewRow row in rows)
		{
			m_Grid.Rows.Remove(row);
		}
		PushEdit();
	}

	private void SelectMatch(int Segment, int Start, int Length)
	{
		// Even segments select the row and focus the grid. Odd segments select inside the text
		// box, which SelectionChanged has already loaded with that row's text.
		int rowIndex = Segment / 2;
		if (rowIndex < 0 || rowIndex >= m_Grid.Rows.Count)
		{
			return;
		}

		m_Grid.CurrentCell = m_Grid.Rows[rowIndex].Cells[0];
		if (Segment % 2 == 0)
		{
			m_Grid.Focus();
			return;
		}

		// The match is clamped to the text: Start 50 with TextLength 20 gives start 20 and length
		// 0.
		int start = Math.Max(0, Math.Min(Start, m_Text.TextLength));
		int length = Math.Max(0, Math.Min(Length, m_Text.TextLength - start));
		m_Text.Focus();
		m_Text.Select(start, length);
		m_Text.ScrollToCaret();
	}

	private DataGridViewRow FindRow(uint Id)
	{
		foreach (DataGridViewRow row in m_Grid.Rows)
		{
			StringTableCodec.Entry entry = row.Tag as StringTableCodec.Entry;
			if (entry != null && entry.Id == Id)
			{
				return row;
			}
		}
		return null;
	}

	private static bool TryParseId(string Text, out uint Id)
	{
		// "0x10" parses as hex to 16, "10" as decimal to 10, and "1A" falls through to hex and
		// gives 26. Empty input or text that fits none of these returns false with Id 0.
		Text = (Text ?? string.Empty).Trim();
		Id = 0;

		if (Text.Length == 0)
		{
			return false;
		}

		if (Text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
		{
			return uint.TryParse(Text.Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out Id);
		}

		if (Text.All(c => c >= '0' && c <= '9'))
		{
			return uint.TryParse(Text, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out Id);
		}

		return uint.TryParse(Text, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out Id);
	}

	private static string FormatId(uint Id)
	{
		// Uppercase hex with no padding, so 26 becomes "0x1A", which TryParseId reads back as 26.
		return "0x" + Id.ToString("X");
	}

	private static string Summary(string Command)
	{
		if (string.IsNullOrEmpty(Command))
		{
			return string.Empty;
		}

		// "\r\n" is replaced first so that a Windows line break becomes one space rather than two.
		string single = Command.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
		// The summary keeps at most 240 characters.
		return single.Length <= 240 ? single : single.Substring(0, 240);
	}

	protected override void Dispose(bool Disposing)
	{
		if (Disposing)
		{
			// Only the bold highlight font is disposed here before the base class cleans up.
			m_ModifiedFont.Dispose();
		}
		base.Dispose(Disposing);
	}
}
