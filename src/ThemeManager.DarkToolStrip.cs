/*
 * Supplies dark colors for tool strips, menus and status strips. DarkColorTable answers each
 * ProfessionalColorTable query from the ThemeManager palette, and DarkToolStripRenderer is built
 * on that table; it keeps the professional renderer's drawing but, while the dark flag is set,
 * replaces borders, item text, arrows and check marks. With the flag off each override defers to
 * the base renderer, so one renderer instance works in both states, while the color table itself
 * never checks the flag.
 */
using System.Drawing;
using System.Windows.Forms;

public static partial class ThemeManager
{
    /// <summary>
    /// Gradient properties return the same color for begin, middle and end, so every gradient
    /// renders as a flat fill.
    /// </summary>
    private sealed class DarkColorTable : ProfessionalColorTable
    {
        public override Color ToolStripGradientBegin
        {
            get
            {
                return ThemeManager.darkBackground;
            }
        }

        public override Color ToolStripGradientMiddle
        {
            get
            {
                return ThemeManager.darkBackground;
            }
        }

        public override Color ToolStripGradientEnd
        {
            get
            {
                return ThemeManager.darkBackground;
            }
        }

        public override Color MenuStripGradientBegin
        {
            get
            {
                return ThemeManager.darkBackground;
            }
        }

        public override Color MenuStripGradientEnd
        {
            get
            {
                return ThemeManager.darkBackground;
            }
        }

        /// <summary>
        /// Hover uses darkSelection; darkBorder holds the same RGB value, so the item border
        /// returned below blends into the highlight.
        /// </summary>
        public override Color MenuItemSelected
        {
            get
            {
                return ThemeManager.darkSelection;
            }
        }

        public override Color MenuItemSelectedGradientBegin
        {
            get
            {
                return ThemeManager.darkSelection;
            }
        }

        public override Color MenuItemSelectedGradientEnd
        {
            get
            {
                return ThemeManager.darkSelection;
            }
        }

        /// <summary>
        /// Pressed menu items use the raised color rather than the selection color.
        /// </summary>
        public override Color MenuItemPressedGradientBegin
        {
            get
            {
                return ThemeManager.darkRaised;
            }
        }

        public override Color MenuItemPressedGradientMiddle
        {
            get
            {
                return ThemeManager.darkRaised;
            }
        }

        public override Color MenuItemPressedGradientEnd
        {
            get
            {
                return ThemeManager.darkRaised;
            }
        }

        public override Color MenuItemBorder
        {
            get
            {
                return ThemeManager.darkSelection;
            }
        }

        public override Color MenuBorder
        {
            get
            {
                return ThemeManager.darkBorder;
            }
        }

        public override Color ToolStripDropDownBackground
        {
            get
            {
                return ThemeManager.darkBackground;
            }
        }

        public override Color ToolStripBorder
        {
            get
            {
                return ThemeManager.darkBorder;
            }
        }

        public override Color ImageMarginGradientBegin
        {
            get
            {
                return ThemeManager.darkBackground;
            }
        }

        public override Color ImageMarginGradientMiddle
        {
            get
            {
                return ThemeManager.darkBackground;
            }
        }

        public override Color ImageMarginGradientEnd
        {
            get
            {
                return ThemeManager.darkBackground;
            }
        }

        /// <summary>
        /// The separator's dark line uses the comment color and its light line the background, so
        /// only one line stands out.
        /// </summary>
        public override Color SeparatorDark
        {
            get
            {
                return ThemeManager.darkComment;
            }
        }

        public override Color SeparatorLight
        {
            get
            {
                return ThemeManager.darkBackground;
            }
        }

        /// <summary>
        /// Status strips use the panel color, darker than the background.
        /// </summary>
        public override Color StatusStripGradientBegin
        {
            get
            {
                return ThemeManager.darkPanel;
            }
        }

        public override Color StatusStripGradientEnd
        {
            get
            {
                return ThemeManager.darkPanel;
            }
        }

        public override Color ButtonSelectedHighlight
        {
            get
            {
                return ThemeManager.darkSelection;
            }
        }

        public override Color ButtonSelectedGradientBegin
        {
            get
            {
                return ThemeManager.darkSelection;
            }
        }

        public override Color ButtonSelectedGradientMiddle
        {
            get
            {
                return ThemeManager.darkSelection;
            }
        }

        public override Color ButtonSelectedGradientEnd
        {
            get
            {
                return ThemeManager.darkSelection;
            }
        }

        /// <summary>
        /// The selected-button border is the only accent-colored entry in the table.
        /// </summary>
        public override Color ButtonSelectedBorder
        {
            get
            {
                return ThemeManager.darkPurple;
            }
        }

        /// <summary>
        /// Pressed buttons use darkInput, which differs from darkRaised by one step in red and
        /// blue.
        /// </summary>
        public override Color ButtonPressedHighlight
        {
            get
            {
                return ThemeManager.darkInput;
            }
        }

        public override Color ButtonPressedGradientBegin
        {
            get
            {
                return ThemeManager.darkInput;
            }
        }

        public override Color ButtonPressedGradientMiddle
        {
            get
            {
                return ThemeManager.darkInput;
            }
        }

        public override Color ButtonPressedGradientEnd
        {
            get
            {
                return ThemeManager.darkInput;
            }
        }

        public override Color ButtonCheckedHighlight
        {
            get
            {
                return ThemeManager.darkSelection;
            }
        }

