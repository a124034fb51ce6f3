/*
 * Shows an about window with a logo, title, version, system and framework lines, a link, a list of
 * components and an OK button. The constructor builds the controls, replaces the font and logo,
 * subscribes to culture changes and then fills in the localized texts. UpdateTexts runs again on
 * every culture change, so the texts set during layout are only placeholders. Theme colors are
 * applied once the window handle exists. When the form is disposed, its culture-change handler is
 * removed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

/// <summary>Represents a simple about dialog.</summary>
public sealed class AboutDialog : Form {
	IContainer components;
	TableLayoutPanel tableLayoutPanelMain;
	TableLayoutPanel tableLayoutPanelHeader;
	PictureBox pictureBoxLogo;
	Panel panelInfo;
	Label labelTitle;
	Label labelVersion;
	Label labelSystem;
	Label labelFramework;
	LinkLabel linkLabel;
	Label labelComponents;
	ListBox listBoxComponents;
	Panel panelButtons;
	Button buttonOK;

	#region Constructors

	/// <summary>Initializes a new instance of the <see cref="AboutDialog"/> class.</summary>
	public AboutDialog() {
		// Must run first, because the following lines use controls that this call creates.
		InitializeComponent();

		Font = SystemFonts.MessageBoxFont;
		pictureBoxLogo.Image = new Bitmap(Resources2.Bitmap24);
		// The title font takes its family from the form font, so it depends on the message box
		// font being assigned just above.
		labelTitle.Font = new Font(Font.FontFamily, 14, FontStyle.Bold);

		// Pairs with the removal in OnDisposed, so that culture changes stop reaching this form
		// after it is disposed.
		LocalizationHelper.AddCultureChangedHandler(this.OnCultureChanged);

		this.Disposed += this.OnDisposed;
		UpdateTexts();
	}
	/// <summary>Raises the <see cref="E:System.Windows.Forms.Form.HandleCreated" /> event.</summary>
	/// <param name="x">A <see cref="T:System.EventArgs" /> that contains the event data.</param>
	protected override void OnHandleCreated(EventArgs x) {
		base.OnHandleCreated(x);
		// Runs after the base call so the handle exists. All three link states share the hot-track
		// color, so the link looks the same before and after a visit.
		ThemeManager.ApplyControlTheme(this);
		linkLabel.LinkColor = ThemeManager.GetHotTrackColor();
		linkLabel.ActiveLinkColor = ThemeManager.GetHotTrackColor();
		linkLabel.VisitedLinkColor = ThemeManager.GetHotTrackColor();
	}
	#endregion

	#region Methods

	void OnCultureChanged(object a, EventArgs b) {
		// Skips touching the controls of a form that is already disposed.
		if (!IsDisposed) {
			UpdateTexts();
		}
	}

	void UpdateTexts() {
		Text = LocalizedStrings.AboutCaption();
		labelTitle.Text = LocalizedStrings.AboutTitle();

		// This is the version of the assembly containing this dialog. It is passed as the only
		// argument to the localized format string.
		var version = Assembly.GetExecutingAssembly().GetName().Version;
		labelVersion.Text = string.Format(LocalizedStrings.AboutVersionFormat(), version);
		labelSystem.Text = LocalizedStrings.AboutSystemText();
		labelFramework.Text = LocalizedStrings.AboutFrameworkText();
		linkLabel.Text = LocalizedStrings.AboutLink();
		labelComponents.Text = LocalizedStrings.AboutComponentsText();
		buttonOK.Text = LocalizedStrings.ButtonOk();
	}

	void OnLinkClicked(object a, LinkLabelLinkClickedEventArgs b) {
		// Opens the localized link text through the shell, so the visible text and the opened
		// target are the same string.
		Process.Start(new ProcessStartInfo(LocalizedStrings.AboutLink()) { UseShellExecute = true });
	}
	/// <summary>Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Control" /> and its child controls and optionally releases the managed resources.</summary>
	/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
	protected override void Dispose(bool disposing) {
		// The components field is never assigned, so the null check keeps Dispose from failing.
		if (disposing && components != null) {
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	void InitializeComponent() {
		tableLayoutPanelMain = new TableLayoutPanel();
		tableLayoutPanelHeader = new TableLayoutPanel();
		pictureBoxLogo = new PictureBox();
		panelInfo = new Panel();
		linkLabel = new LinkLabel();
		labelFramework = new Label();
		labelSystem = new Label();
		labelVersion = new Label();
		labelTitle = new Label();
		labelComponents = new Label();
		listBoxComponents = new ListBox();
		panelButtons = new Panel();
		buttonOK = new Button();
		tableLayoutPanelMain.SuspendLayout();
		tableLayoutPanelHeader.SuspendLayout();
		((ISupportInitialize)(pictureBoxLogo)).BeginInit();
		panelInfo.SuspendLayout();
		panelButtons.SuspendLayout();
		SuspendLayout();
		tableLayoutPanelMain.ColumnCount = 1;
		tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
		tableLayoutPanelMain.Controls.Add(tableLayoutPanelHeader, 0, 0);
		tableLayoutPanelMain.Controls.Add(labelComponents, 0, 1);
		tableLayoutPanelMain.Controls.Add(listBoxComponents, 0, 2);
		tableLayoutPanelMain.Controls.Add(panelButtons, 0, 3);
		tableLayoutPanelMain.Dock = DockStyle.Fill;
		tableLayoutPanelMain.Location = new Point(16, 16);
		tableLayoutPanelMain.Name = StringTable.Get(2071030830);
		tableLayoutPanelMain.RowCount = 4;
		tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
		tableLayoutPanelMain.RowStyles.Add(new RowStyle());
		tableLayoutPanelMain.Size = new Size(460, 408);
		tableLayoutPanelMain.TabIndex = 0;
		tableLayoutPanelHeader.ColumnCount = 2;
		tableLayoutPanelHeader.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 144F));
		tableLayoutPanelHeader.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
		tableLayoutPanelHeader.Controls.Add(pictureBoxLogo, 0, 0);
		tableLayoutPanelHeader.Controls.Add(panelInfo, 1, 0);
		tableLayoutPanelHeader.Dock = DockStyle.Fill;
		tableLayoutPanelHeader.Location = new Point(0, 0);
		tableLayoutPanelHeader.Margin = new Padding(0, 0, 0, 12);
		tableLayoutPanelHeader.Name = StringTable.Get(2071030879);
		tableLayoutPanelHeader.RowCount = 1;
		tableLayoutPanelHeader.RowStyles.Add(new RowStyle(SizeType.Absolute, 144F));
		tableLayoutPanelHeader.Size = new Size(460, 144);
		tableLayoutPanelHeader.TabIndex = 0;
		pictureBoxLogo.Location = new Point(0, 8);
		pictureBoxLogo.Margin = new Padding(0, 8, 16, 0);
		pictureBoxLogo.Name = StringTable.Get(2071030860);
		pictureBoxLogo.Size = new Size(128, 128);
		pictureBoxLogo.SizeMode = PictureBoxSizeMode.Zoom;
		pictureBoxLogo.TabIndex = 0;
		pictureBoxLogo.TabStop = false;
		panelInfo.Controls.Add(linkLabel);
		panelInfo.Controls.Add(labelFramework);
		panelInfo.Controls.Add(labelSystem);
		panelInfo.Controls.Add(labelVersion);
		panelInfo.Controls.Add(labelTitle);
		panelInfo.Dock = DockStyle.Fill;
		panelInfo.Location = new Point(144, 0);
		panelInfo.Margin = new Padding(0);
		panelInfo.Name = StringTable.Get(2071030910);
		panelInfo.Size = new Size(316, 144);
		panelInfo.TabIndex = 1;
		linkLabel.AutoSize = true;
		linkLabel.Location = new Point(0, 105);
		linkLabel.Name = StringTable.Get(2071030895);
		linkLabel.Size = new Size(125, 13);
		linkLabel.TabIndex = 4;
		linkLabel.TabStop = true;
		linkLabel.Text = StringTable.Get(2071031193);
		linkLabel.LinkClicked += this.OnLinkClicked;
		labelFramework.AutoSize = true;
		labelFramework.Location = new Point(0, 57);
		labelFramework.Name = StringTable.Get(2071031230);
		labelFramework.Size = new Size(138, 13);
		labelFramework.TabIndex = 3;
		labelFramework.Text = StringTable.Get(2071031209);
		labelSystem.AutoSize = true;
		labelSystem.Location = new Point(0, 87);
		labelSystem.Name = StringTable.Get(2071031243);
		labelSystem.Size = new Size(92, 13);
		labelSystem.TabIndex = 2;
		labelSystem.Text = StringTable.Get(2071031269);
		labelVersion.AutoSize = true;
		labelVersion.Location = new Point(0, 36);
		labelVersion.Name = StringTable.Get(2071031069);
		labelVersion.Size = new Size(78, 13);
		labelVersion.TabIndex = 1;
		labelVersion.Text = StringTable.Get(2071031048);
		labelTitle.AutoSize = true;
		labelTitle.Font = new Font(StringTable.Get(2071031078), 8.25F, FontStyle.Bold, GraphicsUnit.Point, 238);
		labelTitle.Location = new Point(0, 8);
		labelTitle.Name = StringTable.Get(2071031129);
		labelTitle.Size = new Size(109, 13);
		labelTitle.TabIndex = 0;
		labelTitle.Text = StringTable.Get(2071064498);
		labelComponents.AutoSize = true;
		labelComponents.Dock = DockStyle.Fill;
		labelComponents.Location = new Point(0, 156);
		labelComponents.Margin = new Padding(0, 0, 0, 6);
		labelComponents.Name = StringTable.Get(2071031156);
		labelComponents.Size = new Size(460, 13);
		labelComponents.TabIndex = 1;
		labelComponents.Text = StringTable.Get(2071031136);
		listBoxComponents.BorderStyle = BorderStyle.FixedSingle;
		listBoxComponents.Dock = DockStyle.Fill;
		listBoxComponents.IntegralHeight = false;
		listBoxComponents.Items.AddRange(new object[] {
			StringTable.Get(2071031429),
			StringTable.Get(2071031479),
			StringTable.Get(2071031508),
			StringTable.Get(2071031500),
			StringTable.Get(2071031529),
			StringTable.Get(2071031309)});
		listBoxComponents.Location = new Point(0, 175);
		listBoxComponents.Margin = new Padding(0, 0, 0, 12);
		listBoxComponents.Name = StringTable.Get(2071031340);
		listBoxComponents.SelectionMode = SelectionMode.None;
		listBoxComponents.Size = new Size(460, 177);
		listBoxComponents.TabIndex = 2;
		panelButtons.Controls.Add(buttonOK);
		panelButtons.Dock = DockStyle.Fill;
		panelButtons.Location = new Point(0, 364);
		panelButtons.Margin = new Padding(0);
		panelButtons.Name = StringTable.Get(2071031391);
		panelButtons.Size = new Size(460, 44);
		panelButtons.TabIndex = 3;
		buttonOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		buttonOK.DialogResult = DialogResult.OK;
		buttonOK.Location = new Point(364, 8);
		buttonOK.Name = StringTable.Get(2071031370);
		buttonOK.Size = new Size(96, 28);
		buttonOK.TabIndex = 0;
		buttonOK.Text = StringTable.Get(2071060728);
		AcceptButton = buttonOK;
		AutoScaleDimensions = new SizeF(6F, 13F);
		AutoScaleMode = AutoScaleMode.Font;
		CancelButton = buttonOK;
		ClientSize = new Size(492, 440);
		Controls.Add(tableLayoutPanelMain);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = StringTable.Get(2071031417);
		Padding = new Padding(16);
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
		Text = StringTable.Get(2071031403);
		tableLayoutPanelMain.ResumeLayout(false);
		tableLayoutPanelMain.PerformLayout();
		tableLayoutPanelHeader.ResumeLayout(false);
		((ISupportInitialize)(pictureBoxLogo)).EndInit();
		panelInfo.ResumeLayout(false);
		panelInfo.PerformLayout();
		panelButtons.ResumeLayout(false);
		ResumeLayout(false);
	}

	void OnDisposed(object a, EventArgs b) {
		LocalizationHelper.RemoveCultureChangedHandler(this.OnCultureChanged);
	}
	#endregion
}
