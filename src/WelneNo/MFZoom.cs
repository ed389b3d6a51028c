/*
 * Drives the zoom slider of the microfiche viewer. A left click whose ray hits this object starts
 * a drag, and while the button is held each frame's horizontal mouse movement moves the object
 * along one local axis between the minPos and maxPos markers. moveSlider turns the resulting
 * position into value, 0 at minPos and 1 at maxPos, and GameUpdateLoop maps that onto the shared
 * camera's field of view. Along the way it writes the Microfiche's slider_differential_fmod and
 * sets the slider emitter's EndStop and Speed parameters, and releasing the button zeroes the
 * speed.
 */
using UnityEngine;

namespace WelneNo
{

public class MFZoom : PausableMonoBehaviour {

    public Microfiche mf;
    public GameObject maxPos;
    public GameObject minPos;
    [Header("Parameters")]
    [Tooltip("Furthest zoom (highest FOV)")]
    [Range(1f, 179f)]
    public float FOV_max = 90f;
    [Tooltip("Nearest zoom (lowest FOV)")]
	[Range(1f, 179f)] //Note: changed to '1' from '0', as at '0' FOV and focus go to zero, and it gets confusing.
    public float FOV_min = 1f;
    [Tooltip("Movement axis of slider")]
    public eMicroficheControlAxis movementAxis = eMicroficheControlAxis.y;
    public float fmod_multiplier = 100f;
    private float FOV_range;
    private Vector2 mouse_oldPosition;
    private float mouseDeltaX;
    [HideInInspector]
    public float value;
    private bool bMouseDown;
    /// <summary>
    /// Latch so that EndStop 1 is sent only once per arrival at an end. Any free move clears it and
    /// sends EndStop 0.
    /// </summary>
    private bool bDidEndStopSfxEvent;

    public override void _Start () {
        if (mf == null) {
            // Falls back to the scene object named Microfiche_content when no Microfiche is
            // assigned in the inspector.
            mf = GameObject.Find("Microfiche_content").GetComponent<Microfiche>();
        }
        //Prevent FOV from being zero.
		FOV_max = Mathf.Clamp(FOV_max, 1f, 179f);
        // FOV_min cannot exceed FOV_max, so FOV_range is never negative. With the defaults 90 and
        // 1 it is 89.
        FOV_min = Mathf.Clamp(FOV_min, 1f, FOV_max);
        FOV_range = FOV_max - FOV_min;
    }

    public override void GameUpdateLoop () {

        // Only a click whose first hit is this object's own collider starts a drag.
        if (Input.GetMouseButtonDown(0)) {
            RaycastHit hit;
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hit)) {
                if (hit.collider.gameObject == this.gameObject) {
                    bMouseDown = true;
                }
            }
        }

        if (bMouseDown) {
            // Horizontal movement is used whatever movementAxis is, scaled by the display
            // resolution's height. For example, 108 pixels on a 1080-high display gives 0.1, which
            // moveSlider multiplies by 10 into 1 local unit.
            mouseDeltaX = (Input.mousePosition.x - mouse_oldPosition.x)/Screen.currentResolution.height;
            moveSlider (mouseDeltaX, 10f);
            // Example: value 0.5 with the defaults gives 90 - 0.5 * 89 = 45.5 degrees.
            setZoom (FOV_max - value * FOV_range);
        }

        if (Input.GetMouseButtonUp(0)) {
            bMouseDown = false;
            mf.slider_differential_fmod = 0f;
            if (mf.sfx_slider != null) {
                mf.sfx_slider.SetParameter ("Speed", mf.slider_differential_fmod);
            }
        }

