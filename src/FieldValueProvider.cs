/*
 * Holds 213 readonly Counter slots, each created once in the constructor from two int arguments,
 * along with an on/off flag and a lazily built sorted array of the slots. AllIcons hands out a
 * fresh GetFieldValues enumeration of this provider. SortedIcons drains one such enumeration into
 * a list, sorts it with the shared comparison kept in ComparerHolder, and caches the result. The
 * cache is built under a lock on the provider, and every later call returns that same array. The
 * enabled flag is separate from the slots and from the cache, and it is read and written only
 * through IsEnabled and SetEnabled.
 */
using System;
using System.Collections.Generic;

sealed partial class FieldValueProvider
{
    /// <summary>
    /// Each IconSlot field is readonly, so it can be assigned only while the provider is being
    /// constructed. After the constructor gives it a Counter, the field keeps pointing to that same
    /// object for the life of the provider.
    /// </summary>
    public readonly Counter IconSlot001;

    public readonly Counter IconSlot002;

    public readonly Counter IconSlot003;

    public readonly Counter IconSlot004;

    public readonly Counter IconSlot005;

    public readonly Counter IconSlot006;

    public readonly Counter IconSlot007;

    public readonly Counter IconSlot008;

    public readonly Counter IconSlot009;

    public readonly Counter IconSlot010;

    public readonly Counter IconSlot011;

    public readonly Counter IconSlot012;

    public readonly Counter IconSlot013;

    public readonly Counter IconSlot014;

    public readonly Counter IconSlot015;

    public readonly Counter IconSlot016;

    public readonly Counter IconSlot017;

    public readonly Counter IconSlot018;

    public readonly Counter IconSlot019;

    public readonly Counter IconSlot020;

    public readonly Counter IconSlot021;

    public readonly Counter IconSlot022;

    public readonly Counter IconSlot023;

    public readonly Counter IconSlot024;

    public readonly Counter IconSlot025;

    public readonly Counter IconSlot026;

    public readonly Counter IconSlot027;

    public readonly Counter IconSlot028;

    public readonly Counter IconSlot029;

    public readonly Counter IconSlot030;

    public readonly Counter IconSlot031;

    public readonly Counter IconSlot032;

    public readonly Counter IconSlot033;

    public readonly Counter IconSlot034;

    public readonly Counter IconSlot035;

    public readonly Counter IconSlot036;

    public readonly Counter IconSlot037;

    public readonly Counter IconSlot038;

    public readonly Counter IconSlot039;

    public readonly Counter IconSlot040;

    public readonly Counter IconSlot041;

    public readonly Counter IconSlot042;

    public readonly Counter IconSlot043;

    public readonly Counter IconSlot044;

    public readonly Counter IconSlot045;

    public readonly Counter IconSlot046;

    public readonly Counter IconSlot047;

    public readonly Counter IconSlot048;

    public readonly Counter IconSlot049;

    public readonly Counter IconSlot050;

    public readonly Counter IconSlot051;

    public readonly Counter IconSlot052;

    public readonly Counter IconSlot053;

    public readonly Counter IconSlot054;

    public readonly Counter IconSlot055;

    public readonly Counter IconSlot056;

    public readonly Counter IconSlot057;

    public readonly Counter IconSlot058;

    public readonly Counter IconSlot059;

    public readonly Counter IconSlot060;

    public readonly Counter IconSlot061;

    public readonly Counter IconSlot062;

    public readonly Counter IconSlot063;

    public readonly Counter IconSlot064;

    public readonly Counter IconSlot065;

    public readonly Counter IconSlot066;

    public readonly Counter IconSlot067;

    public readonly Counter IconSlot068;

    public readonly Counter IconSlot069;

    public readonly Counter IconSlot070;

    public readonly Counter IconSlot071;

    public readonly Counter IconSlot072;

    public readonly Counter IconSlot073;

    public readonly Counter IconSlot074;

    public readonly Counter IconSlot075;

    public readonly Counter IconSlot076;

    public readonly Counter IconSlot077;

    public readonly Counter IconSlot078;

    public readonly Counter IconSlot079;

    public readonly Counter IconSlot080;

    public readonly Counter IconSlot081;

    public readonly Counter IconSlot082;

    public readonly Counter IconSlot083;

    public readonly Counter IconSlot084;

    public readonly Counter IconSlot085;

    public readonly Counter IconSlot086;

