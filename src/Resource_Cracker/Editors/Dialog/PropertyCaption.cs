/*
 * Wraps a dialog control record, and an extended dialog template, as objects whose public
 * properties a property grid can edit. Each public property reads or writes through the wrapped
 * record or template, using ValueConversions and FlagTables for conversions. Each editable
 * property has a private *Modified method that compares the current value with the matching
 * original. That original comes from FindOriginalNode, or from the base class's Original for the
 * template, and every check reports true when no original exists.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel;

namespace Resource_Cracker.Editors.Dialog
{
	public class ControlProperties : IStyleProvider
	{
		private readonly ResourceEditorPanel m_editor;
		private readonly DialogItemRecord m_item;

		public ControlProperties(ResourceEditorPanel editor, DialogItemRecord control)
		{
			m_editor = editor;
			m_item = control;
		}

		/// <summary>
		/// The original is looked up again on every access, so each *Modified check calls
		/// FindOriginalNode anew; null means no match was found.
		/// </summary>
		private DialogItemRecord MatchingControl
		{
			get { return m_editor.FindOriginalNode(m_item); }
		}

		/// <summary>
		/// Plain style flags depend on the control's class text, which is parsed into a flag set.
		/// Extended flags always come from the single HighFlags table, whatever the control is.
		/// </summary>
		public FlagMask[] GetStyleFlags(bool extended)
		{
			if (!extended)
			{
				return FlagTables.ParseFlagSet(ValueConversions.GetUpperText(m_item));
			}

			return FlagTables.HighFlags;
		}

		[LocalizedDisplayName("Prop_Caption")]
		[LocalizedCategory("Category_Control")]
		[LocalizedDescription("Prop_ControlCaptionDesc")]
		public string Caption
		{
			get { return ValueConversions.GetNameText(m_item.Primary()); }
			set { m_item.SetPrimary(ValueConversions.ParseName(value)); }
		}

		private bool CaptionModified()
		{
			// Compares converted caption text, not the raw primary value, so two encodings that
			// render the same text count as unchanged.
			return MatchingControl == null || ValueConversions.GetNameText(MatchingControl.Primary()) != Caption;
		}

		[LocalizedDescription("Prop_IdDesc")]
		[LocalizedCategory("Category_Control")]
		[LocalizedDisplayName("Prop_Id")]
		public int Id
		{
			get { return ValueConversions.GetIntValue(m_item); }
			set
			{
				// The range is checked only when the item is not a DialogItemEntry. The span
				// -32768 to 65535 accepts both the signed and unsigned readings of 16 bits: -1 and
				// 65535 both pass, while 65536 throws.
				if (!(m_item is DialogItemEntry))
				{
					if (value < short.MinValue || value > ushort.MaxValue)
					{
						throw new ArgumentException(LocalizedStrings.CmdControlProp_IdRange);
					}
				}
				ValueConversions.SetIntValue(m_item, value);
			}
		}

		private bool IdModified()
		{
			return MatchingControl == null || ValueConversions.GetIntValue(MatchingControl) != Id;
		}

		[LocalizedDisplayName("Prop_WindowClass")]
		[LocalizedCategory("Category_Control")]
		[LocalizedDescription("Prop_ClassDesc"), TypeConverter(typeof(StandardValuesStringConverter))]
		public string WindowClass
		{
			get { return m_item.ItemClassName(); }
			set
			{
				// Null, empty or whitespace-only input throws before the record is touched.
				if (string.IsNullOrWhiteSpace(value))
				{
					throw new ArgumentException(LocalizedStrings.CmdControlProp_WinClass);
				}

				NativeStructs.DialogItemClass intClassValue;
				// Enum.TryParse also accepts numeric strings, so IsDefined filters out undefined
				// numbers. A trimmed, case-insensitive name of a defined member is stored as its
				// numeric id, and anything else, such as an undefined "999", is stored as the
				// trimmed text.
				m_item.SetSecondary(Enum.TryParse<NativeStructs.DialogItemClass>(value.Trim(), true, out intClassValue) && Enum.IsDefined(typeof(NativeStructs.DialogItemClass), intClassValue)
					? new ResourceId((uint)intClassValue)
					: new ResourceId(value.Trim()));
			}
		}

		private bool WindowClassModified()
		{
			return MatchingControl == null || MatchingControl.ItemClassName() != WindowClass;
		}

		[LocalizedDisplayName("Prop_TabIndex")]
		[LocalizedDescription("Prop_TabIndexDesc")]
		[LocalizedCategory("Category_Control")]
		public int TabIndex
		{
			// Read-only and one-based: the item's position in the editor plus one.
			get { return m_editor.IndexOfNode(m_item) + 1; }
		}

		[LocalizedDescription("Prop_DialogUnits")]
		[LocalizedCategory("Category_Layout")]
		[LocalizedDisplayName("Prop_X")]
		public short X
		{
			get { return m_item.GetX(); }
			set { m_item.SetX(value); }
		}

		private bool XModified()
		{
			return MatchingControl == null || MatchingControl.GetX() != m_item.GetX();
		}

		[LocalizedCategory("Category_Layout")]
		[LocalizedDisplayName("Prop_Y")]
		[LocalizedDescription("Prop_DialogUnits")]
		public short Y
		{
			get { return m_item.GetY(); }
			set { m_item.SetY(value); }
		}

		private bool YModified()
		{
			return MatchingControl == null || MatchingControl.GetY() != m_item.GetY();
		}

		[LocalizedDisplayName("Prop_Width")]
		[LocalizedDescription("Prop_DialogUnits")]
		[LocalizedCategory("Category_Layout")]
		public short Width
		{
			get { return m_item.ReadShort(); }
			set { m_item.SetShort(value); }
		}

		/// <summary>
		/// Width and height are compared the same way as X and Y: true when there is no original or
		/// the stored values differ.
		/// </summary>
		private bool CXModified()
		{
			return MatchingControl == null || MatchingControl.ReadShort() != m_item.ReadShort();
		}

		[LocalizedCategory("Category_Layout")]
		[LocalizedDescription("Prop_DialogUnits")]
		[LocalizedDisplayName("Prop_Height")]
		public short Height
		{
			get { return m_item.ReadSmallField(); }
			set { m_item.WriteSmallField(value); }
		}

		private bool CYModified()
		{
			return MatchingControl == null || MatchingControl.ReadSmallField() != m_item.ReadSmallField();
		}

		[LocalizedDisplayName("Prop_Style")]
		[LocalizedCategory("Category_Style")]
		[TypeConverter(typeof(FlagsConverter))]
		[Editor(typeof(StyleFlagsEditor), typeof(UITypeEditor))]
		[LocalizedDescription("Prop_ControlStyleDesc")]
		public uint Style
		{
			get { return m_item.GetStyle(); }
			set { m_item.SetStyle(value); }
		}

		private bool StyleModified()
		{
			return MatchingControl == null || MatchingControl.GetStyle() != m_item.GetStyle();
		}

		[LocalizedDisplayName("Prop_ExStyle")]
		[TypeConverter(typeof(FlagsConverter))]
		[Editor(typeof(StyleFlagsEditor), typeof(UITypeEditor))]
		[LocalizedDescription("Prop_ExStyleDesc")]
		[LocalizedCategory("Category_Style")]
		public uint ExStyle
		{
			get { return m_item.GetExStyle(); }
			set { m_item.SetExtendedStyle(value); }
		}

		private bool ExStyleModified()
		{
			return MatchingControl == null || MatchingControl.GetExStyle() != m_item.GetExStyle();
		}

		[LocalizedCategory("Category_Style")]
		[LocalizedDisplayName("Prop_StyleFlags")]
		public string StyleText
		{
			// Style bits are decoded with the same class-dependent flag set that
			// GetStyleFlags(false) returns, so changing WindowClass can change how the same Style
			// value is named.
			get { return FlagTables.FormatFlags(m_item.GetStyle(), FlagTables.ParseFlagSet(ValueConversions.GetUpperText(m_item))); }
		}

		[LocalizedCategory("Category_Style")]
		[LocalizedDisplayName("Prop_ExStyleFlags")]
		public string ExStyleText
		{
			// Extended style always uses HighFlags, matching GetStyleFlags(true).
			get { return FlagTables.FormatFlags(m_item.GetExStyle(), FlagTables.HighFlags); }
		}

		[LocalizedDisplayName("Prop_Creation")]
		[LocalizedCategory("Category_Misc")]
		[LocalizedDescription("Prop_CreationDesc")]
		public string CreationData
		{
			get
			{
				byte[] data = m_item.Data();
				if (data != null && data.Length != 0)
				{
					// BitConverter gives "0A-FF" and the hyphens become spaces, so bytes {0x0A,
					// 0xFF} show as "0A FF". Null or zero-length data shows the literal "Empty".
					return BitConverter.ToString(data).Replace('-', ' ');
				}
				return "Empty";
			}
		}
	}

	/// <summary>
	/// Wrapper class to manipulate per-template properties (extended dialogs).
	/// </summary>
	public class DialogExProperties : DialogProperties
	{
		/// <summary>
		/// This is the same object passed to the base class, kept here typed as DialogTemplate for
		/// the font fields.
		/// </summary>
		private readonly DialogTemplate m_templateEx;

		public DialogExProperties(ResourceEditorPanel editor, DialogTemplate template)
		  : base(editor, template)
		{
			m_templateEx = template;
		}

		private DialogTemplate MatchingDlg
		{
			// The as-cast yields null when Original is not a DialogTemplate, and every font check
			// then reports modified.
			get { return Original as DialogTemplate; }
		}

		[LocalizedDescription("Prop_WeightDesc")]
		[LocalizedDisplayName("Prop_Weight")]
		[LocalizedCategory("Category_Font")]
		public ushort Weight
		{
			get { return m_templateEx.FontWeight; }
			set { m_templateEx.FontWeight = value; }
		}

		private bool WeightModified()
		{
			// True when there is no original template or its font weight differs from the edited
			// one.
			return MatchingDlg == null || MatchingDlg.FontWeight != m_templateEx.FontWeight;
		}

		[LocalizedCategory("Category_Font")]
		[LocalizedDisplayName("Prop_Italic")]
		public bool Italic
		{
			get { return m_templateEx.Italic; }
			set { m_templateEx.Italic = value; }
		}

		private bool ItalicModified()
		{
			return MatchingDlg == null || MatchingDlg.Italic != m_templateEx.Italic;
		}

		[LocalizedDisplayName("Prop_Charset")]
		[LocalizedCategory("Category_Font")]
		public byte CharacterSet
		{
			get { return m_templateEx.CharSet; }
			set { m_templateEx.CharSet = value; }
		}

		private bool CharacterSetModified()
		{
			return MatchingDlg == null || MatchingDlg.CharSet != m_templateEx.CharSet;
		}
	}
}
