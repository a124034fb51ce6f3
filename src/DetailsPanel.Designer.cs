public sealed partial class DetailsPanel
{
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    internal System.Windows.Forms.Label TitleLabel;
    internal System.Windows.Forms.Label HintLabel;
    internal System.Windows.Forms.Label FirstValueLabel;
    internal System.Windows.Forms.Button FirstBrowseButton;
    internal System.Windows.Forms.Label SecondCaptionLabel;
    internal System.Windows.Forms.Label SecondValueLabel;
    internal System.Windows.Forms.Button SecondBrowseButton;
    internal System.Windows.Forms.Label ThirdCaptionLabel;
    internal System.Windows.Forms.Label ThirdValueLabel;
    internal System.Windows.Forms.Button ThirdBrowseButton;
    internal System.Windows.Forms.Label NoteLabel;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
            components.Dispose();

        base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
            TitleLabel = new System.Windows.Forms.Label();
            HintLabel = new System.Windows.Forms.Label();
            FirstValueLabel = new System.Windows.Forms.Label();
            FirstBrowseButton = new System.Windows.Forms.Button();
            SecondCaptionLabel = new System.Windows.Forms.Label();
            SecondValueLabel = new System.Windows.Forms.Label();
            SecondBrowseButton = new System.Windows.Forms.Button();
            ThirdCaptionLabel = new System.Windows.Forms.Label();
            ThirdValueLabel = new System.Windows.Forms.Label();
            ThirdBrowseButton = new System.Windows.Forms.Button();
            NoteLabel = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // TitleLabel
            // 
            TitleLabel.AutoSize = true;
            TitleLabel.Font = new System.Drawing.Font("Segoe UI", 12F);
            TitleLabel.ForeColor = System.Drawing.Color.FromArgb(0, 51, 153);
            TitleLabel.Location = new System.Drawing.Point(8, 8);
            TitleLabel.Name = "label1";
            TitleLabel.Size = new System.Drawing.Size(48, 21);
            TitleLabel.TabIndex = 0;
            TitleLabel.Text = "Original Text";
            // 
            // HintLabel
            // 
            HintLabel.AutoSize = true;
            HintLabel.Location = new System.Drawing.Point(8, 58);
            HintLabel.Name = "label2";
            HintLabel.Size = new System.Drawing.Size(39, 13);
            HintLabel.TabIndex = 1;
            HintLabel.Text = "Text:";
            // 
            // FirstValueLabel
            // 
            FirstValueLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            FirstValueLabel.BackColor = System.Drawing.SystemColors.Window;
            FirstValueLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            FirstValueLabel.Location = new System.Drawing.Point(135, 44);
            FirstValueLabel.Name = "originalPreviewTextBox";
            FirstValueLabel.Size = new System.Drawing.Size(265, 40);
            FirstValueLabel.TabIndex = 2;
            FirstValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // FirstBrowseButton
            // 
            FirstBrowseButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            FirstBrowseButton.AutoSize = true;
            FirstBrowseButton.Location = new System.Drawing.Point(412, 44);
            FirstBrowseButton.Name = "copyOriginalTextButton";
            FirstBrowseButton.Size = new System.Drawing.Size(96, 40);
            FirstBrowseButton.TabIndex = 3;
            FirstBrowseButton.Text = "Copy";
            // 
            // SecondCaptionLabel
            // 
            SecondCaptionLabel.AutoSize = true;
            SecondCaptionLabel.Location = new System.Drawing.Point(8, 128);
            SecondCaptionLabel.Name = "label3";
            SecondCaptionLabel.Size = new System.Drawing.Size(29, 13);
            SecondCaptionLabel.TabIndex = 4;
            SecondCaptionLabel.Text = "Text:";
            // 
            // SecondValueLabel
            // 
            SecondValueLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            SecondValueLabel.BackColor = System.Drawing.SystemColors.Window;
            SecondValueLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            SecondValueLabel.Location = new System.Drawing.Point(135, 114);
            SecondValueLabel.Name = "newPreviewTextBox";
            SecondValueLabel.Size = new System.Drawing.Size(265, 40);
            SecondValueLabel.TabIndex = 5;
            SecondValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // SecondBrowseButton
            // 
            SecondBrowseButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            SecondBrowseButton.AutoSize = true;
            SecondBrowseButton.Location = new System.Drawing.Point(412, 114);
            SecondBrowseButton.Name = "copyNewTextButton";
            SecondBrowseButton.Size = new System.Drawing.Size(96, 40);
            SecondBrowseButton.TabIndex = 6;
            SecondBrowseButton.Text = "Copy";
            // 
            // ThirdCaptionLabel
            // 
            ThirdCaptionLabel.AutoSize = true;
            ThirdCaptionLabel.Location = new System.Drawing.Point(9, 198);
            ThirdCaptionLabel.Name = "label4";
            ThirdCaptionLabel.Size = new System.Drawing.Size(55, 13);
            ThirdCaptionLabel.TabIndex = 7;
            ThirdCaptionLabel.Text = "Map Text:";
            // 
            // ThirdValueLabel
            // 
            ThirdValueLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            ThirdValueLabel.BackColor = System.Drawing.SystemColors.Window;
            ThirdValueLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            ThirdValueLabel.Location = new System.Drawing.Point(135, 184);
            ThirdValueLabel.Name = "replacementMapPreviewTextBox";
            ThirdValueLabel.Size = new System.Drawing.Size(265, 40);
            ThirdValueLabel.TabIndex = 8;
            ThirdValueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ThirdBrowseButton
            // 
            ThirdBrowseButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            ThirdBrowseButton.AutoSize = true;
            ThirdBrowseButton.Location = new System.Drawing.Point(412, 184);
            ThirdBrowseButton.Name = "copyReplacementMapTextButton";
            ThirdBrowseButton.Size = new System.Drawing.Size(96, 40);
            ThirdBrowseButton.TabIndex = 9;
            ThirdBrowseButton.Text = "Copy";
            // 
            // NoteLabel
            // 
            NoteLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            NoteLabel.Location = new System.Drawing.Point(8, 236);
            NoteLabel.Name = "label5";
            NoteLabel.Size = new System.Drawing.Size(480, 32);
            NoteLabel.TabIndex = 10;
            NoteLabel.Text = "Credits to NorneRex for code used to make this feature possible!";
            // 
            // DetailsPanel
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            AutoScroll = true;
            Controls.Add(NoteLabel);
            Controls.Add(ThirdBrowseButton);
            Controls.Add(ThirdValueLabel);
            Controls.Add(ThirdCaptionLabel);
            Controls.Add(SecondBrowseButton);
            Controls.Add(SecondValueLabel);
            Controls.Add(SecondCaptionLabel);
            Controls.Add(FirstBrowseButton);
            Controls.Add(FirstValueLabel);
            Controls.Add(HintLabel);
            Controls.Add(TitleLabel);
            Name = "CopyVScriptForLuaControl";
            Size = new System.Drawing.Size(520, 400);
            ResumeLayout(false);
            PerformLayout();
        }
    #endregion
}
