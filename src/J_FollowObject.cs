using UnityEngine;

public class J_FollowObject : MonoBehaviour {
	
	public GameObject 			targetGO;
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
		// Copies position only; rotation and scale stay put. targetGO must be assigned.
		transform.position	=	targetGO.transform.position;
	}
}
