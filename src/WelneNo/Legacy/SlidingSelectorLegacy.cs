/*
 * Drives a multi-position slider handle with the mouse. A press on the handle lets mouse drag step
 * it one control point at a time. A press on a tagged control point steps it toward that point at
 * a fixed interval for as long as the button is held. Each frame GameUpdateLoop raycasts on press,
 * calls setNewPosition while the button is down to choose the target index currentPos, then calls
 * moveToNewPosition to animate the handle along one local axis toward that point. When the handle
 * reaches the target after moving, sendFSMEvent sends that point's PlayMaker event once. _Start
 * must run first, since it clamps the start index, tags the points and resolves the target FSM.
 */
using RallalioTools;
using UnityEngine;

namespace WelneNo.Legacy
{
	public class SlidingSelectorLegacy : PausableMonoBehaviour
	{
		[Header("General")]
		[Tooltip("Specify a tag for the position colliders. NOTE: must be different for each slider group. DO NOT put on the handle itself.")]
		public string ColliderTag;
		
		[Tooltip ("The starting position of the slider.")]
		public int startPosition;

		[Tooltip ("The handle of the slider switch.")]
		public GameObject SelectorHandle;

		[Tooltip("Put here the colliders that are the control points for the slider. Each one can fire an FSM event (leave blank if not required). The slider will move through them in order, first to last.")]
		public GameObjAndFsmEvent[] CollisionPoints;

		[Tooltip("Event to call on mouse up")]
		public string MouseUpEvent;

		[Range(0.1f, 1f)]
		[Header("Movement Speeds")]
		[Tooltip ("The amount of mouse movement required to move the slider to the next position.")]
		public float stickiness = 1f;

		[Tooltip("If the user clicks a destination instead of the slider, move the slider through the points resting for this many seconds between points.")]
		[Range(0.2f, 1f)]
		public float timeBetweenMovements = 0.5f;

		[Range(0.1f, 1f)]
		[Tooltip ("The speed at which the slider will animate between positions.")]
		public float animSpeed = 50;

		[Header("Axis control")]
		[Tooltip("Movement axis of this slider (x or y)")]
		public eMovementAxis MovementAxis;

		[Tooltip("Invert control movement (flight controls)")]
		public bool InvertAxis = false;

		/// <summary>
		/// For z, dragging reads vertical mouse movement, the same as for y.
		/// </summary>
		public enum eMovementAxis
		{
			x,
			y,
			z
		}



		[Header("PlayMaker Details")]
		[Tooltip ("The game object containing the target FSM. \n Note: If there is more than one FSM on this game object, specify the name of the target FSM below.")]
		public PlayMakerFSM fsm;

		[Tooltip ("The name of the FSM to target. This is not required if only one FSM exists on the game object specified above.")]
		public string FSMName;
		
		private RaycastHit hit;
		private Ray ray;
		/// <summary>
		/// Index of the point the handle animates toward; only setNewPosition changes it, and only
		/// after clamping.
		/// </summary>
		private int currentPos;
		/// <summary>
		/// Candidate index kept between frames, so in drag mode currentPos stays put until a
		/// threshold is crossed.
		/// </summary>
		private int newPos;
		private bool bMouseDown = false;
		/// <summary>
		/// Anchor for measuring a drag. It is reset after each step, so every further step needs a
		/// fresh threshold of movement.
		/// </summary>
		private Vector2 mouse_originalPosition;
		private float mouseDelta;
		/// <summary>
		/// Sign multipliers: axis is -1 when InvertAxis is set, and flip is -1 when the first point
		/// lies at a greater coordinate than the last, so that index order runs against the axis.
		/// </summary>
		private int axis = 1;
		private int flip = 1;
		
		private Vector3[] CollisionPointLocalPositions;

		/// <summary>
		/// Seconds since the last slide-through step, compared with timeBetweenMovements.
		/// </summary>
		private float slideThroughCounter;

		enum eMovementMode
		{
			single,
			slideThrough
		}
		private eMovementMode movementMode;

