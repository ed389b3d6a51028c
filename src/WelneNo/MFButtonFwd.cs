/*
 * Jogs the microfiche forward while the left mouse button is held down on this object, ramping
 * speed along jog_AccelCurve; releasing the button anywhere stops it.
 */
using UnityEngine;

namespace WelneNo
{
	public class MFButtonFwd : PausableMonoBehaviour 
	{
		bool bMouseDown;
		public Microfiche mf;
		public float mouseDown_timeElapsed;

		// Use this for initialization
		public override void _Start () 
		{
			if(mf == null)
			{
				mf = GameObject.Find("Microfiche_content").GetComponent<Microfiche>();
			}
		}
		
		// Update is called once per frame
		public override void GameUpdateLoop() 
		{
			// This runs before the press check below, so jogging starts the frame after the click.
			if(bMouseDown)
			{
				mouseDown_timeElapsed += Time.deltaTime;
				
				mf.jog (mf.jog_AccelCurve.Evaluate(mouseDown_timeElapsed/1.5f));
			}
			if(Input.GetMouseButtonDown(0))
			{
				RaycastHit Hit;
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				if(Physics.Raycast(ray, out Hit) && Hit.collider.gameObject == gameObject)
				{
					bMouseDown = true;
				}
			}
			
			if(Input.GetMouseButtonUp(0))
			{
				bMouseDown = false;
				// Reset so the next hold starts again at the bottom of the acceleration curve.
				mouseDown_timeElapsed = 0;
				mf.jogSpeed_fmod = 0f;
			}
		}
	}
}
