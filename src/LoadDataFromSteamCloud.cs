/*
 * PlayMaker action that loads save data when its state is entered and pushes it into FSM variables
 * and GameState. A successful Steam Cloud read is first written to the local save path, and the
 * local file is then read back. Because of this, the disk copy is what gets used whether or not
 * the cloud read worked.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Steamworks;
using WelneNo;

[HutongGames.PlayMaker.Tooltip("Loads a save file from Steam Cloud directory and transfers data into Fsm variables.")]
public class LoadDataFromSteamCloud : PausableFSMStateAction
{
	[HutongGames.PlayMaker.Tooltip("Player's level progress.")]
	public FsmInt LevelProgress;

	[HutongGames.PlayMaker.Tooltip("Player's score.")]
	public FsmInt Score;

	[HutongGames.PlayMaker.Tooltip("Subtitles enabled / disabled.")]
	public FsmBool SubtitlesEnabled;
	public override void _OnEnter()
	{
		// Non-FULL builds and a game without Steam skip loading and finish at once.
		if (GameState.GetBuildConfig () != GameState.eBuildConfig.FULL) { Finish (); return; }
		if(!SteamManager.Initialized)
		{
			Finish();
			return;
		}
		bool cloudReadFlag = false;
		SavedData tempLoadedSave = Serialisation.LoadDataFromSteamCloud(SteamManager.SteamCloudSaveFilePath, out cloudReadFlag);
		// When the cloud read fails, the existing local file is left untouched and loaded as is.
		if (cloudReadFlag == true) {
			Serialisation.SaveDataToDisk (tempLoadedSave, GameState.SaveGameFilePath);
		}
		tempLoadedSave = Serialisation.LoadDataFromDisk (GameState.SaveGameFilePath);
		// Later saves, such as SaveDataToSteamCloud, start from the data GameState holds, so it is
		// set before the FSM values.
		GameState.setCurrentSavedData(tempLoadedSave);
		LevelProgress.Value = tempLoadedSave.getProgress();
		Score.Value = tempLoadedSave.getScore();
		SubtitlesEnabled.Value = tempLoadedSave.getToggleSubtitles();
		Finish();
	}
}
