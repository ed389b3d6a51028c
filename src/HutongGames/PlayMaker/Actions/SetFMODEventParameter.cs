using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Audio)]
    [Tooltip("Updates values in an FMODStudioEventEmitter")]
    public class SetFMODEventParameter : WelneNo.PausableFSMStateAction
	{
		[RequiredField]
		[Tooltip("Game object containing the FMOD event instance.")]
		public GameObject EventGO;
		[RequiredField]
		[Tooltip("Game object containing the FMOD event instance.")]
		public bool EveryFrame = true;
		[Tooltip("Parameters list.")]
		public FSMParamRef[] Parameters;

		//module members
		[Tooltip("Whether this FSMAction continuously updates parameters, or only updates once.")]
		private FMOD.Studio.EventInstance instance;
		private FMODUnity.StudioEventEmitter emitter;
		private bool sendDebugMessages = true;
        
		public override void _OnEnter()
        {
			//cancel if event gameObject not specified
			if (EventGO == null) { Finish(); return; }
			
			//cancel if emitter is not set on our game object
			emitter = EventGO.GetComponent<FMODUnity.StudioEventEmitter>();
			if (emitter == null) { Finish(); return; }
			
			//we should always have an instance at the beginning of our update
			//because it should have been created on trigger of eventEmitter
			if (emitter.instance != null)
			{
				// Picks up the instance the emitter has now; if it has none, the one cached before
				// is kept.
				instance = emitter.instance;
			}
			
			//lets send params
			if (instance != null)
			{
				SetAllParameters();
			}

			//finish if not set to continously update params
			if (!EveryFrame)
			{
				// With EveryFrame on, the action stays active and GameUpdateLoop keeps sending
				// values.
				Finish();
			}
        }

		/// <summary>
		/// Runs only once _OnEnter has found an emitter; without one the action has finished.
		/// </summary>
		public override void GameUpdateLoop()
		{
			//we should always have an instance at the beginning of our update
			//because it should have been created on trigger of eventEmitter
			if (emitter.instance != null)
			{
				instance = emitter.instance;
			}
			
			//lets send params
			if (instance != null)
			{
				SetAllParameters();
			}
		}
		
		public void SetAllParameters()
		{
			if (instance != null)
			{
				foreach (FSMParamRef param in Parameters)
				{
					//convert params[2] into a float, to be set in FMOD studio
					float value = 0f;
					// Bool maps to 1 or 0 and int converts directly; any other type sends 0. A
					// failed set is ignored.
					if (param.Value.Type == VariableType.Float)
					{
						value = param.Value.floatValue;
					}
					else if (param.Value.Type == VariableType.Int)
					{
						value = param.Value.intValue;
					}
					else if (param.Value.Type == VariableType.Bool)
					{
						if (param.Value.boolValue)
						{
							value = 1f;
						}
						if (!param.Value.boolValue)
						{
							value = 0f;
						}
					}

					if (instance.setParameterValue(param.Name.Value, value) != FMOD.RESULT.OK)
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
    }

	[System.Serializable]
	public class FSMParamRef
	{
		public FsmString Name;
		public FsmVar Value;
	}
}
