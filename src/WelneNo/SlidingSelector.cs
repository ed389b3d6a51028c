/*
 * A multi-position switch whose handle rests on one of an ordered list of point colliders.
 * Pressing on the handle starts a drag, during which whichever tagged point lies under the mouse
 * becomes the target. Pressing on a point instead steps the target one index at a time toward it,
 * pausing timeBetweenMovements between steps. setNewPosition clamps the target and commits it to
 * currentPos, and each frame the handle slides along the chosen axis toward that point, sending
 * the point's PlayMaker event when it lands after moving. Releasing the button can send a separate
 * MouseUpEvent, and raycasts consider only layers 8 and 9.
 */
using UnityEngine;

namespace WelneNo
{
public class SlidingSelector : PausableMonoBehaviour {

	[Header ("General")]
	[Tooltip ("Specify a tag for the position colliders. NOTE: must be different for each slider group. DO NOT put on the handle itself.")]
	public string ColliderTag;
	[Tooltip ("The starting position of the slider.")]
	public int startPosition;
	[Tooltip ("The handle of the slider switch.")]
	public GameObject SelectorHandle;
    [Tooltip ("Put here the colliders that are the control points for the slider. Each one can fire an FSM event (leave blank if not required). The slider will move through them in order, first to last.")]
	public RallalioTools.GameObjAndFsmEvent[] CollisionPoints;
    [Tooltip ("Event to call on mouse up")]
    public string MouseUpEvent;
	private RaycastHit hit;
	private Ray ray;
	/// <summary>
	/// currentPos is the index the handle animates toward. newPos is the candidate set by drags and
	/// steps, copied into currentPos only after clamping in setNewPosition.
	/// </summary>
	private int currentPos;
	private int newPos;
	private bool bMouseDown;
	private Vector2 mouse_originalPosition;
	private float mouseDelta;
	private Vector3[] CollisionPointLocalPositions;
	private float slideThroughCounter;
	private eMovementMode movementMode;
	private Vector3 clickedColliderPos;
    private bool doMouseUpEvents;
    private bool bFireEventOnFinishAnim;
    private bool bDoDragChecks;

	[Header("Axis control")]
	[Tooltip("Movement axis of this slider (x or y)")] 
	public eMovementAxis MovementAxis;
	[Tooltip("Invert control movement (flight controls)")]
	public bool InvertAxis;
	private int axis = 1;

	[Header ("Movement Speeds")]
	[Tooltip("If the user clicks a destination instead of the slider, move the slider through the points resting for this many seconds between points.")]
	[Range(0.2f, 1f)]
	public float timeBetweenMovements = 0.5f;
	[Tooltip("The speed at which the slider will animate between positions.")]
	[Range(0.1f, 1f)]
	public float animSpeed = 50f;

    [Header("PlayMaker Details")]
    [Tooltip("The game object containing the target FSM. \n Note: If there is more than one FSM on this game object, specify the name of the target FSM below.")]
    public PlayMakerFSM fsm;

    [Tooltip("The name of the FSM to target. This is not required if only one FSM exists on the game object specified above.")]
    public string FSMName;

    [Header("Enabled")]
    [Tooltip("Can be used to activate / deactivate this controller")]
    public bool bEnabled = true;

    //Define mouse modes here. If the user specifies multiple events in one clicking event, slide through them to the correct one.
    private enum eMovementMode {
        /// <summary>
        /// single is used for handle drags and slideThrough for clicks on a point.
        /// </summary>
        single,
        slideThrough,
    }

    public enum eMovementAxis {
        x,
		y,
		z,
    }

    /// <summary>
    /// +1 when coordinates increase from the first point to the last and -1 when they decrease, so
    /// a step toward the clicked point becomes the right index direction.
    /// </summary>
    private int flip = 1;

	public override void _Start () {
		startPosition = Mathf.Clamp(startPosition, 0, CollisionPoints.Length-1);
		currentPos = startPosition;
		newPos = currentPos;
		CollisionPointLocalPositions = new Vector3[CollisionPoints.Length];
		for (int i = 0; i < CollisionPoints.Length; i ++) {
			// Each point is given ColliderTag so the raycasts in GameUpdateLoop can tell this
			// group's points from other objects.
			CollisionPoints[i].gameObject.tag = ColliderTag;
			CollisionPointLocalPositions[i] = CollisionPoints[i].gameObject.transform.localPosition;
		}

        // The name lookup happens only when the object carries more than one FSM. An unknown name
        // leaves the assigned FSM in place.
        if (fsm != null && fsm.gameObject.GetComponents<PlayMakerFSM>().Length > 1) {
            if (!string.IsNullOrEmpty(FSMName)) {
                if (PlayMakerFSM.FindFsmOnGameObject(fsm.gameObject,FSMName) != null) {
                    fsm = PlayMakerFSM.FindFsmOnGameObject(fsm.gameObject,FSMName);
                }
            } else {
                Debug.LogWarning ("Warning: Multiple FSM instances found on gameObject, but no FSM name has been specified. Using first available FSM instead.");
            }
        }
    }

