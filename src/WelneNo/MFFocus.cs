using UnityEngine;

namespace WelneNo
{
	/// <summary>
	/// Focus slider along one chosen axis between minPos and maxPos, with end-stop and slide-speed
	/// sound parameters.
	/// </summary>
	public class MFFocus : PausableMonoBehaviour 
	{

		public Microfiche mf;
		public GameObject maxPos;
		public GameObject minPos;
		Vector2 mouse_oldPosition;
		float mouseDeltaX;
		public eMicroficheControlAxis movementAxis = eMicroficheControlAxis.y;
		public float value = 0f;
		bool bMouseDown = false;
		
		bool bDidEndStopSfxEvent;
		
		public float fmod_multiplier = 100f;
		
		// Use this for initialization
		public override void _Start () 
		{
			// Microfiche object.
			if(mf == null)
			{
				mf = GameObject.Find("Microfiche_content").GetComponent<Microfiche>();
			}
		}
		
		// Update is called once per frame
		public override void GameUpdateLoop() 
		{
			// Press and Hold (to move the trackpad to touch)
			if(Input.GetMouseButtonDown(0))
			{
				RaycastHit Hit;
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				if(Physics.Raycast(ray, out Hit) && Hit.collider.gameObject == gameObject)
				{
					bMouseDown = true;
				}
			}
			
			if(bMouseDown)
			{
				// Horizontal mouse movement drives the slider on every axis setting. It is divided
				// by screen height, not width.
				mouseDeltaX = (Input.mousePosition.x - mouse_oldPosition.x)/Screen.currentResolution.height;
				
				// Called every held frame even with zero movement, so the Speed parameter drops to
				// 0 when the mouse stops.
				moveSlider(mouseDeltaX, 10f);
			}
			
			if(Input.GetMouseButtonUp(0))
			{
				bMouseDown = false;
				
				// SFX - Set volume of rotation sounds to zero when no rotation (and end slider sfx).
				mf.slider_differential_fmod = 0f;
				if(mf.sfx_slider != null)
				{
					mf.sfx_slider.SetParameter("Speed", mf.slider_differential_fmod);
				}
			}
			
			// Stored every frame so the first drag frame measures from the previous frame.
			mouse_oldPosition = Input.mousePosition;
		}			
		
