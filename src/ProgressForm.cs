/*
 * Shows a fixed-size dialog with a count label, a progress bar and a cancel button. Work code
 * takes the token from GetCancellationToken and reports through UpdateProgress from any thread.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

public sealed class ProgressForm : Form
{
	private readonly CancellationTokenSource cancellation;

	private readonly ProgressBar progressBar;

	private readonly Label statusLabel;

	public ProgressForm(string title, int total)
	{
		cancellation = new CancellationTokenSource();
		progressBar = new ProgressBar();
		statusLabel = new Label();
		base.Text = title;
		base.FormBorderStyle = FormBorderStyle.FixedDialog;
		base.StartPosition = FormStartPosition.CenterParent;
		base.MinimizeBox = false;
		base.MaximizeBox = false;
		// With no close box, the dialog closes only when calling code closes it.
		base.ControlBox = false;
		base.ShowInTaskbar = false;
		base.Font = SystemFonts.MessageBoxFont;
		base.ClientSize = new Size(420, 108);
		statusLabel.SetBounds(12, 12, 396, 20);
		statusLabel.Text = string.Format(LocalizedStrings.bbt(), 0, total);
		progressBar.SetBounds(12, 38, 396, 22);
		progressBar.Minimum = 0;
		// At least 1, so a total of zero or less still gives the bar a non-empty range.
		progressBar.Maximum = Math.Max(1, total);
		Button button = new Button
		{
			Text = LocalizedStrings.avo()
		};
		button.SetBounds(320, 70, 88, 26);
		// Only signals the token; the handler does not close the form.
		button.Click += delegate(object sender, EventArgs e)
		{
			this.cancellation.Cancel();
		};
		base.Controls.Add(this.statusLabel);
		base.Controls.Add(this.progressBar);
		base.Controls.Add(button);
	}

	protected override void OnHandleCreated(EventArgs e)
	{
		base.OnHandleCreated(e);
		ThemeManager.ApplyControlTheme(this);
	}

	public CancellationToken GetCancellationToken()
	{
		return this.cancellation.Token;
	}

	/// <summary>
	/// Calls from other threads are queued to the UI thread with BeginInvoke. The bar value is
	/// clamped to its range, while the label shows the raw numbers: with Maximum 10, a value of 12
	/// fills the bar and the label still says 12.
	/// </summary>
	public void UpdateProgress(int value, int total)
	{
		if (base.IsDisposed)
		{
			return;
		}
		if (base.InvokeRequired)
		{
			base.BeginInvoke(new Action(delegate()
			{
				this.progressBar.Value = Math.Max(this.progressBar.Minimum, Math.Min(value, this.progressBar.Maximum));
				this.statusLabel.Text = string.Format(LocalizedStrings.bbt(), value, total);
			}));
			return;
		}
		this.progressBar.Value = Math.Max(this.progressBar.Minimum, Math.Min(value, this.progressBar.Maximum));
		this.statusLabel.Text = string.Format(LocalizedStrings.bbt(), value, total);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			this.cancellation.Dispose();
		}
		base.Dispose(disposing);
	}
}
