/*
 * Maps a set name to a table of named bit patterns, and renders a 32-bit value as the names of the
 * patterns it contains. ParseFlagSet picks one private group by string comparison and appends
 * BaseFlags. FormatFlags then walks any such array in order, names each match, and reports any
 * bits that no entry accounted for. The private groups use only bits below 65536 and BaseFlags
 * uses only bits at 65536 and above, so in a combined array no group entry shares a bit with a
 * base entry. Nothing here writes to the tables after their static initializers run.
 */
using System.Collections.Generic;
using System.Linq;

public static class FlagTables
{
    /// <summary>
    /// Compares name with ==, which is ordinal and case-sensitive, against strings fetched from
    /// StringTable. The tests run top to bottom, so the first equal string picks the group. A name
    /// that matches nothing still returns a usable array holding only the BaseFlags entries.
    /// </summary>
    public static FlagMask[] ParseFlagSet(string name)
    {
        FlagMask[] flags;
        // Each comparison string is looked up again on every call. This method keeps no cache of
        // the names.
        if (name == StringTable.GetString(2071044576))
        {
            flags = FlagTables.FlagGroup4;
        }
        else if (name == StringTable.GetString(2071044357))
        {
            flags = FlagTables.FlagGroup6;
        }
        else if (name == StringTable.GetString(2071044374) || name == StringTable.GetString(2071055077))
        {
            // Either of two names selects FlagGroup5.
            flags = FlagTables.FlagGroup5;
        }
        else if (name == StringTable.GetString(2071054856))
        {
            flags = FlagTables.FlagGroup7;
        }
        else if (name == StringTable.GetString(2071054884))
        {
            flags = FlagTables.FlagGroup8;
        }
        else if (name == StringTable.GetString(2071054920))
        {
            flags = FlagTables.FlagGroup9;
        }
        else if (name == StringTable.GetString(2071054928))
        {
            flags = FlagTables.FlagGroup11;
        }
        else if (name == StringTable.GetString(2071054944))
        {
            flags = FlagTables.FlagGroup12;
        }
        else if (name == StringTable.GetString(2071054976)
            || name == StringTable.GetString(2071055034)
            || name == StringTable.GetString(2071055046)
            || name == StringTable.GetString(2071055060)
            || name == StringTable.GetString(2071054987))
        {
            // Any of five names selects FlagGroup2, the most aliases of any group here.
            flags = FlagTables.FlagGroup2;
        }
        else if (name == StringTable.GetString(2071054995))
        {
            flags = FlagTables.FlagGroup1;
        }
        else if (name == StringTable.GetString(2071055088))
        {
            flags = FlagTables.FlagGroup3;
        }
        else if (name == StringTable.GetString(2071055262))
        {
            flags = FlagTables.FlagGroup10;
        }
        else
        {
            // An empty array rather than null, so the Concat below still has a source and the
            // result is BaseFlags alone.
            flags = new FlagMask[0];
        }
        // Group entries come first and BaseFlags after, which fixes the order of names in
        // FormatFlags output. ToArray builds a new array on each call, so writing into the result
        // leaves the static tables unchanged.
        return flags.Concat(FlagTables.BaseFlags).ToArray<FlagMask>();
    }

