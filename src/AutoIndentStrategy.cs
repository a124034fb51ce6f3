/*
 * Holds two editing helpers and a block-buffering cipher wrapper. TabsToSpacesFilter rewrites a
 * selected range, replacing one looked-up string with a run of spaces as wide as the configured
 * tab indent. On each newline, AutoIndentStrategy reindents the line from the leading whitespace
 * of the line above, following the configured indent style, and moves the caret past that indent,
 * with the edits grouped as one undo step. It also has bracket scans that give up at quotes and
 * comment markers. BlockBuffer feeds bytes to an inner block transform one whole block at a time
 * and holds any shorter tail until a final call flushes it and resets the state.
 */
using System;
using System.Text;

public sealed class TabsToSpacesFilter : SelectionEditAction
{
    public TabsToSpacesFilter()
    {
    }

    protected override void ApplyToRange(TextBuffer buffer, int offset, int length)
    {
        // The range is read once, edited as a string and written back in one replacement, so the
        // text outside the range is not touched even when the range changes length.
        string text = buffer.GetText(offset, length);
        // With a TabIndent of 4, each replaced occurrence becomes four spaces. A negative
        // TabIndent makes the string constructor throw ArgumentOutOfRangeException.
        string tabIndent = new string(' ', EditorSettings.GetProperties().TabIndent);
        buffer.ReplaceTextByLength(offset, length, text.Replace(StringTable.LookupString(2071043793), tabIndent));
    }
}

public sealed class AutoIndentStrategy : ITextScanner
{
    public AutoIndentStrategy()
    {
    }

    /// <summary>
    /// ReindentLine trims only space and tab. String.Trim() with no arguments, used in
    /// CopyPreviousIndent, strips every Unicode whitespace character.
    /// </summary>
    private static readonly char[] charsToEliminate = new[] { ' ', '\t' };

    /// <summary>
    /// Returns the leading run of characters that Char.IsWhiteSpace accepts, unchanged, so tabs
    /// stay tabs. A line of only whitespace returns its whole text. Throws when lineIndex is
    /// negative or past the last line.
    /// </summary>
    protected string GetLeadingWhitespace(EditorContext context, int lineIndex)
    {
        if (lineIndex < 0 || lineIndex > context.GetBuffer().GetLastLineIndex())
        {
            throw new ArgumentOutOfRangeException(StringTable.LookupString(2070970963));
        }
        string text = SourceTextHelper.GetLineText(context.GetBuffer(), lineIndex);
        StringBuilder result = new StringBuilder();
        foreach (char ch in text)
        {
            if (!Char.IsWhiteSpace(ch))
            {
                break;
            }
            result.Append(ch);
        }
        return result.ToString();
    }

    protected int CopyPreviousIndent(EditorContext context, int lineIndex)
    {
        string previousIndentation = lineIndex == 0 ? String.Empty : GetLeadingWhitespace(context, lineIndex - 1);
        if (previousIndentation.Length > 0)
        {
            // Example: previous indent '\t\t' and current line '  x ' give '\t\tx', and 2 is
            // returned.
            string lineText = previousIndentation + SourceTextHelper.GetLineText(context.GetBuffer(), lineIndex).Trim();
            TextBlock segment = context.GetBuffer().GetLineSegment(lineIndex);
            ReindentLine(context.GetBuffer(), segment, lineText);
        }
        return previousIndentation.Length;
    }

