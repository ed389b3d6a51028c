/*
 * A vertical fader dragged with the mouse: while a press that began on this object is held, each
 * frame's vertical cursor movement moves it along local y, clamped between minPos and maxPos, and
 * its 0 to 1 position is passed to onValueChanged subscribers. setZoom is separate and sets the
 * microfiche camera's field of view.
 */
using UnityEngine;

namespace WelneNo
{
	public class MFZoom2 : MonoBehaviour {

		public Microfiche mf;
		public GameObject maxPos;
		public GameObject minPos;
		Vector2 mouse_oldPosition;
		float mouseDeltaY;
		public float value = 0f;
		bool bMouseDown = false;
		public event FaderValueChangeEvent onValueChanged;

		// Use this for initialization
		void Start () 
		{
			// Microfiche object.
			if(mf == null)
			{
				mf = GameObject.Find("Microfiche_content").GetComponent<Microfiche>();
			}
		}
		
		// Update is called once per frame
		void Update () 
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
				// Movement since the last frame, because mouse_oldPosition is refreshed at the end
				// of every Update; zero movement skips moveSlider, so no event fires.
				mouseDeltaY = (Input.mousePosition.y - mouse_oldPosition.y)/Screen.currentResolution.height;
				
				if(mouseDeltaY != 0)
				{
					moveSlider(mouseDeltaY, 10f);
				}
			}
			
			if(Input.GetMouseButtonUp(0))
			{
				bMouseDown = false;
			}
			
			mouse_oldPosition = Input.mousePosition;
		}
		
		public void setZoom(float fieldOfView)
		{
			if (fieldOfView < 1) {
				// Field of view is floored at 1, e.g. 0.4 becomes 1.
				fieldOfView = 1;
			}
			mf.Microfiche_Camera.fieldOfView = fieldOfView;
		}
		
		public void moveSlider(float moveAmount, float moveAmountScale)
		{
			// Movement direction.
			Vector3 pos = this.transform.localPosition;
			
			// Apply movement.
			this.transform.localPosition = new Vector3(pos.x, pos.y + moveAmount*moveAmountScale, pos.z);
			
			// Clip at maximum.
			if(this.transform.localPosition.y >= maxPos.transform.localPosition.y)
			{
				// Clamping reuses x and z from before the move and only replaces y.
				this.transform.localPosition = new Vector3(pos.x, maxPos.transform.localPosition.y,pos.z);
			}
			
			// Clip at minimum.
			if(this.transform.localPosition.y <= minPos.transform.localPosition.y)
			{
				this.transform.localPosition = new Vector3(pos.x, minPos.transform.localPosition.y, pos.z);
			}
			
			setSliderValue();
		}		
		
		public void setSliderValue()
		{
			Vector3 pos = this.transform.localPosition;
			// 0 at minPos and 1 at maxPos; e.g. min 0, max 2 and y 0.5 give 0.25.
			value = (pos.y - minPos.transform.localPosition.y)/(maxPos.transform.localPosition.y-minPos.transform.localPosition.y);
			if(onValueChanged != null)
			{
				onValueChanged(value);
			}
		}
	}
}
