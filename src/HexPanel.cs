using System.Drawing;
using System.Windows.Forms;

public sealed class HexPanel:UserControl
{
    private System.ComponentModel.IContainer components;internal Label titleLabel;internal Label bytesPerLineLabel;internal ComboBox bytesPerLineComboBox;internal Label groupSizeLabel;internal ComboBox groupSizeComboBox;internal CheckBox showChangesCheckBox;

    public HexPanel(){InitializeComponent();}

    protected override void Dispose(bool disposing)
    {
        if(disposing&&components!=null){components.Dispose();}
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        titleLabel=new Label();bytesPerLineLabel=new Label();bytesPerLineComboBox=new ComboBox();groupSizeLabel=new Label();groupSizeComboBox=new ComboBox();showChangesCheckBox=new CheckBox();
        SuspendLayout();
        titleLabel.AutoSize=true;titleLabel.Font=new Font(StringTable.Get(2071024761),12F);titleLabel.ForeColor=Color.FromArgb(0,51,153);titleLabel.Location=new Point(8,8);titleLabel.Size=new Size(149,21);titleLabel.TabIndex=0;
        bytesPerLineLabel.AutoSize=true;bytesPerLineLabel.Location=new Point(8,48);bytesPerLineLabel.Size=new Size(80,13);bytesPerLineLabel.TabIndex=1;
        bytesPerLineComboBox.DropDownStyle=ComboBoxStyle.DropDownList;bytesPerLineComboBox.Location=new Point(168,44);bytesPerLineComboBox.Size=new Size(140,21);bytesPerLineComboBox.TabIndex=2;
        groupSizeLabel.AutoSize=true;groupSizeLabel.Location=new Point(8,76);groupSizeLabel.Size=new Size(80,13);groupSizeLabel.TabIndex=3;
        groupSizeComboBox.DropDownStyle=ComboBoxStyle.DropDownList;groupSizeComboBox.Location=new Point(168,72);groupSizeComboBox.Size=new Size(140,21);groupSizeComboBox.TabIndex=4;
        showChangesCheckBox.AutoSize=true;showChangesCheckBox.Location=new Point(8,108);showChangesCheckBox.Size=new Size(101,17);showChangesCheckBox.TabIndex=5;
        AutoScaleDimensions=new SizeF(6F,13F);AutoScaleMode=AutoScaleMode.Font;AutoScroll=true;
        Controls.Add(showChangesCheckBox);Controls.Add(groupSizeComboBox);Controls.Add(groupSizeLabel);Controls.Add(bytesPerLineComboBox);Controls.Add(bytesPerLineLabel);Controls.Add(titleLabel);
        Size=new Size(520,460);
        ResumeLayout(false);PerformLayout();
    }
}
