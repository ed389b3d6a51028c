/*
 * PlayMaker action that writes the FSM level progress and score into the current saved data. It
 * then saves that data to the local file and to the Steam Cloud path. Non-FULL builds, or runs
 * without Steam, finish without saving.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Steamworks;
using WelneNo;

[HutongGames.PlayMaker.Tooltip("Saves data from FSM variables to Steam Cloud local directory.")]
public class SaveDataToSteamCloud : PausableFSMStateAction
{
	[HutongGames.PlayMaker.Tooltip("Player's level progress.")]
	public FsmInt LevelProgress;

	[HutongGames.PlayMaker.Tooltip("Player's score.")]
	public FsmInt Score;
	
	public override void OnEnter()
	{
		if (GameState.GetBuildConfig () != GameState.eBuildConfig.FULL) { Finish (); return; }
		if (!SteamManager.Initialized)
		{
			Finish();
			return;
		}

		SavedData tempSave = GameState.getCurrentSavedData();
		tempSave.setProgress (LevelProgress.Value);
		tempSave.setScoreAbsolute (Score.Value);
		// for if we quit while FSM is running

		Serialisation.SaveDataToDisk (tempSave, GameState.SaveGameFilePath);

		// The local save has already happened by this point, so a failed cloud write is only
		// logged.
		if(!Serialisation.SaveDataToSteamCloud(tempSave, SteamManager.SteamCloudSaveFilePath))
		{
			Debug.Log ("SteamCloud write failed..");
		}
		Finish();
	}
}
