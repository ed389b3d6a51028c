/*
 * Central state for the microfiche viewer. It holds the camera, reel, control objects and FMOD
 * emitters, and exposes fields that controls such as MFZoom write into. Each frame it switches the
 * transport sound on or off from jogSpeed_fmod and sets the camera's blur from how far apart the
 * zoom and focus slider values are. jog moves the camera mount left or right along the reel,
 * stopping short of either end.
 */
using UnityEngine;
using System.Collections.Generic;
using FMODUnity;
using FMOD;
using FMOD.Studio;

namespace WelneNo
{
public class Microfiche : PausableMonoBehaviour {
    
    [Header ("General")]
    [Tooltip("The article we are currently looking for")]
    public string TargetArticleName;
    public AnimationCurve jog_AccelCurve;
    public GameObject Microfiche_Camera_Mount;
    public GameObject Microfiche_Camera_Panner;
    public Camera Microfiche_Camera;
    public GameObject Microfilm_reel;
    public GameObject button_back;
    public GameObject button_forward;
    public GameObject dial_rotate;
    public GameObject slider_zoom;
    public GameObject slider_focus;
    public GameObject trackpad_pan;
    public GameObject button_print;
    private MFTargetInfo targetInfo;
    public float indent_left = 100f;
    public float indent_right = 100f;
    private float jogSpeed_max = 100f;
    public float focus;

    
    public StudioEventEmitter sfx_transport;
    public StudioEventEmitter sfx_rotation;
    public StudioEventEmitter sfx_slider;
    public StudioEventEmitter sfx_trackpad;
    public float jogSpeed_fmod;
    public float rotate_differential_fmod;
    public float slider_differential_fmod;
    private float mouseDown_timeElapsed;
    private bool bMouseDown;
    /// <summary>
    /// Read once in _Start. jog uses its width to locate the reel's ends.
    /// </summary>
    private Vector2 microfilmDimensions;
    private List<MicroFichePage> pages;

    public override void _Start () {
        microfilmDimensions = new Vector2 (Microfilm_reel.GetComponent<RectTransform>().sizeDelta.x, Microfilm_reel.GetComponent<RectTransform>().sizeDelta.y);
    }

    public override void GameUpdateLoop () {
        if (sfx_transport != null) {
            if (jogSpeed_fmod == 0f) {
                sfx_transport.SetParameter ("TransportOn", 0f);
            } else {
                sfx_transport.SetParameter ("TransportOn", 1f);
            }

            if (sfx_transport.instance != null) {
                sfx_transport.SetParameter ("Speed", jogSpeed_fmod);
            }
        }

        //Focus
        var mb_blur = Microfiche_Camera.GetComponent<MicroficheBlur>();
        // Example: a zoom value of 0.8 and a focus value of 0.3 give 0.5, so blur is enabled with
        // spread 0.4. A gap of 0.1 or less turns blur off.
        focus = Mathf.Abs(slider_zoom.GetComponent<MFZoom>().value - slider_focus.GetComponent<MFFocus>().value);
        if (focus <= 0.1f && mb_blur.enabled) {
            if (mb_blur.enabled) {
                mb_blur.enabled = false;
            }
        } else if (focus > 0.1f) {
            if (!mb_blur.enabled) {
                mb_blur.enabled = true;
            }
            // Subtracting the 0.1 dead zone lets the spread start near zero right at its edge
            // instead of jumping.
            focus -= 0.1f;
            mb_blur.blurSpread = focus;
        }
    }

    //Controls for forward and back
	public void jog (float jogSpeed) {
        // The step per call is jogSpeed_max raised to the power of the absolute jogSpeed. With
        // 100, a speed of 0.5 moves 10 units and 1 moves 100, but any small nonzero speed still
        // moves about 1 unit because 100 to the power 0 is 1. Zero moves nothing.
        jogSpeed = Mathf.Clamp (jogSpeed, -1f, 1f);

        Vector3 initPosition = Microfiche_Camera_Mount.transform.localPosition;

        if (jogSpeed > 0) {
            // The bound is the reel's world x plus half its width, less indent_right, all times
            // the reel's local x scale, compared against the mount's world x. The move itself is
            // applied in local space.
            if (Microfiche_Camera_Mount.transform.position.x < ((Microfilm_reel.transform.position.x + microfilmDimensions.x/2) - indent_right) * Microfilm_reel.transform.localScale.x) {
                Microfiche_Camera_Mount.transform.localPosition = new Vector3 (initPosition.x + Mathf.Pow(jogSpeed_max, jogSpeed), initPosition.y, initPosition.z);
            }
            else {
                // Zeroing the speed at a bound makes jogSpeed_fmod 0, so the next frame turns the
                // transport sound off.
                jogSpeed = 0f;
            }
        }

        if (jogSpeed < 0) {
            if (Microfiche_Camera_Mount.transform.position.x > ((Microfilm_reel.transform.position.x - microfilmDimensions.x/2) + indent_left) * Microfilm_reel.transform.localScale.x) {
                Microfiche_Camera_Mount.transform.localPosition = new Vector3 (initPosition.x - Mathf.Pow(jogSpeed_max, Mathf.Abs(jogSpeed)), initPosition.y, initPosition.z);
            }
            else {
                jogSpeed = 0f;
            }
        }

        jogSpeed_fmod = Mathf.Abs (jogSpeed);
	}
}

}