        public override Color ButtonCheckedGradientBegin
        {
            get
            {
                return ThemeManager.darkSelection;
            }
        }

        public override Color ButtonCheckedGradientMiddle
        {
            get
            {
                return ThemeManager.darkSelection;
            }
        }

        public override Color ButtonCheckedGradientEnd
        {
            get
            {
                return ThemeManager.darkSelection;
            }
        }

        public override Color CheckBackground
        {
            get
            {
                return ThemeManager.darkRaised;
            }
        }

        public override Color CheckSelectedBackground
        {
            get
            {
                return ThemeManager.darkSelection;
            }
        }

        public override Color CheckPressedBackground
        {
            get
            {
                return ThemeManager.darkInput;
            }
        }

        /// <summary>
        /// The overflow button fades from the background into the raised color.
        /// </summary>
        public override Color OverflowButtonGradientBegin
        {
            get
            {
                return ThemeManager.darkBackground;
            }
        }

        public override Color OverflowButtonGradientMiddle
        {
            get
            {
                return ThemeManager.darkRaised;
            }
        }

        public override Color OverflowButtonGradientEnd
        {
            get
            {
                return ThemeManager.darkRaised;
            }
        }

        public override Color GripDark
        {
            get
            {
                return ThemeManager.darkComment;
            }
        }

        public override Color GripLight
        {
            get
            {
                return ThemeManager.darkRaised;
            }
        }
    }

    /// <summary>
    /// One static instance serves every dark tool strip and ToolStripManager.Renderer; its base
    /// constructor receives the shared dark color table.
    /// </summary>
    private sealed class DarkToolStripRenderer : ToolStripProfessionalRenderer
    {
        public DarkToolStripRenderer()
            : base(ThemeManager.darkColorTable)
        {
            // Square corners instead of the professional renderer's rounded ones.
            RoundedEdges = false;
        }

        /// <summary>
        /// In dark mode the outline depends on the strip type: status strips get only a top line,
        /// menu strips only a bottom line, and other strips a full rectangle one pixel inside their
        /// size.
        /// </summary>
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            if (!ThemeManager.isDark)
            {
                base.OnRenderToolStripBorder(e);
                return;
            }
            Rectangle rect = new Rectangle(0, 0, e.ToolStrip.Width - 1, e.ToolStrip.Height - 1);
            using Pen pen = new Pen(ThemeManager.darkBorder);
            if (e.ToolStrip is StatusStrip)
            {
                e.Graphics.DrawLine(pen, 0, 0, e.ToolStrip.Width, 0);
            }
            else if (e.ToolStrip is MenuStrip)
            {
                e.Graphics.DrawLine(pen, 0, e.ToolStrip.Height - 1, e.ToolStrip.Width, e.ToolStrip.Height - 1);
            }
            else
            {
                e.Graphics.DrawRectangle(pen, rect);
            }
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            if (ThemeManager.isDark)
            {
                // Disabled items use darkComment; enabled ones keep their warning, error or
                // success meaning through GetItemTextColor.
                e.TextColor = (e.Item.Enabled ? DarkToolStripRenderer.GetItemTextColor(e.Item) : ThemeManager.darkComment);
            }
            base.OnRenderItemText(e);
        }

        protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
        {
            if (ThemeManager.isDark)
            {
                e.ArrowColor = (e.Item.Enabled ? DarkToolStripRenderer.GetItemTextColor(e.Item) : ThemeManager.darkComment);
            }
            base.OnRenderArrow(e);
        }

        /// <summary>
        /// Dark check mark: a 2 px polyline in the image rectangle shrunk by 3 px per side, from
        /// the middle of the left edge down to one third of the width at the bottom and up to the
        /// top-right corner.
        /// </summary>
        protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
        {
            if (!ThemeManager.isDark)
            {
                base.OnRenderItemCheck(e);
                return;
            }
            Rectangle imageRectangle = e.ImageRectangle;
            imageRectangle.Inflate(-3, -3);
            using Pen pen = new Pen(ThemeManager.darkText, 2f);
            e.Graphics.DrawLines(pen, new Point[3]
            {
                new Point(imageRectangle.Left, imageRectangle.Top + imageRectangle.Height / 2),
                new Point(imageRectangle.Left + imageRectangle.Width / 3, imageRectangle.Bottom),
                new Point(imageRectangle.Right, imageRectangle.Top)
            });
        }

        /// <summary>
        /// Maps an item's fore color to a dark palette color, matching either the light value
        /// (DarkGoldenrod, 160,0,0 or DarkGreen) or the dark value already applied, so items keep
        /// their meaning after any number of theme switches. Every other color, custom ones
        /// included, becomes darkText.
        /// </summary>
        private static Color GetItemTextColor(ToolStripItem item)
        {
            int argb = item.ForeColor.ToArgb();
            if (argb == ThemeManager.darkOrange.ToArgb() || argb == Color.DarkGoldenrod.ToArgb())
            {
                return ThemeManager.darkOrange;
            }
            if (argb == ThemeManager.darkRed.ToArgb() || argb == Color.FromArgb(160, 0, 0).ToArgb())
            {
                return ThemeManager.darkRed;
            }
            if (argb == ThemeManager.darkGreen.ToArgb() || argb == Color.DarkGreen.ToArgb())
            {
                return ThemeManager.darkGreen;
            }
            return ThemeManager.darkText;
        }
    }
}
