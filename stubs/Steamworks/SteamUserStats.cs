// Stand-in for Steamworks.NET (Steam): stats, achievements and leaderboards. Not Valve's code; written from the game's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
	/// <summary>Stats and achievements per account; leaderboards shared by all accounts.</summary>
	public static class SteamUserStats
	{
		sealed class Account
		{
			public readonly Dictionary<string, int> Stats = new Dictionary<string, int>();
			public readonly HashSet<string> Achieved = new HashSet<string>();
			public HashSet<string> Stored = new HashSet<string>();
		}

		static readonly Dictionary<ulong, Account> s_accounts = new Dictionary<ulong, Account>();
		// Handle = index + 1; rows are (account, score), best score first, earlier poster first on ties.
		static readonly List<string> s_boardNames = new List<string>();
		static readonly List<List<KeyValuePair<ulong, int>>> s_boards = new List<List<KeyValuePair<ulong, int>>>();
		static readonly Dictionary<ulong, LeaderboardEntry_t[]> s_downloads = new Dictionary<ulong, LeaderboardEntry_t[]>();
		static ulong s_lastDownload;

		static Account Me
		{
			get
			{
				Account a;
				if (!s_accounts.TryGetValue(SteamStandIn.AccountId, out a))
				{
					s_accounts[SteamStandIn.AccountId] = a = new Account();
				}
				return a;
			}
		}

		static ulong GameId
		{
			get { return (ulong)new CGameID(SteamUtils.GetAppID()); }
		}

		internal static void Clear()
		{
			s_accounts.Clear();
			s_boardNames.Clear();
			s_boards.Clear();
			s_downloads.Clear();
		}

		public static bool RequestCurrentStats()
		{
			if (!SteamAPI.Ready("RequestCurrentStats"))
			{
				return false;
			}
			SteamAPI.Post(new UserStatsReceived_t { m_nGameID = GameId, m_eResult = EResult.k_EResultOK });
			return true;
		}

		/// <summary>A stat never set reads 0.</summary>
		public static bool GetStat(string pchName, out int pData)
		{
			pData = 0;
			if (!SteamAPI.Ready("GetStat") || string.IsNullOrEmpty(pchName))
			{
				return false;
			}
			// Any non-empty name reads as a stat here, unlike Steam, where GetStat returns false
			// for a stat that is not in the app's schema.
			Me.Stats.TryGetValue(pchName, out pData);
			return true;
		}

		public static bool SetStat(string pchName, int nData)
		{
			if (!SteamAPI.Ready("SetStat") || string.IsNullOrEmpty(pchName))
			{
				return false;
			}
			// Any non-empty name is stored, unlike Steam, which returns false for a stat missing
			// from the app's schema.
			Me.Stats[pchName] = nData;
			return true;
		}

		public static bool SetAchievement(string pchName)
		{
			if (!SteamAPI.Ready("SetAchievement") || string.IsNullOrEmpty(pchName))
			{
				return false;
			}
			// Steam returns false for an achievement not set up for the app, but this stub adds
			// the unknown name to the list and unlocks it.
			if (!SteamStandIn.Achievements.Contains(pchName))
			{
				SteamStandIn.Achievements.Add(pchName);
			}
			Me.Achieved.Add(pchName);
			return true;
		}

		/// <summary>False for an achievement the stand-in does not know.</summary>
		public static bool ClearAchievement(string pchName)
		{
			if (!SteamAPI.Ready("ClearAchievement") || !SteamStandIn.Achievements.Contains(pchName))
			{
				return false;
			}
			Me.Achieved.Remove(pchName);
			return true;
		}

		/// <summary>Answers with UserStatsStored_t, then UserAchievementStored_t for each achievement unlocked since the last store.</summary>
		public static bool StoreStats()
		{
			if (!SteamAPI.Ready("StoreStats"))
			{
				return false;
			}
			Account me = Me;
			SteamAPI.Post(new UserStatsStored_t { m_nGameID = GameId, m_eResult = EResult.k_EResultOK });
			foreach (string name in SteamStandIn.Achievements.Where(n => me.Achieved.Contains(n) && !me.Stored.Contains(n)))
			{
				SteamAPI.Post(new UserAchievementStored_t { m_nGameID = GameId, m_rgchAchievementName = name });
			}
			me.Stored = new HashSet<string>(me.Achieved);
			return true;
		}

		public static string GetAchievementName(uint iAchievement)
		{
			return SteamAPI.Ready("GetAchievementName") && iAchievement < SteamStandIn.Achievements.Count ? SteamStandIn.Achievements[(int)iAchievement] : "";
		}

		/// <summary>No schema: "name" is the API name, "desc" is empty, "hidden" is "0".</summary>
		public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
		{
			if (!SteamAPI.Ready("GetAchievementDisplayAttribute") || !SteamStandIn.Achievements.Contains(pchName))
			{
				return "";
			}
			return pchKey == "name" ? pchName : pchKey == "hidden" ? "0" : "";
		}

		/// <summary>Every non-empty name names a board, made empty when first asked for.</summary>
		public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
		{
			if (!SteamAPI.Ready("FindLeaderboard"))
			{
				return default(SteamAPICall_t);
			}
			var result = new LeaderboardFindResult_t();
			// Steam's FindLeaderboard reports an unknown name as not found and leaves creating
			// boards to FindOrCreateLeaderboard, but this stub makes the board.
			if (!string.IsNullOrEmpty(pchLeaderboardName))
			{
				int i = s_boardNames.IndexOf(pchLeaderboardName);
				if (i < 0)
				{
					s_boardNames.Add(pchLeaderboardName);
					s_boards.Add(new List<KeyValuePair<ulong, int>>());
					i = s_boards.Count - 1;
				}
				result.m_hSteamLeaderboard = new SteamLeaderboard_t((ulong)i + 1);
				result.m_bLeaderboardFound = 1;
			}
			return SteamAPI.Call(result);
		}

		static List<KeyValuePair<ulong, int>> Board(SteamLeaderboard_t handle)
		{
			ulong h = handle.m_SteamLeaderboard;
			return h >= 1 && h <= (ulong)s_boards.Count ? s_boards[(int)h - 1] : null;
		}

		/// <summary>
		/// pScoreDetails and cScoreDetailsCount are ignored, so no details are kept, unlike Steam,
		/// which stores them with the score and returns them through GetDownloadedLeaderboardEntry.
		/// </summary>
		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
		{
			if (!SteamAPI.Ready("UploadLeaderboardScore"))
			{
				return default(SteamAPICall_t);
			}
			var rows = Board(hSteamLeaderboard);
			if (rows != null)
			{
				ulong me = SteamStandIn.AccountId;
				int i = rows.FindIndex(r => r.Key == me);
				if (i < 0 || eLeaderboardUploadScoreMethod == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate || nScore > rows[i].Value)
				{
					if (i >= 0)
					{
						rows.RemoveAt(i);
					}
					// Higher is always better here, whereas Steam orders each board by its own
					// sort method, ascending or descending, and keeps the best score by that
					// order.
					int at = rows.FindIndex(r => r.Value < nScore);
					rows.Insert(at < 0 ? rows.Count : at, new KeyValuePair<ulong, int>(me, nScore));
				}
				SteamFriends.s_names[me] = SteamStandIn.PersonaName;
			}
			return SteamAPI.Call(new LeaderboardScoreUploaded_t { m_bSuccess = (byte)(rows != null ? 1 : 0) });
		}

		/// <summary>Global: ranks nRangeStart..nRangeEnd. GlobalAroundUser: that window around the user's row, shifted
		/// to stay on the board; no rows when the user has none.</summary>
		public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
		{
			if (!SteamAPI.Ready("DownloadLeaderboardEntries"))
			{
				return default(SteamAPICall_t);
			}
			var rows = Board(hSteamLeaderboard) ?? new List<KeyValuePair<ulong, int>>();
			int first, end;
			if (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser)
			{
				int user = rows.FindIndex(r => r.Key == SteamStandIn.AccountId), size = nRangeEnd - nRangeStart + 1;
				first = Math.Max(0, Math.Min(user + nRangeStart, rows.Count - size));
				end = user < 0 ? first : Math.Min(first + size, rows.Count);
			}
			else
			{
				first = Math.Max(nRangeStart, 1) - 1;
				end = Math.Min(nRangeEnd, rows.Count);
			}
			return Downloaded(rows, Enumerable.Range(first, Math.Max(0, end - first)));
		}

		/// <summary>The rows of the given users that are on the board, best first.</summary>
		public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers)
		{
			if (!SteamAPI.Ready("DownloadLeaderboardEntriesForUsers"))
			{
				return default(SteamAPICall_t);
			}
			var rows = Board(hSteamLeaderboard) ?? new List<KeyValuePair<ulong, int>>();
			var ids = new HashSet<ulong>(prgUsers.Take(cUsers).Select(u => u.m_SteamID));
			return Downloaded(rows, Enumerable.Range(0, rows.Count).Where(i => ids.Contains(rows[i].Key)));
		}

		static SteamAPICall_t Downloaded(List<KeyValuePair<ulong, int>> rows, IEnumerable<int> indexes)
		{
			var entries = indexes.Select(i => new LeaderboardEntry_t { m_steamIDUser = new CSteamID(rows[i].Key), m_nGlobalRank = i + 1, m_nScore = rows[i].Value }).ToArray();
			s_downloads[++s_lastDownload] = entries;
			return SteamAPI.Call(new LeaderboardScoresDownloaded_t { m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t(s_lastDownload), m_cEntryCount = entries.Length });
		}

		/// <summary>Reads a downloaded row; the rows are kept only until their result has been delivered.</summary>
		public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
		{
			LeaderboardEntry_t[] entries;
			pLeaderboardEntry = default(LeaderboardEntry_t);
			if (!SteamAPI.Ready("GetDownloadedLeaderboardEntry") || !s_downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out entries) || index < 0 || index >= entries.Length)
			{
				return false;
			}
			pLeaderboardEntry = entries[index];
			return true;
		}

		internal static void FreeEntries(SteamLeaderboardEntries_t handle)
		{
			s_downloads.Remove(handle.m_SteamLeaderboardEntries);
		}
	}
}
