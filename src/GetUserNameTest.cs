using UnityEngine;
using Steamworks;

public class GetUserNameTest : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		// Logs the persona name every frame while Steam is initialized.
		if (SteamManager.Initialized) {
			string name = SteamFriends.GetPersonaName ();
			Debug.Log (name);
		}
	}
}
