/*
 * Turns a dial by vertical mouse drag: a press on this object records the cursor height, and each
 * held frame rotate spins the dial about RotationAxis and the microfiche camera about its z axis
 * by an amount that grows with the distance from that starting height. Releasing the button clears
 * the drag and silences the rotation sound.
 */
using UnityEngine;

namespace WelneNo
{
	public class MFDialRotate : PausableMonoBehaviour 
	{
		public Microfiche mf;
		public float sensitivity = 20f;
		public bool invertDirection = false;
		public eMicroficheControlAxis RotationAxis = eMicroficheControlAxis.y;
		public float fmod_multiplier = 10f;
		public float lerpSpeed = 10f;
		//---------------------------------//
		[HideInInspector]
		float mouseDownStartPosition;
		public float dY;
		bool bMouseDown;
		
		// Use this for initialization
		public override void _Start () 
		{
			// Microfiche object.
			if(mf == null)
			{
				mf = GameObject.Find("Microfiche_content").GetComponent<Microfiche>();
			}
		}
		
		public override void GameUpdateLoop()
		{			
			if(Input.GetMouseButtonDown(0))
			{
				RaycastHit Hit;
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				if(Physics.Raycast(ray, out Hit) && Hit.collider.gameObject == gameObject)
				{
					bMouseDown = true;
					mouseDownStartPosition = Input.mousePosition.y;
				}
			}
			
			// Stop moving the trackpad. 
			if(Input.GetMouseButtonUp(0))
			{
				bMouseDown = false;
				dY = 0;
				
				// SFX - Set volume of rotation sounds to zero when no rotation.
				mf.rotate_differential_fmod = 0f;
				if(mf.sfx_rotation != null)
				{
					mf.sfx_rotation.SetParameter("Speed", mf.rotate_differential_fmod);
				}
			}
			
			// Rotate.
			if(bMouseDown)
			{
				// dY eases toward the offset from the press point as a fraction of screen height,
				// not a per-frame delta, so holding still away from the start keeps turning; e.g.
				// 108 px on 1080 gives 0.1, times sensitivity 20 is 2 rad, about 114.6 degrees
				// each frame.
				dY = Mathf.Lerp (dY, (Input.mousePosition.y - mouseDownStartPosition)/Screen.currentResolution.height, Time.deltaTime*lerpSpeed);
				rotate (dY, sensitivity);
			}
		}
		
		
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

			transform.Rotate(ea);
			
			// Rotate the camera
			mf.Microfiche_Camera.transform.Rotate(0,0,degrees);
			
			// SFX - Set volume of rotation sounds.
			mf.rotate_differential_fmod = Mathf.Clamp01(Mathf.Abs(radians)*(fmod_multiplier));
			// Speed is set to 1 for any nonzero movement; the scaled amount, e.g. 0.05 times 10 =
			// 0.5, is only stored on mf.
			if(mf.sfx_rotation != null && mf.rotate_differential_fmod > 0f)
			{
				mf.sfx_rotation.SetParameter("Speed", 1f);
			}
		}
	}
}
