// Stand-in for FMOD's Unity integration (namespace FMODUnity): the runtime manager, the event emitter and helpers. Makes no sound. Not FMOD's code; written from the game's calls.
using System;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
	[Serializable]
	public class ParamRef
	{
		public string Name;
		public float Value;
	}

	/// <summary>Made on first use; each frame it moves attached instances with their objects and updates the studio system.</summary>
	public class RuntimeManager : MonoBehaviour
	{
		/// <summary>Host setting: the folder whose files make the audio table.</summary>
		public static string AudioTableFolder;
		static RuntimeManager manager;
		readonly FMOD.Studio.System studioSystem = new FMOD.Studio.System();
		readonly FMOD.System lowlevelSystem = new FMOD.System();
		readonly List<KeyValuePair<EventInstance, Transform>> attached = new List<KeyValuePair<EventInstance, Transform>>();

		static RuntimeManager Manager
		{
			get
			{
				if (manager == null)
				{
					GameObject go = new GameObject("FMOD RuntimeManager");
					manager = go.AddComponent<RuntimeManager>();
					DontDestroyOnLoad(go);
				}
				return manager;
			}
		}

		public static FMOD.Studio.System StudioSystem => Manager.studioSystem;

		public static FMOD.System LowlevelSystem => Manager.lowlevelSystem;

		/// <summary>Throws for a path that is not "event:/..." or "snapshot:/...".</summary>
		public static EventDescription GetEventDescription(string path)
		{
			EventDescription description;
			if (Manager.studioSystem.getEvent(path, out description) != FMOD.RESULT.OK)
			{
				throw new ArgumentException("FMOD event not found: " + path);
			}
			return description;
		}

		public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody rigidBody)
		{
			DetachInstanceFromGameObject(instance);
			Manager.attached.Add(new KeyValuePair<EventInstance, Transform>(instance, transform));
		}

		public static void DetachInstanceFromGameObject(EventInstance instance)
		{
			if (manager != null)
			{
				manager.attached.RemoveAll(a => a.Key.handle == instance.handle);
			}
		}

		void Update()
		{
			attached.RemoveAll(a => a.Value == null || !a.Key.isValid());
			foreach (KeyValuePair<EventInstance, Transform> a in attached)
			{
				a.Key.set3DAttributes(a.Value.gameObject.To3DAttributes());
			}
			studioSystem.update();
		}
	}

	public class StudioEventEmitter : MonoBehaviour
	{
		public string Event = "";
		public bool Preload;
		public ParamRef[] Params = new ParamRef[0];
		public EventDescription eventDescription;
		public EventInstance instance;

		void Start()
		{
			if (!string.IsNullOrEmpty(Event))
			{
				eventDescription = RuntimeManager.GetEventDescription(Event);
				if (Preload)
				{
					eventDescription.loadSampleData();
				}
			}
		}

		/// <summary>Starts the event with Params; a one-shot gets a new instance each time, another event restarts its own.</summary>
		public void Play()
		{
			if (string.IsNullOrEmpty(Event))
			{
				return;
			}
			if (eventDescription == null)
			{
				eventDescription = RuntimeManager.GetEventDescription(Event);
			}
			bool oneshot, is3D;
			eventDescription.isOneshot(out oneshot);
			eventDescription.is3D(out is3D);
			if (instance != null && (oneshot || !instance.isValid()))
			{
				instance.release();
				instance = null;
			}
			if (instance == null)
			{
				eventDescription.createInstance(out instance);
				if (is3D)
				{
					instance.set3DAttributes(gameObject.To3DAttributes());
					RuntimeManager.AttachInstanceToGameObject(instance, transform, GetComponent<Rigidbody>());
				}
			}
			foreach (ParamRef p in Params)
			{
				instance.setParameterValue(p.Name, p.Value);
			}
			instance.start();
		}

		/// <summary>Fades out and lets the instance go.</summary>
		public void Stop()
		{
			if (instance != null)
			{
				instance.stop(STOP_MODE.ALLOWFADEOUT);
				instance.release();
				instance = null;
			}
		}

		public void SetParameter(string name, float value)
		{
			if (instance != null)
			{
				instance.setParameterValue(name, value);
			}
		}

		/// <summary>A one-shot plays to its end; anything else stops with its emitter.</summary>
		void OnDestroy()
		{
			if (instance != null)
			{
				bool oneshot;
				eventDescription.isOneshot(out oneshot);
				RuntimeManager.DetachInstanceFromGameObject(instance);
				if (!oneshot)
				{
					instance.stop(STOP_MODE.ALLOWFADEOUT);
				}
				instance.release();
			}
			if (Preload && eventDescription != null)
			{
				eventDescription.unloadSampleData();
			}
		}
	}

	public static class RuntimeUtils
	{
		/// <summary>Nothing to load in the stand-in.</summary>
		public static void EnforceLibraryOrder()
		{
		}

		/// <summary>Position and orientation; no velocity, as nothing is heard.</summary>
		public static FMOD.ATTRIBUTES_3D To3DAttributes(this GameObject go, Rigidbody rigidbody = null)
		{
			Transform t = go.transform;
			return new FMOD.ATTRIBUTES_3D { position = t.position, forward = t.forward, up = t.up };
		}
	}
}
