// Stand-in for PlayMaker (HutongGames): the FSM component, the globals and the GUI cursor flag. Not Hutong Games' code; written from the game's calls.
using System;
using HutongGames.PlayMaker;
using UnityEngine;

/// <summary>Holds one Fsm; Start enters its start state, Update runs it while the component is active and enabled.</summary>
public class PlayMakerFSM : MonoBehaviour
{
	public Fsm Fsm { get; }

	public PlayMakerFSM()
	{
		Fsm = new Fsm(this);
	}

	public string FsmName
	{
		get { return Fsm.Name; }
		set { Fsm.Name = value; }
	}

	public FsmVariables FsmVariables
	{
		get { return Fsm.Variables; }
	}

	public void SendEvent(string eventName)
	{
		Fsm.Event(eventName);
	}

	public static PlayMakerFSM FindFsmOnGameObject(GameObject go, string fsmName)
	{
		return Array.Find(go.GetComponents<PlayMakerFSM>(), f => f.FsmName == fsmName);
	}

	void Start()
	{
		Fsm.Start();
	}

	void Update()
	{
		Fsm.Update();
	}
}

public class PlayMakerGlobals
{
	public static PlayMakerGlobals Instance { get; } = new PlayMakerGlobals();

	/// <summary>The global variables (FsmVariables.GlobalVariables); the host may replace them.</summary>
	public FsmVariables Variables = new FsmVariables();
}

public static class PlayMakerGUI
{
	public static bool HideCursor;
}
