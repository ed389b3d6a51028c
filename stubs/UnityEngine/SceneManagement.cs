// Stand-in for UnityEngine.SceneManagement: scene loads run through Host's frames. Not Unity's code.
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		/// <summary>Loads at the end of the frame: every object but those kept by DontDestroyOnLoad is destroyed.</summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			Host.LoadScene(sceneName);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			AsyncOperation load = new AsyncOperation(sceneName);
			Host.sceneLoads.Add(load);
			return load;
		}

		public static Scene GetActiveScene()
		{
			return new Scene { name = Host.activeScene };
		}
	}
}
