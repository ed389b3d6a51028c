/*
 * Reads the save file into the shared game state and copies level progress, score and the
 * subtitles flag into the bound FSM variables, then finishes; outside release builds it finishes
 * at once and leaves the variables as they were.
 */
using UnityEngine;
using System.Xml.Serialization;
using HutongGames.PlayMaker;

[HutongGames.PlayMaker.Tooltip("Loads a save file from disk and transfers data into Fsm variables.")]
public class LoadSavedDataFromDisk : WelneNo.PausableFSMStateAction
{
	[HutongGames.PlayMaker.Tooltip("Player's level progress.")]
	public FsmInt LevelProgress;
	[HutongGames.PlayMaker.Tooltip("Player's score.")]
	public FsmInt Score;
	[HutongGames.PlayMaker.Tooltip("Subtitles enabled / disabled.")]
	public FsmBool SubtitlesEnabled;

	public override void _OnEnter()
	{
		//only load data in release build
		if (WelneNo.GameState.GetBuildConfig() != WelneNo.GameState.eBuildConfig.RELEASE)
		{
			Finish();
			return;
		}
		
		// SaveDataToDisk reads this same object back through getCurrentSavedData, so a later save
		// keeps whatever was loaded here.
		WelneNo.SavedData currentData = WelneNo.Serialisation.LoadDataFromDisk(WelneNo.GameState.SaveGameFilePath);

		//store new data in game state
		WelneNo.GameState.setCurrentSavedData(currentData);

		//update FSM var from disk 
		LevelProgress.Value = currentData.getProgress();
		Score.Value = currentData.getScore();
		SubtitlesEnabled.Value = currentData.getToggleSubtitles();
		
		Finish();
	}
}
