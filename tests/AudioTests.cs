/*
 * Drives the game's FMOD audio actions and components through PlayMaker state machines built in
 * code, then runs frames and checks playback, pause and parameter values on the event instances.
 * Small builders assemble states, emitters and parameter refs. Wav writes line files into the
 * audio table folder under the keys the dialogue tests name. Each test sets up its machine or
 * components, advances frames with Frames and sends events where it needs to. It then asserts on
 * the machine's active state and on the instances, at times reading a dialogue action's private
 * instance by reflection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using FMOD.Studio;
using FMODUnity;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using WelneNo;
using Xunit;

public class AudioTests : World
{
	/// <summary>
	/// Builds a PlayMakerFSM on its own object with exactly these states; machine variables, where
	/// a test needs them, are set on fsm.Fsm.Variables afterwards.
	/// </summary>
	static PlayMakerFSM Fsm(params FsmState[] states)
	{
		PlayMakerFSM fsm = Make<PlayMakerFSM>("fsm");
		fsm.Fsm.States = states;
		return fsm;
	}

	/// <summary>A state with one action (or none) and transitions written "EVENT>State".</summary>
	static FsmState State(string name, FsmStateAction action, params string[] transitions)
	{
		// Each transition string is split at '>': "FINISHED>Done" gives event FINISHED and target
		// Done. A string without '>' throws IndexOutOfRangeException, and text after a second '>'
		// is dropped.
		return new FsmState
		{
			Name = name,
			Actions = action == null ? new FsmStateAction[0] : new[] { action },
			Transitions = Array.ConvertAll(transitions, t => new FsmTransition { EventName = t.Split('>')[0], ToState = t.Split('>')[1] })
		};
	}

	/// <summary>
	/// Sets the length and one-shot flag on the description got for this path, then makes an
	/// emitter on an object named after the path and points its Event there; a length of 0 is left
	/// when a test gives none.
	/// </summary>
	static StudioEventEmitter Emitter(string path, float length = 0f, bool oneshot = false)
	{
		EventDescription description = RuntimeManager.GetEventDescription(path);
		description.Length = length;
		description.Oneshot = oneshot;
		StudioEventEmitter emitter = Make<StudioEventEmitter>(path);
		emitter.Event = path;
		return emitter;
	}

	static FsmString Str(string value) => new FsmString { Value = value };

	static FSMParamRef Ref(string name, NamedVariable variable) => new FSMParamRef { Name = Str(name), Value = new FsmVar { NamedVar = variable } };

	/// <summary>
	/// Fails the test unless getParameterValue returns OK, so a parameter that was never set shows
	/// up as a failed result rather than as some value read back.
	/// </summary>
	static float Param(EventInstance instance, string name)
	{
		float value;
		Assert.Equal(FMOD.RESULT.OK, instance.getParameterValue(name, out value));
		return value;
	}

	static PLAYBACK_STATE Playback(EventInstance instance)
	{
		PLAYBACK_STATE state;
		instance.getPlaybackState(out state);
		return state;
	}

	static bool Paused(EventInstance instance)
	{
		bool paused;
		instance.getPaused(out paused);
		return paused;
	}

	/// <summary>The instance a dialogue action keeps to itself.</summary>
	static EventInstance InstanceOf(FsmStateAction action) =>
		(EventInstance)action.GetType().GetField("instance", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(action);

	/// <summary>An 8 kHz 8-bit mono PCM WAV in the audio table folder.</summary>
	static void Wav(string key, float seconds)
	{
		// On every call, the runtime's audio table folder is pointed at a table folder under
		// persistentDataPath; the file is named key + ".wav", the same key the dialogue tests give
		// as audioClip.
		string folder = RuntimeManager.AudioTableFolder = Path.Combine(Application.persistentDataPath, "table");
		Directory.CreateDirectory(folder);
		// Data size in bytes: 8000 one-byte samples a second, so 0.1 s gives 800 and 5 s gives
		// 40000.
		int size = (int)(8000 * seconds);
		using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(folder, key + ".wav"))))
		{
			w.Write(Encoding.ASCII.GetBytes("RIFF"));
			// RIFF chunk size: the 4-byte WAVE tag, the 8-byte fmt header, its 16-byte body and
			// the 8-byte data header make 36, plus the samples; 836 for 0.1 s.
			w.Write(36 + size);
			w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
			// fmt body: size 16, format 1 (PCM), 1 channel, 8000 samples a second, byte rate 8000
			// (rate × 1 channel × 1 byte), block align 1 and 8 bits per sample.
			w.Write(16);
			w.Write((short)1);
			w.Write((short)1);
			w.Write(8000);
			w.Write(8000);
			w.Write((short)1);
			w.Write((short)8);
			w.Write(Encoding.ASCII.GetBytes("data"));
			w.Write(size);
			// The sample bytes are all zero; the tests depend only on the duration they give.
			w.Write(new byte[size]);
		}
	}

	[Fact]
	public void PlayFMODEventPlaysWithItsParamsWaitsForTheSoundAndStopsOnExit()
	{
		// A half-second event; with awaitSoundFinished the state is expected to wait for the sound
		// before it finishes.
		StudioEventEmitter emitter = Emitter("event:/music", 0.5f);
		PlayFMODEvent play = new PlayFMODEvent
		{
			EventGO = emitter.gameObject, sendParams = true, awaitSoundFinished = true, stopSoundOnExit = true,
			Params = new[] { new ParamRef { Name = "mood", Value = 2f } }
		};
		PlayMakerFSM fsm = Fsm(State("Play", play, "FINISHED>Done", "SKIP>Done"), State("Done", null, "AGAIN>Play"));
		// Two frames in, the event is playing and mood has arrived as 2. After 22 frames in total
		// the state still waits; by 37 it has taken FINISHED to Done.
		Frames(2);
		Assert.Equal(PLAYBACK_STATE.PLAYING, Playback(emitter.instance));
		Assert.Equal(2f, Param(emitter.instance, "mood"));
		Frames(20);
		Assert.Equal("Play", fsm.Fsm.ActiveStateName);
		Frames(15);
		Assert.Equal("Done", fsm.Fsm.ActiveStateName);

		// Re-entering Play starts the sound again. SKIP leaves the state, and with stopSoundOnExit
		// the sound is already STOPPED when SendEvent returns, before any frame runs.
		fsm.SendEvent("AGAIN");
		Frames(2);
		Assert.Equal(PLAYBACK_STATE.PLAYING, Playback(emitter.instance));
		fsm.SendEvent("SKIP");
		Assert.Equal(PLAYBACK_STATE.STOPPED, Playback(emitter.instance));
	}

	[Fact]
	public void PlayFMODEvent2SendsFsmVariablesAndFinishesAtOnce()
	{
		// No length is set and nothing is awaited, so the state is expected in Done within two
		// frames while the event keeps playing.
		StudioEventEmitter emitter = Emitter("event:/ambience");
		FsmBool night = new FsmBool("night") { Value = true };
		FsmInt level = new FsmInt("level") { Value = 3 };
		PlayFMODEvent2 play = new PlayFMODEvent2 { EventGO = emitter.gameObject, sendParams = true, Params = new[] { Ref("night", night), Ref("level", level) } };
		PlayMakerFSM fsm = Fsm(State("Play", play, "FINISHED>Done"), State("Done", null));
		// The refs point at these variables, which are also registered on the machine; the true
		// bool is expected to arrive as 1 and the int 3 as 3.
		fsm.Fsm.Variables = new FsmVariables { BoolVariables = new[] { night }, IntVariables = new[] { level } };
		Frames(2);
		Assert.Equal("Done", fsm.Fsm.ActiveStateName);
		Assert.Equal(PLAYBACK_STATE.PLAYING, Playback(emitter.instance));
		Assert.Equal(1f, Param(emitter.instance, "night"));
		Assert.Equal(3f, Param(emitter.instance, "level"));
	}

	[Fact]
	public void FsmPausesResumesAndStopsAnEmitter()
	{
		StudioEventEmitter emitter = Emitter("event:/radio");
		GameObject go = emitter.gameObject;
		// Idle waits for GO, and Pause, Resume and Stop each move on through FINISHED; the checks
		// below expect one state per frame after GO.
		PlayMakerFSM fsm = Fsm(State("Idle", null, "GO>Pause"), State("Pause", new PauseResumeFMODEvent { EventGO = go }, "FINISHED>Resume"),
			State("Resume", new PauseResumeFMODEvent { EventGO = go, TogglePause = false }, "FINISHED>Stop"), State("Stop", new StopFMODEvent { EventGO = go }));
		// The emitter is started directly and its instance kept, so the instance can still be
		// checked after Stop clears emitter.instance.
		emitter.Play();
		EventInstance sound = emitter.instance;
		Frames(1);
		// Pause is entered inside SendEvent, so the sound is paused before any frame runs.
		fsm.SendEvent("GO");
		Assert.True(Paused(sound));
		Frames(1);
		Assert.False(Paused(sound));
		Assert.Equal(PLAYBACK_STATE.PLAYING, Playback(sound));
		Frames(1);
		Assert.Null(emitter.instance);
		// Stop has cleared the emitter's instance; the old handle is expected to be invalid by the
		// next frame.
		Frames(1);
		Assert.False(sound.isValid());
	}

	[Fact]
	public void SetFMODEventParameterSendsOnceOrEveryFrame()
	{
		StudioEventEmitter emitter = Emitter("event:/engine");
		FsmFloat rpm = new FsmFloat("rpm") { Value = 1f };
		FsmBool gear = new FsmBool("gear") { Value = true };
		// Three actions in one state: rpm is sent every frame (EveryFrame left at its default),
		// gear only on entry, and the third targets an object without an emitter, which must log
		// no error.
		PlayMakerFSM fsm = Fsm(new FsmState
		{
			Name = "Set",
			Actions = new FsmStateAction[]
			{
				new SetFMODEventParameter { EventGO = emitter.gameObject, Parameters = new[] { Ref("rpm", rpm) } },
				new SetFMODEventParameter { EventGO = emitter.gameObject, EveryFrame = false, Parameters = new[] { Ref("gear", gear) } },
				new SetFMODEventParameter { EventGO = new GameObject("no emitter"), Parameters = new[] { Ref("rpm", rpm) } }
			}
		});
		fsm.Fsm.Variables = new FsmVariables { FloatVariables = new[] { rpm }, BoolVariables = new[] { gear } };
		emitter.Play();
		Frames(1);
		Assert.Equal(1f, Param(emitter.instance, "rpm"));
		Assert.Equal(1f, Param(emitter.instance, "gear"));
		// After these changes rpm follows to 5, while gear keeps the 1 that was sent for true on
		// entry.
		rpm.Value = 5f;
		gear.Value = false;
		Frames(1);
		Assert.Equal(5f, Param(emitter.instance, "rpm"));
		Assert.Equal(1f, Param(emitter.instance, "gear"));
		Assert.Empty(errors);
	}

	[Fact]
	public void PlayDialoguePlaysItsLineOncePausesWithTheGameAndWaitsItsDelay()
	{
		Wav("line1", 0.1f);
		// A 0.1-second line with TriggerOnce, and with EnableDelay and time 0.5, so the state is
		// expected to finish well after the line ends rather than with it.
		PlayDialogue talk = new PlayDialogue { ProgSoundEvent = Str("event:/dialogue"), audioClip = Str("line1"), TriggerOnce = true, EnableDelay = true, time = 0.5f };
		PlayMakerFSM fsm = Fsm(State("Talk", talk, "FINISHED>Done"), State("Done", null, "AGAIN>Talk"));
		Frames(3);
		EventInstance sound = InstanceOf(talk);
		Assert.True(talk.IsPlaying());
		// While the game is paused the instance is paused too, and 30 frames don't use up the
		// line. After resuming, 10 frames end it, but the state stays in Talk until 30 more frames
		// have run.
		GameState.PauseGame();
		Frames(30);
		Assert.True(Paused(sound));
		Assert.True(talk.IsPlaying());
		GameState.ResumeGame();
		Frames(10);
		Assert.False(talk.IsPlaying());
		Assert.Equal("Talk", fsm.Fsm.ActiveStateName);
		Frames(30);
		Assert.Equal("Done", fsm.Fsm.ActiveStateName);

		// With TriggerOnce set, re-entering the state plays nothing.
		fsm.SendEvent("AGAIN");
		Frames(1);
		Assert.False(talk.IsPlaying());
		Assert.False(sound.isValid()); // the first entry's instance is released, not left behind
	}

	[Fact]
	public void PlayDialogue2SendsFsmVariablesRawOrAsChangeAndFinishesWithItsLine()
	{
		Wav("line2", 0.1f);
		FsmBool loud = new FsmBool("loud") { Value = true };
		FsmInt steps = new FsmInt("steps") { Value = 10 };
		// loud is sent as it is, true as 1 and false as 0. steps is sent as pace with useDiff: it
		// reads 0 at first, and 2 after steps goes from 10 to 12, the change between frames.
		PlayDialogue2 talk = new PlayDialogue2
		{
			ProgSoundEvent = Str("event:/dialogue"), audioClip = Str("line2"),
			Variables = new[] { new Variable { PlaymakerVarName = "loud", FMODParamName = "loud" }, new Variable { PlaymakerVarName = "steps", FMODParamName = "pace", useDiff = true } }
		};
		PlayMakerFSM fsm = Fsm(State("Talk", talk, "FINISHED>Done", "SKIP>Done"), State("Done", null, "AGAIN>Talk"));
		fsm.Fsm.Variables = new FsmVariables { BoolVariables = new[] { loud }, IntVariables = new[] { steps } };
		talk.stateMachine = fsm;
		Frames(2);
		EventInstance sound = InstanceOf(talk);
		Assert.Equal(1f, Param(sound, "loud"));
		Assert.Equal(0f, Param(sound, "pace"));
		steps.Value = 12;
		loud.Value = false;
		Frames(1);
		Assert.Equal(0f, Param(sound, "loud"));
		Assert.Equal(2f, Param(sound, "pace"));
		Assert.Equal("Talk", fsm.Fsm.ActiveStateName);
		// The 0.1-second line finishes the state: Done is expected six frames after the last
		// check, with no extra delay.
		Frames(6);
		Assert.Equal("Done", fsm.Fsm.ActiveStateName);

		// Entered again, even before its line has ended: each entry releases the instance before it,
		// and the stopped line doesn't end the entry that follows.
		fsm.SendEvent("AGAIN");
		Frames(1);
		EventInstance second = InstanceOf(talk);
		// SKIP then AGAIN with no frame between, so the second entry's line is still running when
		// the third entry starts.
		fsm.SendEvent("SKIP");
		fsm.SendEvent("AGAIN");
		Frames(2);
		Assert.False(sound.isValid());
		Assert.False(second.isValid());
		Assert.True(talk.IsPlaying());
		Assert.Equal("Talk", fsm.Fsm.ActiveStateName);
	}

	[Fact]
	public void SceneLoadStopsBothDialogues()
	{
		// A five-second line keeps both dialogues playing when the load begins.
		Wav("line3", 5f);
		PlayDialogue talk = new PlayDialogue { ProgSoundEvent = Str("event:/dialogue"), audioClip = Str("line3") };
		PlayDialogue2 talk2 = new PlayDialogue2 { ProgSoundEvent = Str("event:/dialogue"), audioClip = Str("line3"), Variables = new Variable[0] };
		PlayMakerFSM fsm = Fsm(new FsmState { Name = "Talk", Actions = new FsmStateAction[] { talk, talk2 } });
		talk2.stateMachine = fsm;
		Frames(2);
		EventInstance sound = InstanceOf(talk), sound2 = InstanceOf(talk2);
		Assert.True(talk.IsPlaying() && talk2.IsPlaying());
		// One frame after the load starts, the instances of both actions are expected to be
		// released.
		GameState.BeginSceneLoadAsync();
		Frames(1);
		Assert.False(sound.isValid());
		Assert.False(sound2.isValid());
	}

	[Fact]
	public void DialogueWithoutItsLineOrEventPlaysNothing()
	{
		Wav("line4", 0.1f);
		// The dialogue event is given a 0.2-second length. The action whose key has no file still
		// reports playing and leaves its state within 17 frames, while the one with an empty event
		// path never plays.
		RuntimeManager.GetEventDescription("event:/dialogue").Length = 0.2f;
		PlayDialogue missing = new PlayDialogue { ProgSoundEvent = Str("event:/dialogue"), audioClip = Str("nokey") };
		PlayDialogue empty = new PlayDialogue { ProgSoundEvent = Str(""), audioClip = Str("line4") };
		PlayMakerFSM fsm = Fsm(State("Missing", missing, "FINISHED>Empty"), State("Empty", empty));
		Frames(2);
		Assert.True(missing.IsPlaying());
		Frames(15);
		Assert.Equal("Empty", fsm.Fsm.ActiveStateName);
		Assert.False(empty.IsPlaying());
	}

	[Fact]
	public void StateChangePlaysTheEmitterWithTheMatchingParameters()
	{
		// A one-shot emitter with no length; the watcher plays it when door matches a target
		// value, with that target's parameters.
		StudioEventEmitter emitter = Emitter("event:/door", 0f, true);
		FsmInt door = new FsmInt("door");
		PlayMakerFSM fsm = Fsm();
		fsm.Fsm.Variables = new FsmVariables { IntVariables = new[] { door } };
		PlayFMODEventOnStateChange watch = Make<PlayFMODEventOnStateChange>("watch");
		watch.stateMachine = fsm;
		watch.FMODEmitterGO = emitter.gameObject;
		watch.VariableName = "door";
		watch.TargetValues = new[]
		{
			new PlayFMODEventOnStateChange.TargetValue { targetValue = 1, FMODParameters = new[] { new ParamRef { Name = "open", Value = 1f } } },
			new PlayFMODEventOnStateChange.TargetValue { targetValue = 2, FMODParameters = new[] { new ParamRef { Name = "open", Value = 0f } } }
		};
		// door starts at 0, which matches no target, so nothing plays. At 1 the emitter plays with
		// open 1, and the next frame keeps the same instance. The change to 2 starts a new
		// instance with open 0.
		Frames(2);
		Assert.Null(emitter.instance);
		door.Value = 1;
		Frames(1);
		EventInstance first = emitter.instance;
		Assert.Equal(1f, Param(first, "open"));
		Frames(1);
		Assert.Same(first, emitter.instance);
		door.Value = 2;
		Frames(1);
		Assert.NotSame(first, emitter.instance);
		Assert.Equal(0f, Param(emitter.instance, "open"));
	}

	[Fact]
	public void ParameterComponentsSendEveryFrame()
	{
		StudioEventEmitter emitter = Emitter("event:/wind");
		SetFMODEventParameterMono fixedParams = Make<SetFMODEventParameterMono>("fixed");
		fixedParams.EventGO = emitter.gameObject;
		fixedParams.Parameters = new[] { new ParamRef { Name = "gust", Value = 0.5f } };
		FsmFloat speed = new FsmFloat("speed") { Value = 3f };
		FsmInt steps = new FsmInt("steps") { Value = 4 };
		PlayMakerFSM fsm = Fsm();
		fsm.Fsm.Variables = new FsmVariables { FloatVariables = new[] { speed }, IntVariables = new[] { steps } };
		SetFMODParameterByFSM byFsm = Make<SetFMODParameterByFSM>("byFsm");
		byFsm.stateMachine = fsm;
		byFsm.FMODEmitterGO = emitter.gameObject;
		byFsm.Variables = new[] { new Variable { PlaymakerVarName = "speed", FMODParamName = "speed" }, new Variable { PlaymakerVarName = "steps", FMODParamName = "pace", useDiff = true } };
		// Components whose emitter object is left unset send nothing and throw nothing.
		Make<SetFMODEventParameterMono>("unset").Parameters = fixedParams.Parameters;
		Make<SetFMODParameterByFSM>("unset").Variables = new Variable[0];
		// One frame runs before the emitter plays; the parameters below are read on the frame
		// after Play.
		Frames(1);
		emitter.Play();
		Frames(1);
		// pace is sent with useDiff: 4 here, then 2 after steps goes from 4 to 6.
		Assert.Equal(0.5f, Param(emitter.instance, "gust"));
		Assert.Equal(3f, Param(emitter.instance, "speed"));
		Assert.Equal(4f, Param(emitter.instance, "pace"));
		// Changing the shared ParamRef in place is picked up on the next frame.
		fixedParams.Parameters[0].Value = 0.8f;
		speed.Value = 6f;
		steps.Value = 6;
		Frames(1);
		Assert.Equal(0.8f, Param(emitter.instance, "gust"));
		Assert.Equal(6f, Param(emitter.instance, "speed"));
		Assert.Equal(2f, Param(emitter.instance, "pace"));
		// While the game is paused the FSM-driven component sends nothing, so speed stays at 6
		// although the variable is now 9.
		GameState.PauseGame();
		speed.Value = 9f;
		Frames(1);
		Assert.Equal(6f, Param(emitter.instance, "speed"));
		Assert.Empty(errors);
	}
}
