/*
 * Runs the game's Steam-facing components and PlayMaker actions through simulated frames, then
 * checks saves, stats, achievements and leaderboards. Each test creates a SteamManager object
 * through reflection and wires actions into small FSMs built with Fsm, State and Waiting. It
 * advances frames with Frames and asserts on FSM state, UI text, save files and the captured logs.
 * World's constructor runs before this class's constructor, so game state, folders and
 * SteamStandIn are reset before SteamManager's statics are cleared. Post switches the signed-in
 * account only for one upload and restores it afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using WelneNo;
using Xunit;

public class SteamTests : World
{
	/// <summary>
	/// The cloud save is read back under this name, and its file lies at
	/// StorageFolder/AccountId/CloudFile, as the first test checks.
	/// </summary>
	const string CloudFile = "StoriesUntoldSaveGame.dat";
	/// <summary>
	/// SteamManager is looked up by name in the assembly that holds GetSteamUser, so the tests can
	/// create and reset it without naming the type.
	/// </summary>
	static readonly Type Manager = typeof(GetSteamUser).Assembly.GetType("SteamManager");

	public SteamTests()
	{
		// Each test is a fresh game process: SteamManager keeps its session flags in statics.
		Manager.GetField("s_EverInialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		// Both statics are cleared before any manager exists, since the first test relies on a
		// second manager being treated as a duplicate of the one it created.
		Manager.GetField("s_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	/// <summary>The scene's persistent SteamManager object (the class is internal to the game).</summary>
	static GameObject Steam()
	{
		// The component is added by type, because the class cannot be named in code here.
		return new GameObject("SteamManager", Manager);
	}

	static PlayMakerFSM Fsm(string name, params FsmState[] states)
	{
		PlayMakerFSM fsm = Make<PlayMakerFSM>(name);
		fsm.Fsm.States = states;
		return fsm;
	}

	static FsmState State(string name, string onFinished, params FsmStateAction[] actions)
	{
		// A null onFinished makes a final state with no transitions, so the FSM rests there;
		// otherwise FINISHED leads on, e.g. State("Save", "Done", …) moves to Done once its
		// actions finish.
		FsmTransition[] transitions = onFinished == null ? new FsmTransition[0] : new[] { new FsmTransition { EventName = "FINISHED", ToState = onFinished } };
		return new FsmState { Name = name, Actions = actions, Transitions = transitions };
	}

	static FsmState Waiting(string name, string eventName, string toState)
	{
		// A state with no actions that waits for the test to send eventName, e.g. "LOAD" moving
		// Idle to Load.
		return new FsmState { Name = name, Transitions = new[] { new FsmTransition { EventName = eventName, ToState = toState } } };
	}

	static FsmGameObject Var(Component c)
	{
		// A null component yields a variable with a null Value, which is how the tests pass "no
		// status text".
		return new FsmGameObject { Value = c == null ? null : c.gameObject };
	}

	/// <summary>An account signs in, posts its score to "High Score" and the player signs back in.</summary>
	static void Post(ulong account, string name, int score)
	{
		SteamLeaderboard_t board = default(SteamLeaderboard_t);
		CallResult<LeaderboardFindResult_t> find = new CallResult<LeaderboardFindResult_t>();
		find.Set(SteamUserStats.FindLeaderboard("High Score"), (r, io) => board = r.m_hSteamLeaderboard);
		// Running callbacks here delivers the find result, so board holds the found handle before
		// the upload instead of its default.
		SteamAPI.RunCallbacks();
		ulong me = SteamStandIn.AccountId;
		string myName = SteamStandIn.PersonaName;
		try
		{
			SteamStandIn.AccountId = account;
			SteamStandIn.PersonaName = name;
			// KeepBest means a lower later score for the same account leaves the earlier one,
			// which the leaderboard test relies on (500 against 800).
			SteamUserStats.UploadLeaderboardScore(board, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score, null, 0);
		}
		finally
		{
			// Restored in finally so later Steam calls in the test run as the player even if the
			// upload throws.
			SteamStandIn.AccountId = me;
			SteamStandIn.PersonaName = myName;
		}
	}

	[Fact]
	public void SteamManagerRunsCallbacksAndSavesToTheCloudOrElseTheDisk()
	{
		GameObject manager = Steam();
		int received = 0;
		// The count starts at 0 and becomes 1 only once the manager runs callbacks during the
		// frame that follows.
		Callback<UserStatsReceived_t> heard = Callback<UserStatsReceived_t>.Create(r => received++);
		Assert.True(SteamUserStats.RequestCurrentStats());
		Frames(1);
		Assert.Equal(1, received);

		SavedData data = GameState.getCurrentSavedData();
		string cloud = SteamStandIn.StorageFolder, offline = Path.Combine(Application.persistentDataPath, "offline");
		// The path now exists as an empty file, so nothing can be stored beneath it as a folder.
		File.WriteAllText(offline, "");
		// A file where the cloud folder should be: the cloud write fails, so the disk takes the save.
		SteamStandIn.StorageFolder = offline;
		data.setProgress(2);
		GameState.BeginSceneLoadAsync();
		Assert.Equal(2, Serialisation.LoadDataFromDisk(GameState.SaveGameFilePath).getProgress());

		// The scene brings its own manager again: the duplicate goes, and a scene load saves once.
		Steam();
		Frames(1);
		// Cleared so the count below covers only this scene load's messages.
		logs.Clear();
		SteamStandIn.StorageFolder = cloud;
		data.setProgress(4);
		GameState.BeginSceneLoadAsync();
		Assert.Equal(1, logs.Count(l => l == "Saving preferences (steam)..."));
		bool read;
		Assert.Equal(4, Serialisation.LoadDataFromSteamCloud(CloudFile, out read).getProgress());
		// The cloud save succeeded, so the disk still holds the earlier 2 while the cloud holds 4.
		Assert.Equal(2, Serialisation.LoadDataFromDisk(GameState.SaveGameFilePath).getProgress());

		data.setProgress(6);
		// Progress 6 is set before the original manager is destroyed, and after one frame it is
		// found in the cloud folder's file, read with the disk loader.
		UnityEngine.Object.Destroy(manager);
		Frames(1);
		Assert.Equal(6, Serialisation.LoadDataFromDisk(Path.Combine(cloud, SteamStandIn.AccountId.ToString(), CloudFile)).getProgress());
		Assert.Equal("", SteamFriends.GetPersonaName());
		// Keeps the callback object reachable until the frames above have run.
		GC.KeepAlive(heard);
	}

	[Fact]
	public void OtherBuildsLeaveSteamAlone()
	{
		GameState.buildConfig = GameState.eBuildConfig.NonSteam;
		Steam();
		PlayMakerFSM fsm = Fsm("save",
			State("Save", "Done", new SaveDataToSteamCloud { LevelProgress = new FsmInt { Value = 3 }, Score = new FsmInt() }),
			State("Done", null));
		// Two frames let Save run its action and move on to Done.
		Frames(2);
		GameState.BeginSceneLoadAsync();
		Assert.Equal("Done", fsm.Fsm.ActiveStateName);
		Assert.Equal("", SteamFriends.GetPersonaName());
		// Under NonSteam neither the disk save file nor the storage folder is created.
		Assert.False(File.Exists(GameState.SaveGameFilePath));
		Assert.False(Directory.Exists(SteamStandIn.StorageFolder));

		// A full build with Steam not running: the cloud actions finish without it.
		GameState.buildConfig = GameState.eBuildConfig.FULL;
		ulong me = SteamStandIn.AccountId;
		SteamStandIn.AccountId = 0;
		try
		{
			fsm = Fsm("cloud",
				State("Cloud", "Done", new SaveDataToSteamCloud { LevelProgress = new FsmInt(), Score = new FsmInt() },
					new LoadDataFromSteamCloud { LevelProgress = new FsmInt(), Score = new FsmInt(), SubtitlesEnabled = new FsmBool() }),
				State("Done", null));
			Frames(2);
			Assert.Equal("Done", fsm.Fsm.ActiveStateName);
		}
		finally
		{
			// Restored even if an assertion above fails.
			SteamStandIn.AccountId = me;
		}
	}

	[Fact]
	public void GetSteamUserFillsTheFsmVariablesAndTheTestLogsTheName()
	{
		Steam();
		FsmString name = new FsmString("userName");
		FsmInt id = new FsmInt("userId");
		PlayMakerFSM fsm = Fsm("user", State("Get", "Done", new GetSteamUser { SteamUserName = name, SteamID = id }), State("Done", null));
		// Registering the same variable objects lets FindFsmString and FindFsmInt return what the
		// action wrote.
		fsm.Fsm.Variables = new FsmVariables { StringVariables = new[] { name }, IntVariables = new[] { id } };
		Make<GetUserNameTest>("name test");
		Frames(1);
		Assert.Equal("Done", fsm.Fsm.ActiveStateName);
		Assert.Equal("Player", fsm.FsmVariables.FindFsmString("userName").Value);
		// AccountId is a ulong and the FSM int holds only its low 32 bits, hence the unchecked
		// cast.
		Assert.Equal(unchecked((int)SteamStandIn.AccountId), fsm.FsmVariables.FindFsmInt("userId").Value);
		Assert.Contains("Player", logs);
	}

	[Fact]
	public void PostStatsStoresTheBestScoreOnHardOnlyAndGetStatsReadsItBack()
	{
		Steam();
		// Builds an FSM that posts through PostStats, then reads the best score back through
		// GetStats into returned.
		Func<int, int, Text, FsmInt, PlayMakerFSM> stats = (difficulty, score, status, returned) => Fsm("stats",
			State("Post", "Get", new PostStats { highScore = new FsmInt { Value = score }, gameDifficulty = new FsmInt { Value = difficulty }, statusText = Var(status) }),
			State("Get", null, new GetStats { returnedHighScore = returned }));
		Text easyStatus = Make<Text>("easy status"), status = Make<Text>("status");
		FsmInt easyBest = new FsmInt { Value = -1 }, best = new FsmInt { Value = -1 };

		// Difficulty 1 does not upload; GetStats still runs and replaces the -1 with 0.
		stats(1, 99, easyStatus, easyBest);
		Frames(3);
		Assert.Equal("Easy mode: will not upload stats to steam.", easyStatus.text);
		Assert.Equal(0, easyBest.Value);

		// Difficulty 2 uploads, so 1234 is read back.
		PlayMakerFSM hard = stats(2, 1234, status, best);
		Frames(3);
		Assert.Equal("Uploaded stats to Steam.", status.text);
		Assert.Equal(1234, best.Value);

		// PlayMaker keeps the action across entries: the next game's score is posted too.
		hard.Fsm.States[1].Transitions = new[] { new FsmTransition { EventName = "AGAIN", ToState = "Post" } };
		((PostStats)hard.Fsm.States[0].Actions[0]).highScore.Value = 2345;
		// The event leads from Get back to Post, and the raised 2345 is read back.
		hard.SendEvent("AGAIN");
		Frames(3);
		Assert.Equal(2345, best.Value);

		// With no status text on hard the score is posted all the same.
		stats(2, 3456, null, best);
		Frames(3);
		Assert.Equal(3456, best.Value);
		// The missing status text causes no error-level log.
		Assert.Empty(errors);
	}

	[Fact]
	public void AchievementsAreUnlockedLockedAndReset()
	{
		Steam();
		Func<string, bool, SetAchievementByName> set = (name, reset) => new SetAchievementByName { AchievementName = new FsmString { Value = name }, ResetThisAchievement = reset };
		// Done waits for AGAIN to run both unlocks again.
		PlayMakerFSM unlock = Fsm("unlock", State("Unlock", "Done", set("SU_ACH_000", false), set("SU_ACH_013", false)), Waiting("Done", "AGAIN", "Unlock"));
		// Steam reports an achievement as stored only when the store newly unlocks it.
		Func<string[]> unlockAgain = () =>
		{
			logs.Clear();
			unlock.SendEvent("AGAIN");
			Frames(1);
			// Distinct collapses repeated messages, so each achievement counts once per rerun.
			return logs.Where(l => l.EndsWith("unlocked!")).Distinct().ToArray();
		};
		Frames(2);
		Assert.Contains("Achievement 'SU_ACH_013' unlocked!", logs);
		// Both are already unlocked, so a rerun logs nothing.
		Assert.Empty(unlockAgain());

		Fsm("lock", State("Lock", null, set("SU_ACH_000", true)));
		Frames(1);
		// Only SU_ACH_000 was locked, so only it unlocks again.
		Assert.Equal(new[] { "Achievement 'SU_ACH_000' unlocked!" }, unlockAgain());

		ResetAllAchievements reset = Make<ResetAllAchievements>("reset");
		reset.resetAchievement("SU_ACH_013");
		Assert.Equal(new[] { "Achievement 'SU_ACH_013' unlocked!" }, unlockAgain());
		reset.resetAllAchievements();
		// After resetting all, both unlock again, in the order of the unlock state's actions.
		Assert.Equal(new[] { "Achievement 'SU_ACH_000' unlocked!", "Achievement 'SU_ACH_013' unlocked!" }, unlockAgain());
		reset.resetAchievement(null);
		// The message lands in logs, not errors, so it is logged below error level.
		Assert.Contains("Error - enter an achievement name.", logs);
	}

	[Fact]
	public void LeaderboardManagerKeepsTheBestScoreAndFillsTheTable()
	{
		Steam();
		Post(SteamStandIn.AccountId, SteamStandIn.PersonaName, 800);
		// Rivals 1001 to 1012 score 810 to 920, leaving the player's 800 thirteenth.
		for (int i = 1; i <= 12; i++)
		{
			Post(1000 + (ulong)i, "Rival" + i, 800 + 10 * i);
		}
		Func<int, int, Text, RectTransform, GameObject, PlayMakerFSM> board = (difficulty, score, status, content, row) => Fsm("board", State("Board", null,
			new LeaderboardManager { HighScore = new FsmInt { Value = score }, gameDifficulty = new FsmInt { Value = difficulty }, statusText = Var(status), LeaderBoardContent = Var(content), LeaderBoardRow = new FsmGameObject { Value = row } }));
		Text easyStatus = Make<Text>("easy status"), status = Make<Text>("status");
		board(1, 5000, easyStatus, null, null);
		Frames(2);
		// Had easy mode uploaded its 5000, the player's row below would show it.
		Assert.Equal("Easy mode: will not upload score to leaderboard.", easyStatus.text);

		GameObject row = new GameObject("LeaderBoardRow", typeof(RectTransform));
		((RectTransform)row.transform).sizeDelta = new Vector2(300f, 20f);
		new GameObject("Name", typeof(Text)).transform.SetParent(row.transform);
		new GameObject("Score", typeof(Text)).transform.SetParent(row.transform);
		RectTransform content = (RectTransform)new GameObject("LeaderBoardContent", typeof(RectTransform)).transform;
		// Difficulty 3 uploads; the asserts match the ten rows being ranks 4 to 13, from Rival9's
		// 890 down to the player's 800, so Rival10's 900 is left out and the third row is Rival7
		// with 870.
		board(3, 500, status, content, row);
		Frames(3);
		Assert.Equal("Score uploaded to Steam Leaderboards.", status.text);
		Assert.Contains("User: Rival9Score: 890", logs);
		Assert.Contains("User: PlayerScore: 800", logs); // KeepBest: the 500 did not replace 800
		Assert.DoesNotContain("User: Rival10Score: 900", logs);
		Assert.Equal(10, content.childCount);
		Transform third = content.GetChild(2);
		// The asserted numbers fit a 22-unit step per row: the third row sits at -2 × 22 = -44,
		// and ten rows make 220.
		Assert.Equal(-44f, third.localPosition.y);
		Assert.Equal("Rival7", third.Find("Name").GetComponent<Text>().text);
		Assert.Equal("870", third.Find("Score").GetComponent<Text>().text);
		Assert.Equal(220f, content.sizeDelta.y);
	}

	[Fact]
	public void DownloadLBHighScoreRaisesOnlyALowerBestScore()
	{
		Steam();
		Post(SteamStandIn.AccountId, SteamStandIn.PersonaName, 1200);
		FsmInt best = new FsmInt("Best Score") { Value = 900 };
		// Made the only global int, so the component meets this variable.
		PlayMakerGlobals.Instance.Variables.IntVariables = new[] { best };
		Make<DownloadLBHighScore>("download");
		Frames(3);
		// The leaderboard's 1200 raises the global from 900.
		Assert.Equal(1200, best.Value);
		best.Value = 1500;
		Frames(1);
		// A later frame leaves 1500 in place, so the downloaded 1200 never lowers the best.
		Assert.Equal(1500, best.Value);
	}

	[Fact]
	public void SaveDataToSteamCloudAndLoadTheCloudCopyBack()
	{
		Steam();
		FsmInt progress = new FsmInt("progress") { Value = 7 }, score = new FsmInt("score") { Value = 4200 };
		FsmBool subtitles = new FsmBool { Value = true };
		// Subtitles are turned off in the current save, so the load must bring back false over the
		// FSM's true.
		GameState.getCurrentSavedData().setToggleSubtitles(false);
		PlayMakerFSM fsm = Fsm("save",
			State("Save", "Idle", new SaveDataToSteamCloud { LevelProgress = progress, Score = score }),
			Waiting("Idle", "LOAD", "Load"),
			State("Load", "Done", new LoadDataFromSteamCloud { LevelProgress = progress, Score = score, SubtitlesEnabled = subtitles }),
			State("Done", null));
		fsm.Fsm.Variables = new FsmVariables { IntVariables = new[] { progress, score } };
		// One frame saves: progress 7 goes to the disk file and score 4200 to the cloud copy.
		Frames(1);
		Assert.Equal(7, Serialisation.LoadDataFromDisk(GameState.SaveGameFilePath).getProgress());
		bool read;
		Assert.Equal(4200, Serialisation.LoadDataFromSteamCloud(CloudFile, out read).getScore());

		// An older disk copy and a fresh game state: the load must come from the cloud.
		Serialisation.SaveDataToDisk(new SavedData(), GameState.SaveGameFilePath);
		GameState.setCurrentSavedData(null);
		// With the disk copy replaced, the current data cleared and both ints zeroed, the values
		// checked below come from the cloud copy.
		progress.Value = score.Value = 0;
		// LOAD leads from Idle to Load, which finishes into Done in one frame.
		fsm.SendEvent("LOAD");
		Frames(1);
		Assert.Equal("Done", fsm.Fsm.ActiveStateName);
		Assert.Equal(7, fsm.FsmVariables.FindFsmInt("progress").Value);
		Assert.Equal(4200, fsm.FsmVariables.FindFsmInt("score").Value);
		Assert.Equal(7, GameState.getCurrentSavedData().getProgress());
		Assert.False(subtitles.Value);
	}
}
