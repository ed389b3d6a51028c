using UnityEngine;

namespace WelneNo.Legacy
{
	/// <summary>
	/// Dial that rotates itself and the microfiche camera by the per-frame vertical mouse movement
	/// while held.
	/// </summary>
	public class MFDialRotate : PausableMonoBehaviour 
	{
		public Microfiche mf;
		public float sensitivity = 20f;
		public bool invertDirection = false;
		public eMicroficheControlAxis RotationAxis = eMicroficheControlAxis.y;
		public float fmod_multiplier = 10f;
		//---------------------------------//
		[HideInInspector]
		public float dY;
		float mouseYLastFrame;
		bool bMouseDown;
		
		// Use this for initialization
		public override void _Start () 
		{
			// Microfiche object.
			if(mf == null)
			{
				mf = GameObject.Find("Microfiche_content").GetComponent<Microfiche>();
			}
			
			// Seeds the last position so the first frame's delta is not measured from zero.
			mouseYLastFrame = Input.mousePosition.y;
		}
		
		/// <summary>
		/// The delta is computed before the press check, so on the press frame dY already holds
		/// that frame's movement.
		/// </summary>
		public override void GameUpdateLoop()
		{
			// Relative mouse y position for this frame.
			dY = (Input.mousePosition.y - mouseYLastFrame)/Screen.currentResolution.height;
			
			// Mouse up here to ensure that the frames between mousedown and start of rotation update are included.
			mouseYLastFrame = Input.mousePosition.y;
			
			// Check for mouse down (i.e. start of rotation)
			if(Input.GetMouseButtonDown(0))
			{
				RaycastHit Hit;
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				if(Physics.Raycast(ray, out Hit) && Hit.collider.gameObject == gameObject)
				{
					bMouseDown = true;
				}
			}
			
			
			// Stop moving the trackpad. 
			if(Input.GetMouseButtonUp(0))
			{
				bMouseDown = false;
				
				// SFX - Set volume of rotation sounds to zero when no rotation.
				mf.rotate_differential_fmod = 0f;
				if(mf.sfx_rotation != null)
				{
					mf.sfx_rotation.SetParameter("Speed", mf.rotate_differential_fmod);
				}
			}
			
			if(bMouseDown)
			{
				rotate (dY, sensitivity);
			}
		}
		
		
		/// <summary>
		/// The input is treated as radians: a drag of 0.01 screen heights at scale 20 gives 0.2
		/// rad, about 11.5 degrees.
		/// </summary>
		public void rotate(float radians, float scale)
		{
			if(invertDirection){scale *= -1;}
			
			// Unity uses degrees; assume radians.
			float degrees = scale*radians*Mathf.Rad2Deg;
			
			// Rotate the gameobject.
			Vector3 ea = Vector3.zero;
			if(RotationAxis == eMicroficheControlAxis.x)
			{
				ea += new Vector3(degrees,0,0);
			}
			else if(RotationAxis == eMicroficheControlAxis.y)
			{
				ea += new Vector3(0,degrees,0);
			}
			else if(RotationAxis == eMicroficheControlAxis.z)
			{
				ea += new Vector3(0,0,degrees);
			}

			// Rotate is relative, so rotation builds up frame by frame and is never reset here.
			transform.Rotate(ea);
			
			// Rotate the camera
			mf.Microfiche_Camera.transform.Rotate(0,0,degrees);
			
			// SFX - Set volume of rotation sounds.
			mf.rotate_differential_fmod = Mathf.Clamp01(Mathf.Abs(radians)*(fmod_multiplier));
			if(mf.sfx_rotation != null && mf.rotate_differential_fmod > 0f)
			{
				// Speed is set to 1 rather than the clamped value, so any movement plays the sound
				// at full speed.
				mf.sfx_rotation.SetParameter("Speed", 1f);
			}
		}
	}
}
