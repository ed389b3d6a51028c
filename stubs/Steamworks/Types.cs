// Stand-in for Steamworks.NET (Steam): handles, result structs, enums and delegates. Not Valve's code; written from the game's calls.
using System.Text;

namespace Steamworks
{
	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

	public enum EResult
	{
		k_EResultOK = 1,
		k_EResultInvalidParam = 8,
	}

	public enum ELeaderboardDataRequest
	{
		k_ELeaderboardDataRequestGlobal = 0,
		k_ELeaderboardDataRequestGlobalAroundUser = 1,
	}

	public enum ELeaderboardUploadScoreMethod
	{
		k_ELeaderboardUploadScoreMethodKeepBest = 1,
		k_ELeaderboardUploadScoreMethodForceUpdate = 2,
	}

	public struct AppId_t
	{
		public static readonly AppId_t Invalid = new AppId_t(0);
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
	}

	public struct CGameID
	{
		public ulong m_GameID;
		public CGameID(AppId_t nAppID) { m_GameID = nAppID.m_AppId; }
		public static explicit operator ulong(CGameID that) { return that.m_GameID; }
	}

	public struct CSteamID
	{
		public ulong m_SteamID;
		public CSteamID(ulong id) { m_SteamID = id; }
	}

	public struct SteamAPICall_t
	{
		public ulong m_SteamAPICall;
		public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
	}

	public struct SteamLeaderboard_t
	{
		public ulong m_SteamLeaderboard;
		public SteamLeaderboard_t(ulong value) { m_SteamLeaderboard = value; }
		public override string ToString() { return m_SteamLeaderboard.ToString(); }
	}

	public struct SteamLeaderboardEntries_t
	{
		public ulong m_SteamLeaderboardEntries;
		public SteamLeaderboardEntries_t(ulong value) { m_SteamLeaderboardEntries = value; }
	}

	/// <summary>
	/// Steam's struct also has m_cDetails and m_hUGC, which this one lacks.
	/// </summary>
	public struct LeaderboardEntry_t
	{
		public CSteamID m_steamIDUser;
		public int m_nGlobalRank;
		public int m_nScore;
	}

	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserStatsStored_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserAchievementStored_t
	{
		public ulong m_nGameID;
		public string m_rgchAchievementName;
		public uint m_nCurProgress;
		public uint m_nMaxProgress;
	}

	public struct LeaderboardFindResult_t
	{
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public byte m_bLeaderboardFound;
	}

	/// <summary>
	/// Steam's result also carries the board, the score, whether it changed and the new and
	/// previous ranks, but this one carries only success.
	/// </summary>
	public struct LeaderboardScoreUploaded_t
	{
		public byte m_bSuccess;
	}

	public struct LeaderboardScoresDownloaded_t
	{
		public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
		public int m_cEntryCount;
	}
}
