using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Toolbar docked at the bottom with the grip hidden; items overflow into a drop-down when the bar
/// is too narrow.
/// </summary>
public sealed class ToolStripBar : ToolStrip
{
    public ToolStripBar()
    {
        Dock = DockStyle.Bottom;
        GripStyle = ToolStripGripStyle.Hidden;
        RenderMode = ToolStripRenderMode.System;
        Padding = new Padding(4, 3, 4, 3);
        ImageScalingSize = new Size(16, 16);
        ShowItemToolTips = true;
        CanOverflow = true;
    }

    /// <summary>
    /// Adds a button to the toolbar.
    /// </summary>
    /// <param name="text">Button text</param>
    /// <param name="image">Button image or <c>null</c></param>
    /// <param name="click">Click event handler</param>
    /// <param name="tip">Tooltip text or <c>null</c></param>
    /// <returns>The button</returns>
    public ToolStripButton AddButton(string text, Image image, EventHandler click, string tip)
    {
        ToolStripButton btn = new ToolStripButton(text, image, click);
        // Image-less buttons show text only, so no empty image slot is reserved.
        btn.DisplayStyle = image == null ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.ImageAndText;
        // Without a tip, the button text is reused with one marker sequence removed, so a
        // menu-style mnemonic marker does not show in the tooltip.
        btn.ToolTipText = tip ?? text.Replace(StringTable.epw(2071037144), string.Empty);
        btn.Margin = new Padding(0, 0, 2, 0);
        Items.Add(btn);
        return btn;
    }

    /// <summary>
    /// Unlike AddButton, a null click handler is allowed here and is simply not attached.
    /// </summary>
    public ToolStripSplitButton AddSplitButton(string text, Image image, EventHandler click, string tip)
    {
        ToolStripSplitButton btn = new ToolStripSplitButton(text, image);
        if (click != null)
        {
            btn.ButtonClick += click;
        }
        btn.DisplayStyle = image == null ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.ImageAndText;
        btn.ToolTipText = tip ?? text.Replace(StringTable.epw(2071037144), string.Empty);
        Items.Add(btn);
        return btn;
    }

    /// <summary>
    /// Adds a check button to the toolbar.
    /// </summary>
    /// <param name="text">Button text</param>
    /// <param name="image">Button image or <c>null</c></param>
    /// <param name="click">Click event handler</param>
    /// <param name="tip">Tooltip text or <c>null</c></param>
    /// <returns>The button</returns>
    public ToolStripButton AddCheckButton(string text, Image image, EventHandler click, string tip)
    {
        // The handler goes on CheckedChanged, not Click, so it runs after the checked state has
        // flipped, and also when the state is set in code.
        ToolStripButton btn = AddButton(text, image, null, tip);
        btn.CheckOnClick = true;
        btn.CheckedChanged += click;
        return btn;
    }

    /// <summary>
    /// Adds a combobox to the toolbar.
    /// </summary>
    /// <param name="tip">Tooltip or <c>null</c></param>
    /// <param name="width">Combobox width</param>
    /// <returns>The combobox</returns>
    public ToolStripComboBox AddComboBox(string tip, int width, object[] items)
    {
        ToolStripComboBox cb = new ToolStripComboBox();
        cb.DropDownStyle = ComboBoxStyle.DropDownList;
        cb.ToolTipText = tip;
        cb.AutoSize = false;
        cb.Width = width;
        cb.Items.AddRange(items);
        if (items.Length > 0)
        {
            cb.SelectedIndex = 0;
        }
        Items.Add(cb);
        return cb;
    }

    public ToolStripTextBox AddTextBox(string tip, int width)
    {
        ToolStripTextBox tb = new ToolStripTextBox
        {
            AutoSize = false,
            Width = width,
            ToolTipText = tip,
        };
        Items.Add(tb);
        return tb;
    }

    public ToolStripLabel AddLabel(string text)
    {
        ToolStripLabel l = new ToolStripLabel(text);
        Items.Add(l);
        return l;
    }

    /// <summary>
    /// Right-aligned label in the disabled text colour, meant for status text set later.
    /// </summary>
    public ToolStripLabel AddRightAlignedLabel()
    {
        ToolStripLabel l = new ToolStripLabel();
        l.Alignment = ToolStripItemAlignment.Right;
        l.ForeColor = ThemeManager.GetDisabledTextColor();
        Items.Add(l);
        return l;
    }

    public void AddSeparator()
    {
        Items.Add(new ToolStripSeparator());
    }
}
