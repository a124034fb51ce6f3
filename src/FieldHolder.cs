/*
 * Holds a fixed set of VersionedKey values, built once in the constructor and readable as public
 * readonly fields, as an enumeration, or as a sorted array. Entries returns a
 * PublicFieldEnumerator bound to this instance. SortedEntries copies that sequence once, orders it
 * with CompareKeys and caches the result under a lock, so later calls reuse it. The sorted flag is
 * plain state with a getter and setter and does not interact with the cached array.
 */
using System;
using System.Collections.Generic;

internal sealed partial class FieldHolder
{
	/// <summary>
	/// Each key is built from two integer literals passed straight to VersionedKey, and the
	/// statements do not follow the field numbering. Entries follows declaration order and
	/// SortedEntries orders by key and version, so neither depends on the order of these
	/// assignments. Because the fields are readonly, this constructor is the only place they can be
	/// given values, and it runs before any SortedEntries call can read them.
	/// </summary>
	public FieldHolder()
	{
		this.Key036 = new VersionedKey(1375990369, 10);
		this.Key162 = new VersionedKey(-700325593, 11);
		this.Key211 = new VersionedKey(1605516844, 10);
		this.Key179 = new VersionedKey(2000374546, 10);
		this.Key142 = new VersionedKey(1542216538, 10);
		this.Key068 = new VersionedKey(-1359605312, 9);
		this.Key121 = new VersionedKey(479373249, 8);
		this.Key126 = new VersionedKey(-178617585, 10);
		this.Key173 = new VersionedKey(882145952, 10);
		this.Key169 = new VersionedKey(188169935, 10);
		this.Key082 = new VersionedKey(1719387960, 10);
		this.Key122 = new VersionedKey(1400019941, 4);
		this.Key092 = new VersionedKey(-1970782639, 10);
		this.Key157 = new VersionedKey(-1889998834, 10);
		this.Key010 = new VersionedKey(1598170926, 2);
		this.Key158 = new VersionedKey(-768540657, 2);
		this.Key190 = new VersionedKey(1174970494, 10);
		this.Key161 = new VersionedKey(2030124691, 10);
		this.Key065 = new VersionedKey(663410571, 8);
		this.Key147 = new VersionedKey(671300593, 2);
		this.Key129 = new VersionedKey(-1571125830, 4);
		this.Key168 = new VersionedKey(777774408, 10);
		this.Key033 = new VersionedKey(529032650, 2);
		this.Key103 = new VersionedKey(-1925745447, 10);
		this.Key154 = new VersionedKey(581458358, 2);
		this.Key024 = new VersionedKey(425907725, 2);
		this.Key172 = new VersionedKey(1899234834, 10);
		this.Key071 = new VersionedKey(-1153599723, 10);
		this.Key135 = new VersionedKey(29624931, 10);
		this.Key114 = new VersionedKey(-160230761, 2);
		this.Key031 = new VersionedKey(823985172, 2);
		this.Key188 = new VersionedKey(-1289259507, 10);
		this.Key113 = new VersionedKey(369566686, 10);
		this.Key195 = new VersionedKey(1059665541, 10);
		this.Key018 = new VersionedKey(-1509340195, 10);
		this.Key208 = new VersionedKey(-579299136, 2);
		this.Key105 = new VersionedKey(301702733, 10);
		this.Key062 = new VersionedKey(-760464588, 10);
		this.Key134 = new VersionedKey(205871253, 10);
		this.Key020 = new VersionedKey(1907459576, 10);
		this.Key060 = new VersionedKey(159969234, 10);
		this.Key052 = new VersionedKey(-54242222, 2);
		this.Key046 = new VersionedKey(-51092413, 2);
		this.Key017 = new VersionedKey(-1495608895, 10);
		this.Key182 = new VersionedKey(1572122614, 10);
		this.Key209 = new VersionedKey(-1904621721, 10);
		this.Key001 = new VersionedKey(-428251776, 10);
		this.Key125 = new VersionedKey(-243693539, 9);
		this.Key123 = new VersionedKey(1590178791, 10);
		this.Key139 = new VersionedKey(-16373855, 10);
		this.Key174 = new VersionedKey(-1465543445, 2);
		this.Key042 = new VersionedKey(1690612703, 10);
		this.Key112 = new VersionedKey(-443353581, 10);
		this.Key187 = new VersionedKey(-1872126396, 9);
		this.Key151 = new VersionedKey(196851503, 10);
		this.Key079 = new VersionedKey(538554788, 2);
		this.Key078 = new VersionedKey(-1353273452, 9);
		this.Key210 = new VersionedKey(1272848294, 12);
		this.Key087 = new VersionedKey(-1782267027, 6);
		this.Key014 = new VersionedKey(-1184183025, 8);
		this.Key152 = new VersionedKey(-461440686, 2);
		this.Key025 = new VersionedKey(-1902733977, 2);
		this.Key086 = new VersionedKey(-1238967988, 10);
		this.Key048 = new VersionedKey(-744877160, 10);
		this.Key007 = new VersionedKey(-347369860, 2);
		this.Key213 = new VersionedKey(-1057253964, 10);
		this.Key047 = new VersionedKey(-1451762237, 10);
		this.Key088 = new VersionedKey(-179665395, 4);
		this.Key128 = new VersionedKey(-1713444059, 10);
		this.Key186 = new VersionedKey(-1823043278, 10);
		this.Key045 = new VersionedKey(-653286042, 10);
		this.Key067 = new VersionedKey(-276410716, 10);
		this.Key205 = new VersionedKey(-1266313141, 10);
		this.Key109 = new VersionedKey(391808671, 2);
		this.Key057 = new VersionedKey(-1183241934, 7);
		this.Key148 = new VersionedKey(970917856, 10);
		this.Key183 = new VersionedKey(-1485333210, 10);
		this.Key201 = new VersionedKey(570804025, 9);
		this.Key002 = new VersionedKey(1467813301, 10);
		this.Key120 = new VersionedKey(885047805, 2);
		this.Key029 = new VersionedKey(433160766, 9);
		this.Key160 = new VersionedKey(-1915723913, 10);
		this.Key034 = new VersionedKey(-1208675531, 10);
		this.Key164 = new VersionedKey(2130458452, 10);
		this.Key008 = new VersionedKey(109801248, 10);
		this.Key084 = new VersionedKey(-2091066900, 10);
		this.Key132 = new VersionedKey(1091391445, 8);
		this.Key039 = new VersionedKey(1357614015, 10);
		this.Key099 = new VersionedKey(849429319, 12);
		this.Key175 = new VersionedKey(1674600581, 4);
		this.Key044 = new VersionedKey(260702915, 10);
		this.Key054 = new VersionedKey(295631350, 10);
		this.Key184 = new VersionedKey(-183868967, 10);
		this.Key181 = new VersionedKey(-373290294, 2);
		this.Key198 = new VersionedKey(1337810278, 10);
		this.Key100 = new VersionedKey(-514552878, 10);
		this.Key170 = new VersionedKey(1554339337, 10);
		this.Key155 = new VersionedKey(30598478, 10);
		this.Key030 = new VersionedKey(-973758321, 10);
		this.Key131 = new VersionedKey(1425622378, 10);
		this.Key019 = new VersionedKey(-1919801414, 10);
		this.Key011 = new VersionedKey(1580981192, 10);
		this.Key095 = new VersionedKey(581034662, 10);
		this.Key193 = new VersionedKey(-9184858, 10);
		this.Key037 = new VersionedKey(-326697022, 2);
		this.Key191 = new VersionedKey(1352834885, 10);
		this.Key077 = new VersionedKey(1643179493, 10);
		this.Key003 = new VersionedKey(-1049431185, 4);
		this.Key136 = new VersionedKey(-1113004221, 10);
		this.Key145 = new VersionedKey(-338866815, 10);
		this.Key137 = new VersionedKey(-1170622578, 2);
		this.Key085 = new VersionedKey(1241013629, 10);
		this.Key146 = new VersionedKey(-1095918574, 9);
		this.Key076 = new VersionedKey(825019154, 10);
		this.Key167 = new VersionedKey(1988480595, 10);
		this.Key035 = new VersionedKey(-527508430, 10);
		this.Key005 = new VersionedKey(1226245988, 10);
		this.Key066 = new VersionedKey(-1256913312, 9);
		this.Key081 = new VersionedKey(101546361, 10);
		this.Key056 = new VersionedKey(-1629164690, 10);
		this.Key063 = new VersionedKey(593336672, 10);
		this.Key133 = new VersionedKey(-1543602448, 10);
		this.Key202 = new VersionedKey(-2062524308, 10);
		this.Key050 = new VersionedKey(-1465008840, 10);
		this.Key115 = new VersionedKey(-356602220, 10);
		this.Key199 = new VersionedKey(1386397713, 2);
		this.Key023 = new VersionedKey(269167982, 10);
		this.Key090 = new VersionedKey(-1989559059, 10);
		this.Key165 = new VersionedKey(1511630956, 10);
		this.Key196 = new VersionedKey(1714702637, 10);
		this.Key141 = new VersionedKey(-891102884, 10);
		this.Key051 = new VersionedKey(-91200560, 2);
		this.Key101 = new VersionedKey(-738311081, 9);
		this.Key150 = new VersionedKey(-692509359, 10);
		this.Key069 = new VersionedKey(-666565173, 9);
		this.Key204 = new VersionedKey(721268028, 10);
		this.Key093 = new VersionedKey(-580819768, 10);
		this.Key111 = new VersionedKey(1442621829, 10);
		this.Key177 = new VersionedKey(-6043839, 10);
		this.Key043 = new VersionedKey(384278427, 10);
		this.Key159 = new VersionedKey(-1696530439, 1);
		this.Key072 = new VersionedKey(1599412480, 10);
		this.Key012 = new VersionedKey(2086806299, 8);
		this.Key206 = new VersionedKey(-1753989428, 10);
		this.Key075 = new VersionedKey(1815585061, 10);
		this.Key038 = new VersionedKey(785259803, 10);
		this.Key194 = new VersionedKey(854673508, 10);
		this.Key089 = new VersionedKey(-1353145583, 10);
		this.Key022 = new VersionedKey(-2124326248, 2);
		this.Key041 = new VersionedKey(-1517443047, 10);
		this.Key004 = new VersionedKey(971542157, 10);
		this.Key166 = new VersionedKey(-837517519, 10);
		this.Key049 = new VersionedKey(1457694555, 2);
		this.Key032 = new VersionedKey(-1670683636, 10);
		this.Key189 = new VersionedKey(424236448, 10);
		this.Key040 = new VersionedKey(2127048174, 9);
		this.Key059 = new VersionedKey(-441785524, 11);
		this.Key178 = new VersionedKey(-448331811, 10);
		this.Key102 = new VersionedKey(-1629184628, 10);
		this.Key207 = new VersionedKey(-207929534, 10);
		this.Key192 = new VersionedKey(-750236500, 10);
		this.Key140 = new VersionedKey(605847943, 10);
		this.Key149 = new VersionedKey(726921878, 10);
		this.Key106 = new VersionedKey(-1872946273, 10);
		this.Key055 = new VersionedKey(2053652419, 2);
		this.Key156 = new VersionedKey(-61444961, 10);
		this.Key163 = new VersionedKey(-1954645103, 8);
		this.Key021 = new VersionedKey(-2050008892, 10);
		this.Key097 = new VersionedKey(-524627779, 10);
		this.Key028 = new VersionedKey(619395422, 10);
		this.Key080 = new VersionedKey(-2100897694, 2);
		this.Key110 = new VersionedKey(-2103633368, 2);
		this.Key124 = new VersionedKey(1145373381, 10);
		this.Key073 = new VersionedKey(642430043, 10);
		this.Key026 = new VersionedKey(1891746063, 2);
		this.Key176 = new VersionedKey(1876358902, 10);
		this.Key185 = new VersionedKey(1499760795, 10);
		this.Key015 = new VersionedKey(-1560748769, 10);
		this.Key153 = new VersionedKey(2022354936, 10);
		this.Key070 = new VersionedKey(1006017449, 10);
		this.Key138 = new VersionedKey(-654928961, 10);
		this.Key144 = new VersionedKey(642809994, 10);
		this.Key016 = new VersionedKey(-1377900437, 2);
		this.Key061 = new VersionedKey(-552299149, 10);
		this.Key108 = new VersionedKey(-2118380841, 10);
		this.Key006 = new VersionedKey(1628522491, 10);
		this.Key094 = new VersionedKey(776939737, 10);
		this.Key118 = new VersionedKey(619867139, 10);
		this.Key107 = new VersionedKey(640385215, 9);
		this.Key096 = new VersionedKey(-2136718810, 10);
		this.Key083 = new VersionedKey(-1858324692, 10);
		this.Key212 = new VersionedKey(1739916423, 10);
		this.Key200 = new VersionedKey(-1108133421, 2);
		this.Key064 = new VersionedKey(1165297731, 10);
		this.Key104 = new VersionedKey(-1282664711, 10);
		this.Key180 = new VersionedKey(-1192630165, 2);
		this.Key203 = new VersionedKey(-2096096874, 9);
		this.Key013 = new VersionedKey(864093422, 9);
		this.Key098 = new VersionedKey(-1206824746, 10);
		this.Key143 = new VersionedKey(-1579660289, 10);
		this.Key027 = new VersionedKey(916128669, 10);
		this.Key074 = new VersionedKey(-1638051468, 10);
		this.Key171 = new VersionedKey(-852832566, 10);
		this.Key116 = new VersionedKey(1937629922, 10);
		this.Key130 = new VersionedKey(959570937, 10);
		this.Key119 = new VersionedKey(-1321312041, 10);
		this.Key127 = new VersionedKey(413273367, 10);
		this.Key197 = new VersionedKey(875188666, 5);
		this.Key058 = new VersionedKey(925307388, 10);
		this.Key091 = new VersionedKey(-1469862903, 10);
		this.Key117 = new VersionedKey(497931943, 4);
		this.Key053 = new VersionedKey(296998370, 10);
		this.Key009 = new VersionedKey(1270080336, 10);
	}

