/*
 * Builds a microfiche reader out of plain objects and drives its controls with a simulated mouse.
 * The checks cover what each control does to the reading camera, its mount, the blur effect, the
 * FMOD sound parameters and a PlayMaker machine. Controls stand at z = 10 in front of the main
 * camera, and ScreenPoint projects their world positions to pixels so Press can place the pointer
 * over them. Move and Release then drag and let go, each advancing frames. BuildMachine must run
 * before any control is used, and the last two tests build a separate three-point selector
 * instead.
 */
using System;
using System.Linq;
using FMODUnity;
using HutongGames.PlayMaker;
using RallalioTools;
using UnityEngine;
using WelneNo;
using WelneNo.Legacy;
using WelneNo.TestScripts;
using Xunit;

public class MicroficheTests : World
{
	Microfiche mf;
	Transform cam;
	MFZoom zoom;
	MFFocus focus;
	GameObject fwd, back, dial, legacyDial, trackpad, print, zoom2;
	PlayMakerFSM fsm;

	// The main camera sits at the origin looking along z; the controls stand at z = 10, one unit wide.
	static Vector3 ScreenPoint(Vector3 p)
	{
		// Assumes a 60° vertical field of view: at z = 10 the half height h is tan 30° × 10 ≈ 5.77
		// units, and w scales it by the aspect ratio. So x = 0, y = 0 maps to the screen centre
		// and x = w maps to the right edge.
		float h = (float)Math.Tan(Math.PI / 6) * p.z, w = h * Screen.width / Screen.height;
		return new Vector3(Mathf.Round((p.x / w + 1f) * Screen.width / 2f), Mathf.Round((p.y / h + 1f) * Screen.height / 2f), 0f);
	}

	static void Press(GameObject control) => Press(control.transform.position);

	static void Press(Vector3 at)
	{
		// The pointer moves one frame before the button goes down, so the press happens with the
		// pointer already over the control.
		Input.mousePosition = ScreenPoint(at);
		Frames(1);
		Input.PressMouse(0);
		Frames(1);
	}

	static void Move(float dx, float dy, int frames = 1)
	{
		// Deltas are in pixels and are added to wherever the last Press or Move left the pointer.
		Input.mousePosition += new Vector3(dx, dy, 0f);
		Frames(frames);
	}

	static void Release()
	{
		Input.ReleaseMouse(0);
		Frames(1);
	}

	static GameObject At(string name, float x, float y, int layer = 0)
	{
		GameObject go = new GameObject(name) { layer = layer };
		go.transform.position = new Vector3(x, y, 10f);
		return go;
	}

	static T Control<T>(string name, float x, float y) where T : Component
	{
		GameObject go = At(name, x, y);
		go.AddComponent<BoxCollider>();
		return go.AddComponent<T>();
	}

	static StudioEventEmitter Sound(string name)
	{
		StudioEventEmitter e = Make<StudioEventEmitter>(name);
		e.Event = "event:/" + name;
		// Started here so that Param has a live instance to read.
		e.Play();
		return e;
	}

	static float Param(StudioEventEmitter e, string name)
	{
		// Returns NaN on any FMOD failure, so an assertion on a missing parameter fails instead of
		// matching 0.
		return e.instance.getParameterValue(name, out float v) == FMOD.RESULT.OK ? v : float.NaN;
	}

	/// <summary>A state per event, each reachable from every state, so ActiveStateName is the last event.</summary>
	static PlayMakerFSM Fsm(params string[] events)
	{
		PlayMakerFSM f = Make<PlayMakerFSM>("fsm");
		// One transition array is shared by every state, the "start" state included.
		FsmTransition[] t = events.Select(e => new FsmTransition { EventName = e, ToState = e }).ToArray();
		f.Fsm.States = new[] { "start" }.Concat(events).Select(n => new FsmState { Name = n, Transitions = t }).ToArray();
		return f;
	}

