/*
 * Toggles a global pause with the P key: each press flips the static paused flag, shows or hides
 * pauseMenu, and raises OnPaused or OnUnpaused. Update also counts frames in frame, but only while
 * the game is unpaused.
 */
using UnityEngine;

namespace WelneNo
{
    namespace Legacy
    {
        public class Pause : MonoBehaviour
        {
            /// <summary>
            /// Static, so the flag and both events are shared by every Pause instance and can be
            /// read without a reference to one.
            /// </summary>
            public static bool paused = false;
            public static event PauseEvent OnPaused;
            public static event PauseEvent OnUnpaused;

            public GameObject pauseMenu;

            public int frame;

            System.Threading.Thread mainThread;
            System.Threading.Thread pauseThread;


            // Use this for initialization
            void Start()
            {
                mainThread = System.Threading.Thread.CurrentThread;
                pauseThread = new System.Threading.Thread(PauseThread);
            }

            void PauseThread()
            {
                if (Input.GetKeyDown(KeyCode.P))
                {
                }
            }

            // Update is called once per frame
            void Update()
            {

                if (Input.GetKeyDown(KeyCode.P))
                {
                    PauseGame();
                }

                if (!paused)
                    frame++;
            }

            void PauseGame()
            {
                paused = !paused;

                if (paused)
                {
                    pauseMenu.SetActive(true);
                    // An event with no subscribers is null, hence the check before invoking it.
                    if (OnPaused != null)
                        OnPaused.Invoke();
                }
                else
                {
                    pauseMenu.SetActive(false);
                    if (OnUnpaused != null)
                        OnUnpaused.Invoke();
                }
            }
        }
    }
}