	/// <summary>
	/// Key001 to Key213 are public, so callers can read any key by name without going through
	/// Entries. readonly fixes only which VersionedKey object each field refers to, and only after
	/// construction.
	/// </summary>
	public readonly VersionedKey Key001;
	public readonly VersionedKey Key002;
	public readonly VersionedKey Key003;
	public readonly VersionedKey Key004;
	public readonly VersionedKey Key005;
	public readonly VersionedKey Key006;
	public readonly VersionedKey Key007;
	public readonly VersionedKey Key008;
	public readonly VersionedKey Key009;
	public readonly VersionedKey Key010;
	public readonly VersionedKey Key011;
	public readonly VersionedKey Key012;
	public readonly VersionedKey Key013;
	public readonly VersionedKey Key014;
	public readonly VersionedKey Key015;
	public readonly VersionedKey Key016;
	public readonly VersionedKey Key017;
	public readonly VersionedKey Key018;
	public readonly VersionedKey Key019;
	public readonly VersionedKey Key020;
	public readonly VersionedKey Key021;

	/// <summary>
	/// Independent of sortedCache: setting this flag neither builds nor clears the sorted array.
	/// </summary>
	private bool sorted;

	public readonly VersionedKey Key022;
	public readonly VersionedKey Key023;
	public readonly VersionedKey Key024;
	public readonly VersionedKey Key025;
	public readonly VersionedKey Key026;
	public readonly VersionedKey Key027;
	public readonly VersionedKey Key028;
	public readonly VersionedKey Key029;
	public readonly VersionedKey Key030;
	public readonly VersionedKey Key031;
	public readonly VersionedKey Key032;
	public readonly VersionedKey Key033;
	public readonly VersionedKey Key034;
	public readonly VersionedKey Key035;
	public readonly VersionedKey Key036;
	public readonly VersionedKey Key037;
	public readonly VersionedKey Key038;
	public readonly VersionedKey Key039;
	public readonly VersionedKey Key040;
	public readonly VersionedKey Key041;
	public readonly VersionedKey Key042;
	public readonly VersionedKey Key043;
	public readonly VersionedKey Key044;
	public readonly VersionedKey Key045;
	public readonly VersionedKey Key046;
	public readonly VersionedKey Key047;
	public readonly VersionedKey Key048;
	public readonly VersionedKey Key049;
	public readonly VersionedKey Key050;
	public readonly VersionedKey Key051;
	public readonly VersionedKey Key052;
	public readonly VersionedKey Key053;
	public readonly VersionedKey Key054;
	public readonly VersionedKey Key055;
	public readonly VersionedKey Key056;
	public readonly VersionedKey Key057;
	public readonly VersionedKey Key058;
	public readonly VersionedKey Key059;
	public readonly VersionedKey Key060;
	public readonly VersionedKey Key061;
	public readonly VersionedKey Key062;
	public readonly VersionedKey Key063;
	public readonly VersionedKey Key064;
	public readonly VersionedKey Key065;
	public readonly VersionedKey Key066;
	public readonly VersionedKey Key067;
	public readonly VersionedKey Key068;
	public readonly VersionedKey Key069;
	public readonly VersionedKey Key070;
	public readonly VersionedKey Key071;
	public readonly VersionedKey Key072;
	public readonly VersionedKey Key073;
	public readonly VersionedKey Key074;
	public readonly VersionedKey Key075;
	public readonly VersionedKey Key076;
	public readonly VersionedKey Key077;
	public readonly VersionedKey Key078;
	public readonly VersionedKey Key079;
	public readonly VersionedKey Key080;
	public readonly VersionedKey Key081;
	public readonly VersionedKey Key082;
	public readonly VersionedKey Key083;
	public readonly VersionedKey Key084;
	public readonly VersionedKey Key085;
	public readonly VersionedKey Key086;
	public readonly VersionedKey Key087;
	public readonly VersionedKey Key088;
	public readonly VersionedKey Key089;
	public readonly VersionedKey Key090;
	public readonly VersionedKey Key091;
	public readonly VersionedKey Key092;
	public readonly VersionedKey Key093;
	public readonly VersionedKey Key094;
	public readonly VersionedKey Key095;
	public readonly VersionedKey Key096;
	public readonly VersionedKey Key097;
	public readonly VersionedKey Key098;
	public readonly VersionedKey Key099;
	public readonly VersionedKey Key100;
	public readonly VersionedKey Key101;
	public readonly VersionedKey Key102;
	public readonly VersionedKey Key103;
	public readonly VersionedKey Key104;
	public readonly VersionedKey Key105;
	public readonly VersionedKey Key106;
	public readonly VersionedKey Key107;
	public readonly VersionedKey Key108;
	public readonly VersionedKey Key109;
	public readonly VersionedKey Key110;
	public readonly VersionedKey Key111;
	public readonly VersionedKey Key112;
	public readonly VersionedKey Key113;
	public readonly VersionedKey Key114;
	public readonly VersionedKey Key115;
	public readonly VersionedKey Key116;
	public readonly VersionedKey Key117;
	public readonly VersionedKey Key118;
	public readonly VersionedKey Key119;
	public readonly VersionedKey Key120;
	public readonly VersionedKey Key121;
	public readonly VersionedKey Key122;
	public readonly VersionedKey Key123;
	public readonly VersionedKey Key124;
	public readonly VersionedKey Key125;
	public readonly VersionedKey Key126;
	public readonly VersionedKey Key127;
	public readonly VersionedKey Key128;
	public readonly VersionedKey Key129;
	public readonly VersionedKey Key130;
	public readonly VersionedKey Key131;
	public readonly VersionedKey Key132;
	public readonly VersionedKey Key133;
	public readonly VersionedKey Key134;
	public readonly VersionedKey Key135;
	public readonly VersionedKey Key136;
	public readonly VersionedKey Key137;
	public readonly VersionedKey Key138;
	public readonly VersionedKey Key139;
	public readonly VersionedKey Key140;
	public readonly VersionedKey Key141;
	public readonly VersionedKey Key142;
	public readonly VersionedKey Key143;
	public readonly VersionedKey Key144;
	public readonly VersionedKey Key145;
	public readonly VersionedKey Key146;
	public readonly VersionedKey Key147;
	public readonly VersionedKey Key148;
	public readonly VersionedKey Key149;
	public readonly VersionedKey Key150;
	public readonly VersionedKey Key151;
	public readonly VersionedKey Key152;
	public readonly VersionedKey Key153;
	public readonly VersionedKey Key154;
	public readonly VersionedKey Key155;
	public readonly VersionedKey Key156;
	public readonly VersionedKey Key157;
	public readonly VersionedKey Key158;
	public readonly VersionedKey Key159;
	public readonly VersionedKey Key160;
	public readonly VersionedKey Key161;
	public readonly VersionedKey Key162;
	public readonly VersionedKey Key163;
	public readonly VersionedKey Key164;
	public readonly VersionedKey Key165;
	public readonly VersionedKey Key166;
	public readonly VersionedKey Key167;
	public readonly VersionedKey Key168;
	public readonly VersionedKey Key169;
	public readonly VersionedKey Key170;

