/*
 * Lays out a scrollable settings panel: a title, labelled drop-downs, four check boxes with a
 * note, and a count spin box from 1 to 30 with a button. Only layout, fonts, colours and tab order
 * are set here, with no text or event handlers.
 */
using System.Drawing;
using System.Windows.Forms;

public sealed class OptionsPanel:UserControl
{
    private System.ComponentModel.IContainer components;internal Label TitleLabel;internal Label NameLabel;internal ComboBox ItemComboBox;internal Label DescriptionLabel;internal Label ModeLabel;internal ComboBox ModeComboBox;internal Label LevelLabel;internal ComboBox LevelComboBox;internal CheckBox FirstOptionCheckBox;internal CheckBox SecondOptionCheckBox;internal CheckBox ThirdOptionCheckBox;internal Label NoteLabel;internal CheckBox FourthOptionCheckBox;internal Label CountLabel;internal NumericUpDown CountUpDown;internal Button ActionButton;

    public OptionsPanel(){InitializeComponent();}

    protected override void Dispose(bool disposing)
    {
        if(disposing&&components!=null){components.Dispose();}
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        TitleLabel=new Label();NameLabel=new Label();ItemComboBox=new ComboBox();DescriptionLabel=new Label();ModeLabel=new Label();ModeComboBox=new ComboBox();LevelLabel=new Label();LevelComboBox=new ComboBox();FirstOptionCheckBox=new CheckBox();SecondOptionCheckBox=new CheckBox();ThirdOptionCheckBox=new CheckBox();NoteLabel=new Label();FourthOptionCheckBox=new CheckBox();CountLabel=new Label();CountUpDown=new NumericUpDown();ActionButton=new Button();
        ((System.ComponentModel.ISupportInitialize)CountUpDown).BeginInit();
        SuspendLayout();
        TitleLabel.AutoSize=true;TitleLabel.Font=new Font(StringTable.Get(2071024761),12F);TitleLabel.ForeColor=Color.FromArgb(0,51,153);TitleLabel.Location=new Point(8,8);TitleLabel.Size=new Size(149,21);TitleLabel.TabIndex=0;
        NameLabel.AutoSize=true;NameLabel.Location=new Point(8,48);NameLabel.Size=new Size(58,13);NameLabel.TabIndex=1;
        ItemComboBox.DrawMode=DrawMode.OwnerDrawFixed;ItemComboBox.DropDownStyle=ComboBoxStyle.DropDownList;ItemComboBox.Location=new Point(168,44);ItemComboBox.Size=new Size(240,21);ItemComboBox.TabIndex=2;
        DescriptionLabel.ForeColor=SystemColors.GrayText;DescriptionLabel.Location=new Point(8,76);DescriptionLabel.Size=new Size(480,32);DescriptionLabel.TabIndex=3;
        ModeLabel.AutoSize=true;ModeLabel.Location=new Point(8,116);ModeLabel.Size=new Size(40,13);ModeLabel.TabIndex=4;
        ModeComboBox.DropDownStyle=ComboBoxStyle.DropDownList;ModeComboBox.Location=new Point(168,112);ModeComboBox.Size=new Size(140,21);ModeComboBox.TabIndex=5;
        LevelLabel.AutoSize=true;LevelLabel.Location=new Point(8,144);LevelLabel.Size=new Size(80,13);LevelLabel.TabIndex=6;
        LevelComboBox.DropDownStyle=ComboBoxStyle.DropDownList;LevelComboBox.Location=new Point(168,140);LevelComboBox.Size=new Size(140,21);LevelComboBox.TabIndex=7;
        FirstOptionCheckBox.AutoSize=true;FirstOptionCheckBox.Location=new Point(8,176);FirstOptionCheckBox.Size=new Size(101,17);FirstOptionCheckBox.TabIndex=8;
        SecondOptionCheckBox.AutoSize=true;SecondOptionCheckBox.Location=new Point(8,200);SecondOptionCheckBox.Size=new Size(101,17);SecondOptionCheckBox.TabIndex=9;
        ThirdOptionCheckBox.AutoSize=true;ThirdOptionCheckBox.Location=new Point(8,224);ThirdOptionCheckBox.Size=new Size(101,17);ThirdOptionCheckBox.TabIndex=10;
        NoteLabel.ForeColor=SystemColors.GrayText;NoteLabel.Location=new Point(26,244);NoteLabel.Size=new Size(462,32);NoteLabel.TabIndex=11;
        FourthOptionCheckBox.AutoSize=true;FourthOptionCheckBox.Location=new Point(8,284);FourthOptionCheckBox.Size=new Size(101,17);FourthOptionCheckBox.TabIndex=12;
        CountLabel.AutoSize=true;CountLabel.Location=new Point(26,314);CountLabel.Size=new Size(80,13);CountLabel.TabIndex=13;
        CountUpDown.Location=new Point(168,310);CountUpDown.Minimum=1;CountUpDown.Maximum=30;CountUpDown.Size=new Size(60,20);CountUpDown.TabIndex=14;CountUpDown.Value=10;
        ActionButton.AutoSize=true;ActionButton.Location=new Point(26,340);ActionButton.Size=new Size(140,23);ActionButton.TabIndex=15;
        AutoScaleDimensions=new SizeF(6F,13F);AutoScaleMode=AutoScaleMode.Font;AutoScroll=true;
        Controls.Add(ActionButton);Controls.Add(CountUpDown);Controls.Add(CountLabel);Controls.Add(FourthOptionCheckBox);Controls.Add(NoteLabel);Controls.Add(ThirdOptionCheckBox);Controls.Add(SecondOptionCheckBox);Controls.Add(FirstOptionCheckBox);Controls.Add(LevelComboBox);Controls.Add(LevelLabel);Controls.Add(ModeComboBox);Controls.Add(ModeLabel);Controls.Add(DescriptionLabel);Controls.Add(ItemComboBox);Controls.Add(NameLabel);Controls.Add(TitleLabel);
        Size=new Size(520,460);
        ((System.ComponentModel.ISupportInitialize)CountUpDown).EndInit();
        ResumeLayout(false);PerformLayout();
    }
}
