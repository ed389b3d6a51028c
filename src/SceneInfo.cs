/*
 * Carries a scene name across a scene load. The object survives the load, and GetSceneToLoad reads
 * its levelToLoad and then destroys it.
 */
using UnityEngine;

class SceneInfo : MonoBehaviour
{
	public string levelToLoad;

	// Use this for initialization
	public void Start()
	{
		DontDestroyOnLoad(gameObject);
	}

	public static string GetSceneToLoad() {
		// Falls back to the active scene's own name when no SceneInfo exists, after logging an
		// error.
		string sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene ().name;
		if (FindObjectOfType<SceneInfo>() == null) {
			Debug.LogError ("[SceneInfo] Could not find any info on level to load...");
		} else {
			SceneInfo instance = FindObjectOfType<SceneInfo> ();
			sceneName = FindObjectOfType<SceneInfo> ().levelToLoad;
			Destroy (instance.gameObject);
		}
		return sceneName;
	}
}
