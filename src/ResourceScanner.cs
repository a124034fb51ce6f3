/*
 * Turns resource-script text back into resources. Preprocess fills the symbol table with the
 * writer's named values and the flag enums' member names, drops comments and line-start '#' lines,
 * and copies quoted strings whole. Tokenize then cuts the result into Word, Number, Text and
 * Symbol items, and a word gets a value only if that table already holds its name. The parsing
 * methods share a cursor over the items: the Is methods peek, the Take methods advance only on a
 * match, and the Expect methods throw a FormatException. Each Build method reads one statement,
 * while CollectResources walks a whole script, tracks the current language, merges string tables
 * into pages, reads data files and rejects any repeated type, name and language.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

/// <summary>The reading half of the script converter: script text to resources.</summary>
public static partial class ResourceTextWriter
{
    private sealed partial class ResourceScanner
    {
        /// <summary>
        /// The four item kinds Tokenize produces. Number items always carry a Value, Word items
        /// carry one only when they name a symbol, and Symbol items hold exactly one character.
        /// </summary>
        internal enum ScanItemKind
        {
            Word,
            Number,
            Text,
            Symbol
        }

        /// <summary>
        /// The data-file statements' type keywords, as the exporter writes them.
        /// </summary>
        private static readonly int[] TypeKeywords = new int[]{2071047527, 2071044605, 2071047828, 2071047833, 2071047822, 2071047857, 2071045975, 2071047840, 2071047894, 2071047878, 2071047924, 2071047909};
        /// <summary>
        /// Parallel to TypeKeywords: the keyword at an index maps to the type at the same index, so
        /// both arrays must keep the same length and order, because ReadType walks them together by
        /// index.
        /// </summary>
        private static readonly Win32Resources.ResourceTypes[] KeywordTypes = new Win32Resources.ResourceTypes[]{Win32Resources.ResourceTypes.RT_BITMAP, Win32Resources.ResourceTypes.RT_GROUP_ICON, Win32Resources.ResourceTypes.RT_GROUP_CURSOR, Win32Resources.ResourceTypes.RT_RCDATA, Win32Resources.ResourceTypes.RT_HTML, Win32Resources.ResourceTypes.RT_MANIFEST, Win32Resources.ResourceTypes.RT_FONT, Win32Resources.ResourceTypes.RT_FONTDIR, Win32Resources.ResourceTypes.RT_ANICURSOR, Win32Resources.ResourceTypes.RT_ANIICON, Win32Resources.ResourceTypes.RT_DLGINCLUDE, Win32Resources.ResourceTypes.RT_MESSAGETABLE};

        /// <summary>
        /// The dialog control keywords the writer picks by class atom and style subtype: keyword,
        /// class atom, subtype, and whether the statement starts with the control text.
        /// </summary>
        private static readonly int[,] ControlKeywords = new int[,]
        {
            {2071044105, 0x80, 1, 1}, {2071044133, 0x80, 2, 1}, {2071044180, 0x80, 3, 1}, {2071044167, 0x80, 4, 1},
            {2071044209, 0x80, 5, 1}, {2071044198, 0x80, 6, 1}, {2071044503, 0x80, 7, 1}, {2071044486, 0x80, 9, 1},
            {2071044120, 0x80, 0, 1}, {2071044549, 0x82, 1, 1}, {2071044553, 0x82, 2, 1}, {2071044605, 0x82, 3, 1},
            {2071044561, 0x82, 0, 1}, {2071044514, 0x81, 0, 0}, {2071044576, 0x83, 0, 0}, {2071044374, 0x85, 0, 0},
            {2071044357, 0x84, 0, 0}
        };

        /// <summary>
        /// A keyword is the first word of the text the writing half writes for it, so the reader
        /// and the writer share one StringTable call per keyword.
        /// </summary>
        private static string Keyword(int id)
        {
            // Example: if the looked-up text were "ab cd", Words would give ab and cd, and the
            // keyword would be ab.
            return ResourceScanner.Words(id)[0];
        }

        /// <summary>
        /// Splits the looked-up text into runs of letters, digits and underscores, and treats every
        /// other character as a separator. For example, "a_1 + b" gives the two words a_1 and b.
        /// </summary>
        private static List<string> Words(int id)
        {
            string text = StringTable.GetResourceString(id);
            List<string> words = new List<string>();
            int index = 0;
            while(index < text.Length)
            {
                if(!ResourceScanner.IsWordChar(text[index]))
                {
                    index++;
                    continue;
                }
                int start = index;
                while(index < text.Length && ResourceScanner.IsWordChar(text[index]))
                {
                    index++;
                }
                words.Add(text.Substring(start, index - start));
            }
            // A text with no word character at all, such as one that is empty or only punctuation,
            // becomes one trimmed word. That way callers that index [0] or [Count - 1] always find
            // an element.
            if(words.Count == 0)
            {
                words.Add(text.Trim());
            }
            return words;
        }

        /// <summary>
        /// char.IsLetterOrDigit accepts any Unicode letter or digit, not only ASCII, so keywords
        /// and symbol names can contain such characters.
        /// </summary>
        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        /// <summary>
        /// Drops comments and preprocessor lines and fills the symbol table with the named
        /// constants of the flag types. The base folder is where data files are read from.
        /// </summary>
        private string Preprocess(string text, string typeName)
        {
            // The fixed symbol values go in first through the indexer, which replaces any earlier
            // entry with the same name.
            foreach(KeyValuePair<string, long> pair in ResourceTextWriter.SymbolValues)
            {
                this.symbols[pair.Key] = pair.Value;
            }
            this.enumTypes = ResourceTextWriter.FlagTypes;
            // Enum member names are added only when they are missing. So a name in SymbolValues
            // beats an enum member of the same name, and when two flag types share a member name,
            // the first type in FlagTypes wins.
            foreach(Type type in this.enumTypes)
            {
                foreach(object value in Enum.GetValues(type))
                {
                    string name = Enum.GetName(type, value);
                    if(!this.symbols.ContainsKey(name))
                    {
                        // The boxed enum value is widened to long through its underlying type, so
                        // flag values are used as plain numbers in expressions.
                        this.symbols.Add(name, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                    }
                }
            }
            StringBuilder result = new StringBuilder(text.Length);
            // lineStart is true at the start of the text and after each newline, until a
            // non-whitespace character appears. Only then does '#' begin a preprocessor line, so a
            // '#' later in a line is kept as a symbol.
            bool lineStart = true;
            int index = 0;
            while(index < text.Length)
            {
                char c = text[index];
                if(c == '"')
                {
                    // Strings are copied whole so that comment marks inside them stay text.
                    int end = index + 1;
                    // The scan ends at the closing quote or at the end of the line, so an unclosed
                    // string cannot swallow the lines after it.
                    while(end < text.Length && text[end] != '\n')
                    {
                        // A backslash skips the character after it, so an escaped quote does not
                        // end the string here; ReadQuoted later turns the escape into a character.
                        if(text[end] == '\\' && end + 1 < text.Length)
                        {
                            end += 2;
                            continue;
                        }
                        if(text[end] == '"')
                        {
                            // A doubled quote stands for one quote inside the string, the same
                            // rule ReadQuoted applies, so the scan goes on past it.
                            if(end + 1 < text.Length && text[end + 1] == '"')
                            {
                                end += 2;
                                continue;
                            }
                            break;
                        }
                        end++;
                    }
                    // end + 1 includes the closing quote (or the newline) in the copy, and
                    // Math.Min keeps the range inside the text when the string ran to the end.
                    end = Math.Min(end + 1, text.Length);
                    result.Append(text, index, end - index);
                    index = end;
                    lineStart = false;
                    continue;
                }
                // The comment is dropped up to the newline but not including it, so the main loop
                // still sees the newline and resets lineStart.
                if(c == '/' && index + 1 < text.Length && text[index + 1] == '/')
                {
                    while(index < text.Length && text[index] != '\n')
                    {
                        index++;
                    }
                    continue;
                }
                if(c == '/' && index + 1 < text.Length && text[index + 1] == '*')
                {
                    int end = text.IndexOf("*/", index + 2, StringComparison.Ordinal);
                    index = end < 0 ? text.Length : end + 2;
                    result.Append(' ');
                    continue;
                }
                if(c == '#' && lineStart)
                {
                    // Preprocessor lines are not evaluated; they are dropped with their
                    // continuation lines.
                    while(index < text.Length && (text[index] != '\n' || text[index - 1] == '\\'))
                    {
                        // A newline right after a backslash does not stop the loop, so
                        // continuation lines are dropped too. The last newline is left to the main
                        // loop, which copies it and sets lineStart.
                        index++;
                    }
                    continue;
                }
                if(c == '\n')
                {
                    lineStart = true;
                }
                else if(!char.IsWhiteSpace(c))
                {
                    lineStart = false;
                }
                // Every other character, newlines included, is copied unchanged, so the text keeps
                // its line structure for the tokenizer.
                result.Append(c);
                index++;
            }
            return result.ToString();
        }

        private List<ResourceTextWriter.ResourceScanner.ScanItem> Tokenize(string text)
        {
            List<ResourceTextWriter.ResourceScanner.ScanItem> list = new List<ResourceTextWriter.ResourceScanner.ScanItem>();
            // The hexadecimal prefix comes from the same string table the writing half uses, so
            // both halves agree on how hex numbers are spelled.
            string hexPrefix = StringTable.GetResourceString(2071041120);
            int index = 0;
            while(index < text.Length)
            {
                char c = text[index];
                // Whitespace only separates items and never becomes an item itself.
                if(char.IsWhiteSpace(c))
                {
                    index++;
                    continue;
                }
                ResourceTextWriter.ResourceScanner.ScanItem item = new ResourceTextWriter.ResourceScanner.ScanItem();
                if(c == '"')
                {
                    item.ItemKind = ResourceTextWriter.ResourceScanner.ScanItemKind.Text;
                    item.Text = this.ReadQuoted(text, ref index);
                }
                else if(char.IsDigit(c) || this.IsHexPrefix(text, index, hexPrefix))
                {
                    // A number starts with a decimal digit or with the hex prefix followed by a
                    // hex digit. A leading sign is never part of it; ReadTerm handles '-' as a
                    // separate Symbol item.
                    item.ItemKind = ResourceTextWriter.ResourceScanner.ScanItemKind.Number;
                    int start = index;
                    // The hex digits after the prefix are parsed as unsigned 64-bit and then cast
                    // to long, so a value with the top bit set becomes negative. More than sixteen
                    // digits make ulong.Parse throw OverflowException.
                    if(this.IsHexPrefix(text, index, hexPrefix))
                    {
                        index += hexPrefix.Length;
                        int digits = index;
                        while(index < text.Length && Uri.IsHexDigit(text[index]))
                        {
                            index++;
                        }
                        item.Value = (long)ulong.Parse(text.Substring(digits, index - digits), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        // Decimal digits are parsed with NumberStyles.None, which allows no sign
                        // or separators. A value above long.MaxValue throws OverflowException, and
                        // a word right after the digits, as in 12ab, becomes a separate item.
                        while(index < text.Length && char.IsDigit(text[index]))
                        {
                            index++;
                        }
                        item.Value = long.Parse(text.Substring(start, index - start), NumberStyles.None, CultureInfo.InvariantCulture);
                    }
                    // The long and unsigned suffixes of C constants do not change the value.
                    while(index < text.Length && (text[index] == 'L' || text[index] == 'l' || text[index] == 'U' || text[index] == 'u'))
                    {
                        index++;
                    }
                    // Text keeps the literal exactly as written, prefix and suffixes included,
                    // which is the text Unexpected shows when this item is rejected.
                    item.Text = text.Substring(start, index - start);
                }
                else if(ResourceScanner.IsWordChar(c))
                {
                    // A word is a maximal run of letters, digits and underscores that does not
                    // start with a digit, because digits are taken by the number branch above.
                    item.ItemKind = ResourceTextWriter.ResourceScanner.ScanItemKind.Word;
                    int start = index;
                    while(index < text.Length && ResourceScanner.IsWordChar(text[index]))
                    {
                        index++;
                    }
                    item.Text = text.Substring(start, index - start);
                    long value;
                    // A word that names a symbol gets that symbol's value. Other words keep Value
                    // 0, so the parsers tell them apart with symbols.ContainsKey and never by
                    // testing Value.
                    if(this.symbols.TryGetValue(item.Text, out value))
                    {
                        item.Value = value;
                    }
                }
                else
                {
                    // Any other character is a one-character Symbol, so a pair such as "<="
                    // becomes two separate items.
                    item.ItemKind = ResourceTextWriter.ResourceScanner.ScanItemKind.Symbol;
                    item.Text = c.ToString();
                    index++;
                }
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// The hexadecimal prefix the writing half writes, followed by a hexadecimal digit.
        /// </summary>
        private bool IsHexPrefix(string text, int index, string hexPrefix)
        {
            // An empty prefix turns hex numbers off. The prefix is matched ignoring case, and it
            // counts only when a hex digit follows, so a bare prefix at the end or before a
            // non-hex character is read as a word or symbol instead.
            return hexPrefix.Length != 0 && string.Compare(text, index, hexPrefix, 0, hexPrefix.Length, StringComparison.OrdinalIgnoreCase) == 0 && index + hexPrefix.Length < text.Length && Uri.IsHexDigit(text[index + hexPrefix.Length]);
        }

        /// <summary>
        /// A quoted string: a doubled quote stands for a quote, and the backslash escapes are the
        /// ones the writing half produces.
        /// </summary>
        private string ReadQuoted(string text, ref int index)
        {
            StringBuilder builder = new StringBuilder();
            // Steps past the opening quote; on return, index points just after the closing quote.
            index++;
            while(true)
            {
                if(index >= text.Length)
                {
                    // Running out of text before a closing quote throws, and the message carries
                    // the text read so far.
                    throw this.Unexpected(builder.ToString());
                }
                char c = text[index++];
                if(c == '"')
                {
                    // Two quotes in a row add one literal quote and the string goes on; a single
                    // quote ends it.
                    if(index < text.Length && text[index] == '"')
                    {
                        builder.Append('"');
                        index++;
                        continue;
                    }
                    return builder.ToString();
                }
                // Only the n, r, t, 0 and a escapes are translated. Any other escaped character,
                // such as a backslash or a quote, is taken as it is, so \\ gives one backslash and
                // \" gives a quote.
                if(c == '\\' && index < text.Length)
                {
                    char escaped = text[index++];
                    switch(escaped)
                    {
                    case 'n':
                        builder.Append('\n');
                        break;
                    case 'r':
                        builder.Append('\r');
                        break;
                    case 't':
                        builder.Append('\t');
                        break;
                    case '0':
                        builder.Append('\0');
                        break;
                    case 'a':
                        builder.Append('\a');
                        break;
                    default:
                        builder.Append(escaped);
                        break;
                    }
                    continue;
                }
                builder.Append(c);
            }
        }

        private FormatException Unexpected(string text)
        {
            // The message is the localized invalid-data text, with the offending text on the next
            // line.
            return new FormatException(LocalizedStrings.InvalidDataMessage() + Environment.NewLine + text);
        }

        private FormatException Unexpected()
        {
            // At the end of the items, the message shows empty text, because there is no current
            // item to quote.
            return this.Unexpected(this.AtEnd() ? string.Empty : this.items[this.position].Text);
        }

        private bool AtEnd()
        {
            // position runs from 0 to items.Count, and a value at or past Count means every item
            // has been used.
            return this.position >= this.items.Count;
        }

        private bool IsKind(ResourceTextWriter.ResourceScanner.ScanItemKind kind)
        {
            return !this.AtEnd() && this.items[this.position].ItemKind == kind;
        }

        private bool IsWord(string word)
        {
            // Words are compared ignoring case, so keywords in the script match in any letter
            // case.
            return this.IsKind(ResourceTextWriter.ResourceScanner.ScanItemKind.Word) && string.Equals(this.items[this.position].Text, word, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsKeyword(int id)
        {
            // Each check looks the keyword up through StringTable again and takes the first word
            // of its text.
            return this.IsWord(ResourceScanner.Keyword(id));
        }

        private bool TakeKeyword(int id)
        {
            if(!this.IsKeyword(id))
            {
                return false;
            }
            // The cursor moves only on a match, so a failed Take leaves position where it was and
            // the caller can try something else.
            this.position++;
            return true;
        }

        private void ExpectKeyword(int id)
        {
            if(!this.TakeKeyword(id))
            {
                // The Expect form turns a missing keyword into a FormatException that quotes the
                // current item.
                throw this.Unexpected();
            }
        }

        private bool IsSymbol(char c)
        {
            // Symbol items always hold one character, so Text[0] is the whole item.
            return this.IsKind(ResourceTextWriter.ResourceScanner.ScanItemKind.Symbol) && this.items[this.position].Text[0] == c;
        }

        private bool TakeSymbol(char c)
        {
            if(!this.IsSymbol(c))
            {
                return false;
            }
            this.position++;
            return true;
        }

        private void ExpectBegin()
        {
            // A block opens with either the keyword or '{'. TakeEnd checks its own pair on its
            // own, so a block may open with a brace and close with the keyword.
            if(!this.TakeKeyword(2071041477) && !this.TakeSymbol('{'))
            {
                throw this.Unexpected();
            }
        }

        private bool TakeEnd()
        {
            // Hitting the end of the items while waiting for a block to close throws, so the
            // while(!TakeEnd()) loops stop on an unclosed block instead of reading past the list.
            if(this.AtEnd())
            {
                throw this.Unexpected(string.Empty);
            }
            // Closes on either the keyword or '}'; any other item returns false and leaves the
            // cursor on that item for the loop body.
            return this.TakeKeyword(2071041532) || this.TakeSymbol('}');
        }

        private bool IsBegin()
        {
            // Only peeks. The option loops before a block use this as their stop condition,
            // leaving the opener for ExpectBegin.
            return this.IsKeyword(2071041477) || this.IsSymbol('{');
        }

        /// <summary>
        /// Commas between the fields of a statement may be left out, as the resource compiler
        /// allows.
        /// </summary>
        private bool TakeComma()
        {
            // Returns whether a comma was there. Callers that ignore the result make the comma
            // optional; callers that test it use it to decide whether an optional field follows.
            return this.TakeSymbol(',');
        }

        private string ReadString()
        {
            if(!this.IsKind(ResourceTextWriter.ResourceScanner.ScanItemKind.Text))
            {
                throw this.Unexpected();
            }
            // Takes the current Text item's unescaped contents and steps past it.
            return this.items[this.position++].Text;
        }

        /// <summary>
        /// A resource name or control text: a number is an ordinal, quoted or bare text a name.
        /// </summary>
        private ResourceId ReadId()
        {
            // An id is required here, so the end of the items throws with empty text.
            if(this.AtEnd())
            {
                throw this.Unexpected(string.Empty);
            }
            ResourceTextWriter.ResourceScanner.ScanItem item = this.items[this.position];
            if(item.ItemKind == ResourceTextWriter.ResourceScanner.ScanItemKind.Number || this.IsSymbol('-') || this.IsSymbol('('))
            {
                // The expression is cut to 16 bits before it becomes an ordinal. For example, -1
                // becomes 65535 and 70000 becomes 4464.
                return new ResourceId((uint)(ushort)this.ReadExpression());
            }
            if(item.ItemKind == ResourceTextWriter.ResourceScanner.ScanItemKind.Symbol)
            {
                // Any other symbol cannot start a name, for example a stray ',' or '}'.
                throw this.Unexpected();
            }
            this.position++;
            // A word that names a symbol becomes that symbol's value, cut to 16 bits. Any other
            // word, or a quoted text, becomes a string name with its letter case kept.
            if(item.ItemKind == ResourceTextWriter.ResourceScanner.ScanItemKind.Word && this.symbols.ContainsKey(item.Text))
            {
                return new ResourceId((uint)(ushort)item.Value);
            }
            return new ResourceId(item.Text);
        }

        private bool IsExpressionStart()
        {
            // Only peeks. Callers use this where fields are optional, so that a following word
            // that is not a symbol, or a quoted string, ends the field list instead of being read
            // as a number.
            if(this.IsKind(ResourceTextWriter.ResourceScanner.ScanItemKind.Number) || this.IsSymbol('(') || this.IsSymbol('-') || this.IsSymbol('~'))
            {
                return true;
            }
            return this.IsKind(ResourceTextWriter.ResourceScanner.ScanItemKind.Word) && this.symbols.ContainsKey(this.items[this.position].Text);
        }

        /// <summary>
        /// Numbers and named constants joined by |, + and -, with ~ and parentheses.
        /// </summary>
        private long ReadExpression()
        {
            // Operators have no precedence and are applied strictly left to right. For example, 1
            // | 2 & 4 gives (1|2)&4 = 0, and 2 + 3 | 8 gives 13.
            long value = this.ReadTerm();
            while(true)
            {
                if(this.TakeSymbol('|'))
                {
                    value |= this.ReadTerm();
                }
                else if(this.TakeSymbol('+'))
                {
                    value += this.ReadTerm();
                }
                else if(this.TakeSymbol('-'))
                {
                    value -= this.ReadTerm();
                }
                else if(this.TakeSymbol('&'))
                {
                    value &= this.ReadTerm();
                }
                else
                {
                    // The first item that is none of the four operators, such as a comma, ends the
                    // expression and stays for the caller.
                    return value;
                }
            }
        }

        private long ReadTerm()
        {
            if(this.TakeSymbol('('))
            {
                // A parenthesized part is a full expression and must be closed with ')', otherwise
                // the read throws.
                long value = this.ReadExpression();
                if(!this.TakeSymbol(')'))
                {
                    throw this.Unexpected();
                }
                return value;
            }
            if(this.TakeSymbol('~'))
            {
                // Unary ~ and - apply only to the next term, and they can repeat. For example, -~0
                // gives -(-1) = 1.
                return ~this.ReadTerm();
            }
            if(this.TakeSymbol('-'))
            {
                return -this.ReadTerm();
            }
            if(this.IsKind(ResourceTextWriter.ResourceScanner.ScanItemKind.Number) || (this.IsKind(ResourceTextWriter.ResourceScanner.ScanItemKind.Word) && this.symbols.ContainsKey(this.items[this.position].Text)))
            {
                // A number or a known symbol gives its stored value. An unknown word or any other
                // item throws.
                return this.items[this.position++].Value;
            }
            throw this.Unexpected();
        }

        private uint ReadUInt()
        {
            // Keeps the low 32 bits of the value, so -1 or ~0 becomes 0xFFFFFFFF.
            return (uint)this.ReadExpression();
        }

        private short ReadShortValue()
        {
            // An optional comma may come before the value. The value is cut to a signed 16 bits,
            // so 40000 becomes -25536.
            this.TakeComma();
            return (short)this.ReadExpression();
        }

        /// <summary>
        /// LANGUAGE primary, sub: the language id keeps the primary language in its low 10 bits.
        /// </summary>
        private ushort ReadLanguage()
        {
            ushort primary = (ushort)this.ReadExpression();
            this.TakeComma();
            ushort sub = (ushort)this.ReadExpression();
            // Example: primary 9 and sub 1 give 9 | (1 << 10) = 0x409. The primary is masked to 10
            // bits, and the shift inside a ushort keeps only the low 6 bits of sub.
            return (ushort)((primary & 0x3FF) | (sub << 10));
        }

        /// <summary>
        /// The optional statements between a resource's header and its BEGIN that every resource
        /// kind shares; returns false for any other statement.
        /// </summary>
        private bool TakeCommonOption()
        {
            if(this.TakeKeyword(2071029756))
            {
                // The combined id is split back into its two fields, and CollectResources joins
                // them again with language | (subLanguage << 10).
                ushort id = this.ReadLanguage();
                // hasLanguage marks that this one statement gave its own language, which
                // CollectResources prefers over the script's current language.
                this.hasLanguage = true;
                this.language = (ushort)(id & 0x3FF);
                this.subLanguage = (ushort)(id >> 10);
                return true;
            }
            // Returns false with the cursor unmoved, so each caller can throw on the statement it
            // does not know.
            return false;
        }

        private ResourceId ReadHeader(int keyword, int otherKeyword, out bool isOther)
        {
            // The name comes before the type keyword. The variant keyword is tried first, and it
            // is skipped when otherKeyword is 0, so isOther is false for resources that have only
            // one form.
            ResourceId name = this.ReadId();
            isOther = otherKeyword != 0 && this.TakeKeyword(otherKeyword);
            if(!isOther)
            {
                this.ExpectKeyword(keyword);
            }
            // Set once a header is parsed. Finish and the CollectResources loop clear it again
            // after the resource is built.
            this.inResource = true;
            return name;
        }

        public ResourceEntry2 BuildDialog(bool fileFormat)
        {
            bool isEx;
            // isEx tells which of the two dialog keywords was used, and it decides the template
            // class, the extra header fields and the control record type.
            ResourceId name = this.ReadHeader(2071047125, 2071047108, out isEx);
            DialogBase dialog;
            if(isEx)
            {
                // The extended form uses a DialogTemplate prepared by InitTemplate. The classic
                // form uses DialogTemplate3, which is switched to raw mode only for the file
                // format.
                DialogTemplate template = new DialogTemplate();
                template.InitTemplate();
                dialog = template;
            }
            else
            {
                DialogTemplate3 template = new DialogTemplate3();
                if(fileFormat)
                {
                    template.EnableRawMode();
                }
                dialog = template;
            }
            // Each of the four values may have a comma before it, so a comma right after the
            // header keyword is also accepted.
            dialog.SetX(this.ReadShortValue());
            dialog.SetY(this.ReadShortValue());
            dialog.SetWidth(this.ReadShortValue());
            dialog.SetHeight(this.ReadShortValue());
            // Only the extended form takes a fifth header value, the help id, and only after a
            // comma. For the classic form the comma is not consumed.
            if(isEx && this.TakeComma())
            {
                ((DialogTemplate)dialog).HelpId = this.ReadUInt();
            }
            bool hasFont = false;
            // Option statements may come in any order until the block opens. Each one replaces the
            // value set by an earlier statement of the same kind, and an unknown statement throws.
            while(!this.IsBegin())
            {
                if(this.TakeKeyword(2071040091))
                {
                    dialog.SetStyle(this.ReadUInt());
                }
                else if(this.TakeKeyword(2071040072))
                {
                    dialog.SetExStyle(this.ReadUInt());
                }
                else if(this.TakeKeyword(2071047157))
                {
                    dialog.SetCaption(this.ReadString());
                }
                else if(this.TakeKeyword(2071047141))
                {
                    dialog.SetWindowClass(this.ReadId());
                }
                else if(this.TakeKeyword(2071047145))
                {
                    dialog.SetMenu(this.ReadId());
                }
                else if(this.TakeKeyword(2071040107))
                {
                    hasFont = true;
                    // The font size is cut to 16 bits. The extended form also takes optional
                    // weight, italic (any nonzero value counts as true) and character set, and
                    // each needs a comma before it, so a missing comma ends the list.
                    dialog.SetFontSize((ushort)this.ReadExpression());
                    this.TakeComma();
                    dialog.SetFontName(this.ReadString());
                    DialogTemplate dialogEx = dialog as DialogTemplate;
                    if(dialogEx != null && this.TakeComma())
                    {
                        dialogEx.FontWeight = (ushort)this.ReadExpression();
                        if(this.TakeComma())
                        {
                            dialogEx.Italic = this.ReadExpression() != 0;
                            if(this.TakeComma())
                            {
                                dialogEx.CharSet = (byte)this.ReadExpression();
                            }
                        }
                    }
                }
                else if(!this.TakeCommonOption())
                {
                    throw this.Unexpected();
                }
            }
            // The font bit is added after all the option statements, so a style statement that
            // comes after the font statement cannot clear it.
            if(hasFont)
            {
                // A font statement gives the template its font block.
                dialog.SetStyle(dialog.GetStyle() | 0x40u);
            }
            this.ExpectBegin();
            // Each loop reads one control statement until the block closes, and adds the controls
            // in script order.
            while(!this.TakeEnd())
            {
                dialog.GetControls().Add(this.ReadControl(isEx));
            }
            // The parsed template is wrapped with the resource name. CollectResources supplies the
            // type and the language when it records the bytes.
            DialogTemplate2 resource = new DialogTemplate2();
            resource.SetResourceName(name);
            resource.SetData(dialog);
            return resource;
        }

        private DialogItemRecord ReadControl(bool isEx)
        {
            ResourceId text = null;
            ResourceId windowClass;
            // The base style is used when no style is written: the keyword form adds its row's
            // subtype to it when allowDefaults is set, and otherwise it is reset to 0 near the
            // end.
            uint style = 0x50000000u;
            bool hasStyle = false;
            long id;
            short x, y, cx, cy;
            int row = -1;
            // The keyword rows are tested in table order, and the first row whose keyword matches
            // the current word is used.
            for(int index = 0; index < ResourceScanner.ControlKeywords.GetLength(0); index++)
            {
                if(this.IsKeyword(ResourceScanner.ControlKeywords[index, 0]))
                {
                    row = index;
                    break;
                }
            }
            // When no keyword row matches, the statement must be the generic control form, and
            // anything else throws.
            if(row < 0)
            {
                // CONTROL text, id, class, style, x, y, cx, cy [, exstyle [, help id]]
                this.ExpectKeyword(2071044225);
                // The generic form always has a class and a style, and the class comes from
                // ReadClass, so it can be an atom number or a name.
                text = this.ReadControlText();
                this.TakeComma();
                id = this.ReadExpression();
                this.TakeComma();
                windowClass = this.ReadClass();
                this.TakeComma();
                style = this.ReadUInt();
                // hasStyle records that the style was written out, so neither the subtype default
                // nor the reset to 0 applies.
                hasStyle = true;
                x = this.ReadShortValue();
                y = this.ReadShortValue();
                cx = this.ReadShortValue();
                cy = this.ReadShortValue();
            }
            else
            {
                // KEYWORD [text,] id, x, y, cx, cy [, style [, exstyle [, help id]]]
                this.position++;
                // The class atom comes from column 1 of the matched row, so this form never names
                // its class in the script.
                windowClass = new ResourceId((uint)ResourceScanner.ControlKeywords[row, 1]);
                // Column 3 says whether the statement begins with the control text. When it is 0,
                // text stays null.
                if(ResourceScanner.ControlKeywords[row, 3] != 0)
                {
                    text = this.ReadControlText();
                    this.TakeComma();
                }
                id = this.ReadExpression();
                x = this.ReadShortValue();
                y = this.ReadShortValue();
                cx = this.ReadShortValue();
                cy = this.ReadShortValue();
                // A comma after the height means a style follows. Without one, allowDefaults ORs
                // in the row's subtype, so subtype 2 gives 0x50000000 | 2 = 0x50000002.
                if(this.TakeComma())
                {
                    style = this.ReadUInt();
                    hasStyle = true;
                }
                else if(this.allowDefaults)
                {
                    style |= (uint)ResourceScanner.ControlKeywords[row, 2];
                }
            }
            uint exStyle = 0x00;
            uint helpId = 0x00;
            // In both forms, the extended style and then the help id are optional, and each needs
            // a comma before it.
            if(this.TakeComma())
            {
                exStyle = this.ReadUInt();
                if(this.TakeComma())
                {
                    helpId = this.ReadUInt();
                }
            }
            // With no written style and defaults off, the style is 0 rather than the base value.
            if(!hasStyle && !this.allowDefaults)
            {
                style = 0x00;
            }
            DialogItemRecord control;
            // Extended controls keep the full 32-bit id and the help id. Classic controls cut the
            // id to 16 bits, so 70000 becomes 4464, and they have no place for a help id.
            if(isEx)
            {
                DialogItemEntry entry = new DialogItemEntry();
                entry.ControlId((int)id);
                entry.HelpId(helpId);
                control = entry;
            }
            else
            {
                DialogControl entry = new DialogControl();
                entry.ControlId((short)id);
                control = entry;
            }
            // The text goes to the primary field (null when the row has none), the class to the
            // secondary field, the width through SetShort and the height through WriteSmallField.
            control.SetPrimary(text);
            control.SetSecondary(windowClass);
            control.SetX(x);
            control.SetY(y);
            control.SetShort(cx);
            control.WriteSmallField(cy);
            control.SetStyle(style);
            control.SetExtendedStyle(exStyle);
            return control;
        }

        private ResourceId ReadControlText()
        {
            // Quoted control text becomes a string id. Anything else is read as an expression and
            // becomes a 16-bit ordinal, such as the id of an image resource.
            if(this.IsKind(ResourceTextWriter.ResourceScanner.ScanItemKind.Text))
            {
                return new ResourceId(this.ReadString());
            }
            return new ResourceId((uint)(ushort)this.ReadExpression());
        }

        /// <summary>
        /// A class given by the name of one of the predefined control classes becomes its atom.
        /// </summary>
        private ResourceId ReadClass()
        {
            // A numeric class is kept as an atom at full 32 bits, without the 16-bit cut that
            // ReadId applies.
            if(this.IsKind(ResourceTextWriter.ResourceScanner.ScanItemKind.Number))
            {
                return new ResourceId((uint)this.ReadExpression());
            }
            // A word is used by its spelling even when it names a symbol, so a predefined class is
            // found by its name, never by a symbol value.
            string name = this.IsKind(ResourceTextWriter.ResourceScanner.ScanItemKind.Text) ? this.ReadString() : this.items[this.position++].Text;
            foreach(NativeStructs.DialogItemClass itemClass in Enum.GetValues(typeof(NativeStructs.DialogItemClass)))
            {
                // Predefined class names are matched ignoring case. A name that matches no class
                // stays a string class name.
                if(string.Equals(itemClass.ToString(), name, StringComparison.OrdinalIgnoreCase))
                {
                    return new ResourceId((uint)itemClass);
                }
            }
            return new ResourceId(name);
        }

        public ResourceEntry2 BuildMenu(bool fileFormat)
        {
            bool isEx;
            ResourceId name = this.ReadHeader(2071049420, 2071049456, out isEx);
            // A menu accepts only the common options between its header and its block.
            while(!this.IsBegin())
            {
                if(!this.TakeCommonOption())
                {
                    throw this.Unexpected();
                }
            }
            MenuResource resource = new MenuResource();
            resource.SetResourceName(name);
            this.ExpectBegin();
            // The extended form fills a PopupMenu after ResetHeader through the MenuItemList2
            // overload. The classic form fills a PacketRecord through the MenuItemList overload,
            // and its header is set to 0 only for the file format.
            if(isEx)
            {
                PopupMenu menu = new PopupMenu();
                menu.ResetHeader();
                this.ReadMenuItems(menu.GetItems());
                resource.SetMenuData(menu);
            }
            else
            {
                PacketRecord menu = new PacketRecord();
                if(fileFormat)
                {
                    menu.SetHeader(0);
                }
                this.ReadMenuItems(menu.GetPayload());
                resource.SetMenuData(menu);
            }
            return resource;
        }

        /// <summary>
        /// MENU items: MENUITEM "text", id [, flags], MENUITEM SEPARATOR, POPUP "text" [, flags].
        /// </summary>
        private void ReadMenuItems(MenuItemList items)
        {
            while(!this.TakeEnd())
            {
                // A popup has text and optional flags, then a nested block that is read by
                // recursion. The inner TakeEnd ends the inner call, and the popup is added after
                // its children.
                if(this.TakeKeyword(2071049446))
                {
                    MenuPopupNode popup = new MenuPopupNode();
                    popup.SetText(this.ReadString());
                    popup.SetFlags((NativeStructs.MenuFlags)this.ReadFlags());
                    this.ExpectBegin();
                    this.ReadMenuItems(popup.GetBody());
                    items.Add(popup);
                    continue;
                }
                this.ExpectKeyword(2071049229);
                MenuItemEntry entry = new MenuItemEntry();
                // The separator is recognized by the last word of its table text, matched ignoring
                // case.
                List<string> separator = ResourceScanner.Words(2071049236);
                // A normal item has text, an optional comma, a 16-bit id and then optional flags.
                if(!this.IsWord(separator[separator.Count - 1]))
                {
                    entry.SetText(this.ReadString());
                    this.TakeComma();
                    entry.SetMenuId((ushort)this.ReadExpression());
                    entry.SetFlags((NativeStructs.MenuFlags)this.ReadFlags());
                }
                else
                {
                    // The separator word is consumed, and the entry is added with its default
                    // fields.
                    this.position++;
                }
                items.Add(entry);
            }
        }

        /// <summary>
        /// MENUEX items: MENUITEM "text" [, id [, type [, state]]], POPUP "text" [, id [, type [,
        /// state [, help id]]]].
        /// </summary>
        private void ReadMenuItems(MenuItemList2 items)
        {
            while(!this.TakeEnd())
            {
                bool isPopup = this.TakeKeyword(2071049446);
                if(!isPopup)
                {
                    this.ExpectKeyword(2071049229);
                }
                // Popups become VersionedRecord, which can hold nested items, and plain items
                // become MenuItemNode. Both share the MenuItemResource setters used below.
                MenuItemResource item = isPopup ? (MenuItemResource)new VersionedRecord() : new MenuItemNode();
                List<string> separator = ResourceScanner.Words(2071049236);
                // A separator has empty text and item type 0x800, and it takes no other fields.
                if(!isPopup && this.IsWord(separator[separator.Count - 1]))
                {
                    this.position++;
                    item.SetItemText(string.Empty);
                    item.SetItemType(0x800u);
                    items.Add(item);
                    continue;
                }
                item.SetItemText(this.ReadString());
                // Each optional field needs a comma and then something that starts an expression.
                // A comma followed by anything else is consumed, and the chain stops there. For
                // example, MENUITEM "a", 5 sets only the id.
                if(this.TakeComma() && this.IsExpressionStart())
                {
                    item.SetItemId(this.ReadUInt());
                    if(this.TakeComma() && this.IsExpressionStart())
                    {
                        item.SetItemType(this.ReadUInt());
                        if(this.TakeComma() && this.IsExpressionStart())
                        {
                            item.SetItemState(this.ReadUInt());
                            // Only popups accept a value after the state, and it needs a comma but
                            // no check that an expression starts.
                            if(isPopup && this.TakeComma())
                            {
                                ((VersionedRecord)item).SetVersion(this.ReadUInt());
                            }
                        }
                    }
                }
                if(isPopup)
                {
                    this.ExpectBegin();
                    // The nested items go into the popup's own payload, which is read by the same
                    // method through recursion.
                    this.ReadMenuItems(((VersionedRecord)item).GetPayload());
                }
                items.Add(item);
            }
        }

        /// <summary>
        /// Options after a statement's fields: each after a comma, several joined by | or by
        /// commas.
        /// </summary>
        private uint ReadFlags()
        {
            uint flags = 0x00;
            while(true)
            {
                // The position is saved so that a comma not followed by an expression is given
                // back to the caller. For example, ", 3 | 4, 8" gives 7 | 8 = 15.
                int start = this.position;
                if(!this.TakeComma() || !this.IsExpressionStart())
                {
                    this.position = start;
                    return flags;
                }
                flags |= this.ReadUInt();
            }
        }

        public ResourceEntry2 BuildStringTable(bool fileFormat, ResourceId constant)
        {
            // The page is named by the given constant, and the same id written twice keeps its
            // last text, unlike in CollectResources.
            StringPage page = new StringPage(constant);
            page.SetStringsLoaded(fileFormat);
            foreach(KeyValuePair<ushort, string> pair in this.ReadStringTable())
            {
                page.GetStrings()[pair.Key] = pair.Value;
            }
            return page;
        }

        /// <summary>
        /// STRINGTABLE [options] BEGIN id[,] "text" ... END
        /// </summary>
        private List<KeyValuePair<ushort, string>> ReadStringTable()
        {
            // A string table has no name before its keyword, so it starts with the keyword itself
            // and sets inResource on its own.
            this.ExpectKeyword(2071044473);
            this.inResource = true;
            while(!this.IsBegin())
            {
                if(!this.TakeCommonOption())
                {
                    throw this.Unexpected();
                }
            }
            this.ExpectBegin();
            List<KeyValuePair<ushort, string>> strings = new List<KeyValuePair<ushort, string>>();
            while(!this.TakeEnd())
            {
                // Each string id is cut to 16 bits, and the comma before the text is optional.
                ushort id = (ushort)this.ReadExpression();
                this.TakeComma();
                strings.Add(new KeyValuePair<ushort, string>(id, this.ReadString()));
            }
            return strings;
        }

        public ResourceEntry2 BuildAccelerators(bool fileFormat)
        {
            bool isOther;
            // Passing 0 as the variant keyword means accelerators have only one form.
            ResourceId name = this.ReadHeader(2071049322, 0, out isOther);
            while(!this.IsBegin())
            {
                if(!this.TakeCommonOption())
                {
                    throw this.Unexpected();
                }
            }
            AcceleratorTable table = new AcceleratorTable();
            table.SetResourceName(name);
            // The legacy flag follows the file format.
            table.SetLegacy(fileFormat);
            this.ExpectBegin();
            while(!this.TakeEnd())
            {
                // event, id [, flags]: the event is a quoted character ("^C" for a control key), a
                // virtual-key name or a number.
                AcceleratorEntry entry = new AcceleratorEntry();
                if(this.IsKind(ResourceTextWriter.ResourceScanner.ScanItemKind.Text))
                {
                    string key = this.ReadString();
                    // "^X" gives a control code: the uppercased letter minus 0x40, so "^c" becomes
                    // 'C' (0x43) - 0x40 = 3.
                    if(key.Length == 2 && key[0] == '^')
                    {
                        entry.SetKey((ushort)(char.ToUpperInvariant(key[1]) - 0x40));
                    }
                    else if(key.Length == 1)
                    {
                        // A single character is stored by name, and any other length, including
                        // "", throws with the key text.
                        entry.SetKeyName(key);
                    }
                    else
                    {
                        throw this.Unexpected(key);
                    }
                }
                else if(this.IsKind(ResourceTextWriter.ResourceScanner.ScanItemKind.Word) && Enum.IsDefined(typeof(NativeStructs.VirtualKeys), this.items[this.position].Text))
                {
                    // A word that is the name of a VirtualKeys member is stored by that name.
                    // Enum.IsDefined compares names with exact case.
                    entry.SetKeyName(this.items[this.position++].Text);
                }
                else
                {
                    // Otherwise the key is an expression cut to 16 bits, for example a plain key
                    // code.
                    entry.SetKey((ushort)this.ReadExpression());
                }
                this.TakeComma();
                entry.SetCommand(this.ReadUInt());
                // Any trailing flags are ORed together into the virtual-key field.
                entry.SetVirtualKey((NativeStructs.AcceleratorVirtualKey)this.ReadFlags());
                table.GetEntries().Add(entry);
            }
            return table;
        }

        public ResourceEntry2 BuildVersion()
        {
            bool isOther;
            ResourceId name = this.ReadHeader(2071049606, 0, out isOther);
            VersionResource resource = new VersionResource();
            resource.SetResourceName(name);
            // The fixed info is read, changed through out parameters and stored back with
            // SetFileInfo, so a version statement keeps the fields that other statements set.
            VersionInfoBlock info = resource.GetFixedFileInfo();
            while(!this.IsBegin())
            {
                if(this.TakeKeyword(2071049649))
                {
                    Win32Resources.VS_FIXEDFILEINFO fixedInfo = info.FileInfo();
                    this.ReadVersion(out fixedInfo.dwFileVersionMS, out fixedInfo.dwFileVersionLS);
                    info.SetFileInfo(fixedInfo);
                }
                else if(this.TakeKeyword(2071049644))
                {
                    Win32Resources.VS_FIXEDFILEINFO fixedInfo = info.FileInfo();
                    this.ReadVersion(out fixedInfo.dwProductVersionMS, out fixedInfo.dwProductVersionLS);
                    info.SetFileInfo(fixedInfo);
                }
                else if(this.TakeKeyword(2071049690))
                {
                    // Each of these statements sets one 32-bit field, and repeating a statement
                    // replaces the earlier value.
                    info.SetFileFlagsMask(this.ReadUInt());
                }
                else if(this.TakeKeyword(2071049713))
                {
                    info.SetFileFlags(this.ReadUInt());
                }
                else if(this.TakeKeyword(2071049698))
                {
                    info.SetFileOs(this.ReadUInt());
                }
                else if(this.TakeKeyword(2071049490))
                {
                    info.SetFileType(this.ReadUInt());
                }
                else if(this.TakeKeyword(2071049484))
                {
                    info.SetFileSubtype(this.ReadUInt());
                }
                else if(!this.TakeCommonOption())
                {
                    throw this.Unexpected();
                }
            }
            this.ExpectBegin();
            while(!this.TakeEnd())
            {
                // BLOCK "name": a block of blocks is the string information, a block of values the
                // variable information.
                this.ExpectKeyword(2071049529);
                // The block name is the key in the resource's children, so a second block with the
                // same name replaces the first.
                string blockName = this.ReadString();
                this.ExpectBegin();
                // The first item inside is only peeked at: if it is another block keyword, this is
                // string information, and otherwise it is variable information.
                if(this.IsKeyword(2071049529))
                {
                    PrimaryEntry strings = new PrimaryEntry();
                    while(!this.TakeEnd())
                    {
                        this.ExpectKeyword(2071049529);
                        ConfigurationBlock table = new ConfigurationBlock(this.ReadString());
                        this.ExpectBegin();
                        while(!this.TakeEnd())
                        {
                            this.ExpectKeyword(2071049884);
                            string key = this.ReadString();
                            this.TakeComma();
                            // Within one table a key and its value may have a comma between them,
                            // and a repeated key keeps its last value.
                            table[key] = this.ReadString();
                        }
                        strings.GetTables().Add(table.GetName(), table);
                    }
                    resource.GetChildren()[blockName] = strings;
                }
                else
                {
                    BinaryEntry variables = new BinaryEntry();
                    while(!this.TakeEnd())
                    {
                        this.ExpectKeyword(2071049884);
                        CodePageTable table = new CodePageTable(this.ReadString());
                        // Each comma starts another pair of 16-bit values, the language and then
                        // the code page. A repeated language keeps its last code page.
                        while(this.TakeComma())
                        {
                            ushort languageId = (ushort)this.ReadExpression();
                            this.TakeComma();
                            table.GetCodePages()[languageId] = (ushort)this.ReadExpression();
                        }
                        variables.GetEntries().Add(table.GetName(), table);
                    }
                    resource.GetChildren()[blockName] = variables;
                }
            }
            return resource;
        }

        /// <summary>
        /// Four numbers separated by commas, packed two to a double word; missing ones are 0.
        /// </summary>
        private void ReadVersion(out uint high, out uint low)
        {
            uint[] parts = new uint[4];
            parts[0] = (ushort)this.ReadExpression();
            for(int index = 1; index < 4 && this.TakeComma(); index++)
            {
                parts[index] = (ushort)this.ReadExpression();
            }
            // Example: 1,2,3,4 gives high 0x00010002 and low 0x00030004, and a lone 5 gives high
            // 0x00050000 and low 0. Each part is cut to 16 bits before packing.
            high = (parts[0] << 16) | parts[1];
            low = (parts[2] << 16) | parts[3];
        }

        /// <summary>
        /// Everything after the statement that was built must be used up.
        /// </summary>
        public void Finish()
        {
            if(!this.AtEnd())
            {
                // Items left over after a complete statement throw, quoting the first unused item.
                throw this.Unexpected();
            }
            this.inResource = false;
        }

        /// <summary>
        /// Lists every resource of a script: the statements the writing half produces, the
        /// language statements, and the statements that name a data file, read relative to the
        /// base folder.
        /// </summary>
        public List<ResourceTextWriter.ResourceRecord> CollectResources(string typeName)
        {
            List<ResourceTextWriter.ResourceRecord> records = new List<ResourceTextWriter.ResourceRecord>();
            List<KeyValuePair<uint, StringPage>> pages = new List<KeyValuePair<uint, StringPage>>();
            // The current language comes from the last top-level language statement (0 before
            // any), and it applies to each following resource that gives no language of its own.
            ushort currentLanguage = 0x00;
            while(!this.AtEnd())
            {
                if(this.TakeKeyword(2071029756))
                {
                    currentLanguage = this.ReadLanguage();
                    continue;
                }
                // Cleared before each resource so that a language option inside one resource does
                // not carry over to the next.
                this.hasLanguage = false;
                if(this.IsKeyword(2071044473))
                {
                    List<KeyValuePair<ushort, string>> strings = this.ReadStringTable();
                    // The string table's own language statement wins over the current language.
                    ushort tableLanguage = this.hasLanguage ? (ushort)(this.language | (this.subLanguage << 10)) : currentLanguage;
                    foreach(KeyValuePair<ushort, string> pair in strings)
                    {
                        ushort block = StringPage.BlockIdFor(pair.Key);
                        // The page key puts the language in the high 16 bits and the block in the
                        // low bits, so language 0x409 with block 2 gives 0x04090002.
                        uint key = ((uint)tableLanguage << 16) | block;
                        // A linear Find; a missing key yields the default pair with a null page.
                        // Pages keep the order in which they were first seen.
                        StringPage page = pages.Find(p => p.Key == key).Value;
                        if(page == null)
                        {
                            page = new StringPage(block);
                            pages.Add(new KeyValuePair<uint, StringPage>(key, page));
                        }
                        if(page.GetStrings().ContainsKey(pair.Key))
                        {
                            // The same string id twice in one language throws, even when the two
                            // come from separate string tables.
                            throw this.Unexpected(pair.Key.ToString(CultureInfo.InvariantCulture));
                        }
                        page.GetStrings()[pair.Key] = pair.Value;
                    }
                    this.inResource = false;
                    continue;
                }
                // The name is read only to peek at the keyword after it. The position is then
                // rewound so that each Build method reads the whole header itself.
                int start = this.position;
                ResourceId name = this.ReadId();
                ResourceEntry2 built = null;
                Win32Resources.ResourceTypes builtType = default(Win32Resources.ResourceTypes);
                if(this.IsKeyword(2071047125) || this.IsKeyword(2071047108))
                {
                    this.position = start;
                    built = this.BuildDialog(false);
                    builtType = Win32Resources.ResourceTypes.RT_DIALOG;
                }
                else if(this.IsKeyword(2071049420) || this.IsKeyword(2071049456))
                {
                    this.position = start;
                    built = this.BuildMenu(false);
                    builtType = Win32Resources.ResourceTypes.RT_MENU;
                }
                else if(this.IsKeyword(2071049322))
                {
                    this.position = start;
                    built = this.BuildAccelerators(false);
                    builtType = Win32Resources.ResourceTypes.RT_ACCELERATOR;
                }
                else if(this.IsKeyword(2071049606))
                {
                    this.position = start;
                    built = this.BuildVersion();
                    builtType = Win32Resources.ResourceTypes.RT_VERSION;
                }
                if(built != null)
                {
                    this.inResource = false;
                    // Built resources are stored as serialized bytes under the type of their
                    // branch, with their own language if they gave one and otherwise the current
                    // language.
                    this.AddRecord(records, new ResourceId(builtType), name, this.hasLanguage ? (ushort)(this.language | (this.subLanguage << 10)) : currentLanguage, built.SerializeToBytes());
                    continue;
                }
                // Anything else is read as a data-file statement with a type and a file name. It
                // uses the current language, because no per-statement options are read here.
                this.CollectFile(records, name, this.ReadType(), currentLanguage, typeName);
            }
            foreach(KeyValuePair<uint, StringPage> page in pages)
            {
                // String pages are recorded after all other resources, in first-seen order, each
                // under the language from its key's high half.
                this.AddRecord(records, new ResourceId(Win32Resources.ResourceTypes.RT_STRING), page.Value.GetResourceName(), (ushort)(page.Key >> 16), page.Value.SerializeToBytes());
            }
            return records;
        }

        private ResourceId ReadType()
        {
            // The type keywords are tried in table order. Otherwise the type is read as an id, so
            // a custom type can be a number or a name.
            for(int index = 0; index < ResourceScanner.TypeKeywords.Length; index++)
            {
                if(this.TakeKeyword(ResourceScanner.TypeKeywords[index]))
                {
                    return new ResourceId(ResourceScanner.KeywordTypes[index]);
                }
            }
            return this.ReadId();
        }

        /// <summary>
        /// name type "file": the file's bytes become the resource. Bitmap files lose their file
        /// header; an icon or cursor file becomes a group and one resource per image.
        /// </summary>
        private void CollectFile(List<ResourceTextWriter.ResourceRecord> records, ResourceId name, ResourceId type, ushort language, string folder)
        {
            string fileName = this.ReadString();
            // A relative name is combined with the folder. A rooted name is used as it is, because
            // Path.Combine returns a rooted second path unchanged.
            byte[] data = File.ReadAllBytes(Path.Combine(folder ?? string.Empty, fileName));
            Win32Resources.ResourceTypes knownType;
            if(!type.TryGetResourceType(out knownType))
            {
                // A type that is not predefined keeps the file's bytes exactly as read.
                this.AddRecord(records, type, name, language, data);
                return;
            }
            if(knownType == Win32Resources.ResourceTypes.RT_BITMAP && IconCodec.IsBitmapFile(data))
            {
                // The file header is removed only when IsBitmapFile finds one, so bitmap data
                // without it is stored unchanged.
                data = IconCodec.RemoveBitmapFileHeader(data);
            }
            else if(knownType == Win32Resources.ResourceTypes.RT_GROUP_ICON || knownType == Win32Resources.ResourceTypes.RT_GROUP_CURSOR)
            {
                bool isCursor;
                List<IconImage2> images = IconCodec.ReadIconFile(data, out isCursor);
                // The statement's group type decides, and it overrides whatever the file itself
                // said it held.
                isCursor = knownType == Win32Resources.ResourceTypes.RT_GROUP_CURSOR;
                ResourceId imageType = new ResourceId(isCursor ? Win32Resources.ResourceTypes.RT_CURSOR : Win32Resources.ResourceTypes.RT_ICON);
                List<KeyValuePair<ushort, IconImage2>> entries = new List<KeyValuePair<ushort, IconImage2>>();
                foreach(IconImage2 image in images)
                {
                    // Images are numbered in order, skipping numbers the script already used.
                    while(this.names.Contains(ResourceScanner.RecordKey(imageType, new ResourceId((uint)this.nextItemId), language)))
                    {
                        // Image ids skip every id already recorded for this image type and
                        // language. For example, if the counter is 1 and icon 1 exists, the image
                        // gets 2.
                        this.nextItemId++;
                    }
                    // The counter moves past each id it assigns, so the images of later groups go
                    // on counting up from there.
                    ushort imageId = this.nextItemId++;
                    // Cursor images go through FormatCursorEntry, while icon images are stored as
                    // their raw image data.
                    this.AddRecord(records, imageType, new ResourceId((uint)imageId), language, isCursor ? IconCodec.FormatCursorEntry(image) : image.Data);
                    entries.Add(new KeyValuePair<ushort, IconImage2>(imageId, image));
                }
                // The group data is rebuilt from the assigned ids and replaces the file's own
                // bytes.
                data = IconCodec.WriteIconFile(entries, isCursor);
            }
            this.AddRecord(records, type, name, language, data);
        }

        private void AddRecord(List<ResourceTextWriter.ResourceRecord> records, ResourceId type, ResourceId name, ushort language, byte[] data)
        {
            // A type, name and language given twice is an error, as in the resource compiler.
            if(!this.names.Add(ResourceScanner.RecordKey(type, name, language)))
            {
                throw this.Unexpected(name.ToString());
            }
            records.Add(new ResourceTextWriter.ResourceRecord(type, name, language, data));
        }

        private static string RecordKey(ResourceId type, ResourceId name, ushort language)
        {
            // The key joins the three parts with newlines. For example, type ordinal 2, name 7 and
            // language 1033 give "2\n7\n1033".
            return type.ToString() + '\n' + name.ToString() + '\n' + language.ToString(CultureInfo.InvariantCulture);
        }
    }
}
