// Stand-in for the Unity engine's player loop: the host's part that Unity plays. Not Unity's code.
// Host.RunFrame runs one frame; Host.Reset clears the world between runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Host
	{
		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<AsyncOperation> sceneLoads = new List<AsyncOperation>();
		internal static string activeScene = "Untitled";
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>Runs one frame: Start, Update, LateUpdate, coroutines, rendering, then destroys and scene loads.</summary>
		public static void RunFrame(float deltaTime = 1f / 60f)
		{
			// No Time.maximumDeltaTime cap is applied, unlike Unity, so a long step passes through
			// whole.
			Time.deltaTime = deltaTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.frameCount++;
			List<MonoBehaviour> toStart;
			while ((toStart = Behaviours().Where(b => !b.started && b.awoken && b.isActiveAndEnabled).ToList()).Count > 0)
			{
				foreach (MonoBehaviour b in toStart.Where(b => !b.started && b.isActiveAndEnabled))
				{
					b.started = true;
					Send(b, "Start");
				}
			}
			foreach (string message in new[] { "Update", "LateUpdate" })
			{
				foreach (MonoBehaviour b in Behaviours().Where(b => b.started))
				{
					if (b.isActiveAndEnabled)
					{
						Send(b, message);
					}
				}
			}
			// Coroutines resume here, after LateUpdate, whereas Unity resumes yield-null
			// coroutines after Update and before LateUpdate.
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.startFrame == Time.frameCount || !coroutines.Contains(c))
				{
					continue;
				}
				if (!c.owner.gameObject.activeInHierarchy || c.owner.destroyed || !c.routine.MoveNext())
				{
					coroutines.Remove(c);
				}
			}
			foreach (Camera camera in AllComponents<Camera>().Where(c => c.enabled).ToArray())
			{
				foreach (MonoBehaviour b in camera.GetComponents<MonoBehaviour>().Where(b => b.enabled))
				{
					// Both textures are new and blank on each call because nothing is rendered,
					// whereas in Unity the source holds the camera's image.
					Send(b, "OnRenderImage", new RenderTexture(Screen.width, Screen.height, 24), new RenderTexture(Screen.width, Screen.height, 24));
				}
			}
			// Pending destroys run here, after OnRenderImage, whereas Unity finishes them before
			// rendering.
			while (pendingDestroy.Count > 0)
			{
				Object o = pendingDestroy[0];
				pendingDestroy.RemoveAt(0);
				DestroyNow(o);
			}
			foreach (AsyncOperation load in sceneLoads.ToArray())
			{
				load.progress = Math.Min(0.9f, load.progress + 0.3f);
				if (load.progress >= 0.9f && load.allowSceneActivation)
				{
					sceneLoads.Remove(load);
					LoadNow(load.sceneName);
					load.progress = 1f;
				}
			}
			Input.EndFrame();
		}

		/// <summary>Destroys every object and clears the engine's state.</summary>
		public static void Reset()
		{
			foreach (GameObject go in gameObjects.Where(g => g.transform.parent == null).ToArray())
			{
				DestroyNow(go);
			}
			gameObjects.Clear();
			pendingDestroy.Clear();
			coroutines.Clear();
			sceneLoads.Clear();
			activeScene = "Untitled";
			Time.deltaTime = Time.time = 0f;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			Input.Clear();
		}

		static void LoadNow(string sceneName)
		{
			foreach (GameObject go in gameObjects.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToArray())
			{
				DestroyNow(go);
			}
			activeScene = sceneName;
		}

		internal static void LoadScene(string sceneName)
		{
			AsyncOperation load = new AsyncOperation(sceneName);
			load.progress = 0.9f;
			sceneLoads.Add(load);
		}

		internal static void Quit()
		{
			foreach (MonoBehaviour b in Behaviours().Where(b => b.isActiveAndEnabled))
			{
				Send(b, "OnApplicationQuit");
			}
			foreach (GameObject go in gameObjects.Where(g => g.transform.parent == null).ToArray())
			{
				DestroyNow(go);
			}
		}

		static IEnumerable<MonoBehaviour> Behaviours()
		{
			return gameObjects.ToArray().SelectMany(g => g.components.ToArray()).OfType<MonoBehaviour>();
		}

		internal static IEnumerable<T> AllComponents<T>()
		{
			return gameObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>());
		}

		internal static List<Behaviour> BehavioursIn(GameObject go, bool activeOnly)
		{
			List<Behaviour> found = new List<Behaviour>();
			if (!activeOnly || go.activeInHierarchy)
			{
				found.AddRange(go.components.OfType<Behaviour>());
				foreach (Transform child in go.transform.children)
				{
					found.AddRange(BehavioursIn(child.gameObject, activeOnly));
				}
			}
			return found;
		}

		/// <summary>Awake once, then OnEnable, for a behaviour whose object has become active.</summary>
		internal static void Awaken(Behaviour b)
		{
			if (!b.awoken)
			{
				b.awoken = true;
				Send(b, "Awake");
			}
			if (b.enabled && b.isActiveAndEnabled)
			{
				Send(b, "OnEnable");
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
			{
				return;
			}
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToArray())
				{
					DestroyNow(child.gameObject);
				}
				foreach (Component c in go.components.Skip(1).ToArray())
				{
					DestroyNow(c);
				}
				go.transform.SetParent(null, false);
				go.transform.destroyed = true;
				gameObjects.Remove(go);
			}
			else if (obj is Behaviour b)
			{
				if (b.awoken && b.isActiveAndEnabled)
				{
					Send(b, "OnDisable");
				}
				if (b.awoken)
				{
					Send(b, "OnDestroy");
				}
				b.gameObject.components.Remove(b);
			}
			else if (obj is Component c)
			{
				c.gameObject.components.Remove(c);
			}
			obj.destroyed = true;
		}

		/// <summary>Calls a Unity message by name, private and inherited ones included; an exception is logged, as Unity does.</summary>
		internal static void Send(Behaviour target, string message, params object[] args)
		{
			Type type = target.GetType();
			if (!messages.TryGetValue((type, message), out MethodInfo method))
			{
				for (Type t = type; t != null && method == null; t = t.BaseType)
				{
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
				}
				messages[(type, message)] = method;
			}
			try
			{
				method?.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException);
			}
		}
	}
}