	void BuildMachine()
	{
		Make<Camera>("Main Camera").gameObject.tag = "MainCamera";
		mf = Make<Microfiche>("Microfiche_content");
		// A flat curve at 1 keeps the jog speed constant, so mount positions can be checked at
		// exact frame counts.
		mf.jog_AccelCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
		mf.Microfilm_reel = new GameObject("reel", typeof(RectTransform));
		mf.Microfilm_reel.GetComponent<RectTransform>().sizeDelta = new Vector2(1000f, 100f);
		// Reel and mount share x = 1000, so jogging is measured from the reel's centre.
		mf.Microfilm_reel.transform.position = new Vector3(1000f, 0f, 0f);
		mf.Microfiche_Camera_Mount = new GameObject("mount");
		mf.Microfiche_Camera_Mount.transform.position = new Vector3(1000f, 0f, 0f);
		mf.Microfiche_Camera = Make<Camera>("microfiche camera");
		cam = mf.Microfiche_Camera.transform;
		// The camera keeps a zero local position under the mount, so it follows the mount and the
		// trackpad test can read its local offset.
		cam.SetParent(mf.Microfiche_Camera_Mount.transform, false);
		cam.gameObject.AddComponent<MicroficheBlur>().blurShader = new Shader();
		GameObject article = new GameObject("Article_42");
		article.AddComponent<BoxCollider>();
		// Sits at the mount's x and y with a collider; its name is what the print test expects the
		// printer to report.
		article.transform.position = new Vector3(1000f, 0f, 5f);
		mf.sfx_transport = Sound("transport");
		mf.sfx_rotation = Sound("rotation");
		mf.sfx_slider = Sound("slider");
		fwd = Control<MFButtonFwd>("fwd", -8f, 3f).gameObject;
		back = Control<MFButtonBack>("back", -6f, 3f).gameObject;
		dial = Control<WelneNo.MFDialRotate>("dial", -4f, 3f).gameObject;
		legacyDial = Control<WelneNo.Legacy.MFDialRotate>("legacy dial", -2f, 3f).gameObject;
		zoom = Control<MFZoom>("zoom", 0f, -3f);
		// Each slider runs between a minimum and a maximum marker two units apart in y; at full
		// travel the handle sits at the maximum marker's -1.
		zoom.minPos = At("zoom min", 0f, -3f);
		zoom.maxPos = At("zoom max", 0f, -1f);
		mf.slider_zoom = zoom.gameObject;
		focus = Control<MFFocus>("focus", 2f, -3f);
		focus.minPos = At("focus min", 2f, -3f);
		focus.maxPos = At("focus max", 2f, -1f);
		mf.slider_focus = focus.gameObject;
		MFTrackpad pad = Control<MFTrackpad>("trackpad", 4f, -2f);
		pad.trace_cube = new GameObject("trace");
		pad.trace_cube.transform.SetParent(pad.transform, false);
		trackpad = pad.gameObject;
		MFZoom2 fader = Control<MFZoom2>("zoom2", 6f, -3f);
		fader.minPos = At("zoom2 min", 6f, -3f);
		fader.maxPos = At("zoom2 max", 6f, -1f);
		zoom2 = fader.gameObject;
		Make<listenerExample>("listener").fader = zoom2;
		MFPrint printer = Control<MFPrint>("print", 8f, 3f);
		fsm = printer.fsm = Fsm("PRINT");
		fsm.Fsm.Variables = new FsmVariables { StringVariables = new[] { new FsmString("article") }, BoolVariables = new[] { new FsmBool("inFocus") } };
		printer.FSMEventName = "PRINT";
		printer.FSMNameVariable = "article";
		printer.FSMInFocusVariable = "inFocus";
		print = printer.gameObject;
		// One frame lets the components start before any input arrives.
		Frames(1);
	}

	[Fact]
	public void JogButtonsMoveTheMountToTheReelEndsWithTheTransportSound()
	{
		BuildMachine();
		Transform mount = mf.Microfiche_Camera_Mount.transform;
		Press(fwd);
		// After the press and two more frames, the mount is 200 past the reel centre, with the
		// transport sound on at full speed.
		Frames(2);
		Assert.Equal(1200f, mount.position.x);
		Assert.Equal(1f, Param(mf.sfx_transport, "TransportOn"));
		Assert.Equal(1f, Param(mf.sfx_transport, "Speed"));
		Frames(5);
		// 1400 is the forward end: the mount stops there and the transport turns off while the
		// button is still held.
		Assert.Equal(1400f, mount.position.x);
		Assert.Equal(0f, Param(mf.sfx_transport, "TransportOn"));
		Release();

		Press(back);
		Frames(12);
		// 600 mirrors 1400 about the reel centre of 1000, so it is the backward end.
		Assert.Equal(600f, mount.position.x);
	}