    /// <summary>
    /// Walks flags once in array order, collecting names, and keeps in matched the bits already
    /// explained. An entry with a nonzero mask is a multi-bit field. It matches when the bits under
    /// its mask equal its value exactly, and only if no earlier entry has claimed any of those
    /// bits, so the first matching entry for a field wins. An entry with a zero mask is decided by
    /// FlagMask.Matches instead and claims the bits of its value.
    /// </summary>
    public static string FormatFlags(uint value, FlagMask[] flags)
    {
        List<string> parts = new List<string>();
        // Starts at zero and grows as entries match. It serves both to block overlapping masked
        // entries and to compute the leftover at the end.
        uint matched = 0u;
        foreach (FlagMask flag in flags)
        {
            if (flag.GetMask() != 0u)
            {
                uint mask = flag.GetMask();
                // Example: an entry with value 3 and mask 15, given 0x53. Since 0x53 & 15 = 3, it
                // matches, its name is added, and matched gains 15. A later entry with mask 15 is
                // then skipped even if it would match. An entry with value 0 and mask 15 matches
                // whenever the low four bits are all clear.
                if ((value & mask) == flag.GetValue() && (matched & flag.GetMask()) == 0u)
                {
                    parts.Add(flag.GetName());
                    // The whole mask is claimed, not just its set bits. So a field whose value is
                    // zero still counts as explained, and its bits never appear in the leftover.
                    matched |= flag.GetMask();
                }
            }
            else if (flag.Matches(value))
            {
                parts.Add(flag.GetName());
                // Only the entry's value bits are claimed. For a two-bit value such as 12582912 in
                // ExtendedFlags, that means both bits, if Matches accepts it.
                matched |= flag.GetValue();
            }
        }
        // Whatever is set in value but claimed by no entry. Example with FlagGroup3: if bits 0 to
        // 4 hold 20, no mask-31 entry matches, so 16 and 4 land here, along with bit 32 if set,
        // since that group lists no entry for it.
        uint rest = value & ~matched;
        if (rest != 0u)
        {
            // The leftover becomes one extra part at the end: a StringTable prefix followed by the
            // number rendered with a StringTable format string.
            parts.Add(StringTable.GetString(2071041120) + rest.ToString(StringTable.GetString(2071038718)));
        }
        // An input of 0 still yields parts when some entry matches zero, such as a masked entry
        // whose value is 0.
        if (parts.Count != 0)
        {
            // Names keep the array order in which they matched and are joined with a StringTable
            // separator.
            return string.Join(StringTable.GetString(2071040489), parts);
        }
        // Reached only when nothing matched and nothing was left over, which can happen only when
        // value is 0.
        return StringTable.GetString(2071038694);
    }

    /// <summary>
    /// Twelve single-bit entries with zero mask, all at 65536 or above; neither bit 31 nor
    /// 536870912 is among them. ParseFlagSet appends them to every group, so these bits are named
    /// whatever set name is given. They are not in bit order, and FormatFlags emits their names in
    /// the order listed here.
    /// </summary>
    public static readonly FlagMask[] BaseFlags = new FlagMask[]
    {
        new FlagMask(StringTable.GetString(2071056488), 1073741824u, 0u),
        new FlagMask(StringTable.GetString(2071056799), 268435456u, 0u),
        new FlagMask(StringTable.GetString(2071056776), 134217728u, 0u),
        new FlagMask(StringTable.GetString(2071056826), 8388608u, 0u),
        new FlagMask(StringTable.GetString(2071056810), 2097152u, 0u),
        new FlagMask(StringTable.GetString(2071056859), 1048576u, 0u),
        new FlagMask(StringTable.GetString(2071056884), 131072u, 0u),
        new FlagMask(StringTable.GetString(2071056891), 65536u, 0u),
        new FlagMask(StringTable.GetString(2071056660), 67108864u, 0u),
        new FlagMask(StringTable.GetString(2071056642), 33554432u, 0u),
        new FlagMask(StringTable.GetString(2071056696), 4194304u, 0u),
        new FlagMask(StringTable.GetString(2071056682), 262144u, 0u)
    };

