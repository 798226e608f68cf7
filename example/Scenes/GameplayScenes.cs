/*
 * Registers the gameplay prefabs and scenes with EngineLoop and builds each of them in code. The
 * platform and item prefabs are registered first, and buildGameplay later loads them with
 * Resources.Load under the same names for GameManager and ItemManager. buildGameplay assembles one
 * rig, start block, completion point, HUD, input and GameManager, and wires their
 * cross-references. It then adds the visuals of theme 1 or theme 2. Both theme directors get the
 * same sky and colour lists, so the two themes share one palette.
 */
using System.Collections.Generic;
using MusicTwist;
using MusicTwist.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The gameplay scenes TwistTheme1 and TwistTheme2 (the track, the ball on its rig, the HUD, the
/// theme's visuals) and the prefabs GameManager uses: platforms, items, "ComboHolder 2", "Tutorial".
/// </summary>
public static class GameplayScenes
{
	/// <summary>
	/// Prefix joined to each scene name, the same path form as AfterRoundScenes.CHALLENGE_SCENE.
	/// </summary>
	const string SCENES = "TwistTheBall-PlatformJumper/Scene/";

	public static void register()
	{
		// Platform is 4 long and has a hidden continue head; RapidPlatform is 2 long and has none.
		EngineLoop.registerPrefab("Gameplay/Platform", () => platform("Platform", 4, true));
		EngineLoop.registerPrefab("Gameplay/RapidPlatform", () => platform("RapidPlatform", 2, false));
		EngineLoop.registerPrefab("Gameplay/Diamond", () => item<DiamondItem>("Diamond"));
		EngineLoop.registerPrefab("Gameplay/CheckPoint", () => item<CheckPointItem>("CheckPointStar"));
		EngineLoop.registerPrefab("ComboHolder 2", buildComboHolder);
		EngineLoop.registerPrefab("Tutorial", buildTutorial);
		EngineLoop.registerScene(SCENES + "TwistTheme1", () => buildGameplay(true));
		EngineLoop.registerScene(SCENES + "TwistTheme2", () => buildGameplay(false));
		EngineLoop.registerScene(SCENES + "TestScene", buildTestScene);
	}

	/// <summary>The developers' platform test scene: testScene with a platform, a completion point and its test buttons.</summary>
	static void buildTestScene()
	{
		testScene test = Build.go("TestScene").AddComponent<testScene>();
		// Loaded from what is registered as Gameplay/Platform; this one object goes into the field
		// below and is also instantiated once as the scene's platform.
		GameObject prefab = Resources.Load("Gameplay/Platform") as GameObject;
		// A private [SerializeField], set as Unity's scene file would.
		typeof(testScene).GetField("platformPrefab", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(test, prefab);
		test.platform = Object.Instantiate(prefab);
		test.comboHolderPrefab = Resources.Load("ComboHolder 2") as GameObject;
		test.checkPoint = Build.go("CompletionPoint");
		EndlessCheckPoint point = test.checkPoint.AddComponent<EndlessCheckPoint>();
		point.titleText = Build.text(test.checkPoint.transform, "Title");
		point.contentText = Build.text(test.checkPoint.transform, "Content");
		point.flag = Build.go("Flag", test.checkPoint.transform);
		test.player = Build.go("Ball");
		point.player = test.player.AddComponent<Player>();
		Build.button(null, "Test", test.test, "Lay out platforms");
		Build.button(null, "TestPerfectPoint", test.testPerfectPoint, "Perfect point");
	}

	/// <summary>A box that raycasts hit and the renderers measure (unit cube scaled).</summary>
	static Transform box(string name, Transform parent, Vector3 scale)
	{
		// The scale sets the box's size; for a platform top that is 2 wide, 0.5 thick and as deep
		// as the given length.
		GameObject obj = Build.go(name, parent);
		obj.AddComponent<BoxCollider>();
		obj.AddComponent<Renderer>();
		obj.transform.localScale = scale;
		return obj.transform;
	}

	/// <summary>Child 0 "Cube0" is the top the ball rolls on (GameManager sets its length), child 1
	/// "Cube1" the continue head.</summary>
	static GameObject platform(string name, float length, bool withHead)
	{
		GameObject root = Build.go(name);
		root.AddComponent<AnimationCube>();
		// Created first so it is child 0 of the root; Cube1 must be added after it.
		Transform cube = box("Cube0", root.transform, new Vector3(2, 0.5f, length));
		// testScene reads the renderer of Cube0's first child and hides its third.
		foreach (string part in new string[] { "Top", "Edge", "Glow" }) {
			// The order Top, Edge, Glow gives child indices 0, 1 and 2, and the reads of the first
			// child and the hiding of the third depend on it.
			Build.add<Renderer>(cube, part);
		}
		if (withHead) {
			// Added inactive, and only when withHead is true, so a RapidPlatform root has a single
			// child.
			box("Cube1", root.transform, new Vector3(2, 0.5f, 1)).gameObject.SetActive(false);
		}
		return root;
	}

	/// <summary>
	/// Generic over the collectible type, so Diamond and CheckPoint share one shape: a root holding
	/// T plus a Mesh child scaled to 0.4.
	/// </summary>
	static GameObject item<T>(string name) where T : CollectibleItem
	{
		GameObject root = Build.go(name);
		root.AddComponent<T>();
		Build.add<Renderer>(root.transform, "Mesh").transform.localScale = Vector3.one * 0.4f;
		return root;
	}

	static GameObject buildComboHolder()
	{
		GameObject root = Build.go("ComboHolder 2");
		root.AddComponent<PerfectPoint>();
		Build.add<Renderer>(root.transform, "Mark").transform.localScale = new Vector3(1.6f, 0.05f, 0.6f);
		return root;
	}

	static GameObject buildTutorial()
	{
		GameObject root = Build.go("Tutorial");
		TutorialController tutorial = root.AddComponent<TutorialController>();
		tutorial.group = root.AddComponent<CanvasGroup>();
		tutorial.hint = Build.text(root.transform, "Hint", "Tap when the ball reaches the glowing mark");
		return root;
	}

	static ColorPack pack(Color top, Color bottom)
	{
		return new ColorPack { top = top, bottom = bottom };
	}

	static void buildGameplay(bool theme1)
	{
		Build.go("GradientController").AddComponent<GradientController>();
		SkyBackground sky = Build.go("Sky").AddComponent<SkyBackground>();
		sky.top = Build.add<Image>(sky.transform, "Top");
		sky.bottom = Build.add<Image>(sky.transform, "Bottom");
		// Colours for outside play; runtimeColors and comboColors below each hold three packs for
		// the directors.
		sky.outGameColors = pack(new Color(0.1f, 0.1f, 0.25f), new Color(0.3f, 0.2f, 0.4f));
		List<ColorPack> runtimeColors = new List<ColorPack> {
			pack(new Color(0.2f, 0.1f, 0.4f), new Color(0.9f, 0.4f, 0.5f)),
			pack(new Color(0.1f, 0.3f, 0.5f), new Color(0.4f, 0.9f, 0.8f)),
			pack(new Color(0.3f, 0.1f, 0.2f), new Color(0.9f, 0.6f, 0.2f))
		};
		List<ColorPack> comboColors = new List<ColorPack> {
			pack(new Color(0.4f, 0.1f, 0.5f), new Color(1, 0.5f, 0.8f)),
			pack(new Color(0.6f, 0.1f, 0.3f), new Color(1, 0.7f, 0.3f)),
			pack(new Color(0.8f, 0.2f, 0.1f), new Color(1, 0.9f, 0.2f))
		};

		// The ball rides 3 below its rig's axis; platforms are turned about that axis, 45° a lane.
		Transform rig = Build.go("PlayerRig").transform;
		rig.position = new Vector3(0, 0, -3);
		Player player = Build.add<Player>(rig, "Ball");
		player.transformParent = rig;
		// Recorded after the rig is placed, so it holds (0, 0, -3); moving the rig later would
		// make this value stale.
		player.parentOriginalPos = rig.position;
		// Three below the rig's axis; it is set here before being copied to localPosition.
		player.originalPosition = new Vector3(0, -3, 0);
		player.transform.localPosition = player.originalPosition;
		player.ballMesh = Build.add<Renderer>(player.transform, "Mesh").gameObject;
		// Sized from the ballSize of the Player just added, so the mesh follows that field's
		// value.
		player.ballMesh.transform.localScale = Vector3.one * player.ballSize;
		player.ballMesh.SetActive(false);
		player.trail = Build.go("Trail", player.transform);
		// As a child of the rig, the camera moves with it. It sits 1.5 below the axis and 6
		// behind, which puts it 1.5 above the ball at -3.
		GameObject mainCam = Build.go("Main Camera", rig);
		mainCam.tag = "MainCamera";
		mainCam.AddComponent<Camera>();
		mainCam.transform.localPosition = new Vector3(0, -1.5f, -6);

		GameObject cubeStart = Build.go("CubeStart");
		cubeStart.AddComponent<AnimationCube>();
		// The start block is 10 long, against 4 for a normal platform; GameManager receives it as
		// firstPlatform.
		box("Cube0", cubeStart.transform, new Vector3(2, 0.5f, 10));

		GameObject completionPoint = Build.go("CompletionPoint");
		EndlessCheckPoint checkPoint = completionPoint.AddComponent<EndlessCheckPoint>();
		checkPoint.player = player;
		checkPoint.flag = Build.add<Renderer>(completionPoint.transform, "Flag").gameObject;
		checkPoint.titleText = Build.text(completionPoint.transform, "Title");
		checkPoint.contentText = Build.text(completionPoint.transform, "Content");
		completionPoint.SetActive(false);

		Transform canvas = Build.go("Canvas").transform;
		CanvasManager hud = canvas.gameObject.AddComponent<CanvasManager>();
		hud.topBar = Build.go("TopBar", canvas).transform;
		// The top bar's CanvasGroup is the menu that CanvasManager fades in.
		hud.menu = hud.topBar.gameObject.AddComponent<CanvasGroup>();
		hud.scoreText = Build.text(hud.topBar, "Score", "0");
		// Hidden until CanvasManager shows the score when the game starts.
		hud.scoreText.gameObject.SetActive(false);
		hud.progressText = Build.text(hud.topBar, "Progress", "0%");
		hud.starsText = Build.text(hud.topBar, "Stars", "Stars 0/3");
		// The diamond counter's Text is a child of its director object, not of the bar itself.
		Build.text(Build.add<DiamondUIDirector>(hud.topBar, "Diamonds").transform, "Text");
		hud.readyText = Build.text(canvas, "Ready");
		ComboDirector combo = Build.add<ComboDirector>(canvas, "Combo");
		combo.canvasManager = hud;
		combo.comboText = Build.text(combo.transform, "Count");
		combo.gainText = Build.text(combo.transform, "Gain");
		combo.gainText.gameObject.SetActive(false);

		GameObject screen = Build.go("screen");
		screen.tag = "InputTouch";
		screen.AddComponent<TouchListener>();
		InputTouch input = screen.AddComponent<InputTouch>();
		GameObject cameraMenu = Build.go("CameraMenu");
		cameraMenu.AddComponent<Camera>();

		GameObject root = Build.go("GameManager");
		GameManager gameManager = root.AddComponent<GameManager>();
		ItemManager items = root.AddComponent<ItemManager>();
		items.diamondPrefab = Resources.Load("Gameplay/Diamond") as GameObject;
		items.checkPointPrefab = Resources.Load("Gameplay/CheckPoint") as GameObject;
		gameManager.platformPrefab = Resources.Load("Gameplay/Platform") as GameObject;
		gameManager.prefabRapidPlatform = Resources.Load("Gameplay/RapidPlatform") as GameObject;
		gameManager.cameraMenu = cameraMenu;
		gameManager.mainCam = mainCam.transform;
		gameManager.firstPlatform = cubeStart.transform;
		gameManager.comboDirector = combo;
		gameManager.player = player;
		gameManager.canvasManager = hud;
		gameManager.completionPoint = completionPoint;
		gameManager.CSPlatformMaterial = new Material();
		gameManager.audioOnCollectDiamond = Resources.Load<AudioClip>("Sounds/collect_diamond");
		gameManager.audioOnCompleteGame = Resources.Load<AudioClip>("Sounds/complete_game");
		gameManager.audioOnCollectCheckPoint = Resources.Load<AudioClip>("Sounds/collect_checkpoint");
		// These back-references are set once gameManager exists, so Player and InputTouch both
		// reach the same instance.
		player.gameManager = gameManager;
		input.gameManager = gameManager;

		// Theme 1 adds a galaxy background and groups of lines and cubes; theme 2 adds a grid
		// under the rig, a ball trail, dust rain and a sun.
		if (theme1) {
			Build.go("Galaxy").AddComponent<GalaxyBackGround2>();
			Theme1Director director = Build.go("Theme1Director").AddComponent<Theme1Director>();
			director.bgLineGroup = Build.go("BgLines");
			director.bgLineGroup.AddComponent<RotateOverTime>();
			director.bgLineGroup.SetActive(false);
			director.bgCubeGroup = Build.go("BgCubes");
			for (int i = 0; i < 4; i++) {
				// The cubes alternate sides and step down and away: i = 0 gives (-8, 4, 20), i = 1
				// gives (8, 1, 30), i = 2 gives (-8, -2, 40), i = 3 gives (8, -5, 50).
				Build.add<Renderer>(director.bgCubeGroup.transform, "Cube" + i).transform.localPosition = new Vector3(i % 2 == 0 ? -8 : 8, 4 - i * 3, 20 + i * 10);
			}
			director.bgCubeGroup.SetActive(false);
			director.outGameSkyColor = sky;
			director.runtimeColors = runtimeColors;
			director.comboColors = comboColors;
		} else {
			// The grid is a child of the rig, 6 below its axis and so 3 below the ball.
			Build.add<GridMoving>(rig, "Grid").transform.localPosition = new Vector3(0, -6, 0);
			// A second trail on the ball beside the Trail made above; it starts hidden and is
			// handed to Theme2Director.
			GameObject trail = Build.go("LiveBallTrail", player.transform);
			trail.SetActive(false);
			Theme2Director director = Build.go("Theme2Director").AddComponent<Theme2Director>();
			director.dustRain = Build.add<ParticleSystem>(null, "DustRain");
			director.liveBallTrail = trail;
			director.player = player;
			director.outGameSkyColor = sky;
			director.runtimeColors = runtimeColors;
			director.comboColors = comboColors;

			SunEmission sun = Build.go("Sun").AddComponent<SunEmission>();
			// The list is created here and then filled with the three ring transforms Ring0 to
			// Ring2.
			sun.emissions = new List<Transform>();
			for (int i = 0; i < 3; i++) {
				sun.emissions.Add(Build.add<Renderer>(sun.transform, "Ring" + i).transform);
			}
			sun.sun = Build.add<Renderer>(sun.transform, "SunDisc").transform;
			sun.skylineEffect = Build.add<Renderer>(sun.transform, "Skyline").transform;
			sun.sunlight = Build.add<Image>(sun.transform, "Sunlight");
		}
	}
}
