/*
 * Loads a scene asynchronously, shows progress on a bar, and fades a screen to black before
 * letting the new scene activate. The target comes from sceneToLoad or, if that is blank, from
 * SceneInfo. Start holds activation back, and Update releases it once loading and the fade are
 * done.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
	public string sceneToLoad;
	public GameObject ProgressBar;
	public GameObject fadeoutScreen;
	Image fadoutScreen_Image;
	public bool fadeoutComplete;
	public bool setActive;
	Image _ProgBar;

	AsyncOperation loadProcess;
	Scene loadedScene;

	float postFadeBuffer = 1f;

	public float progress;

	bool bFinished;

	public void Start () {
		if (string.IsNullOrEmpty(sceneToLoad)) {
			sceneToLoad = SceneInfo.GetSceneToLoad ();
		}
		if (ProgressBar != null) {
			ProgressBar.SetActive(false);	
			_ProgBar = ProgressBar.GetComponent<Image>();
		}
		if (fadeoutScreen != null) {
			fadoutScreen_Image = fadeoutScreen.GetComponent<Image>();
		}
		loadProcess = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneToLoad, LoadSceneMode.Single);	
		// With activation off, Unity's reported progress stops at 0.9 until activation is allowed,
		// which is why Update tests for 0.9.
		loadProcess.allowSceneActivation = false;
	}

	public void Update () {
		// Checks the progress value stored on the previous frame, because progress is refreshed
		// below.
		if (ProgressBar != null && !ProgressBar.activeInHierarchy && progress > 0.01f) {
			ProgressBar.SetActive (true);
		}
		
		progress = loadProcess.progress;
		if (_ProgBar != null) {
			// Maps 0–0.9 onto a width of 0–1. For example, progress 0.45 gives 0.5, and 0.9 gives
			// a full bar.
			_ProgBar.transform.localScale = new Vector3(Mathf.Clamp(progress * 10f / 9f, 0f, 1f), _ProgBar.transform.localScale.y, _ProgBar.transform.localScale.z);
		}

		if (loadProcess.progress >= 0.9f) {
			if (fadeoutScreen != null) {
				// Alpha rises by 0.01 per frame, so the fade takes about 100 frames however long
				// each frame lasts.
				fadoutScreen_Image.color = new Color (0f, 0f, 0f, fadoutScreen_Image.color.a + 0.01f);
				if (fadoutScreen_Image.color.a >= 1f) {
					// After the screen is fully black, waits postFadeBuffer (1 second of frame
					// time) before allowing activation.
					if (postFadeBuffer > 0) {
						postFadeBuffer -= Time.deltaTime;
					} else if (!loadProcess.allowSceneActivation) {
						loadProcess.allowSceneActivation = true;
					}
				}
			} else {
				loadProcess.allowSceneActivation = true;
			}
		}
	}
}
