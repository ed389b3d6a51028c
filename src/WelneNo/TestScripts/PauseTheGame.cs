using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WelneNo;


namespace WelneNo
{
    namespace TestScripts
    {
        public class PauseTheGame : PausableMonoBehaviour
        {
            public GameObject aPauseMenu;

            public string MainMenuSceneName;



            public KeyCode pauseButton = KeyCode.Escape;

            public GameObject subtitlesToggle;

            private Toggle subToggle;

            private UnityEvent<bool> subtitlesToggledEventHandler;

            public GameObject subtitlesGameObject;

            private Color SubtitleOrigColor = Color.white;
            private Color transparent = new Color(0.0f, 0.0f, 0.0f, 0.0f);

            private bool bCursorWasHiddenOnPause;

            /// <summary>
            /// Hidden from the Inspector; GenericModalWindow sets it while a modal window is open.
            /// </summary>
            [HideInInspector]
            public bool allowKeyInputs = true;

            private void OnEnable()
            {

            }

            public override void _Start()
            {
                // subtitlesToggle must be assigned, or GetComponent is called on null.
                this.subToggle = ((subtitlesToggle.GetComponent<Toggle>() == null) ? null : subtitlesToggle.GetComponent<Toggle>());

                if (this.subToggle != null)
                {
                    //if the subtitles text is there, then get it's original color so we can toggle back to it later. 
                    // It is read before isOn is set, because setting isOn fires toggleSubtitles.
                    if (subtitlesGameObject != null && subtitlesGameObject.GetComponent<Text>() != null)
                        SubtitleOrigColor = subtitlesGameObject.GetComponent<Text>().color;
                    subToggle.isOn = GameState.getCurrentSavedData().getToggleSubtitles();

                    Debug.Log("subToggle: " + subToggle.isOn + "; GameState.getCurrentSavedData().getToggleSubtitles: " + GameState.getCurrentSavedData().getToggleSubtitles());
                    if(subtitlesGameObject != null)
                        if (subtitlesGameObject.GetComponent<Text>() != null)
                        {
                            // Applies the loaded preference to the subtitle text immediately, and
                            // saves it back.
                            toggleSubtitles();
                        }
                }
                else
                {
                    Debug.LogWarning("can't access toggle...");
                }

                // Every scene using this menu starts in the playing state, even if it was entered
                // while paused.
                GameState.ResumeGame();
                
            }

            public override void Update()
            {
                base.Update();

                //INPUT ALLOW FIRST because unlike the player or other characters, the game manager
                //will always be able to check user input. It is not disabled or enabled
                //in the same way as other script components, for example.

                //the allowKeyInputs check is so that other modals can stop the player using the pause menu
                if (allowKeyInputs)
                {
                    // The key is read only when no modal window has locked input.
                    if (Input.GetKeyDown(pauseButton))
                    {
                        togglePaused();
                    }
                }

            }

            public void togglePaused()
            {
                // Only the Playing and Paused states toggle; in any other game state the key does
                // nothing.
                if (GameState.gameState == GameState.eGameState.Playing)
                {
                    GameState.PauseGame();
                    aPauseMenu.SetActive(true);
                }
                else if (GameState.gameState == GameState.eGameState.Paused)
                {
                    GameState.ResumeGame();
                    aPauseMenu.SetActive(false);
                }
            }
            public void ExitToMainMenu()
            {
                // LoadScene in Single mode unloads this scene, which runs _OnDestroy, saving
                // preferences and resuming the game.
                GameState.BeginSceneLoadAsync();
                SceneManager.LoadScene(MainMenuSceneName,LoadSceneMode.Single);
            }

            public void QuitGame()
            {
                Application.Quit();
            }

            public void toggleSubtitles()
            {

                if (subtitlesGameObject != null) {
                    // Hidden subtitles are made fully transparent rather than disabled, so the
                    // text keeps updating underneath. subToggle must be non-null here.
                    if (!subToggle.isOn)
                    {
                        subtitlesGameObject.GetComponent<Text>().color = transparent;
                    }
                    else
                    {
                        subtitlesGameObject.GetComponent<Text>().color = SubtitleOrigColor;
                    }
                }

                // Stored in memory only; it reaches disk in _OnDestroy, and only in the NonSteam
                // build.
                GameState.getCurrentSavedData().setToggleSubtitles(subToggle.isOn);

            }

            public override void _OnDestroy()
            {
                //some games might require you to save both in Main Menu and Pause Menu
                if (GameState.GetBuildConfig() == GameState.eBuildConfig.NonSteam)
                {
                    Debug.Log("Saving preferences (nonsteam)...");

                    // Preferences are written to disk only in the NonSteam build config.
                    Serialisation.SaveDataToDisk(GameState.getCurrentSavedData(), GameState.SaveGameFilePath);

                }

                //unpause the game even if the pause menu is deleted OTHER THAN through this pause menu. 
                GameState.ResumeGame();
            }

            //toggle the cursor off or on based on PlayMakerGUI.HideCursor
            public override void OnPauseGame()
            {

                //we are paused

                if (PlayMakerGUI.HideCursor) { bCursorWasHiddenOnPause = true;  }
                else { bCursorWasHiddenOnPause = false; }
                    // The cursor's hidden state is remembered, then the cursor is shown so the
                    // pause menu can be clicked.
                    PlayMakerGUI.HideCursor = false;

            }

            /// <summary>
            /// Restores whatever cursor visibility was in effect when the game was paused.
            /// </summary>
            public override void OnResumeGame()
            {
                //resume from pause

                PlayMakerGUI.HideCursor = bCursorWasHiddenOnPause;

            }
        }
    }
}
