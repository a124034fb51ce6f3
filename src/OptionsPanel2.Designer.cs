using System.Drawing;
using System.Windows.Forms;

public sealed class OptionsPanel2:UserControl
{
    private System.ComponentModel.IContainer components;internal Label titleLabel;internal CheckBox enableCheckBox;internal Label modeLabel;internal ComboBox modeComboBox;internal Label sourceLabel;internal ComboBox sourceComboBox;internal Label formatLabel;internal ComboBox formatComboBox;internal Label qualityLabel;internal ComboBox qualityComboBox;internal Label sizeLabel;internal ComboBox sizeComboBox;internal Label noteLabel;internal Label targetLabel;internal ComboBox targetComboBox;internal Label optionLabel;internal ComboBox optionComboBox;internal Label limitLabel;internal ComboBox limitComboBox;internal Label hintLabel;internal Label outputLabel;internal ComboBox outputComboBox;

    public OptionsPanel2(){InitializeComponent();}

    protected override void Dispose(bool disposing)
    {
        if(disposing&&components!=null){components.Dispose();}
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        titleLabel=new Label();enableCheckBox=new CheckBox();modeLabel=new Label();modeComboBox=new ComboBox();sourceLabel=new Label();sourceComboBox=new ComboBox();formatLabel=new Label();formatComboBox=new ComboBox();qualityLabel=new Label();qualityComboBox=new ComboBox();sizeLabel=new Label();sizeComboBox=new ComboBox();noteLabel=new Label();targetLabel=new Label();targetComboBox=new ComboBox();optionLabel=new Label();optionComboBox=new ComboBox();limitLabel=new Label();limitComboBox=new ComboBox();hintLabel=new Label();outputLabel=new Label();outputComboBox=new ComboBox();
        SuspendLayout();
        titleLabel.AutoSize=true;titleLabel.Font=new Font(StringTable.Get(2071024761),12F);titleLabel.ForeColor=Color.FromArgb(0,51,153);titleLabel.Location=new Point(8,8);titleLabel.Name=StringTable.Get(2071031766);titleLabel.Size=new Size(149,21);titleLabel.TabIndex=0;titleLabel.Text=StringTable.Get(2071032346);
        enableCheckBox.AutoSize=true;enableCheckBox.Location=new Point(8,44);enableCheckBox.Name=StringTable.Get(2071032380);enableCheckBox.Size=new Size(101,17);enableCheckBox.TabIndex=1;enableCheckBox.Text=StringTable.Get(2071032362);
        modeLabel.AutoSize=true;modeLabel.Location=new Point(8,74);modeLabel.Name=StringTable.Get(2071032384);modeLabel.Size=new Size(49,13);modeLabel.TabIndex=2;modeLabel.Text=StringTable.Get(2071032445);
        modeComboBox.DropDownStyle=ComboBoxStyle.DropDownList;modeComboBox.Location=new Point(168,70);modeComboBox.Name=StringTable.Get(2071032430);modeComboBox.Size=new Size(140,21);modeComboBox.TabIndex=3;
        sourceLabel.AutoSize=true;sourceLabel.Location=new Point(8,102);sourceLabel.Name=StringTable.Get(2071032731);sourceLabel.Size=new Size(58,13);sourceLabel.TabIndex=4;sourceLabel.Text=StringTable.Get(2071032754);
        sourceComboBox.DropDownStyle=ComboBoxStyle.DropDownList;sourceComboBox.Location=new Point(168,98);sourceComboBox.Name=StringTable.Get(2071032749);sourceComboBox.Size=new Size(140,21);sourceComboBox.TabIndex=5;
        formatLabel.AutoSize=true;formatLabel.Location=new Point(8,130);formatLabel.Name=StringTable.Get(2071032772);formatLabel.Size=new Size(60,13);formatLabel.TabIndex=6;formatLabel.Text=StringTable.Get(2071032819);
        formatComboBox.DropDownStyle=ComboBoxStyle.DropDownList;formatComboBox.Location=new Point(168,126);formatComboBox.Name=StringTable.Get(2071032814);formatComboBox.Size=new Size(140,21);formatComboBox.TabIndex=7;
        qualityLabel.AutoSize=true;qualityLabel.Location=new Point(8,158);qualityLabel.Name=StringTable.Get(2071032581);qualityLabel.Size=new Size(58,13);qualityLabel.TabIndex=8;qualityLabel.Text=StringTable.Get(2071032636);
        qualityComboBox.DropDownStyle=ComboBoxStyle.DropDownList;qualityComboBox.Location=new Point(168,154);qualityComboBox.Name=StringTable.Get(2071032623);qualityComboBox.Size=new Size(140,21);qualityComboBox.TabIndex=9;
        sizeLabel.AutoSize=true;sizeLabel.Location=new Point(8,186);sizeLabel.Name=StringTable.Get(2071032646);sizeLabel.Size=new Size(54,13);sizeLabel.TabIndex=10;sizeLabel.Text=StringTable.Get(2071032700);
        sizeComboBox.DropDownStyle=ComboBoxStyle.DropDownList;sizeComboBox.Location=new Point(168,182);sizeComboBox.Name=StringTable.Get(2071032686);sizeComboBox.Size=new Size(140,21);sizeComboBox.TabIndex=11;
        noteLabel.ForeColor=SystemColors.GrayText;noteLabel.Location=new Point(8,210);noteLabel.Name=StringTable.Get(2071035012);noteLabel.Size=new Size(480,32);noteLabel.TabIndex=12;noteLabel.Text=StringTable.Get(2071035059);
        targetLabel.AutoSize=true;targetLabel.Location=new Point(8,254);targetLabel.Name=StringTable.Get(2071035054);targetLabel.Size=new Size(79,13);targetLabel.TabIndex=13;targetLabel.Text=StringTable.Get(2071035079);
        targetComboBox.DropDownStyle=ComboBoxStyle.DropDownList;targetComboBox.Location=new Point(168,250);targetComboBox.Name=StringTable.Get(2071035132);targetComboBox.Size=new Size(140,21);targetComboBox.TabIndex=14;
        optionLabel.AutoSize=true;optionLabel.Location=new Point(8,282);optionLabel.Name=StringTable.Get(2071034901);optionLabel.Size=new Size(68,13);optionLabel.TabIndex=15;optionLabel.Text=StringTable.Get(2071034892);
        optionComboBox.DropDownStyle=ComboBoxStyle.DropDownList;optionComboBox.Location=new Point(168,278);optionComboBox.Name=StringTable.Get(2071034943);optionComboBox.Size=new Size(140,21);optionComboBox.TabIndex=16;
        limitLabel.AutoSize=true;limitLabel.Location=new Point(8,310);limitLabel.Name=StringTable.Get(2071034966);limitLabel.Size=new Size(77,13);limitLabel.TabIndex=17;limitLabel.Text=StringTable.Get(2071034959);
        limitComboBox.DropDownStyle=ComboBoxStyle.DropDownList;limitComboBox.Location=new Point(168,306);limitComboBox.Name=StringTable.Get(2071034980);limitComboBox.Size=new Size(140,21);limitComboBox.TabIndex=18;
        hintLabel.ForeColor=SystemColors.GrayText;hintLabel.Location=new Point(8,334);hintLabel.Name=StringTable.Get(2071035293);hintLabel.Size=new Size(480,32);hintLabel.TabIndex=19;hintLabel.Text=StringTable.Get(2071035316);
        outputLabel.AutoSize=true;outputLabel.Location=new Point(8,382);outputLabel.Name=StringTable.Get(2071035303);outputLabel.Size=new Size(69,13);outputLabel.TabIndex=20;outputLabel.Text=StringTable.Get(2071035345);
        outputComboBox.DropDownStyle=ComboBoxStyle.DropDownList;outputComboBox.Location=new Point(168,378);outputComboBox.Name=StringTable.Get(2071035341);outputComboBox.Size=new Size(140,21);outputComboBox.TabIndex=21;
        AutoScaleDimensions=new SizeF(6F,13F);AutoScaleMode=AutoScaleMode.Font;AutoScroll=true;
        Controls.Add(outputComboBox);Controls.Add(outputLabel);Controls.Add(hintLabel);Controls.Add(limitComboBox);Controls.Add(limitLabel);Controls.Add(optionComboBox);Controls.Add(optionLabel);Controls.Add(targetComboBox);Controls.Add(targetLabel);Controls.Add(noteLabel);Controls.Add(sizeComboBox);Controls.Add(sizeLabel);Controls.Add(qualityComboBox);Controls.Add(qualityLabel);Controls.Add(formatComboBox);Controls.Add(formatLabel);Controls.Add(sourceComboBox);Controls.Add(sourceLabel);Controls.Add(modeComboBox);Controls.Add(modeLabel);Controls.Add(enableCheckBox);Controls.Add(titleLabel);
        Name=StringTable.Get(2071035391);Size=new Size(520,460);
        ResumeLayout(false);PerformLayout();
    }
}
