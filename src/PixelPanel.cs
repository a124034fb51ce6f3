using System.Drawing;
using System.Windows.Forms;

public sealed class PixelPanel:UserControl
{
    private System.ComponentModel.IContainer components;internal Label fgs;internal Label fgt;internal ComboBox fgu;internal CheckBox fgv;internal Label fgw;internal Button fgx;internal Button fgy;internal Button fgz;

    public PixelPanel(){InitializeComponent();}

    protected override void Dispose(bool disposing)
    {
        if(disposing&&components!=null){components.Dispose();}
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        fgs=new Label();fgt=new Label();fgu=new ComboBox();fgv=new CheckBox();fgw=new Label();fgx=new Button();fgy=new Button();fgz=new Button();
        SuspendLayout();
        fgs.AutoSize=true;fgs.Font=new Font(StringTable.Get(2071024761),12F);fgs.ForeColor=Color.FromArgb(0,51,153);fgs.Location=new Point(8,8);fgs.Size=new Size(149,21);fgs.TabIndex=0;
        fgt.AutoSize=true;fgt.Location=new Point(8,48);fgt.Size=new Size(80,13);fgt.TabIndex=1;
        fgu.DropDownStyle=ComboBoxStyle.DropDownList;fgu.Location=new Point(168,44);fgu.Size=new Size(140,21);fgu.TabIndex=2;
        fgv.AutoSize=true;fgv.Location=new Point(8,80);fgv.Size=new Size(101,17);fgv.TabIndex=3;
        fgw.AutoSize=true;fgw.Location=new Point(8,118);fgw.Size=new Size(80,13);fgw.TabIndex=4;
        fgx.Location=new Point(168,110);fgx.Size=new Size(48,28);fgx.TabIndex=5;
        fgy.Location=new Point(222,110);fgy.Size=new Size(48,28);fgy.TabIndex=6;
        fgz.AutoSize=true;fgz.Location=new Point(276,112);fgz.Size=new Size(75,23);fgz.TabIndex=7;
        AutoScaleDimensions=new SizeF(6F,13F);AutoScaleMode=AutoScaleMode.Font;AutoScroll=true;
        Controls.Add(fgz);Controls.Add(fgy);Controls.Add(fgx);Controls.Add(fgw);Controls.Add(fgv);Controls.Add(fgu);Controls.Add(fgt);Controls.Add(fgs);
        Size=new Size(520,460);
        ResumeLayout(false);PerformLayout();
    }
}
