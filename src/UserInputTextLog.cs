using UnityEngine;
using HutongGames.PlayMaker;

public class UserInputTextLog : FsmStateAction
{
	public FsmString textString;
	private string filePath; //private var for storing the filepath
	private string logString; //private var for storing the data we want to log
	// Code that runs on entering the state.
	public override void OnEnter()
	{
		// Finishes on the frame it is entered, so the state moves on at once.
		Finish();
	}
}
