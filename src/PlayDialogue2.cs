using System;
using System.Runtime.InteropServices;
using UnityEngine;
using HutongGames.PlayMaker;
using FMODUnity;
using FMOD.Studio;
using WelneNo;

/////////////////////////////////////////////////////////////////////////////////////
/// An extended version of PlayFMODSound that has the following
/// additional features:
///  - Support for playing dialogue with programmer instruments.
///  - Delayed completion that waits for the sound to finish playing.
/////////////////////////////////////////////////////////////////////////////////////
[HutongGames.PlayMaker.Tooltip("Same as PlayDialogue, but allows per-frame updating of the instance using PM variables.")]
public class PlayDialogue2 : PausableFSMStateAction
{
	[UnityEngine.Header("Sound and Event")]

	// Object with event emitter, from which to take the event instance.
	public FsmOwnerDefault gameObject;

	// The master event containing the programmer sound
	[HutongGames.PlayMaker.Tooltip("The event containing the programmer sound")]
	public FsmString ProgSoundEvent;

	[HutongGames.PlayMaker.Tooltip("The name of the audio file to play")]
	public FsmString audioClip;

	[UnityEngine.Tooltip("Game object containing the FSM with the desired variables.")]
	public PlayMakerFSM stateMachine;

	[UnityEngine.Tooltip("Specify the name of the desired FSM. NOTE: This is only required if the gameObject contains more than one state machine.")]
	public string FSMName = "";

	// The variables that can be set per frame from a playmaker FSM.
	public Variable[] Variables;

	// Owner game object of this action.
	GameObject go;

	// The localised event description to play.
	EventDescription eventDescription = null;

	// The localised event instance to play.
	EventInstance instance = null;

	private string CollisionTag = "";

	// Flag for only being able to play the sound once.
	private bool hasTriggered = false;

	// Only play the sound the first time this action is called.
	public bool TriggerOnce;

	// Information object passed as a pointer to FMOD callback.
	WelneNo.InfoTransporter transporter;
	GCHandle transporter_handle;

	// Programmer sound callback.
	bool isQuitting = false;
	FMOD.Studio.EVENT_CALLBACK loc_Callback;
	GCHandle stringHandle;

	[HutongGames.PlayMaker.Tooltip("This event instance will remain bound to a single oneshot at a time until it is finished.")]
	[UnityEngine.Header("Delay")]

	// Enable a delay added to the end of the action that only completes
	// after the sound has played through. FMOD must know the duration of the
	// programmer instrument, so don't forget to set it up as a multi-instrument!
	public bool EnableDelay;
	public FsmFloat time;
	float startTime;
	float timer;
	bool startTimer;

    bool bSubscribedToSceneChangeEvent;
    private GameStateChangedEvent onSceneLoadAsyncCallback;

	[UnityEngine.Header("Playback Settings")]
	/// <summary>
	/// This sound can be faded out if Stop() function is called.
	/// </summary>
	public bool AllowFadeout = true;
	/// <summary>
	/// Should we preload samples for this sound? Fixes problems with uncached sample
	/// data in space scenes.
	/// </summary>
	public bool Preload = true;

