/*
 * Builds static tables of names, name pairs, options and item groups from string-table ids when
 * the class is first used, and offers searches over them. Groups form a tree by name: each group
 * lists the names of its child groups and its own schema items, and one group takes its child
 * names from the option names. FindGroup resolves a name with a preferred kind and a fallback.
 * CreateDescriptorSequence yields every group with a name, FindOption finds an option by name, and
 * FindGroups enumerates children lazily. The nested record classes set their fields only in their
 * constructors, and their getters return the stored references.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static partial class ItemLookup
{
    /// <summary>
    /// Eleven names. Every kind that Options and Groups pass is looked up with an id that also
    /// appears in this list.
    /// </summary>
    public static readonly string[] Names = new string[]
    {
        StringTable.LookupString(2071062664), StringTable.LookupString(2071066266), StringTable.LookupString(2071062743),
        StringTable.LookupString(2071063514), StringTable.LookupString(2071066273), StringTable.LookupString(2071066313),
        StringTable.LookupString(2071066125), StringTable.LookupString(2071063531), StringTable.LookupString(2071066177),
        StringTable.LookupString(2071066501), StringTable.LookupString(2071066585)
    };

    /// <summary>
    /// Five fixed key/value pairs, each built from two looked-up strings.
    /// </summary>
    public static readonly NamePair[] Pairs = new NamePair[]
    {
        new NamePair(StringTable.LookupString(2071066397), StringTable.LookupString(2071066377)),
        new NamePair(StringTable.LookupString(2071066462), StringTable.LookupString(2071066446)),
        new NamePair(StringTable.LookupString(2071064723), StringTable.LookupString(2071064707)),
        new NamePair(StringTable.LookupString(2071064784), StringTable.LookupString(2071064770)),
        new NamePair(StringTable.LookupString(2071064599), StringTable.LookupString(2071062796)),
    };

    /// <summary>
    /// Twelve options. Each has a name, a kind, a string array stored as its aliases, and a
    /// description. Options must stay declared above Groups: static field initializers run in
    /// textual order, and one group builds its child list from Options, so it would read a null
    /// array.
    /// </summary>
    public static readonly OptionInfo[] Options = new OptionInfo[]
    {
        new OptionInfo(StringTable.LookupString(2071062905), StringTable.LookupString(2071066501), new string[] { StringTable.LookupString(2071064591), StringTable.LookupString(2071064627) }, StringTable.LookupString(2071064608)),
        new OptionInfo(StringTable.LookupString(2071062802), StringTable.LookupString(2071066313), new string[] { StringTable.LookupString(2071061074), StringTable.LookupString(2071063421) }, StringTable.LookupString(2071064682)),
        new OptionInfo(StringTable.LookupString(2071065989), StringTable.LookupString(2071066313), new string[] { StringTable.LookupString(2071061074), StringTable.LookupString(2071063421) }, StringTable.LookupString(2071065084)),
        new OptionInfo(StringTable.LookupString(2071066034), StringTable.LookupString(2071066125), new string[] { StringTable.LookupString(2071061074), StringTable.LookupString(2071063421) }, StringTable.LookupString(2071064846)),
        new OptionInfo(StringTable.LookupString(2071062984), StringTable.LookupString(2071066313), new string[] { StringTable.LookupString(2071061074), StringTable.LookupString(2071063421), StringTable.LookupString(2071064949) }, StringTable.LookupString(2071064955)),
        new OptionInfo(StringTable.LookupString(2071063005), StringTable.LookupString(2071063531), new string[] { StringTable.LookupString(2071065250), StringTable.LookupString(2071065296), StringTable.LookupString(2071065285), StringTable.LookupString(2071065334) }, StringTable.LookupString(2071065313)),
        new OptionInfo(StringTable.LookupString(2071066071), StringTable.LookupString(2071066177), new string[] { StringTable.LookupString(2071061074), StringTable.LookupString(2071063421) }, StringTable.LookupString(2071065180)),
        new OptionInfo(StringTable.LookupString(2071066048), StringTable.LookupString(2071066501), new string[] { StringTable.LookupString(2071065494) }, StringTable.LookupString(2071065472)),
        new OptionInfo(StringTable.LookupString(2071066103), StringTable.LookupString(2071066125), new string[] { StringTable.LookupString(2071061074), StringTable.LookupString(2071063421) }, StringTable.LookupString(2071065555)),
        new OptionInfo(StringTable.LookupString(2071065874), StringTable.LookupString(2071066125), new string[] { StringTable.LookupString(2071061074), StringTable.LookupString(2071063421) }, StringTable.LookupString(2071065568)),
        new OptionInfo(StringTable.LookupString(2071062861), StringTable.LookupString(2071063531), new string[] { StringTable.LookupString(2071061074), StringTable.LookupString(2071063421) }, StringTable.LookupString(2071065395)),
        new OptionInfo(StringTable.LookupString(2071065914), StringTable.LookupString(2071066125), new string[] { StringTable.LookupString(2071061074), StringTable.LookupString(2071063421) }, StringTable.LookupString(2071065455)),
    };

    /// <summary>
    /// Links between groups go by name, not by reference, so renaming a group breaks every child
    /// list that names it. One group name occurs twice with different kinds, and lookups tell the
    /// two apart by kind.
    /// </summary>
    private static readonly ItemGroup[] Groups = new ItemGroup[]
    {
        new ItemGroup(StringTable.LookupString(2071062681), StringTable.LookupString(2071062664),
            new string[]
            {
                StringTable.LookupString(2071063225), StringTable.LookupString(2071067834), StringTable.LookupString(2071063343),
                StringTable.LookupString(2071062616), StringTable.LookupString(2071062595), StringTable.LookupString(2071063273),
                StringTable.LookupString(2071062865), StringTable.LookupString(2071062965), StringTable.LookupString(2071063511)
            },
            new SchemaItem[]
            {
                CreateItem(StringTable.LookupString(2071062782), new string[] { StringTable.LookupString(2071062548) })
            }),
        new ItemGroup(StringTable.LookupString(2071063225), StringTable.LookupString(2071062664), new string[0],
            new SchemaItem[]
            {
                CreateItem(StringTable.LookupString(2071062583), new string[] { StringTable.LookupString(2071062586) }),
                CreateItem(StringTable.LookupString(2071062540), Array.Empty<string>()),
                CreateItem(StringTable.LookupString(2071062558), Array.Empty<string>()),
                CreateItem(StringTable.LookupString(2071063160), new string[]
                {
                    StringTable.LookupString(2071037120), StringTable.LookupString(2071065840), StringTable.LookupString(2071065850),
                    StringTable.LookupString(2071065838), StringTable.LookupString(2071067862)
                }),
                CreateItem(StringTable.LookupString(2071063452), Array.Empty<string>()),
                CreateItem(StringTable.LookupString(2071063456), Array.Empty<string>())
            }),
        new ItemGroup(StringTable.LookupString(2071067834), StringTable.LookupString(2071062664), new string[0], new SchemaItem[0]),
        new ItemGroup(StringTable.LookupString(2071063343), StringTable.LookupString(2071062664), new string[0], new SchemaItem[0]),
        new ItemGroup(StringTable.LookupString(2071062616), StringTable.LookupString(2071062664),
            new string[] { StringTable.LookupString(2071062932), StringTable.LookupString(2071067865), StringTable.LookupString(2071062939) },
            new SchemaItem[]
            {
                CreateItem(StringTable.LookupString(2071062540), Array.Empty<string>()),
                CreateItem(StringTable.LookupString(2071067855), Array.Empty<string>()),
                CreateItem(StringTable.LookupString(2071067890), new string[] { StringTable.LookupString(2071067872) })
            }),
        new ItemGroup(StringTable.LookupString(2071062932), StringTable.LookupString(2071062664), new string[0],
            new SchemaItem[]
            {
                CreateItem(StringTable.LookupString(2071067883), Array.Empty<string>()),
                CreateItem(StringTable.LookupString(2071067679), new string[]
                {
                    StringTable.LookupString(2071067700), StringTable.LookupString(2071067684),
                    StringTable.LookupString(2071067695), StringTable.LookupString(2071067730)
                }),
                CreateItem(StringTable.LookupString(2071067712), Array.Empty<string>()),
                CreateItem(StringTable.LookupString(2071067765), Array.Empty<string>()),
                CreateItem(StringTable.LookupString(2071063343), Array.Empty<string>())
            }),
        new ItemGroup(StringTable.LookupString(2071067865), StringTable.LookupString(2071062664), new string[0],
            new SchemaItem[]
            {
                CreateItem(StringTable.LookupString(2071067765), Array.Empty<string>()),
                CreateItem(StringTable.LookupString(2071062558), Array.Empty<string>()),
                CreateItem(StringTable.LookupString(2071067769), Array.Empty<string>())
            }),
        new ItemGroup(StringTable.LookupString(2071062939), StringTable.LookupString(2071062664), new string[0],
            new SchemaItem[]
            {
                CreateItem(StringTable.LookupString(2071067759), new string[] { StringTable.LookupString(2071068063), StringTable.LookupString(2071068033) })
            }),
        new ItemGroup(StringTable.LookupString(2071062595), StringTable.LookupString(2071062664), new string[] { StringTable.LookupString(2071062652) }, new SchemaItem[0]),
        new ItemGroup(StringTable.LookupString(2071062652), StringTable.LookupString(2071062664), new string[] { StringTable.LookupString(2071063225) }, new SchemaItem[0]),
        new ItemGroup(StringTable.LookupString(2071063273), StringTable.LookupString(2071062743), new string[] { StringTable.LookupString(2071063065) }, new SchemaItem[0]),
        new ItemGroup(StringTable.LookupString(2071063065), StringTable.LookupString(2071062743), new string[] { StringTable.LookupString(2071063048) }, new SchemaItem[0]),
        new ItemGroup(StringTable.LookupString(2071063048), StringTable.LookupString(2071062743), new string[] { StringTable.LookupString(2071063248) }, new SchemaItem[0]),
        new ItemGroup(StringTable.LookupString(2071063248), StringTable.LookupString(2071062743), new string[0],
            new SchemaItem[]
            {
                CreateItem(StringTable.LookupString(2071063286), new string[] { StringTable.LookupString(2071065640), StringTable.LookupString(2071065688), StringTable.LookupString(2071063039) }),
                CreateItem(StringTable.LookupString(2071063290), new string[] { StringTable.LookupString(2071063421), StringTable.LookupString(2071061074) })
            }),
        new ItemGroup(StringTable.LookupString(2071062865), StringTable.LookupString(2071063514), new string[] { StringTable.LookupString(2071062965) }, new SchemaItem[0]),
        new ItemGroup(StringTable.LookupString(2071062965), StringTable.LookupString(2071063514), new string[] { StringTable.LookupString(2071062574), StringTable.LookupString(2071063190) }, new SchemaItem[0]),
        new ItemGroup(StringTable.LookupString(2071062574), StringTable.LookupString(2071063514), new string[0],
            new SchemaItem[] { CreateItem(StringTable.LookupString(2071063181), Array.Empty<string>()) }),
        new ItemGroup(StringTable.LookupString(2071063190), StringTable.LookupString(2071063514), new string[0],
            new SchemaItem[] { CreateItem(StringTable.LookupString(2071063181), Array.Empty<string>()) }),
        new ItemGroup(StringTable.LookupString(2071062965), StringTable.LookupString(2071062743), new string[] { StringTable.LookupString(2071062951) }, new SchemaItem[0]),
        new ItemGroup(StringTable.LookupString(2071062951), StringTable.LookupString(2071062743), Options.Select(item => item.GetName()).ToArray(), new SchemaItem[0]),
        new ItemGroup(StringTable.LookupString(2071063511), StringTable.LookupString(2071066273), new string[0],
            new SchemaItem[]
            {
                CreateItem(StringTable.LookupString(2071068042), Array.Empty<string>()),
                CreateItem(StringTable.LookupString(2071068090), Array.Empty<string>()),
                CreateItem(StringTable.LookupString(2071068116), Array.Empty<string>())
            }),
    };

    /// <summary>
    /// An empty value list becomes null, so items without values report null, not an empty array,
    /// from GetValues.
    /// </summary>
    private static SchemaItem CreateItem(string name, string[] values)
    {
        return new SchemaItem(name, values.Length == 0 ? null : values);
    }

    /// <summary>
    /// Prefers a group that matches both name and kind. Failing that, returns the first group with
    /// the name under any kind, or null. Example: for the duplicated name and a kind that neither
    /// copy has, the copy listed first is returned. Both comparisons are ordinal and
    /// case-sensitive.
    /// </summary>
    public static ItemGroup FindGroup(string name, string kind)
    {
        return Groups.FirstOrDefault(item => item.GetName() == name && item.GetKind() == kind) ??
            Groups.FirstOrDefault(item => item.GetName() == name);
    }

    /// <summary>
    /// Yields lazily, in table order, every group whose name matches. A null kind matches any kind.
    /// Unlike FindGroup there is no fallback, so a kind that does not match yields nothing.
    /// </summary>
    public static IEnumerable<ItemGroup> CreateDescriptorSequence(string name, string kind)
    {
        foreach (ItemGroup item in Groups)
        {
            if (item.GetName() == name && (kind == null || item.GetKind() == kind))
            {
                yield return item;
            }
        }
    }

    /// <summary>
    /// Lazy iterator over the groups named as children of the group found by FindGroup; child
    /// names with no group are skipped.
    /// </summary>
    public static IEnumerable<ItemGroup> FindGroups(string name, string kind)
    {
        return new ItemLookupEnumerator(name, kind);
    }

    /// <summary>
    /// Exact, case-sensitive match on name. Returns the first match, or null when no option
    /// matches.
    /// </summary>
    public static OptionInfo FindOption(string text)
    {
        return Options.FirstOrDefault(item => item.GetName() == text);
    }

    /// <summary>
    /// Pair of strings fixed at construction. The private setters are called only by the
    /// constructor.
    /// </summary>
    public sealed class NamePair
    {
        private string key;
        private string value;

        public NamePair(string key, string value)
        {
            SetKey(key);
            SetValue(value);
        }

        public string GetKey()
        {
            return key;
        }

        private void SetKey(string key)
        {
            this.key = key;
        }

        public string GetValue()
        {
            return value;
        }

        private void SetValue(string value)
        {
            this.value = value;
        }
    }

    /// <summary>
    /// Option record fixed at construction: name, kind, string array and description.
    /// </summary>
    public sealed class OptionInfo
    {
        private string name;
        private string kind;
        private string[] aliases;
        private string description;

        public OptionInfo(string name, string kind, string[] aliases, string description)
        {
            SetName(name);
            SetKind(kind);
            SetAliases(aliases);
            SetDescription(description);
        }

        public string GetName()
        {
            return name;
        }

        private void SetName(string name)
        {
            this.name = name;
        }

        public string GetKind()
        {
            return kind;
        }

        private void SetKind(string kind)
        {
            this.kind = kind;
        }

        /// <summary>
        /// Returns the stored array itself, so every caller sees the same instance.
        /// </summary>
        public string[] GetAliases()
        {
            return aliases;
        }

        private void SetAliases(string[] aliases)
        {
            this.aliases = aliases;
        }

        public string GetDescription()
        {
            return description;
        }

        private void SetDescription(string description)
        {
            this.description = description;
        }
    }

    public sealed partial class SchemaItem
    {
        private string name;
        private string[] values;

        public SchemaItem(string name, string[] values)
        {
            SetName(name);
            SetValues(values);
        }

        public string GetName()
        {
            return name;
        }

        private void SetName(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Null for items built by CreateItem from an empty list.
        /// </summary>
        public string[] GetValues()
        {
            return values;
        }

        private void SetValues(string[] values)
        {
            this.values = values;
        }
    }

    public sealed partial class ItemGroup
    {
        private string name;
        private string kind;
        private string[] children;
        private SchemaItem[] items;

        public ItemGroup(string name, string kind, string[] children, SchemaItem[] items)
        {
            SetName(name);
            SetKind(kind);
            SetChildren(children);
            SetItems(items);
        }

        public string GetName()
        {
            return name;
        }

        private void SetName(string name)
        {
            this.name = name;
        }

        public string GetKind()
        {
            return kind;
        }

        private void SetKind(string kind)
        {
            this.kind = kind;
        }

        /// <summary>
        /// Returns the child group names, the same array stored at construction.
        /// </summary>
        public string[] GetMemberKeys()
        {
            return children;
        }

        private void SetChildren(string[] children)
        {
            this.children = children;
        }

        /// <summary>
        /// Can be an empty array, and it is never null for groups in the Groups table.
        /// </summary>
        public SchemaItem[] GetItems()
        {
            return items;
        }

        private void SetItems(SchemaItem[] items)
        {
            this.items = items;
        }
    }

    private sealed partial class ItemLookupEnumerator
    {
        /// <summary>
        /// FindGroups passes the group name first and the kind second, so sourceArgument holds the
        /// name and nameArgument the kind.
        /// </summary>
        public ItemLookupEnumerator(string source, string name) : this(-2)
        {
            this.sourceArgument = source;
            this.nameArgument = name;
        }
    }

    /// <summary>
    /// Predicate holder for matching groups on name alone.
    /// </summary>
    private sealed class MatchContext
    {
        public string key;

        /// <summary>
        /// Ordinal comparison that ignores kind. key must be assigned before use.
        /// </summary>
        public bool Matches(ItemGroup item)
        {
            return item.GetName() == key;
        }
    }
}
