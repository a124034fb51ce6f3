/*
 * Builds a fixed layout of a title label, a three-column details list and a footer label, anchored
 * so the list stretches on resize.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public sealed class ResultListControl : UserControl
{
	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	public ResultListControl()
	{
		this.InitializeComponent();
	}

	private void InitializeComponent()
	{
        this.titleLabel = new Label();
        this.resultList = new ResultListView();
        this.firstColumn = new ColumnHeader();
        this.secondColumn = new ColumnHeader();
        this.thirdColumn = new ColumnHeader();
        this.footerLabel = new Label();
        base.SuspendLayout();
        this.titleLabel.AutoSize = true;
        Font font = new Font(StringTable.epw(2071024761), 12f);
        this.titleLabel.Font = font;
        this.titleLabel.ForeColor = Color.FromArgb(0, 51, 153);
        this.titleLabel.Location = new Point(8, 8);
        this.titleLabel.Name = StringTable.epw(2071031766);
        this.titleLabel.Size = new Size(112, 21);
        this.titleLabel.TabIndex = 0;
        this.titleLabel.Text = StringTable.epw(2071031744);
        this.resultList.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
        this.resultList.Columns.AddRange(new ColumnHeader[]
        {
                this.firstColumn,
                this.secondColumn,
                this.thirdColumn
        });
        this.resultList.FullRowSelect = true;
        this.resultList.GridLines = true;
        this.resultList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
        this.resultList.HideSelection = false;
        this.resultList.Location = new Point(8, 40);
        this.resultList.MultiSelect = false;
        this.resultList.Name = StringTable.epw(2071031806);
        this.resultList.Size = new Size(500, 292);
        this.resultList.TabIndex = 1;
        this.resultList.UseCompatibleStateImageBehavior = false;
        this.resultList.View = View.Details;
        this.firstColumn.Text = StringTable.epw(2071031784);
        this.firstColumn.Width = 180;
        this.secondColumn.Text = StringTable.epw(2071031556);
        this.secondColumn.Width = 150;
        this.thirdColumn.Text = StringTable.epw(2071031600);
        this.thirdColumn.Width = 130;
        this.footerLabel.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
        this.footerLabel.ForeColor = SystemColors.GrayText;
        this.footerLabel.Location = new Point(8, 340);
        this.footerLabel.Name = StringTable.epw(2071031589);
        this.footerLabel.Size = new Size(500, 32);
        this.footerLabel.TabIndex = 2;
        this.footerLabel.Text = StringTable.epw(2071031637);
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.Controls.Add(this.footerLabel);
        base.Controls.Add(this.resultList);
        base.Controls.Add(this.titleLabel);
        base.Name = StringTable.epw(2071031659);
        base.Size = new Size(520, 380);
        base.ResumeLayout(false);
        base.PerformLayout();
    }

	private IContainer components;

	internal Label titleLabel;

	internal ResultListView resultList;

	internal ColumnHeader firstColumn;

	internal ColumnHeader secondColumn;

	internal ColumnHeader thirdColumn;

	internal Label footerLabel;
}