    /// <summary>
    /// Holds every bit of BaseFlags, plus bit 31, 524288, and the low bits 1 through 8192, all with
    /// zero mask. Most shared bits reuse the BaseFlags StringTable entries, but 131072 and 65536
    /// use different ones. The entry for 12582912 is 8388608 plus 4194304, the bits of two entries
    /// listed after it. How that overlap is reported rests on Matches, because zero-mask entries
    /// are not checked against claimed bits.
    /// </summary>
    public static readonly FlagMask[] ExtendedFlags = new FlagMask[]
    {
        new FlagMask(StringTable.GetString(2071056710), 2147483648u, 0u),
        new FlagMask(StringTable.GetString(2071056488), 1073741824u, 0u),
        new FlagMask(StringTable.GetString(2071056799), 268435456u, 0u),
        new FlagMask(StringTable.GetString(2071056776), 134217728u, 0u),
        new FlagMask(StringTable.GetString(2071056757), 12582912u, 0u),
        new FlagMask(StringTable.GetString(2071056826), 8388608u, 0u),
        new FlagMask(StringTable.GetString(2071056696), 4194304u, 0u),
        new FlagMask(StringTable.GetString(2071056742), 524288u, 0u),
        new FlagMask(StringTable.GetString(2071056682), 262144u, 0u),
        new FlagMask(StringTable.GetString(2071057047), 131072u, 0u),
        new FlagMask(StringTable.GetString(2071057036), 65536u, 0u),
        new FlagMask(StringTable.GetString(2071056810), 2097152u, 0u),
        new FlagMask(StringTable.GetString(2071056859), 1048576u, 0u),
        new FlagMask(StringTable.GetString(2071056660), 67108864u, 0u),
        new FlagMask(StringTable.GetString(2071056642), 33554432u, 0u),
        new FlagMask(StringTable.GetString(2071057081), 1u, 0u),
        new FlagMask(StringTable.GetString(2071057067), 2u, 0u),
        new FlagMask(StringTable.GetString(2071057093), 4u, 0u),
        new FlagMask(StringTable.GetString(2071057141), 8u, 0u),
        new FlagMask(StringTable.GetString(2071057127), 16u, 0u),
        new FlagMask(StringTable.GetString(2071056925), 32u, 0u),
        new FlagMask(StringTable.GetString(2071056904), 64u, 0u),
        new FlagMask(StringTable.GetString(2071056953), 128u, 0u),
        new FlagMask(StringTable.GetString(2071056981), 256u, 0u),
        new FlagMask(StringTable.GetString(2071056960), 512u, 0u),
        new FlagMask(StringTable.GetString(2071057023), 1024u, 0u),
        new FlagMask(StringTable.GetString(2071057000), 2048u, 0u),
        new FlagMask(StringTable.GetString(2071057304), 4096u, 0u),
        new FlagMask(StringTable.GetString(2071057333), 8192u, 0u)
    };

    /// <summary>
    /// Twenty single-bit entries with zero mask, spread over bits up to 134217728. Values such as
    /// 2, 64 and 2048 have no entry, so if they are set, FormatFlags reports them in the leftover.
    /// </summary>
    public static readonly FlagMask[] HighFlags = new FlagMask[]
    {
        new FlagMask(StringTable.GetString(2071057314), 1u, 0u),
        new FlagMask(StringTable.GetString(2071057348), 4u, 0u),
        new FlagMask(StringTable.GetString(2071057407), 8u, 0u),
        new FlagMask(StringTable.GetString(2071057387), 16u, 0u),
        new FlagMask(StringTable.GetString(2071057155), 32u, 0u),
        new FlagMask(StringTable.GetString(2071057211), 128u, 0u),
        new FlagMask(StringTable.GetString(2071057234), 256u, 0u),
        new FlagMask(StringTable.GetString(2071057225), 512u, 0u),
        new FlagMask(StringTable.GetString(2071057248), 1024u, 0u),
        new FlagMask(StringTable.GetString(2071059608), 4096u, 0u),
        new FlagMask(StringTable.GetString(2071059594), 8192u, 0u),
        new FlagMask(StringTable.GetString(2071059617), 16384u, 0u),
        new FlagMask(StringTable.GetString(2071059675), 65536u, 0u),
        new FlagMask(StringTable.GetString(2071059709), 131072u, 0u),
        new FlagMask(StringTable.GetString(2071059476), 262144u, 0u),
        new FlagMask(StringTable.GetString(2071059458), 524288u, 0u),
        new FlagMask(StringTable.GetString(2071059518), 1048576u, 0u),
        new FlagMask(StringTable.GetString(2071059538), 4194304u, 0u),
        new FlagMask(StringTable.GetString(2071059528), 33554432u, 0u),
        new FlagMask(StringTable.GetString(2071059559), 134217728u, 0u)
    };

