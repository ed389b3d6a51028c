// Stand-in for UnityEngine.UI and UnityEngine.Events: the controls keep their values and fire their
// events as Unity's do; nothing is drawn. Not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			listeners.Add(call);
		}

		public void RemoveListener(UnityAction call)
		{
			listeners.Remove(call);
		}

		public void Invoke()
		{
			foreach (UnityAction call in listeners.ToArray())
			{
				call();
			}
		}
	}

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			listeners.Add(call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			listeners.Remove(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in listeners.ToArray())
			{
				call(arg0);
			}
		}
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = Color.white;
	}

	public class Text : Graphic
	{
		public string text { get; set; } = "";
	}

	public class Image : Graphic
	{
	}

	/// <summary>Setting value fires onValueChanged when it changes, as Unity's controls do.</summary>
	public class Dropdown : MonoBehaviour
	{
		int current;

		public UnityEvent<int> onValueChanged { get; } = new UnityEvent<int>();

		public int value
		{
			get { return current; }
			// Any int is stored here, unlike Unity's Dropdown, which clamps the value to its
			// option indices; this stub has no option list to clamp against.
			set { if (value != current) { current = value; onValueChanged.Invoke(value); } }
		}
	}

	public class Slider : MonoBehaviour
	{
		float current;

		public float minValue { get; set; }
		public float maxValue { get; set; } = 1f;
		public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

		public float value
		{
			get { return current; }
			set
			{
				float clamped = Mathf.Clamp(value, minValue, maxValue);
				if (clamped != current)
				{
					current = clamped;
					onValueChanged.Invoke(clamped);
				}
			}
		}
	}

	public class Button : MonoBehaviour
	{
		public UnityEvent onClick { get; } = new UnityEvent();
	}

	public class Toggle : MonoBehaviour
	{
		bool on = true;

		public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

		public bool isOn
		{
			get { return on; }
			set { if (value != on) { on = value; onValueChanged.Invoke(value); } }
		}
	}

	public class InputField : MonoBehaviour
	{
		public float caretBlinkRate { get; set; } = 0.85f;
		public bool readOnly { get; set; }
	}
}
