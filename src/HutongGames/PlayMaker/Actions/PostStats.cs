using UnityEngine;
using HutongGames.PlayMaker;
using Steamworks;
using UnityEngine.UI;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Uploads highScore as PLAYER_BEST_SCORE only when gameDifficulty is 2 or more. Lower values
	/// only show a notice.
	/// </summary>
	[ActionCategory(ActionCategory.Steamworks)]
	[Tooltip("Updates user's Steam stats and posts to leaderboards.")]
	public class PostStats : FsmStateAction {

		[Tooltip("Put the global for the player's high score here.")]
		public FsmInt highScore;


		public FsmOwnerDefault gameObject;

		public FsmInt gameDifficulty;

		public FsmGameObject statusText;
		private Text txt;

		// ---------------------------------------------------------------------------
		private CGameID _gameID;
		
		protected Callback<UserStatsStored_t> _userStatsStored;

		private bool _storeStats = true;
		
		// ---------------------------------------------------------------------------

		public override void OnEnter () {
			if (gameDifficulty.Value >= 2) {
				_storeStats = true;
				if (!SteamManager.Initialized)
				{
					return; 
				}
				
				// Setup gameID and Steam Callback
				_gameID = new CGameID(SteamUtils.GetAppID());	
				// Store results arrive through SteamAPI.RunCallbacks, which SteamManager.Update
				// calls.
				if (_userStatsStored == null) {
					_userStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
				}
				if (statusText.Value != null) {
					txt = statusText.Value.GetComponent<Text> ();
				}
			} else {
				if (statusText.Value != null) {
					txt = statusText.Value.GetComponent<Text> ();
				}
				if (txt != null) {
					txt.text = "Easy mode: will not upload stats to steam.";
				}
			}
		}
		
		public override void OnUpdate () {
			// Finishing here keeps the state from waiting when Steam is absent, since OnEnter
			// returned early.
			if (!SteamManager.Initialized) { Finish (); return; }
			if (_storeStats && gameDifficulty.Value >= 2)
			{
				// Set User Stat values.
				SteamUserStats.SetStat("PLAYER_BEST_SCORE", highScore.Value);

				bool bSuccess = SteamUserStats.StoreStats();
				// If this failed, we never sent anything to the server, try
				// again later.
				_storeStats = !bSuccess;
			}
			// Finishes after one update, whatever StoreStats returned.
			Finish ();
		}
		
		private void OnUserStatsReceived(UserStatsReceived_t callback) {
			if (!SteamManager.Initialized) { return; }
			// we may get callbacks for other games' stats arriving, ignore them
			if ((ulong)_gameID == callback.m_nGameID)
			{
				if (EResult.k_EResultOK == callback.m_eResult)
				{
				}
			}
		}
		
		/// <summary>
		/// Only results carrying this game's ID change the status text.
		/// </summary>
		private void OnUserStatsStored(UserStatsStored_t callback) {
			// we may get callbacks for other games' stats arriving, ignore them
			if ((ulong)_gameID == callback.m_nGameID) {
				if (EResult.k_EResultOK == callback.m_eResult) {
					
					if (txt != null) {
						txt.text = "Uploaded stats to Steam.";
					}
					
				} else if (EResult.k_EResultInvalidParam == callback.m_eResult) {
					// One or more stats we set broke a constraint. They've been reverted,
					// and we should re-iterate the values now to keep in sync.
					UserStatsReceived_t test;
					// The synthetic callback carries this game's ID and an OK result, so
					// OnUserStatsReceived passes its own checks.
					test = new UserStatsReceived_t();
					test.m_eResult = EResult.k_EResultOK;
					test.m_nGameID = (ulong)_gameID;
					OnUserStatsReceived (test);
					//Fake up a callback here so that we re-load the values.
				} else {
					if (txt != null) {
						txt.text = "PostStatsAndLB: StoreStats - failed ";
					}
				}
			}
		}
	}
}