		/// <summary>
		/// Local position of the point clicked in slide-through mode, compared with the handle at
		/// each step to choose a direction.
		/// </summary>
		private Vector3 clickedColliderPos;

		/// <summary>
		/// True only when the current press hit something on the raycast layers, so a release after
		/// a miss sends no mouse-up event.
		/// </summary>
		private bool doMouseUpEvents;

		/// <summary>
		/// Set while the handle is still moving and cleared once it arrives, so each arrival sends
		/// the point's event once.
		/// </summary>
		private bool bFireEventOnFinishAnim;


		//===============================================================================================

		public override void _Start ()
		{
			startPosition = Mathf.Clamp (startPosition, 0, CollisionPoints.Length-1);
			currentPos = startPosition;
			newPos = currentPos;

			CollisionPointLocalPositions = new Vector3[CollisionPoints.Length];

			// Tagging the points here is what lets GameUpdateLoop recognise clicks on them.
			for(int i = 0; i < CollisionPoints.Length; i++)
			{
				CollisionPoints[i].gameObject.tag = ColliderTag;
				CollisionPointLocalPositions[i] = CollisionPoints[i].gameObject.transform.localPosition;
			}

			// If multiple FSM instances present on gameObject, specify target FSM
			if(fsm != null && fsm.gameObject.GetComponents<PlayMakerFSM>().Length > 1)
			{
				if(!string.IsNullOrEmpty(FSMName))
				{
					// If no FSM with that name is found, the fsm assigned in the inspector is
					// kept.
					if(PlayMakerFSM.FindFsmOnGameObject (fsm.gameObject, FSMName) != null)
					{
						fsm = PlayMakerFSM.FindFsmOnGameObject (fsm.gameObject, FSMName);
					}else
					{
					}
				}else
				{
					Debug.LogWarning("Warning: Multiple FSM instances found on gameObject, but no FSM name has been specified. Using first available FSM instead.");
				}
			}
		}

		//===============================================================================================

		public override void GameUpdateLoop ()
		{
			if(Input.GetMouseButtonDown(0))
			{
				ray = Camera.main.ScreenPointToRay (Input.mousePosition);
				
				// The raycast only hits colliders on layers 8 and 9, so the handle and the points
				// must sit on those layers to be clickable.
				if(Physics.Raycast(ray, out hit, float.PositiveInfinity, 1 << 8 | 1 << 9))
				{
					doMouseUpEvents = true;
					if(hit.collider.gameObject == SelectorHandle)
					{
						Debug.Log ("Got handle");
						bMouseDown = true;
						mouse_originalPosition = Input.mousePosition;
						movementMode = eMovementMode.single;
					}else
					if(hit.collider.gameObject.tag == ColliderTag)
					{
						bMouseDown = true;
						mouse_originalPosition = Input.mousePosition;
						movementMode = eMovementMode.slideThrough;
						clickedColliderPos = hit.collider.gameObject.transform.localPosition;

						// Starting the counter at the full interval makes setNewPosition take the
						// first step on this same frame, since it adds the frame time and then
						// tests with >=.
						slideThroughCounter = timeBetweenMovements;
					}
				}
			}
			
			// This runs every frame the button is held, so slide-through keeps stepping until
			// release and then stops at the current target.
			if(bMouseDown)
			{
				setNewPosition(movementMode);
			}
			
			if(Input.GetMouseButtonUp(0))
			{
				bMouseDown = false;
				if(doMouseUpEvents && !string.IsNullOrEmpty (MouseUpEvent))
				{
					if(fsm != null)
					{
						fsm.SendEvent(MouseUpEvent);
						Debug.Log ("SlidingSelector: event "+MouseUpEvent+" sent to FSM: "+fsm.FsmName+".");
					}else{ 
						Debug.LogError("SlidingSelector Error:You have specified an event, but there is no FSM specified to send events to.");
					}
				}else
				{
					
				}
				doMouseUpEvents = false;
			}
			
			// The handle's coordinate is compared exactly with the target's coordinate. This works
			// because Vector3.MoveTowards returns the target itself once the remaining distance
			// fits in one frame's step. If the handle does not start on the start point, it
			// animates there and then sends that point's event.
			if(MovementAxis == eMovementAxis.x)
			{
				if(SelectorHandle.transform.localPosition.x != CollisionPoints[currentPos].gameObject.transform.localPosition.x)
				{
					bFireEventOnFinishAnim = true;
					moveToNewPosition();
				}else
				{
					if(bFireEventOnFinishAnim)
					{
						bFireEventOnFinishAnim = false;
						sendFSMEvent();
					}
				}
			}else if(MovementAxis == eMovementAxis.y)
			{
				if(SelectorHandle.transform.localPosition.y != CollisionPoints[currentPos].gameObject.transform.localPosition.y)
				{
					bFireEventOnFinishAnim = true;
					moveToNewPosition();
				}else
				{
					if(bFireEventOnFinishAnim)
					{
						bFireEventOnFinishAnim = false;
						sendFSMEvent();
					}
				}

			}else if(MovementAxis == eMovementAxis.z)
			{
				if(SelectorHandle.transform.localPosition.z != CollisionPoints[currentPos].gameObject.transform.localPosition.z)
				{
					bFireEventOnFinishAnim = true;
					moveToNewPosition();
				}else
				{
					if(bFireEventOnFinishAnim)
					{
						bFireEventOnFinishAnim = false;
						sendFSMEvent();
					}
				}
				
			}
		}

