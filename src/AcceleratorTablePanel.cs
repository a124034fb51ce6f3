/*
 * Shows an accelerator table as an editable grid. Each entry gets one row: a key text column, five
 * flag checkboxes and a command number column. OnBytesLoaded turns the resource bytes into rows
 * through AddRow, and ReadOriginalBytes rebuilds a table from the rows through ReadRow.
 * GetKeyString and GetKeyCode convert between a stored key code and its text. Cell edits, inserts
 * and deletes all finish by calling PushEdit. OnContentUpdated then compares each row with the
 * entry at the same index in the loaded resource and highlights the rows that differ.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// UI class to view and edit accelerator table resources in a grid.
/// </summary>
public sealed class AcceleratorTablePanel : BinaryDocumentView
{
	/// <summary>
	/// Bold copy of the grid font used to mark changed rows. It is created once in the constructor
	/// and released in Dispose.
	/// </summary>
	private readonly Font sectionFont;
	private readonly DataGridView dataGrid = new DataGridView();
	/// <summary>
	/// One options object is shared by the toolbar Find button and ProcessHostKey, so both searches
	/// run with the same settings.
	/// </summary>
	private readonly FormatOptions findOptions = new FormatOptions();
	/// <summary>
	/// Filled with the VirtualKeys enum names in the constructor and offered as autocomplete
	/// suggestions when editing the key column.
	/// </summary>
	private readonly AutoCompleteStringCollection keyNames = new AutoCompleteStringCollection();

	/// <summary>
	/// Create an AcceleratorTablePanel.
	/// </summary>
	public AcceleratorTablePanel()
	{
		WindowRedraw.EnableControlFlag(dataGrid);
		dataGrid.Dock = DockStyle.Fill;
		// Users cannot add or delete rows through the grid itself. Rows change only through
		// AddNewRow and DeleteSelectedRows, and both end with PushEdit.
		dataGrid.AllowUserToAddRows = false;
		dataGrid.AllowUserToDeleteRows = false;
		dataGrid.AllowUserToResizeRows = false;
		dataGrid.RowHeadersWidth = 24;
		dataGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
		dataGrid.MultiSelect = true;
		dataGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
		dataGrid.BackgroundColor = ThemeManager.GetBackgroundColor();
		dataGrid.BorderStyle = BorderStyle.None;
		dataGrid.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
		// The column order fixed here is: 0 key, 1 virtual key, 2 control, 3 alt, 4 shift, 5
		// no-invert, 6 command. AddRow, ReadRow, AddNewRow and the validation handler all address
		// cells by these indexes.
		dataGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = LocalizedStrings.KeyHeader(), FillWeight = 40 });
		dataGrid.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = LocalizedStrings.VirtualKeyHeader(), FillWeight = 10 });
		dataGrid.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = LocalizedStrings.ControlHeader(), FillWeight = 8 });
		dataGrid.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = LocalizedStrings.AltHeader(), FillWeight = 8 });
		dataGrid.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = LocalizedStrings.ShiftHeader(), FillWeight = 8 });
		dataGrid.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = LocalizedStrings.NoInvertHeader(), FillWeight = 10 });
		dataGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = LocalizedStrings.CommandHeader(), FillWeight = 16 });
		// GetKeyString returns these same enum names for known virtual keys, so the suggestions
		// match the text already shown in the grid.
		keyNames.AddRange(Enum.GetNames(typeof(NativeStructs.VirtualKeys)));
		dataGrid.CellValidating += dataGrid_CellValidating;
		dataGrid.CellValueChanged += dataGrid_CellValueChanged;
		// Commits checkbox clicks at once, so CellValueChanged, and through it PushEdit, fires
		// without the user having to leave the cell.
		dataGrid.CurrentCellDirtyStateChanged += dataGrid_CurrentCellDirtyStateChanged;
		dataGrid.EditingControlShowing += dataGrid_EditingControlShowing;
		dataGrid.KeyDown += dataGrid_KeyDown;

		sectionFont = new Font(dataGrid.Font, FontStyle.Bold);

		Controls.Add(dataGrid);
	}

	/// <summary>
	/// Adds the toolbar buttons of this instance.
	/// </summary>
	/// <param name="bar">Toolbar to add to.</param>
	public override void Save(ToolStripBar bar)
	{
		// The toolbar buttons call the same methods as the Delete and Insert keys and the host
		// search key.
		bar.AddButton(LocalizedStrings.Find(), IconCache.GetWarningIcon(), new EventHandler(find_Click), LocalizedStrings.FindAcceleratorTip());
		bar.AddButton(LocalizedStrings.Add(), IconCache.GetAddIcon(), new EventHandler(add_Click), LocalizedStrings.AddAcceleratorTip());
		bar.AddButton(LocalizedStrings.Delete(), IconCache.GetDeleteIcon(), new EventHandler(delete_Click), LocalizedStrings.DeleteAcceleratorTip());
	}

	/// <summary>
	/// Runs a search in the grid when the focus is inside it.
	/// </summary>
	public override bool ProcessHostKey(Control pad, IWin32Window owner, bool searchDown)
	{
		// When the focused control is outside the grid, returning false tells the caller that this
		// view did not run the search.
		if (!TextFinder.IsControlWithin(dataGrid, pad))
		{
			return false;
		}

		TextFinder.FindInGrid(owner, dataGrid, findOptions, searchDown);
		return true;
	}

	/// <summary>
	/// Fills the grid from the resource bytes.
	/// </summary>
	protected override void OnBytesLoaded(byte[] bytes)
	{
		AcceleratorTable table = LoadAs<AcceleratorTable>(bytes);

		// Remembers the current row index across the reload. If the new table is shorter, for
		// example row 5 was current and only 3 rows remain, the check below leaves the current
		// cell alone.
		int savedRow = dataGrid.CurrentRow == null ? 0 : dataGrid.CurrentRow.Index;
		dataGrid.Rows.Clear();
		foreach (AcceleratorEntry entry in table.GetEntries())
			AddRow(entry);

		if (savedRow < dataGrid.Rows.Count)
			dataGrid.CurrentCell = dataGrid.Rows[savedRow].Cells[0];
	}

	/// <summary>
	/// Serializes the grid into the resource bytes.
	/// </summary>
	protected override byte[] ReadOriginalBytes()
	{
		AcceleratorTable result = new AcceleratorTable();
		AcceleratorTable original = LoadResource() as AcceleratorTable;
		// The legacy flag is copied from the loaded resource when it is an AcceleratorTable.
		// Otherwise it comes from whether the project source is LoadFlags.Legacy.
		result.SetLegacy(original != null
			? original.IsLegacy()
			: GetCurrentEntry().GetProject().GetSource() == LoadFlags.Legacy);

		// Rows are written in grid order. A row with an unparsable key or command makes ReadRow
		// throw FormatException, which leaves this method uncaught.
		foreach (DataGridViewRow row in dataGrid.Rows)
			result.GetEntries().Add(ReadRow(row));

		return result.GetBytes();
	}

	/// <summary>
	/// Styles rows according to whether they have been modified.
	/// </summary>
	protected override void OnContentUpdated()
	{
		// If the loaded resource is not an AcceleratorTable, this is null and every row is marked
		// changed.
		AcceleratorTable original = LoadResource() as AcceleratorTable;
		for (int i = 0; i < dataGrid.Rows.Count; i++)
		{
			DataGridViewRow row = dataGrid.Rows[i];
			// Starts as changed, so rows past the end of the original entry list, such as newly
			// inserted ones, count as changed.
			bool changed = true;
			if (original != null
				&& i < original.GetEntries().Count)
			{
				try
				{
					AcceleratorEntry current = ReadRow(row);
					AcceleratorEntry originalEntry = original.GetEntries()[i];
					// Compares key, combined flags and command of the row against the original
					// entry at the same index. Reordering rows therefore marks them changed.
					changed = current.GetKey() != originalEntry.GetKey()
						|| current.GetVirtualKey() != originalEntry.GetVirtualKey()
						|| current.GetCommand() != originalEntry.GetCommand();
				}
				catch (FormatException) // can't parse input format
				{
					// A row whose key or command cannot be parsed is treated as changed.
					changed = true;
				}
			}
			// Unchanged rows get Color.Empty and a null font, so they fall back to the grid's
			// default style.
			row.DefaultCellStyle.BackColor = changed
				? ColorPalette.GetChangedColor()
				: Color.Empty;
			row.DefaultCellStyle.Font = changed
				? sectionFont
				: null;
		}
	}

	/// <summary>
	/// Splits the flag word into the five checkbox values. The key text depends on VIRTKEY. For
	/// example, VIRTKEY|CONTROL with key 0x4E shows "N" unless VirtualKeys has a name for that
	/// value.
	/// </summary>
	private void AddRow(AcceleratorEntry entry)
	{
		NativeStructs.AcceleratorVirtualKey flags = entry.GetVirtualKey();
		bool isVirtual = (flags & NativeStructs.AcceleratorVirtualKey.VIRTKEY) != 0;
		dataGrid.Rows.Add(
			GetKeyString(entry.GetKey(), isVirtual),
			isVirtual,
			(flags & NativeStructs.AcceleratorVirtualKey.CONTROL) != 0,
			(flags & NativeStructs.AcceleratorVirtualKey.ALT) != 0,
			(flags & NativeStructs.AcceleratorVirtualKey.SHIFT) != 0,
			(flags & NativeStructs.AcceleratorVirtualKey.NOINVERT) != 0,
			entry.GetCommand().ToString(CultureInfo.InvariantCulture));
	}

	private void AddNewRow()
	{
		// Picks a command one above the highest parsable command in column 6, with a floor of
		// 40001. Commands 40001 and 40010 give 40011; an empty grid gives 40001.
		uint highestCommand = 40001;
		foreach (DataGridViewRow row in dataGrid.Rows)
		{
			uint cell;
			if (uint.TryParse(Convert.ToString(row.Cells[6].Value), out cell))
				highestCommand = Math.Max(highestCommand, cell + 1);
		}
		// Commits any pending cell edit before the new row is appended.
		dataGrid.EndEdit();
		// The new entry defaults to Ctrl+N as a virtual key.
		AddRow(new AcceleratorEntry(NativeStructs.AcceleratorVirtualKey.VIRTKEY | NativeStructs.AcceleratorVirtualKey.CONTROL, (ushort)'N', highestCommand));
		// Puts the user on the key cell of the new row.
		dataGrid.CurrentCell = dataGrid.Rows[dataGrid.Rows.Count - 1].Cells[0];
		PushEdit();
	}

	private void DeleteSelectedRows()
	{
		// Copied into a list first because removing rows changes SelectedRows while it is being
		// enumerated.
		List<DataGridViewRow> selectedRows = dataGrid.SelectedRows.Cast<DataGridViewRow>().ToList();
		// Without a full-row selection, the current row is used instead. With neither, the method
		// returns without calling PushEdit.
		if (selectedRows.Count == 0 && dataGrid.CurrentRow != null)
			selectedRows.Add(dataGrid.CurrentRow);
		if (selectedRows.Count == 0)
			return;
		foreach (DataGridViewRow row in selectedRows)
			dataGrid.Rows.Remove(row);
		PushEdit();
	}

	/// <summary>
	/// Rebuilds an entry from one row. Convert.ToBoolean turns a null checkbox value into false.
	/// </summary>
	private AcceleratorEntry ReadRow(DataGridViewRow row)
	{
		NativeStructs.AcceleratorVirtualKey flags = 0;
		if (Convert.ToBoolean(row.Cells[1].Value))
			flags |= NativeStructs.AcceleratorVirtualKey.VIRTKEY;
		if (Convert.ToBoolean(row.Cells[2].Value))
			flags |= NativeStructs.AcceleratorVirtualKey.CONTROL;
		if (Convert.ToBoolean(row.Cells[3].Value))
			flags |= NativeStructs.AcceleratorVirtualKey.ALT;
		if (Convert.ToBoolean(row.Cells[4].Value))
			flags |= NativeStructs.AcceleratorVirtualKey.SHIFT;
		if (Convert.ToBoolean(row.Cells[5].Value))
			flags |= NativeStructs.AcceleratorVirtualKey.NOINVERT;
		uint command;
		// The command must be a plain decimal number that fits in a ushort. NumberStyles.None
		// rejects signs and whitespace, so "-1", " 5" and "70000" all throw FormatException.
		if (!uint.TryParse(Convert.ToString(row.Cells[6].Value), NumberStyles.None, CultureInfo.InvariantCulture, out command) || command > ushort.MaxValue)
			throw new FormatException(string.Format(LocalizedStrings.InvalidCommandFormat(), row.Cells[6].Value));
		// GetKeyCode may also throw FormatException for key text it cannot parse.
		return new AcceleratorEntry(flags, GetKeyCode(Convert.ToString(row.Cells[0].Value)), command);
	}

	/// <summary>
	/// For virtual keys, returns the enum name if there is one, else the character for digits and
	/// capital letters, else a four-digit hex form. For plain keys, codes 0x01 to 0x1F become a
	/// caret plus the letter, so 0x0E gives "^N". Codes 0x20 to 0x7E are shown as-is, and anything
	/// else, such as 0, gives "0x0000".
	/// </summary>
	private static string GetKeyString(ushort key, bool asVK)
	{
		if (asVK)
		{
			string knownVk = Enum.GetName(typeof(NativeStructs.VirtualKeys), (uint)key);
			if (knownVk != null)
				return knownVk;
			if ((key >= '0' && key <= '9') || (key >= 'A' && key <= 'Z'))
				return ((char)key).ToString();
			return "0x" + key.ToString("X4"); // special function key
		}

		if (key > 0x00 && key < 0x20) // control codes
			return "^" + ((char)(key + 0x40)).ToString();
		if (key >= 0x20 && key < 0x7F) // normal characters
			return ((char)key).ToString();
		return "0x" + key.ToString("X4"); // unknown / undisplayable
	}

	/// <summary>
	/// Inverse of GetKeyString for the caret form: "^n" is upper-cased to 'N' (0x4E), minus 0x40
	/// gives 0x0E. All other text goes to AcceleratorEntry.SetKeyName. A null value is treated as
	/// empty.
	/// </summary>
	private static ushort GetKeyCode(string userValue)
	{
		userValue = (userValue ?? string.Empty).Trim();
		if (userValue.Length == 2 && userValue[0] == '^' && char.IsLetter(userValue[1]))
			return (ushort)(char.ToUpperInvariant(userValue[1]) - 0x40); // ctrl+letter chars
		try
		{
			AcceleratorEntry result = new AcceleratorEntry();
			result.SetKeyName(userValue);
			return result.GetKey();
		}
		catch (ArgumentException exception) // convert exception types
		{
			// Rethrown as FormatException so that callers need to catch only one exception type
			// for bad input.
			throw new FormatException(exception.Message);
		}
	}

	/// <summary>
	/// Checks only the key and command columns; checkbox columns always pass and clear the row
	/// error. On failure, the message is shown as the row error text and e.Cancel keeps the user in
	/// the cell. The command rule matches the one in ReadRow.
	/// </summary>
	private void dataGrid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
	{
		string value = Convert.ToString(e.FormattedValue);
		try
		{
			if (e.ColumnIndex == 0)
			{
				GetKeyCode(value);
			}
			else if (e.ColumnIndex == 6)
			{
				uint command;
				if (!uint.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out command) || command > ushort.MaxValue)
					throw new FormatException(LocalizedStrings.InvalidCommand());
			}
			dataGrid.Rows[e.RowIndex].ErrorText = string.Empty;
		}
		catch (FormatException exception)
		{
			dataGrid.Rows[e.RowIndex].ErrorText = exception.Message;
			e.Cancel = true;
		}
	}

	/// <summary>
	/// The editing TextBox can be reused across columns, so autocomplete is switched off explicitly
	/// for every column except the key column.
	/// </summary>
	private void dataGrid_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
	{
		TextBox textBox = e.Control as TextBox;
		if (textBox == null)
			return;
		if (dataGrid.CurrentCell.ColumnIndex == 0)
		{
			textBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
			textBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
			textBox.AutoCompleteCustomSource = keyNames;
			return;
		}
		textBox.AutoCompleteMode = AutoCompleteMode.None;
	}

	protected override void Dispose(bool disposing)
	{
		// The bold font is released only on an explicit dispose, before the base class disposes
		// the child controls.
		if (disposing)
			sectionFont.Dispose();
		base.Dispose(disposing);
	}

	private void dataGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
	{
		PushEdit();
	}

	private void dataGrid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
	{
		// Checkbox edits are committed immediately; text cells stay dirty until the edit ends.
		if (dataGrid.CurrentCell is DataGridViewCheckBoxCell && dataGrid.IsCurrentCellDirty)
			dataGrid.CommitEdit(DataGridViewDataErrorContexts.Commit);
	}

	private void dataGrid_KeyDown(object sender, KeyEventArgs e)
	{
		// Delete and Insert act on rows only outside edit mode, so they still work as text keys
		// while typing in a cell. Setting Handled stops the grid's own handling of the key.
		if (e.KeyCode == Keys.Delete && !dataGrid.IsCurrentCellInEditMode)
		{
			DeleteSelectedRows();
			e.Handled = true;
			return;
		}
		if (e.KeyCode == Keys.Insert && !dataGrid.IsCurrentCellInEditMode)
		{
			AddNewRow();
			e.Handled = true;
		}
	}

	private void find_Click(object sender, EventArgs e)
	{
		// The toolbar Find searches with searchDown set to false.
		TextFinder.FindInGrid(FindForm(), dataGrid, findOptions, false);
	}

	private void add_Click(object sender, EventArgs e)
	{
		AddNewRow();
	}

	private void delete_Click(object sender, EventArgs e)
	{
		DeleteSelectedRows();
	}
}
