/*
 * Parses a byte array into a tree of TreeItem nodes from a line-based text format, and writes such
 * a tree back out. On input, each item is read as an optional keyword that sets Negated, then
 * optional prefix keywords, a name, an optional "=" modifier with a quoted argument, and an
 * optional brace-delimited list of children. Text from ';' to the end of a line is skipped like
 * whitespace. Parse errors are raised internally as FormatException and turned into a false result
 * with a message by TryParse. Serialize indents children with tabs and keeps the original text
 * encoding and its trailing terminator.
 */
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Lee y escribe listas anidadas de elementos en formato de texto.
/// </summary>
public static class ContentEncoder
{
    /// <summary>
    /// Intenta interpretar el contenido indicado.
    /// </summary>
    public static bool TryParse(byte[] data, out List<TreeItem> items, out string error)
    {
        // Both out values are assigned before any return. Null or empty data counts as success and
        // yields an empty list.
        items = new List<TreeItem>();
        error = null;
        if (data == null || data.Length == 0)
        {
            return true;
        }

        // DecodeText picks UTF-16 or code page 1252 and trims trailing NUL characters, so a
        // zero-terminated buffer parses like plain text.
        string text = DecodeText(data);
        int pos = 0;
        try
        {
            while (true)
            {
                SkipWhitespace(text, ref pos);
                if (pos >= text.Length)
                {
                    break;
                }

                // A stray closing brace at top level is caught here so it gets its own message.
                // Otherwise ParseItem would fail later with the generic empty-token error from
                // ReadToken.
                if (text[pos] == '}')
                {
                    error = StringTable.LookupString(2071066902);
                    return false;
                }

                items.Add(ParseItem(text, ref pos, false));
            }

            return true;
        }
        catch (FormatException ex)
        {
            // Only FormatException becomes a false result; any other exception propagates to the
            // caller.
            error = ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Escribe los elementos con la misma codificación que el contenido original.
    /// </summary>
    public static byte[] Serialize(IList<TreeItem> items, byte[] original)
    {
        // Items are separated by a looked-up string, and one more copy is appended at the end when
        // anything was written. A null or empty list yields empty text, which EncodeText still
        // wraps in a byte-order mark and terminator if the original had them.
        StringBuilder builder = new StringBuilder();
        if (items != null)
        {
            for (int i = 0; i < items.Count; i++)
            {
                WriteItem(builder, items[i], 0);
                if (i + 1 < items.Count)
                {
                    builder.Append(StringTable.LookupString(2071051571));
                }
            }
        }

        if (builder.Length > 0)
        {
            builder.Append(StringTable.LookupString(2071051571));
        }

        return EncodeText(builder.ToString(), original);
    }

    private static void WriteItem(StringBuilder builder, TreeItem item, int indent)
    {
        // Each nesting level adds one tab, so a child of a top-level item starts with one tab.
        builder.Append('\t', indent);
        if (item.Negated)
        {
            builder.Append(StringTable.LookupString(2071067130));
        }

        // Prefix is written verbatim. ParseItem joins several prefix words with a looked-up
        // separator, so they round-trip as a single string.
        if (!string.IsNullOrEmpty(item.Prefix))
        {
            builder.Append(item.Prefix).Append(' ');
        }

        builder.Append(QuoteName(item.LocalName));
        if (!string.IsNullOrEmpty(item.Modifier))
        {
            // The modifier argument is always written in quoted form: one looked-up string inside
            // it is replaced by another, the same substitution QuoteName uses. A literal quote
            // closes it, because ReadQuoted requires one to end the argument.
            builder.Append(StringTable.LookupString(2071051565)).Append(item.Modifier).Append(StringTable.LookupString(2071067117)).Append((item.ModifierArgument ?? string.Empty).Replace(StringTable.LookupString(2071051978), StringTable.LookupString(2071051908))).Append('\'');
        }

        // Children are written only for non-negated items. This matches ParseItem, which reads a
        // brace list only when the item is not negated, so children of a negated item are not
        // written.
        if (!item.Negated && item.Children.Count > 0)
        {
            builder.Append(StringTable.LookupString(2071051571)).Append('\t', indent).Append(StringTable.LookupString(2071066937));
            foreach (TreeItem child in item.Children)
            {
                WriteItem(builder, child, indent + 1);
            }

            builder.Append('\t', indent).Append('}');
        }

        builder.Append(StringTable.LookupString(2071051571));
    }

    private static string QuoteName(string name)
    {
        // An empty or null name is written as a looked-up string rather than nothing, because
        // ReadName throws on a missing name.
        if (string.IsNullOrEmpty(name))
        {
            return StringTable.LookupString(2071051908);
        }

        foreach (char c in name)
        {
            // Names containing space, tab, '=', ';' or a quote are wrapped and have their inner
            // quote strings substituted. All other names are written raw.
            if (c == ' ' || c == '\t' || c == '=' || c == ';' || c == '\'')
            {
                return StringTable.LookupString(2071051978) + name.Replace(StringTable.LookupString(2071051978), StringTable.LookupString(2071051908)) + StringTable.LookupString(2071051978);
            }
        }

        return name;
    }

    /// <summary>
    /// Recursive descent: pos is advanced past everything this item consumed, including its
    /// children and closing brace. Each nested child calls back in with negated false.
    /// </summary>
    private static TreeItem ParseItem(string text, ref int pos, bool negated)
    {
        TreeItem item = new TreeItem { Negated = negated };
        if (!negated && MatchesKeyword(text, pos, StringTable.LookupString(2071066915)))
        {
            pos = pos + 3;
            SkipWhitespace(text, ref pos);
            item.Negated = true;
        }

        if (!item.Negated)
        {
            // PeekToken does not move pos, so the loop only consumes words that IsPrefixKeyword
            // accepts. Several matching words accumulate into Prefix in order.
            while (IsPrefixKeyword(PeekToken(text, pos)))
            {
                string word = ReadToken(text, ref pos);
                item.Prefix = string.IsNullOrEmpty(item.Prefix) ? word : item.Prefix + StringTable.LookupString(2071040393) + word;
                SkipWhitespace(text, ref pos);
            }
        }

        item.LocalName = ReadName(text, ref pos);
        SkipWhitespace(text, ref pos);
        // An '=' after the name requires a non-empty modifier token and then a quoted argument.
        // ReadQuoted throws if the next character is not a quote.
        if (pos < text.Length && text[pos] == '=')
        {
            pos = pos + 1;
            SkipWhitespace(text, ref pos);
            item.Modifier = ReadToken(text, ref pos);
            if (item.Modifier.Length == 0)
            {
                throw new FormatException(StringTable.LookupString(2071066965));
            }

            SkipWhitespace(text, ref pos);
            item.ModifierArgument = ReadQuoted(text, ref pos);
            SkipWhitespace(text, ref pos);
        }

        // A '{' opens a child list that runs until the matching '}'. Reaching the end of text
        // first throws, so an unclosed list fails the whole parse.
        if (!item.Negated && pos < text.Length && text[pos] == '{')
        {
            pos = pos + 1;
            while (true)
            {
                SkipWhitespace(text, ref pos);
                if (pos >= text.Length)
                {
                    throw new FormatException(StringTable.LookupString(2071066992));
                }

                if (text[pos] == '}')
                {
                    pos = pos + 1;
                    break;
                }

                item.Children.Add(ParseItem(text, ref pos, false));
            }
        }

        return item;
    }

    private static bool IsPrefixKeyword(string word)
    {
        return word.Equals(StringTable.LookupString(2071067290), StringComparison.OrdinalIgnoreCase) || word.Equals(StringTable.LookupString(2071067273), StringComparison.OrdinalIgnoreCase) || word.Equals(StringTable.LookupString(2071067323), StringComparison.OrdinalIgnoreCase);
    }

    private static string ReadName(string text, ref int pos)
    {
        SkipWhitespace(text, ref pos);
        if (pos >= text.Length)
        {
            throw new FormatException(StringTable.LookupString(2071067304));
        }

        if (text[pos] == '\'')
        {
            return ReadQuoted(text, ref pos);
        }

        if (text[pos] == '{')
        {
            // A brace-form name runs to the first '}' and keeps both braces, with no nesting. For
            // "{ab}c" the name is "{ab}" and pos stops at 'c'.
            int end = text.IndexOf('}', pos);
            if (end < 0)
            {
                throw new FormatException(StringTable.LookupString(2071067341));
            }

            string name = text.Substring(pos, end - pos + 1);
            pos = end + 1;
            return name;
        }

        return ReadToken(text, ref pos);
    }

    private static string ReadQuoted(string text, ref int pos)
    {
        if (pos >= text.Length || text[pos] != '\'')
        {
            throw new FormatException(StringTable.LookupString(2071067152));
        }

        pos = pos + 1;
        StringBuilder builder = new StringBuilder();
        while (pos < text.Length)
        {
            // A doubled quote stands for one quote character. For 'it''s' the result is it's, and
            // pos ends just past the final quote. Reaching the end of text without a closing quote
            // throws.
            if (text[pos] == '\'')
            {
                if (pos + 1 < text.Length && text[pos + 1] == '\'')
                {
                    builder.Append('\'');
                    pos = pos + 2;
                }
                else
                {
                    pos = pos + 1;
                    return builder.ToString();
                }
            }
            else
            {
                builder.Append(text[pos]);
                pos = pos + 1;
            }
        }

        throw new FormatException(StringTable.LookupString(2071067194));
    }

    private static string ReadToken(string text, ref int pos)
    {
        int start = pos;
        while (pos < text.Length)
        {
            char c = text[pos];
            // The token stops at whitespace, '=', either brace, ';' or a quote. An empty token,
            // for example at '}' or end of text, throws.
            if (c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '=' || c == '{' || c == '}' || c == ';' || c == '\'')
            {
                break;
            }

            pos = pos + 1;
        }

        if (pos == start)
        {
            throw new FormatException(StringTable.LookupString(2071067206));
        }

        return text.Substring(start, pos - start);
    }

    private static string PeekToken(string text, int pos)
    {
        // PeekToken works on a copy of pos and never throws. At end of text it returns an empty
        // string, which ends the prefix loop in ParseItem.
        while (pos < text.Length && (text[pos] == ' ' || text[pos] == '\t' || text[pos] == '\r' || text[pos] == '\n'))
        {
            pos++;
        }

        int start = pos;
        for (; pos < text.Length; pos++)
        {
            char c = text[pos];
            if (c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '=' || c == '{' || c == '}' || c == ';')
            {
                break;
            }
        }

        return text.Substring(start, pos - start);
    }

    private static bool MatchesKeyword(string text, int pos, string keyword)
    {
        SkipWhitespace(text, ref pos);
        // The comparison ignores case and also requires the keyword to end at a non-token
        // character or at end of text. A longer word that merely starts with the keyword therefore
        // does not match.
        return pos + keyword.Length <= text.Length && string.Compare(text, pos, keyword, 0, keyword.Length, StringComparison.OrdinalIgnoreCase) == 0 && (pos + keyword.Length == text.Length || !IsTokenChar(text[pos + keyword.Length]));
    }

    private static bool IsTokenChar(char c)
    {
        return c != ' ' && c != '\t' && c != '\r' && c != '\n' && c != '=' && c != '{' && c != '}' && c != ';' && c != '\'';
    }

    private static void SkipWhitespace(string text, ref int pos)
    {
        while (pos < text.Length)
        {
            char c = text[pos];
            if (c == ' ' || c == '\t' || c == '\r' || c == '\n')
            {
                pos = pos + 1;
            }
            else
            {
                // A ';' skips to the newline without consuming it; the next pass of the outer loop
                // consumes the newline as whitespace.
                if (c != ';')
                {
                    break;
                }

                while (pos < text.Length && text[pos] != '\n')
                {
                    pos = pos + 1;
                }
            }
        }
    }

    /// <summary>
    /// Decodifica el contenido como UTF-16 si lleva marca de orden, o con la codificación por defecto.
    /// </summary>
    public static string DecodeText(byte[] data)
    {
        // Bytes FF FE mark UTF-16 little-endian text, decoded without the mark. Any other input is
        // read as code page 1252.
        if (data.Length >= 2 && data[0] == 255 && data[1] == 254)
        {
            return Encoding.Unicode.GetString(data, 2, data.Length - 2).TrimEnd('\0');
        }

        return Encoding.GetEncoding(1252).GetString(data).TrimEnd('\0');
    }

    private static byte[] EncodeText(string text, byte[] original)
    {
        byte[] ansiBytes, result, unicodeBytes;
        bool isUnicode = original != null && original.Length >= 2 && original[0] == 255 && original[1] == 254;
        // The original counts as terminated if its last byte is zero; for UTF-16 input the byte
        // before it must also be zero. For example, a 1252 original ending in 0x00 is terminated,
        // while a UTF-16 original ending 0x41 0x00 is not.
        bool hasTerminator = original != null && original.Length != 0 && original[original.Length - 1] == 0 && (original.Length < 2 || original[original.Length - 2] == 0 || !isUnicode);
        if (isUnicode)
        {
            unicodeBytes = Encoding.Unicode.GetBytes(text);
            // The two extra bytes stay zero from allocation and form the UTF-16 terminator after
            // the text.
            result = new byte[2 + unicodeBytes.Length + (hasTerminator ? 2 : 0)];
            result[0] = 255;
            result[1] = 254;
            Buffer.BlockCopy(unicodeBytes, 0, result, 2, unicodeBytes.Length);
            return result;
        }

        ansiBytes = Encoding.GetEncoding(1252).GetBytes(text);
        if (!hasTerminator)
        {
            return ansiBytes;
        }

        // The extra byte stays zero from allocation and restores the single-byte terminator.
        byte[] terminated = new byte[ansiBytes.Length + 1];
        Buffer.BlockCopy(ansiBytes, 0, terminated, 0, ansiBytes.Length);
        return terminated;
    }
}
