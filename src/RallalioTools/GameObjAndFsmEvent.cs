using UnityEngine;

namespace RallalioTools
{
	/// <summary>
	/// A point of a sliding selector and the FSM event sent when the handle reaches it.
	/// </summary>
	[System.Serializable]
	public class GameObjAndFsmEvent
	{
		public GameObject gameObject;
		public string eventName;
	}
}