		//===============================================================================================

		void setNewPosition(eMovementMode mode)
		{

			if(CollisionPoints.Length<1)
			{
				Debug.LogWarning("Warning: Slider on "+gameObject.name+" does not have any target collision points.");
			}

			if(InvertAxis)
			{
				axis = -1;
			}else{
				axis =1;
			}

			if(mode == eMovementMode.single)
			{
				if(MovementAxis == eMovementAxis.x)
				{
					// The drag is measured as a fraction of the screen. For example, 200 pixels
					// right on a 1920-wide screen gives about 0.104, which is above 0.1 at
					// stickiness 1, so newPos becomes currentPos+1.
					mouseDelta = (axis * (Input.mousePosition.x - mouse_originalPosition.x) / Screen.currentResolution.width);
				}else if(MovementAxis == eMovementAxis.y)
				{
					mouseDelta = (axis * (Input.mousePosition.y - mouse_originalPosition.y) / Screen.currentResolution.height);
				}else if(MovementAxis == eMovementAxis.z)
				{
					mouseDelta = (axis * (Input.mousePosition.y - mouse_originalPosition.y) / Screen.currentResolution.height);
				}
				
				if(mouseDelta >= 0f && mouseDelta > (stickiness/10f))
				{
					mouse_originalPosition = Input.mousePosition;
					// At most one step is taken per frame, however far the mouse moved.
					newPos = currentPos + 1;
				}else if(mouseDelta < 0f && mouseDelta < -(stickiness/10f))
				{
					mouse_originalPosition = Input.mousePosition;
					newPos = currentPos - 1;
				}
			}else if(mode == eMovementMode.slideThrough)
			{
				slideThroughCounter += Time.deltaTime;
				if(slideThroughCounter >= timeBetweenMovements)
				{
				
					if(MovementAxis == eMovementAxis.x)
					{
						if(CollisionPoints[0].gameObject.transform.localPosition.x > CollisionPoints[CollisionPoints.Length-1].gameObject.transform.localPosition.x)
						{
							flip = -1;
						}else{
							flip = 1;
						}

						// The direction comes from the handle's animated position, not from the
						// target index. With points at x = 0,1,2,3 and a click on 3, the index
						// rises every interval; if it is already 3 while the handle sits at 2.4,
						// newPos becomes 4 and is clamped back to 3.
						if(clickedColliderPos.x > SelectorHandle.transform.localPosition.x)
						{
							newPos = currentPos + flip*1;
						}else if(clickedColliderPos.x < SelectorHandle.transform.localPosition.x)
						{
							newPos = currentPos - flip*1;
						}
					}else if(MovementAxis == eMovementAxis.y)
					{
						if(CollisionPoints[0].gameObject.transform.localPosition.y > CollisionPoints[CollisionPoints.Length-1].gameObject.transform.localPosition.y)
						{
							flip = -1;
						}else{
							flip = 1;
						}

						if(clickedColliderPos.y > SelectorHandle.transform.localPosition.y)
						{
							newPos = currentPos + flip*1;
						}else if(clickedColliderPos.y < SelectorHandle.transform.localPosition.y)
						{
							newPos = currentPos - flip*1;
						}
					}else if(MovementAxis == eMovementAxis.z)
					{
						if(CollisionPoints[0].gameObject.transform.localPosition.z > CollisionPoints[CollisionPoints.Length-1].gameObject.transform.localPosition.z)
						{
							flip = -1;
						}else{
							flip = 1;
						}

						if(clickedColliderPos.z > SelectorHandle.transform.localPosition.z)
						{
							newPos = currentPos + flip*1;
						}else if(clickedColliderPos.z < SelectorHandle.transform.localPosition.z)
						{
							newPos = currentPos - flip*1;
						}
					}

					// Restarts the interval only after a step is attempted, so there is exactly
					// one attempt per timeBetweenMovements.
					slideThroughCounter = 0;
				}
				
				
			}

			///////////////////////////////////
			//Check new position is within bounds, and assign	
			if(newPos >= CollisionPoints.Length)
			{
				newPos = (CollisionPoints.Length-1);
			}else if(newPos < 0)
			{
				newPos = 0;
			}
			currentPos = newPos;
		}
		
