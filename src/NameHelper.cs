using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Class-name normalisation and the preview bitmap of a Delphi form: the form with a title bar and
/// every component drawn at its stored bounds, with one frame per drawn node for hit testing.
/// </summary>
internal static class NameHelper
{
	private const int TitleHeight = 22;

	private const int IconSize = 28;

	/// <summary>
	/// Drops a unit qualifier, so a qualified class name compares equal to the plain one. Null
	/// gives an empty string.
	/// </summary>
	public static string StripUnitQualifier(string className)
	{
		if (className == null)
		{
			return string.Empty;
		}
		int dot = className.LastIndexOf('.');
		return (dot < 0) ? className : className.Substring(dot + 1);
	}

	/// <summary>
	/// The image is at least the form's stored width and height and large enough to show every
	/// direct child. Frames[0] is the form itself; children follow their parents, so the last
	/// frame that contains a point is the topmost component there.
	/// </summary>
	public static BitmapHolder RenderForm(ConfigNode form)
	{
		if (form == null)
		{
			throw new ArgumentNullException("form");
		}
		Size extent = GetChildExtent(form);
		int width = Math.Min(4096, Math.Max(120, Math.Max(form.GetIntAttribute(StringTable.epw(2071051789), 0), extent.Width + 8)));
		int height = Math.Min(4096, Math.Max(80, Math.Max(form.GetIntAttribute(StringTable.epw(2071051825), 0), extent.Height + 8 + TitleHeight)));
		BitmapHolder holder = new BitmapHolder();
		holder.Image = new Bitmap(width, height);
		Rectangle bounds = new Rectangle(0, 0, width, height);
		holder.Frames.Add(new Placement { Source = form, Bounds = bounds });
		using (Graphics graphics = Graphics.FromImage(holder.Image))
		using (Brush title = new SolidBrush(SystemColors.ActiveCaption))
		using (Brush titleText = new SolidBrush(SystemColors.ActiveCaptionText))
		{
			graphics.Clear(SystemColors.Control);
			graphics.FillRectangle(title, 0, 0, width, TitleHeight);
			graphics.DrawString(GetText(form), Control.DefaultFont, titleText, new RectangleF(4, 4, width - 8, TitleHeight - 4));
			graphics.DrawRectangle(SystemPens.ControlDarkDark, 0, 0, width - 1, height - 1);
			DrawChildren(graphics, holder, form, new Point(0, TitleHeight));
		}
		return holder;
	}

	private static void DrawChildren(Graphics graphics, BitmapHolder holder, ConfigNode parent, Point origin)
	{
		Region clip = graphics.Clip;
		for (int i = 0; i < parent.Children.Count; i++)
		{
			ConfigNode child = parent.Children[i];
			Rectangle rectangle = GetBounds(child);
			rectangle.Offset(origin);
			holder.Frames.Add(new Placement { Source = child, Bounds = rectangle });
			graphics.FillRectangle(SystemBrushes.Control, rectangle);
			graphics.DrawRectangle(SystemPens.ControlDark, rectangle.X, rectangle.Y, Math.Max(0, rectangle.Width - 1), Math.Max(0, rectangle.Height - 1));
			using (StringFormat format = new StringFormat { Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap })
			{
				graphics.DrawString(GetText(child), Control.DefaultFont, SystemBrushes.ControlText, new RectangleF(rectangle.X + 2, rectangle.Y + 2, Math.Max(0, rectangle.Width - 4), Math.Max(0, rectangle.Height - 4)), format);
			}
			// Children are clipped to their parent, as the controls would be.
			graphics.SetClip(rectangle, System.Drawing.Drawing2D.CombineMode.Intersect);
			DrawChildren(graphics, holder, child, rectangle.Location);
			graphics.Clip = clip.Clone();
		}
		clip.Dispose();
	}

	/// <summary>
	/// A component without a stored width is non-visual and is drawn as a small square.
	/// </summary>
	private static Rectangle GetBounds(ConfigNode node)
	{
		int size = (node.FindAttribute(StringTable.epw(2071051789)) == null) ? IconSize : 8;
		return new Rectangle(node.GetIntAttribute(StringTable.epw(2071051792), 0), node.GetIntAttribute(StringTable.epw(2071051803), 0), Math.Max(1, node.GetIntAttribute(StringTable.epw(2071051789), size)), Math.Max(1, node.GetIntAttribute(StringTable.epw(2071051825), size)));
	}

	private static Size GetChildExtent(ConfigNode node)
	{
		Size size = Size.Empty;
		for (int i = 0; i < node.Children.Count; i++)
		{
			Rectangle rectangle = GetBounds(node.Children[i]);
			size = new Size(Math.Max(size.Width, rectangle.Right), Math.Max(size.Height, rectangle.Bottom));
		}
		return size;
	}

	/// <summary>
	/// The caption when the component has one, else its name.
	/// </summary>
	private static string GetText(ConfigNode node)
	{
		string caption = node.GetStringAttribute(StringTable.epw(2071052237));
		return string.IsNullOrEmpty(caption) ? node.Description : caption;
	}
}