    public readonly Counter IconSlot087;

    public readonly Counter IconSlot088;

    public readonly Counter IconSlot089;

    public readonly Counter IconSlot090;

    public readonly Counter IconSlot091;

    public readonly Counter IconSlot092;

    public readonly Counter IconSlot093;

    public readonly Counter IconSlot094;

    public readonly Counter IconSlot095;

    public readonly Counter IconSlot096;

    public readonly Counter IconSlot097;

    public readonly Counter IconSlot098;

    public readonly Counter IconSlot099;

    public readonly Counter IconSlot100;

    public readonly Counter IconSlot101;

    public readonly Counter IconSlot102;

    public readonly Counter IconSlot103;

    public readonly Counter IconSlot104;

    public readonly Counter IconSlot105;

    public readonly Counter IconSlot106;

    public readonly Counter IconSlot107;

    public readonly Counter IconSlot108;

    public readonly Counter IconSlot109;

    public readonly Counter IconSlot110;

    public readonly Counter IconSlot111;

    public readonly Counter IconSlot112;

    public readonly Counter IconSlot113;

    public readonly Counter IconSlot114;

    public readonly Counter IconSlot115;

    public readonly Counter IconSlot116;

    public readonly Counter IconSlot117;

    public readonly Counter IconSlot118;

    public readonly Counter IconSlot119;

    public readonly Counter IconSlot120;

    public readonly Counter IconSlot121;

    public readonly Counter IconSlot122;

    public readonly Counter IconSlot123;

    public readonly Counter IconSlot124;

    public readonly Counter IconSlot125;

    public readonly Counter IconSlot126;

    public readonly Counter IconSlot127;

    public readonly Counter IconSlot128;

    public readonly Counter IconSlot129;

    public readonly Counter IconSlot130;

    public readonly Counter IconSlot131;

    public readonly Counter IconSlot132;

    public readonly Counter IconSlot133;

    public readonly Counter IconSlot134;

    public readonly Counter IconSlot135;

    public readonly Counter IconSlot136;

    public readonly Counter IconSlot137;

    public readonly Counter IconSlot138;

    public readonly Counter IconSlot139;

    public readonly Counter IconSlot140;

    public readonly Counter IconSlot141;

    public readonly Counter IconSlot142;

    public readonly Counter IconSlot143;

    public readonly Counter IconSlot144;

    public readonly Counter IconSlot145;

    public readonly Counter IconSlot146;

    public readonly Counter IconSlot147;

    public readonly Counter IconSlot148;

    public readonly Counter IconSlot149;

    public readonly Counter IconSlot150;

    public readonly Counter IconSlot151;

    public readonly Counter IconSlot152;

    public readonly Counter IconSlot153;

    public readonly Counter IconSlot154;

    public readonly Counter IconSlot155;

    public readonly Counter IconSlot156;

    public readonly Counter IconSlot157;

    public readonly Counter IconSlot158;

    public readonly Counter IconSlot159;

    public readonly Counter IconSlot160;

    public readonly Counter IconSlot161;

    public readonly Counter IconSlot162;

    public readonly Counter IconSlot163;

    public readonly Counter IconSlot164;

    public readonly Counter IconSlot165;

    public readonly Counter IconSlot166;

    public readonly Counter IconSlot167;

    public readonly Counter IconSlot168;

    public readonly Counter IconSlot169;

    public readonly Counter IconSlot170;

    public readonly Counter IconSlot171;

    public readonly Counter IconSlot172;

    public readonly Counter IconSlot173;

    public readonly Counter IconSlot174;

    /// <summary>
    /// Plain flag that starts false on a new provider. It is not guarded by the lock that
    /// SortedIcons uses, but a single bool read or write is atomic, so a reader sees either the old
    /// value or the new one.
    /// </summary>
    private bool enabled;

    public readonly Counter IconSlot175;

    public readonly Counter IconSlot176;

    public readonly Counter IconSlot177;

    public readonly Counter IconSlot178;

    public readonly Counter IconSlot179;

    public readonly Counter IconSlot180;

    public readonly Counter IconSlot181;

    public readonly Counter IconSlot182;

    public readonly Counter IconSlot183;

    public readonly Counter IconSlot184;

    public readonly Counter IconSlot185;

    public readonly Counter IconSlot186;

    public readonly Counter IconSlot187;

    public readonly Counter IconSlot188;

