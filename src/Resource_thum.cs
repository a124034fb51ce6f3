/*
 * Renders and caches preview images or one-line text summaries of resource entries, then holds the
 * editor helpers that format XML, highlight syntax, convert values to 64-bit integers and describe
 * a block transform. A dialog resource is drawn on the UI thread, then a form resource; when
 * neither gives an image, a line of descriptive text is chosen. Results sit in Lazy objects, so
 * each key renders once. Keys compare either by data array identity plus size, or by a weakly held
 * document plus data content. Invalidate, which the static constructor registers with
 * IconRenderer, drops entries built from a given data array. The highlighter passes a stack of
 * open rules from the end of one line to the start of the next.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Xml.Linq;

public static partial class DialogBitmapCache
{
    /// <summary>
    /// Keyed by the exact data array instance and the size. Values are Lazy so a render runs once
    /// per stored key, even when several threads call GetOrAdd for it.
    /// </summary>
    private static readonly ConcurrentDictionary<SourceKey, Lazy<RenderResult>> renderCache;
    /// <summary>
    /// Keyed by the owning document, held weakly, plus the data bytes compared by content. Filled
    /// only through GetOrCreateLazy.
    /// </summary>
    private static readonly ConcurrentDictionary<WeakSourceKey, Lazy<RenderResult>> documentCache;
    /// <summary>
    /// Both dictionaries must exist before Invalidate is registered, since the callback enumerates
    /// them.
    /// </summary>
    static DialogBitmapCache()
    {
        renderCache = new ConcurrentDictionary<SourceKey, Lazy<RenderResult>>();
        documentCache = new ConcurrentDictionary<WeakSourceKey, Lazy<RenderResult>>();
        // Hooks Invalidate to IconRenderer, so an invalidation of a byte array empties matching
        // entries in both caches.
        IconRenderer.AddInvalidated(new Action<byte[]>(Invalidate));
    }
    /// <summary>
    /// Lookup that never starts a render. It returns true only when a render for this very data
    /// array and size has already finished. A different array holding the same bytes misses,
    /// because SourceKey compares arrays by reference.
    /// </summary>
    public static bool TryGetRendered(ResourceEntry5 entry, int size, out string text, out Bitmap image)
    {
        text = null;
        image = null;
        if (entry == null || entry.GetData() == null)
        {
            return false;
        }
        RenderResult result;
        SourceKey key = new SourceKey(entry.GetData(), size);
        Lazy<RenderResult> lazy;
        // A Lazy whose value isn't created yet means the render is still running, so this returns
        // false instead of blocking on Value.
        if (!renderCache.TryGetValue(key, out lazy) || !lazy.IsValueCreated)
        {
            return false;
        }
        result = lazy.Value;
        text = result.Text;
        image = result.Image;
        return true;
    }
    /// <summary>
    /// Renders synchronously on the calling thread and stores the result in renderCache. It does
    /// nothing for a null entry, for null data, or when IconRenderer.CanRender(entry) is true.
    /// </summary>
    public static void EnsureRendered(ResourceEntry5 entry, int size)
    {
        CacheRequest request = new CacheRequest();
        request.Source = entry;
        request.Size = size;
        if (request.Source == null || request.Source.GetData() == null || IconRenderer.CanRender(request.Source))
        {
            return;
        }
        SourceKey key = new SourceKey(request.Source.GetData(), request.Size);
        // GetOrAdd may build more than one Lazy when calls race, but creating one doesn't render.
        // Reading Value runs RenderEntry only for the instance that was stored, and it blocks
        // other readers until the result exists.
        _ = renderCache.GetOrAdd(key, request.CreateLazy).Value;
    }
    /// <summary>
    /// Removes entries whose key holds this exact array, compared by reference. A null array is
    /// ignored. ConcurrentDictionary.Keys returns a snapshot, so removing keys inside the loop is
    /// allowed.
    /// </summary>
    public static void Invalidate(byte[] data)
    {
        if (data == null)
        {
            return;
        }
        foreach (var key in renderCache.Keys)
        {
            if (key.HoldsData(data))
            {
                renderCache.TryRemove(key, out _);
            }
        }
        // documentCache keys match by content in Equals, but this removal still tests the array
        // reference through HoldsData.
        foreach (WeakSourceKey documentKey in documentCache.Keys)
        {
            if (documentKey.HoldsData(data))
            {
                documentCache.TryRemove(documentKey, out _);
            }
        }
    }
    /// <summary>
    /// When the entry has a document and data, the Lazy is shared through documentCache, so entries
    /// of the same document with equal bytes and size reuse one render. Otherwise a fresh Lazy is
    /// returned and nothing is cached.
    /// </summary>
    private static Lazy<RenderResult> GetOrCreateLazy(ResourceEntry5 entry, int size)
    {
        LazyRequest request = new LazyRequest();
        request.Source = entry;
        request.Size = size;
        WeakSourceKey key = WeakSourceKey.TryCreate(request.Source, request.Size);
        if (key == null)
        {
            return new Lazy<RenderResult>(new Func<RenderResult>(request.Render), LazyThreadSafetyMode.ExecutionAndPublication);
        }
        return documentCache.GetOrAdd(key, request.CreateLazy);
    }
    /// <summary>
    /// Tries the dialog path first and the form path only if no image came out. Summary text is
    /// computed only when both gave no image. The result's Text is never null, while Image may be
    /// null.
    /// </summary>
    private static RenderResult RenderEntry(ResourceEntry5 entry, int size)
    {
        ImageRequest request = new ImageRequest();
        request.Size = size;
        request.Source = entry;
        string text = string.Empty;
        request.Image = null;
        try
        {
            if (request.Source.GetResourceType() == Win32Resources.ResourceTypes.RT_DIALOG)
            {
                DialogRenderState state = new DialogRenderState();
                state.Request = request;
                state.Dialog = request.Source.TryGetResource() as DialogTemplate2;
                if (state.Dialog != null)
                {
                    state.Source = request.Source;
                    // The dialog thumbnail is fitted into twice the requested size, at least 1.
                    // For example, size 48 gives 96 and size 0 gives 1.
                    state.Size = Math.Max(request.Size * 2, 1);
                    // RenderDialog stores its bitmap in request.Image, which the following checks
                    // read.
                    IconRenderer.RunOnUiThread(new Action(state.RenderDialog));
                }
            }
            // Form rendering is attempted only when the dialog path left request.Image null.
            if (request.Image == null && DelphiFormReader.IsFormResource(request.Source))
            {
                IconRenderer.RunOnUiThread(new Action(request.RenderForm));
            }
            if (request.Image == null)
            {
                text = GetSummary(request.Source);
            }
        }
        catch (Exception)
        {
            // Any failure, including one while building the summary, gives an empty text and no
            // image. A bitmap already created is disposed first, so a half-finished result isn't
            // cached.
            text = string.Empty;
            if (request.Image != null)
            {
                request.Image.Dispose();
                request.Image = null;
            }
        }
        // The ?? keeps Text non-null for TryGetRendered callers.
        return new RenderResult() { Text = text ?? string.Empty, Image = request.Image };
    }
    /// <summary>
    /// Picks one line of text for an entry that has no image. When ResourceInfoCache.GetInfo yields
    /// null, it falls back to the first non-empty trimmed line of ResourceInfoCache.GetText(data,
    /// 4, 5000). Otherwise it returns the first trimmed line that is non-empty, starts with neither
    /// of two looked-up prefixes and is not one of five ignored lines. It returns an empty string
    /// when no line qualifies.
    /// </summary>
    private static string GetSummary(ResourceEntry5 entry)
    {
        string line;
        string text;
        string[] ignored;
        string first;
        string second;
        text = ResourceInfoCache.GetInfo(entry, out first, out second);
        if (text == null)
        {
            // The two delegates are created on first use and kept in static fields. Two threads
            // may each create one, and either delegate behaves the same.
            return ResourceInfoCache.GetText(entry.GetData(), 4, 5000).Split('\n').Select(LineDelegates.TrimSelector ?? (LineDelegates.TrimSelector = LineDelegates.Instance.TrimLine)).FirstOrDefault(LineDelegates.NonEmptyFilter ?? (LineDelegates.NonEmptyFilter = LineDelegates.Instance.IsNotEmpty)) ?? string.Empty;
        }
        // These five strings are compared against whole trimmed lines, ignoring case. The prefix
        // tests below compare only line starts and are case-sensitive.
        ignored = new string[] { StringTable.epw(2071041477), StringTable.epw(2071041532), StringTable.epw(2071040385), StringTable.epw(2071040433), StringTable.epw(2071044473) };
        foreach (string rawLine in text.Split('\n'))
        {
            line = rawLine.Trim();
            if (line.Length != 0 && !line.StartsWith(StringTable.epw(2071031688)) && !line.StartsWith(StringTable.epw(2071064089)) && !ignored.Contains(line, StringComparer.OrdinalIgnoreCase))
            {
                // Lines longer than 200 characters are cut. A 250-character line returns its first
                // 200 characters.
                if (line.Length <= 200)
                {
                    return line;
                }
                return line.Substring(0, 200);
            }
        }
        return string.Empty;
    }
    [Serializable]
    private sealed partial class LineDelegates
    {
        /// <summary>
        /// Cached delegates to Instance's methods, used by the Select and FirstOrDefault in
        /// GetSummary.
        /// </summary>
        public static Func<string, string> TrimSelector;
        public static Func<string, bool> NonEmptyFilter;
        public static readonly LineDelegates Instance = new LineDelegates();

        public string TrimLine(string line)
        {
            return line.Trim();
        }

        public bool IsNotEmpty(string line)
        {
            return line.Length != 0;
        }
    }
    /// <summary>
    /// Cached outcome of RenderEntry. As built there, Text is never null and Image is null when
    /// only text was produced.
    /// </summary>
    private sealed class RenderResult
    {
        public string Text;
        public Bitmap Image;
    }
    private sealed partial class CacheRequest
    {
        /// <summary>
        /// Captured by CreateLazy's lambda, so the render uses the entry and size given when the
        /// request was made.
        /// </summary>
        public ResourceEntry5 Source;
        public int Size;

        /// <summary>
        /// The key parameter is ignored. It exists to fit the value factory signature that
        /// renderCache.GetOrAdd expects.
        /// </summary>
        public Lazy<RenderResult> CreateLazy(SourceKey key)
        {
            return new Lazy<RenderResult>(() => RenderEntry(Source, Size), LazyThreadSafetyMode.ExecutionAndPublication);
        }
    }
    private sealed partial class LazyRequest
    {
        public ResourceEntry5 Source;
        public int Size;

        /// <summary>
        /// Holds the Render delegate once created, so repeated CreateLazy calls on this request
        /// reuse it.
        /// </summary>
        public Func<RenderResult> Factory;

        public RenderResult Render()
        {
            return RenderEntry(Source, Size);
        }

        /// <summary>
        /// The key is ignored, as in CacheRequest. ExecutionAndPublication makes concurrent readers
        /// of the stored Lazy wait for a single render.
        /// </summary>
        public Lazy<RenderResult> CreateLazy(WeakSourceKey key)
        {
            return new Lazy<RenderResult>(Factory ?? (Factory = Render), LazyThreadSafetyMode.ExecutionAndPublication);
        }
    }
    private sealed partial class DialogRenderState
    {
        /// <summary>
        /// State for the UI-thread callback. Dialog and Source come from the entry, Size is already
        /// doubled, and the thumbnail is written into Request.Image.
        /// </summary>
        public DialogTemplate2 Dialog;
        public ResourceEntry5 Source;
        public int Size;

        public ImageRequest Request;

        /// <summary>
        /// Created on first use and handed to the canvas, so image lookups by resource id go
        /// through ResourceEditorPanel.RenderImage with this entry.
        /// </summary>
        public Func<ResourceId, bool, Image> ImageFactory;

        /// <summary>
        /// Runs on the UI thread: the dialog is laid out on a design surface, drawn to a bitmap and
        /// fitted into a square of the render size.
        /// </summary>
        public void RenderDialog()
        {
            using (DocumentCanvas canvas = new DocumentCanvas())
            {
                // The image resolver is installed before the dialog data is loaded into the
                // canvas.
                canvas.SetStateSelector(ImageFactory ?? (ImageFactory = (id, icon) => ResourceEditorPanel.RenderImage(Source, id, icon)));
                canvas.SetDocument(Dialog.GetData(), false);
                // Width and height are clamped to at least 1, because a Bitmap with a zero
                // dimension throws ArgumentException.
                using (Bitmap full = new Bitmap(Math.Max(1, canvas.Width), Math.Max(1, canvas.Height)))
                {
                    canvas.DrawToBitmap(full, new Rectangle(Point.Empty, full.Size));
                    // The full-size bitmap is disposed when the using block ends, so only the
                    // thumbnail is kept in the request.
                    Request.Image = IconRenderer.CreateThumbnail(full, Size);
                }
            }
        }
    }
    private sealed partial class ImageRequest
    {
        /// <summary>
        /// Written on the UI thread by RenderForm or by DialogRenderState.RenderDialog, then read
        /// by RenderEntry.
        /// </summary>
        public Bitmap Image;
        public int Size;
        public ResourceEntry5 Source;

        /// <summary>
        /// Runs on the UI thread: the form, with its ancestors applied, is drawn and fitted into a
        /// square twice the requested size, like a dialog.
        /// </summary>
        public void RenderForm()
        {
            // The holder is disposed after thumbnailing, so only the thumbnail survives. A null
            // holder or a null holder image leaves Image unchanged.
            using (BitmapHolder holder = NameHelper.RenderForm(DelphiFormReader.ReadFormWithAncestors(Source)))
            {
                if (holder != null && holder.Image != null)
                {
                    // Size is doubled with a minimum of 1, as on the dialog path. For example, 32
                    // gives 64.
                    Image = IconRenderer.CreateThumbnail(holder.Image, Math.Max(Size * 2, 1));
                }
            }
        }
    }
    private sealed partial class WeakSourceKey : IEquatable<WeakSourceKey>
    {
        /// <summary>
        /// Holds the document weakly, so the key alone doesn't keep the document in memory.
        /// </summary>
        private readonly WeakReference target;
        /// <summary>
        /// The document's identity hash is taken once, so the key's hash stays stable after the
        /// document is collected.
        /// </summary>
        private readonly int targetHash;
        /// <summary>
        /// Held strongly and compared byte by byte in Equals. Invalidate still matches it by
        /// reference.
        /// </summary>
        private readonly byte[] data;
        private readonly int size;
        /// <summary>
        /// Computed once in the constructor, because hashing the content scans the whole array and
        /// a dictionary asks for the hash on every lookup.
        /// </summary>
        private readonly int hashCode;
        private WeakSourceKey(ResourceDocument document, byte[] data, int size)
        {
            target = new WeakReference(document);
            targetHash = RuntimeHelpers.GetHashCode(document);
            this.data = data;
            this.size = size;
            // Operator precedence makes this (ComputeContentHash(data) * 31 + size) ^ targetHash.
            hashCode = ComputeContentHash(data) * 31 + size ^ targetHash;
        }
        /// <summary>
        /// Checks the cheap fields first: size and identity hash, then the live document reference,
        /// then the array reference, and only then the bytes. Two distinct arrays with equal bytes,
        /// the same size and the same live document are equal keys, so they share one cached
        /// render.
        /// </summary>
        public bool Equals(WeakSourceKey other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (other == null || other.size != size || other.targetHash != targetHash)
            {
                return false;
            }
            // Copying the target into a local keeps the document alive while the two references
            // are compared.
            object document = target.Target;
            // A collected target never equals any other key, including a key built with the same
            // reference.
            if (document == null || document != other.target.Target)
            {
                return false;
            }
            // The same array instance needs no byte comparison.
            if (data == other.data)
            {
                return true;
            }
            // Arrays of different lengths can't match, and this check also keeps the loop below
            // within the other array's bounds.
            if (data.Length != other.data.Length)
            {
                return false;
            }
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] != other.data[i])
                {
                    return false;
                }
            }
            return true;
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as WeakSourceKey);
        }
        public override int GetHashCode()
        {
            return hashCode;
        }

        /// <summary>
        /// Null when the entry has no document or no data to key on.
        /// </summary>
        public static WeakSourceKey TryCreate(ResourceEntry5 source, int size)
        {
            // A key can't be built without a document or data. GetOrCreateLazy then falls back to
            // an uncached Lazy.
            if (source == null || source.GetProject() == null || source.GetData() == null)
            {
                return null;
            }
            return new WeakSourceKey(source.GetProject(), source.GetData(), size);
        }

        /// <summary>
        /// Reference test, unlike the content comparison in Equals. Only keys built from this exact
        /// array answer true.
        /// </summary>
        public bool HoldsData(byte[] array)
        {
            return data == array;
        }

        /// <summary>
        /// Content hash, matching the content comparison in Equals.
        /// </summary>
        private static int ComputeContentHash(byte[] array)
        {
            // Starts from the length and folds in each byte as hash * 31 + byte. For the bytes {1,
            // 2}: 2, then 2 * 31 + 1 = 63, then 63 * 31 + 2 = 1955. With size 16 the key's hash is
            // (1955 * 31 + 16) ^ targetHash, which is 60621 ^ targetHash.
            int hash = array.Length;
            foreach (byte value in array)
            {
                hash = hash * 31 + value;
            }
            return hash;
        }
    }
    private sealed partial class SourceKey : IEquatable<SourceKey>
    {
        /// <summary>
        /// Compared by reference only. Equal bytes in two different arrays make two different keys.
        /// </summary>
        private readonly byte[] data;
        private readonly int size;
        private readonly int hashCode;
        public SourceKey(byte[] data, int size)
        {
            this.data = data;
            this.size = size;
            // Uses the array's identity hash, not its content, which keeps the hash consistent
            // with the reference comparison in Equals. An identity hash h with size 32 gives h *
            // 31 + 32.
            hashCode = RuntimeHelpers.GetHashCode(data) * 31 + size;
        }
        public bool Equals(SourceKey other)
        {
            // Both the size and the very same array instance must match. Callers never build this
            // key with null data.
            return other != null && other.size == size && other.data == data;
        }
        public bool HoldsData(byte[] array)
        {
            return data == array;
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as SourceKey);
        }
        public override int GetHashCode()
        {
            return hashCode;
        }
    }
}
/// <summary>
/// Replaces a text range with the same XML re-indented by XDocument.Parse(...).ToString(). That
/// conversion omits any XML declaration the text had. When parsing fails for any reason, the
/// original text is written back unchanged.
/// </summary>
public sealed class XmlFormatter : SelectionEditAction
{
    public XmlFormatter()
    {
    }

    protected override void ApplyToRange(TextBuffer buffer, int start, int length)
    {
        string text = buffer.GetText(start, length);
        string formatted;
        try
        {
            formatted = XDocument.Parse(text).ToString();
        }
        catch (Exception)
        {
            formatted = text;
        }
        // ReplaceText is called even when parsing failed and the text is the same.
        buffer.ReplaceText(start, length, formatted);
    }
}
public sealed partial class HighlightEngine
{
    /// <summary>
    /// The segment whose Text is null, found by Link. It is the context for any position where no
    /// rule is open.
    /// </summary>
    private ElementRules rootContext;
    /// <summary>
    /// Rules opened and not yet closed at the current position, innermost on top.
    /// </summary>
    private ItemStack openRules;
    /// <summary>
    /// The block being highlighted, set by HighlightLines or HighlightLine before BuildSpans runs.
    /// It is reset to null once a pass finishes.
    /// </summary>
    protected TextBlock currentLine;
    protected int currentLineIndex;
    /// <summary>
    /// inRange, currentRule and currentContext are derived from openRules by UpdateContext. They
    /// must be refreshed after every push or pop.
    /// </summary>
    protected bool inRange;
    protected XmlPatternRule currentRule;
    protected ElementRules currentContext;
    /// <summary>
    /// Line-relative start of the pending token. tokenLength counts the characters collected for
    /// it, and BuildSpans resets both to 0 at the start of each line.
    /// </summary>
    protected int outputOffset;
    protected int tokenLength;
    private string name = string.Empty;
    private CellStyle baseStyle = new CellStyle();
    private Dictionary<string, string> attributes = new Dictionary<string, string>();
    private string source = string.Empty;
    private string[] keywords = new string[0];
    private List<ElementRules> segments = new List<ElementRules>();
    private CellStyle defaultStyle = new CellStyle();
    /// <summary>
    /// The base and default styles start as two separate CellStyle instances with the system window
    /// text color.
    /// </summary>
    public HighlightEngine(string source)
    {
        SetSource(source);
        SetBaseStyle(new CellStyle(SystemColors.WindowText, false, false));
        SetDefaultStyle(new CellStyle(SystemColors.WindowText, false, false));
    }
    public string GetName()
    {
        return name;
    }
    public void SetName(string value)
    {
        name = value;
    }
    public CellStyle GetBaseStyle()
    {
        return baseStyle;
    }
    public void SetBaseStyle(CellStyle value)
    {
        baseStyle = value;
    }
    public Dictionary<string, string> GetAttributes()
    {
        return attributes;
    }
    private void SetAttributes(Dictionary<string, string> value)
    {
        attributes = value;
    }
    public string GetSource()
    {
        return source;
    }
    private void SetSource(string value)
    {
        source = value;
    }
    public string[] GetKeywords()
    {
        return keywords;
    }
    public void SetKeywords(string[] value)
    {
        keywords = value;
    }
    public List<ElementRules> GetSegments()
    {
        return segments;
    }
    private void SetSegments(List<ElementRules> value)
    {
        segments = value;
    }
    public CellStyle GetDefaultStyle()
    {
        return defaultStyle;
    }
    public void SetDefaultStyle(CellStyle value)
    {
        defaultStyle = value;
    }
    /// <summary>
    /// Linear search by Text with string equality, returning the first match. A null argument finds
    /// the root segment.
    /// </summary>
    public ElementRules FindSegment(string text)
    {
        foreach (ElementRules item in GetSegments())
        {
            if (item.Text == text)
            {
                return item;
            }
        }
        return null;
    }
    /// <summary>
    /// Keeps Text unique in the list by merging a segment into an existing one with the same Text.
    /// </summary>
    public void AddSegment(ElementRules segment)
    {
        ElementRules existing = FindSegment(segment.Text);
        if (existing != null)
        {
            existing.Merge(segment);
        }
        else
        {
            GetSegments().Add(segment);
        }
    }
    /// <summary>
    /// Must run after all segments are added and before any highlighting. It sets each segment's
    /// owner, picks the root segment and links every rule alias to the segment of that Text. If
    /// several segments have null Text, the last one becomes the root.
    /// </summary>
    public void Link()
    {
        bool found;
        foreach (ElementRules segment in GetSegments())
        {
            segment.owner = this;
            if (segment.Text == null)
            {
                rootContext = segment;
            }
            foreach (XmlPatternRule rule in segment.Entries)
            {
                if (rule.GetAlias() != null)
                {
                    found = false;
                    foreach (ElementRules target in GetSegments())
                    {
                        if (target.Text == rule.GetAlias())
                        {
                            found = true;
                            rule.SetHandler(target);
                            break;
                        }
                    }
                    if (!found)
                    {
                        // The handler is cleared before the exception, so a rule whose alias
                        // failed doesn't keep an old handler.
                        rule.SetHandler(null);
                        throw new Exception(StringTable.epw(2070973514) + rule.GetAlias() + StringTable.epw(2070973541) + GetSource());
                    }
                }
                else
                {
                    rule.SetHandler(null);
                }
            }
        }
        if (rootContext == null)
        {
            // Highlighting needs a segment with null Text, so Link fails when there is none.
            throw new Exception(StringTable.epw(2070973835) + GetSource());
        }
    }
    /// <summary>
    /// Keyword style for a span of a line, looked up from the root context. GetKeywordStyle uses
    /// this to defer to another engine.
    /// </summary>
    public CellStyle RenderLineStyle(TextBuffer buffer, TextBlock line, int start, int length)
    {
        return GetKeywordStyle(rootContext, buffer, line, start, length);
    }
    /// <summary>
    /// A null rule maps to the root context. A rule whose handler has a Name maps to the root
    /// context of that handler's owner engine, and an unnamed handler is the context itself. A rule
    /// without a handler gives null, and BuildSpans then does no rule or keyword matching.
    /// </summary>
    public ElementRules FindContext(XmlPatternRule rule)
    {
        if (rule == null)
        {
            return rootContext;
        }
        if (rule.GetHandler() != null)
        {
            if (rule.GetHandler().Name != null)
            {
                return rule.GetHandler().owner.FindContext(null);
            }
            return rule.GetHandler();
        }
        return null;
    }
    /// <summary>
    /// Rehighlights every line from the top. Each line starts from a copy of the rule stack saved
    /// on the previous line, and one whole-area update is requested at the end. It returns early,
    /// without requesting an update, when it meets a line whose text length is -1.
    /// </summary>
    public void HighlightLines(TextBuffer buffer)
    {
        if (GetSegments().Count == 0)
        {
            return;
        }
        for (int index = 0; index < buffer.GetLineCount(); index++)
        {
            TextBlock previousLine = (index > 0) ? buffer.GetLine(index - 1) : null;
            if (index >= buffer.GetBlocks().Count)
            {
                break;
            }
            // The previous line's saved stack is copied, so pushes and pops on this line leave it
            // intact.
            openRules = ((previousLine != null && previousLine.GetFormatting() != null) ? previousLine.GetFormatting().CopyStack() : null);
            if (openRules != null)
            {
                // Only top entries whose ReadCaseSensitive() is true are removed before the line
                // starts. The first entry returning false stops the popping.
                while (!openRules.IsEmpty() && openRules.Peek().ReadCaseSensitive())
                {
                    openRules.Pop();
                }
                // An empty stack is stored as null, which the rest of the engine treats as no open
                // rule.
                if (openRules.IsEmpty())
                {
                    openRules = null;
                }
            }
            currentLine = buffer.GetBlocks()[index];
            if (currentLine.GetTextLength() == -1)
            {
                return;
            }
            currentLineIndex = index;
            // BuildSpans pushes and pops openRules while scanning. The stack it leaves is stored
            // on the line below, and the next line copies it.
            List<StyledSpan> list = BuildSpans(buffer);
            if (currentLine.GetRuns() != null)
            {
                currentLine.GetRuns().Clear();
            }
            currentLine.SetRuns(list);
            // The stack object itself is stored on the line, without a copy.
            currentLine.SetFormatting((openRules != null && !openRules.IsEmpty()) ? openRules : null);
        }
        buffer.RequestUpdate(new EditRequest(RangeKind.WholeTextArea));
        buffer.CommitUpdate();
        currentLine = null;
    }
    /// <summary>
    /// Rehighlights one line and reports whether its end-of-line rule stack differs from the one
    /// stored before, so the caller knows to continue with the next line. Entries whose
    /// ReadCaseSensitive() is true are ignored in the comparison. Every change also sets
    /// fullRefresh.
    /// </summary>
    private bool HighlightLine(TextBuffer buffer, int index, ref bool fullRefresh)
    {
        currentLineIndex = index;
        bool changed = false;
        TextBlock previousLine = (index > 0) ? buffer.GetLine(index - 1) : null;
        openRules = ((previousLine != null && previousLine.GetFormatting() != null) ? previousLine.GetFormatting().CopyStack() : null);
        if (openRules != null)
        {
            while (!openRules.IsEmpty() && openRules.Peek().ReadCaseSensitive())
            {
                openRules.Pop();
            }
            if (openRules.IsEmpty())
            {
                openRules = null;
            }
        }
        currentLine = buffer.GetBlocks()[index];
        if (currentLine.GetTextLength() == -1)
        {
            return false;
        }
        List<StyledSpan> list = BuildSpans(buffer);
        // Normalises an emptied stack to null before comparing, as HighlightLines does.
        if (openRules != null && openRules.IsEmpty())
        {
            openRules = null;
        }
        // This compares references, so distinct stacks with the same rules still go through the
        // element-by-element comparison below.
        if (currentLine.GetFormatting() != openRules)
        {
            // Before, nothing was stored. The line changed only if the new stack holds an entry
            // whose ReadCaseSensitive() is false.
            if (currentLine.GetFormatting() == null)
            {
                ItemStack.ItemStackEnumerator enumerator = openRules.GetStackEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        if (!enumerator.Current.ReadCaseSensitive())
                        {
                            fullRefresh = true;
                            changed = true;
                            break;
                        }
                    }
                }
                finally
                {
                    enumerator.Dispose();
                }
            }
            else if (openRules == null)
            {
                // Now nothing is open. The line changed only if the old stack held an entry whose
                // ReadCaseSensitive() was false.
                ItemStack.ItemStackEnumerator enumerator = currentLine.GetFormatting().GetStackEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        if (!enumerator.Current.ReadCaseSensitive())
                        {
                            fullRefresh = true;
                            changed = true;
                            break;
                        }
                    }
                }
                finally
                {
                    enumerator.Dispose();
                }
            }
            else
            {
                // Walks both stacks together, skipping entries whose ReadCaseSensitive() is true,
                // and compares each counted pair by reference. A mismatch, or one stack running
                // out first, is a change. Both running out together means no change. For example,
                // new [A, x] with x skipped against old [A] compares A with A, then finds neither
                // side has more, so the line is unchanged.
                ItemStack.ItemStackEnumerator enumerator = openRules.GetStackEnumerator();
                ItemStack.ItemStackEnumerator enumerator2 = currentLine.GetFormatting().GetStackEnumerator();
                bool done = false;
                while (!done)
                {
                    bool hasFirst = false;
                    while (enumerator.MoveNext())
                    {
                        if (!enumerator.Current.ReadCaseSensitive())
                        {
                            hasFirst = true;
                            break;
                        }
                    }
                    bool hasSecond = false;
                    while (enumerator2.MoveNext())
                    {
                        if (!enumerator2.Current.ReadCaseSensitive())
                        {
                            hasSecond = true;
                            break;
                        }
                    }
                    if (hasFirst || hasSecond)
                    {
                        if (hasFirst && hasSecond)
                        {
                            // An identical pair continues the loop with the next counted entries.
                            if (enumerator.Current != enumerator2.Current)
                            {
                                done = true;
                                changed = true;
                                fullRefresh = true;
                            }
                        }
                        else
                        {
                            fullRefresh = true;
                            done = true;
                            changed = true;
                        }
                    }
                    else
                    {
                        done = true;
                        changed = false;
                    }
                }
            }
        }
        else
        {
            changed = false;
        }
        if (currentLine.GetRuns() != null)
        {
            currentLine.GetRuns().Clear();
        }
        currentLine.SetRuns(list);
        currentLine.SetFormatting((openRules != null && !openRules.IsEmpty()) ? openRules : null);
        return changed;
    }
    /// <summary>
    /// For each changed line not reached yet, rehighlights from it downward for as long as each
    /// line's end state keeps changing. An edit that opens a rule on one line thus recolours the
    /// following lines until the state settles or the buffer ends. The first line of each run is
    /// always highlighted.
    /// </summary>
    public void HighlightChanged(TextBuffer buffer, List<TextBlock> lines)
    {
        if (GetSegments().Count == 0)
        {
            return;
        }
        // Records every line highlighted during a cascade, so a later listed line that an earlier
        // cascade already covered isn't highlighted again.
        Dictionary<TextBlock, bool> visited = new Dictionary<TextBlock, bool>();
        bool fullRefresh = false;
        int lineCount = buffer.GetBlocks().Count;
        foreach (TextBlock line in lines)
        {
            if (!visited.ContainsKey(line))
            {
                int index = line.GetLineNumber();
                bool changed = true;
                // A line number of -1 is skipped without highlighting.
                if (index != -1)
                {
                    while (changed && index < lineCount)
                    {
                        changed = this.HighlightLine(buffer, index, ref fullRefresh);
                        // Marks currentLine, the block HighlightLine fetched for this index, even
                        // when it returned early.
                        visited[currentLine] = true;
                        index++;
                    }
                }
            }
        }
        // A cascade always sets fullRefresh, so the per-line path runs only when no listed line
        // changed its end state. More than 20 listed lines also triggers a whole-area repaint.
        if (fullRefresh || lines.Count > 20)
        {
            buffer.RequestUpdate(new EditRequest(RangeKind.WholeTextArea));
        }
        else
        {
            foreach (TextBlock line in lines)
            {
                buffer.RequestUpdate(new EditRequest(RangeKind.SingleLine, line.GetLineNumber()));
            }
        }
        buffer.CommitUpdate();
        currentLine = null;
    }
    /// <summary>
    /// Call after any change to openRules. The context comes from the top rule, or from the root
    /// context when nothing is open.
    /// </summary>
    private void UpdateContext()
    {
        inRange = (openRules != null && !openRules.IsEmpty());
        currentRule = (inRange ? openRules.Peek() : null);
        currentContext = FindContext(currentRule);
    }
    /// <summary>
    /// Scans the current line one character at a time, collecting a pending token and emitting it
    /// at each boundary. The checks run in a fixed order for each character: spaces, tabs and line
    /// breaks, then the separator, then numbers outside rules, then the open rule's end, then rule
    /// starts in the current context, then single-character tokens. Any other character extends the
    /// token. Branches that consume extra characters advance i themselves.
    /// </summary>
    private List<StyledSpan> BuildSpans(TextBuffer buffer)
    {
        int i;
        List<StyledSpan> list = new List<StyledSpan>();
        CellStyle pendingStyle = null;
        outputOffset = 0;
        tokenLength = 0;
        UpdateContext();
        int length = currentLine.GetTextLength();
        int start = currentLine.GetOffset();
        for (i = 0; i < length; i++)
        {
            char c = buffer.CharAt(start + i);
            switch (c)
            {
                case ' ':
                    {
                        this.EmitToken(buffer, ref pendingStyle, list);
                        // Inside a rule whose root style has a background, a blank gets a span in
                        // that style, so the background continues across it.
                        if (currentRule != null && currentRule.GetRoot().HasBackground)
                        {
                            list.Add(new DefaultTextStyle(currentRule.GetRoot()));
                        }
                        else
                        {
                            list.Add(StyledSpan.GetEmptySpan());
                        }
                        outputOffset++;
                        continue;
                    }
                case '\t':
                    {
                        this.EmitToken(buffer, ref pendingStyle, list);
                        if (currentRule != null && currentRule.GetRoot().HasBackground)
                        {
                            list.Add(new HeaderItem(currentRule.GetRoot()));
                        }
                        else
                        {
                            list.Add(StyledSpan.GetPlaceholderSpan());
                        }
                        outputOffset++;
                        continue;
                    }
                case '\n':
                case '\r':
                    {
                        this.EmitToken(buffer, ref pendingStyle, list);
                        // Line-break characters get no span, but outputOffset still moves past
                        // them so the next token starts at the right place.
                        outputOffset++;
                        continue;
                    }
            }
            // A rule's own separator takes precedence over the context's. The value '\0' means
            // there is none.
            char separator = '\0';
            if (currentRule != null && currentRule.GetSeparator() != '\0')
            {
                separator = currentRule.GetSeparator();
            }
            else
            {
                if (currentContext != null)
                {
                    separator = currentContext.Separator;
                }
            }
            if (separator != '\0' && separator == c)
            {
                // When the separator is also the rule's single end character, a doubled separator
                // becomes one two-character token and the rule stays open. A single separator here
                // falls through to the end check below, which closes the rule.
                if (currentRule != null && currentRule.GetEndChars() != null && currentRule.GetEndChars().Length == 1 && separator == currentRule.GetEndChars()[0])
                {
                    if (i + 1 < length && buffer.CharAt(start + i + 1) == separator)
                    {
                        tokenLength += 2;
                        this.EmitToken(buffer, ref pendingStyle, list);
                        i++;
                        continue;
                    }
                }
                else
                {
                    // Any other separator takes the next character with it, or only itself at the
                    // end of the line. The pair is added to the pending token instead of being
                    // emitted alone. With a backslash separator, for example, a backslash-quote
                    // pair can't end a quoted rule.
                    tokenLength++;
                    if (i + 1 < length)
                    {
                        tokenLength++;
                    }
                    this.EmitToken(buffer, ref pendingStyle, list);
                    i++;
                    continue;
                }
            }
            if (!inRange)
            {
                // Numbers are recognised only outside rules and only where no token is pending. A
                // number starts with a digit, or with a dot followed by a digit.
                if (char.IsDigit(c) || (c == '.' && i + 1 < length && char.IsDigit(buffer.CharAt(start + i + 1))))
                {
                    if (tokenLength == 0)
                    {
                        bool isHex = false;
                        bool isReal = false;
                        // After 0x or 0X, characters found in the looked-up set are consumed.
                        // Otherwise a run of decimal digits is consumed.
                        if (c == '0' && i + 1 < length && char.ToUpper(buffer.CharAt(start + i + 1)) == 'X')
                        {
                            tokenLength++;
                            i++;
                            tokenLength++;
                            isHex = true;
                            while (i + 1 < length && StringTable.epw(2070973900).IndexOf(char.ToUpper(buffer.CharAt(start + i + 1))) != -1)
                            {
                                i++;
                                tokenLength++;
                            }
                        }
                        else
                        {
                            tokenLength++;
                            while (i + 1 < length && char.IsDigit(buffer.CharAt(start + i + 1)))
                            {
                                i++;
                                tokenLength++;
                            }
                        }
                        // A fraction part is taken only for non-hex numbers, and it makes the
                        // number real.
                        if (!isHex && i + 1 < length && buffer.CharAt(start + i + 1) == '.')
                        {
                            isReal = true;
                            i++;
                            tokenLength++;
                            while (i + 1 < length && char.IsDigit(buffer.CharAt(start + i + 1)))
                            {
                                i++;
                                tokenLength++;
                            }
                        }
                        // E, an optional sign and digits make the number real. For example,
                        // 12.5e-3f is read as 12, .5, e-3 and then f, one 8-character token.
                        if (i + 1 < length && char.ToUpper(buffer.CharAt(start + i + 1)) == 'E')
                        {
                            isReal = true;
                            i++;
                            tokenLength++;
                            if (i + 1 < length && (buffer.CharAt(start + i + 1) == '+' || buffer.CharAt(currentLine.GetOffset() + i + 1) == '-'))
                            {
                                i++;
                                tokenLength++;
                            }
                            while (i + 1 < currentLine.GetTextLength() && char.IsDigit(buffer.CharAt(start + i + 1)))
                            {
                                i++;
                                tokenLength++;
                            }
                        }
                        // A trailing F, M or D, in either case, is consumed and marks the number
                        // as real.
                        if (i + 1 < currentLine.GetTextLength())
                        {
                            char suffix = char.ToUpper(buffer.CharAt(start + i + 1));
                            if (suffix == 'F' || suffix == 'M' || suffix == 'D')
                            {
                                isReal = true;
                                i++;
                                tokenLength++;
                            }
                        }
                        // Integer suffixes are U then L, or L then U, in either case. So 10UL and
                        // 10LU take both letters, and 10U takes one.
                        if (!isReal)
                        {
                            bool isUnsigned = false;
                            if (i + 1 < length && char.ToUpper(buffer.CharAt(start + i + 1)) == 'U')
                            {
                                i++;
                                tokenLength++;
                                isUnsigned = true;
                            }
                            if (i + 1 < length && char.ToUpper(buffer.CharAt(start + i + 1)) == 'L')
                            {
                                i++;
                                tokenLength++;
                                if (!isUnsigned && i + 1 < length && char.ToUpper(buffer.CharAt(start + i + 1)) == 'U')
                                {
                                    i++;
                                    tokenLength++;
                                }
                            }
                        }
                        // The number gets the base style and goes straight into the list, without
                        // EmitToken, so no keyword or marker lookup applies to it.
                        list.Add(new StyledSpan(buffer, currentLine, outputOffset, tokenLength, GetBaseStyle(), false));
                        outputOffset += tokenLength;
                        tokenLength = 0;
                        continue;
                    }
                }
            }
            // The end pattern is matched with the flag SetActive stored when the rule was pushed.
            // The pending token is emitted first, and the end text gets the rule's end style.
            if (inRange && currentRule.GetEndChars() != null && currentRule.GetEndChars().Length != 0 && IsMatch(currentLine, currentRule.GetEndChars(), i, buffer, currentRule.IsActive()))
            {
                this.EmitToken(buffer, ref pendingStyle, list);
                string text = MatchText(currentLine, currentRule.GetEndChars(), i, buffer);
                tokenLength += text.Length;
                list.Add(new StyledSpan(buffer, currentLine, outputOffset, tokenLength, currentRule.GetEndPattern(), false));
                outputOffset += tokenLength;
                tokenLength = 0;
                // The loop's own i++ steps past the last matched character, hence the minus one.
                i += text.Length - 1;
                // Popping and then refreshing the context makes the following characters use the
                // outer rule or the root context.
                openRules.Pop();
                UpdateContext();
                continue;
            }
            bool matched = false;
            if (currentContext != null)
            {
                foreach (XmlPatternRule rule in currentContext.Entries)
                {
                    // Rules whose ReadStartFlag() is true are tried only when no token is pending.
                    if (rule.ReadStartFlag() && tokenLength != 0)
                    {
                        continue;
                    }
                    bool? strict = rule.GetStrictFlag();
                    if (strict.HasValue)
                    {
                        bool? strictValue = rule.GetStrictFlag();
                        bool expected = strictValue.GetValueOrDefault();
                        // With a strict flag set, a rule matches only when its value equals this
                        // test: nothing is pending and every span so far on the line is blank. So
                        // true means only blanks precede the rule, and false means something else
                        // does.
                        bool atTokenStart = tokenLength == 0 && list.TrueForAll(PredicateHolder.PlainTokenTest ?? (PredicateHolder.PlainTokenTest = PredicateHolder.Instance.ShouldKeepUnchanged));
                        if (expected != atTokenStart)
                        {
                            continue;
                        }
                    }
                    if (IsMatch(currentLine, rule.GetStartChars(), i, buffer, currentContext.IsCaseSensitive))
                    {
                        this.EmitToken(buffer, ref pendingStyle, list);
                        string text2 = MatchText(currentLine, rule.GetStartChars(), i, buffer);
                        // TryHandleRule always returns false here, so the standard start handling
                        // below always runs.
                        if (!this.TryHandleRule(text2, buffer, list, rule, ref i))
                        {
                            tokenLength += text2.Length;
                            list.Add(new StyledSpan(buffer, currentLine, outputOffset, tokenLength, rule.GetStartPattern(), false));
                            outputOffset += tokenLength;
                            tokenLength = 0;
                            i += text2.Length - 1;
                            // The stack is created lazily. A line that opens no rule keeps a null
                            // stack.
                            if (openRules == null)
                            {
                                openRules = new ItemStack();
                            }
                            openRules.Push(rule);
                            // Records the context's IsCaseSensitive value on the rule, for use
                            // when its end pattern is matched later.
                            rule.SetActive(currentContext.IsCaseSensitive);
                            UpdateContext();
                        }
                        matched = true;
                        break;
                    }
                }
            }
            if (matched)
            {
                continue;
            }
            // A character below 256 flagged in the context's AllowedChars becomes a token of its
            // own. For the last character of the line the inner test fails, and the character
            // falls through to be counted and emitted after the loop, still on its own because the
            // pending token was already flushed.
            if (currentContext != null && c < '\u0100' && currentContext.AllowedChars[c])
            {
                this.EmitToken(buffer, ref pendingStyle, list);
                if (outputOffset + tokenLength + 1 < currentLine.GetTextLength())
                {
                    tokenLength++;
                    this.EmitToken(buffer, ref pendingStyle, list);
                    continue;
                }
            }
            tokenLength++;
        }
        // Flushes any token still pending at the end of the line, then calls the FinishLine hook.
        this.EmitToken(buffer, ref pendingStyle, list);
        this.FinishLine(buffer, currentLine, list);
        return list;
    }
    /// <summary>
    /// Returns the keyword style of the text at start/length of the line in the context, from the
    /// context's own engine when it was taken from another one; null when it is no keyword.
    /// </summary>
    private CellStyle GetKeywordStyle(ElementRules context, TextBuffer buffer, TextBlock line, int start, int length)
    {
        if (context == null)
        {
            return null;
        }
        // A named context owned by another engine is resolved by that engine, starting from its
        // root context.
        if (context.Name != null && context.owner != this)
        {
            return context.owner.RenderLineStyle(buffer, line, start, length);
        }
        // The token's text is the key. Any value that isn't a CellStyle gives null, meaning the
        // token is not a keyword.
        return context.ElementsByName[buffer.GetText(line.GetOffset() + start, length)] as CellStyle;
    }
    /// <summary>
    /// Emits the pending token as a span. Its style is the one a preceding "next" marker left in
    /// pendingStyle, else its keyword style, else the open rule's style, else the base style; a
    /// span without a style of its own is marked. A "previous" marker restyles the last marked word
    /// span before it; a "next" marker sets pendingStyle for the following token.
    /// </summary>
    private void EmitToken(TextBuffer buffer, ref CellStyle pendingStyle, List<StyledSpan> list)
    {
        if (tokenLength == 0)
        {
            return;
        }
        // The token occupies tokenLength characters from outputOffset in the current line.
        string word = buffer.GetText(currentLine.GetOffset() + outputOffset, tokenLength);
        XmlEntry previousMarker = currentContext != null ? currentContext.ReferencesById[word] as XmlEntry : null;
        if (previousMarker != null)
        {
            // Walks back past blank spans to the nearest other span. Only a marked span, one that
            // had no keyword style of its own, is restyled, and the walk always stops at that
            // first non-blank span.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (!list[i].ShouldKeepUnchanged())
                {
                    if (list[i].IsMarked())
                    {
                        list[i].SetStyle(previousMarker.GetElement());
                    }
                    break;
                }
            }
        }
        // A pending style from a preceding marker takes precedence over the keyword lookup.
        CellStyle style = pendingStyle ?? GetKeywordStyle(currentContext, buffer, currentLine, outputOffset, tokenLength);
        bool marked = style == null;
        if (style == null)
        {
            // An unstyled token inside an open rule takes the rule's root style when it has a
            // foreground, otherwise the base style.
            style = (inRange && currentRule.GetRoot() != null && currentRule.GetRoot().HasForeground) ? currentRule.GetRoot() : GetBaseStyle();
        }
        list.Add(new StyledSpan(buffer, currentLine, outputOffset, tokenLength, style, marked));
        XmlEntry nextMarker = currentContext != null ? currentContext.ReferencesByName[word] as XmlEntry : null;
        if (nextMarker != null)
        {
            // An enabled marker is drawn in the style it gives the next word.
            if (nextMarker.IsEnabled())
            {
                list[list.Count - 1].SetStyle(nextMarker.GetElement());
            }
            // The marker's style is carried to the next emitted token. Any other token clears it,
            // so the style applies to the next token only.
            pendingStyle = nextMarker.GetElement();
        }
        else
        {
            pendingStyle = null;
        }
        // Moves the token start past this token and empties the pending token.
        outputOffset += tokenLength;
        tokenLength = 0;
    }
    /// <summary>
    /// Does nothing. BuildSpans calls it once per line after the last token.
    /// </summary>
    protected void FinishLine(TextBuffer buffer, TextBlock line, List<StyledSpan> spans)
    {
    }
    /// <summary>
    /// Always returns false, so BuildSpans applies its own start handling and pushes the rule.
    /// </summary>
    protected bool TryHandleRule(string text, TextBuffer buffer, List<StyledSpan> spans, XmlPatternRule rule, ref int index)
    {
        return false;
    }
    /// <summary>
    /// Returns the buffer text a pattern covers at offset. Literal characters are copied until the
    /// first mismatch or the line end. The code @@ copies the buffer character, @! skips pattern
    /// text through the next @, and other codes copy nothing. Each pattern step still advances the
    /// position by one. A lone @ at the end of the pattern throws.
    /// </summary>
    private static string MatchText(TextBlock line, char[] pattern, int offset, TextBuffer buffer)
    {
        int position = 0;
        StringBuilder stringBuilder = new StringBuilder();
        for (int i = 0; i < pattern.Length; i++, position++)
        {
            if (offset + position >= line.GetTextLength())
            {
                break;
            }
            if (pattern[i] == '@')
            {
                i++;
                if (i == pattern.Length)
                {
                    throw new Exception(StringTable.epw(2070973947));
                }
                char c = pattern[i];
                if (c == '@')
                {
                    stringBuilder.Append(buffer.CharAt(line.GetOffset() + offset + position));
                }
                else if (c == '!')
                {
                    i++;
                    while (i < pattern.Length)
                    {
                        if (pattern[i] == '@')
                        {
                            break;
                        }
                        i++;
                    }
                }
            }
            else
            {
                if (pattern[i] != buffer.CharAt(line.GetOffset() + offset + position))
                {
                    break;
                }
                stringBuilder.Append(buffer.CharAt(line.GetOffset() + offset + position));
            }
        }
        return stringBuilder.ToString();
    }
    private static bool IsMatch(TextBlock line, char[] pattern, int offset, TextBuffer buffer, bool ignoreCase)
    {
        int i = 0;
        int position = 0;
        while (i < pattern.Length)
        {
            if (pattern[i] == '@')
            {
                i++;
                if (i == pattern.Length)
                {
                    throw new Exception(StringTable.epw(2070973947));
                }
                switch (pattern[i])
                {
                    case '-':
                        {
                            StringBuilder stringBuilder = new StringBuilder();
                            i++;
                            while (i < pattern.Length)
                            {
                                if (pattern[i] == '@')
                                {
                                    break;
                                }
                                stringBuilder.Append(pattern[i++]);
                            }
                            // The text can't precede offset when it would start before the line,
                            // so the check passes.
                            if (offset - stringBuilder.Length < 0)
                            {
                                break;
                            }
                            int j;
                            for (j = 0; j < stringBuilder.Length; j++)
                            {
                                char c = ignoreCase ? char.ToUpperInvariant(buffer.CharAt(line.GetOffset() + offset - stringBuilder.Length + j)) : buffer.CharAt(line.GetOffset() + offset - stringBuilder.Length + j);
                                char c2 = ignoreCase ? char.ToUpperInvariant(stringBuilder[j]) : stringBuilder[j];
                                if (c != c2)
                                {
                                    break;
                                }
                            }
                            // A mismatch means the text isn't there, so matching goes on. A full
                            // match of the text makes the whole pattern fail.
                            if (j < stringBuilder.Length)
                            {
                                break;
                            }
                            return false;
                        }
                    case '@':
                        {
                            if (offset + position < line.GetTextLength() && '@' == buffer.CharAt(line.GetOffset() + offset + position))
                            {
                                break;
                            }
                            return false;
                        }
                    case 'C':
                        {
                            if (offset + position == 0 || offset + position >= line.GetTextLength())
                            {
                                break;
                            }
                            char c3 = buffer.CharAt(line.GetOffset() + offset + position);
                            if (char.IsWhiteSpace(c3) || char.IsPunctuation(c3))
                            {
                                break;
                            }
                            return false;
                        }
                    case '!':
                        {
                            StringBuilder stringBuilder2 = new StringBuilder();
                            i++;
                            while (i < pattern.Length)
                            {
                                if (pattern[i] == '@')
                                {
                                    break;
                                }
                                stringBuilder2.Append(pattern[i++]);
                            }
                            // A text that would run past the buffer end can't follow, so the check
                            // passes.
                            if (line.GetOffset() + offset + position + stringBuilder2.Length >= buffer.GetLength())
                            {
                                break;
                            }
                            int k;
                            for (k = 0; k < stringBuilder2.Length; k++)
                            {
                                char c4 = ignoreCase ? char.ToUpperInvariant(buffer.CharAt(line.GetOffset() + offset + position + k)) : buffer.CharAt(line.GetOffset() + offset + position + k);
                                char c5 = ignoreCase ? char.ToUpperInvariant(stringBuilder2[k]) : stringBuilder2[k];
                                if (c4 != c5)
                                {
                                    break;
                                }
                            }
                            if (k < stringBuilder2.Length)
                            {
                                break;
                            }
                            return false;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            else
            {
                // A literal beyond the end of the line fails the match.
                if (offset + position >= line.GetTextLength())
                {
                    return false;
                }
                char c6 = ignoreCase ? char.ToUpperInvariant(buffer.CharAt(line.GetOffset() + offset + position)) : buffer.CharAt(line.GetOffset() + offset + position);
                char c7 = ignoreCase ? char.ToUpperInvariant(pattern[i]) : pattern[i];
                if (c6 != c7)
                {
                    return false;
                }
            }
            i++;
            position++;
        }
        return true;
    }
    [Serializable]
    private sealed partial class PredicateHolder
    {
        /// <summary>
        /// Cached delegate for the TrueForAll test in BuildSpans, created on first use.
        /// </summary>
        public static Predicate<StyledSpan> PlainTokenTest;
        public static readonly PredicateHolder Instance = new PredicateHolder();

        /// <summary>
        /// True for a blank (space or tab) span.
        /// </summary>
        public bool ShouldKeepUnchanged(StyledSpan span)
        {
            return span.ShouldKeepUnchanged();
        }
    }
}
/// <summary>
/// A long value whose kind tag is 11. It converts from other value kinds through AssignFrom and
/// from boxed objects through SetValue(object).
/// </summary>
internal sealed class Int64Variant : ValueBase
{
    private long value;
    public Int64Variant()
    {
    }
    public long GetValue()
    {
        return value;
    }
    public void SetValue(long newValue)
    {
        value = newValue;
    }
    public override object BoxedValue
    {
        get { return GetValue(); }
    }
    /// <summary>
    /// Unsigned, float and double inputs are cast directly. Every other type goes through
    /// Convert.ToInt64, which needs an IConvertible value and throws OverflowException when the
    /// value doesn't fit.
    /// </summary>
    public override void SetValue(object boxed)
    {
        if (boxed is ulong)
        {
            // The cast wraps, so ulong.MaxValue becomes -1.
            SetValue((long)(ulong)boxed);
        }
        else
        {
            if (boxed is float)
            {
                // Floating casts truncate toward zero, so 2.9f gives 2 and -2.9 gives -2.
                SetValue((long)(float)boxed);
            }
            else
            {
                if (boxed is double)
                {
                    SetValue((long)(double)boxed);
                }
                else
                {
                    SetValue(Convert.ToInt64(boxed));
                }
            }
        }
    }
    /// <summary>
    /// Copies both the value and DataType, so the clone converts and reports like the original.
    /// </summary>
    public override ValueBase Clone()
    {
        Int64Variant copy = new Int64Variant();
        copy.SetValue(value);
        copy.DataType = DataType;
        return copy;
    }
    public override int Kind
    {
        // Matches the tag AssignFrom uses to recognise another Int64Variant.
        get { return 11; }
    }
    /// <summary>
    /// Copies the other value's DataType and converts its payload by kind. Unknown kinds throw
    /// ArgumentOutOfRangeException. The casts of the unsigned 64-bit, pointer and float cases are
    /// unchecked, while the double at tag 24 and the object at tag 4 use Convert and can throw on
    /// overflow.
    /// </summary>
    public override ValueBase AssignFrom(ValueBase source)
    {
        // DataType is copied before conversion, so it changes even when the conversion then
        // throws.
        DataType = source.DataType;
        switch (source.Kind)
        {
            case 2:
                // Convert.ToByte maps true to 1 and false to 0.
                SetValue(Convert.ToByte(((BoolValue)source).Value));
                break;
            case 22:
                SetValue(((CharValue)source).Value);
                break;
            case 15:
                SetValue(((Int16Value)source).ShortValue);
                break;
            case 7:
                SetValue(((IntegerValue)source).GetValue());
                break;
            case 9:
                SetValue(((ByteValue)source).GetValue());
                break;
            case 0:
                SetValue(((UInt16Variant)source).GetValue());
                break;
            case 21:
                SetValue(((UIntValue)source).GetValue());
                break;
            case 11:
                SetValue(((Int64Variant)source).GetValue());
                break;
            case 19:
                SetValue((long)((UnsignedLongValue)source).GetValue());
                break;
            case 24:
                // Convert.ToInt64 rounds to the nearest integer, with ties to even, so 2.5 gives 2
                // and 3.5 gives 4. The cast used for tag 17 truncates instead, giving 2 and 3.
                SetValue(Convert.ToInt64(((DoubleValue2)source).GetValue()));
                break;
            case 4:
                SetValue(Convert.ToInt64(((ObjectValue)source).GetValue()));
                break;
            case 14:
                SetValue((long)((PointerValue)source).GetValue());
                break;
            case 8:
                // The pointer value is read as unsigned and then cast, so values above
                // long.MaxValue wrap to negative.
                SetValue((long)(ulong)((UIntPtrValue)source).GetPointerValue());
                break;
            case 10:
                // Truncates toward zero, like the float case in SetValue.
                SetValue((long)((FloatValue)source).GetValue());
                break;
            case 17:
                SetValue((long)((DoubleValue)source).Value());
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        return this;
    }
}
/// <summary>
/// Contract for a transform that processes input in blocks. TransformBlock writes into a
/// caller-supplied output buffer at an offset and returns an int. TransformFinalBlock handles the
/// last input and returns a new array.
/// </summary>
internal abstract class BlockTransform : IDisposable
{
    public abstract int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
    public abstract byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount);
    protected BlockTransform()
    {
    }
    /// <summary>
    /// The default Dispose does nothing. Subclasses override it to release their own state.
    /// </summary>
    public virtual void Dispose()
    {
    }
}
