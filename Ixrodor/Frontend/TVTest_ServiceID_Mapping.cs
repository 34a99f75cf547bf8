/*
 * Resolves an integer service ID to a board key and an optional filter string, using two lookup
 * tables that the static constructor fills once. The constructor then derives the set of related
 * boards from the distinct board names, so that step has to run after the tables are filled. A
 * search reads the name table first and checks the filter table only when the name lookup
 * succeeds. Board keys are built by parsing a fixed URL prefix joined to the board name. After the
 * constructor finishes, nothing writes to the tables again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixrodor.Providers;

namespace Ixrodor.Frontend {
	/// <summary>
	/// serviceidからboardkey相当の情報を解決するクラス。
	/// </summary>
	public static class TVTest_ServiceID_Mapping {
		/// <summary>
		/// Maps a service ID to a board name. Many IDs share a name: for example, 1024, 10240 and
		/// 11264 all map to "livenhk". Only the listed IDs resolve, and any other value misses.
		/// </summary>
		static readonly Dictionary<int, string> nametable = new Dictionary<int, string>();
		/// <summary>
		/// Holds an extra filter string for a few service IDs. It is read only after a successful
		/// name lookup, so an entry here has effect only if its key is also in nametable.
		/// </summary>
		static readonly Dictionary<int, string> filtertable = new Dictionary<int, string>();

		/// <summary>
		/// Holds one board key per distinct name in nametable. It is computed once at the end of
		/// the static constructor and returned as is by GetRelatedBoards.
		/// </summary>
		static readonly BoardKey[] relatedboards;

		static Func<string, BoardKey> ee;

		/// <summary>
		/// Runs once, before the class is first used. Entries are assigned through the indexer
		/// rather than added with Add, so a repeated key would replace the earlier value instead of
		/// throwing.
		/// </summary>
		static TVTest_ServiceID_Mapping () {
			nametable[1024] = "livenhk";
			nametable[1032] = "liveetv";
			nametable[1040] = "liventv";
			nametable[1048] = "livetbs";
			nametable[1056] = "livecx";
			nametable[1064] = "liveanb";
			nametable[1072] = "livetx";
			nametable[2056] = "liveetv";
			nametable[2064] = "livetbs";
			nametable[2072] = "liveanb";
			nametable[2080] = "livecx";
			nametable[2088] = "liventv";
			nametable[3080] = "liveetv";
			nametable[3088] = "livecx";
			nametable[3096] = "livetbs";
			nametable[3104] = "liveanb";
			nametable[3112] = "liventv";
			nametable[4112] = "livetbs";
			nametable[4120] = "liventv";
			nametable[4128] = "liveanb";
			nametable[4136] = "livecx";
			nametable[4144] = "livetx";
			nametable[5136] = "liventv";
			nametable[5144] = "liveanb";
			nametable[5152] = "livetbs";
			nametable[5160] = "livetx";
			nametable[5168] = "livecx";
			nametable[6160] = "livecx";
			nametable[6168] = "livetbs";
			nametable[6176] = "liventv";
			nametable[10240] = "livenhk";
			nametable[10248] = "liveetv";
			nametable[10256] = "livetbs";
			nametable[10264] = "liventv";
			nametable[10272] = "liveanb";
			nametable[10280] = "livecx";
			nametable[10288] = "livetx";
			nametable[11264] = "livenhk";
			nametable[11272] = "liveetv";
			nametable[11280] = "livetbs";
			nametable[11288] = "liventv";
			nametable[11296] = "liveanb";
			nametable[11304] = "livecx";
			nametable[11312] = "livetx";
			nametable[12288] = "livenhk";
			nametable[12296] = "liveetv";
			nametable[12304] = "livetbs";
			nametable[12312] = "liventv";
			nametable[12320] = "liveanb";
			nametable[12328] = "livecx";
			nametable[12336] = "livetx";
			nametable[13312] = "livenhk";
			nametable[13320] = "liveetv";
			nametable[13328] = "livetbs";
			nametable[13336] = "liventv";
			nametable[13344] = "liveanb";
			nametable[13352] = "livecx";
			nametable[13360] = "livetx";
			nametable[14336] = "livenhk";
			nametable[14344] = "liveetv";
			nametable[14352] = "livetbs";
			nametable[14360] = "liventv";
			nametable[14368] = "liveanb";
			nametable[14376] = "livecx";
			nametable[14384] = "livetx";
			nametable[15360] = "livenhk";
			nametable[15368] = "liveetv";
			nametable[15376] = "livetbs";
			nametable[15384] = "liventv";
			nametable[15392] = "liveanb";
			nametable[15400] = "livecx";
			nametable[15408] = "livetx";
			nametable[16384] = "livenhk";
			nametable[16392] = "liveetv";
			nametable[16400] = "livetbs";
			nametable[16408] = "liventv";
			nametable[16416] = "liveanb";
			nametable[16424] = "livecx";
			nametable[16432] = "livetx";
			nametable[17408] = "livenhk";
			nametable[17416] = "liveetv";
			nametable[17424] = "livetbs";
			nametable[17432] = "livecx";
			nametable[17440] = "liventv";
			nametable[17448] = "liveanb";
			nametable[18432] = "livenhk";
			nametable[18440] = "liveetv";
			nametable[18448] = "liventv";
			nametable[18456] = "livecx";
			nametable[18464] = "liveanb";
			nametable[19456] = "livenhk";
			nametable[19464] = "liveetv";
			nametable[19472] = "liventv";
			nametable[19480] = "liveanb";
			nametable[19488] = "livetbs";
			nametable[19496] = "livecx";
			nametable[20480] = "livenhk";
			nametable[20488] = "liveetv";
			nametable[20496] = "livetbs";
			nametable[20504] = "liventv";
			nametable[20512] = "livecx";
			nametable[20520] = "liveanb";
			nametable[21504] = "livenhk";
			nametable[21512] = "liveetv";
			nametable[21520] = "livecx";
			nametable[21528] = "liventv";
			nametable[21536] = "liveanb";
			nametable[21544] = "livetbs";
			nametable[22528] = "livenhk";
			nametable[22536] = "liveetv";
			nametable[22544] = "liventv";
			nametable[22552] = "livetbs";
			nametable[22560] = "liveanb";
			// The "weekly" entries (23608, 24632, 25656, 27704, 28728, 29752) are the only values
			// here without the "live" prefix. Two of them also get a filter below.
			nametable[23608] = "weekly";
			nametable[24632] = "weekly";
			nametable[25656] = "weekly";
			nametable[26624] = "livenhk";
			nametable[27704] = "weekly";
			nametable[28728] = "weekly";
			nametable[29752] = "weekly";
			nametable[30720] = "livenhk";
			nametable[30728] = "liveetv";
			nametable[30736] = "liventv";
			nametable[30744] = "liveanb";
			nametable[30752] = "livetbs";
			nametable[30760] = "livecx";
			nametable[31744] = "livenhk";
			nametable[31752] = "liveetv";
			nametable[31760] = "livetbs";
			nametable[31768] = "livecx";
			nametable[31776] = "liventv";
			nametable[31784] = "liveanb";
			nametable[32768] = "livenhk";
			nametable[32776] = "liveetv";
			nametable[32784] = "liventv";
			nametable[32792] = "livetbs";
			nametable[33792] = "livenhk";
			nametable[33840] = "livetx";
			nametable[34816] = "livenhk";
			nametable[34824] = "liveetv";
			nametable[34832] = "liventv";
			nametable[34840] = "liveanb";
			nametable[34848] = "livetbs";
			nametable[34856] = "livecx";
			nametable[35840] = "livenhk";
			nametable[35848] = "liveetv";
			nametable[35856] = "livetbs";
			nametable[35864] = "livecx";
			nametable[35872] = "liventv";
			nametable[35880] = "liveanb";
			nametable[36864] = "livenhk";
			nametable[36872] = "liveetv";
			nametable[36888] = "livecx";
			nametable[37888] = "livenhk";
			nametable[37896] = "liveetv";
			nametable[37904] = "liventv";
			nametable[37912] = "livecx";
			nametable[37920] = "livetbs";
			nametable[38912] = "livenhk";
			nametable[39936] = "livenhk";
			nametable[40960] = "livenhk";
			nametable[41008] = "livetx";
			nametable[41984] = "livenhk";
			nametable[43008] = "livenhk";
			nametable[44032] = "livenhk";
			nametable[45056] = "livenhk";
			nametable[46080] = "livenhk";
			nametable[47104] = "livenhk";
			nametable[47112] = "liveetv";
			nametable[47120] = "livetbs";
			nametable[47128] = "liventv";
			nametable[47136] = "liveanb";
			nametable[47144] = "livecx";
			nametable[48128] = "livenhk";
			nametable[48136] = "liveetv";
			nametable[49152] = "livenhk";
			nametable[49160] = "liveetv";
			nametable[50176] = "livenhk";
			nametable[50184] = "liveetv";
			nametable[51200] = "livenhk";
			nametable[51208] = "liveetv";
			nametable[51216] = "liventv";
			nametable[51224] = "livetbs";
			nametable[51232] = "liveanb";
			nametable[52224] = "livenhk";
			nametable[52232] = "liveetv";
			nametable[52240] = "liventv";
			nametable[52248] = "liveanb";
			nametable[52256] = "livetbs";
			nametable[52264] = "livecx";
			nametable[53248] = "livenhk";
			nametable[53256] = "liveetv";
			nametable[54272] = "livenhk";
			nametable[54280] = "liveetv";
			nametable[54288] = "liventv";
			nametable[55296] = "livenhk";
			nametable[55304] = "liveetv";
			nametable[55312] = "liventv";
			nametable[55320] = "livetbs";
			nametable[55328] = "livecx";
			nametable[56320] = "livenhk";
			nametable[56328] = "liveetv";
			nametable[56336] = "liveanb";
			nametable[56344] = "livetbs";
			nametable[56352] = "liventv";
			nametable[56360] = "livetx";
			nametable[56368] = "livecx";
			nametable[57344] = "livenhk";
			nametable[57352] = "liveetv";
			nametable[57360] = "livetbs";
			nametable[57368] = "livecx";
			nametable[57376] = "liventv";
			nametable[57384] = "liveanb";
			nametable[58368] = "livenhk";
			nametable[58376] = "liveetv";
			nametable[58384] = "livetbs";
			nametable[58392] = "livecx";
			nametable[58400] = "liveanb";
			nametable[58408] = "liventv";
			nametable[59392] = "livenhk";
			nametable[59400] = "liveetv";
			nametable[59408] = "livetbs";
			nametable[59416] = "livecx";
			nametable[59424] = "liveanb";
			nametable[59432] = "liventv";
			nametable[60416] = "livenhk";
			nametable[60424] = "liveetv";
			nametable[60432] = "livetbs";
			nametable[61440] = "livenhk";
			nametable[61448] = "liveetv";
			nametable[61456] = "livetbs";
			nametable[61472] = "liveanb";
			nametable[62464] = "livenhk";
			nametable[62472] = "liveetv";
			nametable[62480] = "livecx";
			nametable[63488] = "livenhk";
			nametable[63496] = "liveetv";
			nametable[63504] = "livetbs";
			nametable[63520] = "liveanb";
			nametable[63544] = "livecx";

			// Both keys are "weekly" IDs in nametable. So searching 23608 yields "weekly" with
			// filter "MX", while 25656 yields "weekly" with no filter.
			filtertable[23608] = "MX";
			filtertable[24632] = "tvk";

			// Has to come last, because it reads nametable.Values. Distinct collapses the many IDs
			// into the eight names used above (livenhk, liveetv, liventv, livetbs, livecx,
			// liveanb, livetx, weekly), and each name is parsed into one board key.
			relatedboards = nametable.Values.Distinct().Select(name => GetBoardKeyFromName(name)).ToArray();
		}

		/// <summary>
		/// Joins a fixed URL prefix with the name, for example the prefix plus "livecx", and parses
		/// the result. This is used both when building relatedboards and on every successful
		/// search, so a search parses again instead of reusing the cached keys.
		/// </summary>
		static BoardKey GetBoardKeyFromName (string name) {
			return BoardKey.Parse("http://2ch.net/" + name);
		}

		/// <summary>
		/// Returns the array built in the static constructor; it is computed once and the same
		/// instance comes back on every call.
		/// </summary>
		public static IEnumerable<BoardKey> GetRelatedBoards() {
			return relatedboards;
		}

		/// <summary>
		/// serviceidからboardkeyを検索します。
		/// </summary>
		public static bool SearchBoardUriFromServiceId (int serviceId, out BoardKey boardKey, out string filter) {
			string name;
			// On a hit, the board key comes from the name. For example, 24632 gives "weekly",
			// filter "tvk" and true, and 1024 gives "livenhk", a null filter (TryGetValue sets the
			// out value to null when the key is missing) and true. A missing filter does not
			// change the true result.
			if (nametable.TryGetValue(serviceId, out name)) {
				boardKey = GetBoardKeyFromName(name);
				filtertable.TryGetValue(serviceId, out filter);
				return true;
			}
			// On a miss, such as 1025, which is not a key, both out parameters get their default
			// values and the method returns false. C# requires both out parameters to be assigned
			// on this path before returning.
			boardKey = default(BoardKey);
			filter = null;
			return false;
		}
	}
}