		//===============================================================================================

		public void moveToNewPosition()
		{
			// Maximum distance for this frame; for example, animSpeed 50 at 0.02 seconds per frame
			// moves up to 1 local unit.
			float tempSpeed = (animSpeed * Time.deltaTime);
			// Only the chosen axis component comes from the point; the other two keep the handle's
			// own values, so it slides in a straight line.
			if(MovementAxis == eMovementAxis.x)
			SelectorHandle.transform.localPosition = Vector3.MoveTowards(
				SelectorHandle.transform.localPosition, new Vector3 
				(CollisionPoints[currentPos].gameObject.transform.localPosition.x, SelectorHandle.transform.localPosition.y, SelectorHandle.transform.localPosition.z),tempSpeed
				);

			if(MovementAxis == eMovementAxis.y)
				SelectorHandle.transform.localPosition = Vector3.MoveTowards(
					SelectorHandle.transform.localPosition, new Vector3 
					(SelectorHandle.transform.localPosition.x, CollisionPoints[currentPos].gameObject.transform.localPosition.y, SelectorHandle.transform.localPosition.z),tempSpeed
					);

			if(MovementAxis == eMovementAxis.z)
				SelectorHandle.transform.localPosition = Vector3.MoveTowards(
					SelectorHandle.transform.localPosition, new Vector3 
					(SelectorHandle.transform.localPosition.x, SelectorHandle.transform.localPosition.y, CollisionPoints[currentPos].gameObject.transform.localPosition.z),tempSpeed
					);
		}

	void sendFSMEvent()
	{
		// newPos equals currentPos here, because setNewPosition assigns one from the other after
		// clamping. An empty event name sends nothing.
		if(string.IsNullOrEmpty (CollisionPoints[newPos].eventName))
		{
			
		}else
		{
			if(fsm != null)
			{
				fsm.SendEvent(CollisionPoints[newPos].eventName);
				Debug.Log ("SlidingSelector: event "+CollisionPoints[newPos].eventName+" sent to FSM: "+fsm.FsmName+".");
			}else{ 
				Debug.LogError("SlidingSelector Error:You have specified an event, but there is no FSM specified to send events to.");
			}
		}
	}
	}
}
