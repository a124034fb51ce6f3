/*
 * Reads, merges, edits and writes binary form streams that begin with the four signature bytes
 * TPF0, turning each into a ConfigNode tree of attributes and children. ParseFormObject runs the
 * nested Reader over the bytes and keeps them as ExtraData. SerializeForm hands those bytes back
 * untouched until IsModified is set; otherwise it rebuilds the stream with Writer, which reuses
 * each value's saved raw bytes where it may. Forms with flag bit 1 set are matched by name against
 * the other form resources of their project and laid over a hidden copy of that ancestor, with a
 * TypeMap linking merged nodes back to their sources. FormToText renders a tree as indented text,
 * and the extended-float helpers convert 10-byte reals to and from double.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public static partial class DelphiFormReader
{
    /// <summary>
    /// Only the first four bytes are compared, but at least 8 bytes are required, so a bare
    /// four-byte header is rejected.
    /// </summary>
    public static bool HasFormSignature(byte[] data)
    {
        return data != null && data.Length >= 8 && data[0] == 'T' && data[1] == 'P' && data[2] == 'F' && data[3] == '0';
    }

    /// <summary>
    /// A resource counts as a form only when its type id resolves to RT_RCDATA and its data passes
    /// HasFormSignature; a null entry or type id yields false.
    /// </summary>
    public static bool IsFormResource(ResourceEntry5 entry)
    {
        Win32Resources.ResourceTypes type;
        return entry != null && entry.GetTypeId() != null && entry.GetTypeId().TryGetResourceType(out type)
            && type == Win32Resources.ResourceTypes.RT_RCDATA && HasFormSignature(entry.GetData());
    }

    /// <summary>
    /// Skips the four signature bytes, reads the single root component and rejects a root whose
    /// Name is empty. The input array is stored as ExtraData with IsModified cleared, so
    /// SerializeForm returns these same bytes until something marks the form modified. Malformed or
    /// truncated input surfaces as FormatException from the Reader.
    /// </summary>
    public static ConfigNode ParseFormObject(byte[] data)
    {
        if (!HasFormSignature(data))
            throw new FormatException(StringTable.Get(2071051741));
        Reader reader = new Reader(data);
        reader.Skip(4);
        ConfigNode form = reader.ReadComponent();
        if (string.IsNullOrEmpty(form.Name))
            throw new FormatException(LocalizedStrings.MissingFormName());
        form.ExtraData = data;
        form.IsModified = false;
        return form;
    }

    /// <summary>
    /// Starts a fresh, case-insensitive visited set for one walk up the ancestor chain.
    /// </summary>
    public static TypeMap ApplyAncestors(ConfigNode form, IList<ConfigNode> ancestors)
    {
        return ApplyAncestors(form, ancestors, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Parses the entry, gathers every other form resource of its project as candidates and returns
    /// only the resulting tree (keyType), dropping the rest of the TypeMap.
    /// </summary>
    public static ConfigNode ReadFormWithAncestors(ResourceEntry5 entry)
    {
        return ApplyAncestors(ParseFormObject(entry.GetData()), CollectAncestorResources(entry)).keyType;
    }

    /// <summary>
    /// Returns an empty list for a null entry or one without a project. The entry itself is
    /// excluded by reference, and resources that fail to parse are skipped, so one malformed form
    /// does not keep the others from being offered as ancestors.
    /// </summary>
    public static List<ConfigNode> CollectAncestorResources(ResourceEntry5 entry)
    {
        List<ConfigNode> forms = new List<ConfigNode>();
        if (entry == null || entry.GetProject() == null)
            return forms;
        foreach (ResourceEntry5 other in entry.GetProject().GetEntries())
        {
            if (!ReferenceEquals(other, entry) && IsFormResource(other))
            {
                try
                {
                    forms.Add(ParseFormObject(other.GetData()));
                }
                catch (FormatException)
                {
                }
            }
        }
        return forms;
    }

    /// <summary>
    /// valueType holds the input form and keyType the tree to use: the form itself when no ancestor
    /// is found, otherwise a merged copy. entries maps nodes of that tree to the form nodes they
    /// came from or were matched with. For a null form the map is returned with only valueType set.
    /// </summary>
    private static TypeMap ApplyAncestors(ConfigNode form, IList<ConfigNode> ancestors, HashSet<string> visited)
    {
        TypeMap map = new TypeMap { valueType = form };
        if (form == null)
            return map;
        // Parent links of the input form are rebuilt from its Children lists before any matching.
        SetParents(form, null);
        ConfigNode ancestor = FindAncestor(form, ancestors, visited);
        if (ancestor == null)
        {
            map.keyType = form;
            MapNodes(form, form, map);
            return map;
        }
        // The ancestor is cloned with every node marked hidden; only the root is then unhidden and
        // given the form's names and flags. Nodes that MergeInto copies in from the form are not
        // hidden, while ancestor nodes the form overrides keep their hidden mark.
        ConfigNode merged = CloneNode(ancestor, true);
        merged.Name = form.Name;
        merged.Description = form.Description;
        merged.Index = form.Index;
        merged.IsHidden = false;
        merged.Parent = null;
        MergeInto(merged, form, map);
        map.keyType = merged;
        return map;
    }

    /// <summary>
    /// Only a form with flag bit 1 (Index &amp; 1) is looked up, and a name already in the visited
    /// set ends the search, so each name is resolved at most once per chain. Among candidates whose
    /// Name is the form's Name plus a digit suffix the longest wins: for Form12 with candidates
    /// Form1 and Form, Form1 is picked. A chosen ancestor that is itself flagged is first merged
    /// with its own ancestor, recursively, sharing the same visited set.
    /// </summary>
    private static ConfigNode FindAncestor(ConfigNode form, IList<ConfigNode> candidates, HashSet<string> visited)
    {
        if (form == null || candidates == null || (form.Index & 1) == 0)
            return null;
        if (string.IsNullOrEmpty(form.Name) || !visited.Add(form.Name))
            return null;
        ConfigNode best = null;
        for (int i = 0; i < candidates.Count; i++)
        {
            ConfigNode candidate = candidates[i];
            if (candidate != null && !ReferenceEquals(candidate, form) && IsInheritedName(form.Name, candidate.Name))
            {
                if (best == null || candidate.Name.Length > best.Name.Length)
                    best = candidate;
            }
        }
        if (best == null)
            return null;
        if ((best.Index & 1) != 0)
            return ApplyAncestors(best, candidates, visited).keyType ?? best;
        return best;
    }

    /// <summary>
    /// True only when baseName is a strictly shorter, case-insensitive prefix of name and every
    /// remaining character is a digit: Form12 over Form1 or over Form is true, while FormA over
    /// Form and Form over Form are false.
    /// </summary>
    private static bool IsInheritedName(string name, string baseName)
    {
        if (string.IsNullOrEmpty(baseName) || string.IsNullOrEmpty(name) || baseName.Length >= name.Length)
            return false;
        if (!name.StartsWith(baseName, StringComparison.OrdinalIgnoreCase))
            return false;
        for (int i = baseName.Length; i < name.Length; i++)
        {
            if (!char.IsDigit(name[i]))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Overlays source onto target in place. Each source attribute is cloned and either replaces
    /// the target attribute of the same name, compared ignoring case, or is appended. Each source
    /// child is matched to a target child by Description; a match is merged recursively, while an
    /// unmatched child is deep-copied unhidden, attached to target and mapped with MapNodes. Every
    /// target node visited here is recorded in map.entries against its source.
    /// </summary>
    private static void MergeInto(ConfigNode target, ConfigNode source, TypeMap map)
    {
        map.entries[target] = source;
        for (int i = 0; i < source.Attributes.Count; i++)
        {
            ComponentField field = CloneField(source.Attributes[i]);
            int existing = -1;
            for (int j = 0; j < target.Attributes.Count; j++)
            {
                if (string.Equals(target.Attributes[j].Name, field.Name, StringComparison.OrdinalIgnoreCase))
                {
                    existing = j;
                    break;
                }
            }
            if (existing < 0)
                target.Attributes.Add(field);
            else
                target.Attributes[existing] = field;
        }
        for (int i = 0; i < source.Children.Count; i++)
        {
            ConfigNode child = source.Children[i];
            ConfigNode match = FindChild(target, child.Description);
            if (match != null)
            {
                MergeInto(match, child, map);
            }
            else
            {
                ConfigNode copy = CloneNode(child, false);
                copy.Parent = target;
                target.Children.Add(copy);
                MapNodes(copy, child, map);
            }
        }
    }

    /// <summary>
    /// Returns the first child whose Description equals name ignoring case; a null or empty name
    /// never matches, so unnamed children are never paired by this lookup.
    /// </summary>
    private static ConfigNode FindChild(ConfigNode parent, string name)
    {
        if (parent == null || string.IsNullOrEmpty(name))
            return null;
        for (int i = 0; i < parent.Children.Count; i++)
        {
            if (string.Equals(parent.Children[i].Description, name, StringComparison.OrdinalIgnoreCase))
                return parent.Children[i];
        }
        return null;
    }

    /// <summary>
    /// Records node against source, then pairs each child of node with a source child by
    /// Description and, failing that, with the source child at the same index. Example: node
    /// children A, an unnamed one and C against source children A, X, C pair A with A, the unnamed
    /// one with X by position, and C with C. Children with no pair stay out of the map.
    /// </summary>
    private static void MapNodes(ConfigNode node, ConfigNode source, TypeMap map)
    {
        map.entries[node] = source;
        for (int i = 0; i < node.Children.Count; i++)
        {
            ConfigNode match = FindChild(source, node.Children[i].Description);
            if (match == null && i < source.Children.Count)
                match = source.Children[i];
            if (match != null)
                MapNodes(node.Children[i], match, map);
        }
    }

    /// <summary>
    /// Walks the whole tree and points each node's Parent at the node whose Children list holds it;
    /// the starting node gets the given parent.
    /// </summary>
    private static void SetParents(ConfigNode node, ConfigNode parent)
    {
        node.Parent = parent;
        for (int i = 0; i < node.Children.Count; i++)
            SetParents(node.Children[i], node);
    }

    /// <summary>
    /// Deep copy with nothing hidden; as CloneNode leaves ExtraData unset, saving the copy always
    /// re-encodes the tree.
    /// </summary>
    public static ConfigNode CloneForm(ConfigNode form)
    {
        if (form == null)
            return null;
        ConfigNode copy = CloneNode(form, false);
        SetParents(copy, null);
        return copy;
    }

    /// <summary>
    /// Stores a clone of field, so later changes to the caller's field, its value or nested lists
    /// do not reach the node, though the Data and Payload arrays are shared. An existing property
    /// of the same name, ignoring case, is replaced in place and keeps its position; otherwise the
    /// clone is appended. A null node or field does nothing.
    /// </summary>
    public static void SetProperty(ConfigNode node, ComponentField field)
    {
        if (node == null || field == null)
            return;
        ComponentField copy = CloneField(field);
        for (int i = 0; i < node.Attributes.Count; i++)
        {
            if (string.Equals(node.Attributes[i].Name, copy.Name, StringComparison.OrdinalIgnoreCase))
            {
                node.Attributes[i] = copy;
                return;
            }
        }
        node.Attributes.Add(copy);
    }

    /// <summary>
    /// Deep copy of the node, its properties and all children. Data is copied by reference, and
    /// IsModified and ExtraData are not carried over.
    /// </summary>
    private static ConfigNode CloneNode(ConfigNode node, bool hidden)
    {
        ConfigNode copy = new ConfigNode
        {
            Index = node.Index,
            Depth = node.Depth,
            Data = node.Data,
            Name = node.Name,
            Description = node.Description,
            IsHidden = hidden
        };
        for (int i = 0; i < node.Attributes.Count; i++)
            copy.Attributes.Add(CloneField(node.Attributes[i]));
        for (int i = 0; i < node.Children.Count; i++)
        {
            // hidden is passed down unchanged, so an entire subtree is marked alike.
            ConfigNode child = CloneNode(node.Children[i], hidden);
            child.Parent = copy;
            copy.Children.Add(child);
        }
        return copy;
    }

    private static ComponentField CloneField(ComponentField field)
    {
        return new ComponentField { Name = field.Name, Tag = field.Tag, Value = CloneValue(field.Value) };
    }

    /// <summary>
    /// Copies the scalar fields and rebuilds the Names, Children and Attributes lists, recursing
    /// into nested values and collection items; the Data and Payload arrays are shared with the
    /// original, and null lists stay null.
    /// </summary>
    private static ValueDescriptor CloneValue(ValueDescriptor value)
    {
        ValueDescriptor copy = new ValueDescriptor
        {
            Kind = value.Kind,
            IsEnabled = value.IsEnabled,
            Data = value.Data,
            Offset = value.Offset,
            Ratio = value.Ratio,
            Label = value.Label,
            Payload = value.Payload
        };
        if (value.Names != null)
            copy.Names = new List<string>(value.Names);
        if (value.Children != null)
        {
            copy.Children = new List<ValueDescriptor>();
            for (int i = 0; i < value.Children.Count; i++)
                copy.Children.Add(CloneValue(value.Children[i]));
        }
        if (value.Attributes != null)
        {
            copy.Attributes = new List<GroupEntry>();
            for (int i = 0; i < value.Attributes.Count; i++)
            {
                GroupEntry group = value.Attributes[i];
                GroupEntry groupCopy = new GroupEntry { Id = group.Id, Data = group.Data };
                for (int j = 0; j < group.Items.Count; j++)
                    groupCopy.Items.Add(CloneField(group.Items[j]));
                copy.Attributes.Add(groupCopy);
            }
        }
        return copy;
    }

    public static byte[] SerializeForm(ConfigNode form)
    {
        if (form == null)
            throw new FormatException(LocalizedStrings.NoFormToSave());
        // An unmodified form that still holds its read bytes is returned as that same array
        // instance, so changing the returned bytes changes the form's copy too.
        if (!form.IsModified && form.ExtraData != null)
            return form.ExtraData;
        // Otherwise the signature and root component are written anew; Writer still copies each
        // value's saved raw bytes where its rules allow.
        Writer writer = new Writer();
        writer.WriteBytes(new byte[] { (byte)'T', (byte)'P', (byte)'F', (byte)'0' });
        writer.WriteComponent(form);
        return writer.ToArray();
    }

    public static string FormToText(ConfigNode form)
    {
        StringBuilder text = new StringBuilder();
        AppendNode(text, form, 0);
        return text.ToString();
    }

    /// <summary>
    /// Each node opens with two spaces of indent per level and a keyword picked from the flags: bit
    /// 1 takes precedence over bit 4, and neither gives the default keyword. Bit 2 adds Depth in
    /// square brackets after the name. Properties start from the node's own indent, children go one
    /// level deeper, and a closing text at the node's indent ends the block.
    /// </summary>
    private static void AppendNode(StringBuilder text, ConfigNode node, int level)
    {
        string indent = new string(' ', level * 2);
        string keyword = StringTable.Get(2071051775);
        if ((node.Index & 1) != 0)
            keyword = StringTable.Get(2071051756);
        else if ((node.Index & 4) != 0)
            keyword = StringTable.Get(2071051548);
        text.Append(indent).Append(keyword).Append(' ');
        if (!string.IsNullOrEmpty(node.Description))
            text.Append(node.Description).Append(StringTable.Get(2071051521));
        text.Append(node.Name);
        if ((node.Index & 2) != 0)
            text.Append(StringTable.Get(2071051530)).Append(node.Depth.ToString(CultureInfo.InvariantCulture)).Append(']');
        text.Append(StringTable.Get(2071051571));
        for (int i = 0; i < node.Attributes.Count; i++)
        {
            text.Append(indent).Append(StringTable.Get(2071051556)).Append(node.Attributes[i].Name).Append(StringTable.Get(2071051565));
            AppendValue(text, node.Attributes[i].Value, level + 1);
            text.Append(StringTable.Get(2071051571));
        }
        for (int i = 0; i < node.Children.Count; i++)
            AppendNode(text, node.Children[i], level + 1);
        text.Append(indent).Append(StringTable.Get(2071051607));
    }

    /// <summary>
    /// A null value, Null, Nil and any tag not listed all print the same text. Integers print from
    /// Offset and all four real kinds from Ratio, both in invariant culture so the decimal
    /// separator does not follow the user's locale; Currency uses its own format string.
    /// </summary>
    private static void AppendValue(StringBuilder text, ValueDescriptor value, int level)
    {
        if (value == null)
        {
            text.Append(StringTable.Get(2071051611));
            return;
        }
        switch (value.Kind)
        {
            case ValueTag.True:
                text.Append(StringTable.Get(2071051597));
                return;
            case ValueTag.False:
                text.Append(StringTable.Get(2071051632));
                return;
            case ValueTag.Null:
            case ValueTag.Nil:
                text.Append(StringTable.Get(2071051611));
                return;
            case ValueTag.Int8:
            case ValueTag.Int16:
            case ValueTag.Int32:
            case ValueTag.Int64:
                text.Append(value.Offset.ToString(CultureInfo.InvariantCulture));
                return;
            case ValueTag.Extended:
            case ValueTag.Single:
            case ValueTag.Date:
            case ValueTag.Double:
                text.Append(value.Ratio.ToString(StringTable.Get(2071051620), CultureInfo.InvariantCulture));
                return;
            case ValueTag.Currency:
                text.Append(value.Ratio.ToString(StringTable.Get(2071051927), CultureInfo.InvariantCulture));
                return;
            // All four string kinds print alike, so the text form does not show which encoding the
            // stream used.
            case ValueTag.String:
            case ValueTag.LString:
            case ValueTag.WString:
            case ValueTag.Utf8String:
                text.Append(QuoteString(value.Label));
                return;
            case ValueTag.Ident:
                // An empty identifier prints a fixed table text instead of nothing.
                text.Append(string.IsNullOrEmpty(value.Label) ? StringTable.Get(2071051908) : value.Label);
                return;
            case ValueTag.Set:
                text.Append('[');
                if (value.Names != null)
                {
                    for (int i = 0; i < value.Names.Count; i++)
                    {
                        if (i > 0)
                            text.Append(StringTable.Get(2071037266));
                        text.Append(value.Names[i]);
                    }
                }
                text.Append(']');
                return;
            case ValueTag.List:
                AppendList(text, value, level);
                return;
            case ValueTag.Collection:
                AppendCollection(text, value, level);
                return;
            case ValueTag.Binary:
                AppendBinary(text, value.Payload);
                return;
            default:
                text.Append(StringTable.Get(2071051611));
                return;
        }
    }

    /// <summary>
    /// Items sit one indent level deeper than level, and the closing parenthesis returns to level's
    /// indent; nested lists and collections recurse with level + 1.
    /// </summary>
    private static void AppendList(StringBuilder text, ValueDescriptor value, int level)
    {
        text.Append(StringTable.Get(2071051917));
        string indent = new string(' ', (level + 1) * 2);
        if (value.Children != null)
        {
            for (int i = 0; i < value.Children.Count; i++)
            {
                text.Append(indent);
                AppendValue(text, value.Children[i], level + 1);
                text.Append(StringTable.Get(2071051571));
            }
        }
        text.Append(new string(' ', level * 2)).Append(')');
    }

    /// <summary>
    /// Each item gets its own opening and closing lines one level deeper, and its properties are
    /// rendered at level + 2, so values nested inside an item indent further. An item's Id is not
    /// shown.
    /// </summary>
    private static void AppendCollection(StringBuilder text, ValueDescriptor value, int level)
    {
        text.Append(StringTable.Get(2071051959));
        string indent = new string(' ', (level + 1) * 2);
        if (value.Attributes != null)
        {
            for (int i = 0; i < value.Attributes.Count; i++)
            {
                text.Append(indent).Append(StringTable.Get(2071051961));
                GroupEntry group = value.Attributes[i];
                for (int j = 0; j < group.Items.Count; j++)
                {
                    text.Append(indent).Append(StringTable.Get(2071051556)).Append(group.Items[j].Name).Append(StringTable.Get(2071051565));
                    AppendValue(text, group.Items[j].Value, level + 2);
                    text.Append(StringTable.Get(2071051571));
                }
                text.Append(indent).Append(StringTable.Get(2071051607));
            }
        }
        text.Append(new string(' ', level * 2)).Append('>');
    }

    /// <summary>
    /// At most the first 256 bytes are shown, with the row separator used between properties
    /// inserted before every 32nd byte: 300 bytes give 256 bytes in eight rows of 32, then a note
    /// with the full length 300. Null or empty data prints a fixed table text.
    /// </summary>
    private static void AppendBinary(StringBuilder text, byte[] data)
    {
        if (data == null || data.Length == 0)
        {
            text.Append(StringTable.Get(2071051950));
            return;
        }
        int shown = Math.Min(data.Length, 256);
        text.Append('{');
        for (int i = 0; i < shown; i++)
        {
            if (i > 0 && i % 32 == 0)
                text.Append(StringTable.Get(2071051571));
            text.Append(data[i].ToString(StringTable.Get(2071049073), CultureInfo.InvariantCulture));
        }
        if (shown < data.Length)
            text.Append(StringTable.Get(2071051991)).Append(data.Length.ToString(CultureInfo.InvariantCulture)).Append(StringTable.Get(2071051994));
        text.Append('}');
    }

    /// <summary>
    /// Wraps value in a delimiter from the string table and replaces every occurrence of that
    /// delimiter inside it with another table text; null is treated as empty.
    /// </summary>
    private static string QuoteString(string value)
    {
        return StringTable.Get(2071051978) + (value ?? string.Empty).Replace(StringTable.Get(2071051978), StringTable.Get(2071051908)) + StringTable.Get(2071051978);
    }

    /// <summary>
    /// Decodes an 80-bit extended real: a 64-bit mantissa with an explicit leading bit in bytes 0
    /// to 7, then a 15-bit exponent biased by 16383 and the sign bit, taken from byte 8 (low) and
    /// byte 9 (high). The value is mantissa × 2^(exponent − 16383 − 63); for 1.0 the mantissa is
    /// 2^63 and the exponent 16383, giving 2^63 × 2^−63 = 1. An array not exactly 10 bytes long
    /// gives 0, and an all-ones exponent gives signed infinity whatever the mantissa.
    /// </summary>
    public static double ReadExtendedFloat(byte[] data)
    {
        if (data == null || data.Length != 10)
            return 0d;
        ulong mantissa = BitConverter.ToUInt64(data, 0);
        int signAndExponent = data[8] | data[9] << 8;
        int exponent = signAndExponent & 0x7FFF;
        bool negative = (signAndExponent & 0x8000) != 0;
        if (exponent == 0 && mantissa == 0UL)
            return 0d;
        if (exponent == 0x7FFF)
            return negative ? double.NegativeInfinity : double.PositiveInfinity;
        // Converting the 64-bit mantissa to double rounds it to 53 significant bits, so the lowest
        // mantissa bits are lost.
        double result = mantissa * Math.Pow(2d, exponent - 16383 - 63);
        return negative ? -result : result;
    }

    /// <summary>
    /// Inverse of ReadExtendedFloat. Zero and NaN both become ten zero bytes, and subnormal doubles
    /// (biased exponent 0) also come out as zero. For a normal double the 52-bit fraction is
    /// shifted up 11 bits under an explicit leading one and the exponent is rebiased from 1023 to
    /// 16383: 1.0 gives mantissa 0x8000000000000000 and exponent 0x3FFF, so bytes 8 and 9 are 0xFF
    /// and 0x3F.
    /// </summary>
    public static byte[] ToExtendedBytes(double value)
    {
        byte[] result = new byte[10];
        if (value == 0d || double.IsNaN(value))
            return result;
        bool negative = value < 0d || double.IsNegativeInfinity(value);
        // Infinity is written with only the mantissa's top bit set and an all-ones exponent, the
        // sign going into the high bit of byte 9.
        if (double.IsInfinity(value))
        {
            result[7] = 0x80;
            result[8] = 0xFF;
            result[9] = (byte)(negative ? 0xFF : 0x7F);
            return result;
        }
        long bits = BitConverter.DoubleToInt64Bits(Math.Abs(value));
        int exponent = (int)((bits >> 52) & 0x7FFL);
        ulong fraction = (ulong)(bits & 0xFFFFFFFFFFFFFL);
        if (exponent == 0)
            return result;
        ulong mantissa = 0x8000000000000000UL | fraction << 11;
        ushort signAndExponent = (ushort)((exponent - 1023 + 16383) | (negative ? 0x8000 : 0));
        Buffer.BlockCopy(BitConverter.GetBytes(mantissa), 0, result, 0, 8);
        result[8] = (byte)signAndExponent;
        result[9] = (byte)(signAndExponent >> 8);
        return result;
    }

    private sealed partial class Reader
    {
        private readonly byte[] data;
        /// <summary>
        /// Index of the next unread byte; every read advances it and Need guards it against the end
        /// of the data.
        /// </summary>
        private int position;

        public Reader(byte[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// Reads one complete value and returns its Offset, which ReadValue fills only for the
        /// integer kinds.
        /// </summary>
        public long ReadNumber()
        {
            return this.ReadValue().Offset;
        }

        public void Skip(int count)
        {
            this.Need(count);
            this.position += count;
        }

        /// <summary>
        /// A component is an optional flags byte (0xF0 | flags, with the child position after it
        /// when bit 2 is set), the class name, the component name, the properties up to a zero
        /// byte and the child components up to a zero byte.
        /// </summary>
        public ConfigNode ReadComponent()
        {
            ConfigNode node = new ConfigNode();
            this.Need(1);
            // A first byte whose four high bits are all set is read as a flags byte rather than as
            // the length of the first name; its low four bits become Index.
            if ((this.data[this.position] & 0xF0) == 0xF0)
            {
                node.Index = this.data[this.position++] & 0x0F;
                if ((node.Index & 2) != 0)
                {
                    // The raw bytes of the position value are kept in Data so that WriteInteger
                    // can write them back unchanged while Depth is not edited.
                    int start = this.position;
                    node.Depth = (int)this.ReadValue().Offset;
                    node.Data = this.Slice(start);
                }
            }
            node.Name = this.ReadName();
            node.Description = this.ReadName();
            // The first loop ends at the zero byte after the properties and the second at the zero
            // byte after the children; each child is read recursively and linked to this node.
            while (!this.AtListEnd())
            {
                ComponentField field = new ComponentField { Name = this.ReadName() };
                field.Value = this.ReadValue();
                node.Attributes.Add(field);
            }
            while (!this.AtListEnd())
            {
                ConfigNode child = this.ReadComponent();
                child.Parent = node;
                node.Children.Add(child);
            }
            return node;
        }

        /// <summary>
        /// Reads one value; its bytes, type byte included, are kept in Data so that an unedited
        /// value is written back exactly.
        /// </summary>
        private ValueDescriptor ReadValue()
        {
            int start = this.position;
            this.Need(1);
            ValueDescriptor value = new ValueDescriptor { Kind = (ValueTag)this.data[this.position++] };
            switch (value.Kind)
            {
                case ValueTag.Null:
                case ValueTag.Nil:
                case ValueTag.False:
                case ValueTag.True:
                    break;
                case ValueTag.List:
                    value.Children = new List<ValueDescriptor>();
                    // List items are read until a zero byte; nested lists recurse through
                    // ReadValue.
                    while (!this.AtListEnd())
                        value.Children.Add(this.ReadValue());
                    break;
                case ValueTag.Int8:
                    value.Offset = (sbyte)this.ReadBytes(1)[0];
                    break;
                case ValueTag.Int16:
                    value.Offset = BitConverter.ToInt16(this.ReadBytes(2), 0);
                    break;
                case ValueTag.Int32:
                    value.Offset = BitConverter.ToInt32(this.ReadBytes(4), 0);
                    break;
                case ValueTag.Int64:
                    value.Offset = BitConverter.ToInt64(this.ReadBytes(8), 0);
                    break;
                case ValueTag.Extended:
                    value.Ratio = ReadExtendedFloat(this.ReadBytes(10));
                    break;
                case ValueTag.Single:
                    value.Ratio = BitConverter.ToSingle(this.ReadBytes(4), 0);
                    break;
                case ValueTag.Double:
                case ValueTag.Date:
                    value.Ratio = BitConverter.ToDouble(this.ReadBytes(8), 0);
                    break;
                case ValueTag.Currency:
                    // Currency is a 64-bit integer scaled by 10000: a stored 12345 reads as
                    // 1.2345.
                    value.Ratio = BitConverter.ToInt64(this.ReadBytes(8), 0) / 10000d;
                    break;
                case ValueTag.String:
                    // Short strings carry a one-byte length, so they hold at most 255 code page
                    // 1252 bytes.
                    value.Label = Encoding.GetEncoding(1252).GetString(this.ReadBytes(this.ReadBytes(1)[0]));
                    break;
                case ValueTag.Ident:
                    value.Label = this.ReadName();
                    break;
                case ValueTag.LString:
                    value.Label = Encoding.GetEncoding(1252).GetString(this.ReadBytes(this.ReadLength(1)));
                    break;
                case ValueTag.WString:
                    // ReadLength(2) turns the stored count of UTF-16 units into a byte count, so a
                    // count of 3 reads 6 bytes.
                    value.Label = Encoding.Unicode.GetString(this.ReadBytes(this.ReadLength(2)));
                    break;
                case ValueTag.Utf8String:
                    value.Label = Encoding.UTF8.GetString(this.ReadBytes(this.ReadLength(1)));
                    break;
                case ValueTag.Binary:
                    value.Payload = this.ReadBytes(this.ReadLength(1));
                    break;
                case ValueTag.Set:
                    value.Names = new List<string>();
                    // Set members are names read until one of length zero, which is a single zero
                    // byte.
                    for (string name = this.ReadName(); name.Length != 0; name = this.ReadName())
                        value.Names.Add(name);
                    break;
                case ValueTag.Collection:
                    value.Attributes = new List<GroupEntry>();
                    while (!this.AtListEnd())
                        value.Attributes.Add(this.ReadItem());
                    break;
                default:
                    // Any tag not handled above makes the whole parse fail.
                    throw new FormatException(StringTable.Get(2071051741));
            }
            // Data covers everything from the tag byte to the end of the value, nested items
            // included.
            value.Data = this.Slice(start);
            return value;
        }

        /// <summary>
        /// A collection item is an optional integer order value, a list marker, then its
        /// properties up to a zero byte.
        /// </summary>
        private GroupEntry ReadItem()
        {
            GroupEntry item = new GroupEntry();
            ValueTag kind = (ValueTag)this.data[this.position];
            // Only Int8, Int16 and Int32 tags start an order value; its raw bytes are kept in Data
            // for WriteInteger.
            if (kind == ValueTag.Int8 || kind == ValueTag.Int16 || kind == ValueTag.Int32)
            {
                int start = this.position;
                item.Id = (int)this.ReadValue().Offset;
                item.Data = this.Slice(start);
            }
            this.Need(1);
            // The List marker is required after the optional order value; anything else fails the
            // parse.
            if ((ValueTag)this.data[this.position++] != ValueTag.List)
                throw new FormatException(StringTable.Get(2071051741));
            while (!this.AtListEnd())
            {
                ComponentField field = new ComponentField { Name = this.ReadName() };
                field.Value = this.ReadValue();
                item.Items.Add(field);
            }
            return item;
        }

        /// <summary>
        /// Names are short strings: a length byte and that many UTF-8 bytes.
        /// </summary>
        private string ReadName()
        {
            return Encoding.UTF8.GetString(this.ReadBytes(this.ReadBytes(1)[0]));
        }

        /// <summary>
        /// A 32-bit count of units of the given size.
        /// </summary>
        private int ReadLength(int unit)
        {
            int count = BitConverter.ToInt32(this.ReadBytes(4), 0);
            // Negative counts and counts larger than the bytes left, measured in units, are
            // rejected before any allocation; with unit 2 and 10 bytes left the largest accepted
            // count is 5, so count * unit never exceeds the data length.
            if (count < 0 || count > (this.data.Length - this.position) / unit)
                throw new FormatException(StringTable.Get(2071051741));
            return count * unit;
        }

        /// <summary>
        /// Consumes the zero byte that ends a list and reports whether it was there.
        /// </summary>
        private bool AtListEnd()
        {
            // Running out of data here throws instead of counting as a list end, so a truncated
            // stream cannot close a list.
            this.Need(1);
            if (this.data[this.position] != 0)
                return false;
            this.position++;
            return true;
        }

        /// <summary>
        /// Returns a fresh copy of the next count bytes and advances past them.
        /// </summary>
        private byte[] ReadBytes(int count)
        {
            this.Need(count);
            byte[] result = new byte[count];
            Buffer.BlockCopy(this.data, this.position, result, 0, count);
            this.position += count;
            return result;
        }

        /// <summary>
        /// Copies the bytes from start up to the current position; called right after a read to
        /// capture that read's raw encoding.
        /// </summary>
        private byte[] Slice(int start)
        {
            byte[] result = new byte[this.position - start];
            Buffer.BlockCopy(this.data, start, result, 0, result.Length);
            return result;
        }

        private void Need(int count)
        {
            if (this.position + count > this.data.Length)
                throw new FormatException(StringTable.Get(2071051741));
        }
    }

    private sealed partial class Writer
    {
        /// <summary>
        /// Output accumulates here in write order; ToArray copies it out.
        /// </summary>
        private readonly List<byte> buffer = new List<byte>();

        public void WriteBytes(byte[] bytes)
        {
            this.buffer.AddRange(bytes);
        }

        /// <summary>
        /// Mirror of ReadComponent: a flags byte only when Index is nonzero, the position value
        /// when bit 2 is set, both names, the properties, a zero byte, the children recursively and
        /// a second zero byte.
        /// </summary>
        public void WriteComponent(ConfigNode node)
        {
            if (node.Index != 0)
            {
                this.buffer.Add((byte)(0xF0 | node.Index));
                if ((node.Index & 2) != 0)
                    this.WriteInteger(node.Depth, node.Data);
            }
            this.WriteName(node.Name);
            this.WriteName(node.Description);
            for (int i = 0; i < node.Attributes.Count; i++)
            {
                this.WriteName(node.Attributes[i].Name);
                this.WriteValue(node.Attributes[i].Value);
            }
            this.buffer.Add(0);
            for (int i = 0; i < node.Children.Count; i++)
                this.WriteComponent(node.Children[i]);
            this.buffer.Add(0);
        }

        /// <summary>
        /// A value still marked as read is written as its original bytes; an edited one is encoded
        /// from its kind.
        /// </summary>
        private void WriteValue(ValueDescriptor value)
        {
            if (value.IsEnabled && value.Data != null)
            {
                this.WriteBytes(value.Data);
                return;
            }
            // Null, Nil, False and True have no case below and are written as the tag byte alone.
            this.buffer.Add((byte)value.Kind);
            switch (value.Kind)
            {
                case ValueTag.List:
                    if (value.Children != null)
                    {
                        for (int i = 0; i < value.Children.Count; i++)
                            this.WriteValue(value.Children[i]);
                    }
                    this.buffer.Add(0);
                    break;
                case ValueTag.Int8:
                    this.buffer.Add((byte)(sbyte)value.Offset);
                    break;
                case ValueTag.Int16:
                    this.WriteBytes(BitConverter.GetBytes((short)value.Offset));
                    break;
                case ValueTag.Int32:
                    this.WriteBytes(BitConverter.GetBytes((int)value.Offset));
                    break;
                case ValueTag.Int64:
                    this.WriteBytes(BitConverter.GetBytes(value.Offset));
                    break;
                case ValueTag.Extended:
                    this.WriteBytes(ToExtendedBytes(value.Ratio));
                    break;
                case ValueTag.Single:
                    this.WriteBytes(BitConverter.GetBytes((float)value.Ratio));
                    break;
                case ValueTag.Double:
                case ValueTag.Date:
                    this.WriteBytes(BitConverter.GetBytes(value.Ratio));
                    break;
                case ValueTag.Currency:
                    // Rounds to the nearest ten-thousandth, undoing the Reader's division: 1.2345
                    // is stored as 12345.
                    this.WriteBytes(BitConverter.GetBytes((long)Math.Round(value.Ratio * 10000d)));
                    break;
                case ValueTag.String:
                    byte[] text = Encoding.GetEncoding(1252).GetBytes(value.Label ?? string.Empty);
                    this.buffer.Add((byte)text.Length);
                    this.WriteBytes(text);
                    break;
                case ValueTag.Ident:
                    this.WriteName(value.Label);
                    break;
                case ValueTag.LString:
                    // WriteCounted puts the count in units before the bytes, which ReadLength
                    // expects when the stream is read back.
                    this.WriteCounted(Encoding.GetEncoding(1252).GetBytes(value.Label ?? string.Empty), 1);
                    break;
                case ValueTag.WString:
                    this.WriteCounted(Encoding.Unicode.GetBytes(value.Label ?? string.Empty), 2);
                    break;
                case ValueTag.Utf8String:
                    this.WriteCounted(Encoding.UTF8.GetBytes(value.Label ?? string.Empty), 1);
                    break;
                case ValueTag.Binary:
                    this.WriteCounted(value.Payload ?? new byte[0], 1);
                    break;
                case ValueTag.Set:
                    if (value.Names != null)
                    {
                        for (int i = 0; i < value.Names.Count; i++)
                            this.WriteName(value.Names[i]);
                    }
                    this.buffer.Add(0);
                    break;
                case ValueTag.Collection:
                    if (value.Attributes != null)
                    {
                        for (int i = 0; i < value.Attributes.Count; i++)
                        {
                            GroupEntry item = value.Attributes[i];
                            // The order value is written only when the item has an Id, reusing its
                            // original bytes through WriteInteger.
                            if (item.Id.HasValue)
                                this.WriteInteger(item.Id.Value, item.Data);
                            this.buffer.Add((byte)ValueTag.List);
                            for (int j = 0; j < item.Items.Count; j++)
                            {
                                this.WriteName(item.Items[j].Name);
                                this.WriteValue(item.Items[j].Value);
                            }
                            // Each item's properties end with a zero byte, and the whole
                            // collection ends with another.
                            this.buffer.Add(0);
                        }
                    }
                    this.buffer.Add(0);
                    break;
            }
        }

        /// <summary>
        /// The read bytes are kept while they still hold the number; otherwise the smallest integer
        /// kind that holds it is written.
        /// </summary>
        private void WriteInteger(int number, byte[] original)
        {
            // The saved bytes are decoded again and reused only when they still give the same
            // number, so an edited value is never masked by stale bytes.
            if (original != null && new Reader(original).ReadNumber() == number)
            {
                this.WriteBytes(original);
                return;
            }
            // Otherwise the smallest kind that holds the number is chosen: 100 is written as Int8,
            // 200 as Int16 and 70000 as Int32. IsEnabled false makes WriteValue encode rather than
            // copy.
            if (number >= sbyte.MinValue && number <= sbyte.MaxValue)
                this.WriteValue(new ValueDescriptor { Kind = ValueTag.Int8, Offset = number, IsEnabled = false });
            else if (number >= short.MinValue && number <= short.MaxValue)
                this.WriteValue(new ValueDescriptor { Kind = ValueTag.Int16, Offset = number, IsEnabled = false });
            else
                this.WriteValue(new ValueDescriptor { Kind = ValueTag.Int32, Offset = number, IsEnabled = false });
        }

        /// <summary>
        /// Names longer than 255 UTF-8 bytes cannot fit behind a one-byte length and fail with
        /// FormatException; null is written as an empty name.
        /// </summary>
        private void WriteName(string name)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(name ?? string.Empty);
            if (bytes.Length > 255)
                throw new FormatException(StringTable.Get(2071051741));
            this.buffer.Add((byte)bytes.Length);
            this.WriteBytes(bytes);
        }

        /// <summary>
        /// The 32-bit count is bytes.Length divided by unit, so for UTF-16 text it counts UTF-16
        /// units as the Reader expects.
        /// </summary>
        private void WriteCounted(byte[] bytes, int unit)
        {
            this.WriteBytes(BitConverter.GetBytes(bytes.Length / unit));
            this.WriteBytes(bytes);
        }

        public byte[] ToArray()
        {
            return this.buffer.ToArray();
        }
    }
}