    /// <summary>
    /// Makes the segment's line read exactly text while rewriting as little as possible. The
    /// content of text, meaning text without its outer spaces and tabs, is searched for in the
    /// current line. If it is found, only the parts after it and before it are replaced. Otherwise
    /// the whole line is replaced. A line that already equals text is left alone.
    /// </summary>
    public static void ReindentLine(TextBuffer buffer, TextBlock segment, string text)
    {
        if (buffer == null)
        {
            throw new ArgumentNullException(StringTable.LookupString(2070970950));
        }
        if (segment == null)
        {
            throw new ArgumentNullException(StringTable.LookupString(2070970953));
        }
        if (text == null)
        {
            throw new ArgumentNullException(StringTable.LookupString(2070971004));
        }
        // Despite its name, this holds the content, not the indentation.
        string actualIndentationCharacters = text.Trim(charsToEliminate);
        string str = buffer.GetLineTextByExtent(segment);
        if (str == text)
        {
            return;
        }
        int index = str.IndexOf(actualIndentationCharacters);
        if (actualIndentationCharacters.Length > 0 && index >= 0)
        {
            buffer.GetUndoGroup().BeginGroup();
            try
            {
                int i;
                // Afterwards, i is the number of leading spaces and tabs in text.
                for (i = 0; i < text.Length; i++)
                {
                    char c = text[i];
                    if (c != ' ' && c != '\t')
                    {
                        break;
                    }
                }
                // Counts text's trailing spaces and tabs: total length minus content minus the
                // leading run.
                int insertLength = text.Length - actualIndentationCharacters.Length - i;
                int lineStartOffset = segment.GetOffset();
                // The tail is replaced first because replacing the prefix changes the length and
                // would shift the offsets that use index. Example: line '\tfoo  ' and text '
                // foo' give index 1 and i 4. First the 2 characters after 'foo' become nothing,
                // then the 1-character prefix becomes four spaces.
                buffer.ReplaceTextByLength(lineStartOffset + index + actualIndentationCharacters.Length, segment.GetTextLength() - index - actualIndentationCharacters.Length, text.Substring(text.Length - insertLength));
                buffer.ReplaceTextByLength(lineStartOffset, index, text.Substring(0, i));
            }
            finally
            {
                // The finally block closes the undo group even if a replacement throws, so one
                // undo reverts both edits.
                buffer.GetUndoGroup().EndGroup();
            }
        }
        else
        {
            buffer.ReplaceTextByLength(segment.GetOffset(), segment.GetTextLength(), text);
        }
    }

    /// <summary>
    /// Smart indentation follows the same path as Auto.
    /// </summary>
    protected int ComputeSmartIndent(EditorContext context, int lineIndex)
    {
        return CopyPreviousIndent(context, lineIndex);
    }

    /// <summary>
    /// Acts only on a typed newline. The offset argument and every other character are ignored.
    /// </summary>
    public void Replace(EditorContext context, int lineIndex, int offset, char charCode)
    {
        if (charCode == '\n')
        {
            context.GetCaret().SetColumn(IndexOf(context, lineIndex));
        }
    }

    /// <summary>
    /// Returns the column for the line: 0 under None, with the line left unchanged, or the
    /// inherited indent length under Auto and Smart. An unknown style throws with the style's name
    /// appended to the message.
    /// </summary>
    public int IndexOf(EditorContext context, int lineIndex)
    {
        context.GetBuffer().GetUndoGroup().BeginGroup();
        int result;
        switch (EditorSettings.GetProperties().IndentStyle)
        {
            case TextEditorPlus.Document.IndentStyle.None:
                result = 0;
                break;
            case TextEditorPlus.Document.IndentStyle.Auto:
                result = CopyPreviousIndent(context, lineIndex);
                break;
            case TextEditorPlus.Document.IndentStyle.Smart:
                result = ComputeSmartIndent(context, lineIndex);
                break;
            default:
                throw new NotSupportedException(StringTable.LookupString(2070970983) + EditorSettings.GetProperties().IndentStyle.ToString());
        }
        context.GetBuffer().GetUndoGroup().EndGroup();
        return result;
    }

    /// <summary>
    /// Reindents lines startLine to endLine inclusive in one undo group and discards the returned
    /// columns. Lines go in ascending order, so each line copies the already reindented line above
    /// it.
    /// </summary>
    public void Remove(EditorContext context, int startLine, int endLine)
    {
        context.GetBuffer().GetUndoGroup().BeginGroup();
        for (int i = startLine; i <= endLine; i++)
        {
            IndexOf(context, i);
        }
        context.GetBuffer().GetUndoGroup().EndGroup();
    }

    public int FindMatch(TextBuffer buffer, int offset, char isChar, char oppositeChar)
    {
        int depth = -1;
        for (int i = offset; i >= 0; i--)
        {
            char c = buffer.CharAt(i);
            if (c == isChar)
            {
                depth++;
                if (depth == 0)
                {
                    return i;
                }
            }
            else if (c == oppositeChar)
            {
                depth--;
            }
            else if (c == '"' || c == '\'')
            {
                break;
            }
            else if (c == '/' && i > 0 && (buffer.CharAt(i - 1) == '/' || buffer.CharAt(i - 1) == '*'))
            {
                break;
            }
        }
        return -1;
    }