	[Fact]
	public void DialsTurnThemselvesAndTheCamera()
	{
		BuildMachine();
		Press(legacyDial);
		Move(0f, 108f);
		Assert.Equal(1f, Param(mf.sfx_rotation, "Speed"));
		Release();
		// The expected legacy turn is given in radians and converted to degrees; the camera's roll
		// follows the same angle.
		float legacyTurn = 20f * 0.1f * Mathf.Rad2Deg;
		Assert.Equal(legacyTurn, legacyDial.transform.localRotation.eulerAngles.y, 1);
		Assert.Equal(legacyTurn, cam.localRotation.eulerAngles.z, 1);
		Assert.Equal(0f, Param(mf.sfx_rotation, "Speed"));

		dial.GetComponent<WelneNo.MFDialRotate>().sensitivity = 1f;
		Press(dial);
		Move(0f, 108f);
		float first = dial.transform.localRotation.eulerAngles.y;
		// With sensitivity 1, the first dragged frame turns the dial by 0.1 / 6 radians.
		Assert.Equal(0.1f / 6f * Mathf.Rad2Deg, first, 2);
		Frames(3);
		float held = dial.transform.localRotation.eulerAngles.y;
		// With no further movement the dial keeps turning while held: after three more frames it
		// is past four times the first step.
		Assert.True(held > 4f * first);
		Release();
		Frames(2);
		// After release the dial keeps its angle, and the camera roll is the sum of both dials'
		// turns.
		Assert.Equal(held, dial.transform.localRotation.eulerAngles.y, 3);
		Assert.Equal(legacyTurn + held, cam.localRotation.eulerAngles.z, 1);
		Assert.Equal(0f, Param(mf.sfx_rotation, "Speed"));
	}

	[Fact]
	public void SlidersStopAtTheirEndsSetTheFieldOfViewAndBlurWhenApart()
	{
		BuildMachine();
		MicroficheBlur blur = cam.GetComponent<MicroficheBlur>();
		Assert.False(blur.enabled);
		Press(zoom.gameObject);
		Move(108f, 0f);
		// 108 pixels take the zoom halfway, which gives a field of view of 45.5.
		Assert.Equal(0.5f, zoom.value);
		Assert.Equal(45.5f, mf.Microfiche_Camera.fieldOfView);
		Assert.Equal(1f, Param(mf.sfx_slider, "Speed"));
		Release();
		Assert.Equal(0f, Param(mf.sfx_slider, "Speed"));
		// Zoom at 0.5 and focus at 0 are apart, so the blur turns on, and each frame adds two
		// passes plus one per iteration.
		Assert.True(blur.enabled);
		Assert.Equal(0.4f, blur.blurSpread, 5);
		int passes = Graphics.passes;
		Frames(1);
		Assert.Equal(passes + 2 + blur.iterations, Graphics.passes);

		Press(focus.gameObject);
		Move(108f, 0f);
		Release();
		Assert.Equal(0.5f, focus.value);
		// Focus now equals zoom, so the blur is off and a frame adds no passes.
		Assert.False(blur.enabled);
		passes = Graphics.passes;
		Frames(1);
		Assert.Equal(passes, Graphics.passes);

		Press(zoom.gameObject);
		// Dragged far past the end: the value stops at 1, the handle stops at the maximum marker's
		// y, and the end-stop parameter is raised.
		Move(1000f, 0f);
		Assert.Equal(1f, zoom.value);
		Assert.Equal(-1f, zoom.transform.position.y);
		Assert.Equal(1f, mf.Microfiche_Camera.fieldOfView);
		Assert.Equal(1f, Param(mf.sfx_slider, "EndStop"));
	}

	[Fact]
	public void TrackpadPansTheCameraAndReturnsIt()
	{
		BuildMachine();
		Transform trace = trackpad.GetComponent<MFTrackpad>().trace_cube.transform;
		// 0.2 units right of the pad's centre; sixty frames let the trace settle there, and the
		// camera moves 100 times as far.
		Press(new Vector3(4.2f, -2f, 10f));
		Frames(60);
		Assert.InRange(trace.localPosition.x, 0.19f, 0.21f);
		Assert.Equal(trace.localPosition.x * 100f, cam.localPosition.x, 1);
		// Dragged aslant past the usable radius, the point stays on its edge.
		Input.mousePosition = ScreenPoint(new Vector3(4.8f, -1.2f, 10f));
		Frames(1);
		Assert.Equal(0.4f, ((Vector2)trace.localPosition).magnitude, 3);
		Assert.Equal(trace.localPosition.x, trace.localPosition.y, 2);
		Release();
		// After release, the trace and the camera drift back to the centre.
		Frames(60);
		Assert.Equal(0f, cam.localPosition.x, 1);
		Assert.Equal(0f, trace.localPosition.x, 2);
	}

