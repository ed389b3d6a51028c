using UnityEngine;

/// <summary>
/// Marks an article object by name; MFPrint reads the hit object's GameObject name, not this field.
/// </summary>
public class MFTargetInfo : MonoBehaviour {

	// Display and lookup key.
	public string ArticleName;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void checkIfInfoOnScreen()
	{
		
	}
}
