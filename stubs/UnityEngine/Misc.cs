// Stand-in for the Unity engine (UnityEngine.dll): input, time, screen, logging, application and the
// renderer's members the game calls. Not Unity's code; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum KeyCode { None = 0, Return = 13, Escape = 27, P = 112 }

	/// <summary>Input as the host sets it for the coming frame.</summary>
	public static class Input
	{
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static readonly bool[] buttonsHeld = new bool[3], buttonsDown = new bool[3], buttonsUp = new bool[3];

		public static Vector3 mousePosition { get; set; }

		public static void PressKey(KeyCode key)
		{
			keysDown.Add(key);
		}

		public static void PressMouse(int button)
		{
			buttonsDown[button] = buttonsHeld[button] = true;
		}

		public static void ReleaseMouse(int button)
		{
			buttonsHeld[button] = false;
			buttonsUp[button] = true;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return keysDown.Contains(key);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return buttonsDown[button];
		}

		public static bool GetMouseButtonUp(int button)
		{
			return buttonsUp[button];
		}

		public static bool GetMouseButton(int button)
		{
			return buttonsHeld[button];
		}

		internal static void EndFrame()
		{
			keysDown.Clear();
			Array.Clear(buttonsDown, 0, 3);
			Array.Clear(buttonsUp, 0, 3);
		}

		internal static void Clear()
		{
			EndFrame();
			Array.Clear(buttonsHeld, 0, 3);
			mousePosition = Vector3.zero;
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1f;
	}

	public struct Resolution
	{
		public int width;
		public int height;
	}

	/// <summary>The screen's size; the host may set it.</summary>
	public static class Screen
	{
		public static int width { get; set; } = 1920;
		public static int height { get; set; } = 1080;

		public static Resolution currentResolution
		{
			get { return new Resolution { width = width, height = height }; }
		}
	}

	/// <summary>The connected displays, which the host sets; the first is active.</summary>
	public class Display
	{
		public static Display[] displays = { new Display { active = true } };

		public bool active { get; private set; }

		public void Activate()
		{
			active = true;
		}
	}

	public enum LogType { Error, Warning, Log }

	public static class Debug
	{
		public static void Log(object message)
		{
			Write(message, LogType.Log);
		}

		public static void LogWarning(object message)
		{
			Write(message, LogType.Warning);
		}

		public static void LogError(object message)
		{
			Write(message, LogType.Error);
		}

		/// <summary>
		/// The context is ignored here; in Unity it ties the logged error to that object in the
		/// editor.
		/// </summary>
		public static void LogError(object message, Object context)
		{
			Write(message, LogType.Error);
		}

		static void Write(object message, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
			Application.RaiseLog(text, type);
		}
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		static string dataPath = Path.Combine(Path.GetTempPath(), "unity3d");

		/// <summary>A writable folder for saves; the host may point it elsewhere.</summary>
		public static string persistentDataPath
		{
			get { Directory.CreateDirectory(dataPath); return dataPath; }
			set { dataPath = value; }
		}

		public static void Quit()
		{
			Host.Quit();
		}

		internal static void RaiseLog(string text, LogType type)
		{
			// Listeners always get an empty stack trace here, where Unity passes the trace of the
			// log call.
			logMessageReceived?.Invoke(text, "", type);
		}
	}

	public class AsyncOperation
	{
		internal readonly string sceneName;

		internal AsyncOperation(string sceneName)
		{
			this.sceneName = sceneName;
		}

		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Rigidbody : Component
	{
	}

	public struct AnimatorStateInfo
	{
		internal string state;

		public float normalizedTime { get; internal set; }

		public bool IsName(string name)
		{
			return state == name;
		}
	}

	/// <summary>Keeps the state that Play puts it in; no animation runs.</summary>
	public class Animator : Behaviour
	{
		AnimatorStateInfo current;

		/// <summary>
		/// The layer is ignored and the stored time never advances; in Unity, Play picks a layer
		/// and the state's normalized time moves on as it plays.
		/// </summary>
		public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
		{
			current = new AnimatorStateInfo { state = stateName, normalizedTime = normalizedTime };
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return current;
		}
	}

	public class Shader : Object
	{
		/// <summary>
		/// This is fixed at true here, as is supportsImageEffects below; in Unity both depend on
		/// the hardware and the graphics API.
		/// </summary>
		public bool isSupported
		{
			get { return true; }
		}
	}

	public class Material : Object
	{
		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Shader shader { get; set; }
	}

	public class RenderTexture : Object
	{
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}

		public int width { get; }
		public int height { get; }

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
		{
			return new RenderTexture(width, height, depthBuffer);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			temp.destroyed = true;
		}
	}

	/// <summary>The renderer's blits: nothing is drawn; each pass is counted so a host can see it ran.</summary>
	public static class Graphics
	{
		public static int passes { get; private set; }

		public static void Blit(RenderTexture source, RenderTexture dest)
		{
			passes++;
		}

		public static void BlitMultiTap(RenderTexture source, RenderTexture dest, Material mat, params Vector2[] offsets)
		{
			passes++;
		}
	}

	public static class SystemInfo
	{
		public static bool supportsImageEffects
		{
			get { return true; }
		}
	}
}