	public override void GameUpdateLoop () {
		if (bEnabled) {
            if (Input.GetMouseButtonDown (0)) {
                ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                // The mask 1 << 8 | 1 << 9 restricts hits to layers 8 and 9.
                if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << 8 | 1 << 9)) {
                    // Set by any press that hits something on those layers, not only this slider's
                    // parts, so MouseUpEvent can be sent on the release that follows.
                    doMouseUpEvents = true;
                    if (hit.collider.gameObject == SelectorHandle) {
                        bMouseDown = true;
                        bDoDragChecks = true;
                        mouse_originalPosition = Input.mousePosition;       
                        movementMode = eMovementMode.single;
                    } else if (hit.collider.gameObject.tag == ColliderTag) {
                        bMouseDown = true;
                        mouse_originalPosition = Input.mousePosition;
                        movementMode = eMovementMode.slideThrough;
                        clickedColliderPos = hit.collider.gameObject.transform.localPosition;
                        // Presetting the counter to the full interval makes the first step happen
                        // in this same frame's setNewPosition call.
                        slideThroughCounter = timeBetweenMovements;
                    }
                }
            }

            if (bDoDragChecks) {
                ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << 8 | 1 << 9)) {
                    if (hit.collider.gameObject.tag == ColliderTag) {
                        for (int i = 0; i < CollisionPoints.Length; i ++) {
                            // Points are matched by local position, so if two points share one,
                            // the later index wins.
                            if (CollisionPoints[i].gameObject.transform.localPosition == hit.collider.gameObject.transform.localPosition) {
                                newPos = i;
                            }
                        }
                    }
                }
            }

            // In single mode, setNewPosition only clamps and commits the newPos picked by the drag
            // check above.
            if (bMouseDown) {
                setNewPosition (movementMode);
            }

            // Release ends both modes, and doMouseUpEvents is cleared whether or not an event was
            // sent.
            if (Input.GetMouseButtonUp(0)) {
                bMouseDown = false;
                bDoDragChecks = false;
                if (doMouseUpEvents && !string.IsNullOrEmpty(MouseUpEvent)) {
                    if (fsm != null) {
                        fsm.SendEvent (MouseUpEvent);
                        Debug.Log ("SlidingSelector: event " + MouseUpEvent + " sent to FSM: " + fsm.FsmName + ".");
                    } else {
                        Debug.LogError ("SlidingSelector Error:You have specified an event, but there is no FSM specified to send events to.");
                    }
                }
                doMouseUpEvents = false;
            }

            // Only the active axis is compared. Exact equality works because MoveTowards returns
            // the target itself once it is within one step. The flag makes the event fire once per
            // completed move rather than every frame at rest.
            if (MovementAxis == eMovementAxis.x) {
                //Does the handle and current point match? If not, this object hasn't finished moving.
                if (SelectorHandle.transform.localPosition.x != CollisionPoints[currentPos].gameObject.transform.localPosition.x) {
                    bFireEventOnFinishAnim = true;
                    moveToNewPosition();
                } else if (bFireEventOnFinishAnim) {
                    bFireEventOnFinishAnim = false;
                    sendFSMEvent();
                }
            } else if (MovementAxis == eMovementAxis.y) {
                //Does the handle and current point match? If not, this object hasn't finished moving.
                if (SelectorHandle.transform.localPosition.y != CollisionPoints[currentPos].gameObject.transform.localPosition.y) {
                    bFireEventOnFinishAnim = true;
                    moveToNewPosition();
                } else if (bFireEventOnFinishAnim) {
                    bFireEventOnFinishAnim = false;
                    sendFSMEvent();
                }
            } else if (MovementAxis == eMovementAxis.z) {
                //Does the handle and current point match? If not, this object hasn't finished moving.
                if (SelectorHandle.transform.localPosition.z != CollisionPoints[currentPos].gameObject.transform.localPosition.z) {
                    bFireEventOnFinishAnim = true;
                    moveToNewPosition();
                } else if (bFireEventOnFinishAnim) {
                    bFireEventOnFinishAnim = false;
                    sendFSMEvent();
                }
            }
        }
    }

    //When the button is down, modify the new position based axis movement (set invert settings accordingly)
    private void setNewPosition (eMovementMode mode) {
        // This only logs a warning, and the code below still runs.
        if (CollisionPoints.Length < 1) {
            Debug.LogWarning ("Warning: Slider on " + this.gameObject.name + " does not have any target collision points.");
        }

        if (InvertAxis) {
            axis = -1;
        }
        else {
            axis = 1;
        }

		if (mode == eMovementMode.slideThrough) {
			// Steps come one per interval. With 0.5 seconds and the handle at index 1, holding on
			// point 4 targets 2 at once, then 3 after 0.5 seconds and 4 after 1 second, while the
			// handle is still short of point 4.
			slideThroughCounter += Time.deltaTime;
			if (slideThroughCounter >= timeBetweenMovements) {
				if (MovementAxis == eMovementAxis.x) {
                    if (CollisionPoints[0].gameObject.transform.localPosition.x > CollisionPoints[CollisionPoints.Length-1].gameObject.transform.localPosition.x) {
                        flip = -1;
                    } else {
                        flip = 1;
                    }
					// Direction compares the clicked point with the handle's present position,
					// which may still be animating. When the two coincide, neither branch changes
					// newPos.
					if (clickedColliderPos.x > SelectorHandle.transform.localPosition.x) {
						newPos = currentPos + flip*1;
					} else if (clickedColliderPos.x < SelectorHandle.transform.localPosition.x) {
						newPos = currentPos - flip*1;
					}
				} else if (MovementAxis == eMovementAxis.y) {
                    if (CollisionPoints[0].gameObject.transform.localPosition.y > CollisionPoints[CollisionPoints.Length-1].gameObject.transform.localPosition.y) {
                        flip = -1;
                    } else {
                        flip = 1;
                    }
					if (clickedColliderPos.y > SelectorHandle.transform.localPosition.y) {
						newPos = currentPos + flip*1;
					} else if (clickedColliderPos.y < SelectorHandle.transform.localPosition.y) {
						newPos = currentPos - flip*1;
					}
				} else if (MovementAxis == eMovementAxis.z) {
                    if (CollisionPoints[0].gameObject.transform.localPosition.z > CollisionPoints[CollisionPoints.Length-1].gameObject.transform.localPosition.z) {
                        flip = -1;
                    } else {
                        flip = 1;
                    }
					if (clickedColliderPos.z > SelectorHandle.transform.localPosition.z) {
						newPos = currentPos + flip*1;
					} else if (clickedColliderPos.z < SelectorHandle.transform.localPosition.z) {
						newPos = currentPos - flip*1;
					}
                }
				slideThroughCounter = 0f;
			}
		}

        // Clamping keeps steps past either end on the end index.
        if (newPos >= CollisionPoints.Length) {
			newPos = CollisionPoints.Length-1;
		}
		else if (newPos < 0) {
			newPos = 0;
		}
		currentPos = newPos;
	}

	public void moveToNewPosition () {
        // Scaling by frame time makes the distance covered per second independent of frame rate.
        float tempSpeed = animSpeed * Time.deltaTime;

		if (MovementAxis == eMovementAxis.x) {
			SelectorHandle.transform.localPosition = Vector3.MoveTowards (SelectorHandle.transform.localPosition, new Vector3(CollisionPoints[currentPos].gameObject.transform.localPosition.x, 
				SelectorHandle.transform.localPosition.y, SelectorHandle.transform.localPosition.z), tempSpeed);
		}
		if (MovementAxis == eMovementAxis.y) {
			SelectorHandle.transform.localPosition = Vector3.MoveTowards (SelectorHandle.transform.localPosition, new Vector3(SelectorHandle.transform.localPosition.x, 
				CollisionPoints[currentPos].gameObject.transform.localPosition.y, SelectorHandle.transform.localPosition.z), tempSpeed);
		}
		if (MovementAxis == eMovementAxis.z) {
			SelectorHandle.transform.localPosition = Vector3.MoveTowards (SelectorHandle.transform.localPosition, new Vector3(SelectorHandle.transform.localPosition.x, 
					SelectorHandle.transform.localPosition.y, CollisionPoints[currentPos].gameObject.transform.localPosition.z), tempSpeed);
		}
	}

    //Send events to Playmaker
    private void sendFSMEvent () {
        //Does the user want to fire off an event when this position is moved to? Check for this event, and fire it (empty fields not allowed).
        if (!string.IsNullOrEmpty(CollisionPoints[newPos].eventName)) {
            // A missing FSM is skipped silently here, whereas a MouseUpEvent without an FSM logs
            // an error.
            if (fsm != null) {
                fsm.SendEvent (CollisionPoints[newPos].eventName);
            }
        }
    }
}

}
