using System;
using System.Globalization;
using System.Windows.Forms;

/// <summary>
/// One-line text prompt. The validator returns an error message for input it rejects, or null to
/// accept it; a rejected answer keeps the prompt open.
/// </summary>
public static class InputPrompt
{
	public static string Show(IWin32Window owner, string title, string prompt, string initial, Func<string, string> validator)
	{
		using (PromptForm form = new PromptForm(title, prompt, initial, validator))
		{
			return form.ShowDialog(owner) == DialogResult.OK ? form.GetText() : null;
		}
	}

	/// <summary>
	/// Asks for a hex offset below the data length; an empty buffer still accepts offset 0.
	/// </summary>
	public static long? ShowNumberPrompt(IWin32Window owner, long initial, long length)
	{
		string text = Show(owner, LocalizedStrings.MenuEditGoTo(), LocalizedStrings.axy(), initial.ToString("X", CultureInfo.InvariantCulture), delegate(string value)
		{
			long offset;
			return TryParseHex(value, out offset) && offset >= 0 && offset < Math.Max(1, length) ? null : LocalizedStrings.axd();
		});
		long result;
		return text != null && TryParseHex(text, out result) ? result : (long?)null;
	}

	public static bool TryParseHex(string text, out long value)
	{
		return long.TryParse((text ?? string.Empty).Trim(), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
	}

	private sealed class PromptForm : DialogFormBase
	{
		private readonly TextBox textBox = new TextBox();

		private readonly Func<string, string> validator;

		public PromptForm(string title, string prompt, string initial, Func<string, string> validator) : base(title)
		{
			this.validator = validator;
			this.textBox.Text = initial ?? string.Empty;
			this.AddRow(null, new Label() { Text = prompt, AutoSize = true });
			this.AddRow(null, this.textBox);
			this.OkButton.Click += new EventHandler(this.OkButtonClick);
		}

		public string GetText()
		{
			return this.textBox.Text;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			this.textBox.SelectAll();
			this.textBox.Focus();
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			string error = this.validator == null ? null : this.validator(this.textBox.Text);
			if (error != null)
			{
				this.ShowError(this.textBox, error);
			}
		}
	}
}