	/// <summary>
	/// Null until the first SortedEntries call, then kept for the object's lifetime. Nothing here
	/// resets it, so it reflects the keys as they were when first sorted.
	/// </summary>
	private VersionedKey[] sortedCache;

	public readonly VersionedKey Key171;
	public readonly VersionedKey Key172;
	public readonly VersionedKey Key173;
	public readonly VersionedKey Key174;
	public readonly VersionedKey Key175;
	public readonly VersionedKey Key176;
	public readonly VersionedKey Key177;
	public readonly VersionedKey Key178;
	public readonly VersionedKey Key179;
	public readonly VersionedKey Key180;
	public readonly VersionedKey Key181;
	public readonly VersionedKey Key182;
	public readonly VersionedKey Key183;
	public readonly VersionedKey Key184;
	public readonly VersionedKey Key185;
	public readonly VersionedKey Key186;
	public readonly VersionedKey Key187;
	public readonly VersionedKey Key188;
	public readonly VersionedKey Key189;
	public readonly VersionedKey Key190;
	public readonly VersionedKey Key191;
	public readonly VersionedKey Key192;
	public readonly VersionedKey Key193;
	public readonly VersionedKey Key194;
	public readonly VersionedKey Key195;
	public readonly VersionedKey Key196;
	public readonly VersionedKey Key197;
	public readonly VersionedKey Key198;
	public readonly VersionedKey Key199;
	public readonly VersionedKey Key200;
	public readonly VersionedKey Key201;
	public readonly VersionedKey Key202;
	public readonly VersionedKey Key203;
	public readonly VersionedKey Key204;
	public readonly VersionedKey Key205;
	public readonly VersionedKey Key206;
	public readonly VersionedKey Key207;
	public readonly VersionedKey Key208;
	public readonly VersionedKey Key209;
	public readonly VersionedKey Key210;
	public readonly VersionedKey Key211;
	public readonly VersionedKey Key212;
	public readonly VersionedKey Key213;

