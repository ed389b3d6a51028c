/*
 * Base for the tests: its constructor puts the game into a fresh state before each test and hooks
 * the log, and Dispose unhooks the log and resets Host again. Log messages are split by type into
 * logs and errors, and Frames advances Host one frame at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HutongGames.PlayMaker;
using Steamworks;
using UnityEngine;
using WelneNo;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty world and a fresh game state, as a newly started game would.
/// </summary>
public abstract class World : IDisposable
{
	protected readonly List<string> logs = new List<string>();
	protected readonly List<string> errors = new List<string>();

	protected World()
	{
		Host.Reset();
		GameState.buildConfig = GameState.eBuildConfig.FULL;
		GameState.ResumeGame();
		GameState.setCurrentSavedData(null);
		// A new GUID folder per test keeps files from earlier tests out of the existence checks.
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Application.logMessageReceived += Record;
		SteamStandIn.Reset();
		// The cloud folder lies inside the test's own data folder.
		SteamStandIn.StorageFolder = Path.Combine(Application.persistentDataPath, "cloud");
		PlayMakerGlobals.Instance.Variables = new FsmVariables();
		PlayMakerGUI.HideCursor = false;
	}

	public void Dispose()
	{
		Application.logMessageReceived -= Record;
		Host.Reset();
	}

	void Record(string condition, string stackTrace, LogType type)
	{
		(type == LogType.Error ? errors : logs).Add(condition);
	}

	protected static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			Host.RunFrame();
		}
	}

	protected static T Make<T>(string name) where T : Component
	{
		return new GameObject(name).AddComponent<T>();
	}
}
