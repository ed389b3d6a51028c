using UnityEngine;
using HutongGames.PlayMaker;

/// <summary>
/// Copies a one-shot start position from a global FSM int into the game manager's StartScene
/// variable, then clears the global.
/// </summary>
public class SceneStartCommands : MonoBehaviour
{
	public string globalName = "E3_startPos"; //enter the name of the global you used for setting the value.
	public PlayMakerFSM gameManager;
	public float value;

	// Use this for initialization
	void Start ()
	{
		//get global Value
		FsmInt globalVal = FsmVariables.GlobalVariables.FindFsmInt(globalName);

		//get local Value
		FsmInt localVal = gameManager.FsmVariables.GetFsmInt("StartScene");

		if(localVal != null)
		{
			if(globalVal != null)
			{
				// 0 means no request, so the local StartScene keeps its own value.
				if(globalVal.Value != 0)
				{
					localVal.Value = globalVal.Value;
					this.value = globalVal.Value;

					//reset global
					globalVal.Value = 0;
				}
			}
			else
			{
				Debug.LogError("can't find global");
			}
		}
		else
		{
			Debug.LogError("can't find local");
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
