/*
 * Lays out a scrollable panel with a zoom drop-down, a grid check box and two colour buttons
 * beside a reset button, setting only position, size, font, colour and tab order, with no text or
 * handlers.
 */
using System.Drawing;
using System.Windows.Forms;

public sealed class PixelPanel:UserControl
{
    private System.ComponentModel.IContainer components;internal Label titleLabel;internal Label zoomLabel;internal ComboBox zoomComboBox;internal CheckBox showGridCheckBox;internal Label colorsLabel;internal Button firstColorButton;internal Button secondColorButton;internal Button resetColorsButton;

    public PixelPanel(){InitializeComponent();}

    protected override void Dispose(bool disposing)
    {
        if(disposing&&components!=null){components.Dispose();}
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        titleLabel=new Label();zoomLabel=new Label();zoomComboBox=new ComboBox();showGridCheckBox=new CheckBox();colorsLabel=new Label();firstColorButton=new Button();secondColorButton=new Button();resetColorsButton=new Button();
        SuspendLayout();
        titleLabel.AutoSize=true;titleLabel.Font=new Font(StringTable.Get(2071024761),12F);titleLabel.ForeColor=Color.FromArgb(0,51,153);titleLabel.Location=new Point(8,8);titleLabel.Size=new Size(149,21);titleLabel.TabIndex=0;
        zoomLabel.AutoSize=true;zoomLabel.Location=new Point(8,48);zoomLabel.Size=new Size(80,13);zoomLabel.TabIndex=1;
        zoomComboBox.DropDownStyle=ComboBoxStyle.DropDownList;zoomComboBox.Location=new Point(168,44);zoomComboBox.Size=new Size(140,21);zoomComboBox.TabIndex=2;
        showGridCheckBox.AutoSize=true;showGridCheckBox.Location=new Point(8,80);showGridCheckBox.Size=new Size(101,17);showGridCheckBox.TabIndex=3;
        colorsLabel.AutoSize=true;colorsLabel.Location=new Point(8,118);colorsLabel.Size=new Size(80,13);colorsLabel.TabIndex=4;
        firstColorButton.Location=new Point(168,110);firstColorButton.Size=new Size(48,28);firstColorButton.TabIndex=5;
        secondColorButton.Location=new Point(222,110);secondColorButton.Size=new Size(48,28);secondColorButton.TabIndex=6;
        resetColorsButton.AutoSize=true;resetColorsButton.Location=new Point(276,112);resetColorsButton.Size=new Size(75,23);resetColorsButton.TabIndex=7;
        AutoScaleDimensions=new SizeF(6F,13F);AutoScaleMode=AutoScaleMode.Font;AutoScroll=true;
        Controls.Add(resetColorsButton);Controls.Add(secondColorButton);Controls.Add(firstColorButton);Controls.Add(colorsLabel);Controls.Add(showGridCheckBox);Controls.Add(zoomComboBox);Controls.Add(zoomLabel);Controls.Add(titleLabel);
        Size=new Size(520,460);
        ResumeLayout(false);PerformLayout();
    }
}
