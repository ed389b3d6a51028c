// Stand-in for FMOD Studio's API (namespace FMOD.Studio): events, instances, callbacks and the audio table. Makes no sound. Not FMOD's code; written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

namespace FMOD.Studio
{
	public enum PLAYBACK_STATE
	{
		PLAYING,
		STARTING,
		STOPPING,
		STOPPED
	}

	public enum STOP_MODE
	{
		ALLOWFADEOUT,
		IMMEDIATE
	}

	public enum LOADING_STATE
	{
		UNLOADED,
		LOADING,
		LOADED
	}

	[Flags]
	public enum EVENT_CALLBACK_TYPE : uint
	{
		STARTED = 1,
		SOUND_STOPPED = 2,
		CREATE_PROGRAMMER_SOUND = 4,
		DESTROY_PROGRAMMER_SOUND = 8,
		DESTROYED = 16,
		TIMELINE_MARKER = 32
	}

	public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, IntPtr eventInstance, IntPtr parameters);

	[StructLayout(LayoutKind.Sequential)]
	public struct PROGRAMMER_SOUND_PROPERTIES
	{
		public IntPtr sound;
		public int subsoundIndex;
	}

	public struct SOUND_INFO
	{
		public string name_or_data;
		public MODE mode;
		public CREATESOUNDEXINFO exinfo;
		public int subsoundIndex;
	}

	/// <summary>The studio system: event descriptions by path, the audio table, and update() that moves every instance on.</summary>
	public class System
	{
		readonly Dictionary<string, EventDescription> events = new Dictionary<string, EventDescription>();
		int frame = -1;

		/// <summary>A new system forgets the instances of the one before.</summary>
		internal System()
		{
			Inst.Live.Clear();
		}

		/// <summary>Every "event:/..." or "snapshot:/..." path is known; its description is made on first lookup.</summary>
		internal RESULT getEvent(string path, out EventDescription description)
		{
			description = null;
			if (path == null || !path.StartsWith("event:/", StringComparison.Ordinal) && !path.StartsWith("snapshot:/", StringComparison.Ordinal))
			{
				return RESULT.ERR_EVENT_NOTFOUND;
			}
			if (!events.TryGetValue(path, out description))
			{
				events[path] = description = new EventDescription();
			}
			return RESULT.OK;
		}

		/// <summary>Finishes sample loading and fires the instances' callbacks; Time.deltaTime is counted once a frame however often this runs.</summary>
		public RESULT update()
		{
			float dt = frame == Time.frameCount ? 0f : Time.deltaTime;
			frame = Time.frameCount;
			foreach (EventDescription d in events.Values)
			{
				if (d.loading == LOADING_STATE.LOADING)
				{
					d.loading = LOADING_STATE.LOADED;
				}
			}
			foreach (Inst i in Inst.Live.ToArray())
			{
				i.Update(dt);
			}
			return RESULT.OK;
		}

		/// <summary>The audio table: a key names a file in FMODUnity.RuntimeManager.AudioTableFolder, with or without its extension.</summary>
		public RESULT getSoundInfo(string key, out SOUND_INFO info)
		{
			info = new SOUND_INFO { mode = MODE.DEFAULT, subsoundIndex = -1 };
			string folder = FMODUnity.RuntimeManager.AudioTableFolder;
			if (!string.IsNullOrEmpty(key) && Directory.Exists(folder))
			{
				foreach (string file in Directory.GetFiles(folder))
				{
					if (string.Equals(Path.GetFileName(file), key, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileNameWithoutExtension(file), key, StringComparison.OrdinalIgnoreCase))
					{
						info.name_or_data = file;
						return RESULT.OK;
					}
				}
			}
			return RESULT.ERR_EVENT_NOTFOUND;
		}
	}

	public class EventDescription
	{
		/// <summary>Host settings: seconds an instance plays before it stops by itself (0: until stopped), one-shot, 3D.</summary>
		public float Length;
		public bool Oneshot, Is3D;
		internal LOADING_STATE loading = LOADING_STATE.UNLOADED;
		internal EVENT_CALLBACK callback;
		internal EVENT_CALLBACK_TYPE mask;

		internal EventDescription()
		{
		}

		public RESULT createInstance(out EventInstance instance)
		{
			instance = new EventInstance(new Inst(this).handle);
			return RESULT.OK;
		}

		/// <summary>Serves the instances that have no callback of their own.</summary>
		public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackmask)
		{
			this.callback = callback;
			mask = callbackmask;
			return RESULT.OK;
		}

		public RESULT isOneshot(out bool oneshot)
		{
			oneshot = Oneshot;
			return RESULT.OK;
		}

		public RESULT is3D(out bool is3D)
		{
			is3D = Is3D;
			return RESULT.OK;
		}

		/// <summary>Loading ends at the next update().</summary>
		public RESULT loadSampleData()
		{
			if (loading != LOADING_STATE.LOADED)
			{
				loading = LOADING_STATE.LOADING;
			}
			return RESULT.OK;
		}

		public RESULT unloadSampleData()
		{
			loading = LOADING_STATE.UNLOADED;
			return RESULT.OK;
		}

		public RESULT getSampleLoadingState(out LOADING_STATE state)
		{
			state = loading;
			return RESULT.OK;
		}
	}

	/// <summary>A handle: every EventInstance made from the same pointer reaches the same instance until it is destroyed.</summary>
	public class EventInstance
	{
		internal readonly IntPtr handle;

		public EventInstance(IntPtr raw)
		{
			handle = raw;
		}

		Inst S => Inst.Find(handle);

		public bool isValid() => S != null;

		/// <summary>Runs the change on the instance behind the handle; ERR_INVALID_HANDLE once it is destroyed.</summary>
		RESULT With(Action<Inst> change)
		{
			Inst s = S;
			if (s == null)
			{
				return RESULT.ERR_INVALID_HANDLE;
			}
			change(s);
			return RESULT.OK;
		}

		/// <summary>Starts, or restarts from the beginning; STARTED comes with the next update(), time counts from the next frame.</summary>
		public RESULT start() => With(s =>
		{
			s.elapsed = 0;
			s.startFrame = Time.frameCount;
			s.state = PLAYBACK_STATE.STARTING;
		});

		/// <summary>IMMEDIATE stops now; ALLOWFADEOUT is STOPPING until the next update().</summary>
		public RESULT stop(STOP_MODE mode) => With(s =>
		{
			if (s.state != PLAYBACK_STATE.STOPPED)
			{
				s.state = mode == STOP_MODE.IMMEDIATE ? PLAYBACK_STATE.STOPPED : PLAYBACK_STATE.STOPPING;
			}
		});

		/// <summary>The instance is destroyed at the first update() that finds it stopped.</summary>
		public RESULT release() => With(s => s.released = true);

		public RESULT setPaused(bool paused) => With(s => s.paused = paused);

		public RESULT getPaused(out bool paused)
		{
			Inst s = S;
			paused = s != null && s.paused;
			return s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		public RESULT getPlaybackState(out PLAYBACK_STATE state)
		{
			Inst s = S;
			state = s == null ? PLAYBACK_STATE.STOPPED : s.state;
			return s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		/// <summary>Any non-empty name is a parameter of the event.</summary>
		public RESULT setParameterValue(string name, float value)
		{
			return string.IsNullOrEmpty(name) && S != null ? RESULT.ERR_INVALID_PARAM : With(s => s.parameters[name] = value);
		}

		/// <summary>The last value set; ERR_INVALID_PARAM for a parameter never set.</summary>
		public RESULT getParameterValue(string name, out float value)
		{
			Inst s = S;
			value = 0f;
			if (s == null)
			{
				return RESULT.ERR_INVALID_HANDLE;
			}
			return name != null && s.parameters.TryGetValue(name, out value) ? RESULT.OK : RESULT.ERR_INVALID_PARAM;
		}

		public RESULT set3DAttributes(ATTRIBUTES_3D attributes) => With(s => s.attributes = attributes);

		public RESULT setUserData(IntPtr userdata) => With(s => s.userData = userdata);

		public RESULT getUserData(out IntPtr userdata)
		{
			Inst s = S;
			userdata = s == null ? IntPtr.Zero : s.userData;
			return s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
		}

		public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackmask) => With(s =>
		{
			s.callback = callback;
			s.mask = callbackmask;
		});
	}

	/// <summary>The state behind an EventInstance handle, moved on by System.update().</summary>
	sealed class Inst
	{
		internal static readonly List<Inst> Live = new List<Inst>();
		static int next;
		internal readonly IntPtr handle = new IntPtr(++next);
		readonly EventDescription desc;
		internal readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
		internal PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
		internal bool paused, released;
		internal double elapsed;
		internal int startFrame;
		internal IntPtr userData;
		internal EVENT_CALLBACK callback;
		internal EVENT_CALLBACK_TYPE mask;
		internal ATTRIBUTES_3D attributes;
		// sounding: STARTED was fired and SOUND_STOPPED is owed; programmer: likewise for the programmer sound.
		bool sounding, programmer;
		PROGRAMMER_SOUND_PROPERTIES sound;
		float? soundLength;

		internal Inst(EventDescription description)
		{
			desc = description;
			Live.Add(this);
		}

		internal static Inst Find(IntPtr handle) => Live.Find(i => i.handle == handle);

		internal void Update(float dt)
		{
			if (!paused)
			{
				if (state == PLAYBACK_STATE.STARTING)
				{
					state = PLAYBACK_STATE.PLAYING;
					sounding = true;
					Fire(EVENT_CALLBACK_TYPE.STARTED, IntPtr.Zero);
					if (!programmer && Target(EVENT_CALLBACK_TYPE.CREATE_PROGRAMMER_SOUND) != null)
					{
						programmer = true;
						sound = new PROGRAMMER_SOUND_PROPERTIES { subsoundIndex = -1 };
						FireSound(EVENT_CALLBACK_TYPE.CREATE_PROGRAMMER_SOUND);
						soundLength = Sound.LengthOf(sound.sound);
					}
				}
				if (state == PLAYBACK_STATE.PLAYING)
				{
					// Time counts from the frame after start(). The programmer sound's length rules; without one, the
					// description's (0: no end). 0.1 ms spares rounding.
					elapsed += Time.frameCount == startFrame ? 0f : dt;
					float? end = soundLength ?? (desc.Length > 0f ? desc.Length : (float?)null);
					if (elapsed + 1e-4 >= end)
					{
						state = PLAYBACK_STATE.STOPPED;
					}
				}
				else if (state == PLAYBACK_STATE.STOPPING)
				{
					state = PLAYBACK_STATE.STOPPED;
				}
			}
			if (state == PLAYBACK_STATE.STOPPED && sounding)
			{
				sounding = false;
				Fire(EVENT_CALLBACK_TYPE.SOUND_STOPPED, IntPtr.Zero);
				if (programmer)
				{
					programmer = false;
					soundLength = null;
					FireSound(EVENT_CALLBACK_TYPE.DESTROY_PROGRAMMER_SOUND);
				}
			}
			if (state == PLAYBACK_STATE.STOPPED && released)
			{
				Fire(EVENT_CALLBACK_TYPE.DESTROYED, IntPtr.Zero);
				Live.Remove(this);
			}
		}

		/// <summary>The instance's own callback, else its description's, when its mask holds the type.</summary>
		EVENT_CALLBACK Target(EVENT_CALLBACK_TYPE type)
		{
			bool own = callback != null;
			return ((own ? mask : desc.mask) & type) != 0 ? (own ? callback : desc.callback) : null;
		}

		/// <summary>A callback's exception is logged, as the game's log would show it; the other instances go on.</summary>
		void Fire(EVENT_CALLBACK_TYPE type, IntPtr parameters)
		{
			try
			{
				Target(type)?.Invoke(type, handle, parameters);
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
		}

		/// <summary>Hands the programmer sound's properties over in unmanaged memory and reads back what the callback wrote.</summary>
		void FireSound(EVENT_CALLBACK_TYPE type)
		{
			IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(PROGRAMMER_SOUND_PROPERTIES)));
			try
			{
				Marshal.StructureToPtr(sound, buffer, false);
				Fire(type, buffer);
				sound = (PROGRAMMER_SOUND_PROPERTIES)Marshal.PtrToStructure(buffer, typeof(PROGRAMMER_SOUND_PROPERTIES));
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}
	}
}