    public int FindPreviousMatch(TextBuffer buffer, int offset, char isChar, char oppositeChar)
    {
        int depth = 1;
        for (int i = offset; i < buffer.GetLength(); i++)
        {
            char c = buffer.CharAt(i);
            if (c == isChar)
            {
                depth++;
            }
            else if (c == oppositeChar)
            {
                depth--;
                if (depth == 0)
                {
                    return i;
                }
            }
            else if (c == '"' || c == '\'')
            {
                break;
            }
            else if (c == '/' && i > 0)
            {
                if (buffer.CharAt(i - 1) == '/')
                {
                    break;
                }
            }
            else if (c == '*' && i > 0 && buffer.CharAt(i - 1) == '/')
            {
                break;
            }
        }
        return -1;
    }
}

/// <summary>
/// Lets callers pass any number of bytes to a fixed-block transform. Whole blocks are transformed
/// at once, and a shorter tail waits in buffer until more input or a final call.
/// </summary>
internal class BlockBuffer : TransformBase
{
    /// <summary>
    /// One block long. Only the first bufferedCount bytes are pending input.
    /// </summary>
    internal byte[] buffer;
    /// <summary>
    /// Stays below buffer.Length between calls, because a buffer that becomes full is transformed
    /// at once.
    /// </summary>
    internal int bufferedCount;
    internal bool writing;
    internal IByteTransform innerTransform;

    protected BlockBuffer()
    {
    }

    public BlockBuffer(IByteTransform transform)
    {
        if (transform == null)
        {
            throw new ArgumentNullException(StringTable.LookupString(2071039831));
        }

        innerTransform = transform;
        buffer = new byte[transform.GetBlockSize()];
        bufferedCount = 0;
    }

    public override string AlgorithmName
    {
        get { return innerTransform.AlgorithmName; }
    }

    /// <summary>
    /// Reset runs first, so pending bytes from an earlier message are discarded before the inner
    /// transform is initialized again.
    /// </summary>
    public override void Initialize(bool forEncryption, CipherOptions options)
    {
        writing = forEncryption;
        Reset();
        innerTransform.Initialize(forEncryption, options);
    }

    public override int GetBlockSize()
    {
        return innerTransform.GetBlockSize();
    }

    /// <summary>
    /// Despite its name, this returns the output size of a streaming call: pending plus new bytes,
    /// rounded down to whole blocks. With block 16, 5 pending and 30 new, that is 35 - 3 = 32.
    /// </summary>
    public override int DecryptFinal(int inputLength)
    {
        int totalLen = inputLength + bufferedCount;
        int restLen = totalLen % buffer.Length;
        return totalLen - restLen;
    }

    /// <summary>
    /// Returns the output size of a final call, which also emits the partial block. With the same
    /// numbers it returns 35.
    /// </summary>
    public override int Decrypt(int inputLength)
    {
        return inputLength + bufferedCount;
    }

    /// <summary>
    /// Returns null for a count below 1, or when no whole block is ready yet and the bytes are only
    /// buffered.
    /// </summary>
    public override byte[] Decrypt(byte[] inputBuffer, int inputOffset, int inputCount)
    {
        if (inputBuffer == null)
        {
            throw new ArgumentNullException(StringTable.LookupString(2071039812));
        }

        if (inputCount < 1)
        {
            return null;
        }

        int lengthOut = DecryptFinal(inputCount);
        byte[] outputBuffer = lengthOut > 0 ? new byte[lengthOut] : null;
        int produced = Decrypt(inputBuffer, inputOffset, inputCount, outputBuffer, 0);
        if (lengthOut > 0 && produced < lengthOut)
        {
            byte[] result = new byte[produced];
            Array.Copy(outputBuffer, 0, result, 0, produced);
            outputBuffer = result;
        }
        return outputBuffer;
    }

