using System;
using System.Runtime.InteropServices;
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using WelneNo;

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Plays the event of an FMOD Studio event emitter, optionally passing
    /// parameters to it and waiting until the sound has stopped.
    /// </summary>
    [ActionCategory(ActionCategory.Audio)]
    [Tooltip("Updates values in an FMODStudioEventEmitter")]
	public class PlayFMODEvent : PausableFSMStateAction
	{
        [HideInInspector]
        public bool enableDebugMessages = true;

        [Tooltip("Game object containing the FMOD event instance.")]
        [RequiredField]
        public GameObject EventGO;

        // Send new params on entry
        public bool sendParams;

        //True if we want the action to last for the entire sound duration
        [Tooltip("The action will not finish until it receives a SOUND_STOPPED callback from FMOD.")]
        public bool awaitSoundFinished; 

        // Stop playing sounds when this action exits.
        [Tooltip("Enabling this will stop the event emitter instance when this Action finishes.")]
        public bool stopSoundOnExit;
        bool bSubscribedToFMODCallbacks;
        bool bSubscribedToSceneChangeEvent;

        // Have we turned this sound on yet?
        bool bDone;

        public ParamRef[] Params;

        // FSM event-flow callbacks
        GameStateChangedEvent onSceneLoadAsyncCallback;

        FMODUnity.StudioEventEmitter emitter;
        FMOD.Studio.EVENT_CALLBACK eventCallbacks;
        GCHandle infoHandle;
        WelneNo.InfoTransporter info;

        /// <summary>
        /// Forces preload on the emitter before the first entry so its samples are loaded ahead of
        /// playing.
        /// </summary>
        public override void _Awake()
        {
            if(EventGO.GetComponent<FMODUnity.StudioEventEmitter>() != null &&
               EventGO.GetComponent<FMODUnity.StudioEventEmitter>().Preload == false)
            {
                EventGO.GetComponent<FMODUnity.StudioEventEmitter>().Preload = true;
            }
        }

        public override void _OnEnter()
        {
            // Subscribes once per action; the handler only unsubscribes and does not stop the
            // sound.
            if (!bSubscribedToSceneChangeEvent)
            {
                onSceneLoadAsyncCallback = new GameStateChangedEvent(onSceneLoadAsyncHandler);
                WelneNo.GameState.OnSceneLoadAsync += onSceneLoadAsyncCallback;
                bSubscribedToSceneChangeEvent = true;
            }

            // Without an emitter there is nothing to play, so the action finishes at once.
            if (EventGO == null)
            { Finish(); return; }

            emitter = EventGO.GetComponent<FMODUnity.StudioEventEmitter>();
            if (emitter == null)
            { Finish(); return; }

            // Playing is left to GameUpdateLoop, which waits for the emitter's event description.
            return;
        }

        public override void GameUpdateLoop()
        {
            // Until the emitter has its event description, each frame returns here without
            // playing.
            if (emitter.eventDescription == null)
                return;

            if (!bDone)
            {
                Debug.LogWarning("...got it!");
                info = new InfoTransporter();			// Allow access to this instance.
                info.mono = this;

                // Subscribe FSM to listen for events triggered 
                if (!bSubscribedToFMODCallbacks)
                {
                    // The field keeps the registered delegate alive for as long as FMOD may call it.
                    eventCallbacks = handleEventCallbacks;	// Setup callback for this event.
                    // Set on the description before Play creates the instance, so the new instance
                    // carries the callback; the flag keeps it to one registration per action.
                    // DESTROYED frees the instance's handle.
                    emitter.eventDescription.setCallback(eventCallbacks, FMOD.Studio.EVENT_CALLBACK_TYPE.SOUND_STOPPED | FMOD.Studio.EVENT_CALLBACK_TYPE.DESTROYED);
                    bSubscribedToFMODCallbacks = true;
                }

                emitter.Play();

                if (emitter.instance != null)
                {
                    // An instance played again still carries the earlier entry's handle, and its
                    // DESTROYED frees only the last one.
                    IntPtr old;
                    if (infoHandle.IsAllocated && emitter.instance.getUserData(out old) == FMOD.RESULT.OK && old == GCHandle.ToIntPtr(infoHandle))
                        infoHandle.Free();

                    // Pin the info to pass instance info to callback.
                    infoHandle = GCHandle.Alloc(info);
                    IntPtr p = GCHandle.ToIntPtr(infoHandle);
                    // handleEventCallbacks reads this handle to reach the action.
                    emitter.instance.setUserData(p);

                    if (sendParams && Params.Length > 0)
                    {
                        //Okay to repeat params since they are unique
                        emitter.Params = new ParamRef[Params.Length];
                        for (int i = 0; i < Params.Length; i++)
                        {
                            emitter.Params[i] = Params[i];
                            emitter.SetParameter(Params[i].Name, Params[i].Value);
                        }
                    }
                }

                // Finish the action for FSM below, unless you want to keep sound playing after state changes.
                if (!awaitSoundFinished)
                    Finish();

                // Done with initialisation, mark flag.
                bDone = true;
            }
        }

        public override void _OnExit()
        {
            if (stopSoundOnExit && emitter != null)
                emitter.instance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);

            // Cleared so the next entry plays the emitter again.
            bDone = false;
        }
			
		static FMOD.RESULT handleEventCallbacks(FMOD.Studio.EVENT_CALLBACK_TYPE eventCallbackType, System.IntPtr eventInstance, System.IntPtr parameters)
		{
            FMOD.RESULT result = FMOD.RESULT.OK;

            FMOD.Studio.EventInstance instance = new FMOD.Studio.EventInstance(eventInstance);
			IntPtr ptr;
			instance.getUserData(out ptr);
			GCHandle infoHandle = GCHandle.FromIntPtr(ptr);
			WelneNo.InfoTransporter info = infoHandle.Target as WelneNo.InfoTransporter;

            PlayFMODEvent fsmstate = (PlayFMODEvent)info.mono;

			// Act upon sound callback.
			if(eventCallbackType == FMOD.Studio.EVENT_CALLBACK_TYPE.SOUND_STOPPED)
            { fsmstate.Finish(); }

            // Free info once event is actually destroyed.
            if (eventCallbackType == FMOD.Studio.EVENT_CALLBACK_TYPE.DESTROYED)
            {
                Debug.LogError("Destroyed");
                infoHandle.Free();
            }

            return result;
		}

        // Clean up before loading new scene.
        void onSceneLoadAsyncHandler()
        {
            WelneNo.GameState.OnSceneLoadAsync -= onSceneLoadAsyncCallback;
        }
	}
}
