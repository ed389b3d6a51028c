using UnityEngine;
using HutongGames.PlayMaker;
using FMODUnity;
using FMOD.Studio;

/// <summary>
/// Every game update, sends each listed FSM variable to an FMOD parameter, as the raw value or as
/// the change since the last update.
/// </summary>
public class SetFMODParameterByFSM : WelneNo.PausableMonoBehaviour
{
	public PlayMakerFSM stateMachine;
	[UnityEngine.Tooltip("Specify the name of the desired FSM. NOTE: This is only required if the gameObject contains more than one state machine.")]
	public string FSMName = string.Empty;
	public GameObject FMODEmitterGO;
	public Variable[] Variables;

	//FMOD cached objects
	private FMODUnity.StudioEventEmitter emitter;
	
	// Use this for initialization
	public override void _Start ()
	{
		//sanity checks
		if(stateMachine == null)
		{
			Debug.LogWarning ("Warning: no FSM specified in script variables. Please assign an FSM to variable stateMachine.");
			return;
		}
		 
		//sanity checks - if state machine is specifed, but contains multiple state machines 
		//we need to specify a FSM name to desambiguate the correct state machine to work with.
		if (stateMachine.gameObject.GetComponents<PlayMakerFSM>().Length > 1)
		{
			// With several FSMs, the one named FSMName takes the place of stateMachine; if none
			// matches, the assigned one stays.
			if (PlayMakerFSM.FindFsmOnGameObject(stateMachine.gameObject, FSMName) != null)
			{
				stateMachine = PlayMakerFSM.FindFsmOnGameObject(stateMachine.gameObject, FSMName);
			}
			else
			{
				Debug.LogWarning ("Warning: Multiple FSM instances found on gameObject, but specified name does not match any of them. Check that string FSMName has been set correctly.");
			}
		}
		
		if (FMODEmitterGO == null) { return; }
		
		//cache a reference to the FMODEmitter
		emitter = FMODEmitterGO.GetComponent<FMODUnity.StudioEventEmitter>();

		//initialise FSMvariables
		foreach(Variable pair in Variables)
		{
			//get FSM variables
			NamedVariable v = stateMachine.FsmVariables.FindVariable(pair.PlaymakerVarName);
			// Resolved once here, so renaming or adding variables later is not picked up; a null
			// result makes this entry send 0.
			pair.PMVar = v;
		}
	}

	// Update is called once per frame
	public override void GameUpdateLoop ()
	{

		//don't update the FMOD parameters if emitter doesn't exist
		if(FMODEmitterGO == null || FMODEmitterGO.GetComponent<FMODUnity.StudioEventEmitter>() == null || FMODEmitterGO.GetComponent<FMODUnity.StudioEventEmitter>().instance == null) { return; }

	
		//update fmodparams based on our list
		foreach(Variable pair in Variables)
		{
			//convert fsm var to float
			float value = 0f;
			if(pair.PMVar != null)
			{
				if(pair.PMVar.VariableType == VariableType.Int)
				{
					value = ((FsmInt)pair.PMVar).Value;
				}
				else if(pair.PMVar.VariableType == VariableType.Bool)
				{
					if(!((FsmBool)pair.PMVar).Value)
					{
						value = 0f;
					}
					else
					{
						value = 1f;
					}
				}
				else if(pair.PMVar.VariableType == VariableType.Float)
				{
					value = ((FsmFloat)pair.PMVar).Value;
				}
			}

			//calculate differential
			pair.Differential = value - pair.Value;

			//store fsm var against our value
			pair.Value = value;

			//set param value
			if (!pair.useDiff)
			{
				FMODEmitterGO.GetComponent<FMODUnity.StudioEventEmitter>().instance.setParameterValue(pair.FMODParamName, value);
			}
			else
			{
				FMODEmitterGO.GetComponent<FMODUnity.StudioEventEmitter>().instance.setParameterValue(pair.FMODParamName, pair.Differential);
			}
		}
	}
}

[System.Serializable]
public class Variable
{
	public string PlaymakerVarName;
	public string FMODParamName;
	[HideInInspector]
	public NamedVariable PMVar;
	public float Value;
	public float Differential;
	[UnityEngine.Tooltip("If this is checked, the differential value will be sent to FMOD instead.")]
	public bool useDiff;
}
