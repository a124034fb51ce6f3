/// <summary>
/// Draws static previews of dialog items by comparing the class text from
/// ValueConversions.GetUpperText against a table of class names and handing each match to a drawing
/// routine for that kind of control. DrawItem is the entry point. It reads the item's style word
/// once, works out the disabled flag, caption and text colour, and the helpers decode further style
/// bits for alignment, borders, scroll bars and sub-kinds. Themed Windows Forms renderers are used
/// when their IsSupported reports true; otherwise ControlPaint and plain fills draw a classic look.
/// Unmatched classes, and drawing that throws InvalidOperationException, get a hatched placeholder
/// with a label instead.
/// </summary>
public static class ClassicControlPainter
{
	/// <summary>
	/// Built once and shared by every call. Only the link branch of DrawItem uses it, deleting
	/// every case-insensitive match from the caption before drawing.
	/// </summary>
	private static readonly System.Text.RegularExpressions.Regex LinkTagRegex = new System.Text.RegularExpressions.Regex(StringTable.epw(2071054690), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
	/// <summary>
	/// Branches are tested top to bottom and the first matching class name wins. The disabled flag
	/// and textColor computed here are passed down so every helper agrees on them. imageProvider
	/// may be null; only DrawStatic consults it.
	/// </summary>
	public static void DrawItem(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, DialogItemRecord item, FontHandle font, System.Func<ResourceId, bool, System.Drawing.Image> imageProvider)
	{
		// Zero or negative sizes are raised to 1 so the renderers always get a non-empty
		// rectangle; X and Y are kept. For example, a 0 by 12 item becomes 1 by 12.
		if (bounds.Width <= 0 || bounds.Height <= 0) { bounds = new System.Drawing.Rectangle(bounds.X, bounds.Y, System.Math.Max(bounds.Width, 1), System.Math.Max(bounds.Height, 1)); }
		string className = ValueConversions.GetUpperText(item);
		uint style = item.__nd4d55e3859781deaa17ed230();
		// Bit 0x08000000 of the style word marks the item disabled. It selects gray text and the
		// disabled renderer states in every helper.
		bool disabled = (style & 134217728u) != 0u;
		string text = ValueConversions.GetLinkedName(item);
		System.Drawing.Color textColor = disabled ? System.Drawing.SystemColors.GrayText : System.Drawing.SystemColors.ControlText;
		try
		{
			if (className == StringTable.epw(2071054995))
			{
				DrawButton(graphics, bounds, style, text, font, disabled, textColor);
			}
			else if (className == StringTable.epw(2071054976)
				|| className == StringTable.epw(2071054987)
				|| className == StringTable.epw(2071055034)
				|| className == StringTable.epw(2071055060)
				|| className == StringTable.epw(2071055046))
			{
				DrawEdit(graphics, bounds, item, text, font, disabled, (style & 4u) != 0u);
			}
			else if (className == StringTable.epw(2071055088))
			{
				DrawStatic(graphics, bounds, item, text, font, textColor, imageProvider);
			}
			else if (className == StringTable.epw(2071044576))
			{
				// List-like item: only the frame and any scroll bars selected by style bits
				// 0x200000 and 0x100000 are drawn, with no rows.
				DrawEditFrame(graphics, bounds, item);
				DrawScrollBars(graphics, bounds, style);
			}
			else if (className == StringTable.epw(2071044374) || className == StringTable.epw(2071055077))
			{
				// The low two style bits pick the combo kind. Kind 1 draws an attached list and no
				// drop-down button.
				DrawComboBox(graphics, bounds, style & 3u, text, font, disabled);
			}
			else if (className == StringTable.epw(2071054864))
			{
				// Always drawn as a kind 3 combo whose text is today's date in the current
				// culture's short format, so the preview changes from day to day.
				DrawComboBox(graphics, bounds, 3u, System.DateTime.Today.ToShortDateString(), font, disabled);
			}
			else if (className == StringTable.epw(2071044357))
			{
				// Style bit 0x1 selects vertical orientation.
				DrawScrollBar(graphics, bounds, (style & 1u) != 0u);
			}
			else if (className == StringTable.epw(2071054856))
			{
				DrawEditFrame(graphics, bounds, item);
				// The header row is drawn only when the low two bits equal 1 and bit 0x4000 is
				// clear.
				if ((style & 3u) == 1u && (style & 16384u) == 0u)
				{
					// The header is 4 px taller than one text line and inset 2 px inside the
					// frame.
					System.Drawing.Rectangle headerBounds = new System.Drawing.Rectangle(bounds.X + 2, bounds.Y + 2, bounds.Width - 4, font.GetLineHeight() + 4);
					graphics.FillRectangle(System.Drawing.SystemBrushes.Control, headerBounds);
					// Column dividers are placed every 80 px from the header's left edge while
					// they stay inside it. For a 250-wide item, headerBounds spans X+2 to X+248,
					// so lines fall at X+82, X+162 and X+242.
					for (int columnX = headerBounds.X + 80; columnX < headerBounds.Right; columnX += 80) { graphics.DrawLine(System.Drawing.SystemPens.ControlDark, columnX, headerBounds.Y + 2, columnX, headerBounds.Bottom - 2); }
					graphics.DrawLine(System.Drawing.SystemPens.ControlDark, headerBounds.X, headerBounds.Bottom, headerBounds.Right, headerBounds.Bottom);
				}
			}
			else if (className == StringTable.epw(2071054884))
			{
				DrawEditFrame(graphics, bounds, item);
				// Three gray sample lines are stacked one line height apart. The first line uses
				// one prefix and the others a different one, each followed by a separator and a
				// 1-based number.
				for (int line = 0; line < 3; ++line) { font.DrawTextAt(graphics, (line == 0 ? StringTable.epw(2071055309) : StringTable.epw(2071046964)) + StringTable.epw(2071055350) + (line + 1).ToString(), new System.Drawing.Point(bounds.X + 4, bounds.Y + 3 + line * font.GetLineHeight()), System.Drawing.SystemColors.GrayText); }
			}
			else if (className == StringTable.epw(2071054928))
			{
				// Style bit 0x4 selects vertical orientation.
				DrawProgressBar(graphics, bounds, (style & 4u) != 0u);
			}
			else if (className == StringTable.epw(2071054920))
			{
				DrawTrackBar(graphics, bounds);
			}
			else if (className == StringTable.epw(2071054944))
			{
				DrawTabControl(graphics, bounds, font);
			}
			else if (className == StringTable.epw(2071055262))
			{
				// Spinner: the up button gets half the height rounded down and the down button
				// gets the rest. For example, a height of 21 splits into 10 and 11.
				System.Drawing.Rectangle upBounds = new System.Drawing.Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height / 2);
				System.Windows.Forms.ControlPaint.DrawScrollButton(graphics, upBounds, System.Windows.Forms.ScrollButton.Up, System.Windows.Forms.ButtonState.Normal);
				System.Windows.Forms.ControlPaint.DrawScrollButton(graphics, new System.Drawing.Rectangle(bounds.X, upBounds.Bottom, bounds.Width, bounds.Height - upBounds.Height), System.Windows.Forms.ScrollButton.Down, System.Windows.Forms.ButtonState.Normal);
			}
			else if (className == StringTable.epw(2071055284))
			{
				// Single-line edit showing fixed sample text instead of the item caption.
				DrawEdit(graphics, bounds, item, StringTable.epw(2071055354), font, disabled, false);
			}
			else if (className == StringTable.epw(2071055266))
			{
				// An empty edit frame is drawn first, then a fixed string is centred over the
				// whole bounds.
				DrawEdit(graphics, bounds, item, string.Empty, font, disabled, false);
				font.DrawTextInRectangle(graphics, StringTable.epw(2071055341), bounds, System.Drawing.SystemColors.ControlText, System.Windows.Forms.TextFormatFlags.HorizontalCenter | System.Windows.Forms.TextFormatFlags.SingleLine | System.Windows.Forms.TextFormatFlags.VerticalCenter);
			}
			else if (className == StringTable.epw(2071055327))
			{
				// The underlined font is disposed when the block ends. NoPrefix keeps ampersands
				// literal, and HotTrack colour is used unless the item is disabled.
				using (var linkFont = font.CreateUnderlined())
				{ linkFont.DrawTextInRectangle(graphics, LinkTagRegex.Replace(text, string.Empty), bounds, disabled ? System.Drawing.SystemColors.GrayText : System.Drawing.SystemColors.HotTrack, System.Windows.Forms.TextFormatFlags.NoPrefix | System.Windows.Forms.TextFormatFlags.WordBreak); }
			}
			else
			{
				// Unrecognised class: the placeholder is labelled with ItemClassName, not the
				// upper-cased text used for matching.
				DrawPlaceholder(graphics, bounds, item.ItemClassName(), font);
			}
		}
		catch (System.InvalidOperationException)
		{
			// Only InvalidOperationException is caught. Anything already drawn stays and the
			// placeholder is painted over it, while other exceptions propagate to the caller.
			DrawPlaceholder(graphics, bounds, item.ItemClassName(), font);
		}
	}
	/// <summary>
	/// The low four style bits give the button kind. Kind 7 draws a group frame, check and radio
	/// kinds draw a glyph unless push-like, kinds 8 and 11 draw a placeholder, and every other kind
	/// draws a push button with optional side decoration.
	/// </summary>
	private static void DrawButton(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, uint style, string text, FontHandle font, bool disabled, System.Drawing.Color textColor)
	{
		// For example, a style ending in 0x3 yields kind 3, which takes the check-box path.
		int kind = (int)style & 15;
		bool pushLike = (style & 4096u) != 0u;
		bool glyphOnRight = (style & 32u) != 0u;
		// With the Default fallback, a zero alignment field means left-aligned text on check and
		// radio items. The push-button path replaces it with centring further down.
		System.Windows.Forms.TextFormatFlags alignment = GetAlignmentFlags(style, System.Windows.Forms.TextFormatFlags.Default);
		if (kind == 7)
		{
			System.Windows.Forms.VisualStyles.GroupBoxState groupState = disabled ? System.Windows.Forms.VisualStyles.GroupBoxState.Disabled : System.Windows.Forms.VisualStyles.GroupBoxState.Normal;
			System.Windows.Forms.GroupBoxRenderer.DrawGroupBox(graphics, bounds, groupState);
			if (!string.IsNullOrEmpty(text))
			{
				// The width is measured with every occurrence of a table string removed, but the
				// text drawn on the next lines is left unchanged.
				System.Drawing.Size textSize = font.MeasureText(text.Replace(StringTable.epw(2071037144), string.Empty));
				// The caption box starts 9 px in, and its width is the measured width clamped to
				// between 1 and bounds.Width - 12. A 40-px caption in a 30-wide group gets 18 px.
				System.Drawing.Rectangle captionBounds = new System.Drawing.Rectangle(bounds.X + 9, bounds.Y, System.Math.Min(System.Math.Max(textSize.Width, 1), System.Math.Max(bounds.Width - 12, 1)), System.Math.Max(font.GetLineHeight(), 1));
				// The Control fill hides the group frame line behind the caption before the text
				// is drawn on top.
				graphics.FillRectangle(System.Drawing.SystemBrushes.Control, captionBounds);
				font.DrawTextInRectangle(graphics, text, captionBounds, textColor, System.Windows.Forms.TextFormatFlags.SingleLine);
			}
			return;
		}
		bool isCheckBox = kind == 2 || kind == 3 || kind == 5 || kind == 6;
		bool isRadioButton = kind == 4 || kind == 9;
		// Push-like bit 0x1000 sends check and radio kinds on to the push-button drawing below.
		if ((isCheckBox || isRadioButton) && !pushLike)
		{
			// The glyph size is taken from the unchecked state, which is the only state these
			// previews draw.
			System.Drawing.Size glyphSize = isCheckBox ? System.Windows.Forms.CheckBoxRenderer.GetGlyphSize(graphics, System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal) : System.Windows.Forms.RadioButtonRenderer.GetGlyphSize(graphics, System.Windows.Forms.VisualStyles.RadioButtonState.UncheckedNormal);
			// Bit 0x20 moves the glyph to the right edge. Vertical centring: a height of 20 with a
			// 13-px glyph puts it at Y+3.
			System.Drawing.Point glyphLocation = new System.Drawing.Point(glyphOnRight ? bounds.Right - glyphSize.Width : bounds.X, bounds.Y + (bounds.Height - glyphSize.Height) / 2);
			if (isCheckBox) { System.Windows.Forms.CheckBoxRenderer.DrawCheckBox(graphics, glyphLocation, disabled ? System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedDisabled : System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal); }
			else { System.Windows.Forms.RadioButtonRenderer.DrawRadioButton(graphics, glyphLocation, disabled ? System.Windows.Forms.VisualStyles.RadioButtonState.UncheckedDisabled : System.Windows.Forms.VisualStyles.RadioButtonState.UncheckedNormal); }
			// A 3-px gap separates glyph and text, and the text width is the same in both layouts.
			System.Drawing.Rectangle textBounds = glyphOnRight ? new System.Drawing.Rectangle(bounds.X, bounds.Y, bounds.Width - glyphSize.Width - 3, bounds.Height) : new System.Drawing.Rectangle(bounds.X + glyphSize.Width + 3, bounds.Y, bounds.Width - glyphSize.Width - 3, bounds.Height);
			// Bit 0x2000 turns on word wrapping; otherwise the text stays on one line.
			font.DrawTextInRectangle(graphics, text, textBounds, textColor, alignment | System.Windows.Forms.TextFormatFlags.VerticalCenter | ((style & 8192u) != 0u ? System.Windows.Forms.TextFormatFlags.WordBreak : System.Windows.Forms.TextFormatFlags.SingleLine));
			return;
		}
		// Kinds 11 and 8 get no rendered button, only a placeholder with a table label.
		if (kind == 11 || kind == 8) { DrawPlaceholder(graphics, bounds, kind == 11 ? StringTable.epw(2071055159) : StringTable.epw(2071055109), font); return; }
		// Kinds 1, 13 and 15 use the Default push state unless disabled, since disabled takes
		// precedence.
		bool isDefault = kind == 1 || kind == 13 || kind == 15;
		System.Windows.Forms.ButtonRenderer.DrawButton(graphics, bounds, disabled ? System.Windows.Forms.VisualStyles.PushButtonState.Disabled : isDefault ? System.Windows.Forms.VisualStyles.PushButtonState.Default : System.Windows.Forms.VisualStyles.PushButtonState.Normal);
		// Content is inset 3 px horizontally and 2 px vertically from the button edge.
		System.Drawing.Rectangle contentBounds = System.Drawing.Rectangle.Inflate(bounds, -3, -2);
		// Kinds 14 and 15 reserve a 14-px strip on the left for a fixed green string. The caption
		// follows it left-aligned, whatever the alignment bits say.
		if (kind == 14 || kind == 15)
		{
			font.DrawTextInRectangle(graphics, StringTable.epw(2071055136), new System.Drawing.Rectangle(contentBounds.X, contentBounds.Y, 14, contentBounds.Height), System.Drawing.Color.Green, System.Windows.Forms.TextFormatFlags.NoPrefix | System.Windows.Forms.TextFormatFlags.SingleLine | System.Windows.Forms.TextFormatFlags.VerticalCenter);
			contentBounds = new System.Drawing.Rectangle(contentBounds.X + 14, contentBounds.Y, contentBounds.Width - 14, contentBounds.Height);
			alignment = System.Windows.Forms.TextFormatFlags.Default;
		}
		else if (kind == 12 || kind == 13)
		{
			// Kinds 12 and 13 reserve a 12-px strip on the right, separated by a dark line and
			// holding a fixed string, and the caption area shrinks by 12.
			System.Drawing.Rectangle arrowBounds = new System.Drawing.Rectangle(contentBounds.Right - 12, contentBounds.Y, 12, contentBounds.Height);
			graphics.DrawLine(System.Drawing.SystemPens.ControlDark, arrowBounds.X, arrowBounds.Y + 2, arrowBounds.X, arrowBounds.Bottom - 2);
			font.DrawTextInRectangle(graphics, StringTable.epw(2071055145), arrowBounds, textColor, System.Windows.Forms.TextFormatFlags.HorizontalCenter | System.Windows.Forms.TextFormatFlags.NoPrefix | System.Windows.Forms.TextFormatFlags.SingleLine | System.Windows.Forms.TextFormatFlags.VerticalCenter);
			contentBounds.Width -= 12;
		}
		else if ((style & 768u) == 0u) { alignment = System.Windows.Forms.TextFormatFlags.HorizontalCenter; }
		font.DrawTextInRectangle(graphics, text, contentBounds, textColor, alignment | System.Windows.Forms.TextFormatFlags.VerticalCenter | ((style & 8192u) != 0u ? System.Windows.Forms.TextFormatFlags.WordBreak : System.Windows.Forms.TextFormatFlags.SingleLine));
	}
	/// <summary>
	/// Maps style field 0x300 to text alignment: 0x100 gives left (Default), 0x200 right and 0x300
	/// centred. A zero field returns the caller's fallback.
	/// </summary>
	private static System.Windows.Forms.TextFormatFlags GetAlignmentFlags(uint style, System.Windows.Forms.TextFormatFlags fallback)
	{
		switch (style & 768u)
		{
			case 256u: return System.Windows.Forms.TextFormatFlags.Default;
			case 512u: return System.Windows.Forms.TextFormatFlags.Right;
			case 768u: return System.Windows.Forms.TextFormatFlags.HorizontalCenter;
			default: return fallback;
		}
	}
	/// <summary>
	/// True when style bit 0x800000 is set, or when any bit of 0x20200 is set in the value returned
	/// by __ndaac95bc95cfd291db6fc947.
	/// </summary>
	private static bool HasBorder(DialogItemRecord item) { return (item.__nd4d55e3859781deaa17ed230() & 8388608u) != 0u || (item.__ndaac95bc95cfd291db6fc947() & 131584u) != 0u; }
	/// <summary>
	/// The themed text box is used only for bordered items when the renderer is supported.
	/// Otherwise the rectangle is filled, with Control when disabled and Window otherwise, and a
	/// sunken border is added only if bordered.
	/// </summary>
	private static void DrawEditFrame(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, DialogItemRecord item)
	{
		bool disabled = (item.__nd4d55e3859781deaa17ed230() & 134217728u) != 0u;
		if (HasBorder(item) && System.Windows.Forms.TextBoxRenderer.IsSupported)
		{
			System.Windows.Forms.TextBoxRenderer.DrawTextBox(graphics, bounds, disabled ? System.Windows.Forms.VisualStyles.TextBoxState.Disabled : System.Windows.Forms.VisualStyles.TextBoxState.Normal);
			return;
		}
		graphics.FillRectangle(disabled ? System.Drawing.SystemBrushes.Control : System.Drawing.SystemBrushes.Window, bounds);
		if (HasBorder(item)) { System.Windows.Forms.ControlPaint.DrawBorder3D(graphics, bounds, System.Windows.Forms.Border3DStyle.Sunken); }
	}
	private static void DrawEdit(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, DialogItemRecord item, string text, FontHandle font, bool disabled, bool multiline)
	{
		// Style bit 0x800 marks the edit read-only.
		bool readOnly = (item.__nd4d55e3859781deaa17ed230() & 2048u) != 0u;
		DrawEditFrame(graphics, bounds, item);
		// A read-only item without a border is repainted with the Control colour over the frame
		// fill, while a bordered one keeps the frame's look.
		if (readOnly && !HasBorder(item)) { graphics.FillRectangle(System.Drawing.SystemBrushes.Control, bounds); }
		var flags = System.Windows.Forms.TextFormatFlags.NoPrefix | (multiline ? System.Windows.Forms.TextFormatFlags.WordBreak : System.Windows.Forms.TextFormatFlags.SingleLine | System.Windows.Forms.TextFormatFlags.VerticalCenter);
		// The low two style bits set alignment: 1 centres, 2 aligns right, and 0 or 3 leave the
		// text left-aligned.
		switch (item.__nd4d55e3859781deaa17ed230() & 3u)
		{
			case 1u: flags |= System.Windows.Forms.TextFormatFlags.HorizontalCenter; break;
			case 2u: flags |= System.Windows.Forms.TextFormatFlags.Right; break;
		}
		// Bit 0x20 masks the text: each character becomes a dot, so the length is kept. For
		// example, "abc" shows as three dots.
		if ((item.__nd4d55e3859781deaa17ed230() & 32u) != 0u) { text = new string('●', text.Length); }
		// The inset is 3 px horizontally, and 3 px vertically for multiline or 1 px for
		// single-line.
		System.Drawing.Rectangle textBounds = System.Drawing.Rectangle.Inflate(bounds, -3, multiline ? -3 : -1);
		font.DrawTextInRectangle(graphics, text, textBounds, disabled ? System.Drawing.SystemColors.GrayText : System.Drawing.SystemColors.WindowText, flags);
		// Scroll bars are drawn last so they sit on top of the text.
		DrawScrollBars(graphics, bounds, item.__nd4d55e3859781deaa17ed230());
	}
	/// <summary>
	/// Bit 0x200000 requests a vertical bar and 0x100000 a horizontal one, each inset 2 px from the
	/// edges. When both are shown, each is shortened by the other's thickness so they do not
	/// overlap at the corner.
	/// </summary>
	private static void DrawScrollBars(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, uint style)
	{
		int verticalWidth = System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
		int horizontalHeight = System.Windows.Forms.SystemInformation.HorizontalScrollBarHeight;
		// A bar appears only if the item is more than 4 px wider than it. With a 17-px system
		// width, a 21-wide box gets no vertical bar but a 22-wide box does.
		bool hasVertical = (style & 2097152u) != 0u && bounds.Width > verticalWidth + 4;
		bool hasHorizontal = (style & 1048576u) != 0u && bounds.Height > horizontalHeight + 4;
		if (hasVertical) { DrawScrollBar(graphics, new System.Drawing.Rectangle(bounds.Right - verticalWidth - 2, bounds.Y + 2, verticalWidth, bounds.Height - 4 - (hasHorizontal ? horizontalHeight : 0)), true); }
		if (hasHorizontal) { DrawScrollBar(graphics, new System.Drawing.Rectangle(bounds.X + 2, bounds.Bottom - horizontalHeight - 2, bounds.Width - 4 - (hasVertical ? verticalWidth : 0), horizontalHeight), false); }
	}
	/// <summary>
	/// Fills the track, then draws two arrow buttons at the ends. Each button is square where
	/// possible but at most half the track length.
	/// </summary>
	private static void DrawScrollBar(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, bool vertical)
	{
		graphics.FillRectangle(System.Drawing.SystemBrushes.ScrollBar, bounds);
		if (vertical)
		{
			// For example, a 17-wide, 20-tall bar gets two 10-px buttons that meet in the middle.
			int buttonHeight = System.Math.Min(bounds.Width, bounds.Height / 2);
			System.Windows.Forms.ControlPaint.DrawScrollButton(graphics, new System.Drawing.Rectangle(bounds.X, bounds.Y, bounds.Width, buttonHeight), System.Windows.Forms.ScrollButton.Up, System.Windows.Forms.ButtonState.Normal);
			System.Windows.Forms.ControlPaint.DrawScrollButton(graphics, new System.Drawing.Rectangle(bounds.X, bounds.Bottom - buttonHeight, bounds.Width, buttonHeight), System.Windows.Forms.ScrollButton.Down, System.Windows.Forms.ButtonState.Normal);
		}
		else
		{
			int buttonWidth = System.Math.Min(bounds.Height, bounds.Width / 2);
			System.Windows.Forms.ControlPaint.DrawScrollButton(graphics, new System.Drawing.Rectangle(bounds.X, bounds.Y, buttonWidth, bounds.Height), System.Windows.Forms.ScrollButton.Left, System.Windows.Forms.ButtonState.Normal);
			System.Windows.Forms.ControlPaint.DrawScrollButton(graphics, new System.Drawing.Rectangle(bounds.Right - buttonWidth, bounds.Y, buttonWidth, bounds.Height), System.Windows.Forms.ScrollButton.Right, System.Windows.Forms.ButtonState.Normal);
		}
	}
	/// <summary>
	/// Kind 1 draws a list box below the edit area and no button; any other kind draws a drop-down
	/// button.
	/// </summary>
	private static void DrawComboBox(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, uint kind, string text, FontHandle font, bool disabled)
	{
		// The edit area is one line plus 8 px, capped at the item height. A 13-px line gives 21 px
		// unless the item is shorter.
		int editHeight = System.Math.Min(bounds.Height, font.GetLineHeight() + 8);
		System.Drawing.Rectangle editBounds = new System.Drawing.Rectangle(bounds.X, bounds.Y, bounds.Width, editHeight);
		int buttonWidth = System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
		// The button is inset 1 px from the right, top and bottom of the edit area.
		System.Drawing.Rectangle buttonBounds = new System.Drawing.Rectangle(editBounds.Right - buttonWidth - 1, editBounds.Y + 1, buttonWidth, editBounds.Height - 2);
		if (System.Windows.Forms.ComboBoxRenderer.IsSupported)
		{
			System.Windows.Forms.VisualStyles.ComboBoxState comboState = disabled ? System.Windows.Forms.VisualStyles.ComboBoxState.Disabled : System.Windows.Forms.VisualStyles.ComboBoxState.Normal;
			System.Windows.Forms.ComboBoxRenderer.DrawTextBox(graphics, editBounds, comboState);
			if (kind != 1u) { System.Windows.Forms.ComboBoxRenderer.DrawDropDownButton(graphics, buttonBounds, comboState); }
		}
		else
		{
			graphics.FillRectangle(System.Drawing.SystemBrushes.Window, editBounds);
			System.Windows.Forms.ControlPaint.DrawBorder3D(graphics, editBounds, System.Windows.Forms.Border3DStyle.Sunken);
			if (kind != 1u) { System.Windows.Forms.ControlPaint.DrawComboButton(graphics, buttonBounds, disabled ? System.Windows.Forms.ButtonState.Inactive : System.Windows.Forms.ButtonState.Normal); }
		}
		// The text area always leaves room for the button, even for kind 1 where no button is
		// drawn.
		font.DrawTextInRectangle(graphics, text, new System.Drawing.Rectangle(editBounds.X + 3, editBounds.Y, editBounds.Width - buttonWidth - 6, editBounds.Height), disabled ? System.Drawing.SystemColors.GrayText : System.Drawing.SystemColors.WindowText, System.Windows.Forms.TextFormatFlags.NoPrefix | System.Windows.Forms.TextFormatFlags.SingleLine | System.Windows.Forms.TextFormatFlags.VerticalCenter);
		// The list is drawn only when more than 2 px remain below the edit area.
		if (kind == 1u && bounds.Height > editHeight + 2)
		{
			System.Drawing.Rectangle listBounds = new System.Drawing.Rectangle(bounds.X, editBounds.Bottom + 1, bounds.Width, bounds.Height - editHeight - 1);
			graphics.FillRectangle(System.Drawing.SystemBrushes.Window, listBounds);
			System.Windows.Forms.ControlPaint.DrawBorder3D(graphics, listBounds, System.Windows.Forms.Border3DStyle.Sunken);
		}
	}
	/// <summary>
	/// Shows a sample fill of two fifths. Horizontal bars fill from the left and vertical bars fill
	/// from the bottom.
	/// </summary>
	private static void DrawProgressBar(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, bool vertical)
	{
		if (System.Windows.Forms.ProgressBarRenderer.IsSupported)
		{
			if (vertical)
			{
				System.Windows.Forms.ProgressBarRenderer.DrawVerticalBar(graphics, bounds);
				System.Drawing.Rectangle verticalInner = System.Drawing.Rectangle.Inflate(bounds, -2, -2);
				// The chunk height is two fifths of the inner height, anchored at the bottom. An
				// inner height of 50 gives 20 px.
				System.Windows.Forms.ProgressBarRenderer.DrawVerticalChunks(graphics, new System.Drawing.Rectangle(verticalInner.X, verticalInner.Bottom - verticalInner.Height * 2 / 5, verticalInner.Width, verticalInner.Height * 2 / 5));
				return;
			}
			System.Windows.Forms.ProgressBarRenderer.DrawHorizontalBar(graphics, bounds);
			System.Drawing.Rectangle horizontalInner = System.Drawing.Rectangle.Inflate(bounds, -2, -2);
			System.Windows.Forms.ProgressBarRenderer.DrawHorizontalChunks(graphics, new System.Drawing.Rectangle(horizontalInner.X, horizontalInner.Y, horizontalInner.Width * 2 / 5, horizontalInner.Height));
		}
		else
		{
			graphics.FillRectangle(System.Drawing.SystemBrushes.Window, bounds);
			System.Windows.Forms.ControlPaint.DrawBorder3D(graphics, bounds, System.Windows.Forms.Border3DStyle.SunkenOuter);
			// The classic fallback fills the same two fifths with Highlight. An inner width of 100
			// gives a 40-px bar.
			graphics.FillRectangle(System.Drawing.SystemBrushes.Highlight, new System.Drawing.Rectangle(bounds.X + 2, bounds.Y + 2, (bounds.Width - 4) * 2 / 5, bounds.Height - 4));
		}
	}
	/// <summary>
	/// Always drawn horizontal: a 4-px track centred vertically and 6 px in from each side, with a
	/// 10-px thumb at the left end. With a height of 30, the track sits at Y+13 and the thumb at
	/// Y+5 with height 20.
	/// </summary>
	private static void DrawTrackBar(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds)
	{
		System.Drawing.Rectangle trackBounds = new System.Drawing.Rectangle(bounds.X + 6, bounds.Y + bounds.Height / 2 - 2, System.Math.Max(bounds.Width - 12, 1), 4);
		System.Drawing.Rectangle thumbBounds = new System.Drawing.Rectangle(bounds.X + 6, bounds.Y + System.Math.Max(bounds.Height / 2 - 10, 0), 10, System.Math.Min(20, bounds.Height));
		if (System.Windows.Forms.TrackBarRenderer.IsSupported)
		{
			System.Windows.Forms.TrackBarRenderer.DrawHorizontalTrack(graphics, trackBounds);
			System.Windows.Forms.TrackBarRenderer.DrawHorizontalThumb(graphics, thumbBounds, System.Windows.Forms.VisualStyles.TrackBarThumbState.Normal);
		}
		else
		{
			System.Windows.Forms.ControlPaint.DrawBorder3D(graphics, trackBounds, System.Windows.Forms.Border3DStyle.Sunken);
			graphics.FillRectangle(System.Drawing.SystemBrushes.Control, thumbBounds);
			System.Windows.Forms.ControlPaint.DrawBorder3D(graphics, thumbBounds, System.Windows.Forms.Border3DStyle.Raised);
		}
	}
	/// <summary>
	/// Draws one selected tab, at most 60 px wide, above a page. The page starts one pixel higher
	/// than the tab's bottom so the two join.
	/// </summary>
	private static void DrawTabControl(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, FontHandle font)
	{
		// The tab height is capped at the item height, and the page height never drops below 1.
		int tabHeight = System.Math.Min(font.GetLineHeight() + 6, bounds.Height);
		System.Drawing.Rectangle pageBounds = new System.Drawing.Rectangle(bounds.X, bounds.Y + tabHeight - 1, bounds.Width, System.Math.Max(bounds.Height - tabHeight + 1, 1));
		System.Drawing.Rectangle tabBounds = new System.Drawing.Rectangle(bounds.X + 2, bounds.Y, System.Math.Min(60, bounds.Width - 2), tabHeight);
		if (System.Windows.Forms.TabRenderer.IsSupported)
		{
			System.Windows.Forms.TabRenderer.DrawTabPage(graphics, pageBounds);
			System.Windows.Forms.TabRenderer.DrawTabItem(graphics, tabBounds, System.Windows.Forms.VisualStyles.TabItemState.Selected);
			font.DrawTextInRectangle(graphics, StringTable.epw(2071055186), tabBounds, System.Drawing.SystemColors.ControlText, System.Windows.Forms.TextFormatFlags.HorizontalCenter | System.Windows.Forms.TextFormatFlags.NoPrefix | System.Windows.Forms.TextFormatFlags.SingleLine | System.Windows.Forms.TextFormatFlags.VerticalCenter);
		}
		else
		{
			System.Windows.Forms.ControlPaint.DrawBorder3D(graphics, pageBounds, System.Windows.Forms.Border3DStyle.Raised);
			// The fallback tab border leaves out its bottom side so it merges into the raised page
			// border.
			System.Windows.Forms.ControlPaint.DrawBorder3D(graphics, tabBounds, System.Windows.Forms.Border3DStyle.Raised, System.Windows.Forms.Border3DSide.Left | System.Windows.Forms.Border3DSide.Top | System.Windows.Forms.Border3DSide.Right);
			font.DrawTextInRectangle(graphics, StringTable.epw(2071055186), tabBounds, System.Drawing.SystemColors.ControlText, System.Windows.Forms.TextFormatFlags.HorizontalCenter | System.Windows.Forms.TextFormatFlags.NoPrefix | System.Windows.Forms.TextFormatFlags.SingleLine | System.Windows.Forms.TextFormatFlags.VerticalCenter);
		}
	}
	/// <summary>
	/// The low five style bits give the static kind, and bit 0x1000 adds a sunken border before the
	/// content. Kinds 3 and 14 draw images, 4 to 9 draw fills or outlines, 16 to 18 draw etched
	/// lines, and 10, 13 and 15 draw placeholders. All other kinds draw text.
	/// </summary>
	private static void DrawStatic(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, DialogItemRecord item, string text, FontHandle font, System.Drawing.Color textColor, System.Func<ResourceId, bool, System.Drawing.Image> imageProvider)
	{
		uint style = item.__nd4d55e3859781deaa17ed230();
		uint kind = style & 31u;
		if ((style & 4096u) != 0u) { System.Windows.Forms.ControlPaint.DrawBorder3D(graphics, bounds, System.Windows.Forms.Border3DStyle.SunkenOuter); }
		switch (kind)
		{
			case 3u:
			case 14u:
				{
					// The provider is called only when both Primary and the provider are non-null,
					// and receives true for kind 3. A null result falls through to the
					// placeholder.
					System.Drawing.Image image = item.Primary() != null && imageProvider != null ? imageProvider(item.Primary(), kind == 3u) : null;
					if (image == null)
					{
						// The kind 3 placeholder is at least 32 by 32 even when the item is
						// smaller. Its label is a table prefix followed by the name of Primary.
						System.Drawing.Rectangle placeholderBounds = kind == 3u ? new System.Drawing.Rectangle(bounds.X, bounds.Y, System.Math.Max(bounds.Width, 32), System.Math.Max(bounds.Height, 32)) : bounds;
						DrawPlaceholder(graphics, placeholderBounds, (kind == 3u ? StringTable.epw(2071055178) : StringTable.epw(2071055172)) + ValueConversions.GetNameText(item.Primary()), font);
						break;
					}
					System.Drawing.Size imageSize = image.Size;
					// Kind 3 without bit 0x800 is capped at 32 by 32, and any image wider than 32
					// is forced to exactly 32 by 32. A 48 by 16 image therefore draws at 32 by 32,
					// while kind 14 keeps its native size.
					if (kind == 3u && (style & 2048u) == 0u)
					{
						imageSize = new System.Drawing.Size(System.Math.Min(imageSize.Width, 32), System.Math.Min(imageSize.Height, 32));
						if (image.Width > 32) { imageSize = new System.Drawing.Size(32, 32); }
					}
					// Bit 0x200 centres the image in the bounds; otherwise it goes at the top-left
					// corner. It is scaled to imageSize, not clipped.
					System.Drawing.Point imageLocation = (style & 512u) != 0u ? new System.Drawing.Point(bounds.X + (bounds.Width - imageSize.Width) / 2, bounds.Y + (bounds.Height - imageSize.Height) / 2) : bounds.Location;
					// The interpolation mode is set on the caller's Graphics and stays set after
					// this call.
					graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
					graphics.DrawImage(image, new System.Drawing.Rectangle(imageLocation, imageSize));
					break;
				}
			case 4u:
				graphics.FillRectangle(System.Drawing.SystemBrushes.ControlDarkDark, bounds);
				break;
			case 5u:
				graphics.FillRectangle(System.Drawing.SystemBrushes.ControlDark, bounds);
				break;
			case 6u:
				graphics.FillRectangle(System.Drawing.SystemBrushes.ControlLightLight, bounds);
				break;
			case 7u:
				// Width and height are reduced by 1 so the one-pixel outline stays inside bounds.
				graphics.DrawRectangle(System.Drawing.SystemPens.ControlDarkDark, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
				break;
			case 8u:
				graphics.DrawRectangle(System.Drawing.SystemPens.ControlDark, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
				break;
			case 9u:
				graphics.DrawRectangle(System.Drawing.SystemPens.ControlLightLight, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
				break;
			case 16u:
				// A dark line over a light line gives a two-pixel etched horizontal rule; kind 17
				// below does the same vertically.
				graphics.DrawLine(System.Drawing.SystemPens.ControlDark, bounds.X, bounds.Y, bounds.Right - 1, bounds.Y);
				graphics.DrawLine(System.Drawing.SystemPens.ControlLightLight, bounds.X, bounds.Y + 1, bounds.Right - 1, bounds.Y + 1);
				break;
			case 17u:
				graphics.DrawLine(System.Drawing.SystemPens.ControlDark, bounds.X, bounds.Y, bounds.X, bounds.Bottom - 1);
				graphics.DrawLine(System.Drawing.SystemPens.ControlLightLight, bounds.X + 1, bounds.Y, bounds.X + 1, bounds.Bottom - 1);
				break;
			case 18u:
				System.Windows.Forms.ControlPaint.DrawBorder3D(graphics, bounds, System.Windows.Forms.Border3DStyle.Etched);
				break;
			case 10u:
			case 13u:
			case 15u:
				DrawPlaceholder(graphics, bounds, kind == 15u ? StringTable.epw(2071055230) : StringTable.epw(2071055159), font);
				break;
			default:
				// Reached by kinds 0, 1, 2, 11 and 12, and by any kind not listed above. Unlisted
				// kinds wrap left-aligned, while 11 and 12 stay on one line.
				System.Windows.Forms.TextFormatFlags flags = System.Windows.Forms.TextFormatFlags.Default;
				switch (kind)
				{
					case 1u: flags |= System.Windows.Forms.TextFormatFlags.HorizontalCenter | System.Windows.Forms.TextFormatFlags.WordBreak; break;
					case 2u: flags |= System.Windows.Forms.TextFormatFlags.Right | System.Windows.Forms.TextFormatFlags.WordBreak; break;
					case 11u:
					case 12u: flags |= System.Windows.Forms.TextFormatFlags.SingleLine; break;
					default: flags |= System.Windows.Forms.TextFormatFlags.WordBreak; break;
				}
				// Bit 0x200 centres vertically, and bit 0x80 below keeps ampersands literal.
				if ((style & 512u) != 0u) { flags |= System.Windows.Forms.TextFormatFlags.VerticalCenter; }
				if ((style & 128u) != 0u) { flags |= System.Windows.Forms.TextFormatFlags.NoPrefix; }
				// Field 0xC000 chooses the truncation: 0x4000 end ellipsis, 0x8000 path ellipsis,
				// 0xC000 word ellipsis, and 0 none.
				switch (style & 49152u)
				{
					case 16384u: flags |= System.Windows.Forms.TextFormatFlags.EndEllipsis; break;
					case 32768u: flags |= System.Windows.Forms.TextFormatFlags.PathEllipsis; break;
					case 49152u: flags |= System.Windows.Forms.TextFormatFlags.WordEllipsis; break;
				}
				font.DrawTextInRectangle(graphics, text, bounds, textColor, flags);
				break;
		}
	}
	/// <summary>
	/// Marks an item that is not rendered for real, using a translucent hatch, a dotted one-pixel
	/// border and a small centred label. Every GDI object it creates is disposed before returning.
	/// </summary>
	public static void DrawPlaceholder(System.Drawing.Graphics graphics, System.Drawing.Rectangle bounds, string text, FontHandle font)
	{
		// The hatch colour is ControlDark at alpha 60 of 255 over a transparent background, so
		// what lies underneath stays visible.
		using (System.Drawing.Drawing2D.HatchBrush hatchBrush = new System.Drawing.Drawing2D.HatchBrush(System.Drawing.Drawing2D.HatchStyle.BackwardDiagonal, System.Drawing.Color.FromArgb(60, System.Drawing.SystemColors.ControlDark), System.Drawing.Color.Transparent))
		{ graphics.FillRectangle(hatchBrush, bounds); }
		using (System.Drawing.Pen borderPen = new System.Drawing.Pen(System.Drawing.SystemColors.ControlDark) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dot }) { graphics.DrawRectangle(borderPen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1); }
		// The label uses a 7-point font from the message box family through TextRenderer, not the
		// item's FontHandle, and wraps long labels.
		using (System.Drawing.Font smallFont = new System.Drawing.Font(System.Drawing.SystemFonts.MessageBoxFont.FontFamily, 7f)) { System.Windows.Forms.TextRenderer.DrawText(graphics, text, smallFont, bounds, System.Drawing.SystemColors.ControlDarkDark, System.Windows.Forms.TextFormatFlags.HorizontalCenter | System.Windows.Forms.TextFormatFlags.NoPrefix | System.Windows.Forms.TextFormatFlags.VerticalCenter | System.Windows.Forms.TextFormatFlags.WordBreak); }
	}
}
