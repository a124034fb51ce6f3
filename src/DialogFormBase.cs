using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Base for simple one-page modal forms. Owns the two-column field table, standard OK/Cancel row and
/// theming hook so callers can focus on their own field layout.
/// </summary>
public class DialogFormBase : Form
{
	/// <summary>Two-column field table. Column 0 takes its natural width, column 1 is fixed at
	/// <see cref="GetLabelColumnWidth"/>, so every row's input/caption aligns.</summary>
	protected TableLayoutPanel FormLayoutTable = new TableLayoutPanel();

	protected Button OkButton = new Button();

	protected Button CancelControl = new Button();

	/// <summary>
	/// Fixed, auto-sizing, centred dialog with OK and Cancel wired to DialogResult, so Enter and
	/// Esc close it.
	/// </summary>
	public DialogFormBase(string title)
	{
		base.Text = title;
		FormBorderStyle = FormBorderStyle.FixedDialog;
		StartPosition = FormStartPosition.CenterParent;
		MinimizeBox = false;
		MaximizeBox = false;
		ShowInTaskbar = false;
		AutoSize = true;
		AutoSizeMode = AutoSizeMode.GrowAndShrink;
		Font = SystemFonts.MessageBoxFont;
		Padding = new Padding(10);

		FormLayoutTable.AutoSize = true;
		FormLayoutTable.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		FormLayoutTable.ColumnCount = 2;
		FormLayoutTable.Margin = Padding.Empty;
		FormLayoutTable.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
		// The second column is fixed at 300 so inputs line up across rows; SetLabelColumnWidth
		// changes it.
		FormLayoutTable.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 300f));

		OkButton.Text = LocalizedStrings.OkText();
		OkButton.DialogResult = DialogResult.OK;
		CancelControl.Text = LocalizedStrings.CancelText();
		CancelControl.DialogResult = DialogResult.Cancel;
		AcceptButton = OkButton;
		CancelButton = CancelControl;

		FlowLayoutPanel flowLayoutPanel = new FlowLayoutPanel();
		// Right-to-left flow puts Cancel, added first, on the right with OK to its left.
		flowLayoutPanel.FlowDirection = FlowDirection.RightToLeft;
		flowLayoutPanel.Anchor = AnchorStyles.Right;
		flowLayoutPanel.AutoSize = true;
		flowLayoutPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
		flowLayoutPanel.Margin = new Padding(0, 10, 0, 0);
		flowLayoutPanel.Controls.Add(CancelControl);
		flowLayoutPanel.Controls.Add(OkButton);
		TableLayoutPanel control = new TableLayoutPanel
		{
			AutoSize = true,
			AutoSizeMode = AutoSizeMode.GrowAndShrink,
			ColumnCount = 1,
			Location = new Point(10, 10),
			Margin = Padding.Empty
		};
		// Fields go in the outer table's row 0 and the buttons in row 1 below them.
		control.Controls.Add(FormLayoutTable, 0, 0);
		control.Controls.Add(flowLayoutPanel, 0, 1);
		Controls.Add(control);
	}

	protected override void OnHandleCreated(EventArgs e)
	{
		base.OnHandleCreated(e);
		// Theme is applied after the handle exists, so controls added before then are themed too.
		ThemeManager.ApplyControlTheme(this);
	}

	protected int GetLabelColumnWidth()
	{
		return (int)FormLayoutTable.ColumnStyles[1].Width;
	}

	protected void SetLabelColumnWidth(int value)
	{
		FormLayoutTable.ColumnStyles[1].Width = value;
	}

	/// <summary>
	/// Groups a set of inputs under a titled frame that hugs its content. <paramref name="horizontal"/>
	/// lays the controls out in a row, otherwise they are stacked in a column.
	/// </summary>
	protected static GroupBox CreateGroupBox(string title, bool horizontal, Control[] controls)
	{
		FlowLayoutPanel flowLayoutPanel = new FlowLayoutPanel
		{
			FlowDirection = (horizontal ? FlowDirection.LeftToRight : FlowDirection.TopDown),
			AutoSize = true,
			AutoSizeMode = AutoSizeMode.GrowAndShrink,
			WrapContents = false,
			Padding = Padding.Empty,
			Margin = Padding.Empty,
			Location = new Point(10, 18)
		};
		foreach (Control control in controls)
		{
			// Horizontal groups get a wider right margin, 14, to separate items; stacked ones get
			// 6.
			control.Margin = new Padding(2, 2, (!horizontal) ? 6 : 14, 2);
			flowLayoutPanel.Controls.Add(control);
		}
		// The group is sized by hand to the panel plus 22 x 28 for its frame and caption, since
		// the GroupBox does not auto-size.
		Size preferredSize = flowLayoutPanel.GetPreferredSize(Size.Empty);
		flowLayoutPanel.Size = preferredSize;
		return new GroupBox
		{
			Text = title,
			Size = new Size(preferredSize.Width + 22, preferredSize.Height + 28),
			Margin = new Padding(0, 8, 0, 0),
			Controls = { flowLayoutPanel }
		};
	}

	protected static TableLayoutPanel CreateTwoColumnRow(Control firstPaneControl, Control secondPaneControl)
	{
		// Both panes stretch to their cell; the split is 38% to 62% of the row width.
		firstPaneControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		firstPaneControl.Margin = new Padding(0, 6, 8, 0);
		secondPaneControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		secondPaneControl.Margin = new Padding(0, 6, 0, 0);
		return new TableLayoutPanel
		{
			ColumnCount = 2,
			AutoSize = true,
			AutoSizeMode = AutoSizeMode.GrowAndShrink,
			Margin = Padding.Empty,
			ColumnStyles =
			{
				new ColumnStyle(SizeType.Percent, 38f),
				new ColumnStyle(SizeType.Percent, 62f)
			},
			RowStyles = { new RowStyle(SizeType.AutoSize) },
			Controls = { { firstPaneControl, 0, 0 }, { secondPaneControl, 1, 0 } }
		};
	}

	/// <summary>
	/// Appends a labelled row. A caption of null lets the control span both columns.
	/// </summary>
	protected void AddRow(string caption, Control control)
	{
		// RowCount is bumped and a row style added for each row so rows auto-size in order.
		int rowIndex = FormLayoutTable.RowCount++;
		FormLayoutTable.RowStyles.Add(new RowStyle(SizeType.AutoSize));
		if (caption != null)
		{
			FormLayoutTable.Controls.Add(new Label
			{
				Text = caption,
				AutoSize = true,
				Anchor = AnchorStyles.Left,
				Margin = new Padding(0, 6, 8, 3)
			}, 0, rowIndex);
			FormLayoutTable.Controls.Add(control, 1, rowIndex);
		}
		else
		{
			// Without a caption the control starts at column 0 and spans both columns.
			FormLayoutTable.Controls.Add(control, 0, rowIndex);
			FormLayoutTable.SetColumnSpan(control, 2);
		}
		control.Dock = DockStyle.Fill;
	}

	/// <summary>Shows the message and routes focus back to the offending control.</summary>
	protected void ShowError(Control target, string message)
	{
		MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		target.Focus();
		// Resetting DialogResult keeps the form open after an OK click fails validation.
		DialogResult = DialogResult.None;
	}
}
