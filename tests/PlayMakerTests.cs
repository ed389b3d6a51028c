/*
 * Builds PlayMaker machines from hand-made states and transitions and runs them a frame at a time.
 * The tests check three custom actions: InnerOuterRange, which sorts a number into an inner, outer
 * or out-of-range event; UserInputTextLog; and the save and load actions, which touch the disk
 * only in the RELEASE build.
 */
using System.IO;
using HutongGames.PlayMaker;
using UnityEngine;
using WelneNo;
using Xunit;

public class PlayMakerTests : World
{
	static FsmTransition To(string eventName, string state)
	{
		return new FsmTransition { EventName = eventName, ToState = state };
	}

	static PlayMakerFSM Fsm(params FsmState[] states)
	{
		PlayMakerFSM fsm = Make<PlayMakerFSM>("fsm");
		fsm.Fsm.States = states;
		return fsm;
	}

	static InnerOuterRange Range(int number, FsmEventTarget target, bool everyFrame)
	{
		// Outer range 0–10 with the inner range 3–5 inside it: 4 is inner, 8 is only outer, and 12
		// is out.
		return new InnerOuterRange
		{
			Number = new FsmInt { Value = number },
			eventTarget = target,
			innerRangeEvent = new FsmEvent("INNER"),
			outerRangeEvent = new FsmEvent("OUTER"),
			outOfRangeEvent = new FsmEvent("OUT"),
			outerRange_Min = new FsmInt { Value = 0 },
			outerRange_Max = new FsmInt { Value = 10 },
			innerRange_Min = new FsmInt { Value = 3 },
			innerRange_Max = new FsmInt { Value = 5 },
			EveryFrame = everyFrame,
		};
	}

	[Fact]
	public void InnerOuterRangeSendsTheEventOfTheRangeTheNumberFallsIn()
	{
		foreach ((int number, string state) in new[] { (4, "inner"), (8, "outer"), (12, "out") })
		{
			// A fresh machine for each case; the check state's transitions turn the sent event
			// into the state name asserted below.
			PlayMakerFSM fsm = Fsm(
				new FsmState { Name = "check", Actions = new FsmStateAction[] { Range(number, null, false) },
					Transitions = new[] { To("INNER", "inner"), To("OUTER", "outer"), To("OUT", "out") } },
				new FsmState { Name = "inner" }, new FsmState { Name = "outer" }, new FsmState { Name = "out" });
			Frames(1);
			Assert.Equal(state, fsm.Fsm.ActiveStateName);
		}
	}

	[Fact]
	public void InnerOuterRangeComparesEveryFrame()
	{
		PlayMakerFSM listener = Fsm(
			new FsmState { Name = "idle", Transitions = new[] { To("OUTER", "outer") } },
			new FsmState { Name = "outer", Transitions = new[] { To("INNER", "inner") } },
			new FsmState { Name = "inner" });
		// Events go to the listener, whose states accept only OUTER and then INNER, so reaching
		// inner proves a second comparison on the next frame.
		InnerOuterRange range = Range(8, new FsmEventTarget { target = FsmEventTarget.EventTarget.FSMComponent, fsmComponent = listener }, true);
		PlayMakerFSM fsm = Fsm(new FsmState { Name = "check", Actions = new FsmStateAction[] { range } });
		Frames(1);
		Assert.Equal("outer", listener.Fsm.ActiveStateName);
		range.Number.Value = 4;
		Frames(1);
		Assert.Equal("inner", listener.Fsm.ActiveStateName);
		// The checking machine has no transitions, so it stays where it is.
		Assert.Equal("check", fsm.Fsm.ActiveStateName);
	}

	[Fact]
	public void UserInputTextLogFinishesOnEntry()
	{
		PlayMakerFSM fsm = Fsm(
			new FsmState { Name = "log", Actions = new FsmStateAction[] { new UserInputTextLog() }, Transitions = new[] { To("FINISHED", "next") } },
			new FsmState { Name = "next" });
		Frames(1);
		Assert.Equal("next", fsm.Fsm.ActiveStateName);
	}

	[Fact]
	public void ReleaseBuildSavesAndLoadsProgressScoreAndSubtitles()
	{
		GameState.buildConfig = GameState.eBuildConfig.RELEASE;
		GameState.getCurrentSavedData().setToggleSubtitles(false);
		Fsm(new FsmState { Name = "save", Actions = new FsmStateAction[] { new SaveDataToDisk { LevelProgress = new FsmInt { Value = 3 }, Score = new FsmInt { Value = 120 } } } });
		Frames(1);
		// Dropping the in-memory data forces the load to read from the file.
		GameState.setCurrentSavedData(null);

		// SubtitlesEnabled starts true, so a false value can only come from the saved file.
		LoadSavedDataFromDisk load = new LoadSavedDataFromDisk { LevelProgress = new FsmInt(), Score = new FsmInt(), SubtitlesEnabled = new FsmBool { Value = true } };
		Fsm(new FsmState { Name = "load", Actions = new FsmStateAction[] { load } });
		Frames(1);
		Assert.Equal(3, load.LevelProgress.Value);
		Assert.Equal(120, load.Score.Value);
		Assert.False(load.SubtitlesEnabled.Value);
		// Loading also installs the data as the current saved data.
		Assert.Equal(3, GameState.getCurrentSavedData().getProgress());
	}

	[Fact]
	public void OtherBuildsNeitherSaveNorLoad()
	{
		GameState.buildConfig = GameState.eBuildConfig.FULL;
		LoadSavedDataFromDisk load = new LoadSavedDataFromDisk { LevelProgress = new FsmInt { Value = 7 }, Score = new FsmInt(), SubtitlesEnabled = new FsmBool() };
		PlayMakerFSM fsm = Fsm(
			new FsmState { Name = "save", Actions = new FsmStateAction[] { new SaveDataToDisk { LevelProgress = new FsmInt { Value = 3 }, Score = new FsmInt() } },
				Transitions = new[] { To("FINISHED", "load") } },
			new FsmState { Name = "load", Actions = new FsmStateAction[] { load }, Transitions = new[] { To("FINISHED", "done") } },
			new FsmState { Name = "done" });
		// Both actions still finish, but no file is written and the load leaves 7 in place.
		Frames(2);
		Assert.Equal("done", fsm.Fsm.ActiveStateName);
		Assert.False(File.Exists(GameState.SaveGameFilePath));
		Assert.Equal(7, load.LevelProgress.Value);
	}
}
