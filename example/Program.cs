// The start: does Unity's part for the game's first screen. It builds the screen as its scene would,
// runs frames, and moves the controls as a player would.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
	static void Main()
	{
		// Replaced before StartupScene exists, so every frame it runs sees three displays.
		Display.displays = new[] { new Display(), new Display(), new Display() };
		GameObject mainMonitor = new GameObject("screenSelect_mainMonitor", typeof(Dropdown));
		GameObject projector = new GameObject("screenSelect_projector", typeof(Dropdown));
		GameObject textOutput = new GameObject("screenSelect_textOutput", typeof(Dropdown));
		GameObject brightness = new GameObject("lights_brightnessModifier", typeof(Slider));
		Slider slider = brightness.GetComponent<Slider>();
		// With minValue left at 0, the slider spans 0 to 5 and starts at 1.
		slider.maxValue = 5f;
		slider.value = 1f;
		GameObject scaleText = new GameObject("text_scale", typeof(Text));
		// A child of the brightness object; its text is read back after the Return-key frame.
		scaleText.transform.SetParent(brightness.transform);
		GameObject start = new GameObject("button_start", typeof(Button));
		StartupScene screen = new GameObject("StartupScene").AddComponent<StartupScene>();
		screen.screenSelect_mainMonitor = mainMonitor;
		screen.screenSelect_projector = projector;
		screen.screenSelect_textOutput = textOutput;
		screen.lights_brightnessModifier = brightness;
		screen.button_start = start;

		Host.RunFrame();
		// The controls change between frames, as a player's input would: brightness to 1.5 and the
		// text-output dropdown to its second entry.
		slider.value = 1.5f;
		textOutput.GetComponent<Dropdown>().value = 1;
		Host.RunFrame();
		Input.PressKey(KeyCode.Return);
		Host.RunFrame();
		// Read before start is clicked, so it holds the text as it stood after the Return-key
		// frame.
		string shown = scaleText.GetComponent<Text>().text;
		// Invoke runs the click listeners directly, without pointer input.
		start.GetComponent<Button>().onClick.Invoke();
		Host.RunFrame();

		Console.WriteLine("GlobalVars: main monitor " + GlobalVars.DISPLAY_MAINMONITOR + ", projector " + GlobalVars.DISPLAY_PROJECTOR
			+ ", text output " + GlobalVars.DISPLAY_TEXTOUTPUT + ", brightness " + GlobalVars.LIGHTS_BRIGHNESSMODIFIER);
		Console.WriteLine("text_scale: " + shown);
		Console.WriteLine("active scene: " + SceneManager.GetActiveScene().name);
	}
}
