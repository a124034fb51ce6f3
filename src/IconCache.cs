/*
 * Hands out small icons, each built once and kept in static dictionaries. Most getters pass an
 * identifier and a builder to one of two Create overloads. A Func<Image> builder yields a 16-pixel
 * image whose identifier is remembered. An Action<Graphics> painter is rendered twice, at 16 and
 * at 32 pixels, from the same drawing in a 16 by 16 coordinate space. GetCachedImage later turns a
 * handed-out image into a 32-pixel one: it tries an embedded resource first, then the pre-rendered
 * painter version, then a bicubic rescale.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;

public static partial class IconCache {

    /// <summary>
    /// Every cached image, by string key. The Func-based Create prefixes "32_", LoadIcon32 prefixes
    /// a StringTable string, and the painter-based Create and LoadFormImage use the identifier as
    /// given. A null value records a missing resource, a failed load or a null factory result, so a
    /// successful TryGetValue does not mean an image exists.
    /// </summary>
    private static readonly Dictionary<string, Image> instances = new Dictionary<string, Image>();
    /// <summary>
    /// Reverse map from a Func-built 16-pixel image to its identifier, used by GetCachedImage to
    /// find the embedded 32-pixel counterpart. Image does not override equality, so lookups match
    /// only the very object handed out.
    /// </summary>
    private static readonly Dictionary<Image, string> identifiers = new Dictionary<Image, string>();
    /// <summary>
    /// Maps each painter-drawn 16-pixel image to the 32-pixel rendering of the same painter; only
    /// the Action&lt;Graphics&gt; Create overload fills it.
    /// </summary>
    private static readonly Dictionary<Image, Image> icon32s = new Dictionary<Image, Image>();
    /// <summary>
    /// Cache of 32x32 rescales made by Scale32, keyed by source image, so each source is scaled at
    /// most once.
    /// </summary>
    private static readonly Dictionary<Image, Image> image32s = new Dictionary<Image, Image>();
    private static readonly Color blueColor = Color.FromArgb(40, 80, 150);
    private static readonly Color greenColor = Color.FromArgb(40, 140, 60);

    /// <summary>
    /// Each of these getters binds a StringTable identifier to a parameterless builder on
    /// IconDelegates.Instance. That selects the Func overload of Create, so the result is 16 pixels
    /// and its identifier is recorded for the later resource lookup.
    /// </summary>
    public static Image GetTickIcon()
        => Create(StringTable.GetString(2071033038), IconDelegates.Instance.CreateTickImage);

    public static Image GetPaperStackIcon()
        => Create(StringTable.GetString(2071006325), IconDelegates.Instance.CreatePaperStackImage);

    public static Image GetEraserIcon()
        => Create(StringTable.GetString(2071006222), IconDelegates.Instance.CreateEraserImage);

    public static Image GetKeyIcon()
        => Create(StringTable.GetString(2071006242), IconDelegates.Instance.CreateKeyImage);

    public static Image GetCrosshairIcon()
        => Create(StringTable.GetString(2071033059), IconDelegates.Instance.CreateCrosshairImage);

    public static Image GetGridIcon()
        => Create(StringTable.GetString(2071032863), IconDelegates.Instance.CreateGridImage);

    public static Image GetImageH()
        => Create(StringTable.GetString(2071032843), IconDelegates.Instance.CreateImageH);

    public static Image GetImageI()
        => Create(StringTable.GetString(2071032919), IconDelegates.Instance.CreateImageI);

    public static Image GetImageJ()
        => Create(StringTable.GetString(2071032907), IconDelegates.Instance.CreateImageJ);

    public static Image GetImageK()
        => Create(StringTable.GetString(2071006274), IconDelegates.Instance.CreateImageK);

    public static Image GetImageL()
        => Create(StringTable.GetString(2071006605), IconDelegates.Instance.CreateImageL);

    public static Image GetImageM()
        => Create(StringTable.GetString(2071006617), IconDelegates.Instance.CreateImageM);

    public static Image GetImageN()
        => Create(StringTable.GetString(2071032934), IconDelegates.Instance.CreateImageN);

    public static Image GetImageO()
        => Create(StringTable.GetString(2071033234), IconDelegates.Instance.CreateImageO);

    /// <summary>
    /// Returns x unchanged when it is null or y is false. Otherwise the order is: the embedded
    /// resource for x's recorded identifier, then the painter rendering in icon32s, then a cached
    /// 32x32 rescale. For example, the tick image has an identifier; if no resource matches, it has
    /// no icon32s entry either and ends in Scale32, as does any image not produced by this class.
    /// </summary>
    public static Image GetCachedImage(Image x, bool y) {
        if (x == null || !y)
            return x;
        if (identifiers.TryGetValue(x, out string identifier)) {
            // LoadIcon32 returns null when no resource exists, letting the later fallbacks apply.
            Image t = LoadIcon32(identifier);
            if (t != null)
                return t;
        }
        if (icon32s.TryGetValue(x, out var cache))
            return cache;
        return Scale32(x);
    }

    /// <summary>
    /// Builds at most once per identifier. Even a null factory result is cached, so the factory is
    /// not called again. Only non-null images get a reverse entry, since null cannot be a
    /// dictionary key.
    /// </summary>
    private static Image Create(string identifier, Func<Image> factory)
    {
        // The prefix keeps these entries apart from the bare-identifier keys used by the painter
        // overload and LoadFormImage.
        string key = "32_" + identifier;
        if (!instances.TryGetValue(key, out var instance)) {
            instance = factory();
            instances[key] = instance;
            if (instance != null)
                identifiers[instance] = identifier;
        }
        return instance;
    }

    /// <summary>
    /// Looks in the executing assembly's manifest for a resource named prefix + identifier +
    /// suffix, both taken from StringTable. A hit and a miss are both cached, so the assembly is
    /// searched once per identifier.
    /// </summary>
    private static Image LoadIcon32(string identifier)
    {
        string key = StringTable.GetString(2071033264) + identifier;
        if (instances.TryGetValue(key, out var cache))
            return cache;
        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                StringTable.GetString(2071033274) + identifier + StringTable.GetString(2071050312))) {
            // GetManifestResourceStream gives null for an unknown name; caching that null stops
            // repeated searches.
            if (stream == null) {
                instances[key] = null;
                return null;
            }
            // Image.FromStream needs its stream open for the image's lifetime, so the pixels are
            // copied into a new 32-bit ARGB bitmap that outlives both the source and the stream
            // disposed here. The copy keeps the resource's own dimensions; nothing here forces 32
            // pixels.
            using (Image source = Image.FromStream(stream)) {
                Bitmap bitmap = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.DrawImage(source, 0, 0, source.Width, source.Height);
                cache = bitmap;
            }
        }
        instances[key] = cache;
        return cache;
    }

    /// <summary>
    /// Rescales any image to a fixed 32x32 square, ignoring aspect ratio: a 16x24 source is
    /// stretched by 2 horizontally and about 1.33 vertically.
    /// </summary>
    private static Image Scale32(Image x)
    {
        if (!image32s.TryGetValue(x, out var cache)) {
            Bitmap bitmap = new Bitmap(32, 32);
            using (Graphics g = Graphics.FromImage(bitmap)) {
                // Bicubic interpolation with a half-pixel offset gives a smoother enlargement of
                // small icons than the default modes.
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawImage(x, new Rectangle(0, 0, 32, 32));
            }
            cache = bitmap;
            image32s[x] = cache;
        }
        return cache;
    }

    /// <summary>
    /// Shares GetImageN's cache entry, so both getters return the same object.
    /// </summary>
    public static Image GetDocumentIcon()
        => GetImageN();

    /// <summary>
    /// Tries the MainForm resource named "Plus" first; a missing or unloadable entry is cached as
    /// null and Resources2.Bitmap15 is returned instead.
    /// </summary>
    public static Image GetFallbackIcon()
        => LoadFormImage("Plus") ?? Resources2.Bitmap15;

    /// <summary>
    /// Paint* members and the private static painters below take a Graphics, so these getters use
    /// the overload that renders at both 16 and 32 pixels.
    /// </summary>
    public static Image GetRefreshIcon()
        => Create(StringTable.GetString(2071033337), IconDelegates.Instance.PaintRefresh);

    public static Image GetCloseIcon()
        => Create(StringTable.GetString(2071033324), IconDelegates.Instance.PaintClose);

    public static Image GetAddIcon()
        => Create(StringTable.GetString(2071033111), IconDelegates.Instance.PaintAdd);

    public static Image GetRemoveIcon()
        => Create(StringTable.GetString(2071033114), IconDelegates.Instance.PaintRemove);

    public static Image GetInfoIcon()
        => Create(StringTable.GetString(2071033096), IconDelegates.Instance.CreateInfoImage);

    public static Image GetSearchIcon()
        => Create(StringTable.GetString(2071033123), Image2);

    public static Image GetSaveIcon()
        => Create(StringTable.GetString(2071033168), IconDelegates.Instance.PaintSave);

    public static Image GetOpenIcon()
        => Create(StringTable.GetString(2071033157), IconDelegates.Instance.PaintOpen);

    /// <summary>
    /// These literal identifiers are the cache keys themselves. Up draws a square with arrows
    /// toward two opposite corners; Down draws boxed "@#" text.
    /// </summary>
    public static Image GetZoomInIcon()
        => Create("Up", Up);

    public static Image GetZoomOutIcon()
        => Create("Down", Down);

    public static Image GetPrintIcon()
        => Create(StringTable.GetString(2071033199), Right);

    public static Image GetLinkIcon()
        => Create(StringTable.GetString(2071033490), IdaPro);

    public static Image GetLockIcon()
        => Create(StringTable.GetString(2071033479), Check);

    public static Image GetUnlockIcon()
        => Create(StringTable.GetString(2071033483), GreenArrow);

    public static Image GetWarningIcon()
        => Create(StringTable.GetString(2071006493), IconDelegates.Instance.CreateWarningImage);

    public static Image GetErrorIcon()
        => Create(StringTable.GetString(2071006667), IconDelegates.Instance.CreateErrorImage);

    public static Image GetSettingsIcon()
        => Create(StringTable.GetString(2071033534), IconDelegates.Instance.PaintSettings);

    public static Image GetUserIcon()
        => Create(StringTable.GetString(2071033511), IconDelegates.Instance.PaintUser);

    public static Image GetHomeIcon()
        => Create(StringTable.GetString(2071033514), IconDelegates.Instance.PaintHome);

    public static Image GetFolderIcon()
        => Create(StringTable.GetString(2071033567), IconDelegates.Instance.PaintFolder);

    public static Image GetCopyIcon()
        => Create(StringTable.GetString(2071055431), Token);

    public static Image GetTableIcon()
        => Create(StringTable.GetString(2071033549), Accordion);

    /// <summary>
    /// GetInsertIcon below reuses this GLibrary entry, so it returns the same object.
    /// </summary>
    public static Image GetDeleteIcon()
        => Create("Library", Library);

    public static Image GetPasteIcon()
        => Create("GLibrary", GLibrary);

    public static Image GetRedoIcon()
        => Create(StringTable.GetString(2071033577), IconDelegates.Instance.PaintRedo);

    public static Image GetUndoIcon()
        => Create(StringTable.GetString(2071033372), IconDelegates.Instance.PaintUndo);

    public static Image GetForwardIcon()
        => Create(StringTable.GetString(2071033351), IconDelegates.Instance.PaintForward);

    public static Image GetBackIcon()
        => Create("Language", Language);

    public static Image GetUpIcon()
        => Create("Cursor", Cursor);

    public static Image GetDownIcon()
        => Create(StringTable.GetString(2071033385), IconDelegates.Instance.PaintDown);

    public static Image GetEditIcon()
        => Create("Bitmap", Crosshair);

    public static Image GetMailIcon()
        => Create("Image", Grid);

    /// <summary>
    /// These getters return the very objects cached by the getters they call; they create no images
    /// of their own.
    /// </summary>
    public static Image GetExitIcon()
        => GetImageH();

    public static Image GetDeleteTypeIcon()
        => GetImageI();

    public static Image GetNewResourceIcon()
        => GetImageJ();

    public static Image GetStringsIcon()
        => GetImageK();

    public static Image GetDeleteAllIcon()
        => GetImageL();

    public static Image GetInsertIcon()
        => GetPasteIcon();

    // Programmatic icons

    private static void Library(Graphics g) {
        // Brown stroke from the upper right toward the centre, then a green tapered polygon
        // continuing down to the corner at (1, 15).
        Pen pen = new Pen(Color.SaddleBrown, 2.5f);
        Brush brush = new SolidBrush(greenColor);
        g.DrawLine(pen, 14, 2, 8, 8);
        g.FillPolygon(brush, new PointF[] {
                new PointF(9, 7), new PointF(5, 11), new PointF(1, 15),
                new PointF(6, 13), new PointF(10, 9)});
        brush.Dispose();
        pen.Dispose();
    }

    private static void GLibrary(Graphics g) {
        // Moving the origin to the icon centre and tilting it by -40 degrees lets the shape be
        // drawn in coordinates centred on zero.
        g.TranslateTransform(8, 8);
        g.RotateTransform(-40f);
        Brush color1 = new SolidBrush(Color.FromArgb(240, 140, 160));
        Brush color2 = new SolidBrush(Color.WhiteSmoke);
        Pen pen = new Pen(blueColor, 1);
        // The two fills come before the single 12x7 outline, so the outline stays visible over the
        // pale and pink halves.
        g.FillRectangle(color2, -6, -3.5f, 5, 7);
        g.FillRectangle(color1, -1, -3.5f, 7, 7);
        g.DrawRectangle(pen, -6, -3.5f, 12, 7);
        pen.Dispose();
        color2.Dispose();
        color1.Dispose();
        g.ResetTransform();
    }

    private static void Language(Graphics g) {
        Pen pen = new Pen(blueColor, 1.2f);
        Brush brush = new SolidBrush(greenColor);
        // Only the rectangle is drawn tilted; ResetTransform runs before the ellipse, so the green
        // dot is drawn without the -30 degree rotation.
        g.TranslateTransform(7, 8);
        g.RotateTransform(-30f);
        g.DrawRectangle(pen, -4, -4, 8, 9);
        g.ResetTransform();
        g.FillEllipse(brush, 11, 9, 4, 6);
        pen.Dispose();
        brush.Dispose();
    }

    private static void Cursor(Graphics g) {
        // Blue dot at the upper right, a blue stroke from it toward the centre, and a thinner
        // green tip continuing to the lower left.
        Pen gray = new Pen(blueColor, 2);
        Pen green = new Pen(greenColor, 1.5f);
        Brush begBrush = new SolidBrush(blueColor);
        g.FillEllipse(begBrush, 10, 1, 5, 5);
        g.DrawLine(gray, 11, 5, 5, 11);
        g.DrawLine(green, 5, 11, 2, 14);
        gray.Dispose();
        green.Dispose();
        begBrush.Dispose();
    }

    private static void Crosshair(Graphics g) {
        Pen pen = new Pen(Color.Red, 1.5f);
        // A ring of diameter 10 centred on (8, 8), crossed by full-width vertical and horizontal
        // lines through the same centre.
        g.DrawEllipse(pen, 3, 3, 10, 10);
        g.DrawLine(pen, 8, 0, 8, 16);
        g.DrawLine(pen, 0, 8, 16, 8);
        pen.Dispose();
    }

    private static void Grid(Graphics g) {
        // Antialiasing is switched off so the one-pixel lines stay crisp. i takes the values 1, 8
        // and 15, giving three lines each way.
        g.SmoothingMode = SmoothingMode.None;
        Pen pen = new Pen(Color.Gray, 1);
        for (int i = 1; i <= 15; i += 7) {
            g.DrawLine(pen, i, 1, i, 15);
            g.DrawLine(pen, 1, i, 15, i);
        }
        pen.Dispose();
    }

    /// <summary>
    /// Reads an image by name from MainForm's component resources. Any exception, or an object that
    /// is not an Image, becomes null. The result, null included, is cached under the bare name, so
    /// each lookup is attempted once.
    /// </summary>
    private static Image LoadFormImage(string identifier)
    {
        if (instances.TryGetValue(identifier, out var instance))
            return instance;

        try {
            instance = new ComponentResourceManager(typeof(MainForm)).GetObject(identifier) as Image;
        }
        catch (Exception) {
            instance = null;
        }
        instances[identifier] = instance;
        return instance;
    }

    /// <summary>
    /// On first use this renders the 16-pixel image that is returned, plus a 32-pixel image kept in
    /// icon32s for GetCachedImage. The identifier is used as the key with no prefix.
    /// </summary>
    private static Image Create(string identifier, Action<Graphics> icon) {
        if (!instances.TryGetValue(identifier, out var instance)) {
            instance = Create(icon, 16);
            instances[identifier] = instance;
            icon32s[instance] = Create(icon, 32);
        }
        return instance;
    }

    /// <summary>
    /// Makes a transparent bitmap of the given size and lets the painter draw in 16-unit
    /// coordinates. For other sizes a uniform scale of size/16 is applied first: at 32 the factor
    /// is 2, so a point painted at (14, 2) lands on pixel (28, 4). Antialiasing is on unless a
    /// painter turns it off.
    /// </summary>
    private static Bitmap Create(Action<Graphics> icon, int size) {
        Bitmap bitmap = new Bitmap(size, size);
        using (Graphics g = Graphics.FromImage(bitmap)) {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            if (size != 16)
                g.ScaleTransform(size / 16f, size / 16f);
            icon(g);
        }
        return bitmap;
    }

    /// <summary>
    /// Fills a block arrow whose tip is at x = 1.5 and whose tail is at x = 14.5. If leftRight is
    /// false, the drawing is mirrored by x → 16 − x, moving the tip to 14.5. The mirror transforms
    /// are prepended, so they act inside the 16-unit space before Create's scaling.
    /// </summary>
    private static void ArrowRight(Graphics g, bool leftRight) {
        if (!leftRight) {
            g.TranslateTransform(16, 0);
            g.ScaleTransform(-1, 1);
        }
        var points = new PointF[] {
                new PointF(1.5f, 8), new PointF(8, 2), new PointF(8, 5.5f), new PointF(14.5f, 5.5f),
                new PointF(14.5f, 10.5f), new PointF(8, 10.5f), new PointF(8, 14)};
        Brush brush = new SolidBrush(Color.FromArgb(30, 110, 200));
        g.FillPolygon(brush, points);
        brush.Dispose();
    }

    /// <summary>
    /// An arc with a triangular head near its upper-left start. Here leftRight true mirrors the
    /// drawing, the reverse of ArrowRight's convention.
    /// </summary>
    private static void Go(Graphics g, bool leftRight) {
        Pen pen = new Pen(blueColor, 2);
        if (leftRight) {
            g.TranslateTransform(16, 0);
            g.ScaleTransform(-1, 1);
        }
        g.DrawArc(pen, 3, 4, 10, 9, 200, 250);
        var points = new PointF[] {
                new PointF(1, 4), new PointF(7, 4), new PointF(3, 9)};
        Brush brush = new SolidBrush(blueColor);
        g.FillPolygon(brush, points);
        brush.Dispose();
        pen.Dispose();
    }

    /// <summary>
    /// Gray square at the lower left, with a green arrow running from the upper right and ending
    /// inside the square.
    /// </summary>
    private static void Image2(Graphics g) {
        Pen pen = new Pen(Color.Gray, 1);
        Pen pen2 = new Pen(greenColor, 2);
        g.DrawRectangle(pen, 1.5f, 5.5f, 9, 9);
        pen2.EndCap = LineCap.ArrowAnchor;
        g.DrawLine(pen2, 14, 2, 6, 10);
        pen.Dispose();
        pen2.Dispose();
    }

    /// <summary>
    /// Magnifier made of a ring and a handle. If ok is null, the ring stays empty; false adds a
    /// horizontal bar, making a minus; true also adds a vertical bar, making a plus.
    /// </summary>
    private static void GitHub(Graphics g, bool? ok) {
        Pen pen = new Pen(blueColor, 1.6f);
        Pen search = new Pen(Color.FromArgb(90, 90, 90), 2.5f);
        g.DrawEllipse(pen, 1.5f, 1.5f, 9, 9);
        g.DrawLine(search, 9.5f, 9.5f, 14.5f, 14.5f);
        if (ok != null) {
            g.DrawLine(pen, 4, 6, 8, 6);
            if (ok.Value)
                g.DrawLine(pen, 6, 4, 6, 8);
        }
        search.Dispose();
        pen.Dispose();
    }

    /// <summary>
    /// The square frame is drawn before the arrow cap is set, so only the two diagonal strokes from
    /// the centre get arrowheads.
    /// </summary>
    private static void Up(Graphics g) {
        Pen pen = new Pen(blueColor, 1.5f);
        g.DrawRectangle(pen, 2.5f, 2.5f, 11, 11);
        pen.EndCap = LineCap.ArrowAnchor;
        g.DrawLine(pen, 8, 8, 4, 4);
        g.DrawLine(pen, 8, 8, 12, 12);
        pen.Dispose();
    }

    private static void Down(Graphics g) {
        // Text size is given in points. Create's scale transform still applies to text, so the
        // 32-pixel rendering doubles it along with the frame.
        Font font = new Font("Verdana", 6.5f, FontStyle.Bold);
        Brush brush = new SolidBrush(blueColor);
        Pen pen = new Pen(Color.Gray);
        g.DrawRectangle(pen, .5f, 2.5f, 15, 11);
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
        g.DrawString("@#", font, brush, 0.5f, 3);
        pen.Dispose();
        brush.Dispose();
        font.Dispose();
    }

    /// <summary>
    /// Arrow pointing right toward a gray vertical bar at x = 15.
    /// </summary>
    private static void Right(Graphics g) {
        Pen pen = new Pen(blueColor, 2);
        pen.EndCap = LineCap.ArrowAnchor;
        g.DrawLine(pen, 1, 8, 13, 8);
        g.DrawLine(Pens.Gray, 15, 2, 15, 14);
        pen.Dispose();
    }

    private static void IdaPro(Graphics g) {
        Pen pen = new Pen(Color.FromArgb(170, 60, 40), 2);
        // Starting at 300 degrees and sweeping 300 leaves a 60-degree gap centred on the top; the
        // arrow-capped stroke sits at the arc's start on the upper right.
        g.DrawArc(pen, 2.5f, 2.5f, 11, 11, 300, 300);
        pen.EndCap = LineCap.ArrowAnchor;
        g.DrawLine(pen, 12.5f, 4.5f, 13.5f, 1.5f);
        pen.Dispose();
    }

    private static void Check(Graphics g) {
        Pen pen = new Pen(greenColor, 2.4f);
        g.DrawLines(pen, new PointF[] {
                new PointF(2, 8), new PointF(6, 12), new PointF(14, 3)});
        pen.Dispose();
    }

    private static void GreenArrow(Graphics g) {
        // Solid green triangle pointing right.
        Brush brush = new SolidBrush(greenColor);
        g.FillPolygon(brush, new PointF[] {
                new PointF(4, 2), new PointF(14, 8), new PointF(4, 14)});
        brush.Dispose();
    }

    /// <summary>
    /// Triangle centred on (8, 8), rotated by x degrees about that centre.
    /// </summary>
    private static void Asterisk(Graphics g, float x) {
        g.TranslateTransform(8, 8);
        g.RotateTransform(x);
        Brush brush = new SolidBrush(blueColor);
        g.FillPolygon(brush, new PointF[] {
                new PointF(0, -6), new PointF(6, 4), new PointF(-6, 4)});
        brush.Dispose();
    }

    private static void Token(Graphics g) {
        // Thick gold diagonal, with a short dark segment continuing past its lower-left end.
        Pen gold = new Pen(Color.FromArgb(200, 140, 30), 3);
        Pen dark = new Pen(Color.FromArgb(60, 60, 60), 1.5f);
        g.DrawLine(gold, 13, 3, 5, 11);
        g.DrawLine(dark, 4, 12, 2, 14);
        gold.Dispose();
        dark.Dispose();
    }

    private static void Accordion(Graphics g) {
        Brush brush = new SolidBrush(blueColor);
        Pen pen = new Pen(Color.Gray);
        // Drawn in order: white panel, blue header band three units tall across its top, gray
        // outline, then a small box at the lower right.
        g.FillRectangle(Brushes.White, 1, 2, 14, 12);
        g.FillRectangle(brush, 1, 2, 14, 3);
        g.DrawRectangle(pen, 1.5f, 2.5f, 13, 11);
        g.DrawRectangle(pen, 9.5f, 9.5f, 4, 3);
        pen.Dispose();
        brush.Dispose();
    }

    private sealed partial class IconDelegates {
        /// <summary>
        /// Single shared instance whose methods the outer getters bind as delegates. Create*
        /// members return a finished 16-pixel image through Draw, while Paint* members are painters
        /// that the outer Create renders at both sizes.
        /// </summary>
        public static readonly IconDelegates Instance = new IconDelegates();

        private static readonly Color red = Color.FromArgb(200, 40, 40);
        private static readonly Color paper = Color.FromArgb(250, 250, 245);

        /// <summary>
        /// Renders at 16 pixels only. Images built this way have no icon32s entry, so their
        /// 32-pixel form comes from a resource or from Scale32.
        /// </summary>
        private static Image Draw(Action<Graphics> painter) => IconCache.Create(painter, 16);

        private static void Page(Graphics g, float x, float y, float w, float h) {
            // The paper fill comes before the gray outline. Later Page calls paint over earlier
            // ones, so the last page drawn is in front.
            using (Brush brush = new SolidBrush(paper))
                g.FillRectangle(brush, x, y, w, h);
            g.DrawRectangle(Pens.Gray, x, y, w, h);
        }

        private static void Cross(Graphics g, float x, float y, float size, float width) {
            using (Pen pen = new Pen(red, width)) {
                // Two diagonals spanning a size-by-size square starting at (x, y).
                g.DrawLine(pen, x, y, x + size, y + size);
                g.DrawLine(pen, x + size, y, x, y + size);
            }
        }

        private static void Plus(Graphics g, float x, float y, float size, float width) {
            using (Pen pen = new Pen(greenColor, width)) {
                // Strokes cross at the square's centre: Plus(g, 8, 8, 7, 2) puts the vertical at x
                // = 11.5 from y = 8 to 15.
                g.DrawLine(pen, x + size / 2, y, x + size / 2, y + size);
                g.DrawLine(pen, x, y + size / 2, x + size, y + size / 2);
            }
        }

        private static void Lines(Graphics g, float x, float y, float w, int count) {
            // Rows are 2.5 units apart: a count of 3 starting at y = 6.5 gives rows at 6.5, 9 and
            // 11.5.
            for (int i = 0; i < count; i++)
                g.DrawLine(Pens.SteelBlue, x, y + i * 2.5f, x + w, y + i * 2.5f);
        }

        private static void CurvedArrow(Graphics g, bool clockwise) {
            // Drawn for undo; redo is the mirror image.
            if (clockwise) {
                // Mirrors by x → 16 − x, moving the arc and its left-hand arrowhead to the right
                // side.
                g.TranslateTransform(16, 0);
                g.ScaleTransform(-1, 1);
            }
            using (Pen pen = new Pen(blueColor, 2))
                g.DrawArc(pen, 3, 4, 10, 9, 180, 250);
            using (Brush brush = new SolidBrush(blueColor))
                g.FillPolygon(brush, new PointF[] { new PointF(0.5f, 6), new PointF(6.5f, 6), new PointF(3.5f, 11) });
            g.ResetTransform();
        }

        private static void Circle(Graphics g, Color color, string text) {
            // A 14-unit disc, with bold white text centred in the same rectangle.
            using (Brush brush = new SolidBrush(color))
                g.FillEllipse(brush, 1, 1, 14, 14);
            using (Font font = new Font(FontFamily.GenericSansSerif, 8f, FontStyle.Bold, GraphicsUnit.Pixel))
            using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                g.DrawString(text, font, Brushes.White, new RectangleF(1, 1, 14, 14), format);
        }

        public Image CreateTickImage() => Draw(g => {
            // Three-point polyline forming a tick.
            using (Pen pen = new Pen(greenColor, 2.5f))
                g.DrawLines(pen, new PointF[] { new PointF(2, 8.5f), new PointF(6, 12.5f), new PointF(14, 3.5f) });
        });

        public Image CreatePaperStackImage() => Draw(g => {
            // Pages are drawn back to front, each two units further left and lower, with text rows
            // on the front page.
            Page(g, 5.5f, 1.5f, 9, 11);
            Page(g, 3.5f, 2.5f, 9, 11);
            Page(g, 1.5f, 3.5f, 9, 11);
            Lines(g, 3, 6.5f, 6, 3);
        });

        public Image CreateEraserImage() => Draw(g => {
            // Drawn about the centre and tilted by -45 degrees: a pink left part and a white right
            // part share one 12x6 outline.
            g.TranslateTransform(8, 8);
            g.RotateTransform(-45f);
            using (Brush brush = new SolidBrush(Color.FromArgb(230, 120, 140)))
                g.FillRectangle(brush, -6, -3, 7, 6);
            g.FillRectangle(Brushes.White, 1, -3, 5, 6);
            g.DrawRectangle(Pens.DimGray, -6, -3, 12, 6);
            g.ResetTransform();
        });

        public Image CreateKeyImage() => Draw(g => {
            // Ring for the bow, a shaft to the right edge, and two teeth hanging from the shaft.
            using (Pen pen = new Pen(Color.FromArgb(200, 150, 30), 2)) {
                g.DrawEllipse(pen, 1.5f, 4.5f, 6, 6);
                g.DrawLine(pen, 7.5f, 7.5f, 15, 7.5f);
                g.DrawLine(pen, 12, 7.5f, 12, 11);
                g.DrawLine(pen, 14.5f, 7.5f, 14.5f, 10);
            }
        });

        public Image CreateCrosshairImage() => Draw(g => {
            using (Pen pen = new Pen(blueColor, 1.2f)) {
                // Ring with four ticks; each tick stops short of the centre (at 6 and from 10),
                // leaving the middle open.
                g.DrawEllipse(pen, 3.5f, 3.5f, 9, 9);
                g.DrawLine(pen, 8, 0.5f, 8, 6);
                g.DrawLine(pen, 8, 10, 8, 15.5f);
                g.DrawLine(pen, 0.5f, 8, 6, 8);
                g.DrawLine(pen, 10, 8, 15.5f, 8);
            }
        });

        public Image CreateGridImage() => Draw(g => {
            // Crisp lines with no antialiasing: gray lines at 1, 8 and 15, then light gray lines
            // at 4 and 11 between them.
            g.SmoothingMode = SmoothingMode.None;
            g.FillRectangle(Brushes.White, 1, 1, 14, 14);
            for (int i = 1; i <= 15; i += 7) {
                g.DrawLine(Pens.Gray, i, 1, i, 15);
                g.DrawLine(Pens.Gray, 1, i, 15, i);
            }
            for (int i = 4; i <= 12; i += 7) {
                g.DrawLine(Pens.LightGray, i, 1, i, 15);
                g.DrawLine(Pens.LightGray, 1, i, 15, i);
            }
        });

        // Exit: a door with an arrow leaving it.
        public Image CreateImageH() => Draw(g => {
            // Brown door panel, gold knob, then a green arrow-capped line running to the right
            // edge.
            using (Brush brush = new SolidBrush(Color.FromArgb(150, 100, 60)))
                g.FillRectangle(brush, 2, 1, 7, 14);
            g.FillEllipse(Brushes.Gold, 6.5f, 7.5f, 1.5f, 1.5f);
            using (Pen pen = new Pen(greenColor, 2) { EndCap = LineCap.ArrowAnchor })
                g.DrawLine(pen, 8, 8, 15, 8);
        });

        // Delete type: a folder crossed out.
        public Image CreateImageI() => Draw(g => {
            // Folder painted first, then a red cross over the lower-right square from 7 to 15.
            PaintFolder(g);
            Cross(g, 7, 7, 8, 2);
        });

        // New resource: a page with a plus.
        public Image CreateImageJ() => Draw(g => {
            // Page with text rows, and a green plus over its lower-right corner.
            Page(g, 2.5f, 1.5f, 9, 12);
            Lines(g, 4, 4.5f, 6, 3);
            Plus(g, 8, 8, 7, 2);
        });

        // Strings: lines of text beside "ab".
        public Image CreateImageK() => Draw(g => {
            // Font size is in pixel units; text rows follow beneath at y = 10, 12.5 and 15.
            using (Font font = new Font(FontFamily.GenericSansSerif, 7f, FontStyle.Bold, GraphicsUnit.Pixel))
            using (Brush brush = new SolidBrush(blueColor))
                g.DrawString("ab", font, brush, 0, 0);
            Lines(g, 2, 10, 12, 3);
        });

        // Delete all: a stack of pages crossed out.
        public Image CreateImageL() => Draw(g => {
            // Two overlapping pages, with a red cross covering the lower right from 6 to 15.
            Page(g, 4.5f, 1.5f, 9, 10);
            Page(g, 2.5f, 3.5f, 9, 10);
            Cross(g, 6, 6, 9, 2);
        });

        // Open outside: a page with an arrow pointing out of it.
        public Image CreateImageM() => Draw(g => {
            // The arrow starts inside the page and ends at the upper-right corner, beyond the page
            // edge.
            Page(g, 1.5f, 3.5f, 10, 11);
            Lines(g, 3, 7, 6, 3);
            using (Pen pen = new Pen(greenColor, 2) { EndCap = LineCap.ArrowAnchor })
                g.DrawLine(pen, 7, 9, 14.5f, 1.5f);
        });

        // Document: a page with a folded corner and text lines.
        public Image CreateImageN() => Draw(g => {
            // The same five-point outline is filled and then stroked. The angled edge cuts the
            // top-right corner that the fold lines then mark.
            using (Brush brush = new SolidBrush(paper))
                g.FillPolygon(brush, new PointF[] { new PointF(2.5f, 0.5f), new PointF(10, 0.5f), new PointF(13.5f, 4), new PointF(13.5f, 15.5f), new PointF(2.5f, 15.5f) });
            g.DrawPolygon(Pens.Gray, new PointF[] { new PointF(2.5f, 0.5f), new PointF(10, 0.5f), new PointF(13.5f, 4), new PointF(13.5f, 15.5f), new PointF(2.5f, 15.5f) });
            // Fold mark: down from the top edge at x = 10, then across to the cut corner.
            g.DrawLines(Pens.Gray, new PointF[] { new PointF(10, 0.5f), new PointF(10, 4), new PointF(13.5f, 4) });
            Lines(g, 4.5f, 6.5f, 7, 4);
        });

        // Add item: a tree node with a plus.
        public Image CreateImageO() => Draw(g => {
            // L-shaped connector linking a parent block at the top left to a child block, with a
            // plus at the upper right.
            g.DrawLines(Pens.Gray, new PointF[] { new PointF(3.5f, 2), new PointF(3.5f, 11.5f), new PointF(7, 11.5f) });
            using (Brush brush = new SolidBrush(blueColor)) {
                g.FillRectangle(brush, 1, 1, 5, 4);
                g.FillRectangle(brush, 7, 9.5f, 4, 4);
            }
            Plus(g, 8, 1, 7, 2);
        });

        public void PaintRefresh(Graphics g) {
            // Arc starting at 330 degrees and sweeping 290 leaves a gap at the upper right, where
            // the filled triangle serves as its arrowhead.
            using (Pen pen = new Pen(greenColor, 2))
                g.DrawArc(pen, 2.5f, 2.5f, 11, 11, 330, 290);
            using (Brush brush = new SolidBrush(greenColor))
                g.FillPolygon(brush, new PointF[] { new PointF(15, 1), new PointF(15, 7), new PointF(9.5f, 5) });
        }

        public void PaintClose(Graphics g) {
            // Close, add and remove reuse the red Cross, the green Plus and a red bar, with
            // heavier strokes than the composite icons.
            Cross(g, 3, 3, 10, 2.5f);
        }

        public void PaintAdd(Graphics g) {
            Plus(g, 2, 2, 12, 3);
        }

        public void PaintRemove(Graphics g) {
            using (Pen pen = new Pen(red, 3))
                g.DrawLine(pen, 2, 8, 14, 8);
        }

        public Image CreateInfoImage() => Draw(g => Circle(g, blueColor, "i"));

        public void PaintSave(Graphics g) {
            // Blue body, white label area near the top, and a gray shutter at the bottom.
            using (Brush brush = new SolidBrush(blueColor))
                g.FillRectangle(brush, 1.5f, 1.5f, 13, 13);
            g.FillRectangle(Brushes.White, 4, 2, 8, 5);
            g.FillRectangle(Brushes.LightGray, 4, 10, 8, 4.5f);
        }

        public void PaintOpen(Graphics g) {
            // Darker back panel, then a lighter slanted front flap; only the back panel is
            // outlined.
            using (Brush back = new SolidBrush(Color.FromArgb(220, 180, 80)))
                g.FillRectangle(back, 1, 3, 12, 11);
            using (Brush front = new SolidBrush(Color.FromArgb(245, 210, 110)))
                g.FillPolygon(front, new PointF[] { new PointF(3.5f, 7), new PointF(15.5f, 7), new PointF(13, 14), new PointF(1, 14) });
            g.DrawRectangle(Pens.DarkGoldenrod, 1, 3, 12, 11);
        }

        public Image CreateWarningImage() => Draw(g => {
            // Triangle filled and then outlined; the exclamation mark is a bar from 5.5 to 10 and
            // a short dot stroke from 11.5 to 13.
            PointF[] triangle = new PointF[] { new PointF(8, 1), new PointF(15.5f, 14.5f), new PointF(0.5f, 14.5f) };
            using (Brush brush = new SolidBrush(Color.FromArgb(240, 190, 40)))
                g.FillPolygon(brush, triangle);
            g.DrawPolygon(Pens.DarkGoldenrod, triangle);
            using (Pen pen = new Pen(Color.Black, 1.8f)) {
                g.DrawLine(pen, 8, 5.5f, 8, 10);
                g.DrawLine(pen, 8, 11.5f, 8, 13);
            }
        });

        public Image CreateErrorImage() => Draw(g => {
            // Red disc with a white X inside the inner 6x6 square.
            using (Brush brush = new SolidBrush(red))
                g.FillEllipse(brush, 1, 1, 14, 14);
            using (Pen pen = new Pen(Color.White, 2)) {
                g.DrawLine(pen, 5, 5, 11, 11);
                g.DrawLine(pen, 11, 5, 5, 11);
            }
        });

        public void PaintSettings(Graphics g) {
            using (Pen pen = new Pen(Color.DimGray, 3)) {
                // Four bars at 0, 45, 90 and 135 degrees give eight spokes. Each pass resets after
                // drawing, so the rotations do not add up.
                for (int i = 0; i < 4; i++) {
                    g.TranslateTransform(8, 8);
                    g.RotateTransform(45f * i);
                    g.DrawLine(pen, 0, -7, 0, 7);
                    g.ResetTransform();
                }
            }
            // A solid disc then covers the spoke centres, and a white hole is punched in its
            // middle.
            g.FillEllipse(Brushes.DimGray, 3, 3, 10, 10);
            g.FillEllipse(Brushes.White, 6, 6, 4, 4);
        }

        public void PaintUser(Graphics g) {
            using (Brush brush = new SolidBrush(blueColor)) {
                // Head circle, then the upper half (180 to 360 degrees) of a 12x14 ellipse for the
                // shoulders.
                g.FillEllipse(brush, 5, 1, 6, 6);
                g.FillPie(brush, 2, 8, 12, 14, 180, 180);
            }
        }

        public void PaintHome(Graphics g) {
            // Red roof triangle, pale wall with a gray outline, and a brown door.
            using (Brush brush = new SolidBrush(red))
                g.FillPolygon(brush, new PointF[] { new PointF(8, 1), new PointF(15.5f, 8), new PointF(0.5f, 8) });
            using (Brush brush = new SolidBrush(paper))
                g.FillRectangle(brush, 3, 8, 10, 7);
            g.DrawRectangle(Pens.Gray, 3, 8, 10, 7);
            using (Brush brush = new SolidBrush(Color.FromArgb(150, 100, 60)))
                g.FillRectangle(brush, 7, 11, 3, 4);
        }

        public void PaintFolder(Graphics g) {
            // The same six-point outline with a raised tab at the left is filled and then stroked.
            using (Brush brush = new SolidBrush(Color.FromArgb(235, 195, 90)))
                g.FillPolygon(brush, new PointF[] { new PointF(1, 3), new PointF(6, 3), new PointF(7.5f, 5), new PointF(15, 5), new PointF(15, 14), new PointF(1, 14) });
            g.DrawPolygon(Pens.DarkGoldenrod, new PointF[] { new PointF(1, 3), new PointF(6, 3), new PointF(7.5f, 5), new PointF(15, 5), new PointF(15, 14), new PointF(1, 14) });
        }

        public void PaintRedo(Graphics g) {
            // Redo passes true and undo passes false, selecting the mirrored or plain curved
            // arrow.
            CurvedArrow(g, true);
        }

        public void PaintUndo(Graphics g) {
            CurvedArrow(g, false);
        }

        public void PaintForward(Graphics g) {
            // Passing true leaves ArrowRight unmirrored, with its tip at x = 1.5.
            ArrowRight(g, true);
        }

        public void PaintDown(Graphics g) {
            // Seven-point block arrow whose tip is at (8, 14.5).
            using (Brush brush = new SolidBrush(blueColor))
                g.FillPolygon(brush, new PointF[] { new PointF(5.5f, 1.5f), new PointF(10.5f, 1.5f), new PointF(10.5f, 8), new PointF(14, 8), new PointF(8, 14.5f), new PointF(2, 8), new PointF(5.5f, 8) });
        }
    }
}
