/*
 * Wraps a native GDI font handle built from a dialog's font settings, and uses it to measure and
 * draw text through gdi32 and user32 calls. Create(DialogBase) turns the dialog's point size into
 * a pixel height for the screen DPI, then hands off to the private Create, which makes the handle
 * and reads its line height. MeasureText and DrawTextInRectangle each borrow a device context,
 * select the font, make one call and put back what was selected before. The instance owns the
 * handle: Dispose deletes it, after which measuring returns an empty size and drawing does
 * nothing.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

public sealed class FontHandle : IDisposable
{
	/// <summary>
	/// Mirrors the native RECT layout that DrawText takes by reference, so the field order must
	/// stay Left, Top, Right, Bottom.
	/// </summary>
	private struct TextRect
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;
	}

	/// <summary>
	/// GetTextMetrics fills this in place, so it must match the native wide-character text metrics
	/// layout field for field; only Height is read.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
	private struct TextMetrics
	{
		public int Height;
		public int Ascent;
		public int Descent;
		public int InternalLeading;
		public int ExternalLeading;
		public int AveCharWidth;
		public int MaxCharWidth;
		public int Weight;
		public int Overhang;
		public int DigitizedAspectX;
		public int DigitizedAspectY;
		public char FirstChar;
		public char LastChar;
		public char DefaultChar;
		public char BreakChar;
		public byte Italic;
		public byte Underlined;
		public byte StruckOut;
		public byte PitchAndFamily;
		public byte CharSet;
	}

	/// <summary>
	/// Receives the width and height from GetTextExtentPoint32, in the same order as the native
	/// SIZE.
	/// </summary>
	private struct TextSize
	{
		public int Width;
		public int Height;
	}

	/// <summary>
	/// Owned GDI handle; it is zero when creation failed or after Dispose, and the public measuring
	/// and drawing methods check for that.
	/// </summary>
	private IntPtr hFont;
	private readonly string fontName;
	/// <summary>
	/// Holds the negative pixel height passed to CreateFont, not a point size, so CreateUnderlined
	/// can pass it on unchanged.
	/// </summary>
	private readonly int size;
	private readonly int weight;
	private readonly byte italic;
	private readonly byte charSet;
	/// <summary>
	/// Pixel height of one line, taken from the font's metrics or derived from size when those are
	/// unavailable; never below 1.
	/// </summary>
	private int lineHeight;

	[DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
	private static extern IntPtr CreateFont(int cellHeight, int cellWidth, int escapement, int orientation, int weight, uint italic, uint underline, uint strikeOut, uint charSet, uint outputPrecision, uint clipPrecision, uint quality, uint pitchAndFamily, string faceName);

	[DllImport("gdi32.dll")]
	private static extern bool DeleteObject(IntPtr handle);

	[DllImport("gdi32.dll")]
	private static extern IntPtr SelectObject(IntPtr deviceContext, IntPtr handle);

	[DllImport("gdi32.dll")]
	private static extern int SetBkMode(IntPtr deviceContext, int mode);

	[DllImport("gdi32.dll")]
	private static extern int SetTextColor(IntPtr deviceContext, int color);

	[DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
	private static extern bool GetTextExtentPoint32(IntPtr deviceContext, string text, int length, out TextSize size);

	[DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
	private static extern bool GetTextMetrics(IntPtr deviceContext, out TextMetrics textMetric);

	[DllImport("user32.dll", CharSet = CharSet.Unicode)]
	private static extern int DrawText(IntPtr deviceContext, string text, int length, ref TextRect rect, uint format);

	private FontHandle(string fontName, int size, int weight, byte italic, byte charSet, IntPtr hFont, int lineHeight)
	{
		this.fontName = fontName;
		this.size = size;
		this.weight = weight;
		this.italic = italic;
		this.charSet = charSet;
		this.hFont = hFont;
		SetLineHeight(lineHeight);
	}

	public int GetLineHeight()
	{
		return lineHeight;
	}

	private void SetLineHeight(int value)
	{
		lineHeight = value;
	}

	/// <summary>
	/// Style bit 64 decides whether the dialog's own face and size are used; without it, or with no
	/// face name, a fixed fallback face at 8 points is used. Weight, italic and character set are
	/// copied only from a DialogTemplate.
	/// </summary>
	public static FontHandle Create(DialogBase content)
	{
		string text = content.GetFontName();
		int num = content.GetFontSize();
		int fontWeight = 400;
		byte fontItalic = 0;
		byte fontCharSet = 1;
		int num2;
		if ((content.GetStyle() & 64u) == 0u || string.IsNullOrEmpty(text))
		{
			text = StringTable.GetString(2071056389);
			num = 8;
		}
		else
		{
			if (content is DialogTemplate template)
			{
				fontWeight = template.FontWeight;
				fontItalic = (byte)(template.Italic ? 1 : 0);
				fontCharSet = template.CharSet;
			}
			// When bits 64 and 8 are both set and the requested face equals the fallback face,
			// another fixed face replaces it.
			if ((content.GetStyle() & 72u) == 72u && text.Equals(StringTable.GetString(2071056389), StringComparison.OrdinalIgnoreCase))
			{
				text = StringTable.GetString(2071056432);
			}
		}
		// Sizes outside 1 to 72 points fall back to 8.
		if (num <= 0 || num > 72)
		{
			num = 8;
		}
		int num3 = 96;
		try
		{
			// A Graphics for the zero window handle reads the screen's vertical DPI; any failure
			// keeps 96.
			using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
			{
				num3 = Math.Max(1, (int)Math.Round(graphics.DpiY));
			}
		}
		catch (Exception)
		{
			num3 = 96;
		}
		// Converts points to pixels, rounded to nearest, and negates the result so GDI matches
		// character height rather than cell height. For 8 points at 96 DPI: (8*96+36)/72 = 804/72
		// = 11, giving -11; at 120 DPI, 996/72 = 13, giving -13.
		num2 = -(int)(((long)num * (long)num3 + 36L) / 72L);
		// Only very small products round to zero, such as 1 point at 1 DPI, where (1+36)/72 = 0;
		// -11 is used instead.
		if (num2 == 0)
		{
			num2 = -11;
		}
		return Create(text, num2, fontWeight, fontItalic, 0, fontCharSet);
	}

	/// <summary>
	/// Builds a second, independent handle from the stored settings with underline on, which the
	/// caller must dispose separately. Because fontName holds the requested face, the fallback path
	/// in Create may run again.
	/// </summary>
	public FontHandle CreateUnderlined()
	{
		return Create(fontName, size, weight, italic, 1, charSet);
	}

	public SizeF GetAverageCharSize()
	{
		// The width is divided by 26 with integer division, plus one, then halved as a float: a
		// measured width of 156 gives (6+1)/2 = 3.5. The height is the line height, not the
		// measured height.
		Size textSize = MeasureText(StringTable.GetString(2071056429));
		return new SizeF((textSize.Width / 26 + 1) / 2f, GetLineHeight());
	}

	/// <summary>
	/// Returns Size.Empty for null or empty text or a zero handle. A 1x1 bitmap supplies a device
	/// context tied to no window, and negative extents are clamped to 0.
	/// </summary>
	public Size MeasureText(string text)
	{
		if (string.IsNullOrEmpty(text) || hFont == IntPtr.Zero)
		{
			return Size.Empty;
		}
		using (Bitmap image = new Bitmap(1, 1))
		using (Graphics graphics = Graphics.FromImage(image))
		{
			IntPtr hdc = graphics.GetHdc();
			try
			{
				// The previously selected object is kept so it can be put back before the context
				// is released.
				IntPtr hFont = SelectObject(hdc, this.hFont);
				GetTextExtentPoint32(hdc, text, text.Length, out var size);
				SelectObject(hdc, hFont);
				return new Size(Math.Max(size.Width, 0), Math.Max(size.Height, 0));
			}
			finally
			{
				// Runs in finally so the Graphics is released even if a native call throws.
				graphics.ReleaseHdc(hdc);
			}
		}
	}

	/// <summary>
	/// Holds the caller's HDC for the whole call, so nothing else may draw on that Graphics
	/// meanwhile. Null graphics, empty text or a zero handle draw nothing.
	/// </summary>
	public void DrawTextInRectangle(Graphics graphics, string text, Rectangle bounds, Color color, TextFormatFlags format)
	{
		if (string.IsNullOrEmpty(text) || hFont == IntPtr.Zero || graphics == null)
		{
			return;
		}
		IntPtr hdc = graphics.GetHdc();
		try
		{
			IntPtr hFont = SelectObject(hdc, this.hFont);
			// Mode 1 makes the background transparent; the old mode and text color are saved here
			// and restored after DrawText in reverse order.
			int num = SetBkMode(hdc, 1);
			int color2 = SetTextColor(hdc, ColorTranslator.ToWin32(color));
			TextRect rect = new TextRect
			{
				Left = bounds.X,
				Top = bounds.Y,
				Right = bounds.Right,
				Bottom = bounds.Bottom
			};
			// Without the calc-rect flag, DrawText only reads the rectangle as the layout and clip
			// area.
			DrawText(hdc, text, text.Length, ref rect, FormatFlags(format));
			SetTextColor(hdc, color2);
			SetBkMode(hdc, num);
			SelectObject(hdc, hFont);
		}
		finally
		{
			graphics.ReleaseHdc(hdc);
		}
	}

	public void DrawTextAt(Graphics graphics, string text, Point point, Color color)
	{
		// The height is the line height plus 2 and at least 3, so a line height of 13 gives 15;
		// NoPrefix keeps ampersands literal.
		DrawTextInRectangle(graphics, text, new Rectangle(point.X, point.Y, 4000, Math.Max(GetLineHeight(), 1) + 2), color, TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
	}

	/// <summary>
	/// A second call does nothing because the handle is zeroed after deletion.
	/// </summary>
	public void Dispose()
	{
		if (hFont != IntPtr.Zero)
		{
			DeleteObject(hFont);
			hFont = IntPtr.Zero;
		}
	}

	/// <summary>
	/// Tries the requested face first; if GDI returns no handle, it retries with the fallback face,
	/// weight 400 and character set 1, keeping height, italic and underline. If both fail, the
	/// instance is still returned with a zero handle, and measuring and drawing then do nothing.
	/// </summary>
	private static FontHandle Create(string fontName, int size, int weight, byte italic, byte underline, byte charSet)
	{
		IntPtr handle = CreateFont(size, 0, 0, 0, weight, italic, underline, 0u, charSet, 0u, 0u, 0u, 0u, fontName ?? string.Empty);
		if (handle == IntPtr.Zero)
		{
			handle = CreateFont(size, 0, 0, 0, 400, italic, underline, 0u, 1u, 0u, 0u, 0u, 0u, StringTable.GetString(2071056389));
		}
		// The default line height is the requested pixel height, so -11 gives 11; GetTextMetrics
		// replaces it when it succeeds with a positive Height.
		int lineHeight = Math.Max(1, -size);
		if (handle != IntPtr.Zero)
		{
			using (Bitmap image = new Bitmap(1, 1))
			using (Graphics graphics = Graphics.FromImage(image))
			{
				IntPtr hdc = graphics.GetHdc();
				try
				{
					IntPtr hFont = SelectObject(hdc, handle);
					if (GetTextMetrics(hdc, out var textMetric) && textMetric.Height > 0)
					{
						lineHeight = textMetric.Height;
					}
					SelectObject(hdc, hFont);
				}
				finally
				{
					graphics.ReleaseHdc(hdc);
				}
			}
		}
		// Stores the requested face, not the fallback, even when the fallback handle was used.
		return new FontHandle(fontName ?? string.Empty, size, weight, italic, charSet, handle, lineHeight);
	}

	/// <summary>
	/// Maps WinForms flags to native DrawText bits and drops any flag not listed; with no alignment
	/// bit the text is left and top aligned. HorizontalCenter wins over Right. NoPrefix |
	/// SingleLine gives 2048 | 32 = 2080.
	/// </summary>
	private static uint FormatFlags(TextFormatFlags format)
	{
		uint num = 0u;
		if ((format & TextFormatFlags.HorizontalCenter) != 0)
		{
			num |= 1u;
		}
		else if ((format & TextFormatFlags.Right) != 0)
		{
			num |= 2u;
		}
		if ((format & TextFormatFlags.VerticalCenter) != 0)
		{
			num |= 4u;
		}
		if ((format & TextFormatFlags.WordBreak) != 0)
		{
			num |= 16u;
		}
		if ((format & TextFormatFlags.SingleLine) != 0)
		{
			num |= 32u;
		}
		if ((format & TextFormatFlags.PathEllipsis) != 0)
		{
			num |= 16384u;
		}
		if ((format & TextFormatFlags.EndEllipsis) != 0)
		{
			num |= 32768u;
		}
		if ((format & TextFormatFlags.WordEllipsis) != 0)
		{
			num |= 262144u;
		}
		if ((format & TextFormatFlags.NoPrefix) != 0)
		{
			num |= 2048u;
		}
		return num;
	}
}