		/// <summary>
		/// Clamps the proposed position to the end stops, raises EndStop once per contact, and
		/// updates value as a 0..1 fraction.
		/// </summary>
		public void moveSlider(float moveAmount, float moveAmountScale)
		{
			// Movement amount.
			float moveAmount_scaled = moveAmount*moveAmountScale;
			
			// Movement direction.
			Vector3 pos = this.transform.localPosition;
			if(movementAxis == eMicroficheControlAxis.x)
			{
				// Clip at maximum.
				if(pos.x + moveAmount_scaled >= maxPos.transform.localPosition.x)
				{
					pos.x = maxPos.transform.localPosition.x;
					// Zeroing the step also gives a Speed of 0 at the stop, since the sound level
					// comes from this value.
					moveAmount_scaled = 0f; // Stops focus & slider value from still changing...
					if(!bDidEndStopSfxEvent)
					{
						// SFX - Set volume end stop sound when reached max/min.
						if(mf.sfx_slider != null)
						{
							mf.sfx_slider.SetParameter("EndStop", 1f);
						}								
						// The flag keeps EndStop from being re-sent every frame the slider stays
						// pinned. It is cleared once the slider moves off the stop.
						bDidEndStopSfxEvent = true;
					}
				}			
				else if(pos.x + moveAmount_scaled <= minPos.transform.localPosition.x)
				{
					pos.x = minPos.transform.localPosition.x;
					moveAmount_scaled = 0f; // Stops focus & slider value from still changing...
					if(!bDidEndStopSfxEvent)
					{
						// SFX - Set volume end stop sound when reached max/min.
						if(mf.sfx_slider != null)
						{
							mf.sfx_slider.SetParameter("EndStop", 1f);
						}					
						bDidEndStopSfxEvent = true;
					}					
				}
				else
				{
					// Clearing here re-arms the end-stop sound for the next contact.
					bDidEndStopSfxEvent = false;
					// SFX - Set volume end stop sound when not at max/min.
					if(mf.sfx_slider != null)
					{
						mf.sfx_slider.SetParameter("EndStop", 0f);
					}				
				}
				
				// Apply movement.
				this.transform.localPosition = new Vector3(pos.x + moveAmount_scaled, pos.y, pos.z);
				// Read back so value uses the position actually applied.
				pos = this.transform.localPosition;
				
				// Set value.
				value = (pos.x - minPos.transform.localPosition.x)/(maxPos.transform.localPosition.x-minPos.transform.localPosition.x);
			}
			else if(movementAxis == eMicroficheControlAxis.y)
			{
				// Clip at maximum.
				if(pos.y + moveAmount_scaled >= maxPos.transform.localPosition.y)
				{
					pos.y = maxPos.transform.localPosition.y;
					moveAmount_scaled = 0f; // Stops focus & slider value from still changing...
					if(!bDidEndStopSfxEvent)
					{
						// SFX - Set volume end stop sound when reached max/min.
						if(mf.sfx_slider != null)
						{
							mf.sfx_slider.SetParameter("EndStop", 1f);
						}
						
						bDidEndStopSfxEvent = true;
					}			
				}			
				else if(pos.y + moveAmount_scaled <= minPos.transform.localPosition.y)
				{
					pos.y = minPos.transform.localPosition.y;
					moveAmount_scaled = 0f; // Stops focus & slider value from still changing...
					if(!bDidEndStopSfxEvent)
					{
						// SFX - Set volume end stop sound when reached max/min.
						if(mf.sfx_slider != null)
						{
							mf.sfx_slider.SetParameter("EndStop", 1f);
						}					
						bDidEndStopSfxEvent = true;
					}	
				}
				else
				{
					bDidEndStopSfxEvent = false;
					// SFX - Set volume end stop sound when not at max/min.
					if(mf.sfx_slider != null)
					{
						mf.sfx_slider.SetParameter("EndStop", 0f);
					}				
				}
				
				// Apply movement.
				this.transform.localPosition = new Vector3(pos.x,pos.y + moveAmount_scaled,pos.z);
				// Read back so value uses the position actually applied.
				pos = this.transform.localPosition;
				
				// Set value.
				value = (pos.y - minPos.transform.localPosition.y)/(maxPos.transform.localPosition.y-minPos.transform.localPosition.y);
			}
			else if(movementAxis == eMicroficheControlAxis.z)
			{
				// Clip at maximum.
				if(pos.z + moveAmount_scaled >= maxPos.transform.localPosition.z)
				{
					pos.z = maxPos.transform.localPosition.z;
					moveAmount_scaled = 0f; // Stops focus & slider value from still changing...
					if(!bDidEndStopSfxEvent)
					{
						// SFX - Set volume end stop sound when reached max/min.
						if(mf.sfx_slider != null)
						{
							mf.sfx_slider.SetParameter("EndStop", 1f);
						}
						
						bDidEndStopSfxEvent = true;
					}							
				}			
				else if(pos.z + moveAmount_scaled <= minPos.transform.localPosition.z)
				{
					pos.z = minPos.transform.localPosition.z;
					moveAmount_scaled = 0f; // Stops focus & slider value from still changing...
					if(!bDidEndStopSfxEvent)
					{
						// SFX - Set volume end stop sound when reached max/min.
						if(mf.sfx_slider != null)
						{
							mf.sfx_slider.SetParameter("EndStop", 1f);
						}					
						bDidEndStopSfxEvent = true;
					}
				}
				else
				{
					bDidEndStopSfxEvent = false;
					// SFX - Set volume end stop sound when not at max/min.
					if(mf.sfx_slider != null)
					{
						mf.sfx_slider.SetParameter("EndStop", 0f);
					}				
				}
				
				// Apply movement.
				this.transform.localPosition = new Vector3(pos.x, pos.y, pos.z + moveAmount_scaled);
				// Read back so value uses the position actually applied.
				pos = this.transform.localPosition;
				
				// Set value.
				value = (pos.z - minPos.transform.localPosition.z)/(maxPos.transform.localPosition.z-minPos.transform.localPosition.z);
			}
			
			// SFX - Set volume of slider sounds.
			mf.slider_differential_fmod = Mathf.Clamp01(Mathf.Abs(moveAmount_scaled)*(fmod_multiplier));
			if(mf.sfx_slider != null)
			{
				mf.sfx_slider.SetParameter("Speed", mf.slider_differential_fmod);
			}
		}
	}
}