    public readonly Counter IconSlot189;

    public readonly Counter IconSlot190;

    public readonly Counter IconSlot191;

    public readonly Counter IconSlot192;

    public readonly Counter IconSlot193;

    public readonly Counter IconSlot194;

    public readonly Counter IconSlot195;

    public readonly Counter IconSlot196;

    public readonly Counter IconSlot197;

    public readonly Counter IconSlot198;

    public readonly Counter IconSlot199;

    public readonly Counter IconSlot200;

    public readonly Counter IconSlot201;

    public readonly Counter IconSlot202;

    public readonly Counter IconSlot203;

    public readonly Counter IconSlot204;

    public readonly Counter IconSlot205;

    /// <summary>
    /// Null until the first successful SortedIcons call. It is then set once to the sorted array,
    /// and that same array is handed out on every later call, so any caller that writes into it
    /// changes what all later callers see.
    /// </summary>
    private Counter[] sortedCache;

    public readonly Counter IconSlot206;

    public readonly Counter IconSlot207;

    public readonly Counter IconSlot208;

    public readonly Counter IconSlot209;

    public readonly Counter IconSlot210;

    public readonly Counter IconSlot211;

    public readonly Counter IconSlot212;

    public readonly Counter IconSlot213;

    /// <summary>
    /// Creates the slots in one pass, in an order unrelated to their numbers. The order callers get
    /// from SortedIcons comes from the comparer, not from this assignment order or from the
    /// declaration order. The first argument of each Counter is a signed int. The second is a small
    /// non-negative int, from 0 to 12 in this list and mostly 3 or 10. The constructor does not
    /// touch enabled or sortedCache, so a new provider starts disabled and with no sorted cache.
    /// </summary>
    public FieldValueProvider()
    {
        IconSlot057 = new Counter(1134340479, 3);
        IconSlot186 = new Counter(1106852082, 3);
        IconSlot046 = new Counter(828495473, 7);
        IconSlot101 = new Counter(-259183660, 3);
        IconSlot113 = new Counter(1765045786, 5);
        IconSlot048 = new Counter(1509586293, 10);
        IconSlot089 = new Counter(1815457004, 10);
        IconSlot007 = new Counter(521034395, 3);
        IconSlot183 = new Counter(2065469215, 7);
        IconSlot005 = new Counter(2125068092, 3);
        IconSlot203 = new Counter(-1162067661, 3);
        IconSlot030 = new Counter(287716932, 8);
        IconSlot015 = new Counter(456960302, 3);
        IconSlot071 = new Counter(-1338115993, 3);
        IconSlot097 = new Counter(906864992, 3);
        IconSlot054 = new Counter(-57688767, 3);
        IconSlot151 = new Counter(-1911813747, 3);
        IconSlot208 = new Counter(1141610870, 3);
        IconSlot106 = new Counter(-419876722, 10);
        IconSlot067 = new Counter(1853107910, 3);
        IconSlot009 = new Counter(1157872238, 3);
        IconSlot144 = new Counter(-1307564443, 6);
        IconSlot055 = new Counter(-1758311515, 3);
        IconSlot187 = new Counter(-94831901, 3);
        IconSlot136 = new Counter(-189117817, 3);
        IconSlot004 = new Counter(-1066025949, 3);
        IconSlot086 = new Counter(-696809925, 3);
        IconSlot102 = new Counter(-89977739, 10);
        IconSlot099 = new Counter(809289891, 10);
        IconSlot023 = new Counter(1687844104, 3);
        IconSlot064 = new Counter(-1291923159, 3);
        IconSlot066 = new Counter(-1189040668, 10);
        IconSlot103 = new Counter(-2077533447, 3);
        IconSlot180 = new Counter(-886003393, 3);
        IconSlot043 = new Counter(-521423685, 3);
        IconSlot029 = new Counter(-990292599, 10);
        IconSlot173 = new Counter(-24122758, 7);
        IconSlot148 = new Counter(-217565450, 3);
        IconSlot195 = new Counter(409726400, 3);
        IconSlot033 = new Counter(-1611415567, 12);
        IconSlot213 = new Counter(537889707, 8);
        IconSlot210 = new Counter(-1141033370, 3);
        IconSlot062 = new Counter(608569251, 7);
        IconSlot133 = new Counter(1601215177, 3);
        IconSlot167 = new Counter(-1235032768, 3);
        IconSlot181 = new Counter(-980780788, 3);
        IconSlot169 = new Counter(1667957385, 10);
        IconSlot146 = new Counter(-1263826251, 10);
        IconSlot141 = new Counter(182643081, 3);
        IconSlot179 = new Counter(1308126146, 3);
        IconSlot140 = new Counter(1475844892, 5);
        IconSlot021 = new Counter(1834140335, 3);
        IconSlot092 = new Counter(738411667, 7);
        IconSlot077 = new Counter(93636781, 3);
        IconSlot122 = new Counter(-1523204028, 3);
        IconSlot205 = new Counter(-674413719, 3);
        IconSlot143 = new Counter(1409221677, 3);
        IconSlot135 = new Counter(1219242533, 3);
        IconSlot065 = new Counter(1077129047, 3);
        IconSlot047 = new Counter(-94891581, 3);
        IconSlot204 = new Counter(413771580, 3);
        IconSlot019 = new Counter(-276994241, 3);
        IconSlot212 = new Counter(-608145365, 3);
        IconSlot131 = new Counter(-2109756325, 3);
        IconSlot119 = new Counter(-1742948488, 10);
        IconSlot176 = new Counter(774550317, 10);
        IconSlot127 = new Counter(-827029421, 7);
        IconSlot170 = new Counter(392293623, 8);
        IconSlot158 = new Counter(1134460736, 3);
        IconSlot114 = new Counter(754428103, 3);
        IconSlot088 = new Counter(-642973378, 3);
        IconSlot026 = new Counter(-1828202511, 3);
        IconSlot163 = new Counter(-274337569, 3);
        IconSlot130 = new Counter(279688595, 7);
        IconSlot177 = new Counter(1734928139, 3);
        IconSlot171 = new Counter(-526220977, 3);
        IconSlot096 = new Counter(-1247494359, 3);
        IconSlot105 = new Counter(-76361554, 10);
        IconSlot024 = new Counter(-276145632, 8);
        IconSlot201 = new Counter(-1903690360, 10);
        IconSlot082 = new Counter(-1677455786, 3);
        IconSlot017 = new Counter(-877918165, 3);
        IconSlot178 = new Counter(480428711, 10);
        IconSlot192 = new Counter(44894124, 3);
        IconSlot049 = new Counter(-217025819, 10);
        IconSlot185 = new Counter(-1446161599, 3);
        IconSlot124 = new Counter(450716004, 3);
        IconSlot069 = new Counter(-1622022308, 3);
        IconSlot094 = new Counter(-1991339062, 3);
        IconSlot051 = new Counter(522692101, 3);
        IconSlot006 = new Counter(-207298428, 3);
        IconSlot172 = new Counter(-983987788, 3);
        IconSlot157 = new Counter(-290984736, 3);
        IconSlot070 = new Counter(944172018, 10);
        IconSlot018 = new Counter(-1915507355, 5);
        IconSlot042 = new Counter(1915367265, 3);
        IconSlot037 = new Counter(747166353, 3);
        IconSlot129 = new Counter(-1908556904, 3);
        IconSlot084 = new Counter(-1610856558, 3);
        IconSlot087 = new Counter(868340168, 7);
        IconSlot093 = new Counter(832025017, 3);
        IconSlot072 = new Counter(-1542028421, 3);
        IconSlot020 = new Counter(1089815892, 3);
        IconSlot001 = new Counter(1742447243, 3);
        IconSlot112 = new Counter(-1079252731, 3);
        IconSlot044 = new Counter(-584473657, 3);
        IconSlot058 = new Counter(850622766, 5);
        IconSlot040 = new Counter(-1548430052, 3);
        IconSlot068 = new Counter(1145736434, 3);
        IconSlot014 = new Counter(-237404222, 3);
        IconSlot085 = new Counter(-1442525199, 11);
        IconSlot168 = new Counter(-1676305630, 3);
        IconSlot031 = new Counter(609050565, 10);
        IconSlot107 = new Counter(688066790, 10);
        IconSlot075 = new Counter(839786126, 3);
        IconSlot162 = new Counter(-1847194792, 3);
        IconSlot147 = new Counter(58084735, 3);
        IconSlot012 = new Counter(41569444, 8);
        IconSlot059 = new Counter(1265777935, 10);
        IconSlot091 = new Counter(-61387493, 7);
        IconSlot080 = new Counter(-928347952, 3);
        IconSlot153 = new Counter(1282819938, 3);
        IconSlot013 = new Counter(1312354169, 3);
        IconSlot128 = new Counter(-788717319, 10);
        IconSlot063 = new Counter(1159454450, 3);
        IconSlot134 = new Counter(-829897827, 3);
        IconSlot052 = new Counter(-312857271, 4);
        IconSlot166 = new Counter(351261482, 3);
        IconSlot117 = new Counter(-1773467786, 3);
        IconSlot125 = new Counter(-762834863, 3);
        IconSlot142 = new Counter(1255508211, 3);
        IconSlot139 = new Counter(-611307242, 10);
        IconSlot074 = new Counter(1517762224, 3);
        IconSlot193 = new Counter(1975360711, 3);
        // This is the only slot given 0 as its second argument. IconSlot056 below is the only one
        // given 2.
        IconSlot011 = new Counter(1669787302, 0);
        IconSlot111 = new Counter(-532973650, 3);
        IconSlot079 = new Counter(-1234358341, 7);
        IconSlot191 = new Counter(1892053143, 3);
        IconSlot202 = new Counter(-1346815460, 10);
        IconSlot189 = new Counter(1986740241, 3);
        IconSlot188 = new Counter(661629361, 4);
        IconSlot025 = new Counter(1923053924, 3);
        IconSlot198 = new Counter(-754834100, 3);
        IconSlot061 = new Counter(-570528074, 3);
        IconSlot206 = new Counter(1803123228, 3);
        IconSlot132 = new Counter(-1156852773, 3);
        IconSlot045 = new Counter(263670115, 10);
        IconSlot056 = new Counter(-1996998750, 2);
        IconSlot120 = new Counter(-609771100, 3);
        IconSlot199 = new Counter(-1892665864, 3);
        IconSlot121 = new Counter(670258079, 3);
        IconSlot126 = new Counter(1727601230, 3);
        IconSlot098 = new Counter(499440402, 3);
        IconSlot123 = new Counter(-183089425, 8);
        IconSlot211 = new Counter(424611916, 10);
        IconSlot028 = new Counter(1268643171, 3);
        IconSlot060 = new Counter(-983273143, 3);
        IconSlot138 = new Counter(2137712207, 3);
        IconSlot050 = new Counter(-288750564, 3);
        IconSlot002 = new Counter(248540919, 10);
        IconSlot161 = new Counter(262538707, 3);
        IconSlot207 = new Counter(-842900989, 3);
        IconSlot155 = new Counter(1800878052, 3);
        IconSlot010 = new Counter(-727839037, 3);
        IconSlot076 = new Counter(-494554713, 3);
        IconSlot150 = new Counter(-1074056267, 3);
        IconSlot016 = new Counter(1554199368, 3);
        IconSlot104 = new Counter(1231314007, 5);
        IconSlot053 = new Counter(-1620237094, 3);
        IconSlot154 = new Counter(-1298217068, 3);
        IconSlot160 = new Counter(446466653, 3);
        IconSlot200 = new Counter(1012945861, 10);
        IconSlot118 = new Counter(200163930, 10);
        IconSlot197 = new Counter(1850508372, 3);
        IconSlot165 = new Counter(-379399885, 12);
        IconSlot109 = new Counter(1658366227, 3);
        IconSlot095 = new Counter(324501988, 3);
        IconSlot156 = new Counter(-704530814, 3);
        IconSlot041 = new Counter(1555425893, 3);
        IconSlot182 = new Counter(314307263, 3);
        IconSlot152 = new Counter(655515030, 3);
        IconSlot008 = new Counter(-1799733227, 3);
        IconSlot190 = new Counter(210937307, 7);
        IconSlot175 = new Counter(1859905950, 3);
        IconSlot083 = new Counter(-932900909, 3);
        IconSlot036 = new Counter(1785788063, 3);
        IconSlot209 = new Counter(1759772895, 3);
        IconSlot137 = new Counter(462840173, 3);
        IconSlot115 = new Counter(-728491159, 3);
        IconSlot194 = new Counter(-2057452296, 3);
        IconSlot003 = new Counter(1714160560, 10);
        IconSlot022 = new Counter(-1605355358, 3);
        IconSlot116 = new Counter(475001874, 7);
        IconSlot149 = new Counter(1796413504, 3);
        IconSlot159 = new Counter(869113281, 3);
        IconSlot196 = new Counter(743112371, 10);
        IconSlot184 = new Counter(2140302171, 3);
        IconSlot145 = new Counter(298190556, 10);
        IconSlot038 = new Counter(991111010, 3);
        IconSlot035 = new Counter(-99760350, 3);
        IconSlot108 = new Counter(942840620, 3);
        IconSlot073 = new Counter(374847000, 10);
        IconSlot034 = new Counter(1190968339, 7);
        IconSlot164 = new Counter(736736116, 10);
        IconSlot027 = new Counter(2093066247, 3);
        IconSlot081 = new Counter(-634955889, 3);
        IconSlot032 = new Counter(1452249921, 5);
        IconSlot110 = new Counter(1064859316, 3);
        IconSlot100 = new Counter(-1004799677, 3);
        IconSlot174 = new Counter(106836815, 3);
        IconSlot039 = new Counter(99770843, 3);
        IconSlot078 = new Counter(700912991, 3);
        IconSlot090 = new Counter(-1891058522, 7);
    }

