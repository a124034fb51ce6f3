/*
 * Modal read-only text viewer: the message fills a multi-line monospace text box inside a padded,
 * themed panel, and a button row docked at the bottom holds a single OK button. ShowMessage
 * creates one instance, shows it modally over the owner and disposes it afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public sealed class MessageDialog : Form
{
	/// <summary>
	/// The size defaults to 520 by 420 when width and height are omitted.
	/// </summary>
	public MessageDialog(string title, string message, int width = 520, int height = 420)
	{
		this.Text = title;
		this.StartPosition = FormStartPosition.CenterParent;
		this.MinimizeBox = false;
		this.ShowInTaskbar = false;
		this.Size = new Size(width, height);
		this.Font = SystemFonts.MessageBoxFont;
		TextBox textBox = new TextBox();
		textBox.Multiline = true;
		textBox.ReadOnly = true;
		textBox.ScrollBars = ScrollBars.Vertical;
		textBox.Dock = DockStyle.Fill;
		textBox.Font = new Font(FontFamily.GenericMonospace, 9.5f);
		// The two Replace calls run in sequence, so the second also rewrites whatever the first
		// produced.
		textBox.Text = message.Replace(StringTable.Get(2071051571), StringTable.Get(2071068345)).Replace(StringTable.Get(2071068345), StringTable.Get(2071051571));
		textBox.BackColor = ThemeManager.GetBackgroundColor();
		textBox.BorderStyle = BorderStyle.None;
		// An empty selection at offset 0 puts the caret at the start, so the text is not shown
		// highlighted.
		textBox.Select(0, 0);
		Button button = new Button();
		button.Text = LocalizedStrings.OkText();
		button.DialogResult = DialogResult.OK;
		button.Anchor = AnchorStyles.Right;
		FlowLayoutPanel flowLayoutPanel = new FlowLayoutPanel();
		flowLayoutPanel.Dock = DockStyle.Bottom;
		flowLayoutPanel.FlowDirection = FlowDirection.RightToLeft;
		flowLayoutPanel.AutoSize = true;
		flowLayoutPanel.Padding = new System.Windows.Forms.Padding(6);
		flowLayoutPanel.Controls.Add(button);
		// The same button serves as both accept and cancel, so Enter and Escape each close the
		// dialog with DialogResult.OK.
		this.AcceptButton = button;
		this.CancelButton = button;
		Panel panel = new Panel();
		panel.Dock = DockStyle.Fill;
		panel.Padding = new System.Windows.Forms.Padding(8);
		panel.BackColor = ThemeManager.GetBackgroundColor();
		panel.Controls.Add(textBox);
		// WinForms docks later-added controls first, so the bottom button row claims its edge
		// before this fill panel takes the remaining space.
		this.Controls.Add(panel);
		this.Controls.Add(flowLayoutPanel);
	}

	protected override void OnHandleCreated(EventArgs e)
	{
		base.OnHandleCreated(e);
		// The theme is applied only once the window handle exists, after the base handler has run.
		ThemeManager.ApplyControlTheme(this);
	}

	public static void ShowMessage(IWin32Window owner, string title, string message, int width, int height)
	{
		MessageDialog dialog = new MessageDialog(title, message, width, height);
		// Disposal sits in finally because closing a form shown with ShowDialog does not dispose
		// it, and the form must also be released if ShowDialog throws.
		try
		{
			dialog.ShowDialog(owner);
		}
		finally
		{
			((IDisposable)dialog).Dispose();
		}
	}
}