	public override void _OnEnter()
	{
		// Without an FSM the action returns before anything is loaded or played.
		if (stateMachine == null)
		{
			Debug.LogWarning("Warning: no FSM specified in script variables. Please assign an FSM to variable stateMachine.");
			return;
		}

		// FSMName is used only when the object holds more than one FSM; with one, the assigned FSM
		// is kept whatever the name. If no name matches, the assigned FSM also stays.
		PlayMakerFSM[] components = stateMachine.gameObject.GetComponents<PlayMakerFSM>();
		if (components.Length > 1)
		{
			if (PlayMakerFSM.FindFsmOnGameObject(stateMachine.gameObject, FSMName) != null)
				stateMachine = PlayMakerFSM.FindFsmOnGameObject(stateMachine.gameObject, FSMName);
			else
				Debug.LogWarning("Warning: Multiple FSM instances found on gameObject, but specified name does not match any of them. Check that string FSMName has been set correctly.");
		}

		// Names are resolved once per entry. A variable that is not found leaves PMVar null, and
		// SetAllParameters then sends 0 for it.
		for (int i = 0; i < Variables.Length; i++)
		{
			Variable v = Variables[i];
			v.PMVar = stateMachine.FsmVariables.FindVariable(v.PlaymakerVarName);
		}

		// Stop and release the instance of an earlier entry so Play creates a fresh one.
		Stop();

		go = Fsm.GetOwnerDefaultTarget(gameObject);

		// Make sure our tracking member is reset.
		loc_Callback = localisationCallback;

		// Setup info to pass to callbacks.
		transporter = new WelneNo.InfoTransporter();
		// localisationCallback casts mono back to PlayDialogue2, so it must hold this action.
		transporter.mono = this;

		// Otherwise FMOD can locate the sound.
		RuntimeUtils.EnforceLibraryOrder();

		FMOD.Studio.LOADING_STATE loadingState;

		// Handle pre-loading a sound, for some weird synchronisation problems.
		if(Preload)
		{
			// Ensure that we are connected to the author section of the event.
			Lookup();

			// Load all the sample keys into FMOD's cache.
			eventDescription.loadSampleData();

			// Must call update after every event.
			RuntimeManager.StudioSystem.update();

			// Read once after the update, so data that is already loaded skips the wait loop.
			eventDescription.getSampleLoadingState(out loadingState);

            // Wait until sound is finished loading.
			while(loadingState == FMOD.Studio.LOADING_STATE.LOADING)
            {
                // Blocks the calling thread, polling every millisecond. Any state other than
                // LOADING ends the loop, including an error, and Play still runs.
                System.Threading.Thread.Sleep(1);
				eventDescription.getSampleLoadingState(out loadingState);
            }
		}

		// Play the action.
		Play();

        // Subscribe to the new scene-load event so we
        // can kill this sound when the current scene has unloaded.
        if (!bSubscribedToSceneChangeEvent)
        {
            // Subscribes once until a scene load, whose handler removes it.
            onSceneLoadAsyncCallback = new GameStateChangedEvent(onSceneLoadAsyncHandler);
            GameState.OnSceneLoadAsync += onSceneLoadAsyncCallback;
            bSubscribedToSceneChangeEvent = true;
        }

		// Prepare delayed timer.
		if(EnableDelay)
		{
			// A delay of zero or less ends the action at once; Play has already started the sound
			// by this point.
			if(time.Value <= 0)
			{
				Finish();
				return;
			}

			// Prime the delayed timer. It begins as soon
			// as the programmer sound has been destroyed.
			startTimer = false;
			timer = 0;
		}
	}

	/// <summary>
	/// Parameters are pushed every frame, before the delay check, so the instance tracks the FSM
	/// variables while it plays.
	/// </summary>
	public override void GameUpdateLoop()
	{
		// Update the current parameters
		SetAllParameters();

		// Update the timer that creates a delay.
		if(EnableDelay && startTimer)
		{
			// Unity's deltaTime follows Time.timeScale. With time at 2 and 30 frames per second,
			// Finish runs about 60 frames after the programmer sound is destroyed.
			timer += UnityEngine.Time.deltaTime;
			if(timer >= time.Value)
			    Finish();
		}
	}

	public override void OnPauseGame()
	{
		if (instance != null)
		{
			instance.setPaused(true);
		}
	}

	public override void OnResumeGame()
	{
		if (instance != null)
		{
			instance.setPaused(false);
		}
	}

    // Respond to a new scene load.
    private void onSceneLoadAsyncHandler()
    {
        if (instance != null)	// Check if we have an instance of the sound.
            Stop();

        // Cleared, so the next entry of this action subscribes again.
        WelneNo.GameState.OnSceneLoadAsync -= onSceneLoadAsyncCallback;
        bSubscribedToSceneChangeEvent = false;
    }

	void OnApplicationQuit()
	{
		// Once set, OnDestroy makes no FMOD calls.
		isQuitting = true;
	}

	public void OnDestroy()
	{
		UnityEngine.Debug.Log("PLAYDIALOG DESTROYING");
		if (!isQuitting)
		{
			if (instance != null && instance.isValid())
			{
				RuntimeManager.DetachInstanceFromGameObject(instance);
				Stop();
			}

			if (Preload)
			{
				// Pairs with loadSampleData in _OnEnter.
				eventDescription.unloadSampleData();
			}
		}
	}

	/// <summary>
	/// Connect to the different levels in the event hierarchy.
	/// </summary>
	private void Lookup ()
	{
		// Localise the event description.
		eventDescription = RuntimeManager.GetEventDescription(ProgSoundEvent.Value);
	}