    /// <summary>
    /// The first sixteen entries use mask 15 with values 0 through 15, so the low four bits always
    /// produce exactly one name, even when they are all zero. The rest are single bits from 32 to
    /// 32768. Bit 16 has no entry and goes to the leftover.
    /// </summary>
    private static readonly FlagMask[] FlagGroup1 = new FlagMask[]
    {
        new FlagMask(StringTable.GetString(2071059870), 0u, 15u),
        new FlagMask(StringTable.GetString(2071059850), 1u, 15u),
        new FlagMask(StringTable.GetString(2071059873), 2u, 15u),
        new FlagMask(StringTable.GetString(2071059923), 3u, 15u),
        new FlagMask(StringTable.GetString(2071059913), 4u, 15u),
        new FlagMask(StringTable.GetString(2071059942), 5u, 15u),
        new FlagMask(StringTable.GetString(2071059734), 6u, 15u),
        new FlagMask(StringTable.GetString(2071059714), 7u, 15u),
        new FlagMask(StringTable.GetString(2071059772), 8u, 15u),
        new FlagMask(StringTable.GetString(2071059752), 9u, 15u),
        new FlagMask(StringTable.GetString(2071059777), 10u, 15u),
        new FlagMask(StringTable.GetString(2071059826), 11u, 15u),
        new FlagMask(StringTable.GetString(2071059821), 12u, 15u),
        new FlagMask(StringTable.GetString(2071060122), 13u, 15u),
        new FlagMask(StringTable.GetString(2071060146), 14u, 15u),
        new FlagMask(StringTable.GetString(2071060143), 15u, 15u),
        new FlagMask(StringTable.GetString(2071060167), 32u, 0u),
        new FlagMask(StringTable.GetString(2071060209), 64u, 0u),
        new FlagMask(StringTable.GetString(2071060199), 128u, 0u),
        new FlagMask(StringTable.GetString(2071059991), 256u, 0u),
        new FlagMask(StringTable.GetString(2071059973), 512u, 0u),
        new FlagMask(StringTable.GetString(2071060020), 1024u, 0u),
        new FlagMask(StringTable.GetString(2071060025), 2048u, 0u),
        new FlagMask(StringTable.GetString(2071060009), 4096u, 0u),
        new FlagMask(StringTable.GetString(2071060059), 8192u, 0u),
        new FlagMask(StringTable.GetString(2071060086), 16384u, 0u),
        new FlagMask(StringTable.GetString(2071060070), 32768u, 0u)
    };

    /// <summary>
    /// Values 0, 1 and 2 under mask 3 name the two lowest bits. A field value of 3 has no entry, so
    /// both bits are then reported as a leftover of 3. Single bits from 4 to 8192 follow, with 512
    /// absent.
    /// </summary>
    private static readonly FlagMask[] FlagGroup2 = new FlagMask[]
    {
        new FlagMask(StringTable.GetString(2071060372), 0u, 3u),
        new FlagMask(StringTable.GetString(2071060378), 1u, 3u),
        new FlagMask(StringTable.GetString(2071060362), 2u, 3u),
        new FlagMask(StringTable.GetString(2071060409), 4u, 0u),
        new FlagMask(StringTable.GetString(2071060436), 8u, 0u),
        new FlagMask(StringTable.GetString(2071060423), 16u, 0u),
        new FlagMask(StringTable.GetString(2071060466), 32u, 0u),
        new FlagMask(StringTable.GetString(2071060460), 64u, 0u),
        new FlagMask(StringTable.GetString(2071060249), 128u, 0u),
        new FlagMask(StringTable.GetString(2071060278), 256u, 0u),
        new FlagMask(StringTable.GetString(2071060257), 1024u, 0u),
        new FlagMask(StringTable.GetString(2071060317), 2048u, 0u),
        new FlagMask(StringTable.GetString(2071060303), 4096u, 0u),
        new FlagMask(StringTable.GetString(2071060347), 8192u, 0u)
    };