	[Fact]
	public void PrintHandsTheArticleUnderTheCrosshairAndTheFocusToTheFsm()
	{
		BuildMachine();
		// Both sliders are still at 0, so the first print reports the article as in focus.
		Press(print);
		Release();
		Assert.Equal("PRINT", fsm.Fsm.ActiveStateName);
		Assert.Equal("Article_42", fsm.FsmVariables.FindFsmString("article").Value);
		Assert.True(fsm.FsmVariables.FindFsmBool("inFocus").Value);

		Press(zoom.gameObject);
		Move(108f, 0f);
		Release();
		Press(print);
		Release();
		// With the zoom moved away from the focus, the same print reports the article as not in
		// focus.
		Assert.False(fsm.FsmVariables.FindFsmBool("inFocus").Value);
	}

	[Fact]
	public void Zoom2ReportsItsValueToTheListener()
	{
		BuildMachine();
		Press(zoom2);
		Move(0f, 108f);
		Frames(2);
		Move(0f, 1000f);
		Release();
		Assert.Equal(1f, zoom2.GetComponent<MFZoom2>().value);
		// Only two lines appear: the frames that hold 0.5 add none, so the listener hears the
		// fader only when its value changes.
		Assert.Equal(new[] { "fader value is 0.5.", "fader value is 1." }, logs.Where(l => l.StartsWith("fader")));
	}

	GameObject handle;

	GameObjAndFsmEvent[] BuildSelector()
	{
		Make<Camera>("Main Camera").gameObject.tag = "MainCamera";
		fsm = Fsm("AT0", "AT1", "AT2", "UP");
		// Handle and points share layer 8; the points stand at x = -2, 0 and 2, and the handle
		// starts on point 0.
		handle = At("handle", -2f, 1f, 8);
		handle.AddComponent<BoxCollider>();
		return Enumerable.Range(0, 3).Select(i =>
		{
			GameObject point = At("point " + i, 2f * i - 2f, 0f, 8);
			point.AddComponent<BoxCollider>();
			return new GameObjAndFsmEvent { gameObject = point, eventName = "AT" + i };
		}).ToArray();
	}

	[Fact]
	public void SlidingSelectorStepsToAClickedPointAndFollowsADrag()
	{
		GameObjAndFsmEvent[] points = BuildSelector();
		SlidingSelector selector = Make<SlidingSelector>("selector");
		selector.ColliderTag = "selector point";
		selector.SelectorHandle = handle;
		selector.CollisionPoints = points;
		selector.MouseUpEvent = "UP";
		selector.fsm = fsm;
		Frames(1);

		Press(points[2].gameObject);
		// Clicking point 2 moves the handle through point 1, which sends AT1 on the way; 30 more
		// frames bring it to point 2.
		Frames(9);
		Assert.Equal(0f, handle.transform.position.x);
		Assert.Equal("AT1", fsm.Fsm.ActiveStateName);
		Frames(30);
		Assert.Equal(2f, handle.transform.position.x);
		Assert.Equal("AT2", fsm.Fsm.ActiveStateName);
		Release();
		// Letting go sends the mouse-up event whichever point the handle is on.
		Assert.Equal("UP", fsm.Fsm.ActiveStateName);

		Press(handle);
		Input.mousePosition = ScreenPoint(points[0].gameObject.transform.position);
		// Dragging the handle onto point 0 carries it there and sends AT0.
		Frames(10);
		Assert.Equal(-2f, handle.transform.position.x);
		Assert.Equal("AT0", fsm.Fsm.ActiveStateName);
	}

	[Fact]
	public void LegacySelectorStepsOncePerStickinessDrag()
	{
		GameObjAndFsmEvent[] points = BuildSelector();
		SlidingSelectorLegacy selector = Make<SlidingSelectorLegacy>("selector");
		selector.ColliderTag = "selector point";
		selector.SelectorHandle = handle;
		selector.CollisionPoints = points;
		selector.MouseUpEvent = "UP";
		selector.fsm = fsm;
		Frames(1);

		Press(handle);
		// 200 pixels over five frames step the handle one point, to x = 0; another 100 pixels
		// leave it there.
		Move(200f, 0f, 5);
		Assert.Equal(0f, handle.transform.position.x);
		Assert.Equal("AT1", fsm.Fsm.ActiveStateName);
		Move(100f, 0f, 5);
		Assert.Equal(0f, handle.transform.position.x);
		Release();
		Assert.Equal("UP", fsm.Fsm.ActiveStateName);
	}
}