    /// <summary>
    /// Returns a new GetFieldValues enumeration on each call, so two callers never share an
    /// enumeration position.
    /// </summary>
    public System.Collections.Generic.IEnumerable<Counter> AllIcons()
    {
        return GetFieldValues();
    }

    /// <summary>
    /// Reads the flag without locking. It stays false until SetEnabled(true) is called.
    /// </summary>
    public bool IsEnabled()
    {
        return enabled;
    }

    /// <summary>
    /// Overwrites the flag. It has no effect on the slots or on sortedCache, and setting the same
    /// value again changes nothing.
    /// </summary>
    public void SetEnabled(bool value)
    {
        enabled = value;
    }

    /// <summary>
    /// Returns the slots in comparer order and builds the array on first use. For example, if two
    /// threads call this on a new provider, both can see null at the outer check. One enters the
    /// lock and builds the array. The other enters afterwards, finds the cache already set at the
    /// inner check, and returns the same array without sorting again.
    /// </summary>
    public Counter[] SortedIcons()
    {
        // Fast path: once the cache exists, callers skip the lock entirely.
        if (sortedCache == null)
        {
            // Locks on the provider itself, so any other code that locks this same instance
            // contends with the first build.
            lock (this)
            {
                // Checked again inside the lock, because another thread may have finished the
                // build between the outer check and this thread acquiring the lock.
                if (sortedCache == null)
                {
                    // 256 is only the starting capacity. The list grows if the enumeration yields
                    // more items than that.
                    List<Counter> list = new List<Counter>(256);
                    // Takes one full enumeration from AllIcons with no filtering, so the list
                    // holds exactly what the enumerator yields, including any repeats.
                    foreach (Counter f in AllIcons())
                    {
                        list.Add(f);
                    }
                    // The comparison delegate is created once and kept in a static field, so later
                    // sorts on any provider reuse it. That field is outside this instance's lock,
                    // so two providers sorting at the same moment may each create a delegate, but
                    // both wrap Compare on the same Instance and sort alike. List.Sort is not
                    // stable, so counters that compare equal can come out in any relative order.
                    // If Compare throws, Sort raises InvalidOperationException, sortedCache stays
                    // null and the next call tries again.
                    list.Sort(ComparerHolder.SortComparison ?? (ComparerHolder.SortComparison = new Comparison<Counter>(ComparerHolder.Instance.Compare)));
                    // Assigned only after the list has been sorted and copied, so the cache never
                    // refers to a list that is still being sorted.
                    sortedCache = list.ToArray();
                }
            }
        }
        // Returns the shared cached array itself, not a copy.
        return sortedCache;
    }

    [Serializable]
    private sealed partial class ComparerHolder
    {
        /// <summary>
        /// Filled on first use by SortedIcons and then shared by every provider in the process.
        /// </summary>
        public static Comparison<Counter> SortComparison;

        /// <summary>
        /// A single comparer object, created when ComparerHolder is first initialized. Its Compare
        /// method supplies the ordering that SortedIcons uses.
        /// </summary>
        public static readonly ComparerHolder Instance = new ComparerHolder();

        /// <summary>
        /// Orders counters by id.
        /// </summary>
        public int Compare(Counter a, Counter b)
        {
            return a.GetId().CompareTo(b.GetId());
        }
    }
}
