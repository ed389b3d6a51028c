/*
 * Freezes a sibling InputField during pause by stopping its caret blink and making it read-only,
 * then restores both on resume. The blink rate is read again at each pause, so changes made after
 * _Start are kept; without an InputField every handler does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using WelneNo;

public class PausableInputField : PausableMonoBehaviour
{
    private InputField inputField;

    private float caretBlinkRate;

    public override void _Start()
    {
        if (GetComponent<InputField>() != null)
        {
            inputField = GetComponent<InputField>();
            caretBlinkRate = inputField.caretBlinkRate;
        }
    }

    public override void OnPauseGame()
    {
        if(inputField != null)
        {
            this.caretBlinkRate = inputField.caretBlinkRate;
            inputField.caretBlinkRate = 0;
            inputField.readOnly = true;
        }
    }

    public override void OnResumeGame()
    {
        if(inputField != null)
        {
            inputField.caretBlinkRate = caretBlinkRate;
            inputField.readOnly = false;
        }
    }
}
