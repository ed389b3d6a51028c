/*
 * Runs single game components in the frame loop and checks what they leave behind: scene loading
 * after a fade, copying of the start position, following and stored poses, and animation offsets.
 * It also covers renderer toggling, UI edge measurement, the scene assistant's stored values,
 * pause behaviour and cursor-driven camera look. Tests use World's frame runner, its Make helper
 * and its errors list, and the loading test steps Host directly with an explicit 0.25 step. The
 * legacy pause test undoes the static events and flag it changes in a finally block.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WelneNo;
using WelneNo.SceneAssistant;
using Xunit;
using LegacyPause = WelneNo.Legacy.Pause;

public class ComponentTests : World
{
	/// <summary>
	/// The x part of the local forward vector: for a level view this is the sine of the turn about
	/// y, positive when turned toward +x (right) and negative toward −x.
	/// </summary>
	static float Yaw(Transform t)
	{
		return (t.localRotation * Vector3.forward).x;
	}

	[Fact]
	public void LoadingSceneLoadsTheLevelNamedBySceneInfoAfterTheFade()
	{
		// SceneInfo is internal to the game's assembly; a scene names it, so it is added by type.
		Type infoType = typeof(SceneLoader).Assembly.GetType("SceneInfo");
		Component info = new GameObject("SceneInfo").AddComponent(infoType);
		// levelToLoad is also set by reflection, as the type isn't visible to the test.
		infoType.GetField("levelToLoad").SetValue(info, "level1");
		Frames(1);
		SceneManager.LoadScene("loading");
		Frames(1);
		Assert.Equal("loading", SceneManager.GetActiveScene().name);
		// SceneInfo is expected to outlive the load of the loading scene. == null is used rather
		// than Assert.Null, so UnityEngine.Object's equality decides, and under it a destroyed
		// component counts as null.
		Assert.True(info != null);

		SceneLoader loader = Make<SceneLoader>("SceneLoader");
		loader.ProgressBar = Make<Image>("bar").gameObject;
		Image fade = Make<Image>("fade");
		fade.color = new Color(0f, 0f, 0f, 0f);
		loader.fadeoutScreen = fade.gameObject;
		// After two 0.25 steps the loader has used up SceneInfo, the bar is hidden, and its x
		// scale is 0.3 / 0.9 ≈ 0.333.
		Host.RunFrame(0.25f);
		Host.RunFrame(0.25f);
		Assert.True(info == null);
		Assert.False(loader.ProgressBar.activeSelf);
		Assert.Equal(0.3f / 0.9f, loader.ProgressBar.transform.localScale.x, 4);
		// Steps until the fade's alpha reaches 1, for at most 200 frames; the bar is then expected
		// to be shown at full scale.
		for (int i = 0; i < 200 && fade.color.a < 1f; i++)
		{
			Host.RunFrame(0.25f);
		}
		Assert.True(fade.color.a >= 1f);
		Assert.True(loader.ProgressBar.activeSelf);
		Assert.Equal(1f, loader.ProgressBar.transform.localScale.x);
		// Three more frames keep the loading scene; the fourth switches to level1 and destroys the
		// loader.
		for (int i = 0; i < 3; i++)
		{
			Host.RunFrame(0.25f);
		}
		Assert.Equal("loading", SceneManager.GetActiveScene().name);
		Host.RunFrame(0.25f);
		Assert.Equal("level1", SceneManager.GetActiveScene().name);
		Assert.True(loader == null);

		// With no SceneInfo the loader reloads the active scene.
		loader = Make<SceneLoader>("SceneLoader");
		Frames(5);
		// The logged error names [SceneInfo]. After five frames the active scene is still level1
		// and the loader is gone.
		Assert.Contains(errors, e => e.Contains("[SceneInfo]"));
		Assert.Equal("level1", SceneManager.GetActiveScene().name);
		Assert.True(loader == null);
	}

	[Fact]
	public void SceneStartCopiesTheGlobalStartPositionOnce()
	{
		// E3_startPos holds 3. On its first frame the component copies it into the manager's local
		// StartScene and sets the global back to 0.
		FsmInt global = new FsmInt("E3_startPos") { Value = 3 };
		PlayMakerGlobals.Instance.Variables.IntVariables = new[] { global };
		PlayMakerFSM manager = Make<PlayMakerFSM>("GameManager");
		FsmInt startScene = new FsmInt("StartScene") { Value = 1 };
		manager.Fsm.Variables.IntVariables = new[] { startScene };
		Make<SceneStartCommands>("commands").gameManager = manager;
		Frames(1);
		Assert.Equal(3, startScene.Value);
		Assert.Equal(0, global.Value);

		// With the global now 0, a second component leaves StartScene at 2 and logs no error.
		startScene.Value = 2;
		Make<SceneStartCommands>("commands").gameManager = manager;
		Frames(1);
		Assert.Equal(2, startScene.Value);
		Assert.Empty(errors);

		// A global name that doesn't exist and a manager without a StartScene local each log an
		// error; both messages are expected as exact entries in errors.
		SceneStartCommands noGlobal = Make<SceneStartCommands>("commands");
		noGlobal.globalName = "missing";
		noGlobal.gameManager = manager;
		Make<SceneStartCommands>("commands").gameManager = Make<PlayMakerFSM>("other");
		Frames(1);
		Assert.Contains("can't find global", errors);
		Assert.Contains("can't find local", errors);
	}

	[Fact]
	public void FollowObjectCopiesTheTargetsWorldPosition()
	{
		GameObject parent = new GameObject("parent");
		parent.transform.position = new Vector3(10f, 0f, 0f);
		GameObject target = new GameObject("target");
		target.transform.SetParent(parent.transform);
		target.transform.localPosition = new Vector3(1f, 2f, 3f);
		J_FollowObject follower = Make<J_FollowObject>("follower");
		// The parent sits at (10, 0, 0) with no turn or scale, so the target's world position is
		// (11, 2, 3). The follower, turned 90° about y, is expected to take that position and
		// still face Vector3.right, so its rotation is left alone.
		follower.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
		follower.targetGO = target;
		Frames(1);
		Assert.True(follower.transform.position == new Vector3(11f, 2f, 3f));
		Assert.True(follower.transform.forward == Vector3.right);
	}

	[Fact]
	public void RandomAnimationOffsetPlaysTheStartState()
	{
		Animator plain = Make<Animator>("plain");
		plain.gameObject.AddComponent<J_RandomAnimationOffset>().animatorStartName = "Idle";
		Animator[] random = { Make<Animator>("a"), Make<Animator>("b") };
		foreach (Animator a in random)
		{
			J_RandomAnimationOffset offset = a.gameObject.AddComponent<J_RandomAnimationOffset>();
			offset.animatorStartName = "Idle";
			offset.randomizeStartFrame = true;
		}
		// plain is expected to start Idle at time 0. The two randomized animators start at times
		// in (0, 1], with 0 ruled out by the 1e-9 lower bound, and not at the same time.
		Frames(1);
		Assert.True(plain.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
		Assert.Equal(0f, plain.GetCurrentAnimatorStateInfo(0).normalizedTime);
		foreach (Animator a in random)
		{
			Assert.True(a.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
			Assert.InRange(a.GetCurrentAnimatorStateInfo(0).normalizedTime, 1e-9f, 1f);
		}
		Assert.NotEqual(random[0].GetCurrentAnimatorStateInfo(0).normalizedTime, random[1].GetCurrentAnimatorStateInfo(0).normalizedTime);
	}

	[Fact]
	public void ToggleMeshRenderersHidesAndShowsActiveChildren()
	{
		J_ToggleMeshRenderers toggle = Make<J_ToggleMeshRenderers>("model");
		MeshRenderer own = toggle.gameObject.AddComponent<MeshRenderer>();
		MeshRenderer child = Make<MeshRenderer>("child");
		child.transform.SetParent(toggle.transform);
		MeshRenderer inactive = Make<MeshRenderer>("inactive");
		inactive.transform.SetParent(toggle.transform);
		inactive.gameObject.SetActive(false);
		// On its first frame the toggle disables its own renderer and the active child's renderer,
		// and leaves the inactive child's renderer enabled.
		Frames(1);
		Assert.False(own.enabled);
		Assert.False(child.enabled);
		Assert.True(inactive.enabled);

		toggle.ShowAllRenderers();
		Assert.True(own.enabled && child.enabled);
		// Hide and show both skip the inactive child: once turned off by hand, its renderer stays
		// off after ShowAllRenderers.
		inactive.enabled = false;
		toggle.HideAllRenderers();
		toggle.ShowAllRenderers();
		Assert.False(inactive.enabled);
	}

	[Fact]
	public void PositionStorerPutsAStoredPoseBack()
	{
		PositionStorer storer = Make<PositionStorer>("storer");
		storer.positions = new List<PositionStorer.PositionAndRotation>
		{
			new PositionStorer.PositionAndRotation(Vector3.zero, Vector3.zero),
			new PositionStorer.PositionAndRotation(Vector3.zero, Vector3.zero),
		};
		storer.go = new GameObject("prop");
		storer.go.transform.SetParent(new GameObject("parent").transform);
		// The parent is moved to (5, 5, 5) so the prop's world and local positions differ; the
		// checks below are made on localPosition.
		storer.go.transform.parent.position = new Vector3(5f, 5f, 5f);
		storer.go.transform.localPosition = new Vector3(1f, 2f, 3f);
		storer.go.transform.localRotation = Quaternion.Euler(10f, 90f, 0f);
		Vector3 forward = storer.go.transform.forward;
		// Slot 0 holds a zero pose. getTransformFromScene(1) records the prop's current pose into
		// slot 1, and setTransformToScene puts either one back.
		storer.getTransformFromScene(1);

		storer.setTransformToScene(0);
		Assert.True(storer.go.transform.localPosition == Vector3.zero);
		storer.setTransformToScene(1);
		Assert.True(storer.go.transform.localPosition == new Vector3(1f, 2f, 3f));
		Assert.True(storer.go.transform.forward == forward);
	}

	[Fact]
	public void CurveReaderEvaluatesItsCurveInTheGameLoop()
	{
		CurveReader reader = Make<CurveReader>("curve");
		reader.curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 4f), new Keyframe(1f, 0f));
		reader.evaluationPoint = 0.5f;
		// The curve is read in the game loop, not when evaluationPoint is set: 0 before any frame,
		// and the peak of 4 at t = 0.5 after one.
		Assert.Equal(0f, reader.value);
		Frames(1);
		Assert.Equal(4f, reader.value);
	}

	[Fact]
	public void MicroFichePageMeasuresItsEdges()
	{
		MicroFichePage page = new GameObject("page", typeof(RectTransform)).AddComponent<MicroFichePage>();
		RectTransform rt = (RectTransform)page.transform;
		rt.pivot = new Vector2(0f, 1f);
		rt.sizeDelta = new Vector2(200f, 100f);
		rt.localPosition = new Vector3(10f, 20f, 0f);
		Frames(1);
		// With pivot (0, 1) and size 200 × 100, rect spans x 0..200 and y −100..0. Shifted by the
		// local position (10, 20), that gives xMin 10, xMax 210, yMin −80 and yMax 20.
		Assert.Equal(new[] { 10f, 210f, -80f, 20f }, new[] { page.dimensions.xMin, page.dimensions.xMax, page.dimensions.yMin, page.dimensions.yMax });
	}

	[Fact]
	public void SceneAssistantStoresAndReturnsEachType()
	{
		SceneAssistantComponent assistant = Make<SceneAssistantComponent>("SceneAssistant");
		GameObject target = new GameObject("target");
		assistant.controlledObjects.Add(new ControlledObject(target, "position", new ControlledParameterValue()));
		ControlledObject controlled = assistant.controlledObjects[0];
		object[] values = { 3, 1.5f, true, "text", new Vector2(1f, 2f), new Vector3(1f, 2f, 3f), new Vector4(1f, 2f, 3f, 4f),
			Quaternion.Euler(0f, 90f, 0f), new Color(0.1f, 0.2f, 0.3f, 0.4f), target, new UnityEngine.Object() };
		foreach (object value in values)
		{
			// Each value stored through the _Dev member is expected back from the _Build one:
			// numbers, a bool, a string, vectors, a quaternion, a colour and Unity objects.
			controlled.controlledParameterValue_Dev.store(value);
			Assert.Equal(value, controlled.controlledParameterValue_Build.get());
		}

		// null and types not matched exactly (a Transform) leave the stored value as it was.
		controlled.controlledParameterValue_Dev.store(target);
		controlled.controlledParameterValue_Dev.store(null);
		controlled.controlledParameterValue_Dev.store(target.transform);
		Assert.Same(target, controlled.controlledParameterValue_Dev.get());
	}

	[Fact]
	public void PauseMenuCyclesTheBlueChannelWhilePaused()
	{
		PauseMenu menu = Make<PauseMenu>("PauseMenu");
		Image background = Make<Image>("background");
		background.color = new Color(0.2f, 0.3f, 0.9f, 1f);
		menu.background = background.gameObject;
		// A second menu with no background is expected to run without logging an error.
		Make<PauseMenu>("PauseMenu without a background");
		Frames(1);

		GameState.PauseGame();
		// Pausing sets blue to sin 0.1 at once, and two frames take it to sin 0.2; red, green and
		// alpha keep their values.
		Assert.Equal(Mathf.Sin(0.1f), background.color.b, 4);
		Frames(2);
		Assert.Equal(Mathf.Sin(0.2f), background.color.b, 4);
		Assert.Equal(0.2f, background.color.r);
		Assert.Equal(0.3f, background.color.g);
		Assert.Equal(1f, background.color.a);

		GameState.ResumeGame();
		// After resuming, blue is expected to stay where it stopped.
		float stopped = background.color.b;
		Frames(2);
		Assert.Equal(stopped, background.color.b);

		GameState.PauseGame();
		// A new pause starts the cycle again from sin 0.1.
		Assert.Equal(Mathf.Sin(0.1f), background.color.b, 4);
		GameState.ResumeGame();
		Assert.Empty(errors);
	}

	[Fact]
	public void LegacyPauseTogglesOnP()
	{
		int paused = 0, unpaused = 0;
		PauseEvent onPaused = () => paused++, onUnpaused = () => unpaused++;
		// LegacyPause's events and its paused flag are static, so the handlers and the flag are
		// undone in finally, leaving other tests unaffected.
		LegacyPause.OnPaused += onPaused;
		LegacyPause.OnUnpaused += onUnpaused;
		try
		{
			LegacyPause pause = Make<LegacyPause>("pause");
			pause.pauseMenu = new GameObject("menu");
			pause.pauseMenu.SetActive(false);
			Frames(2);
			// frame is expected at 2 after two frames, to stay at 2 through the three frames after
			// P pauses, and to reach 3 on the frame P unpauses.
			Assert.Equal(2, pause.frame);

			Input.PressKey(KeyCode.P);
			Frames(3);
			Assert.True(LegacyPause.paused);
			Assert.True(pause.pauseMenu.activeSelf);
			Assert.Equal(1, paused);
			Assert.Equal(2, pause.frame);

			Input.PressKey(KeyCode.P);
			Frames(1);
			Assert.False(LegacyPause.paused);
			Assert.False(pause.pauseMenu.activeSelf);
			Assert.Equal(1, unpaused);
			Assert.Equal(3, pause.frame);
		}
		finally
		{
			LegacyPause.OnPaused -= onPaused;
			LegacyPause.OnUnpaused -= onUnpaused;
			LegacyPause.paused = false;
		}
	}

	[Fact]
	public void CursorTrackerLooksTowardTheCursorAndZooms()
	{
		GameObject cameraObject = new GameObject("camera");
		Camera camera = cameraObject.AddComponent<Camera>();
		CursorTracker tracker = cameraObject.AddComponent<CursorTracker>();
		// With the mouse at the right edge, mid-height, the view is expected to turn past a Yaw of
		// 0.03 within 120 frames; at the left edge it should turn past −0.03.
		Input.mousePosition = new Vector3(Screen.width, Screen.height / 2f, 0f);
		Frames(120);
		float right = Yaw(tracker.transform);
		Assert.True(right > 0.03f, "turned right: " + right);

		Input.mousePosition = new Vector3(0f, Screen.height / 2f, 0f);
		Frames(120);
		float left = Yaw(tracker.transform);
		Assert.True(left < -0.03f, "turned left: " + left);

		// Holding mouse button 1 is expected to narrow the field of view to 45 and to carry the
		// look past five times the earlier left Yaw (for example below −0.25 if left was −0.05).
		// Releasing it returns the field of view to 60.
		Input.PressMouse(1);
		Frames(120);
		Assert.InRange(camera.fieldOfView, 45f, 45.1f);
		Assert.True(Yaw(tracker.transform) < 5f * left, "zooming widens the look range");

		Input.ReleaseMouse(1);
		Frames(120);
		Assert.InRange(camera.fieldOfView, 59.9f, 60f);
	}
}
