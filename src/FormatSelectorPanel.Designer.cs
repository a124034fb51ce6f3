using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public sealed class FormatSelectorPanel : UserControl
{
    private IContainer components;
    internal Label titleLabel;
    internal Label formatLabel;
    internal ComboBox formatComboBox;
    internal Label hintLabel;

    public FormatSelectorPanel()
    {
        InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components is object)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        titleLabel = new Label();
        formatLabel = new Label();
        formatComboBox = new ComboBox();
        hintLabel = new Label();
        SuspendLayout();
        //
        // titleLabel
        //
        titleLabel.AutoSize = true;
        titleLabel.Font = new Font(StringTable.Get(2071024761), 12F);
        titleLabel.ForeColor = Color.FromArgb(0, 51, 153);
        titleLabel.Location = new Point(8, 8);
        titleLabel.Name = StringTable.Get(2071031766);
        titleLabel.Size = new Size(99, 21);
        titleLabel.TabIndex = 0;
        titleLabel.Text = StringTable.Get(2071032469);
        //
        // formatLabel
        //
        formatLabel.AutoSize = true;
        formatLabel.Location = new Point(8, 50);
        formatLabel.Name = StringTable.Get(2071032455);
        formatLabel.Size = new Size(50, 13);
        formatLabel.TabIndex = 1;
        formatLabel.Text = StringTable.Get(2071032498);
        //
        // formatComboBox
        //
        formatComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        formatComboBox.Location = new Point(168, 46);
        formatComboBox.Name = StringTable.Get(2071032480);
        formatComboBox.Size = new Size(140, 21);
        formatComboBox.TabIndex = 2;
        //
        // hintLabel
        //
        hintLabel.ForeColor = SystemColors.GrayText;
        hintLabel.Location = new Point(8, 76);
        hintLabel.Name = StringTable.Get(2071032531);
        hintLabel.Size = new Size(480, 32);
        hintLabel.TabIndex = 3;
        hintLabel.Text = StringTable.Get(2071032522);
        //
        // FormatSelectorPanel
        //
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        AutoScroll = true;
        Controls.Add(hintLabel);
        Controls.Add(formatComboBox);
        Controls.Add(formatLabel);
        Controls.Add(titleLabel);
        Name = StringTable.Get(2071032549);
        Size = new Size(520, 400);
        ResumeLayout(false);
        PerformLayout();
    }
}
