using UnityEngine;
using System;
using System.Text;
using Steamworks;
using WelneNo;

/// <summary>
/// Keeps one persistent Steam session. It starts the API, runs callbacks every frame, and saves and
/// shuts down when destroyed. Only FULL builds do any of this.
/// </summary>
[DisallowMultipleComponent]
internal class SteamManager : MonoBehaviour {
	public static string SteamCloudSaveFilePath = "StoriesUntoldSaveGame.dat";
	private static SteamManager s_instance;
	private static SteamManager Instance {
		get {
			// Reading Instance or Initialized creates a SteamManager object when none is
			// registered.
			return s_instance ?? new GameObject("SteamManager").AddComponent<SteamManager>();
		}
	}

	private static bool s_EverInialized;

	private bool m_bInitialized;
	public static bool Initialized {
		get {
			return Instance.m_bInitialized;
		}
	}
	
	private SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;
	
	private static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText) {
		UnityEngine.Debug.LogWarning(pchDebugText);
	}

	public void saveGameData() {
		UnityEngine.Debug.Log ("Saving preferences (steam)...");
		// The cloud is tried first; the local file is written only when the cloud write fails.
		if (!Serialisation.SaveDataToSteamCloud (GameState.getCurrentSavedData (), SteamCloudSaveFilePath)) {
			UnityEngine.Debug.Log ("SteamCloud save failed. Attempting to save local data...");
			Serialisation.SaveDataToDisk (GameState.getCurrentSavedData(), GameState.SaveGameFilePath);
		}
	}

	void OnSceneQuit() {
		saveGameData();
	}

	void Awake () {
		if (GameState.GetBuildConfig () != GameState.eBuildConfig.FULL) { return; }
		// Saves whenever GameState raises OnSceneLoadAsync.
		GameState.OnSceneLoadAsync += OnSceneQuit;
		// Only one instance of SteamManager at a time!
		if (s_instance != null) {
			// A second manager removes itself, so only the first keeps the session.
			Destroy (gameObject);
			return;
		}
		s_instance = this;

		if (s_EverInialized) {
			// This is almost always an error.
			// The most common case of this happening is when SteamManager gets destroyed,
			// because of Application.Quit(), and then some Steamworks code in some other OnDestroy gets called afterwards, creating a new SteamManager.
			// You should never call Steamworks function in OnDestroy, always prefer OnDisable if you need to.
			throw new Exception ("Tried to Initialize the SteamAPI twice in one session!");
		}

		// Keeps the session across scene loads; OnDestroy is what shuts it down.
		DontDestroyOnLoad(gameObject);

		if (!Packsize.Test()) {
			Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
		}

		if (!DllCheck.Test()) {
			Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
		}

		try {
			// When this returns true, Steam relaunches the game through its client, so this copy
			// quits.
			if (SteamAPI.RestartAppIfNecessary(AppId_t.Invalid)) {
				Application.Quit();
				return;
			}
		} catch (DllNotFoundException e) {
			Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);

			Application.Quit();
			return;
		}

		// Initializes the Steamworks API.
		// If this returns false then this indicates one of the following conditions:
		// [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
		// [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
		// [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
		// [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
		// [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
		// Valve's documentation for this is located here:
		// https://partner.steamgames.com/documentation/bootstrap_error
		m_bInitialized = SteamAPI.Init();

		// On failure m_bInitialized stays false. Update then runs no callbacks, and every
		// Initialized check returns false.
		if (!m_bInitialized) {
			Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);

			return;
		}

		// Set only after Init succeeds, so the throw above fires only after a successful session.
		s_EverInialized = true;
	}

	// This should only ever get called on first load and after an Assembly reload, You should never Disable the Steamworks Manager yourself.
	void OnEnable () {
		if (GameState.GetBuildConfig () != GameState.eBuildConfig.FULL) { return; }
		if (s_instance == null) {
			// Restores the static reference, which an assembly reload clears.
			s_instance = this;
		}

		if (!m_bInitialized) {
			return;
		}

		// Installed once; later enables keep the existing hook.
		if (m_SteamAPIWarningMessageHook == null) {
			// Set up our callback to recieve warning messages from Steam.
			// You must launch with "-debug_steamapi" in the launch args to recieve warnings.
			m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
			SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
		}
	}

	// OnApplicationQuit gets called too early to shutdown the SteamAPI.
	// Because the SteamManager should be persistent and never disabled or destroyed we can shutdown the SteamAPI here.
	// Thus it is not recommended to perform any Steamworks work in other OnDestroy functions as the order of execution can not be garenteed upon Shutdown. Prefer OnDisable().
	void OnDestroy () {
		if (GameState.GetBuildConfig () != GameState.eBuildConfig.FULL) { return; }
		// Every manager subscribed in Awake, so each one unsubscribes, duplicates included.
		GameState.OnSceneLoadAsync -= OnSceneQuit;
		// Only the registered instance saves and shuts down. Destroyed duplicates leave the
		// session alone.
		if (s_instance != this) {
			return;
		}

		s_instance = null;

		if (!m_bInitialized) {
			return;
		}
		// Saves before SteamAPI.Shutdown, so the session is still open for the cloud attempt.
		saveGameData();
		SteamAPI.Shutdown();

	}

	/// <summary>
	/// Every Callback and CallResult in these scripts fires only from the RunCallbacks call below.
	/// </summary>
	void Update () {
		if (GameState.GetBuildConfig () != GameState.eBuildConfig.FULL) { return; }
		if(!m_bInitialized) {
			return;
		}

		// Run Steam client callbacks
		SteamAPI.RunCallbacks();
	}
}
