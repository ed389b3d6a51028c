// Stand-in for the Unity engine (UnityEngine.dll): objects, game objects and components, written from
// the game's calls. Not Unity's code; Host.cs runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None = 0, DontSave = 52 }

	public class Object
	{
		public string name { get; set; } = "";
		public HideFlags hideFlags { get; set; }
		internal bool destroyed;

		static bool IsNull(Object o)
		{
			return (object)o == null || o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b))
			{
				return IsNull(a) && IsNull(b);
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : other == null && destroyed;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}

		/// <summary>
		/// The delay t is ignored, so the object goes into the same pending list as an immediate
		/// Destroy; Unity destroys it only after t seconds.
		/// </summary>
		public static void Destroy(Object obj, float t = 0f)
		{
			if (!IsNull(obj))
			{
				Host.pendingDestroy.Add(obj);
			}
		}

		public static void DestroyImmediate(Object obj)
		{
			Host.DestroyNow(obj);
		}

		/// <summary>
		/// Unity handles only root objects here and warns for any other object, leaving it alone;
		/// this stub marks the root of the given object's hierarchy instead.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
			{
				go.transform.root.gameObject.dontDestroyOnLoad = true;
			}
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			if (typeof(GameObject).IsAssignableFrom(type))
			{
				return Host.gameObjects.FirstOrDefault(g => g.activeInHierarchy);
			}
			return Host.AllComponents<Component>().FirstOrDefault(type.IsInstanceOfType);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static Object Instantiate(Object original)
		{
			if (original is Component c)
			{
				GameObject copy = GameObject.Clone(c.gameObject, null);
				return copy.components[c.gameObject.components.IndexOf(c)];
			}
			return GameObject.Clone((GameObject)original, null);
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool dontDestroyOnLoad;
		bool active = true;

		public Transform transform { get; private set; }
		/// <summary>
		/// Any string is accepted here; Unity throws when the tag is not defined in the project's
		/// tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
			transform.gameObject = this;
			this.components.Add(transform);
			Host.gameObjects.Add(this);
			foreach (Type t in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
			{
				AddComponent(t);
			}
		}

		public bool activeSelf
		{
			get { return active; }
		}

		public bool activeInHierarchy
		{
			get { return !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (value == active)
			{
				return;
			}
			List<Behaviour> wasActive = value ? null : Host.BehavioursIn(this, true);
			active = value;
			if (value)
			{
				foreach (Behaviour b in Host.BehavioursIn(this, true))
				{
					Host.Awaken(b);
				}
			}
			else
			{
				foreach (Behaviour b in wasActive.Where(b => b.enabled))
				{
					Host.Send(b, "OnDisable");
				}
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(RectTransform))
			{
				RectTransform rt = new RectTransform();
				Transform old = transform;
				rt.gameObject = this;
				rt.localPosition = old.localPosition;
				rt.localRotation = old.localRotation;
				rt.localScale = old.localScale;
				foreach (Transform child in old.children.ToArray())
				{
					child.SetParent(rt, false);
				}
				rt.SetParent(old.parent, false);
				old.SetParent(null, false);
				components[0] = rt;
				transform = rt;
				return rt;
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObject = this;
			components.Add(c);
			if (c is Behaviour b && activeInHierarchy)
			{
				Host.Awaken(b);
			}
			return c;
		}

		public T GetComponent<T>()
		{
			return components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
		}

		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
		}

		public T[] GetComponents<T>()
		{
			return components.Where(c => !c.destroyed).OfType<T>().ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			Collect(this, found, includeInactive);
			return found.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> found, bool includeInactive)
		{
			if (!includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			found.AddRange(go.GetComponents<T>());
			foreach (Transform child in go.transform.children)
			{
				Collect(child.gameObject, found, includeInactive);
			}
		}

		/// <summary>
		/// Only whole names are compared, so a path such as "Parent/Child" finds nothing here;
		/// Unity's Find also accepts such paths.
		/// </summary>
		public static GameObject Find(string name)
		{
			return Host.gameObjects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}

		/// <summary>Copies a game object with its components and children; fields that point into the copied
		/// hierarchy are pointed at the copies, as Unity's Instantiate does.</summary>
		internal static GameObject Clone(GameObject original, Transform parent)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CloneTree(original, parent, map);
			foreach (Component c in map.Values.OfType<Component>())
			{
				for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object to))
						{
							f.SetValue(c, to);
						}
					}
				}
			}
			foreach (Behaviour b in Host.BehavioursIn(copy, true))
			{
				Host.Awaken(b);
			}
			return copy;
		}

		static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(original.name + (parent == null ? "(Clone)" : ""));
			copy.tag = original.tag;
			copy.layer = original.layer;
			copy.active = original.active;
			Transform t = (Transform)original.transform.MemberwiseCloneObject();
			t.ResetHierarchy();
			t.gameObject = copy;
			copy.components[0] = t;
			copy.transform = t;
			t.SetParent(parent, false);
			map[original] = copy;
			map[original.transform] = t;
			foreach (Component c in original.components.Skip(1))
			{
				Component cc = (Component)c.MemberwiseCloneObject();
				cc.gameObject = copy;
				if (cc is Behaviour b)
				{
					b.awoken = false;
					b.started = false;
				}
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in original.transform.children.ToArray())
			{
				CloneTree(child.gameObject, t, map);
			}
			return copy;
		}
	}

	public class Component : Object
	{
		GameObject go;

		public GameObject gameObject
		{
			get { return go; }
			internal set { go = value; name = value.name; }
		}

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public string tag
		{
			get { return gameObject.tag; }
			set { gameObject.tag = value; }
		}

		internal object MemberwiseCloneObject()
		{
			return MemberwiseClone();
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return gameObject.GetComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return gameObject.GetComponents<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return gameObject.GetComponentsInChildren<T>(includeInactive);
		}
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;
		internal bool awoken;
		internal bool started;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (value == isEnabled)
				{
					return;
				}
				isEnabled = value;
				if (awoken && gameObject.activeInHierarchy)
				{
					Host.Send(this, value ? "OnEnable" : "OnDisable");
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return !destroyed && isEnabled && gameObject.activeInHierarchy; }
		}
	}

	public sealed class Coroutine
	{
		internal readonly IEnumerator routine;
		internal readonly MonoBehaviour owner;
		internal readonly int startFrame = Time.frameCount;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}
	}

	public class MonoBehaviour : Behaviour
	{
		/// <summary>
		/// Unity refuses to start a coroutine on an inactive game object and logs an error; this
		/// stub has no such check and runs the first step at once.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine(this, routine);
			if (routine.MoveNext())
			{
				Host.coroutines.Add(c);
			}
			return c;
		}

		public void StopCoroutine(Coroutine routine)
		{
			Host.coroutines.Remove(routine);
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.All)]
	public class TooltipAttribute : Attribute
	{
		/// <summary>
		/// The text is dropped here, as are the header and range bounds below; Unity's versions
		/// keep them in public fields that editor code reads.
		/// </summary>
		public TooltipAttribute(string tooltip)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class RangeAttribute : Attribute
	{
		public RangeAttribute(float min, float max)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class DisallowMultipleComponent : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
		}
	}
}