    /// <summary>
    /// A five-bit field under mask 31 names values 0 through 18. Values 19 to 31 match nothing, so
    /// all their set bits fall into the leftover, and bit 32 has no entry at all. Bits 14 and 15
    /// form a second field under mask 49152 with values 16384, 32768 and 49152. When both bits are
    /// clear, that field gives no name and nothing is left over.
    /// </summary>
    private static readonly FlagMask[] FlagGroup3 = new FlagMask[]
    {
        new FlagMask(StringTable.GetString(2071060331), 0u, 31u),
        new FlagMask(StringTable.GetString(2071058585), 1u, 31u),
        new FlagMask(StringTable.GetString(2071058569), 2u, 31u),
        new FlagMask(StringTable.GetString(2071058616), 3u, 31u),
        new FlagMask(StringTable.GetString(2071058606), 4u, 31u),
        new FlagMask(StringTable.GetString(2071058649), 5u, 31u),
        new FlagMask(StringTable.GetString(2071058635), 6u, 31u),
        new FlagMask(StringTable.GetString(2071058662), 7u, 31u),
        new FlagMask(StringTable.GetString(2071058450), 8u, 31u),
        new FlagMask(StringTable.GetString(2071058445), 9u, 31u),
        new FlagMask(StringTable.GetString(2071058489), 10u, 31u),
        new FlagMask(StringTable.GetString(2071058475), 11u, 31u),
        new FlagMask(StringTable.GetString(2071058523), 12u, 31u),
        new FlagMask(StringTable.GetString(2071058547), 13u, 31u),
        new FlagMask(StringTable.GetString(2071058542), 14u, 31u),
        new FlagMask(StringTable.GetString(2071058846), 15u, 31u),
        new FlagMask(StringTable.GetString(2071058827), 16u, 31u),
        new FlagMask(StringTable.GetString(2071058855), 17u, 31u),
        new FlagMask(StringTable.GetString(2071058899), 18u, 31u),
        new FlagMask(StringTable.GetString(2071058888), 64u, 0u),
        new FlagMask(StringTable.GetString(2071058913), 128u, 0u),
        new FlagMask(StringTable.GetString(2071058707), 256u, 0u),
        new FlagMask(StringTable.GetString(2071058691), 512u, 0u),
        new FlagMask(StringTable.GetString(2071058744), 1024u, 0u),
        new FlagMask(StringTable.GetString(2071058731), 2048u, 0u),
        new FlagMask(StringTable.GetString(2071058754), 4096u, 0u),
        new FlagMask(StringTable.GetString(2071058802), 8192u, 0u),
        new FlagMask(StringTable.GetString(2071058799), 16384u, 49152u),
        new FlagMask(StringTable.GetString(2071059076), 32768u, 49152u),
        new FlagMask(StringTable.GetString(2071059122), 49152u, 49152u)
    };

    /// <summary>
    /// Fifteen plain single bits, 1 through 16384, with no multi-bit field.
    /// </summary>
    private static readonly FlagMask[] FlagGroup4 = new FlagMask[]
    {
        new FlagMask(StringTable.GetString(2071048146), 1u, 0u),
        new FlagMask(StringTable.GetString(2071048131), 2u, 0u),
        new FlagMask(StringTable.GetString(2071048178), 4u, 0u),
        new FlagMask(StringTable.GetString(2071048173), 8u, 0u),
        new FlagMask(StringTable.GetString(2071047963), 16u, 0u),
        new FlagMask(StringTable.GetString(2071047996), 32u, 0u),
        new FlagMask(StringTable.GetString(2071048016), 64u, 0u),
        new FlagMask(StringTable.GetString(2071048013), 128u, 0u),
        new FlagMask(StringTable.GetString(2071048059), 256u, 0u),
        new FlagMask(StringTable.GetString(2071046302), 512u, 0u),
        new FlagMask(StringTable.GetString(2071046324), 1024u, 0u),
        new FlagMask(StringTable.GetString(2071046312), 2048u, 0u),
        new FlagMask(StringTable.GetString(2071046342), 4096u, 0u),
        new FlagMask(StringTable.GetString(2071046392), 8192u, 0u),
        new FlagMask(StringTable.GetString(2071046377), 16384u, 0u)
    };

    /// <summary>
    /// A mask-3 field with values 1, 2 and 3 only, so a zero field adds no name. Bits 4, 8 and 4096
    /// have no entry and appear as leftover when set.
    /// </summary>
    private static readonly FlagMask[] FlagGroup5 = new FlagMask[]
    {
        new FlagMask(StringTable.GetString(2071046183), 1u, 3u),
        new FlagMask(StringTable.GetString(2071046224), 2u, 3u),
        new FlagMask(StringTable.GetString(2071046211), 3u, 3u),
        new FlagMask(StringTable.GetString(2071046266), 16u, 0u),
        new FlagMask(StringTable.GetString(2071046547), 32u, 0u),
        new FlagMask(StringTable.GetString(2071046583), 64u, 0u),
        new FlagMask(StringTable.GetString(2071046573), 128u, 0u),
        new FlagMask(StringTable.GetString(2071046618), 256u, 0u),
        new FlagMask(StringTable.GetString(2071046601), 512u, 0u),
        new FlagMask(StringTable.GetString(2071046630), 1024u, 0u),
        new FlagMask(StringTable.GetString(2071046425), 2048u, 0u),
        new FlagMask(StringTable.GetString(2071046451), 8192u, 0u),
        new FlagMask(StringTable.GetString(2071046447), 16384u, 0u)
    };

