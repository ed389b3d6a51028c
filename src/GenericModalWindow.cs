using UnityEngine;
using WelneNo.TestScripts;

public class GenericModalWindow : MonoBehaviour {

    public PauseTheGame pauseMenuToInterrupt;

    /// <summary>
    /// The pause menu's keys are unlocked even when objectToClose is null. The lock is a single
    /// flag, not a count.
    /// </summary>
    public void closeWindow(GameObject objectToClose)
    {
        if (objectToClose != null)
        {
            objectToClose.SetActive(false);
        }
        else
        {
            Debug.LogError("GenericModalWindow.CloseWindow(GameObject objectToClose) : objectToClose is null.");
        }

        //when a window is closed, if it is interrupting a pause menu, unlock the pause menu's input functions
        if(pauseMenuToInterrupt != null)
            pauseMenuToInterrupt.allowKeyInputs = true;
    }

    /// <summary>
    /// Locks the pause key so Escape cannot toggle the pause menu underneath an open modal window.
    /// </summary>
    public void displayWindow(GameObject objectToDisplay)
    {
        if (objectToDisplay != null)
        {
            objectToDisplay.SetActive(true);
        }
        else
        {
            Debug.LogError("GenericModalWindow.CloseWindow(GameObject objectToClose) : objectToDisplay is null.");
        }

        //when a window is opened, if it is interrupting a pause menu, lock the pause menu's input functions
        if (pauseMenuToInterrupt != null)
            pauseMenuToInterrupt.allowKeyInputs = false;
    }
}