	/// <summary>
	/// Play this event.
	/// </summary>
	public void Play() {
		// hasTriggered is set only once start is reached, so an early return below leaves the
		// action able to play later.
		if (TriggerOnce && hasTriggered)
		{
			return;
		}

		// An empty event path plays nothing and leaves hasTriggered false.
		if (string.IsNullOrEmpty(ProgSoundEvent.Value))	// Leave here if there is no sample happening.
		{
			return;
		}

		if (eventDescription == null)			// If the event has not been looked up by now.
		{
			Lookup();
		}

		// Check if we are playing a one-shot, so we can release the instance when done.
		bool oneshot = false;

		// Paths beginning with "snapshot" in any letter case skip the one-shot query and keep
		// oneshot false, so their instance is reused.
		if (!ProgSoundEvent.Value.StartsWith("snapshot", StringComparison.CurrentCultureIgnoreCase))
		{
			eventDescription.isOneshot(out oneshot);
		}

		// Check if the instrument is 3D
		bool is3D;
		eventDescription.is3D(out is3D);

		if (instance != null && !instance.isValid())
		{
			instance = null;
		}

		// A one-shot gets a new instance on every Play; release lets FMOD destroy the old one once
		// it stops.
		if (oneshot && instance != null)
		{
			instance.release();
			instance = null;
		}

		// Attach and setup if the instance does not exist.
		if (instance == null)
		{
			// Fetch a new event instance.
			eventDescription.createInstance(out instance);

			// Pass a copy of the info object to the callback
			transporter_handle = GCHandle.Alloc(transporter, GCHandleType.Pinned);
			// This handle is freed by localisationCallback on DESTROYED, not by Stop. The field
			// keeps only the newest handle.
			IntPtr p = GCHandle.ToIntPtr(transporter_handle);
			// User data must be set before the callback and start, because CREATE_PROGRAMMER_SOUND
			// reads it to find this action.
			instance.setUserData(p);

			// Add the localisation callback.
			instance.setCallback(loc_Callback, FMOD.Studio.EVENT_CALLBACK_TYPE.CREATE_PROGRAMMER_SOUND | FMOD.Studio.EVENT_CALLBACK_TYPE.DESTROY_PROGRAMMER_SOUND | FMOD.Studio.EVENT_CALLBACK_TYPE.DESTROYED);

			// Handle positioning or attaching.
			// Try to attach to a rigidbody is exists
			if(is3D)
			{
				Rigidbody rbody = go.GetComponent<Rigidbody>();
				Transform i_transform = go.GetComponent<Transform>();

				instance.set3DAttributes(go.To3DAttributes(rbody));
				RuntimeManager.AttachInstanceToGameObject(instance, i_transform, rbody);
			}
		}

		// Set all parameters.
		SetAllParameters();

		// Start playing the sound.
		instance.start();

		// Set only after start, so TriggerOnce counts real plays.
		hasTriggered = true;
	}

	/// <summary>
	/// Stop the currently playing sound.
	/// </summary>
	public void Stop()
	{
		if (instance != null)	// Check if we have an instance of the sound.
		{
			// With AllowFadeout the instance keeps sounding until its fade ends; release lets FMOD
			// destroy it afterwards.
			instance.stop(AllowFadeout ? FMOD.Studio.STOP_MODE.ALLOWFADEOUT : FMOD.Studio.STOP_MODE.IMMEDIATE);
			instance.release();
			instance = null;

		}
	}

	/// <summary>
	/// Set an instance parameter.
	/// </summary>
	public void SetParameter(string name, float value)
	{
		if (instance != null)
		{
			instance.setParameterValue(name, value);
		}
	}

	public bool IsPlaying()
	{
		PLAYBACK_STATE state;

		if(instance != null && instance.isValid())
		{
			instance.getPlaybackState(out state);
			// STARTING, SUSTAINING and STOPPING all count as playing; a missing or destroyed
			// instance counts as stopped.
			return 	state != PLAYBACK_STATE.STOPPED;
		}
		else
			return false;
	}

