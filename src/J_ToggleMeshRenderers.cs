/*
 * Hides every Renderer on this object and its active children at Start; ShowAllRenderers and
 * HideAllRenderers query them again on each call and enable or disable them all.
 */
using UnityEngine;

public class J_ToggleMeshRenderers : MonoBehaviour {
	

	// Use this for initialization
	void Start () {
	
		HideAllRenderers();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void ShowAllRenderers()
	{
			
		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
		
		foreach(Renderer element in renderers)
		{
			element.enabled = true;
		}
	}
	
	public void HideAllRenderers()
	{

		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
		
		foreach(Renderer element in renderers)
		{
			element.enabled = false;
		}
	}
	
}
