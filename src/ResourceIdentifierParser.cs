/*
 * Parses a comma-separated filter of up to three fields (resource type, name and language) and
 * tests resource identifiers against the result. Parse splits the text with SplitFields and pads
 * it to three fields. It then hands each field to ParseType, ParseName or ParseLanguage, which all
 * unquote first and turn an empty field into null. Matches treats each null criterion as a
 * wildcard and compares the rest through AreEqual or by exact language number. Empty builds the
 * all-wildcard instance used for blank input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public sealed class ResourceIdentifierParser
{
    private ResourceId typeInfo;
    private ResourceId nameInfo;
    /// <summary>
    /// Null means any language matches; otherwise Matches requires the exact number.
    /// </summary>
    private System.Nullable<ushort> languageInfo;

    public ResourceId GetResourceType() { return this.typeInfo; }
    private void SetTypeInfo(ResourceId value) { this.typeInfo = value; }
    public ResourceId GetName() { return this.nameInfo; }
    private void SetNameInfo(ResourceId value) { this.nameInfo = value; }
    public System.Nullable<ushort> GetLanguage() { return languageInfo; }
    private void SetLanguageInfo(System.Nullable<ushort> value) { languageInfo = value; }
    private ResourceIdentifierParser(ResourceId typeInfo, ResourceId nameInfo, System.Nullable<ushort> languageInfo)
    {
        this.SetTypeInfo(typeInfo);
        SetNameInfo(nameInfo);
        SetLanguageInfo(languageInfo);
    }
    /// <summary>
    /// Maps alternative type spellings to resource types, ignoring case; several keys share one
    /// type, and ParseType consults this after stripping the prefix and before trying an enum name.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, Win32Resources.ResourceTypes> typeAliases = new System.Collections.Generic.Dictionary<string, Win32Resources.ResourceTypes>(System.StringComparer.OrdinalIgnoreCase) {
        { StringTable.epw(2071047828), Win32Resources.ResourceTypes.RT_GROUP_CURSOR },
        { StringTable.epw(2071029273), Win32Resources.ResourceTypes.RT_GROUP_CURSOR },
        { StringTable.epw(2071047527), Win32Resources.ResourceTypes.RT_BITMAP },
        { StringTable.epw(2071044605), Win32Resources.ResourceTypes.RT_GROUP_ICON },
        { StringTable.epw(2071029259), Win32Resources.ResourceTypes.RT_GROUP_ICON },
        { StringTable.epw(2071043584), Win32Resources.ResourceTypes.RT_MENU },
        { StringTable.epw(2071046128), Win32Resources.ResourceTypes.RT_DIALOG },
        { StringTable.epw(2071029307), Win32Resources.ResourceTypes.RT_STRING },
        { StringTable.epw(2071044473), Win32Resources.ResourceTypes.RT_STRING },
        { StringTable.epw(2071047840), Win32Resources.ResourceTypes.RT_FONTDIR },
        { StringTable.epw(2071045975), Win32Resources.ResourceTypes.RT_FONT },
        { StringTable.epw(2071029288), Win32Resources.ResourceTypes.RT_ACCELERATOR },
        { StringTable.epw(2071044819), Win32Resources.ResourceTypes.RT_ACCELERATOR },
        { StringTable.epw(2071047833), Win32Resources.ResourceTypes.RT_RCDATA },
        { StringTable.epw(2071047909), Win32Resources.ResourceTypes.RT_MESSAGETABLE },
        { StringTable.epw(2071029338), Win32Resources.ResourceTypes.RT_GROUP_CURSOR },
        { StringTable.epw(2071029365), Win32Resources.ResourceTypes.RT_GROUP_ICON },
        { StringTable.epw(2071046000), Win32Resources.ResourceTypes.RT_VERSION },
        { StringTable.epw(2071044814), Win32Resources.ResourceTypes.RT_VERSION },
        { StringTable.epw(2071047924), Win32Resources.ResourceTypes.RT_DLGINCLUDE },
        { StringTable.epw(2071029350), Win32Resources.ResourceTypes.RT_PLUGPLAY },
        { StringTable.epw(2071003697), Win32Resources.ResourceTypes.RT_VXD },
        { StringTable.epw(2071047894), Win32Resources.ResourceTypes.RT_ANICURSOR },
        { StringTable.epw(2071047878), Win32Resources.ResourceTypes.RT_ANIICON },
        { StringTable.epw(2071047822), Win32Resources.ResourceTypes.RT_HTML },
        { StringTable.epw(2071047857), Win32Resources.ResourceTypes.RT_MANIFEST }
    };
    /// <summary>
    /// All three criteria are null, so Matches accepts every identifier.
    /// </summary>
    public static ResourceIdentifierParser Empty()
    {
        return new ResourceIdentifierParser(null, null, default(System.Nullable<ushort>));
    }
    /// <summary>
    /// Null, empty or whitespace input yields Empty. Example: 5, "a,b" splits into 5 and the quoted
    /// a,b and is padded with one empty field. It becomes type ordinal 5, string name a,b and any
    /// language.
    /// </summary>
    public static ResourceIdentifierParser Parse(string filter)
    {
        if (string.IsNullOrWhiteSpace(filter))
        {
            return ResourceIdentifierParser.Empty();
        }

        List<string> list = SplitFields(filter.Trim());
        // Missing trailing fields become empty strings, which the field parsers turn into
        // wildcards.
        while (list.Count < 3)
        {
            list.Add(string.Empty);
        }

        // Four or more fields, such as 1,2,3,4, throw; commas inside quotes do not count as
        // separators.
        if (list.Count > 3)
        {
            throw new System.FormatException(StringTable.epw(2071029653));
        }

        return new ResourceIdentifierParser(ParseType(list[0]), ParseName(list[1]), ParseLanguage(list[2]));
    }
    /// <summary>
    /// A null criterion skips its check. A set criterion fails against a null argument, because
    /// AreEqual returns false when either side is null.
    /// </summary>
    public bool Matches(ResourceId typeInfo, ResourceId nameInfo, ushort languageInfo)
    {
        if (this.GetResourceType() != null && !AreEqual(this.GetResourceType(), typeInfo))
        {
            return false;
        }

        if (this.GetName() != null && !AreEqual(this.GetName(), nameInfo))
        {
            return false;
        }

        if (this.GetLanguage().HasValue)
        {
            if (this.GetLanguage().Value != languageInfo)
            {
                return false;
            }
        }

        return true;
    }
    private static bool AreEqual(ResourceId left, ResourceId right)
    {
        if (left == null || right == null)
        {
            return false;
        }

        // An ordinal never equals a string name, even one spelled with digits; two ordinals
        // compare numerically.
        if (left.IsOrdinal() || right.IsOrdinal())
        {
            return left.IsOrdinal() && right.IsOrdinal() && left.GetOrdinal() == right.GetOrdinal();
        }

        // Two string names compare ignoring case, so abc matches ABC.
        return string.Equals(left.GetStringName(), right.GetStringName(), System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Tries in order: a number, an alias, an enum name, and finally the text itself as a string
    /// type.
    /// </summary>
    private static ResourceId ParseType(string item)
    {
        item = Unquote(item);
        if (item.Length == 0)
        {
            return null;
        }

        ushort num;
        // Values 0 to 65535 become ordinal types; 70000 or -1 fail here and fall through to the
        // lookups below.
        if (ushort.TryParse(item, NumberStyles.Integer, CultureInfo.InvariantCulture, out num))
        {
            return new ResourceId((uint)num);
        }

        // When the item starts with the prefix string, its first three characters are dropped
        // before lookup; the string fallback below still uses the unstripped item.
        string text = item.StartsWith(StringTable.epw(2071006388), System.StringComparison.OrdinalIgnoreCase) ? item.Substring(3) : item;
        Win32Resources.ResourceTypes aliasType;
        if (ResourceIdentifierParser.typeAliases.TryGetValue(text, out aliasType))
        {
            return new ResourceId(aliasType);
        }

        Win32Resources.ResourceTypes resourceTypes;
        // The prefix is added back, so both the bare and the prefixed spelling reach the enum
        // name, compared ignoring case.
        if (System.Enum.TryParse<Win32Resources.ResourceTypes>(StringTable.epw(2071006388) + text, true, out resourceTypes))
        {
            return new ResourceId(resourceTypes);
        }

        return new ResourceId(item);
    }

    /// <summary>
    /// Same numeric rule as ParseType but without aliases: 7 gives ordinal 7, while -1 or 70000
    /// stay string names.
    /// </summary>
    private static ResourceId ParseName(string item)
    {
        item = Unquote(item);
        if (item.Length == 0)
        {
            return null;
        }

        ushort num;
        if (ushort.TryParse(item, NumberStyles.Integer, CultureInfo.InvariantCulture, out num))
        {
            return new ResourceId((uint)num);
        }

        return new ResourceId(item);
    }
    private static System.Nullable<ushort> ParseLanguage(string item)
    {
        item = Unquote(item);
        if (item.Length == 0)
        {
            return default(System.Nullable<ushort>);
        }
        ushort num;
        // Unlike a name, a non-numeric or out-of-range language such as -1 or 70000 throws instead
        // of falling back.
        if (!ushort.TryParse(item, NumberStyles.Integer, CultureInfo.InvariantCulture, out num))
        {
            throw new System.FormatException(StringTable.epw(2071029690));
        }
        return new System.Nullable<ushort>(num);
    }
    /// <summary>
    /// Null becomes empty. Only one pair of quotes around the whole trimmed value is removed, so "
    /// a " keeps its inner spaces and a lone quote character stays as is.
    /// </summary>
    private static string Unquote(string value)
    {
        value = (value ?? string.Empty).Trim();
        if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
        {
            return value.Substring(1, value.Length - 2);
        }
        return value;
    }

    /// <summary>
    /// Splits on commas outside double quotes and trims each field; the quote characters are kept
    /// for Unquote to remove.
    /// </summary>
    private static System.Collections.Generic.List<string> SplitFields(string filter)
    {
        List<string> list = new List<string>();
        int num = 0;
        bool flag = false;

        for (int i = 0; i < filter.Length; i++)
        {
            if (filter[i] == '"')
            {
                // An unbalanced quote keeps the rest of the text in one field.
                flag = !flag;
            }
            else if (filter[i] == ',' && !flag)
            {
                list.Add(filter.Substring(num, i - num).Trim());
                num = i + 1;
            }
        }

        // The last field is always added, so a trailing comma, as in 5, yields an empty final
        // field.
        list.Add(filter.Substring(num).Trim());
        return list;
    }
}
