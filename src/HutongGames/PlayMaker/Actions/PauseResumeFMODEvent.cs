/*
 * A PlayMaker action that, on entering its state, pauses or resumes the running FMOD instance of
 * the StudioEventEmitter found on EventGO, as TogglePause says, and then finishes.
 */
using UnityEngine;
using WelneNo;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Audio)]
    [Tooltip("Toggles pause on an FMOD instance which is currently running.")]
    public class PauseResumeFMODEvent : PausableFSMStateAction
    {
        
        [RequiredField]
        [Tooltip("Game object containing the FMOD event instance.")]
        public GameObject EventGO;
        FMODUnity.StudioEventEmitter emitter;

        [Tooltip("Toggle TRUE to pause the specified instance; toggle FALSE to resume playback.")]
        public bool TogglePause = true;

        public override void _OnEnter()
        {
            // Each early return skips Finish, so a missing object, emitter or instance leaves the
            // action unfinished.
            if(EventGO == null)
            {
                return;
            }

            emitter = EventGO.GetComponent<FMODUnity.StudioEventEmitter>();

            if(emitter == null)
            {
                return;
            }

            if(emitter.instance == null)
            {
                return;
            }

            emitter.instance.setPaused(TogglePause);

            Finish();
        }
    }
    
}
