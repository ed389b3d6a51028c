using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Audio)]
    [Tooltip("Updates values in an FMODStudioEventEmitter")]
    public class StopFMODEvent : WelneNo.PausableFSMStateAction
	{
		[RequiredField]
		[Tooltip("Game object containing the FMOD event instance.")]
		public GameObject EventGO;
		
		//module members
		private FMODUnity.StudioEventEmitter emitter;
		
		public override void _OnEnter()
        {
			//cancel if event gameObject not specified
			if (EventGO == null) { return; }
			
			//cancel if emitter is not set on our game object
			emitter = EventGO.GetComponent<FMODUnity.StudioEventEmitter>();
			if (emitter == null) { return; }
			
			//stop
			emitter.Stop();
			
			Finish();
        }
    }
}
