/*
 * Fetches the local user's entry from the "High Score" Steam leaderboard and raises the PlayMaker
 * global "Best Score" when the leaderboard value is higher. Update works through the steps in
 * order using three flags, and only once SteamManager reports it is initialized. First it starts
 * the leaderboard lookup; OnFindLeaderboard stores the handle and arms the download.
 * DownloadScores then requests the entry, and OnDownloadScore copies it and sets b_gotLBEntry. A
 * failure at either asynchronous step sets that step's flag again, so Update retries it on a later
 * frame.
 */
using UnityEngine;
using Steamworks;

public class DownloadLBHighScore : MonoBehaviour {
	
	private CallResult<LeaderboardFindResult_t> m_callResultFindLeaderboard;
	private CallResult<LeaderboardScoresDownloaded_t> m_callResultDownloadScore;
	private SteamLeaderboard_t m_CurrentLeaderboard;
	
	/// <summary>
	/// Holds exactly one ID, the local user's, filled in Start; the download asks for a count of 1
	/// to match.
	/// </summary>
	private CSteamID[] users;
	
	/// <summary>
	/// Filled by OnDownloadScore and read only after b_gotLBEntry is set.
	/// </summary>
	private LeaderboardEntry_t UserLBEntry;

	bool b_shouldDownloadScore = false;
	bool b_gotLBEntry = false;
	/// <summary>
	/// Starts true, so the first frame with Steam ready begins the lookup.
	/// </summary>
	bool b_shouldConnectToLeaderboard = true;
	// Use this for initialization
	void Start () {
		
		users = new CSteamID[1];
		users[0] = SteamUser.GetSteamID();
		
		m_callResultFindLeaderboard = new CallResult<LeaderboardFindResult_t>();
		
		m_callResultDownloadScore = new CallResult<LeaderboardScoresDownloaded_t>();

		
		
	}

	// Update is called once per frame
	void Update () {
		if (!SteamManager.Initialized) {
			return;
		}
		if (b_shouldConnectToLeaderboard) {
			// Cleared before the call so only one lookup is in flight; OnFindLeaderboard sets it
			// again on failure.
			b_shouldConnectToLeaderboard = false;
			FindLeaderboard("High Score");
		}

		if (b_shouldDownloadScore) {
			// DownloadScores returns false while the handle is still zero, which leaves the flag
			// set so the request is retried next frame.
			if (DownloadScores())
				b_shouldDownloadScore = false;
		}

		if (b_gotLBEntry) {
			// Only ever raises the local value. For example, leaderboard 120 and local 100 makes
			// local 120, while leaderboard 80 and local 100 leaves it at 100.
			if (UserLBEntry.m_nScore > PlayMakerGlobals.Instance.Variables.FindFsmInt ("Best Score").Value) {
				Debug.LogWarning ("Warning: going to commit downloaded score to pmg!!!!!!!");
				PlayMakerGlobals.Instance.Variables.FindFsmInt ("Best Score").Value = UserLBEntry.m_nScore;
				if (UserLBEntry.m_nScore == PlayMakerGlobals.Instance.Variables.FindFsmInt ("Best Score").Value) {
					Debug.Log ("Local best score succesfully synced to leaderboard high score.");
				}
			} 
			if (UserLBEntry.m_nScore == PlayMakerGlobals.Instance.Variables.FindFsmInt ("Best Score").Value) {
				Debug.Log ("Local best score and leaderboard score already synced.");
			}
		}
	}
	
	public void FindLeaderboard(string leaderboardName) {
		SteamAPICall_t hSteamAPICall = SteamUserStats.FindLeaderboard(leaderboardName);
		m_callResultFindLeaderboard.Set(hSteamAPICall, OnFindLeaderboard);
	}
	
	public void OnFindLeaderboard(LeaderboardFindResult_t pResult, bool bIOFailure) {
		// m_bLeaderboardFound is a byte, where 0 means no leaderboard with that name was found.
		if ((pResult.m_bLeaderboardFound == 0 || bIOFailure)) {
			b_shouldConnectToLeaderboard = true;
			return;
		}
		m_CurrentLeaderboard = pResult.m_hSteamLeaderboard;
		Debug.Log ("OnFindLeaderboard success: managed to assign handle to leaderboard " + m_CurrentLeaderboard.ToString() + ".");
		b_shouldConnectToLeaderboard = false;
		b_shouldDownloadScore = true;
	}
	
	public bool DownloadScores() {
		// A zero handle means OnFindLeaderboard has not yet succeeded.
		if(m_CurrentLeaderboard.m_SteamLeaderboard == 0)
		{
			Debug.Log ("DownloadScore() failed.");
			return false;
		}
		SteamAPICall_t hSteamAPICall = SteamUserStats.DownloadLeaderboardEntriesForUsers (m_CurrentLeaderboard, users, 1);
		m_callResultDownloadScore.Set(hSteamAPICall, OnDownloadScore);
		return true;
	}

	public void OnDownloadScore(LeaderboardScoresDownloaded_t pResult, bool bIOFailure) {
		
		if (!bIOFailure) {
			// Index 0 is the only user requested, and no details array is asked for.
			SteamUserStats.GetDownloadedLeaderboardEntry(pResult.m_hSteamLeaderboardEntries, 0, out UserLBEntry, null, 0);

			b_gotLBEntry = true;

			Debug.Log ("Retrieved leaderboard score: " + UserLBEntry.m_nScore);
		}
		else
		{
			// Re-arms the request so Update sends it again.
			b_shouldDownloadScore = true;
			Debug.LogWarning ("Failed to retrieve leaderboard score for user.");
		}
	}
}
