// Replacement for Cyotek.Windows.Forms.ColorPickerDialog (a third-party control library that no
// registry here serves), written from this program's callers (PixelEditorControl, ColorGrid): a
// dialog with a ColorGrid of the Paint palette and a ColorEditor; Color is the colour it starts
// with and, after OK, the chosen one. Only the members the program uses.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cyotek.Windows.Forms
{
    public class ColorPickerDialog : Form
    {
        private readonly ColorGrid grid = new ColorGrid();
        private readonly ColorEditor editor = new ColorEditor();

        public ColorPickerDialog()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 260);

            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(250, 225), Size = new Size(75, 25) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(335, 225), Size = new Size(75, 25) };
            grid.Palette = ColorPalette.Paint;
            grid.EditMode = ColorEditingMode.None;
            grid.Columns = 14;
            grid.Bounds = new Rectangle(8, 8, 404, 60);
            grid.MouseDown += (sender, e) =>
            {
                if (grid.HotIndex >= 0)
                {
                    editor.Color = Color.FromArgb(editor.ShowAlphaChannel ? editor.Color.A : 255, grid.Colors[grid.HotIndex]);
                }
            };
            editor.Bounds = new Rectangle(8, 76, 404, 140);
            Controls.Add(grid);
            Controls.Add(editor);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public bool ShowAlphaChannel
        {
            get { return editor.ShowAlphaChannel; }
            set { editor.ShowAlphaChannel = value; }
        }

        public Color Color
        {
            get { return editor.Color; }
            set { editor.Color = value; }
        }
    }
}
