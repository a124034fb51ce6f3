/*
 * Finds and replaces text in an editor document and searches files on disk, turning the search
 * text into a .NET Regex through BuildRegex according to mode, case and whole-word settings.
 * SelectMatch steps through matches one at a time, keeping the compiled regex and the next start
 * offset in fields between calls. HighlightAll marks every match with a background span, while
 * ReplaceFirst and ReplaceAll edit the buffer inside one undo batch and one update block.
 * FindFiles walks a directory tree and SearchFile records per-line hits as FileResult and MatchHit
 * objects. Each caller of BuildRegex stores the result in the shared regex field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

public sealed partial class SearchReplacer
{
    public sealed partial class FileResult
    {
        private string filePath;

        /// <summary>
        /// Starts empty in the constructor and is filled by SearchFile, one entry per line that
        /// matched.
        /// </summary>
        private List<MatchHit> matches;

        public FileResult(string path)
        {
            Matches = new List<MatchHit>();
            FilePath = path;
        }

        public string FilePath
        {
            get { return filePath; }
            private set { filePath = value; }
        }

        public List<MatchHit> Matches
        {
            get { return matches; }
            private set { matches = value; }
        }
    }

    public sealed partial class MatchHit
    {
        /// <summary>
        /// Zero-based position of the match within LineText, taken from Match.Index on that single
        /// line.
        /// </summary>
        private int column;

        /// <summary>
        /// One-based, counted by SearchFile as it reads lines.
        /// </summary>
        private int lineNumber;

        private string lineText;

        private string matchText;

        public MatchHit(int column, int lineNumber, string lineText, string matchText)
        {
            MatchText = matchText;
            LineText = lineText;
            LineNumber = lineNumber;
            Column = column;
        }

        public int Column
        {
            get { return column; }
            private set { column = value; }
        }

        public int LineNumber
        {
            get { return lineNumber; }
            private set { lineNumber = value; }
        }

        public string LineText
        {
            get { return lineText; }
            private set { lineText = value; }
        }

        public string MatchText
        {
            get { return matchText; }
            private set { matchText = value; }
        }
    }

    private SearchMode mode;

    private bool matchCase;

    private bool wholeWord;

    private DocumentHost document;

    /// <summary>
    /// Shared by every search method; SelectMatch builds a new one only while this is null,
    /// otherwise it reuses whatever the last method stored, so its text and forward arguments then
    /// have no effect on the pattern.
    /// </summary>
    private Regex regex;

    /// <summary>
    /// Offset in the buffer text where the next SelectMatch search starts; only meaningful once
    /// regex has been set.
    /// </summary>
    private int nextStart;

    public SearchMode Mode
    {
        get { return mode; }
        set { mode = value; }
    }

    public bool MatchCase
    {
        get { return matchCase; }
        set { matchCase = value; }
    }

    public bool WholeWord
    {
        get { return wholeWord; }
        set { wholeWord = value; }
    }

    public DocumentHost Document
    {
        get { return document; }
        set { document = value; }
    }

    public SearchReplacer()
    {
        regex = null;
    }

    /// <summary>
    /// Normal mode matches the text literally, Wildcard escapes it and then rewrites two escaped
    /// sequences, Extended rewrites one sequence without escaping, and RegularExpression passes the
    /// text through unchanged.
    /// </summary>
    public static Regex BuildRegex(string text, SearchMode mode, bool matchCase, bool wholeWord, bool forward)
    {
        switch (mode)
        {
            case SearchMode.Normal:
                text = Regex.Escape(text);
                break;
            case SearchMode.Wildcard:
                text = Regex.Escape(text);
                text = text.Replace(StringTable.Get(2070971354), StringTable.Get(2070971331)).Replace(StringTable.Get(2070971381), StringTable.Get(2070971390));
                break;
            case SearchMode.Extended:
                text = text.Replace(StringTable.Get(2071048802), StringTable.Get(2071067078));
                break;
            case SearchMode.RegularExpression:
                break;
        }

        // Wildcard patterns are always wrapped, the same way as whole-word searches.
        if (wholeWord || mode == SearchMode.Wildcard)
        {
            text = string.Format(StringTable.Get(2070971367), StringTable.Get(2070971159), text);
        }

        RegexOptions options = RegexOptions.None;
        // Backward searches use RightToLeft, so Match scans leftward from its start offset.
        if (!forward)
        {
            options |= RegexOptions.RightToLeft;
        }

        if (!matchCase)
        {
            options |= RegexOptions.IgnoreCase;
        }

        // The one-second timeout surfaces as RegexMatchTimeoutException, which the callers below
        // catch or let pass.
        return new Regex(text, options, TimeSpan.FromSeconds(1.0));
    }

    public bool SelectMatch(string text, bool forward)
    {
        if (Document == null || Document.Buffer() == null || Document.Buffer().Length() == 0)
        {
            return false;
        }

        if (string.IsNullOrEmpty(text))
        {
            return false;
        }

        try
        {
            Match match;
            // The first call starts at offset 0, or at the last character when searching backward.
            if (regex == null)
            {
                regex = BuildRegex(text, Mode, MatchCase, WholeWord, forward);
                match = regex.Match(Document.Buffer().GetText(), forward ? 0 : (Document.Buffer().Length() - 1));
            }
            else
            {
                match = regex.Match(Document.Buffer().GetText(), Math.Max(0, nextStart));
            }

            if (!match.Success)
            {
                return false;
            }

            // With a match at 10 of length 4, forward gives 14 and backward gives 9; a backward
            // match at 0 gives -1, which Math.Max above clamps to 0 on the next call.
            nextStart = (forward ? (match.Index + match.Length) : (match.Index - 1));
            CellPosition start = Document.Buffer().OffsetToPosition(match.Index);
            CellPosition end = Document.Buffer().OffsetToPosition(match.Index + match.Length);
            // The whole match is selected, the view scrolls to its first row and the caret moves
            // to its end.
            Document.Editor().GetSelection().SelectRange(start, end, false);
            Document.Editor().ScrollTo(start.RowIndex);
            Document.Editor().GetCaret().SetPosition(Document.Buffer().OffsetToPosition(match.Index + match.Length));
            return true;
        }
        catch (RegexMatchTimeoutException)
        {
            return false;
        }
    }

    public int HighlightAll(string text)
    {
        int result = 0;
        Document.BeginUpdate();
        try
        {
            var color = EditorSettings.Current().CaretMarkerColor.BackgroundColor;
            regex = BuildRegex(text, Mode, MatchCase, WholeWord, true);
            // Matches are evaluated lazily during this loop, so a timeout can stop it partway.
            foreach (Match item in regex.Matches(Document.Buffer().GetText()))
            {
                var span = new HighlightSpan(item.Index, item.Length, HighlightStyle.Background, color);
                Document.Buffer().GetMarkers().Add(span);
                result++;
            }

            return result;
        }
        catch (RegexMatchTimeoutException)
        {
            // Spans added before the timeout stay on the buffer and are counted in the returned
            // value.
            return result;
        }
        catch (ArgumentException)
        {
            // An invalid pattern makes BuildRegex throw here, before any span is added.
            return 0;
        }
        finally
        {
            Document.EndUpdate();
        }
    }

    public bool ReplaceFirst(string text, string replacement)
    {
        bool result = false;
        Document.Buffer().GetUndoStack().BeginBatch();
        Document.BeginUpdate();
        try
        {
            regex = BuildRegex(text, Mode, MatchCase, WholeWord, true);
            Match match = regex.Match(Document.Buffer().GetText());
            if (match.Success)
            {
                // The replacement string is passed as given, not through Regex substitution, so
                // group references in it stay literal.
                Document.Buffer().ReplaceText(match.Index, match.Length, replacement);
                result = true;
            }
        }
        finally
        {
            // Closing the batch in finally keeps the undo stack balanced even if building or
            // matching throws.
            Document.Buffer().GetUndoStack().EndBatch();
            Document.EndUpdate();
        }

        return result;
    }

    public int ReplaceAll(string text, string replacement)
    {
        int num = 0;
        int shift = 0;
        Document.Buffer().GetUndoStack().BeginBatch();
        Document.BeginUpdate();
        try
        {
            regex = BuildRegex(text, Mode, MatchCase, WholeWord, true);
            // The matches are found in one snapshot of the text taken before any edit, so each
            // offset is moved by what the earlier replacements added or removed.
            foreach (Match item in regex.Matches(Document.Buffer().GetText()))
            {
                Document.Buffer().ReplaceText(item.Index + shift, item.Length, replacement);
                // Replacing "ab" with "xyz" at matches 0 and 5: the first edit makes shift 1, so
                // the second lands at 6.
                shift += replacement.Length - item.Length;
                num++;
            }

            return num;
        }
        finally
        {
            Document.Buffer().GetUndoStack().EndBatch();
            Document.EndUpdate();
        }
    }

    public List<FileResult> FindFiles(string text, string directory, string filePatterns, bool forward)
    {
        List<FileResult> list = new List<FileResult>();
        regex = BuildRegex(text, Mode, MatchCase, WholeWord, forward);
        DirectoryInfo directoryInfo = new DirectoryInfo(directory);
        // Patterns are split on commas with empty entries dropped, and each is trimmed before use.
        string[] array = filePatterns.Split(
new char[1]
        {
            ','
        }, StringSplitOptions.RemoveEmptyEntries);
        foreach (string searchPattern in array)
        {
            // Searches all subdirectories; a file matched by two patterns is searched and listed
            // twice.
            FileInfo[] files = directoryInfo.GetFiles(searchPattern.Trim(), SearchOption.AllDirectories);
            foreach (FileInfo file in files)
            {
                // SearchFile uses the regex built from text above.
                FileResult result = SearchFile(file);
                // Every file gets a FileResult, including files with no matches.
                list.Add(result);
            }
        }

        return list;
    }

    private FileResult SearchFile(FileInfo file)
    {
        int num = 1;
        FileResult result = new FileResult(file.FullName);
        using (StreamReader streamReader = new StreamReader(file.FullName))
        {
            string text;
            // Each line is matched separately, so a pattern cannot span lines.
            for (; (text = streamReader.ReadLine()) != null; num++)
            {
                // Only one hit per line is recorded: the leftmost, or the rightmost when the regex
                // was built for backward search.
                Match match = regex.Match(text);
                if (match.Success)
                {
                    result.Matches.Add(new MatchHit(match.Index, num, text, match.ToString()));
                }
            }
        }

        return result;
    }
}
