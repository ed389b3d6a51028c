using UnityEngine;

namespace WelneNo
{
	/// <summary>
	/// Circular trackpad: dragging pans the microfiche camera, and on release the output eases back
	/// as the camera returns to its mount.
	/// </summary>
	public class MFTrackpad : PausableMonoBehaviour 
	{
		public Microfiche mf;
		public GameObject trace_cube;
		
		public GameObject joypad_prop;

		// Pan parameters
		[Header ("Parameters")]
		[Tooltip("The smoothing speed of the trackpad.")]
		[Range(1f, 30f)]public float glideSpeed = 10f;
		[Tooltip("The panning range of the trackpad.")]
		[Range(.1f, 1f)]public float range = 1f;
		[Tooltip("The amount of the trackpad collider that can be used. Reduce to allow for 'padding', i.e. user dragging mouse outwith usable area.")]
		public float maxColliderCoord = .4f;

		
		// Output values calculated from trackpad pan position.
		public Vector2 output;
		private Vector2 newOutput;
		
		float filmHeight;

		
		Plane p;
		float pEnter;
		Vector3 intersect;
		Vector3 intersect_local;
		public float output_diff;		// Used to calculate pan direction for tracking sound parameters.
		
		bool bDidEndStopSfxEvent;
		
		bool bMouseDown;
		
		
		// Use this for initialization
		public override void _Start () 
		{
			// Microfiche object.
			if(mf == null)
			{
				mf = GameObject.Find("Microfiche_content").GetComponent<Microfiche>();
			}

			// Film height.
			filmHeight = mf.Microfilm_reel.GetComponent<RectTransform>().sizeDelta.y;
			
			// Create plane normal to trackpad.
			p = new Plane(transform.forward, transform.position);
		}
		
		// Update is called once per frame
		public override void GameUpdateLoop() 
		{
			// Check for end of press & hold...
			if(Input.GetMouseButtonUp(0))
			{
				bMouseDown = false;
			}
			
			// Raycast from ray.
			RaycastHit Hit;
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

			// Check for press & hold on trackpad.
			if(Physics.Raycast(ray, out Hit) && Hit.collider == GetComponent<Collider>())
			{
				if(Input.GetMouseButtonDown(0))
				{
					bMouseDown = true;
				}
			}
				
			// Set trackpad to touch function when pressed & held on.
			if(bMouseDown)
			{
				// Get plane point.
				p.Raycast (Camera.main.ScreenPointToRay(Input.mousePosition), out pEnter);
				// The point comes from the plane ray, so the drag keeps working past the pad's
				// edge.
				intersect = ray.GetPoint (pEnter);
				
				// Get local plane point.
				intersect_local = transform.InverseTransformPoint(intersect);
				
				// Limit trackpad panning to circular area.
				if(intersect_local.magnitude > maxColliderCoord)
				{
					if(!bDidEndStopSfxEvent)
					{
						Debug.Log ("EndStop");
						// SFX - Set volume end stop sound when reached max/min.
						if(mf.sfx_trackpad != null)
						{
							mf.sfx_trackpad.SetParameter("EndStop", 1f);
						}					
						bDidEndStopSfxEvent = true;
					}
					
					// Clip to circle
					intersect_local = intersect_local*maxColliderCoord/intersect_local.magnitude;
				}
				else if(intersect_local.magnitude < 0.95f*maxColliderCoord)
				{
					if(mf.sfx_trackpad != null && bDidEndStopSfxEvent)
					{
						Debug.Log ("EndStop off");
						// SFX - Set volume end stop sound when not at max/min.
						mf.sfx_trackpad.SetParameter("EndStop", 0f);
					}				
					bDidEndStopSfxEvent = false;
				}
				
				// Move trace_cube to new position.
				trace_cube.transform.localPosition = new Vector3(intersect_local.x, intersect_local.y, trace_cube.transform.localPosition.z);
				
				BoxCollider box_collider = GetComponent<BoxCollider>();
				if(box_collider != null)
				{
					// Determine values for output.
					newOutput = new Vector2(intersect_local.x/box_collider.size.x, intersect_local.y/box_collider.size.y);
					
					// Used for tracking sound parameters.
					output_diff = Mathf.Abs ((newOutput.magnitude - output.magnitude)/(10f*Time.deltaTime));
					
					// Apply new output to old variable.
					output = newOutput;
					
					// Camera Pan
					panStatic(output);
				}
				else
				{
					Debug.LogError ("Box collider of detector box is null!");
				}
			}
			
			// Lerp to center when mouse click is not down.
			if(!bMouseDown)
			{
				panStatic(new Vector2(0f, 0f));
				// Determine values for output.
				Vector3 trackpad_centreOnCam = -(mf.Microfiche_Camera.transform.InverseTransformPoint(mf.Microfiche_Camera_Mount.transform.position));
				// Recomputes output from the camera's offset from its mount, so the trace cube
				// follows the camera home rather than easing on its own.
				float max = trackpad_centreOnCam.magnitude/(filmHeight*range);
				newOutput = trackpad_centreOnCam.normalized*max;
				
				// Used for tracking sound parameters.
				output_diff = Mathf.Abs ((newOutput.magnitude - output.magnitude)/(10f*Time.deltaTime));
				
				// Apply new output to old variable.
				output = newOutput;
				
				// Update trace_cube's position.
				trace_cube.transform.localPosition = new Vector3(output.x, output.y, trace_cube.transform.localPosition.z);
			}
			
			// Joypad prop should look at the joystick, which is actually the trackpad local position on a full circle...
			if(joypad_prop != null)
			{
				// Aims the prop at the trace cube so it tilts like a joystick.
				joypad_prop.transform.LookAt(trace_cube.transform);
			}
			
			// SFX - Set volume of panning sound.
			if(mf.sfx_trackpad != null && output_diff > .001f)
			{
				mf.sfx_trackpad.SetParameter("Speed", output_diff);
			}
		}
		
		/// <summary>
		/// Eases the camera toward the target each frame rather than jumping: output 1 on x reaches
		/// range × filmHeight along the camera's right axis.
		/// </summary>
		void panStatic(Vector2 value)
		{
			Vector3 side = mf.Microfiche_Camera.transform.right*range*filmHeight*value.x;
			Vector3 up = mf.Microfiche_Camera.transform.up*range*filmHeight*value.y;
			Vector3 newCamPos_desired = side+up;
			mf.Microfiche_Camera.transform.localPosition = Vector3.Lerp (mf.Microfiche_Camera.transform.localPosition, newCamPos_desired, Time.deltaTime*glideSpeed);
		}
		
		void panContinuous(Vector2 value, Vector2 XYScale)
		{
			
		}
	}
}
