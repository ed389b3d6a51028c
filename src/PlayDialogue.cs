using System;
using System.Runtime.InteropServices;
using UnityEngine;
using HutongGames.PlayMaker;
using FMODUnity;
using FMOD.Studio;
using WelneNo;

/////////////////////////////////////////////////////////////////////////////////////
/// PlayDialogue.cs - An extended version of PlayFMODSound that has the following
/// additional features:
///  - Support for playing dialogue with programmer instruments.
///  - Delayed completion that waits for the sound to finish playing.
/////////////////////////////////////////////////////////////////////////////////////
public class PlayDialogue : PausableFSMStateAction
{ 
	[UnityEngine.Header("Sound and Event")]

	// Object with event emitter, from which to take the event instance.
	public FsmOwnerDefault gameObject;

	// The master event containing the programmer sound
	[HutongGames.PlayMaker.Tooltip("The event containing the programmer sound")]
	public FsmString ProgSoundEvent;

	[HutongGames.PlayMaker.Tooltip("The name of the audio file to play")]
	public FsmString audioClip;

	// Only play the sound the first time this action is called.
	public bool TriggerOnce;

	[UnityEngine.Header("Delay")]

	// Enable a delay added to the end of the action that only completes
	// after the sound has played through. FMOD must know the duration of the,
	// programmer instrument, so don't forget to set it up as a multi-instrument!
	public bool EnableDelay;
	/// <summary>
	/// Seconds to wait after the programmer sound is destroyed; zero or less finishes on entry.
	/// </summary>
	public FsmFloat time;

	// Owner game object of this action.
	GameObject go;

	// The localised event description to play.
	private EventDescription eventDescription = null;

	// The localised event instance to play.
	private EventInstance instance = null;

	private string CollisionTag = "";

	// Flag for only being able to play the sound once.
	private bool hasTriggered = false;

	// Information object passed as a pointer to FMOD callback.
	WelneNo.InfoTransporter transporter;
	GCHandle transporter_handle;

	// Programmer sound callback.
	private bool isQuitting;
	/// <summary>
	/// Kept in a field so the delegate handed to FMOD stays reachable and is not garbage-collected
	/// while native code can still call it.
	/// </summary>
	FMOD.Studio.EVENT_CALLBACK loc_Callback;
	GCHandle stringHandle;

	// Delay fields.
	float startTime;
	float timer;
	bool startTimer;

    private bool bSubscribedToSceneChangeEvent;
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
	// Parameters set on the instance before it starts.
	public ParamRef[] Params = new ParamRef[0];

	/// <summary>
	/// Order matters: the callback delegate and transporter must exist before Play hands them to a
	/// new instance, and sample data is loaded before Play so the first start does not wait on
	/// uncached data.
	/// </summary>
	public override void _OnEnter()
	{
		// Stop and release the instance of an earlier entry so Play creates a fresh one.
		Stop();

		go = Fsm.GetOwnerDefaultTarget(gameObject);

		// Make sure our tracking member is reset.
		loc_Callback = localisationCallback;

		// Setup info to pass to callbacks.
		transporter = new WelneNo.InfoTransporter();
		// localisationCallback casts mono back to PlayDialogue, so it must hold this action.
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
			// Cleared on every entry so time counted in an earlier run does not carry over.
			timer = 0;
		}
	}

	public override void GameUpdateLoop()
	{
		// Update the timer that creates a delay.
		if(EnableDelay && startTimer)
		{
			// Unity's deltaTime follows Time.timeScale. With time at 1.5 and 60 frames per second,
			// Finish runs about 90 frames after the programmer sound is destroyed.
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

	/// <summary>
	/// Once set, OnDestroy makes no FMOD calls.
	/// </summary>
	void OnApplicationQuit()
	{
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

		// The handle can outlive an instance FMOD has destroyed; drop it so a new one is created.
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

				// Position is set before start so the sound begins at the owner; attaching keeps
				// it following the object.
				instance.set3DAttributes(go.To3DAttributes(rbody));
				RuntimeManager.AttachInstanceToGameObject(instance, i_transform, rbody);
			}
		}

		// Set all parameters.
		foreach (ParamRef param in Params)
		{
			// Set before start so the sound begins with these values; a reused instance gets them
			// again on each Play.
			instance.setParameterValue(param.Name, param.Value);
		}

		// Start playing the sound.
		instance.start();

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

	/// <summary>
	/// STARTING, SUSTAINING and STOPPING all count as playing; a missing or destroyed instance
	/// counts as stopped.
	/// </summary>
	public bool IsPlaying()
	{
		PLAYBACK_STATE state;

		if(instance != null && instance.isValid())
		{
			instance.getPlaybackState(out state);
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
				break;
			case FMOD.Studio.EVENT_CALLBACK_TYPE.STARTED:
				break;
			case FMOD.Studio.EVENT_CALLBACK_TYPE.CREATE_PROGRAMMER_SOUND:
			{
				// FMOD reads this struct after the callback returns, so changes are written back
				// below.
				var parameter = (FMOD.Studio.PROGRAMMER_SOUND_PROPERTIES)Marshal.PtrToStructure(parameterPtr, typeof(FMOD.Studio.PROGRAMMER_SOUND_PROPERTIES));
				PlayDialogue dialog;
				dialog = (PlayDialogue)info.mono;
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
			} break;
			// Releases the sound made in CREATE_PROGRAMMER_SOUND, then ends the action or starts
			// the delay timer.
			case FMOD.Studio.EVENT_CALLBACK_TYPE.DESTROY_PROGRAMMER_SOUND:
				var parameter2 = (FMOD.Studio.PROGRAMMER_SOUND_PROPERTIES)Marshal.PtrToStructure(parameterPtr, typeof(FMOD.Studio.PROGRAMMER_SOUND_PROPERTIES));
				FMOD.Sound snd = new FMOD.Sound(parameter2.sound);
				snd.release();

				// Finish the action, which calls OnExit.
				PlayDialogue dialog2 = (PlayDialogue)info.mono;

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
			// After this the handle is invalid; no later callback for this instance may use info.
			case FMOD.Studio.EVENT_CALLBACK_TYPE.DESTROYED:
				// Now the event has actually been destroyed, unpin the information object.
				transporter_handle.Free();
				break;
		}
		return FMOD.RESULT.OK;
	}

	/// <summary>
	/// Inspector defaults: a one-second delay, used only when EnableDelay is ticked.
	/// </summary>
	public override void Reset()
	{
		gameObject = null;
		go = null;

		ProgSoundEvent = null;
		audioClip = null;

		EnableDelay = false;
		startTimer = false;
		time = 1.0f;
	}
}
