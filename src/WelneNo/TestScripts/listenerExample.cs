using UnityEngine;

namespace WelneNo.TestScripts
{
	public class listenerExample : MonoBehaviour {

		public GameObject fader;
		
		// Use this for initialization
		void Start () 
		{
			// Subscribes in Start, so the fader must already carry an MFZoom2 by then.
			fader.GetComponent<MFZoom2>().onValueChanged +=
				new FaderValueChangeEvent(onMoveFader);
		}
		
		// Update is called once per frame
		void Update () 
		{

		}

		void onMoveFader(float value)
		{
			Debug.Log("fader value is " + value + ".");
		}	
	}
}
