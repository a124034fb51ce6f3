/*
 * Shows the loaded bytes as a read-only two-column grid of name/value pairs parsed by
 * ContentParser.TryParse. When parsing fails, a red message appears above a disabled grid instead.
 * The toolbar Find button and host key handling both search the grid through TextFinder, sharing
 * one FormatOptions instance. ReadOriginalBytes returns the array last loaded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

public sealed class KeyValueViewer : BinaryDocumentView
{
	/// <summary>
	/// Holds the bytes exactly as loaded, so ReadOriginalBytes returns them without re-encoding; it
	/// is never null once data has loaded.
	/// </summary>
	private byte[] _data;

	private readonly DataGridView tableView = new DataGridView();

	private readonly Label message = new Label();

	/// <summary>
	/// A single instance shared by the Find button and key handling, so both searches use the same
	/// options object.
	/// </summary>
	private readonly FormatOptions searchContext = new FormatOptions();

	public KeyValueViewer()
	{
		WindowRedraw.EnableControlFlag(tableView);
		tableView.Dock = DockStyle.Fill;
		tableView.ReadOnly = true;
		tableView.AllowUserToAddRows = false;
		tableView.AllowUserToDeleteRows = false;
		tableView.AllowUserToResizeRows = false;
		tableView.RowHeadersVisible = false;
		tableView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
		tableView.MultiSelect = false;
		tableView.BackgroundColor = ThemeManager.GetBackgroundColor();
		tableView.BorderStyle = BorderStyle.None;
		tableView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
		tableView.RowTemplate.Height = 22;
		tableView.Columns.Add(new DataGridViewTextBoxColumn
		{
			HeaderText = LocalizedStrings.NameColumnHeader(),
			FillWeight = 30f
		});
		tableView.Columns.Add(new DataGridViewTextBoxColumn
		{
			HeaderText = LocalizedStrings.ValueColumnHeader(),
			FillWeight = 70f
		});
		message.Dock = DockStyle.Top;
		message.AutoSize = true;
		message.Visible = false;
		message.ForeColor = Color.DarkRed;
		message.Padding = new Padding(6);
		// The label is added after the grid so it docks first, and the Fill grid takes only the
		// space below it.
		Controls.Add(tableView);
		Controls.Add(message);
	}

	public override void Save(ToolStripBar context)
	{
		context.AddButton(LocalizedStrings.FindText(), IconCache.GetWarningIcon(), new EventHandler(ClickOnFind), LocalizedStrings.FindToolTip());
	}

	public override bool ProcessHostKey(Control focused, IWin32Window window, bool reverse)
	{
		// Returning false when focus is outside the grid leaves the key to the host.
		if (!TextFinder.IsControlWithin(tableView, focused))
		{
			return false;
		}
		TextFinder.FindInGrid(window, tableView, searchContext, reverse);
		return true;
	}

	protected override void OnBytesLoaded(byte[] data)
	{
		_data = data ?? new byte[0];
		// Rows are cleared before parsing, so a failed parse leaves the grid empty as well as
		// disabled.
		tableView.Rows.Clear();
		List<StringPair> rows;
		string error;
		if (!ContentParser.TryParse(_data, out rows, out error))
		{
			// If the parser gives no error text, a localized generic message is shown instead.
			message.Text = error ?? LocalizedStrings.InvalidDataMessage();
			message.Visible = true;
			tableView.Enabled = false;
			return;
		}
		message.Visible = false;
		tableView.Enabled = true;
		foreach (StringPair item in rows)
		{
			tableView.Rows.Add(item.Key, item.Value);
		}
	}

	protected override byte[] ReadOriginalBytes()
	{
		return _data ?? new byte[0];
	}

	private void ClickOnFind(object sender, EventArgs e)
	{
		// The toolbar search runs with reverse set to false and uses the containing form as its
		// window.
		TextFinder.FindInGrid(FindForm(), tableView, searchContext, false);
	}
}