	/// <summary>
	/// Static, so it holds no reference to an action; the owner is found through the pinned handle
	/// stored as user data in Play.
	/// </summary>
	static FMOD.RESULT localisationCallback(FMOD.Studio.EVENT_CALLBACK_TYPE type, IntPtr instancePtr, IntPtr parameterPtr)
	{
		FMOD.Studio.EventInstance instance = new FMOD.Studio.EventInstance(instancePtr);
		IntPtr ptr;
		instance.getUserData(out ptr);
		GCHandle transporter_handle = GCHandle.FromIntPtr(ptr);
		WelneNo.InfoTransporter info = transporter_handle.Target as WelneNo.InfoTransporter;

		switch(type)
		{
			case FMOD.Studio.EVENT_CALLBACK_TYPE.TIMELINE_MARKER:
			{
				break;
			}
			case FMOD.Studio.EVENT_CALLBACK_TYPE.STARTED:
			{
				break;
			}
			case FMOD.Studio.EVENT_CALLBACK_TYPE.CREATE_PROGRAMMER_SOUND:
			{
				var parameter = (FMOD.Studio.PROGRAMMER_SOUND_PROPERTIES)Marshal.PtrToStructure(parameterPtr, typeof(FMOD.Studio.PROGRAMMER_SOUND_PROPERTIES));
				PlayDialogue2 dialog;
				dialog = (PlayDialogue2)info.mono;
				string audioclip = dialog.audioClip.Value;

				FMOD.Studio.SOUND_INFO soundInfo;
				// audioClip is a key into a loaded audio table. If the key is not found or the
				// sound cannot be created, the struct is left as FMOD passed it.
				var soundInfoResult = RuntimeManager.StudioSystem.getSoundInfo(audioclip, out soundInfo);

				if (soundInfoResult == FMOD.RESULT.OK)
				{
					// Create an FMOD sound, then send it back to the callback.
					FMOD.Sound sound;
					var createsndResult = RuntimeManager.LowlevelSystem.createSound(soundInfo.name_or_data, soundInfo.mode, ref soundInfo.exinfo, out sound);

					if (createsndResult == FMOD.RESULT.OK) {
						parameter.sound = sound.getRaw();
						parameter.subsoundIndex = soundInfo.subsoundIndex;
						// false: nothing the old struct pointed to is freed before it is
						// overwritten.
						Marshal.StructureToPtr(parameter, parameterPtr, false);
					}
				}
				break;
			}
			case FMOD.Studio.EVENT_CALLBACK_TYPE.DESTROY_PROGRAMMER_SOUND:
			{
				var parameter = (FMOD.Studio.PROGRAMMER_SOUND_PROPERTIES)Marshal.PtrToStructure(parameterPtr, typeof(FMOD.Studio.PROGRAMMER_SOUND_PROPERTIES));
				FMOD.Sound snd = new FMOD.Sound(parameter.sound);
				snd.release();

				// Finish the action, which calls OnExit.
				PlayDialogue2 dialog2 = (PlayDialogue2)info.mono;

				// The instance of an earlier entry, stopped when the action was entered again, leaves
				// the current entry running.
				if (info != dialog2.transporter)
					break;

				// If we are using a delay, wait until the sound has finished playing to end this action.
				if(!dialog2.EnableDelay)
					dialog2.Finish();
				else
				{
					// Start the delayed timer now that the programmer sound is gone.
						dialog2.startTimer = true;
				}

				break;
			}
			// After this the handle is invalid; no later callback for this instance may use info.
			case FMOD.Studio.EVENT_CALLBACK_TYPE.DESTROYED:
			{
				// Now the event has actually been destroyed, unpin the information object.
				transporter_handle.Free();
				break;
			}
		}
		return FMOD.RESULT.OK;
	}

	/// <summary>
	/// Int becomes float, Bool becomes 0 or 1, Float is sent as is; any other type or an unresolved
	/// variable gives 0. Does nothing while there is no instance.
	/// </summary>
	public void SetAllParameters()
	{
		if(instance != null)
		{
			// Set all parameters on the instance.
			for(int i = 0; i < Variables.Length; ++i)
			{
				float newval = 0;

				Variable v = Variables[i];

				// If this action has been setup corectly,
				// update all the parameters.
				if (v.PMVar != null)
				{
					// Value persists in the Variable between entries, so the first difference
					// after entry is taken against whatever Value last held.
					if (v.PMVar.VariableType == VariableType.Int)
						newval = (v.PMVar as FsmInt).Value;
					else if (v.PMVar.VariableType == VariableType.Bool)
					{
						if ((v.PMVar as FsmBool).Value == false)
							newval = 0.0f;
						else
							newval = 1.0f;
					}
					else if (v.PMVar.VariableType == VariableType.Float)
						newval = (v.PMVar as FsmFloat).Value;
				}

				// Record the difference between this frame
				// and the last.
				v.Differential = newval - v.Value;

				// Update the variable in the class.
				v.Value = newval;

				// If we aren't doing differential, just set the parameter since
				// this variable is only changing once per frame.
				if(!v.useDiff)
				{
					// Example: a variable reading 10, then 12, then 12 sends 10, 12, 12 without
					// useDiff, and 2 then 0 with it.
					instance.setParameterValue(v.FMODParamName, newval);
				}
				else
				{	// If we are using a differential, we'll have to change it
					// more than once per frame, so just pass the node the val
					// and let it change it depending on the framrate.
					instance.setParameterValue(v.FMODParamName, v.Differential);
				}
			}
		}
	}

	public override void Reset()
	{
		gameObject = null;
		go = null;

		ProgSoundEvent = null;
		audioClip = null;

		EnableDelay = false;
		startTimer = false;
		// Inspector defaults: a one-second delay, used only when EnableDelay is ticked.
		time = 1.0f;
	}
}
