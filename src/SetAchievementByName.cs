using UnityEngine;
using HutongGames.PlayMaker;
using System.Diagnostics;
using Steamworks;
using WelneNo;


/// <summary>
/// Unlocks the named achievement, or locks it when ResetThisAchievement is ticked, and stores it at
/// once.
/// </summary>
[ActionCategory(ActionCategory.Steamworks)]
[HutongGames.PlayMaker.Tooltip("Updates user's Steam Achievements.")]
public class SetAchievementByName : FsmStateAction {

	public FsmString AchievementName;

	private CGameID _gameID;
	
	// Did we get the stats from Steam?
	private bool _requestedStats;
	private bool _statsValid;

	[HutongGames.PlayMaker.Tooltip("Tick this box if you want to lock the achievement, rather than unlock it.")]
	public bool ResetThisAchievement;
	
	protected Callback<UserStatsReceived_t> _userStatsReceived;
	
	protected Callback<UserStatsStored_t> _userStatsStored;
	// Called when our user's stats have been stored on the server.
	// Use this to trigger some kind of UI effect to say "hey, saved your data successfully".
	
	protected Callback<UserAchievementStored_t> _userAchievementStored;
	// Less important.
	// Is called whenever an achievement is stored.
	// Could be useful as a web achievement notification served to friends feed,
	// or to celebrate individual achievement unlocks with an effect.
	// ---------------------------------------------------------------------------

	public override void OnEnter () {
		// Finishes at once in non-FULL builds or without Steam, so the state never waits here.
		if (GameState.GetBuildConfig () != GameState.eBuildConfig.FULL) { Finish (); return; }
		if (!SteamManager.Initialized) { Finish (); return; }
		
		// Setup gameID and Steam Callback
		_gameID = new CGameID(SteamUtils.GetAppID());	
		// Both callbacks fire only during SteamAPI.RunCallbacks in SteamManager.Update. That is
		// after this action has already finished. They are made on the first entry only, so later
		// entries don't add handlers.
		if (_userStatsStored == null) {
			_userStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
			_userAchievementStored = Callback<UserAchievementStored_t>.Create(OnUserAchievementStored);
		}

		// Setup other class members
		_requestedStats = false;
		_statsValid = false;

		if (ResetThisAchievement) { 
			SteamUserStats.ClearAchievement (AchievementName.Value); 
			UnityEngine.Debug.Log ("Achievement " + AchievementName.Value + " has been reset."); 
		} else {
			SteamUserStats.SetAchievement(AchievementName.Value);
		}


		// Set and Clear change only the local copy; StoreStats sends it to Steam.
		SteamUserStats.StoreStats();

		Finish ();
	}


	private void OnUserAchievementStored(UserAchievementStored_t callback) {
		// we may get callbacks for other games' stats arriving, ignore them
		if ((ulong)_gameID == callback.m_nGameID) {
			// A max progress of 0 marks a full unlock; other values report progress toward it.
			if (callback.m_nMaxProgress == 0) {
				UnityEngine.Debug.Log ("Achievement '" + callback.m_rgchAchievementName + "' unlocked!");
			} else {
				UnityEngine.Debug.Log ("Achievement '" + callback.m_rgchAchievementName + "' progress callback, (" + callback.m_nCurProgress + "," + callback.m_nMaxProgress + ")");
			}
		}
	}

	private void OnUserStatsStored(UserStatsStored_t callback) {
		// we may get callbacks for other games' stats arriving, ignore them
		if ((ulong)_gameID == callback.m_nGameID) {
			if (EResult.k_EResultOK == callback.m_eResult) {
			} else if (EResult.k_EResultInvalidParam == callback.m_eResult) {
				// One or more stats we set broke a constraint. They've been reverted,
				// and we should re-iterate the values now to keep in sync.
				UserStatsReceived_t test;
				test = new UserStatsReceived_t();
				test.m_eResult = EResult.k_EResultOK;
				test.m_nGameID = (ulong)_gameID;
			} else {
			}
		}
	}
}
