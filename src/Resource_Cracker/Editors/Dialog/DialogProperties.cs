/*
 * Wraps one dialog template so a PropertyGrid can show and edit it: each public property reads
 * from and writes straight to the template, and null text is shown as empty. A second resource,
 * fetched from the editor panel, serves as the baseline. Each private Modified_ method reports
 * whether one value differs from that baseline, and it counts the value as changed whenever no
 * baseline exists. Menu and window class pass through ValueConversions in both directions. The two
 * style values are edited through FlagsConverter and StyleFlagsEditor, and GetStyleFlags supplies
 * flag tables for the IStyleProvider interface.
 */
using System.ComponentModel;

namespace Resource_Cracker.Editors.Dialog
{
    // Adds the ability to view dialog properties in the PropertyGrid.
    public class DialogProperties : IStyleProvider
    {
        /// <summary>
        /// Supplies the baseline resource through GetOriginalResource.
        /// </summary>
        protected readonly ResourceEditorPanel editor;
        /// <summary>
        /// Every property reads and writes this object. Setters change it directly, with no copy or
        /// undo step in this class.
        /// </summary>
        protected readonly DialogBase template;

        public DialogProperties(ResourceEditorPanel editor, DialogBase template)
        {
            this.editor = editor;
            this.template = template;
        }

        protected DialogBase Original
        {
            // Fetched anew on each access, so a Modified_ method queries the editor twice when a
            // baseline exists and once when it does not.
            get { return editor.GetOriginalResource(); }
        }
        /// <summary>
        /// Picks a table by the argument: false yields ExtendedFlags and true yields HighFlags.
        /// These are the same tables that StyleText and ExStyleText format with.
        /// </summary>
        public FlagMask[] GetStyleFlags(bool extended)
        {
            if (!extended) return FlagTables.ExtendedFlags;
            else return FlagTables.HighFlags;
        }

        [LocalizedDisplayName("Prop_Caption")]
        [LocalizedDescription("Prop_CaptionDesc")]
        [LocalizedCategory("Category_Appearance")]
        public string Caption
        {
            // A null caption is shown as an empty string, so the grid never displays null.
            get { return template.GetCaption() ?? string.Empty; }
            set { template.SetCaption(value); }
        }

        private bool Modified_Caption()
        {
            // Compares the raw values, not the displayed text. A null caption on one side and an
            // empty one on the other therefore count as a change, even though both display as
            // empty.
            return Original == null || Original.GetCaption() != template.GetCaption();
        }

        [LocalizedDisplayName("Prop_FontName")]
        [LocalizedCategory("Category_Font")]
        [LocalizedDescription("Prop_FontNameDesc")]
        public string FontName
        {
            get { return template.GetFontName() ?? string.Empty; }
            set { template.SetFontName(value); }
        }

        private bool Modified_FontName()
        {
            return Original == null || Original.GetFontName() != template.GetFontName();
        }

        [LocalizedCategory("Category_Font")]
        [LocalizedDisplayName("Prop_FontSize")]
        [LocalizedDescription("Prop_PointSize")]
        public ushort FontSize
        {
            get { return template.GetFontSize(); }
            set { template.SetFontSize(value); }
        }

        private bool Modified_FontSize()
        {
            return Original == null || Original.GetFontSize() != template.GetFontSize();
        }

        [LocalizedCategory("Category_Layout")]
        [LocalizedDisplayName("Prop_X")]
        [LocalizedDescription("Prop_DialogUnits")]
        public short X
        {
            get { return template.GetX(); }
            set { template.SetX(value); }
        }

        /// <summary>
        /// The layout values are shorts in dialog units and are compared by value. Any difference
        /// from the baseline, or a missing baseline, returns true.
        /// </summary>
        private bool Modified_X()
        {
            return Original == null || Original.GetX() != template.GetX();
        }

        [LocalizedCategory("Category_Layout")]
        [LocalizedDisplayName("Prop_Y")]
        [LocalizedDescription("Prop_DialogUnits")]
        public short Y
        {
            get { return template.GetY(); }
            set { template.SetY(value); }
        }

        private bool Modified_Y()
        {
            return Original == null || Original.GetY() != template.GetY();
        }