        // Recorded every frame, whether the button is held or not, so the first drag frame
        // measures from the previous frame rather than from a stale position.
        mouse_oldPosition = Input.mousePosition;
    
    }

    public void setZoom (float fieldOfView) {
        //Prevent zoom from hitting zero (0 FOV);
        if (fieldOfView < 1f) {
            fieldOfView = 1f;
        }
        mf.Microfiche_Camera.fieldOfView = fieldOfView;
    }

	/// <summary>
	/// Each axis branch treats maxPos as the larger coordinate. A step that would reach or pass
	/// either end snaps the slider onto that end and becomes zero, so Speed reads zero while the
	/// slider is pinned. GameUpdateLoop passes 10 as moveAmountScale.
	/// </summary>
	public void moveSlider (float moveAmount, float moveAmountScale) {
        float moveMultiplier = moveAmount * moveAmountScale;
        Vector3 sliderPosition = transform.localPosition;
        if (movementAxis == eMicroficheControlAxis.x) {
            if (sliderPosition.x + moveMultiplier >= maxPos.transform.localPosition.x) {
                sliderPosition.x = maxPos.transform.localPosition.x;
                moveMultiplier = 0f;
                if (!bDidEndStopSfxEvent) {
                    if (mf.sfx_slider != null) {
                        mf.sfx_slider.SetParameter ("EndStop", 1f);
                    }
                    bDidEndStopSfxEvent = true;
                }
            } else if (sliderPosition.x + moveMultiplier <= minPos.transform.localPosition.x) {
                sliderPosition.x = minPos.transform.localPosition.x;
                moveMultiplier = 0f;
                if (!bDidEndStopSfxEvent) {
                    if (mf.sfx_slider != null) {
                        mf.sfx_slider.SetParameter ("EndStop", 1f);
                    }
                    bDidEndStopSfxEvent = true;
                }
            } else {
                bDidEndStopSfxEvent = false;
                if (mf.sfx_slider != null) {
                    mf.sfx_slider.SetParameter ("EndStop", 0f);
                }
            }
            transform.localPosition = new Vector3 (sliderPosition.x + moveMultiplier, sliderPosition.y, sliderPosition.z);
            sliderPosition = transform.localPosition;
            // value is recomputed from where the slider ended up. With minPos x at 0 and maxPos x
            // at 2, a slider at 0.5 gives 0.25.
            value = (sliderPosition.x - minPos.transform.localPosition.x) / (maxPos.transform.localPosition.x - minPos.transform.localPosition.x);
        } else if (movementAxis == eMicroficheControlAxis.y) {
            if (sliderPosition.y + moveMultiplier >= maxPos.transform.localPosition.y) {
                sliderPosition.y = maxPos.transform.localPosition.y;
                moveMultiplier = 0f;
                if (!bDidEndStopSfxEvent) {
                    if (mf.sfx_slider != null) {
                        mf.sfx_slider.SetParameter ("EndStop", 1f);
                    }
                    bDidEndStopSfxEvent = true;
                }
            } else if (sliderPosition.y + moveMultiplier <= minPos.transform.localPosition.y) {
                sliderPosition.y = minPos.transform.localPosition.y;
                moveMultiplier = 0f;
                if (!bDidEndStopSfxEvent) {
                    if (mf.sfx_slider != null) {
                        mf.sfx_slider.SetParameter ("EndStop", 1f);
                    }
                    bDidEndStopSfxEvent = true;
                }
            } else {
                bDidEndStopSfxEvent = false;
                if (mf.sfx_slider != null) {
                    mf.sfx_slider.SetParameter ("EndStop", 0f);
                }
            }
            transform.localPosition = new Vector3 (sliderPosition.x, sliderPosition.y + moveMultiplier, sliderPosition.z);
            sliderPosition = transform.localPosition;
            value = (sliderPosition.y - minPos.transform.localPosition.y) / (maxPos.transform.localPosition.y - minPos.transform.localPosition.y);
        } else if (movementAxis == eMicroficheControlAxis.z) {
            if (sliderPosition.z + moveMultiplier >= maxPos.transform.localPosition.z) {
                sliderPosition.z = maxPos.transform.localPosition.z;
                moveMultiplier = 0f;
                if (!bDidEndStopSfxEvent) {
                    if (mf.sfx_slider != null) {
                        mf.sfx_slider.SetParameter ("EndStop", 1f);
                    }
                    bDidEndStopSfxEvent = true;
                }
            } else if (sliderPosition.z + moveMultiplier <= minPos.transform.localPosition.z) {
                sliderPosition.z = minPos.transform.localPosition.z;
                moveMultiplier = 0f;
                if (!bDidEndStopSfxEvent) {
                    if (mf.sfx_slider != null) {
                        mf.sfx_slider.SetParameter ("EndStop", 1f);
                    }
                    bDidEndStopSfxEvent = true;
                }
            } else {
                bDidEndStopSfxEvent = false;
                if (mf.sfx_slider != null) {
                    mf.sfx_slider.SetParameter ("EndStop", 0f);
                }
            }
            transform.localPosition = new Vector3 (sliderPosition.x, sliderPosition.y, sliderPosition.z + moveMultiplier);
            sliderPosition = transform.localPosition;
            value = (sliderPosition.z - minPos.transform.localPosition.z) / (maxPos.transform.localPosition.z - minPos.transform.localPosition.z);
        }
        // Speed is the step size times fmod_multiplier, capped at 1. With the default 100, a step
        // of 0.01 local units already reaches the cap.
        mf.slider_differential_fmod = Mathf.Clamp01 (Mathf.Abs (moveMultiplier) * fmod_multiplier);
        if (mf.sfx_slider != null) {
            mf.sfx_slider.SetParameter ("Speed", mf.slider_differential_fmod);
        }
    }
}
}
