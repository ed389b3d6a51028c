/*
 * Tests start-up and pause behaviour. The startup screen stores its display choices and brightness
 * slider in global values when Return is pressed, and its start button loads the splash scene.
 * HideInBuild deactivates an object only in its matching build. The pause tests share a menu built
 * by BuildPauseMenu, whose toggle calls the pause component's subtitle switch. They check escape
 * handling, a modal lock, saving the subtitle choice, scene exits and a pausable input field.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WelneNo;
using WelneNo.TestScripts;
using Xunit;

public class StartupTests : World
{
	[Fact]
	public void StartupScreenSetsGlobalVarsAndLoadsSplash()
	{
		// Three displays, so the projector dropdown can pick index 2.
		Display.displays = new[] { new Display(), new Display(), new Display() };
		StartupScene screen = Make<StartupScene>("StartupScene");
		screen.screenSelect_mainMonitor = Make<Dropdown>("main").gameObject;
		screen.screenSelect_projector = Make<Dropdown>("projector").gameObject;
		screen.screenSelect_textOutput = Make<Dropdown>("text").gameObject;
		Slider slider = Make<Slider>("brightness");
		slider.maxValue = 5f;
		screen.lights_brightnessModifier = slider.gameObject;
		Text scale = Make<Text>("text_scale");
		scale.transform.SetParent(slider.transform);
		Button start = Make<Button>("start");
		screen.button_start = start.gameObject;
		Frames(1);
		Assert.Equal(0, GlobalVars.DISPLAY_PROJECTOR);
		// The first frame already activates the third display, while the projector choice is still
		// 0.
		Assert.True(Display.displays[2].active);

		screen.screenSelect_projector.GetComponent<Dropdown>().value = 2;
		slider.value = 4f;
		// Return confirms the selections: the projector index is stored, a slider at 4 gives a
		// brightness modifier of 3, and the choice is logged.
		Input.PressKey(KeyCode.Return);
		Frames(1);
		Assert.Equal(2, GlobalVars.DISPLAY_PROJECTOR);
		Assert.Equal(3f, GlobalVars.LIGHTS_BRIGHNESSMODIFIER);
		Assert.Contains(logs, l => l.Contains("DISPLAY_PROJECTOR: 2"));
		slider.value = 1.5f;
		Frames(1);
		// The slider's child text shows its value with two decimals followed by " x".
		Assert.Equal((1.5f).ToString("0.00") + " x", scale.text);

		start.onClick.Invoke();
		Frames(1);
		Assert.Equal("splash", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void HideInBuildHidesOnlyInItsBuild()
	{
		GameState.buildConfig = GameState.eBuildConfig.NonSteam;
		GameObject hidden = new GameObject("hidden");
		// Added while inactive, so the check runs on activation, when the build is already set.
		hidden.SetActive(false);
		hidden.AddComponent<HideInBuild>().hideInBuild = GameState.eBuildConfig.NonSteam;
		GameObject shown = new GameObject("shown");
		shown.SetActive(false);
		shown.AddComponent<HideInBuild>().hideInBuild = GameState.eBuildConfig.RELEASE;
		hidden.SetActive(true);
		shown.SetActive(true);
		Assert.False(hidden.activeSelf);
		Assert.True(shown.activeSelf);
	}
}

public class PauseTests : World
{
	PauseTheGame pause;
	Toggle toggle;
	Text subtitles;

	void BuildPauseMenu()
	{
		pause = Make<PauseTheGame>("GameManager");
		pause.aPauseMenu = new GameObject("menu");
		pause.aPauseMenu.SetActive(false);
		toggle = Make<Toggle>("subtitles toggle");
		// Wires the toggle to the pause component the way a scene would.
		toggle.onValueChanged.AddListener(on => pause.toggleSubtitles());
		pause.subtitlesToggle = toggle.gameObject;
		subtitles = Make<Text>("subtitles");
		// A visible red, so the tests can tell a restored colour from a hidden one.
		subtitles.color = new Color(1f, 0f, 0f, 1f);
		pause.subtitlesGameObject = subtitles.gameObject;
		pause.MainMenuSceneName = "menu";
		Frames(1);
	}

	[Fact]
	public void EscapePausesAndResumesTheGame()
	{
		CurveReader pausable = Make<CurveReader>("curve");
		pausable.curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		BuildPauseMenu();
		PlayMakerGUI.HideCursor = true;

		Input.PressKey(KeyCode.Escape);
		Frames(1);
		Assert.Equal(GameState.eGameState.Paused, GameState.gameState);
		Assert.True(pause.aPauseMenu.activeSelf);
		Assert.False(PlayMakerGUI.HideCursor);
		pausable.evaluationPoint = 0.5f;
		Frames(2);
		// While paused, the new evaluation point is not applied.
		Assert.Equal(0f, pausable.value);

		Input.PressKey(KeyCode.Escape);
		Frames(1);
		Assert.Equal(GameState.eGameState.Playing, GameState.gameState);
		Assert.False(pause.aPauseMenu.activeSelf);
		Assert.True(PlayMakerGUI.HideCursor);
		Frames(1);
		// One frame after resuming, the curve reads 0.5.
		Assert.Equal(0.5f, pausable.value);
	}

	[Fact]
	public void ModalWindowLocksThePauseKey()
	{
		BuildPauseMenu();
		GenericModalWindow modal = Make<GenericModalWindow>("modal");
		modal.pauseMenuToInterrupt = pause;
		GameObject window = new GameObject("window");
		window.SetActive(false);

		modal.displayWindow(window);
		Assert.True(window.activeSelf);
		Input.PressKey(KeyCode.Escape);
		Frames(1);
		// While the window is shown, escape does not pause the game.
		Assert.Equal(GameState.eGameState.Playing, GameState.gameState);

		modal.closeWindow(window);
		Assert.False(window.activeSelf);
		Input.PressKey(KeyCode.Escape);
		Frames(1);
		Assert.Equal(GameState.eGameState.Paused, GameState.gameState);

		modal.closeWindow(null);
		// Closing a null window logs exactly one error.
		Assert.Single(errors);
	}

	[Fact]
	public void SubtitleChoiceIsKeptAndSavedOnDestroyInNonSteamBuild()
	{
		GameState.buildConfig = GameState.eBuildConfig.NonSteam;
		BuildPauseMenu();
		Assert.Equal(new Color(1f, 0f, 0f, 1f), subtitles.color);

		toggle.isOn = false;
		Assert.Equal(0f, subtitles.color.a);
		// Turning subtitles off hides the text by setting its alpha to 0 and updates the in-memory
		// saved data.
		Assert.False(GameState.getCurrentSavedData().getToggleSubtitles());

		// In the NonSteam build, destroying the pause component writes the choice to the save
		// file.
		Object.Destroy(pause.gameObject);
		Frames(1);
		Assert.False(Serialisation.LoadDataFromDisk(GameState.SaveGameFilePath).getToggleSubtitles());
		// The next scene starts with subtitles off; turning them on shows the text's own colour.
		BuildPauseMenu();
		toggle.isOn = true;
		Assert.Equal(new Color(1f, 0f, 0f, 1f), subtitles.color);
	}

	[Fact]
	public void ExitToMainMenuAnnouncesTheLoadAndQuitQuits()
	{
		BuildPauseMenu();
		bool announced = false;
		GameStateChangedEvent onLoad = () => announced = true;
		GameState.OnSceneLoadAsync += onLoad;
		pause.ExitToMainMenu();
		// The handler is removed before any frame runs, so announced being true means the event
		// fired during the call.
		GameState.OnSceneLoadAsync -= onLoad;
		Frames(1);
		Assert.True(announced);
		Assert.Equal("menu", SceneManager.GetActiveScene().name);
		// The scene change destroys the pause component, which Unity reports as equal to null.
		Assert.True(pause == null);

		BuildPauseMenu();
		pause.QuitGame();
		// QuitGame destroys the component without a further frame.
		Assert.True(pause == null);
	}

	[Fact]
	public void InputFieldStopsItsCaretWhilePaused()
	{
		InputField field = Make<InputField>("field");
		field.caretBlinkRate = 0.85f;
		field.gameObject.AddComponent<PausableInputField>();
		BuildPauseMenu();
		Assert.Equal(0.85f, field.caretBlinkRate);
		// Changed after start, to show that the rate in force when pausing is the one that comes
		// back.
		field.caretBlinkRate = 2f;
		GameState.PauseGame();
		Assert.True(field.readOnly);
		// Pausing makes the field read-only and stops the caret blinking.
		Assert.Equal(0f, field.caretBlinkRate);
		GameState.ResumeGame();
		Assert.False(field.readOnly);
		Assert.Equal(2f, field.caretBlinkRate);
	}
}
