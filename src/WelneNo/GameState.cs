using System.IO;
using UnityEngine;

namespace WelneNo
{
	public delegate void GameStateChangedEvent();

	public delegate void PauseEvent();

	public delegate void FaderValueChangeEvent(float value);

	/// <summary>
	/// The game's global state: the build flavour, playing or paused, scene loads and the current saved data.
	/// </summary>
	public static class GameState
	{
		public enum eBuildConfig { FULL, RELEASE, NonSteam }

		public enum eGameState { Playing, Paused }

		/// <summary>The build flavour, set by the host; FULL by default.</summary>
		public static eBuildConfig buildConfig = eBuildConfig.FULL;

		public static eGameState gameState { get; private set; }

		public static event GameStateChangedEvent OnPauseGame;
		public static event GameStateChangedEvent OnResumeGame;
		public static event GameStateChangedEvent OnSceneLoadAsync;

		private static SavedData currentSavedData;

		public static string SaveGameFilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "SaveGame.xml"); }
		}

		public static eBuildConfig GetBuildConfig()
		{
			return buildConfig;
		}

		public static void PauseGame()
		{
			gameState = eGameState.Paused;
			if (OnPauseGame != null)
			{
				OnPauseGame();
			}
		}

		/// <summary>Raises resume even when already playing.</summary>
		public static void ResumeGame()
		{
			gameState = eGameState.Playing;
			if (OnResumeGame != null)
			{
				OnResumeGame();
			}
		}

		public static void BeginSceneLoadAsync()
		{
			if (OnSceneLoadAsync != null)
			{
				OnSceneLoadAsync();
			}
		}

		public static SavedData getCurrentSavedData()
		{
			if (currentSavedData == null)
			{
				currentSavedData = new SavedData();
			}
			return currentSavedData;
		}

		public static void setCurrentSavedData(SavedData data)
		{
			currentSavedData = data;
		}
	}
}
