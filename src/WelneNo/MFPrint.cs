/*
 * Clicking this object prints whatever sits at the centre of the microfiche view: a ray from the
 * middle of mf's camera picks an object, whose name is stored and, when an FSM and event name are
 * set, written into FSM variables together with a focus flag before the event is sent. At start,
 * if the target game object carries several PlayMakerFSM components, FSMName picks one; otherwise
 * the assigned component is kept.
 */
using UnityEngine;

namespace WelneNo
{
	public class MFPrint : PausableMonoBehaviour 
	{
		[Tooltip("The microfiche main component. The script should find this automatically.")]
		public Microfiche mf;

		[Tooltip("The game object containing the target FSM. \n Note: If there is more than one FSM on this game object, specify the name of the target FSM below.")]
		public PlayMakerFSM fsm;
		

		[Tooltip("The name of the FSM to target. This is not required if only one FSM exists on the game object specified above.")]
		public string FSMName;

		[Tooltip("The name of the event to send to the specified FSM.")]
		public string FSMEventName;


		[Tooltip("The name of the FSM variable that will receive the RaycastHit gameobject's name.")]
		public string FSMNameVariable;
		
		[Tooltip("The name of the FSM variable that will store whether in / out of focus.")]
		public string FSMInFocusVariable;

		[Tooltip("The name of the last object hit by the microfiche screen Raycast.")]
		public string HitObjectName = "<none yet...>";
		
		public override void _Start () 
		{
			// Microfiche object.
			if(mf == null)
			{
				mf = GameObject.Find("Microfiche_content").GetComponent<Microfiche>();
			}
			
			// Check for multiple FSMs on parent gameObject.
			if(fsm != null && fsm.gameObject.GetComponents<PlayMakerFSM>().Length > 1)
			{
				if(!string.IsNullOrEmpty(FSMName))
				{
					// With no match, or with no name given, a warning is logged and the fsm
					// assigned in the Inspector stays in use.
					if(PlayMakerFSM.FindFsmOnGameObject(fsm.gameObject, FSMName) != null)
						{
							fsm = PlayMakerFSM.FindFsmOnGameObject(fsm.gameObject, FSMName);
						}
					else
					{
						Debug.LogWarning ("Warning: Multiple FSM instances found on gameObject, but specified name does not match any of them. Using first available FSM instaead.");
					}
				}
				else
				{
					Debug.LogWarning ("Warning: Multiple FSM instances found on gameObject, but no FSM name has been specified. Using first available FSM instead.");
				}				
			}
		}
		
		// Update is called once per frame
		public override void GameUpdateLoop() 
		{
			// Print raycast on click.
			if(Input.GetMouseButtonDown(0))
			{
				RaycastHit Hit;
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				if(Physics.Raycast(ray, out Hit) && Hit.collider.gameObject == gameObject)
				{
					print();
				}
			}
		}	

		public void print()
		{
			RaycastHit Hit;
			// Viewport point (0.5, 0.5) is the camera's centre; with no hit, HitObjectName and the
			// FSM stay unchanged.
			if(Physics.Raycast(mf.Microfiche_Camera.ViewportPointToRay(new Vector3(.5f,.5f,0f)), out Hit))
			{
				HitObjectName = Hit.collider.gameObject.name;
				
				// Pass RaycastHit values to FSM.
				if(fsm != null && !string.IsNullOrEmpty(FSMEventName))
				{
					// Variables are filled before SendEvent so the FSM reads this click's values
					// when it handles the event.
					fsm.FsmVariables.FindFsmString(FSMNameVariable).Value = HitObjectName;
					
					// FocusSlider is within Articles mask if zero.
					if (mf.focus<=0.1f)
					{
						// In focus means mf.focus is at most 0.1, e.g. 0.05 gives true and 0.2
						// gives false.
						fsm.FsmVariables.FindFsmBool(FSMInFocusVariable).Value = true;
					}
					else
					{
						fsm.FsmVariables.FindFsmBool(FSMInFocusVariable).Value = false;
					}
					
					// Send event.
					fsm.SendEvent(FSMEventName);
				}
			}
		}	
	}
}