    /// <summary>
    /// Bit 0 is a one-bit field with a name for each state. Output from this group therefore always
    /// begins with one of those two names, followed by any of the single bits 2 to 16.
    /// </summary>
    private static readonly FlagMask[] FlagGroup6 = new FlagMask[]
    {
        new FlagMask(StringTable.GetString(2071046491), 0u, 1u),
        new FlagMask(StringTable.GetString(2071046474), 1u, 1u),
        new FlagMask(StringTable.GetString(2071046521), 2u, 0u),
        new FlagMask(StringTable.GetString(2071046784), 4u, 0u),
        new FlagMask(StringTable.GetString(2071046891), 8u, 0u),
        new FlagMask(StringTable.GetString(2071046661), 16u, 0u)
    };

    /// <summary>
    /// A mask-3 field covering all four values, so the low two bits always yield a name. The single
    /// bits 4096 and 8192 are listed before 2048 and 1024, and their names appear in that order.
    /// </summary>
    private static readonly FlagMask[] FlagGroup7 = new FlagMask[]
    {
        new FlagMask(StringTable.GetString(2071059112), 0u, 3u),
        new FlagMask(StringTable.GetString(2071059167), 1u, 3u),
        new FlagMask(StringTable.GetString(2071059144), 2u, 3u),
        new FlagMask(StringTable.GetString(2071059172), 3u, 3u),
        new FlagMask(StringTable.GetString(2071059179), 4u, 0u),
        new FlagMask(StringTable.GetString(2071058951), 8u, 0u),
        new FlagMask(StringTable.GetString(2071059007), 16u, 0u),
        new FlagMask(StringTable.GetString(2071059031), 32u, 0u),
        new FlagMask(StringTable.GetString(2071059016), 64u, 0u),
        new FlagMask(StringTable.GetString(2071059042), 128u, 0u),
        new FlagMask(StringTable.GetString(2071059352), 256u, 0u),
        new FlagMask(StringTable.GetString(2071059382), 512u, 0u),
        new FlagMask(StringTable.GetString(2071059363), 4096u, 0u),
        new FlagMask(StringTable.GetString(2071059423), 8192u, 0u),
        new FlagMask(StringTable.GetString(2071059402), 2048u, 0u),
        new FlagMask(StringTable.GetString(2071059430), 1024u, 0u),
        new FlagMask(StringTable.GetString(2071059231), 16384u, 0u),
        new FlagMask(StringTable.GetString(2071059248), 32768u, 0u)
    };

    /// <summary>
    /// Sixteen single bits, 1 through 32768.
    /// </summary>
    private static readonly FlagMask[] FlagGroup8 = new FlagMask[]
    {
        new FlagMask(StringTable.GetString(2071059247), 1u, 0u),
        new FlagMask(StringTable.GetString(2071059268), 2u, 0u),
        new FlagMask(StringTable.GetString(2071059319), 4u, 0u),
        new FlagMask(StringTable.GetString(2071059309), 8u, 0u),
        new FlagMask(StringTable.GetString(2071061658), 16u, 0u),
        new FlagMask(StringTable.GetString(2071061692), 32u, 0u),
        new FlagMask(StringTable.GetString(2071061716), 64u, 0u),
        new FlagMask(StringTable.GetString(2071061697), 128u, 0u),
        new FlagMask(StringTable.GetString(2071061758), 256u, 0u),
        new FlagMask(StringTable.GetString(2071061739), 512u, 0u),
        new FlagMask(StringTable.GetString(2071061505), 1024u, 0u),
        new FlagMask(StringTable.GetString(2071061560), 2048u, 0u),
        new FlagMask(StringTable.GetString(2071061546), 4096u, 0u),
        new FlagMask(StringTable.GetString(2071061570), 8192u, 0u),
        new FlagMask(StringTable.GetString(2071061629), 16384u, 0u),
        new FlagMask(StringTable.GetString(2071061909), 32768u, 0u)
    };

