using UnityEngine;
using System.Xml.Serialization;
using HutongGames.PlayMaker;

/// <summary>
/// Writes level progress and score into the current saved data and then to the save file.
/// </summary>
[HutongGames.PlayMaker.Tooltip("Saves data from FSM variables to disk.")]
public class SaveDataToDisk : WelneNo.PausableFSMStateAction
{
	[HutongGames.PlayMaker.Tooltip("Player's level progress.")]
	public FsmInt LevelProgress;
	[HutongGames.PlayMaker.Tooltip("Player's score.")]
	public FsmInt Score;

	public override void _OnEnter()
	{
		//only save data in release build
		if (WelneNo.GameState.GetBuildConfig() != WelneNo.GameState.eBuildConfig.RELEASE)
		{
			Finish();
			return;
		}

		// Relies on LoadSavedDataFromDisk having set the current saved data earlier in a release
		// run.
		WelneNo.SavedData currentData = WelneNo.GameState.getCurrentSavedData();

		//update current data with game progress
		currentData.setProgress(LevelProgress.Value);
		currentData.setScoreAbsolute(Score.Value);

		//save to disk
		WelneNo.Serialisation.SaveDataToDisk(currentData, WelneNo.GameState.SaveGameFilePath);

		//update FSM var from the current data
		LevelProgress.Value = currentData.getProgress();
		Score.Value = currentData.getScore();

		Finish();
	}
}
