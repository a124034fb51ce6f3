// Replacement for Cyotek.Windows.Forms.ColorEditor (a third-party control library that no
// registry here serves), written from this program's callers (PixelEditorControl,
// ColorPickerDialog): fields for the red, green, blue and (with ShowAlphaChannel) alpha channels
// and the hexadecimal value, stacked (Orientation.Vertical) or side by side; Color sets them and
// ColorChanged reports each change. Only the members the program uses.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Cyotek.Windows.Forms
{
    public class ColorEditor : UserControl
    {
        private readonly FlowLayoutPanel layout = new FlowLayoutPanel();
        private readonly NumericUpDown red = CreateChannel();
        private readonly NumericUpDown green = CreateChannel();
        private readonly NumericUpDown blue = CreateChannel();
        private readonly NumericUpDown alpha = CreateChannel();
        private readonly Label alphaLabel = new Label();
        private readonly TextBox hex = new TextBox();
        private readonly Panel preview = new Panel();
        private Color color = Color.Black;
        private bool showAlphaChannel = true;
        private bool updating;

        public event EventHandler ColorChanged;

        public ColorEditor()
        {
            layout.Dock = DockStyle.Fill;
            layout.AutoScroll = true;
            preview.Size = new Size(60, 24);
            preview.BorderStyle = BorderStyle.FixedSingle;
            hex.Width = 70;
            hex.Leave += (sender, e) => ApplyHex();
            hex.KeyDown += (sender, e) => { if (e.KeyCode == Keys.Enter) { ApplyHex(); } };
            foreach (NumericUpDown channel in new[] { red, green, blue, alpha })
            {
                channel.ValueChanged += OnChannelChanged;
            }
            alphaLabel.Text = "A";
            layout.Controls.Add(preview);
            AddField("R", red);
            AddField("G", green);
            AddField("B", blue);
            layout.Controls.Add(alphaLabel);
            layout.Controls.Add(alpha);
            AddField("#", hex);
            Controls.Add(layout);
            Orientation = Orientation.Horizontal;
            ShowValues();
        }

        public Orientation Orientation
        {
            get { return layout.FlowDirection == FlowDirection.TopDown ? Orientation.Vertical : Orientation.Horizontal; }
            set
            {
                layout.FlowDirection = value == Orientation.Vertical ? FlowDirection.TopDown : FlowDirection.LeftToRight;
                layout.WrapContents = value != Orientation.Vertical;
            }
        }

        public bool ShowAlphaChannel
        {
            get { return showAlphaChannel; }
            set
            {
                showAlphaChannel = value;
                alphaLabel.Visible = value;
                alpha.Visible = value;
                ShowValues();
            }
        }

        public Color Color
        {
            get { return color; }
            set
            {
                Color newColor = showAlphaChannel ? value : Color.FromArgb(255, value);
                if (newColor.ToArgb() == color.ToArgb())
                {
                    return;
                }
                color = newColor;
                ShowValues();
                ColorChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private static NumericUpDown CreateChannel()
        {
            return new NumericUpDown { Minimum = 0, Maximum = 255, Width = 60 };
        }

        private void AddField(string caption, Control field)
        {
            layout.Controls.Add(new Label { Text = caption, AutoSize = true });
            layout.Controls.Add(field);
        }

        private void ShowValues()
        {
            updating = true;
            try
            {
                red.Value = color.R;
                green.Value = color.G;
                blue.Value = color.B;
                alpha.Value = color.A;
                hex.Text = showAlphaChannel ? color.ToArgb().ToString("X8", CultureInfo.InvariantCulture) : (color.ToArgb() & 0xFFFFFF).ToString("X6", CultureInfo.InvariantCulture);
                preview.BackColor = Color.FromArgb(255, color);
            }
            finally
            {
                updating = false;
            }
        }

        private void OnChannelChanged(object sender, EventArgs e)
        {
            if (!updating)
            {
                Color = Color.FromArgb(showAlphaChannel ? (int)alpha.Value : 255, (int)red.Value, (int)green.Value, (int)blue.Value);
            }
        }

        /// <summary>Six digits are RRGGBB with full alpha, eight are AARRGGBB; anything else is put back.</summary>
        private void ApplyHex()
        {
            string text = hex.Text.Trim().TrimStart('#');
            if ((text.Length == 6 || text.Length == 8) && int.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int value))
            {
                Color = Color.FromArgb(text.Length == 6 ? (int)(value | 0xFF000000) : value);
            }
            ShowValues();
        }
    }
}