    /// <summary>
    /// Nine single bits, 1 through 256.
    /// </summary>
    private static readonly FlagMask[] FlagGroup9 = new FlagMask[]
    {
        new FlagMask(StringTable.GetString(2071061889), 1u, 0u),
        new FlagMask(StringTable.GetString(2071061949), 2u, 0u),
        new FlagMask(StringTable.GetString(2071061932), 4u, 0u),
        new FlagMask(StringTable.GetString(2071061970), 8u, 0u),
        new FlagMask(StringTable.GetString(2071061953), 16u, 0u),
        new FlagMask(StringTable.GetString(2071062003), 32u, 0u),
        new FlagMask(StringTable.GetString(2071061780), 64u, 0u),
        new FlagMask(StringTable.GetString(2071061762), 128u, 0u),
        new FlagMask(StringTable.GetString(2071061820), 256u, 0u)
    };

    /// <summary>
    /// The same bits as FlagGroup9, 1 through 256, named by different StringTable entries.
    /// </summary>
    private static readonly FlagMask[] FlagGroup10 = new FlagMask[]
    {
        new FlagMask(StringTable.GetString(2071061807), 1u, 0u),
        new FlagMask(StringTable.GetString(2071061854), 2u, 0u),
        new FlagMask(StringTable.GetString(2071061876), 4u, 0u),
        new FlagMask(StringTable.GetString(2071061857), 8u, 0u),
        new FlagMask(StringTable.GetString(2071062173), 16u, 0u),
        new FlagMask(StringTable.GetString(2071062153), 32u, 0u),
        new FlagMask(StringTable.GetString(2071062181), 64u, 0u),
        new FlagMask(StringTable.GetString(2071062228), 128u, 0u),
        new FlagMask(StringTable.GetString(2071062210), 256u, 0u)
    };

    /// <summary>
    /// Bits 1, 4, 8 and 16. Bit 2 has no entry and is reported as leftover when set.
    /// </summary>
    private static readonly FlagMask[] FlagGroup11 = new FlagMask[]
    {
        new FlagMask(StringTable.GetString(2071062269), 1u, 0u),
        new FlagMask(StringTable.GetString(2071062254), 4u, 0u),
        new FlagMask(StringTable.GetString(2071062041), 8u, 0u),
        new FlagMask(StringTable.GetString(2071062027), 16u, 0u)
    };

    /// <summary>
    /// Sixteen single bits, 1 through 32768, in the same layout as FlagGroup8 but with other names.
    /// </summary>
    private static readonly FlagMask[] FlagGroup12 = new FlagMask[]
    {
        new FlagMask(StringTable.GetString(2071062051), 1u, 0u),
        new FlagMask(StringTable.GetString(2071062084), 2u, 0u),
        new FlagMask(StringTable.GetString(2071062133), 4u, 0u),
        new FlagMask(StringTable.GetString(2071062115), 8u, 0u),
        new FlagMask(StringTable.GetString(2071062425), 16u, 0u),
        new FlagMask(StringTable.GetString(2071062449), 32u, 0u),
        new FlagMask(StringTable.GetString(2071062442), 64u, 0u),
        new FlagMask(StringTable.GetString(2071062469), 128u, 0u),
        new FlagMask(StringTable.GetString(2071062512), 256u, 0u),
        new FlagMask(StringTable.GetString(2071062498), 512u, 0u),
        new FlagMask(StringTable.GetString(2071062302), 1024u, 0u),
        new FlagMask(StringTable.GetString(2071062283), 2048u, 0u),
        new FlagMask(StringTable.GetString(2071062305), 4096u, 0u),
        new FlagMask(StringTable.GetString(2071062341), 8192u, 0u),
        new FlagMask(StringTable.GetString(2071062398), 16384u, 0u),
        new FlagMask(StringTable.GetString(2071062377), 32768u, 0u)
    };
}
