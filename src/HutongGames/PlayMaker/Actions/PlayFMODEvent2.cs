using UnityEngine;
using System;
using System.Runtime.InteropServices;

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Plays the emitter on the target object once its event description has loaded, optionally
    /// pushing FSM variables as FMOD parameters, and can hold the state until FMOD reports the
    /// sound stopped.
    /// </summary>
    [ActionCategory(ActionCategory.Audio)]
    [Tooltip("Instantiates and plays an FMOD event. Version 2 identical to version 1, except that it takes FSM variables. \n Version 1 has been left intact.")]
    public class PlayFMODEvent2 : WelneNo.PausableFSMStateAction
	{
		[RequiredField]
		[Tooltip("Game object containing the FMOD event instance.")]
		public GameObject EventGO;
		public bool sendParams;
		[Tooltip("The action will not finish until it receives a SOUND_STOPPED callback from FMOD.")]
		public bool awaitSoundFinished;
		[HideInInspector]
		public bool enableDebugMessages = true;
		[Tooltip("Enabling this will stop the event emitter instance when this Action finishes.")]
		public bool stopSoundOnExit;
		public FSMParamRef[] Params;

		//module members
		private FMODUnity.StudioEventEmitter emitter;
		private bool bSubscribedToFMODCallbacks = false;
		private bool bSubscribedToSceneChangeEvent = false;
		private bool bDone = false;
		private WelneNo.GameStateChangedEvent onSceneLoadAsyncCallback;
		private FMOD.Studio.EVENT_CALLBACK eventCallbacks;
		private GCHandle infoHandle;
		private WelneNo.InfoTransporter info;

		/// <summary>
		/// Turning on Preload here means the emitter loads its sample data before it is played, so
		/// the wait in GameUpdateLoop can end.
		/// </summary>
		public override void _Awake() {
			//if the emitter has been setup to not preload on game boot, preload now
			if(EventGO.GetComponent<FMODUnity.StudioEventEmitter>() != null && !EventGO.GetComponent<FMODUnity.StudioEventEmitter>().Preload)
			{
				EventGO.GetComponent<FMODUnity.StudioEventEmitter>().Preload = true;
			}
		}

		public override void _OnEnter()
		{
			//subscribe to events
			if (!bSubscribedToSceneChangeEvent)
			{
				// Subscribes only once per action object; the handler removes itself on the next
				// async scene load, so the game state holds no reference to this action after
				// that.
				onSceneLoadAsyncCallback = new WelneNo.GameStateChangedEvent(onSceneLoadAsyncHandler);
				WelneNo.GameState.OnSceneLoadAsync += onSceneLoadAsyncCallback;
				bSubscribedToSceneChangeEvent = true;
			}

			//sanity checks: without an emitter there is nothing to play, so the action finishes
			if(EventGO == null) { Finish(); return; }
			emitter = EventGO.GetComponent<FMODUnity.StudioEventEmitter>();
			if(emitter == null) { Finish(); return; }

			//see GameUpdateLoop() to see the bulk of this action
		}

		/// <summary>
		/// Runs every game update until bDone is set; the event description stays null while the
		/// emitter is still loading, so nothing happens on those frames.
		/// </summary>
		public override void GameUpdateLoop() 
		{
			//wait for preloading
			if (emitter.eventDescription == null) {}
			else
			{
				// Setup, playback and parameter sending happen exactly once per entry; _OnExit
				// clears the flag so a later entry plays again.
				if (!bDone)
				{
					//setup info transporter - this is so we can access our current Action script in the static callback
					info = new WelneNo.InfoTransporter();
					info.mono = this;
					
					//subscribe to FMOD event callbacks
					if(!bSubscribedToFMODCallbacks)
					{
						//callback setup, kept in the field for as long as FMOD may call it
						eventCallbacks = handleEventCallbacks;
						// The SOUND_STOPPED and DESTROYED callbacks are registered once on the event
						// description, so they cover every instance made from it, not only this play.
						emitter.eventDescription.setCallback(eventCallbacks, FMOD.Studio.EVENT_CALLBACK_TYPE.SOUND_STOPPED | FMOD.Studio.EVENT_CALLBACK_TYPE.DESTROYED);
						bSubscribedToFMODCallbacks = true;
					}

					//play
					emitter.Play();
					
					//store our callback info in the dedicated FMOD instance for use in callbacks
					if(emitter.instance != null)
					{
						// The handle pins the transporter so the static callback can get this
						// action back from the raw pointer; a new handle is allocated on each
						// entry and freed on DESTROYED, or here when the instance is played again.
						IntPtr old;
						if(infoHandle.IsAllocated && emitter.instance.getUserData(out old) == FMOD.RESULT.OK && old == GCHandle.ToIntPtr(infoHandle))
						{
							infoHandle.Free();
						}
						infoHandle = GCHandle.Alloc(info);
						IntPtr ptr = GCHandle.ToIntPtr(infoHandle);
						emitter.instance.setUserData(ptr);

						//handle sending params
						if(sendParams && Params.Length > 0)
						{
							foreach(FSMParamRef param in Params)
							{
								//convert params[2] into a float, to be set in FMOD studio
								float value = 0f;
								
								// Bool maps to 1 or 0 and int converts directly; any other
								// variable type sends 0.
								if (param.Value.Type == VariableType.Float)
								{
									value = param.Value.floatValue;
								}
								else if(param.Value.Type == VariableType.Int)
								{
									value = param.Value.intValue;
								}
								else if(param.Value.Type == VariableType.Bool)
								{
									if(param.Value.boolValue) { value = 1f; }
									if(!param.Value.boolValue) { value = 0f; }
								}

								//update fmod parameter
								if (emitter.instance.setParameterValue(param.Name.Value, value) != FMOD.RESULT.OK)
								{
									Debug.LogWarning("Parameter " + param.Name.Value + " is invalid. Please check name.");
									continue;
								}
								else
								{
									continue;
								}
							}
						}
					}

					//finish
					if(!awaitSoundFinished) 
					{
						// Without awaitSoundFinished the action finishes right after play;
						// otherwise Finish comes from handleEventCallbacks.
						Finish(); 
					}

					//due to race condition in the init sequence, we need to keep track of when the action has succesfully completed
					//otherwise, we will accidentally enter this intialisation code multiple times
					bDone = true;
				}
			}
		}
		
		public override void _OnExit() {
			if (stopSoundOnExit && emitter != null)
			{
				// Stops at once with no fade-out.
				emitter.instance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE); 
			}

			//reset the bDone bool so that this action can be safely re-entered
			bDone = false;
		}

		/// <summary>
		/// Static because FMOD calls it through a native delegate; the action is found again
		/// through the instance user data set in GameUpdateLoop.
		/// </summary>
		private static FMOD.RESULT handleEventCallbacks(FMOD.Studio.EVENT_CALLBACK_TYPE eventCallbackType,  System.IntPtr eventInstance, System.IntPtr parameters)
		{
			//get the event instance
			FMOD.Studio.EventInstance instance = new FMOD.Studio.EventInstance(eventInstance);
			
			//retrieve the transporter class from the userdata contained in the instance
			System.IntPtr userData;
			instance.getUserData(out userData);
			// This throws if the instance carries no user data, so the callback must only fire for
			// instances started by this action.
			GCHandle infoHandle = GCHandle.FromIntPtr(userData);
			WelneNo.InfoTransporter infoT = infoHandle.Target as WelneNo.InfoTransporter;
			PlayFMODEvent2 playFmodEvent = (PlayFMODEvent2)infoT.mono;
			
			//return value
			FMOD.RESULT result = FMOD.RESULT.OK;
			
			//end of event
			if (eventCallbackType == FMOD.Studio.EVENT_CALLBACK_TYPE.SOUND_STOPPED)
			{
				playFmodEvent.Finish();
			}

			//the event is gone: unpin the transporter
			if (eventCallbackType == FMOD.Studio.EVENT_CALLBACK_TYPE.DESTROYED)
			{
				infoHandle.Free();
			}

			return result;
		}

		private void onSceneLoadAsyncHandler()
		{
			WelneNo.GameState.OnSceneLoadAsync -= onSceneLoadAsyncCallback;
		}
	}
}
