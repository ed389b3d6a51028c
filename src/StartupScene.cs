/*
 * Startup screen: three dropdowns choose the display index for each output, a slider sets a lights
 * brightness factor, and a button loads the splash scene. The choices land in static fields of
 * GlobalVars, which outlive the scene load. Start wires the listeners, applies the current control
 * values once and activates extra displays; Update redraws the brightness label.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class StartupScene : MonoBehaviour
{
	public GameObject screenSelect_mainMonitor;
	public GameObject screenSelect_projector;
	public GameObject screenSelect_textOutput;

	public  GameObject lights_brightnessModifier;

	public GameObject button_start;


	// Use this for initialization
	void Start ()
	{
		// Each listener ignores its argument and rereads the control's value, writing it into the
		// static field through the ref parameter.
		screenSelect_mainMonitor.GetComponent<Dropdown>().onValueChanged.AddListener((a) => {setDisplayOutput(ref GlobalVars.DISPLAY_MAINMONITOR, screenSelect_mainMonitor.GetComponent<Dropdown>().value);});
		screenSelect_projector.GetComponent<Dropdown>().onValueChanged.AddListener((a) => {setDisplayOutput(ref GlobalVars.DISPLAY_PROJECTOR, screenSelect_projector.GetComponent<Dropdown>().value);});
		screenSelect_textOutput.GetComponent<Dropdown>().onValueChanged.AddListener((a) => {setDisplayOutput(ref GlobalVars.DISPLAY_TEXTOUTPUT, screenSelect_textOutput.GetComponent<Dropdown>().value);});

		lights_brightnessModifier.GetComponent<Slider>().onValueChanged.AddListener((a) => {setBrightnessModifier(lights_brightnessModifier.GetComponent<Slider>().value);});

		button_start.GetComponent<Button>().onClick.AddListener(() => {loadScene();});

		// Applied once here so the globals match what the controls show before the user changes
		// anything.
		setDisplayOutput(ref GlobalVars.DISPLAY_MAINMONITOR, screenSelect_mainMonitor.GetComponent<Dropdown>().value);
		setDisplayOutput(ref GlobalVars.DISPLAY_PROJECTOR, screenSelect_projector.GetComponent<Dropdown>().value);
		setDisplayOutput(ref GlobalVars.DISPLAY_TEXTOUTPUT, screenSelect_textOutput.GetComponent<Dropdown>().value);
		setBrightnessModifier(lights_brightnessModifier.GetComponent<Slider>().value);

		activateDisplays();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Rounds to two decimals and pads, e.g. 1.5 gives "1.5" then "1.50", and 2 gives "2" then
		// "2.00"; the clamp to 0–3 keeps one digit before the point, so these two lengths cover
		// the short cases.
		string displayScaleText = (Mathf.Round(GlobalVars.LIGHTS_BRIGHNESSMODIFIER * 100.0f) / 100.0f).ToString();

		//fix text padding
		if(displayScaleText.Length == 1)
		{
			displayScaleText += ".00";
		}
		if(displayScaleText.Length == 3)
		{
			displayScaleText += "0";
		}

		lights_brightnessModifier.transform.FindChild("text_scale").GetComponent<Text>().text = displayScaleText + " x";

		//debug spew
		if(Input.GetKeyDown(KeyCode.Return))
		{
			GlobalVars.debugOutputValues();
		}
	}

	private void activateDisplays() {
		// Display 0 is the primary one; only displays 1 and 2 are activated, and only when
		// Display.displays has them.
		if(Display.displays.Length > 1)
		{
			Display.displays[1].Activate();
		}
		if(Display.displays.Length > 2)
		{
			Display.displays[2].Activate();
		}
	}

	private void loadScene() {
		//load next scene
		SceneManager.LoadScene("splash", LoadSceneMode.Single);
	}

	private void setDisplayOutput(ref int value, int setter) {
		value = setter;
	}

	private void setBrightnessModifier(float value) {
		// Clamped so the stored factor stays between 0 and 3 whatever range the slider allows.
		GlobalVars.LIGHTS_BRIGHNESSMODIFIER = Mathf.Clamp(value, 0f, 3f);
	}
}

/// <summary>
/// Defaults 0, 1, 2 and 1 hold until StartupScene.Start overwrites them from the controls.
/// </summary>
public class GlobalVars
{
	public static int DISPLAY_MAINMONITOR = 0;
	public static int DISPLAY_PROJECTOR = 1;
	public static int DISPLAY_TEXTOUTPUT = 2;

	public static float LIGHTS_BRIGHNESSMODIFIER = 1f;

	public static void debugOutputValues() {
		Debug.Log("DISPLAY_MAINMONITOR: " + DISPLAY_MAINMONITOR + ", DISPLAY_PROJECTOR: " + DISPLAY_PROJECTOR + ", DISPLAY_TEXTOUTPUT: " + DISPLAY_TEXTOUTPUT + ", LIGHTS_BRIGHNESSMODIFIER: " + LIGHTS_BRIGHNESSMODIFIER);
	}
}