    /// <summary>
    /// outputBuffer needs room for DecryptFinal(inputCount) bytes from outputOffset. A negative
    /// count throws, and zero does nothing.
    /// </summary>
    public override int Decrypt(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
    {
        if (inputCount < 1)
        {
            if (inputCount < 0)
            {
                throw new ArgumentException(StringTable.LookupString(2071039409));
            }
            return 0;
        }

        int inputBlockSize = GetBlockSize();
        int outputSize = DecryptFinal(inputCount);
        if (outputSize > 0 && outputOffset + outputSize > outputBuffer.Length)
        {
            throw new DataLengthException(StringTable.LookupString(2071039022));
        }

        int produced = 0;
        // Trace with block 16, 5 pending and 30 new: 11 bytes fill the buffer (16 out), one of the
        // remaining 19 goes straight through (32 out), and 3 bytes are staged.
        int leftToProcess = buffer.Length - bufferedCount;
        if (inputCount > leftToProcess)
        {
            Array.Copy(inputBuffer, inputOffset, buffer, bufferedCount, leftToProcess);
            produced += innerTransform.Transform(buffer, 0, outputBuffer, outputOffset);
            bufferedCount = 0;
            inputCount -= leftToProcess;
            inputOffset += leftToProcess;
            // The comparison is strict, so an exact last block is staged below and transformed
            // there by the full-buffer check.
            while (inputCount > buffer.Length)
            {
                produced += innerTransform.Transform(inputBuffer, inputOffset, outputBuffer, outputOffset + produced);
                inputCount -= inputBlockSize;
                inputOffset += inputBlockSize;
            }
        }

        Array.Copy(inputBuffer, inputOffset, buffer, bufferedCount, inputCount);
        bufferedCount += inputCount;
        if (bufferedCount == buffer.Length)
        {
            produced += innerTransform.Transform(buffer, 0, outputBuffer, outputOffset + produced);
            bufferedCount = 0;
        }

        return produced;
    }

    /// <summary>
    /// Flushes the pending partial block, or only resets when nothing is pending. Returns
    /// EmptyBytes rather than null.
    /// </summary>
    public override byte[] Decrypt()
    {
        byte[] outputBytes = EmptyBytes;
        int resultLength = Decrypt(0);
        if (resultLength > 0)
        {
            outputBytes = new byte[resultLength];
            int produced = Decrypt(outputBytes, 0);
            if (produced < outputBytes.Length)
            {
                byte[] result = new byte[produced];
                Array.Copy(outputBytes, 0, result, 0, produced);
                outputBytes = result;
            }
        }
        else
        {
            Reset();
        }
        return outputBytes;
    }

    public override byte[] DecryptFinal(byte[] inputBuffer, int inputOffset, int inputCount)
    {
        if (inputBuffer == null)
        {
            throw new ArgumentNullException(StringTable.LookupString(2071039823));
        }

        // The final output size includes the pending bytes. The flushed remainder is written
        // directly after the streamed output in the same array.
        int outputByteCount = Decrypt(inputCount);
        byte[] outputBytes = EmptyBytes;
        if (outputByteCount > 0)
        {
            outputBytes = new byte[outputByteCount];
            int count = inputCount > 0 ? Decrypt(inputBuffer, inputOffset, inputCount, outputBytes, 0) : 0;
            count += Decrypt(outputBytes, count);
            if (count < outputBytes.Length)
            {
                byte[] result = new byte[count];
                Array.Copy(outputBytes, 0, result, 0, count);
                outputBytes = result;
            }
        }
        else
        {
            Reset();
        }
        return outputBytes;
    }

    /// <summary>
    /// Transforms the whole staging buffer in place but copies out only bufferedCount bytes, and
    /// returns that count. Reset in finally also runs when a check throws, so no bytes carry over
    /// into the next message.
    /// </summary>
    public override int Decrypt(byte[] outputBuffer, int outputOffset)
    {
        try
        {
            if (bufferedCount != 0)
            {
                if (!innerTransform.IsPartialBlockOkay)
                {
                    throw new DataLengthException(StringTable.LookupString(2071039858));
                }

                if (outputOffset + bufferedCount > outputBuffer.Length)
                {
                    throw new DataLengthException(StringTable.LookupString(2071038108));
                }

                innerTransform.Transform(buffer, 0, buffer, 0);
                Array.Copy(buffer, 0, outputBuffer, outputOffset, bufferedCount);
            }
            return bufferedCount;
        }
        finally
        {
            Reset();
        }
    }

    /// <summary>
    /// Zeroes the staging bytes, clears the count and resets the inner transform.
    /// </summary>
    public override void Reset()
    {
        Array.Clear(buffer, 0, buffer.Length);
        bufferedCount = 0;
        innerTransform.Reset();
    }
}