        [LocalizedDisplayName("Prop_Width")]
        [LocalizedCategory("Category_Layout")]
        [LocalizedDescription("Prop_DialogUnits")]
        public short Width
        {
            get { return template.GetWidth(); }
            set { template.SetWidth(value); }
        }

        private bool Modified_Width()
        {
            return Original == null || Original.GetWidth() != template.GetWidth();
        }

        [LocalizedDisplayName("Prop_Height")]
        [LocalizedDescription("Prop_DialogUnits")]
        [LocalizedCategory("Category_Layout")]
        public short Height
        {
            get { return template.GetHeight(); }
            set { template.SetHeight(value); }
        }

        private bool Modified_Height()
        {
            return Original == null || Original.GetHeight() != template.GetHeight();
        }

        /// <summary>
        /// The converter and editor turn the raw bits into text and back. The setter stores
        /// whatever value they produce, without masking.
        /// </summary>
        [LocalizedCategory("Category_Style")]
        [LocalizedDescription("Prop_StyleDesc")]
        [LocalizedDisplayName("Prop_Style")]
        [System.ComponentModel.TypeConverter(typeof(FlagsConverter))]
        [System.ComponentModel.Editor(typeof(StyleFlagsEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public uint Style
        {
            get { return template.GetStyle(); }
            set { template.SetStyle(value); }
        }

        private bool Modified_Style()
        {
            return Original == null || Original.GetStyle() != template.GetStyle();
        }
        [LocalizedCategory("Category_Style")]
        [LocalizedDescription("Prop_ExStyleDesc")]
        [LocalizedDisplayName("Prop_ExStyle")]
        [System.ComponentModel.TypeConverter(typeof(FlagsConverter))]
        [System.ComponentModel.Editor(typeof(StyleFlagsEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public uint ExStyle
        {
            get { return template.GetExStyle(); }
            set { template.SetExStyle(value); }
        }

        private bool Modified_ExStyle()
        {
            return Original == null || Original.GetExStyle() != template.GetExStyle();
        }
        /// <summary>
        /// Read-only text form of Style, rebuilt from the template on every read, so it follows
        /// Style edits at once and has no Modified_ method.
        /// </summary>
        [LocalizedCategory("Category_Style")]
        [LocalizedDisplayName("Prop_StyleFlags")]
        public string StyleText
        {
            get { return FlagTables.FormatFlags(template.GetStyle(), FlagTables.ExtendedFlags); }
        }

        [LocalizedCategory("Category_Style")]
        [LocalizedDisplayName("Prop_ExStyleFlags")]
        public string ExStyleText
        {
            get { return FlagTables.FormatFlags(template.GetExStyle(), FlagTables.HighFlags); }
        }

        [LocalizedCategory("Category_Misc")]
        [LocalizedDescription("Prop_MenuDesc")]
        [LocalizedDisplayName("Prop_Menu")]
        public string Menu
        {
            // Shows the menu id as text and parses typed text back into an id, both through
            // ValueConversions.
            get { return ValueConversions.GetNameText(template.GetMenu()); }
            set { template.SetMenu(ValueConversions.ParseName(value)); }
        }

        private bool Modified_Menu()
        {
            // Compares the text forms rather than the ids, so two ids that format to the same text
            // count as unchanged.
            return Original == null || ValueConversions.GetNameText(Original.GetMenu()) != this.Menu;
        }

        [LocalizedCategory("Category_Misc")]
        [LocalizedDescription("Prop_WindowClassDesc")]
        [LocalizedDisplayName("Prop_WindowClass")]
        public string WindowClass
        {
            get { return ValueConversions.GetNameText(template.GetWindowClass()); }
            set { template.SetWindowClass(ValueConversions.ParseName(value)); }
        }

        private bool Modified_WindowClass()
        {
            return Original == null || ValueConversions.GetNameText(Original.GetWindowClass()) != WindowClass;
        }

        [LocalizedDisplayName("Prop_Controls")]
        [LocalizedCategory("Category_Misc")]
        public int Controls
        {
            // Read-only, and taken from the template's current control list on each read.
            get { return template.GetControls().Count; }
        }
    }
}
