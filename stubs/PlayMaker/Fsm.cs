// Stand-in for PlayMaker (HutongGames): the state machine and its actions. Not Hutong Games' code; written from the game's calls.
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	/// <summary>A state machine: named states, each with actions and transitions on event names.</summary>
	public class Fsm
	{
		public string Name = "FSM";
		public FsmState[] States = new FsmState[0];
		/// <summary>Name of the state entered at start (the first state when null).</summary>
		public string StartState;
		public FsmVariables Variables = new FsmVariables();

		public GameObject GameObject
		{
			get { return owner.gameObject; }
		}

		public string ActiveStateName
		{
			get { return activeState?.Name; }
		}

		readonly PlayMakerFSM owner;
		FsmState activeState;
		int changes, depth;

		internal Fsm(PlayMakerFSM owner)
		{
			this.owner = owner;
		}

		FsmState GetState(string name)
		{
			return Array.Find(States, s => s.Name == name);
		}

		internal void Start()
		{
			foreach (FsmState s in States)
			{
				s.Fsm = this;
				foreach (FsmStateAction a in s.Actions)
				{
					a.State = s;
				}
			}
			foreach (FsmState s in States)
			{
				foreach (FsmStateAction a in s.Actions)
				{
					a.Awake();
				}
			}
			if (States.Length > 0)
			{
				Enter(StartState == null ? States[0] : GetState(StartState), StartState);
			}
		}

		/// <summary>OnUpdate of the unfinished actions, then FINISHED once all are finished.</summary>
		internal void Update()
		{
			FsmState s = activeState;
			if (s == null)
			{
				return;
			}
			int n = changes;
			foreach (FsmStateAction a in s.Actions)
			{
				if (a.Finished)
				{
					continue;
				}
				a.OnUpdate();
				if (n != changes)
				{
					return;
				}
			}
			if (Array.TrueForAll(s.Actions, a => a.Finished))
			{
				Event("FINISHED");
			}
		}

		void Enter(FsmState s, string name)
		{
			if (s == null)
			{
				Debug.LogError("FSM " + Name + ": no state " + name);
				return;
			}
			if (activeState != null)
			{
				foreach (FsmStateAction a in activeState.Actions)
				{
					if (a.entered)
					{
						a.entered = false;
						a.OnExit();
					}
				}
			}
			activeState = s;
			int n = ++changes;
			foreach (FsmStateAction a in s.Actions)
			{
				a.Finished = a.entered = false;
			}
			foreach (FsmStateAction a in s.Actions)
			{
				a.entered = true;
				a.OnEnter();
				if (n != changes)
				{
					return;
				}
			}
		}

		/// <summary>Follows the active state's transition for the event; ignored when there is none.</summary>
		public void Event(string eventName)
		{
			FsmState from = activeState;
			FsmTransition t = from == null || !owner.isActiveAndEnabled ? null : Array.Find(from.Transitions, x => x.EventName == eventName);
			if (t == null)
			{
				return;
			}
			if (depth > 100)
			{
				Debug.LogError("FSM " + Name + ": event loop at " + from.Name);
				return;
			}
			depth++;
			try
			{
				Enter(GetState(t.ToState), t.ToState);
			}
			finally
			{
				depth--;
			}
		}

		public void Event(FsmEventTarget target, FsmEvent fsmEvent)
		{
			if (fsmEvent == null)
			{
				return;
			}
			if (target == null || target.target == FsmEventTarget.EventTarget.Self)
			{
				Event(fsmEvent.Name);
			}
			else
			{
				target.fsmComponent?.SendEvent(fsmEvent.Name);
			}
		}

		/// <summary>The FSM's own object, or the one specified (a null owner default means the owner).</summary>
		public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
		{
			return ownerDefault == null || ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner ? GameObject : ownerDefault.GameObject?.Value;
		}
	}

	public class FsmState
	{
		public string Name;
		public FsmStateAction[] Actions = new FsmStateAction[0];
		public FsmTransition[] Transitions = new FsmTransition[0];
		public Fsm Fsm { get; internal set; }

		public FsmState(Fsm fsm = null)
		{
			Fsm = fsm;
		}
	}

	public class FsmTransition
	{
		public string EventName;
		public string ToState;
	}

	/// <summary>Base of every action: Awake once at start, OnEnter on entry, OnUpdate each frame until Finish(), OnExit on leaving.</summary>
	public abstract class FsmStateAction
	{
		public FsmState State { get; internal set; }

		public Fsm Fsm
		{
			get { return State?.Fsm; }
		}

		public GameObject Owner
		{
			get { return Fsm?.GameObject; }
		}

		public bool Finished { get; internal set; }
		internal bool entered;

		public virtual void Reset()
		{
		}

		public virtual void Awake()
		{
		}

		public virtual void OnEnter()
		{
		}

		public virtual void OnUpdate()
		{
		}

		public virtual void OnExit()
		{
		}

		public void Finish()
		{
			Finished = true;
		}
	}

	public class FsmEvent
	{
		public string Name;

		public FsmEvent(string name)
		{
			Name = name;
		}
	}

	/// <summary>Where Fsm.Event sends: this FSM (also when the target is null) or fsmComponent.</summary>
	public class FsmEventTarget
	{
		public enum EventTarget { Self, FSMComponent }

		public EventTarget target;
		public PlayMakerFSM fsmComponent;
	}

	public enum OwnerDefaultOption { UseOwner, SpecifyGameObject }

	public class FsmOwnerDefault
	{
		public OwnerDefaultOption OwnerOption;
		public FsmGameObject GameObject;
	}
}
