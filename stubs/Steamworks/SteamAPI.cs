// Stand-in for Steamworks.NET (Steam): session, callbacks, user, friends and utils. Not Valve's code; written from the game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Steamworks
{
	/// <summary>Host settings: the signed-in account, the cloud folder and the known achievements.</summary>
	public static class SteamStandIn
	{
		internal const uint AppId = 480;
		/// <summary>The signed-in account; 0 means nobody is signed in, so Init fails.</summary>
		public static ulong AccountId = 76561197960265729UL;
		public static string PersonaName = "Player";
		/// <summary>Cloud files go to StorageFolder/AccountId/.</summary>
		public static string StorageFolder = Path.Combine(Path.GetTempPath(), "SteamStandIn");
		/// <summary>Achievement API names by index; SetAchievement adds unknown names.</summary>
		public static List<string> Achievements = Enumerable.Range(0, 14).Select(i => "SU_ACH_" + i.ToString("000")).ToList();

		/// <summary>Ends the session and forgets stats, achievements, boards and pending results (settings and files stay).</summary>
		public static void Reset()
		{
			SteamAPI.Clear();
			SteamUserStats.Clear();
			SteamFriends.s_names.Clear();
		}
	}

	internal interface IDispatch
	{
		void Dispatch(object payload);
	}

	public static class SteamAPI
	{
		static bool s_initialised;
		static ulong s_lastCall;
		static readonly List<KeyValuePair<ulong, object>> s_queue = new List<KeyValuePair<ulong, object>>();
		static readonly Dictionary<ulong, IDispatch> s_pending = new Dictionary<ulong, IDispatch>();
		// Weak, so a Callback the game no longer holds stops receiving.
		static readonly List<WeakReference> s_callbacks = new List<WeakReference>();
		internal static SteamAPIWarningMessageHook_t s_hook;

		public static bool Init()
		{
			s_initialised = SteamStandIn.AccountId != 0;
			return s_initialised;
		}

		public static void Shutdown()
		{
			s_initialised = false;
			s_queue.Clear();
			s_pending.Clear();
		}

		/// <summary>The stand-in is its own client, so no relaunch is ever needed.</summary>
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
		{
			return false;
		}

		/// <summary>Delivers, in order, the results queued before this call.</summary>
		public static void RunCallbacks()
		{
			if (!s_initialised)
			{
				return;
			}
			var batch = s_queue.ToArray();
			s_queue.Clear();
			foreach (var item in batch)
			{
				IDispatch target;
				if (!s_initialised)
				{
					break;
				}
				if (item.Key == 0)
				{
					foreach (var r in s_callbacks.ToArray())
					{
						target = r.Target as IDispatch;
						if (target == null) { s_callbacks.Remove(r); } else { target.Dispatch(item.Value); }
					}
				}
				else if (s_pending.TryGetValue(item.Key, out target))
				{
					s_pending.Remove(item.Key);
					target.Dispatch(item.Value);
				}
				if (item.Value is LeaderboardScoresDownloaded_t)
				{
					SteamUserStats.FreeEntries(((LeaderboardScoresDownloaded_t)item.Value).m_hSteamLeaderboardEntries);
				}
			}
		}

		/// <summary>True in a session; otherwise warns through the hook.</summary>
		internal static bool Ready(string call)
		{
			if (!s_initialised && s_hook != null)
			{
				s_hook(1, new StringBuilder(call + ": SteamAPI is not initialised"));
			}
			return s_initialised;
		}

		/// <summary>Queues a result for every Callback of its type.</summary>
		internal static void Post(object payload)
		{
			s_queue.Add(new KeyValuePair<ulong, object>(0, payload));
		}

		/// <summary>Queues the result of an API call and returns the call's handle.</summary>
		internal static SteamAPICall_t Call(object payload)
		{
			s_queue.Add(new KeyValuePair<ulong, object>(++s_lastCall, payload));
			return new SteamAPICall_t(s_lastCall);
		}

		internal static void Listen(IDispatch callback)
		{
			s_callbacks.Add(new WeakReference(callback));
		}

		internal static void Listen(ulong oldCall, ulong newCall, IDispatch callResult)
		{
			IDispatch was;
			if (s_pending.TryGetValue(oldCall, out was) && was == callResult)
			{
				s_pending.Remove(oldCall);
			}
			if (newCall != 0)
			{
				s_pending[newCall] = callResult;
			}
		}

		internal static void Clear()
		{
			Shutdown();
			s_callbacks.Clear();
			s_hook = null;
		}
	}

	public static class SteamClient
	{
		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
		{
			SteamAPI.s_hook = pFunction;
		}
	}

	public static class Packsize
	{
		public static bool Test() { return true; }
	}

	public static class DllCheck
	{
		public static bool Test() { return true; }
	}

	/// <summary>Receives every result of type T from RunCallbacks while the game holds it.</summary>
	public sealed class Callback<T> : IDispatch where T : struct
	{
		public delegate void DispatchDelegate(T param);
		readonly DispatchDelegate m_Func;

		Callback(DispatchDelegate func) { m_Func = func; }

		public static Callback<T> Create(DispatchDelegate func)
		{
			var callback = new Callback<T>(func);
			SteamAPI.Listen(callback);
			return callback;
		}

		void IDispatch.Dispatch(object payload)
		{
			if (payload is T)
			{
				m_Func((T)payload);
			}
		}
	}

	/// <summary>Receives the result of one API call from RunCallbacks; a new Set replaces the pending one.</summary>
	public sealed class CallResult<T> : IDispatch where T : struct
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);
		APIDispatchDelegate m_Func;
		ulong m_hAPICall;

		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func)
		{
			SteamAPI.Listen(m_hAPICall, hAPICall.m_SteamAPICall, this);
			m_hAPICall = hAPICall.m_SteamAPICall;
			m_Func = func;
		}

		void IDispatch.Dispatch(object payload)
		{
			m_hAPICall = 0;
			if (m_Func != null && payload is T)
			{
				m_Func((T)payload, false);
			}
		}
	}

	public static class SteamUser
	{
		public static CSteamID GetSteamID()
		{
			return new CSteamID(SteamAPI.Ready("GetSteamID") ? SteamStandIn.AccountId : 0);
		}
	}

	public static class SteamFriends
	{
		/// <summary>Persona names of accounts that posted to a leaderboard.</summary>
		internal static readonly Dictionary<ulong, string> s_names = new Dictionary<ulong, string>();

		public static string GetPersonaName()
		{
			return SteamAPI.Ready("GetPersonaName") ? SteamStandIn.PersonaName : "";
		}

		public static string GetFriendPersonaName(CSteamID steamIDFriend)
		{
			string name;
			if (!SteamAPI.Ready("GetFriendPersonaName"))
			{
				return "";
			}
			if (steamIDFriend.m_SteamID == SteamStandIn.AccountId)
			{
				return SteamStandIn.PersonaName;
			}
			return s_names.TryGetValue(steamIDFriend.m_SteamID, out name) ? name : "[unknown]";
		}
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID()
		{
			return SteamAPI.Ready("GetAppID") ? new AppId_t(SteamStandIn.AppId) : AppId_t.Invalid;
		}
	}
}
