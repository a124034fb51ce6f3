/*
 * Shows one 16-entry string-table block as a grid of read-only IDs and editable text, and turns
 * the edits back into resource bytes. OnBytesLoaded builds the rows from the block number,
 * ReadOriginalBytes rebuilds a StringPage from the non-empty rows, and OnContentUpdated highlights
 * rows that differ from the loaded resource. EscapeText replaces newline, return, tab, null and
 * backslash characters with table strings for display, and UnescapeText reads backslash sequences
 * back. Each cell change calls PushEdit.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;


public sealed class StringTableEditor3 : BinaryDocumentView
{
    private Font boldFont;
    private DataGridView grid = new DataGridView();
	private FormatOptions findOptions = new FormatOptions();

	public StringTableEditor3()
	{
		WindowRedraw.EnableControlFlag(this.grid);
		this.grid.Dock = DockStyle.Fill;
		this.grid.AllowUserToAddRows = false;
		this.grid.AllowUserToDeleteRows = false;
		this.grid.AllowUserToResizeRows = false;
		this.grid.RowHeadersVisible = false;
		this.grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
		this.grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
		this.grid.BackgroundColor = ThemeManager.GetBackgroundColor();
		this.grid.BorderStyle = BorderStyle.None;
		this.grid.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
		DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
		column.HeaderText = LocalizedStrings.IdColumnHeader();
		column.ReadOnly = true;
		column.FillWeight = 12f;
		column.DefaultCellStyle.ForeColor = ThemeManager.GetDisabledTextColor();
		DataGridViewTextBoxColumn textColumn = new DataGridViewTextBoxColumn();
		textColumn.HeaderText = LocalizedStrings.TextColumnHeader();
		textColumn.FillWeight = 88f;
		this.grid.Columns.Add(column);
		this.grid.Columns.Add(textColumn);
		this.grid.CellValueChanged += this.Grid_CellValueChanged;
		this.grid.KeyDown += this.Grid_KeyDown;
		this.boldFont = new Font(this.grid.Font, FontStyle.Bold);
		this.Controls.Add(this.grid);
	}

	public override void Save(ToolStripBar toolbar)
	{
		// Adds a Find toolbar button wired to FindButton_Click.
		toolbar.AddButton(LocalizedStrings.Find(), IconCache.GetWarningIcon(), new EventHandler(this.FindButton_Click), LocalizedStrings.FindToolTip());
	}

	public override bool ProcessHostKey(Control focused, IWin32Window parentForm, bool direction)
	{
		// Returns false when focus is outside the grid, so the host handles the key itself;
		// otherwise it runs a grid search with the given direction.
		if (!TextFinder.IsControlWithin(this.grid, focused))
		{
			return false;
		}
		TextFinder.FindInGrid(parentForm, this.grid, this.findOptions, direction);
		return true;
	}

	protected override void OnBytesLoaded(byte[] value)
	{
		StringPage strings = this.LoadAs<StringPage>(value);
		// Block IDs start at 1 and each block holds 16 strings, so block 3 covers IDs 32 to 47.
		int i = (strings.GetBlockId() - 1) * 16;
		// The row index is remembered so that the selection returns to the same row, in the text
		// column, after the rows are rebuilt.
		int selectedRow = (this.grid.CurrentCell == null) ? 0 : this.grid.CurrentCell.RowIndex;
		this.grid.Rows.Clear();
		for (int j = 0; j < 16; j++)
		{
			ushort currentString = (ushort)(i + j);
			string stringVal;
			// IDs with no string in the page are shown as empty text.
			strings.GetStrings().TryGetValue(currentString, out stringVal);
			this.grid.Rows.Add(new object[]
			{
				currentString,
				StringTableEditor3.EscapeText(stringVal ?? string.Empty)
			});
		}
		if (selectedRow < this.grid.Rows.Count)
		{
			this.grid.CurrentCell = this.grid.Rows[selectedRow].Cells[1];
		}
	}

	protected override byte[] ReadOriginalBytes()
	{
		StringPage packedStrings = new StringPage(this.GetCurrentEntry().GetName());
		packedStrings.SetLanguage(this.GetCurrentEntry().GetLanguage());
		StringPage unpackedStrings = this.LoadResource() as StringPage;
		// The loaded flag is copied from the current resource; when no StringPage loads, it is
		// true only for a packed project source.
		packedStrings.SetStringsLoaded(unpackedStrings != null ? unpackedStrings.IsStringsLoaded() : (this.GetCurrentEntry().GetProject().GetSource() == LoadFlags.Packed));
		foreach (DataGridViewRow datagridRow in this.grid.Rows)
		{
			string stringVal = StringTableEditor3.UnescapeText(Convert.ToString(datagridRow.Cells[1].Value));
			// Empty rows are left out, so clearing a cell drops that ID from the rebuilt page.
			if (stringVal.Length > 0)
			{
				packedStrings.GetStrings()[Convert.ToUInt16(datagridRow.Cells[0].Value)] = stringVal;
			}
		}
		return packedStrings.GetBytes();
	}

	protected override void OnContentUpdated()
	{
		StringPage unpacked = this.LoadResource() as StringPage;
		foreach (DataGridViewRow datagridRow in this.grid.Rows)
		{
			ushort key = Convert.ToUInt16(datagridRow.Cells[0].Value);
			string val = StringTableEditor3.UnescapeText(Convert.ToString(datagridRow.Cells[1].Value));
			string p_str = null;
			if (unpacked != null)
			{
				unpacked.GetStrings().TryGetValue(key, out p_str);
			}
			// With no original data, any non-empty row counts as changed; otherwise a row is
			// changed when its text differs from the loaded string, where a missing string counts
			// as empty.
			bool modified = (this.GetCurrentEntry().GetOriginalData() == null) ? (val.Length > 0) : (val != (p_str ?? string.Empty));
			datagridRow.DefaultCellStyle.BackColor = (modified ? ColorPalette.GetChangedColor() : Color.Empty);
			datagridRow.DefaultCellStyle.Font = (modified ? this.boldFont : null);
		}
	}

	private void Grid_KeyDown(object sender, KeyEventArgs e)
	{
		// Outside edit mode, Delete clears only the text-column cells in the selection; ID cells
		// are left alone.
		if (e.KeyCode == Keys.Delete && !this.grid.IsCurrentCellInEditMode)
		{
			foreach (DataGridViewCell cell in this.grid.SelectedCells)
			{
				if (cell.ColumnIndex == 1)
				{
					cell.Value = string.Empty;
				}
			}
			e.Handled = true;
		}
	}

	public static string EscapeText(string value)
	{
		// All other characters are copied unchanged.
		StringBuilder sb = new StringBuilder(value.Length);
		foreach (char c in value)
    {
        switch (c)
        {
            case '\n':
                sb.Append(StringTable.LookupString(2071048811));
                continue;

            case '\r':
                sb.Append(StringTable.LookupString(2071049116));
                continue;

            case '\t':
                sb.Append(StringTable.LookupString(2071043801));
                continue;

            case '\0':
                sb.Append(StringTable.LookupString(2071049093));
                continue;

            case '\\':
                sb.Append(StringTable.LookupString(2071048802));
                continue;
        }
        sb.Append(c);
    }
    return sb.ToString();
}

public static string UnescapeText(string value)
{
    StringBuilder sb = new StringBuilder(value.Length);
    for (int i = 0; i < value.Length; i++)
    {
        char c = value[i];
        // A backslash at the very end is kept as is.
        if (c == '\\' && i + 1 < value.Length)
        {
            char next_c = value[++i];
            switch (next_c)
            {
                case 'n':
                    sb.Append('\n');
                    continue;

                case 'r':
                    sb.Append('\r');
                    continue;

                case 't':
                    sb.Append('\t');
                    continue;

                case '0':
                    sb.Append('\0');
                    continue;

                case '\\':
                    sb.Append('\\');
                    continue;
            }
            // An unknown pair such as \q is kept as both characters, so it survives a round trip.
            sb.Append(c);
            sb.Append(next_c);
            continue;
        }
        sb.Append(c);
    }
    return sb.ToString();
}

protected override void Dispose(bool disposing)
{
    if (disposing)
    {
        // boldFont is created by this view for changed rows, so it is released here.
        this.boldFont.Dispose();
    }
    base.Dispose(disposing);
}

private void Grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
{
    this.PushEdit();
}

private void FindButton_Click(object sender, EventArgs e)
{
    TextFinder.FindInGrid(this.FindForm(), this.grid, this.findOptions, false);
}
}
