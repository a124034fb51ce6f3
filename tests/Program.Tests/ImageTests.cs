/*
 * These tests drive the pixel editor's canvas with synthetic mouse events and check the pixels it
 * draws, its undo and redo, and the hotspot. They also write images through ResourceImageHelper
 * and IconCodec and read them back, replace an icon group from a file, and add a size from the
 * group editor's toolbar. Each canvas is an 8x8 transparent image, and Drawn turns it into a
 * string of opaque pixel coordinates so expected shapes can be written out. Temporary files use
 * unique names under the temp folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The pixel editor's canvas driven by mouse events, images written and read back through
/// ResourceImageHelper and IconCodec, and an icon group replaced from a file.
/// </summary>
public class ImageTests
{
    private static void Mouse(PixelSelectionBox box, string handler, int x, int y)
    {
        // The centre of image pixel (x, y) on screen, at whatever zoom and offset the box uses.
        RectangleF cell = box.GetOffsetRectangle(new RectangleF(x, y, 1, 1));
        // The casts to int round the centre down to a whole screen coordinate.
        MouseEventArgs args = new MouseEventArgs(MouseButtons.Left, 1, (int)(cell.X + cell.Width / 2), (int)(cell.Y + cell.Height / 2), 0);
        // The mouse handlers are protected on Control, so reflection calls them as if the window
        // had delivered the event.
        typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { args });
    }

    private static PixelSelectionBox Canvas(EditorTool tool)
    {
        PixelSelectionBox box = new PixelSelectionBox { Size = new Size(200, 200) };
        // The null second argument loads the image with no hotspot.
        box.LoadImage(new Bitmap(8, 8), null);
        box.Zoom = 1000;
        box.SetTool(tool);
        return box;
    }

    private static string Drawn(PixelSelectionBox box)
    {
        Bitmap image = box.GetBitmap();
        // Pixels are listed row by row (y outer, x inner) as "x,y" joined by spaces. Only pixels
        // with nonzero alpha count, and a blank image gives an empty string.
        return string.Join(" ", from y in Enumerable.Range(0, image.Height) from x in Enumerable.Range(0, image.Width) where image.GetPixel(x, y).A != 0 select x + "," + y);
    }

    private static Bitmap Sample()
    {
        // Sample is 5x3 and transparent except three opaque pixels, so Drawn gives "0,0 2,1 4,2"
        // for it.
        Bitmap image = new Bitmap(5, 3);
        image.SetPixel(0, 0, Color.Red);
        image.SetPixel(4, 2, Color.FromArgb(255, 0, 0, 255));
        image.SetPixel(2, 1, Color.FromArgb(255, 10, 200, 30));
        return image;
    }

    private static void AssertSamePixels(Bitmap expected, Bitmap actual)
    {
        Assert.Equal(expected.Size, actual.Size);
        // Fully transparent pixels compare equal whatever their hidden colour.
        Assert.Equal(PixelSelectionBox.GetPixels(expected).Select(p => p >> 24 == 0 ? 0 : p), PixelSelectionBox.GetPixels(actual).Select(p => p >> 24 == 0 ? 0 : p));
    }

    [Fact]
    public void LineIsDrawnUndoneAndRedone()
    {
        using (PixelSelectionBox box = Canvas(EditorTool.Line))
        {
            Mouse(box, "OnMouseDown", 0, 0);
            Mouse(box, "OnMouseMove", 3, 1);
            Mouse(box, "OnMouseUp", 3, 1);
            // The line from (0,0) to (3,1) rises one row across four columns and steps down at x =
            // 2.
            Assert.Equal("0,0 1,0 2,1 3,1", Drawn(box));
            Assert.True(box.CanUndo() && box.IsModified());

            // The whole stroke is one undo step, so a single Undo clears every pixel of it.
            box.Undo();
            Assert.Equal(string.Empty, Drawn(box));
            Assert.True(box.CanRedo());
            box.Redo();
            Assert.Equal("0,0 1,0 2,1 3,1", Drawn(box));
        }
    }

    [Fact]
    public void PasteIsUndoneAndRedone()
    {
        using (PixelSelectionBox box = Canvas(EditorTool.Line))
        {
            // A paste is its own undo step whatever tool is active. Redo brings back the three
            // opaque sample pixels.
            box.PasteImage(Sample());
            box.Undo();
            Assert.Equal(string.Empty, Drawn(box));
            box.Redo();
            Assert.Equal("0,0 2,1 4,2", Drawn(box));
        }
    }

    [Fact]
    public void ShapesAreOutlinesUnlessFilled()
    {
        using (PixelSelectionBox box = Canvas(EditorTool.Ellipse))
        {
            Mouse(box, "OnMouseDown", 0, 0);
            Mouse(box, "OnMouseMove", 4, 4);
            Mouse(box, "OnMouseUp", 4, 4);
            // A 5x5 circle: its centre pixels are skipped, its corners are outside.
            Assert.Equal("1,0 2,0 3,0 0,1 4,1 0,2 4,2 0,3 4,3 1,4 2,4 3,4", Drawn(box));

            // Undo first clears the ellipse, so Drawn then lists only the rectangle.
            box.Undo();
            box.SetTool(EditorTool.Rectangle);
            box.SetFillShapes(true);
            Mouse(box, "OnMouseDown", 1, 1);
            Mouse(box, "OnMouseMove", 2, 2);
            Mouse(box, "OnMouseUp", 2, 2);
            Assert.Equal("1,1 2,1 1,2 2,2", Drawn(box));
        }
    }

    [Fact]
    public void HotspotMoveIsUndoable()
    {
        using (PixelSelectionBox box = Canvas(EditorTool.Hotspot))
        {
            // Reloading sets the starting hotspot to (1,1). The tool moves the hotspot only once
            // it is enabled.
            box.LoadImage(new Bitmap(8, 8), new Point(1, 1));
            box.SetHotspotEnabled(true);
            // With the Hotspot tool, a mouse down alone moves the hotspot, and that move is an
            // undoable step.
            Mouse(box, "OnMouseDown", 5, 6);
            Assert.Equal(new Point(5, 6), box.GetHotspot());
            box.Undo();
            Assert.Equal(new Point(1, 1), box.GetHotspot());
        }
    }

    [Theory]
    [InlineData(ImageMagick.MagickFormat.Png, true)]
    [InlineData(ImageMagick.MagickFormat.Bmp, true)]
    [InlineData(ImageMagick.MagickFormat.Gif, true)]
    [InlineData(ImageMagick.MagickFormat.Tiff, true)]
    [InlineData(ImageMagick.MagickFormat.WebP, false)]
    public void ImageIsExportedAndImported(ImageMagick.MagickFormat format, bool lossless)
    {
        // The file extension is the format enum's name.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "." + format);
        using (Bitmap image = Sample())
        {
            ResourceImageHelper.SaveWithFormat(image, path, format);
            using (Bitmap loaded = ResourceImageHelper.LoadImageFile(path))
            {
                // WebP is saved lossy here, so its pixels are not compared and only the size is
                // checked.
                if (lossless)
                {
                    AssertSamePixels(image, loaded);
                }
                Assert.Equal(image.Size, loaded.Size);
            }
        }
        File.Delete(path);
    }

    [Fact]
    public void IconIsExportedAndImported()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ico");
        using (Bitmap image = Sample())
        {
            // One image is written as an .ico file by IconCodec and read back through the general
            // image loader.
            File.WriteAllBytes(path, IconCodec.WriteIconFile(new[] { ResourceImageHelper.CreateIconImage(image) }, false));
            using (Bitmap loaded = ResourceImageHelper.LoadImageFile(path))
            {
                AssertSamePixels(image, loaded);
            }
        }
        File.Delete(path);
    }

    /// <summary>
    /// What Resource > Replace runs on an icon group: its old images go, except those another
    /// group still lists.
    /// </summary>
    [Fact]
    public void ReplacedIconGroupDropsTheImagesNoOtherGroupLists()
    {
        ResourceDocument document = ResourceDocument.CreateEmpty();
        ResourceId icon = new ResourceId(Win32Resources.ResourceTypes.RT_ICON), group = new ResourceId(Win32Resources.ResourceTypes.RT_GROUP_ICON);
        IconImage2 image = ResourceImageHelper.CreateIconImage(Sample());
        // Icons 1 and 2 hold the same image data. Group 1, the target, lists both, and group 2
        // lists only icon 2.
        ResourceEntry5 own = document.AddEntry(icon, new ResourceId(1u), 1033, image.Data);
        ResourceEntry5 shared = document.AddEntry(icon, new ResourceId(2u), 1033, image.Data);
        ResourceEntry5 target = document.AddEntry(group, new ResourceId(1u), 1033, IconCodec.WriteIconFile(new[] { new KeyValuePair<ushort, IconImage2>(1, image), new KeyValuePair<ushort, IconImage2>(2, image) }, false));
        document.AddEntry(group, new ResourceId(2u), 1033, IconCodec.WriteIconFile(new[] { new KeyValuePair<ushort, IconImage2>(2, image) }, false));
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ico");
        File.WriteAllBytes(path, IconCodec.WriteIconFile(new[] { image }, false));

        // The target group's images are replaced by the single image from the file.
        FileSearch.SetIconFromFile(target, path);

        // Icon 1 was listed only by the target, so it is marked. Icon 2 is still listed by group 2
        // and stays live.
        Assert.True(own.IsMarked());
        Assert.False(shared.IsMarked());
        // The group's new data no longer names icon 1.
        Assert.DoesNotContain((ushort)1, IconCodec.ReadGroupIconIds(target.GetData()));
        File.Delete(path);
    }

    [Fact]
    public void IconGroupEditorAddsAStandardSizeFromItsToolbar()
    {
        ResourceDocument document = ResourceDocument.CreateEmpty();
        IconImage2 image = ResourceImageHelper.CreateIconImage(Sample());
        document.AddEntry(new ResourceId(Win32Resources.ResourceTypes.RT_ICON), new ResourceId(1u), 1033, image.Data);
        ResourceEntry5 group = document.AddEntry(new ResourceId(Win32Resources.ResourceTypes.RT_GROUP_ICON), new ResourceId(1u), 1033, IconCodec.WriteIconFile(new[] { new KeyValuePair<ushort, IconImage2>(1, image) }, false));
        using (Form form = new Form())
        {
            ResourceViewer viewer = new ResourceViewer { Dock = DockStyle.Fill };
            form.Controls.Add(viewer);
            form.Show();
            viewer.LoadResource(group);
            // The viewer is switched to tab kind 1, where the group editor's toolbar shows.
            // DoEvents lets the layout and toolbar settle before they are read.
            viewer.SelectTabKind(1);
            Application.DoEvents();

            ToolStrip toolbar = (ToolStrip)typeof(ResourceViewer).GetField("editorToolbar", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(viewer);
            // Single requires exactly one visible drop-down button on the toolbar and throws
            // otherwise. Its first item adds a standard size.
            ToolStripDropDownButton addSize = toolbar.Items.OfType<ToolStripDropDownButton>().Single(item => item.Available);
            addSize.DropDownItems[0].PerformClick();

            // The group now lists the original icon plus the one just added.
            Assert.Equal(2, IconCodec.ReadGroupIconIds(group.GetData()).Count());
        }
    }

    [Fact]
    public void JpegFlattensTransparencyOntoWhite()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
        using (Bitmap image = new Bitmap(4, 4))
        {
            // The bitmap is fully transparent, and JPEG stores no alpha.
            ResourceImageHelper.SaveWithFormat(image, path, ImageMagick.MagickFormat.Jpeg);
        }
        using (Bitmap decoded = ResourceImageHelper.LoadImageFile(path))
        {
            Color pixel = decoded.GetPixel(2, 2);
            // The pixel must come back opaque and close to white. The margin of 250 allows for
            // JPEG compression error.
            Assert.True(pixel.A == 255 && pixel.R > 250 && pixel.G > 250 && pixel.B > 250);
        }
        File.Delete(path);
    }
}
