/*
 * Turns the camera it sits on toward the mouse: the further the cursor is from the screen centre,
 * the larger the pitch and yaw it eases toward, and with tracking off it eases back to its rest
 * rotation. Holding the right mouse button narrows the field of view and raises a multiplier that
 * widens the cursor-driven turn; both ease back once the button is released. _Start must run
 * before the update loop, since it caches the camera and its starting field of view.
 */
using UnityEngine;

namespace WelneNo
{
    /// <summary>
    /// USEFUL TO ADD TO CHARACTER CONTROLLERS - allows the player to look about the game when the cursor is hovered off the side of the screen. 
    /// </summary>
    public class CursorTracker : PausableMonoBehaviour
    {

        Camera thisCamera;
        [HideInInspector]
        public GameObject Target;

        Quaternion originalRotation;

        [Header("Cursor Tracking")]
        [Range(0f, 1f)]
        [Tooltip("Scale of rotation. 1 = 45 degree movement either side, and up / down.")]
        public float scale = 0.1f;
        [Tooltip("Glide speed. Higher values reduce glide time.")]
        [Range(0f, 1f)]
        public float speed = 0.05f;
        [Tooltip("Enables / disables cursor tracking")]
        public bool bFollowCursor = true;

        //FOV
        float FOV_original;
        [Tooltip("Target zoom angle (lower numbers = zoomier camera)")]
        [Header("Zooming")]
        [Range(1f, 110f)]
        public float FOV_zoom = 45f;
        [Tooltip("Zoom Speed. Higher values = faster zoom.")]
        [Range(1f, 50f)]
        public float FOV_zoomSpeed = 8f;
        [Range(1f, 20f)]
        [Tooltip("increase in translation movement that should be allowed when zooming in.")]
        public float FOV_scaleModifier = 10f;
        float FOV_scaleModifier_current = 1f;
        [Tooltip("Enables / disables RMB zooming")]
        public bool bAllowZoom = true;

        public override void _Start()
        {
            // Needs a Camera on this GameObject; the rest rotation is identity relative to the
            // parent, not the rotation the camera started with.
            thisCamera = GetComponent<Camera>();
            originalRotation = Quaternion.identity;
            FOV_original = thisCamera.fieldOfView;
        }

        public override void GameUpdateLoop()
        {
            if (bFollowCursor)
                moveTargetToCursor();
            else
                this.transform.localRotation = Quaternion.Slerp(this.transform.localRotation, originalRotation, speed);


            if (bAllowZoom)
            {
                if (Input.GetMouseButton(1))
                {
                    //smoothly switch to target FOV if bAllowZoom is true. 
                    if (bAllowZoom)
                    {
                        // Each call closes the fraction Time.deltaTime * FOV_zoomSpeed of the
                        // remaining gap: at 60 fps with speed 8 that is about 13 percent, so going
                        // from 60 toward 45 the first step lands near 58.
                        thisCamera.fieldOfView = Mathf.Lerp(thisCamera.fieldOfView, FOV_zoom, Time.deltaTime * FOV_zoomSpeed);
                        FOV_scaleModifier_current = Mathf.Lerp(FOV_scaleModifier_current, FOV_scaleModifier, Time.deltaTime * FOV_zoomSpeed);

                    }
                }
                else
                {
                    //smoothly switch to default FOV if bAllowZoom is true 
                    thisCamera.fieldOfView = Mathf.Lerp(thisCamera.fieldOfView, FOV_original, Time.deltaTime * FOV_zoomSpeed);
                    FOV_scaleModifier_current = Mathf.Lerp(FOV_scaleModifier_current, 1, Time.deltaTime * FOV_zoomSpeed);
                }
            }
        }

        public void moveTargetToCursor()
        {
            // Cursor offset from the screen centre as a fraction of the screen size, from -0.5 to
            // 0.5 while the cursor is on screen; the bottom-left corner gives (-0.5, -0.5).
            Vector2 distFromCenter = new Vector2(
                ((Input.mousePosition.x / Screen.width) - 0.5f),
                ((Input.mousePosition.y / Screen.height) - 0.5f)
                );

            Vector3 newRot = new Vector3(
                scale * (originalRotation.x + distFromCenter.x),
                scale * (originalRotation.y + distFromCenter.y),
                originalRotation.z
                );

                // Target angles are offset * scale * zoom multiplier * 45 degrees, so a cursor at
                // the right edge with scale 0.1 gives 2.25 degrees of yaw, or 22.5 when fully
                // zoomed with modifier 10. Pitch is negated so a cursor above the centre tilts the
                // view up, and speed is the fraction of the remaining turn taken per call.
                this.transform.localRotation = Quaternion.Slerp(
                    this.transform.localRotation,
                    Quaternion.Euler(-distFromCenter.y * scale * FOV_scaleModifier_current * 45, distFromCenter.x * scale * FOV_scaleModifier_current * 45, 0),
                    speed
                    );
        }

        public void followTarget()
        {
            gameObject.transform.LookAt(Target.transform);
        }

        public void storeOriginalPosition()
        {

        }

    }
}
