/*
 * Clears Steam achievements from a component whose public methods can be called, for example, from
 * UI. One method clears a fixed list of fourteen IDs and the other clears a single named ID; each
 * then calls StoreStats. Both do nothing outside FULL builds.
 */
using UnityEngine;
using WelneNo;
using UnityEngine.UI;
using Steamworks;


public class ResetAllAchievements : MonoBehaviour {

	void Start () {
	}

	void Update () {
	}
	
	public void resetAllAchievements () {
		if (WelneNo.GameState.GetBuildConfig () != WelneNo.GameState.eBuildConfig.FULL) {
			return;
		}
		if (!SteamManager.Initialized) {
			return;
		}
		// The list covers SU_ACH_000 through SU_ACH_013 only; any other achievement stays as it
		// is.
		SteamUserStats.ClearAchievement("SU_ACH_000");
		SteamUserStats.ClearAchievement("SU_ACH_001");
		SteamUserStats.ClearAchievement("SU_ACH_002");
		SteamUserStats.ClearAchievement("SU_ACH_003");
		SteamUserStats.ClearAchievement("SU_ACH_004");
		SteamUserStats.ClearAchievement("SU_ACH_005");
		SteamUserStats.ClearAchievement("SU_ACH_006");
		SteamUserStats.ClearAchievement("SU_ACH_007");
		SteamUserStats.ClearAchievement("SU_ACH_008");
		SteamUserStats.ClearAchievement("SU_ACH_009");
		SteamUserStats.ClearAchievement("SU_ACH_010");
		SteamUserStats.ClearAchievement("SU_ACH_011");
		SteamUserStats.ClearAchievement("SU_ACH_012");
		SteamUserStats.ClearAchievement("SU_ACH_013");
		
		// ClearAchievement changes only the local copy of the stats; StoreStats is the call that
		// sends the change to Steam.
		SteamUserStats.StoreStats();
		
		Debug.LogWarning ("All Steam Achievements reset!");
	}


	public void resetAchievement (string ach) {
		if (WelneNo.GameState.GetBuildConfig () != WelneNo.GameState.eBuildConfig.FULL) {
			return;
		}
		// A null name only logs a warning, but an empty string is still passed to Steam.
		if (ach != null) {
			SteamUserStats.ClearAchievement (ach);
			SteamUserStats.StoreStats ();
			Debug.LogWarning ("Cleared achievement " + ach + ".");
		} else {
			Debug.LogWarning("Error - enter an achievement name.");
		}
	}
}
