using UnityEngine;
using System;
using HutongGames.PlayMaker;

/// <summary>
/// Plays the emitter each time the tracked FSM variable changes value, first swapping in the
/// parameter set of any TargetValue that equals the new value.
/// </summary>
public class PlayFMODEventOnStateChange : MonoBehaviour
{
	public PlayMakerFSM stateMachine;
	public GameObject FMODEmitterGO;
	public string VariableName;

	[Header("Key Values")]
	public TargetValue[] TargetValues;

	private NamedVariable TrackedVariable;
	/// <summary>
	/// Holds the last value seen, not only the starting one; Update overwrites it after every
	/// change.
	/// </summary>
	public int initValue;

	//cached FMOD objects for performance
	private FMODUnity.StudioEventEmitter emitter;

	[Serializable]
	public class TargetValue
	{
		public int targetValue;
		public FMODUnity.ParamRef[] FMODParameters;
	}

	// Use this for initialization
	void Start ()
	{
		//sanity checks
		if(FMODEmitterGO == null) { return; }
		emitter = FMODEmitterGO.GetComponent<FMODUnity.StudioEventEmitter>();
		if(emitter == null) { return; }

		//get FSM variable we're going to track
		TrackedVariable = stateMachine.FsmVariables.FindVariable(VariableName);

		//get the initial state, so we can check for differentials in the Update() loop
		initValue = FSMVarAsInt(TrackedVariable);
	}

	// Update is called once per frame
	void Update ()
	{
		// Change detection runs on the integer form, so a float going from 1.2 to 1.8 stays at 1
		// and does not trigger.
		if(initValue != FSMVarAsInt(TrackedVariable))
		{
			//send new parameters to fmod if this is one of our trigger values
			if(TargetValues.Length > 0)
			{
				for(int i = 0; i < TargetValues.Length; i++)
				{
					TargetValue tv = TargetValues[i]; 
					if(tv.targetValue == FSMVarAsInt(TrackedVariable))
					{
						if(tv.FMODParameters.Length > 0)
						{
							// Only the last matching TargetValue decides the params; if none
							// match, the emitter keeps its previous params but still plays.
							emitter.Params = new FMODUnity.ParamRef[tv.FMODParameters.Length];
							for(int j = 0; j < tv.FMODParameters.Length; j++)
							{
								emitter.Params[j] = tv.FMODParameters[j];
							}
						}
					}
				}
			}

			//reset our stored value
			initValue = FSMVarAsInt(TrackedVariable);

			//play sound effect
			emitter.Play();
		}
	}

	/// <summary>
	/// A missing variable or an unsupported type gives 0; floats are truncated toward zero, so 2.9
	/// gives 2 and -2.9 gives -2.
	/// </summary>
	public int FSMVarAsInt(NamedVariable v)
	{
		int value = 0;

		if (v != null)
		{
			if (v.VariableType == VariableType.Int)
			{
				value = ((FsmInt)v).Value;
			}
			else if (v.VariableType == VariableType.Bool)
			{
				if (!((FsmBool)v).Value)
				{
					value = 0;
				}
				else
				{
					value = 1;
				}
			}
			else if (v.VariableType == VariableType.Float)
			{
				value = (int)((FsmFloat)v).Value;
			}
		}
		return value;
	}

	/// <summary>
	/// Same mapping as FSMVarAsInt but keeps the fractional part of floats.
	/// </summary>
	public float FSMVarAsFloat(NamedVariable v)
	{
		float value = 0f;
		
		if (v != null)
		{
			if (v.VariableType == VariableType.Int)
			{
				value = ((FsmInt)v).Value;
			}
			else if (v.VariableType == VariableType.Bool)
			{
				if (!((FsmBool)v).Value)
				{
					value = 0f;
				}
				else
				{
					value = 1f;
				}
			}
			else if (v.VariableType == VariableType.Float)
			{
				value = ((FsmFloat)v).Value;
			}
		}
		return value;
	}
}