	public bool IsSorted()
	{
		return this.sorted;
	}

	public void SetSorted(bool value)
	{
		this.sorted = value;
	}

	/// <summary>
	/// The same array instance is returned on every call, so a caller that writes into it changes
	/// what every later caller sees.
	/// </summary>
	public VersionedKey[] SortedEntries()
	{
		// This unlocked check lets every call after the first skip the lock entirely.
		if (this.sortedCache == null)
		{
			// Locking on the instance means any other code that locks this FieldHolder either
			// waits for the first sort or delays it.
			lock (this)
			{
				// Checked again under the lock: a thread that waited while another built the cache
				// finds it set and returns that array instead of sorting again.
				if (this.sortedCache == null)
				{
					// The initial capacity holds up to 256 keys before the list has to grow, which
					// is more than the 213 declared fields.
					List<VersionedKey> list = new List<VersionedKey>(256);
					// The keys are copied in the order Entries yields them, and List.Sort then
					// reorders them.
					foreach (VersionedKey key in this.Entries())
					{
						list.Add(key);
					}
					// List.Sort is not stable, so two entries with equal key and version may come
					// out in either order.
					list.Sort(CompareKeys);
					// The field is written only after the array is complete, so the unlocked check
					// above sees either null or the finished array.
					this.sortedCache = list.ToArray();
				}
			}
		}
		return this.sortedCache;
	}

	/// <summary>
	/// Every public key field, in declaration order.
	/// </summary>
	public IEnumerable<VersionedKey> Entries()
	{
		// Each call gets its own enumerator object, whose owner is set to this instance before it
		// is returned.
		PublicFieldEnumerator enumerator = new PublicFieldEnumerator(-2);
		enumerator.owner = this;
		return enumerator;
	}

	/// <summary>
	/// Orders by key, then by version.
	/// </summary>
	private static int CompareKeys(VersionedKey x, VersionedKey y)
	{
		// Both parts sort in ascending order. If x's key compares lower, x sorts first whatever
		// the versions are. Only when the keys compare equal does the version comparison decide,
		// again lower first, and an equal key and version return 0.
		int result = x.GetKey().CompareTo(y.GetKey());
		return (result != 0) ? result : x.GetVersion().CompareTo(y.GetVersion());
	}
}
