using UnityEngine;

/// <summary>
/// MonoBehaviour version that sends fixed ParamRef values to an emitter's instance at Start and on
/// every frame after.
/// </summary>
public class SetFMODEventParameterMono : MonoBehaviour
{
	public GameObject EventGO;
	[Tooltip("Parameters list.")]
	public FMODUnity.ParamRef[] Parameters;

	[Tooltip("Whether this FSMAction continuously updates parameters, or only updates once.")]
	//module members
	private FMOD.Studio.EventInstance instance;
	private FMODUnity.StudioEventEmitter emitter;
	
	// Use this for initialization
	void Start ()
	{
		//cancel if event gameObject not specified
		if (EventGO == null) { return; }
		
		//cancel if emitter is not set on our game object
		emitter = EventGO.GetComponent<FMODUnity.StudioEventEmitter>();
		if (emitter == null) { return; }

		//get instance
		instance = emitter.instance;
		
		//lets send params
		if (instance != null)
		{
			SetAllParameters();
		}
	}

	// Update is called once per frame
	void Update ()
	{
		//get instance if null, once Start has found an emitter
		if (instance == null && emitter != null)
		{
			// The instance may not exist at Start if the emitter has not played yet, so it is
			// looked up again until one appears.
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
			foreach (FMODUnity.ParamRef param in Parameters)
			{
				// Only ERR_INVALID_PARAM is told apart; every other result logs as success, once
				// per parameter per frame.
				if (instance.setParameterValue(param.Name, param.Value) == FMOD.RESULT.ERR_INVALID_PARAM)
				{
					Debug.Log ("Parameter " + param.Name + "is invalid. Please check name.");
					continue;
				}
				else
				{
					Debug.Log ("Set parameter " + param.Name + " to value " + param.Value + ".");
					continue;
				}
			}
		}
	}
}
