using UnityEngine;
using UnityEngine.UI;
using HutongGames.PlayMaker;
using Steamworks;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Reads PLAYER_BEST_SCORE from Steam into returnedHighScore once the user's stats arrive.
	/// </summary>
	[ActionCategory(ActionCategory.Steamworks)]
	[Tooltip("Updates user's Steam stats and posts to leaderboards.")]
	public class GetStats : FsmStateAction {

		private int highScoreVal;
		public FsmInt returnedHighScore;
		
		private CGameID _gameID;
		private bool _requestedStats;
		private bool _statsValid;

		private Callback<UserStatsReceived_t> _userStatsReceived;
		
		// ---------------------------------------------------------------------------

		public override void OnEnter () {

			// Without Steam the action returns without finishing, so the state stays here.
			if (!SteamManager.Initialized) { return; }

			_gameID = new CGameID(SteamUtils.GetAppID());

			// Kept in a field. It fires during SteamAPI.RunCallbacks, which SteamManager.Update
			// calls.
			_userStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);

			_requestedStats = false;
			_statsValid = false;
		}
		
		public override void OnUpdate () {
			if (!SteamManager.Initialized) {
				return;
			}
			// _requestedStats stays false when the request fails, so it is retried next frame.
			if (!_requestedStats)
			{
				// Is Steam Loaded? if no, can't get stats, done
				if (!SteamManager.Initialized)
				{
					_requestedStats = true; 
					return;
				}	
				
				// If yes, request our stats
				bool bSuccess = SteamUserStats.RequestCurrentStats();
				
				// This function should only return false if we weren't logged in, and we already checked that.
				// But handle it being false again anyway, just ask again later.
				_requestedStats = bSuccess;
			}
		}
		
		private void OnUserStatsReceived(UserStatsReceived_t callback) {
			if (!SteamManager.Initialized) { return; }
			// we may get callbacks for other games' stats arriving, ignore them
			if ((ulong)_gameID == callback.m_nGameID)
			{
				if (EResult.k_EResultOK == callback.m_eResult)
				{
					_statsValid = true;
					
					Debug.LogWarning(SteamUserStats.GetAchievementDisplayAttribute("SU_ACH_000", "name")); 
					Debug.LogWarning(SteamUserStats.GetAchievementDisplayAttribute("SU_ACH_000", "desc"));
					Debug.LogWarning(SteamUserStats.GetAchievementName(0));
					SteamUserStats.GetStat("PLAYER_BEST_SCORE", out highScoreVal);
					// Written only when the callback reports success for this game.
					returnedHighScore.Value = highScoreVal;
				}
			}
		}
	}
}
