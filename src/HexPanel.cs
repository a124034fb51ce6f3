using System.Drawing;
using System.Windows.Forms;

public sealed class HexPanel:UserControl
{
    private System.ComponentModel.IContainer components;internal Label gpa;internal Label gpb;internal ComboBox gpc;internal Label gpd;internal ComboBox gpe;internal CheckBox gpf;

    public HexPanel(){InitializeComponent();}

    protected override void Dispose(bool disposing)
    {
        if(disposing&&components!=null){components.Dispose();}
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        gpa=new Label();gpb=new Label();gpc=new ComboBox();gpd=new Label();gpe=new ComboBox();gpf=new CheckBox();
        SuspendLayout();
        gpa.AutoSize=true;gpa.Font=new Font(StringTable.Get(2071024761),12F);gpa.ForeColor=Color.FromArgb(0,51,153);gpa.Location=new Point(8,8);gpa.Size=new Size(149,21);gpa.TabIndex=0;
        gpb.AutoSize=true;gpb.Location=new Point(8,48);gpb.Size=new Size(80,13);gpb.TabIndex=1;
        gpc.DropDownStyle=ComboBoxStyle.DropDownList;gpc.Location=new Point(168,44);gpc.Size=new Size(140,21);gpc.TabIndex=2;
        gpd.AutoSize=true;gpd.Location=new Point(8,76);gpd.Size=new Size(80,13);gpd.TabIndex=3;
        gpe.DropDownStyle=ComboBoxStyle.DropDownList;gpe.Location=new Point(168,72);gpe.Size=new Size(140,21);gpe.TabIndex=4;
        gpf.AutoSize=true;gpf.Location=new Point(8,108);gpf.Size=new Size(101,17);gpf.TabIndex=5;
        AutoScaleDimensions=new SizeF(6F,13F);AutoScaleMode=AutoScaleMode.Font;AutoScroll=true;
        Controls.Add(gpf);Controls.Add(gpe);Controls.Add(gpd);Controls.Add(gpc);Controls.Add(gpb);Controls.Add(gpa);
        Size=new Size(520,460);
        ResumeLayout(false);PerformLayout();
    }
}
