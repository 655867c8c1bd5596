/*
 * Builds each scene's objects by name and attaches the game scripts, filling their public fields
 * and tying UI controls to handler methods named as strings. Register maps three scene names to
 * these loaders. Every object comes from Obj, so each has a renderer and a material of its own
 * named like the object. The two game scenes share helpers for the Globals object, the 64 pieces,
 * the save/load slots and the main camera. Scene0 creates UIManager before Globals so that the
 * pointer manager exists when Globals wakes. A control's method name is resolved by reflection
 * only when it is pressed, so a misspelt name is not caught here.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One loader per scene: builds the objects that the scene's scripts look up by name or are handed
/// in public fields, with the scripts attached. Art is blank placeholders.
/// </summary>
public static class Scenes
{
	/// <summary>
	/// Indexed by seat 0 to 3; SeatMaterial with any other seat throws.
	/// </summary>
	static readonly Color[] seatColors = {
		new Color(0.65f, 0.17f, 0.92f, 1f), new Color(0.2f, 0.3f, 0.92f, 1f),
		new Color(0.06f, 0.58f, 0.03f, 1f), new Color(0.91f, 0.1f, 0.1f, 1f) };

	/// <summary>
	/// Boot calls this before Engine.Reset loads Intro, so all three names are in Engine.levels
	/// from the first load on.
	/// </summary>
	public static void Register()
	{
		Engine.levels["Intro"] = Intro;
		Engine.levels["GameSetup"] = GameSetupScene;
		Engine.levels["Scene0"] = Scene0;
	}

	static void Intro()
	{
		// The controller gets its five objects, and only the soundtrack object is given an
		// AudioSource.
		Obj("EventHandler").AddComponent<EventHandler>();
		IntroController intro = Obj("Controller").AddComponent<IntroController>();
		intro.brilenor = Obj("brilenor");
		intro.braindead = Obj("braindead");
		intro.splashpage = Obj("splashpage");
		intro.liteIndicator = Obj("liteIndicator");
		intro.soundtrack = Obj("soundtrack");
		intro.soundtrack.AddComponent<AudioSource>();
	}

	static void GameSetupScene()
	{
		// The Globals object is built first so that the GUI script and the delegate can both be
		// handed the same one.
		GameObject globals = GlobalsObject();
		Obj("EventHandler").AddComponent<EventHandler>();
		Obj("Soundtrack").AddComponent<AudioSource>();
		Pieces();

		GameSetup gui = Obj("GUI").AddComponent<GameSetup>();
		gui.globalObj = globals;
		gui.liteLabel = Text("liteLabel");
		gui.flagPole1 = Obj("flagPole1");
		gui.flagPole2 = Obj("flagPole2");
		gui.flagPole3 = Obj("flagPole3");
		gui.flagPole4 = Obj("flagPole4");
		gui.flag1 = Obj("flag1");
		gui.flag2 = Obj("flag2");
		gui.flag3 = Obj("flag3");
		gui.flag4 = Obj("flag4");
		// Five states: each press steps StateNum through 0 to 4 and wraps back to 0, then calls
		// TableChange; the stitch toggles below only flip between 0 and 1.
		gui.configP1 = Toggle("configP1", gui, "TableChange", 5);
		gui.configP2 = Toggle("configP2", gui, "TableChange", 5);
		gui.configP3 = Toggle("configP3", gui, "TableChange", 5);
		gui.configP4 = Toggle("configP4", gui, "TableChange", 5);
		gui.stitch1 = Toggle("stitch1", gui, "ToggleStitch", 2);
		gui.stitch2 = Toggle("stitch2", gui, "ToggleStitch", 2);
		gui.stitch3 = Toggle("stitch3", gui, "ToggleStitch", 2);
		gui.stitch4 = Toggle("stitch4", gui, "ToggleStitch", 2);
		gui.stitch5 = Toggle("stitch5", gui, "ToggleStitch", 2);
		gui.theGameName = Text("theGameName");
		gui.theGameType = Text("theGameType");
		// With no handler, pressing this button changes nothing; it exists for its text and its
		// enabled flag.
		gui.theGamePlayers = Button("theGamePlayers", null, null);
		gui.theGameDesc1 = Text("theGameDesc1");
		gui.theGameDesc2 = Text("theGameDesc2");
		gui.theGameDesc3 = Text("theGameDesc3");
		gui.theGameDesc4 = Text("theGameDesc4");
		gui.colorsBG = Obj("colorsBG");
		gui.gcConfig = Panel("gcConfig");
		gui.gcConnecting = Panel("gcConnecting");
		gui.playersOnlineText = Text("playersOnlineText");
		gui.rulesPanel = Panel("rulesPanel");
		gui.rulesSelect = Toggle("RulesType", gui, "EditRules", 2);
		// The edition's controls start disabled; the scripts enable them on their first frame.
		gui.loadGameButton = Button("LoadGame", gui, "LoadGame");
		gui.loadGameButton.controlIsEnabled = false;
		gui.loadGamePanel = Panel("loadGamePanel");
		// The five slot objects come back in order for load0 to load4; pressing their buttons,
		// once enabled, calls Load0 to Load4 on the GUI script.
		GameObject[] slots = LoadSlots(gui, "Load");
		gui.load0 = slots[0];
		gui.load1 = slots[1];
		gui.load2 = slots[2];
		gui.load3 = slots[3];
		gui.load4 = slots[4];
		gui.rendQualB = Button("rendQualB", null, null);
		gui.envEffectsB = Button("envEffectsB", null, null);
		gui.musicVolSlider = Slider("musicVolSlider", gui, "SetMusicVol");
		gui.sfxVolSlider = Slider("sfxVolSlider", gui, "SetSFXVol");
		gui.gettingStartedB = Button("gettingStartedB", null, null);
		gui.gettingStartedBS = Button("gettingStartedBS", null, null);
		gui.gettingStartedPanel = Panel("gettingStartedPanel");
		gui.settingsPanel = Panel("settingsPanel");
		gui.feedbackPanel = Panel("feedbackPanel");
		gui.aboutPanel = Panel("aboutPanel");
		gui.upgradePanel = Panel("upgradePanel");
		gui.loadBanner = Obj("loadBanner");

		GameSetupDelegateRoutines setupDelegate = Obj("Delegate").AddComponent<GameSetupDelegateRoutines>();
		setupDelegate.globalObj = globals;

		// The camera sits above and behind the origin and is turned to face it.
		GameObject camera = MainCamera();
		camera.transform.position = new Vector3(0f, 10f, -22f);
		camera.transform.LookAt(Vector3.zero);
		GameSetupCamera setupCamera = camera.AddComponent<GameSetupCamera>();
		setupCamera.fireWorld = new Texture();
		setupCamera.waterWorld = new Texture();
		setupCamera.energyWorld = new Texture();
		setupCamera.naturalWorld = new Texture();
		setupCamera.skySphere = Obj("skySphere").transform;
		setupCamera.energyBeam = Obj("energyBeam");
		setupCamera.fireLight = Obj("fireLight");
		setupCamera.ocean = Obj("ocean");
		setupCamera.grassTerrain = Obj("grassTerrain");
		// Globals is given the same camera transform that GameSetupCamera is attached to.
		globals.GetComponent<Globals>().mainCamera = camera.transform;

		// These objects are made only so that lookups by name find them; nothing is attached.
		Obj("LowerLeftButtons");
		Obj("ConfigTable");
		Button("StartLocalGame", gui, "StartLocalGame");
		// Each online button would call the GUI method of its own name, but it starts disabled, so
		// a press does nothing.
		foreach (string online in new[] { "UpgradeApp", "JoinOnlineTBGame", "Leaderboard", "Achievements", "Authenticate" })
			Button(online, gui, online).controlIsEnabled = false;
		RadioGroup("cbTurns", gui, "ToggleGameLength");
		RadioGroup("cbTurnLen", gui, "ToggleTurnLength");
		// CreditsLine1 to CreditsLine10.
		for (int i = 1; i <= 10; i++)
			Obj("CreditsLine" + i);
		Obj("StoryLine1");
		Obj("StoryLine2");
		Button("Story2Button", gui, "ShowStory2");
		for (int i = 1; i <= 4; i++)
		{
			// The tips start hidden; EngineReady shows them when the setting is on.
			Obj("Arrow" + i).renderer.enabled = false;
			Obj("HelpText" + i).renderer.enabled = false;
		}
		// Each of these buttons calls the GUI method of the same name.
		foreach (string handler in new[] { "LoadGameDone", "Settings", "SettingsDone", "TogglePieceQuality",
			"ToggleEnvEffects", "EditRules", "RulesDone", "RulesReset", "Feedback", "FeedbackDone", "About",
			"AboutDone", "ShowCredits", "ShowStory1", "ShowStory2", "Upgrade", "UpgradeDone", "GettingStarted",
			"GettingStartedDone", "ToggleGettingStarted", "ToggleColors", "HowToPlay", "GoToFacebook",
			"GoToTwitter", "GoToYouTube", "TellAFriend", "RateAndReview" })
			Button(handler, gui, handler);
	}

	static void Scene0()
	{
		// The pointer manager first: Globals registers with it when it wakes.
		Obj("UIManager").AddComponent<UIManager>();
		GameObject globals = GlobalsObject();
		Obj("EventHandler").AddComponent<EventHandler>();
		// The same AudioSource is later given to routines.soundtrack.
		AudioSource soundtrack = Obj("Soundtrack").AddComponent<AudioSource>();
		Pieces();

		// The object is kept as well as its script, because DelegateRoutines is given the object.
		GameObject guiObject = Obj("GUI");
		GUIScript gui = guiObject.AddComponent<GUIScript>();
		gui.colorPickerPanel = Panel("colorPickerPanel");
		gui.pickP1 = Toggle("pickP1", gui, "SelectPosition", 2);
		gui.pickP2 = Toggle("pickP2", gui, "SelectPosition", 2);
		gui.pickP3 = Toggle("pickP3", gui, "SelectPosition", 2);
		gui.pickP4 = Toggle("pickP4", gui, "SelectPosition", 2);
		gui.colorPickerInfo = Text("colorPickerInfo");
		gui.colorPickerPick = Text("colorPickerPick");
		gui.toolsPanel = Panel("toolsPanel");
		gui.page0 = Panel("page0");
		gui.page1 = Panel("page1");
		gui.page2 = Panel("page2");
		gui.page3 = Panel("page3");
		gui.page4 = Panel("page4");
		gui.winnerText = Text("winnerText");
		gui.p1CB = Button("p1CB", null, null);
		gui.p2CB = Button("p2CB", null, null);
		gui.p3CB = Button("p3CB", null, null);
		gui.p4CB = Button("p4CB", null, null);
		gui.moveButton = Button("moveButton", null, null);
		gui.rendQualB = Button("rendQualB", null, null);
		gui.envEffectsB = Button("envEffectsB", null, null);
		gui.musicVolSlider = Slider("musicVolSlider", gui, "SetMusicVol");
		gui.sfxVolSlider = Slider("sfxVolSlider", gui, "SetSFXVol");
		// The save page's controls are SaveGameButton (ShowPage3), Overwrite (OverwriteSave) and the
		// slots' buttons (Save0-4); the scripts enable them, the lite edition never.
		Button("SaveGameButton", gui, "ShowPage3").controlIsEnabled = false;
		Button("Overwrite", gui, "OverwriteSave").controlIsEnabled = false;
		// Save0 to Save4 on the GUI script; the slot objects are not kept here.
		LoadSlots(gui, "Save");
		foreach (string handler in new[] { "CancelButton", "ConfirmButton", "ToggleToolsPanel", "ControllerPress1",
			"ControllerPress2", "ShowPage0", "ShowPage1", "ShowPage2", "ShowPage4", "IncP1Controller",
			"IncP2Controller", "IncP3Controller", "IncP4Controller", "SetMovement", "TogglePieceQuality",
			"ToggleEnvEffects", "RewindMove", "ForwardMove", "UndoMove", "GoToEnd", "GoToStart" })
			Button(handler, gui, handler);

		GameObject scoringObject = Obj("Scoring");
		ScoringScript scoring = scoringObject.AddComponent<ScoringScript>();
		// Both arrays are already sized to four by ScoringScript; indexes 0 to 3 get scoreTexts0
		// to scoreTexts3 and bigScoreboardRows0 to bigScoreboardRows3.
		for (int i = 0; i < 4; i++)
		{
			scoring.scoreTexts[i] = Text("scoreTexts" + i);
			scoring.bigScoreboardRows[i] = Text("bigScoreboardRows" + i);
		}
		scoring.turnText = Text("turnText");
		scoring.playerIndicator = Text("playerIndicator");
		scoring.moveTimerText = Text("moveTimerText");
		scoring.moveConfirmPanel = Panel("moveConfirmPanel");
		scoring.bigScoreboard = Panel("bigScoreboard");

		DelegateRoutines routines = Obj("Delegate").AddComponent<DelegateRoutines>();
		routines.globalObj = globals;
		routines.guiObject = guiObject;
		routines.scoringObject = scoringObject;
		routines.p1CaptureEffect = Effect("p1CaptureEffect");
		routines.p2CaptureEffect = Effect("p2CaptureEffect");
		routines.p3CaptureEffect = Effect("p3CaptureEffect");
		routines.p4CaptureEffect = Effect("p4CaptureEffect");
		routines.p1EndGameEffect = Effect("p1EndGameEffect");
		routines.p2EndGameEffect = Effect("p2EndGameEffect");
		routines.p3EndGameEffect = Effect("p3EndGameEffect");
		routines.deathKnellAudio = Obj("deathKnellAudio").AddComponent<AudioSource>();
		routines.endGameAudio = Obj("endGameAudio").AddComponent<AudioSource>();
		routines.soundtrack = soundtrack;
		routines.fireWorld = new Texture();
		routines.waterWorld = new Texture();
		routines.energyWorld = new Texture();
		routines.naturalWorld = new Texture();
		routines.skySphere = Obj("skySphere").transform;
		routines.energyBeam = Obj("energyBeam");
		// The energy beam and the fire get particle emitters, so Show can report their emit flag.
		routines.energyBeam.AddComponent<ParticleEmitter>();
		routines.fireLight = Obj("fireLight");
		routines.fire = Obj("fire");
		routines.fire.AddComponent<ParticleEmitter>();
		routines.ocean = Obj("ocean");
		routines.grassTerrain = Obj("grassTerrain");
		// The same panel object as the GUI script's, not a second one.
		routines.toolsPanel = gui.toolsPanel;
		routines.rewindButtonPanel = Panel("rewindButtonPanel");
		routines.forwardButtonPanel = Panel("forwardButtonPanel");
		routines.undoButtonPanel = Panel("undoButtonPanel");
		// Unlike the other buttons, EndGame calls DelegateRoutines, not the GUI script.
		Button("EndGame", routines, "EndGame");

		Obj("Promote").AddComponent<PromoteScript>();
		// Promote0 to Promote3, each with a collider so it can be the touched object.
		for (int i = 0; i < 4; i++)
			Obj("Promote" + i).AddComponent<Collider>();
		Obj("LightC").AddComponent<Light>();
		Obj("KingSpot").AddComponent<Light>();
		GameObject camera = MainCamera();
		globals.GetComponent<Globals>().mainCamera = camera.transform;
		// Home_1 to Home_4, each with a collider.
		for (int i = 1; i <= 4; i++)
			Obj("Home_" + i).AddComponent<Collider>();
	}

	/// <summary>The object holding Globals, with its prefabs, meshes and materials set.</summary>
	static GameObject GlobalsObject()
	{
		GameObject go = Obj("Globals");
		Globals globals = go.AddComponent<Globals>();
		globals.target = Effect("Target");
		// The target effect also gets a collider, so it can be the touched object.
		globals.target.gameObject.AddComponent<Collider>();
		globals.powerBurst = Effect("powerBurst");
		globals.powerBurst.gameObject.AddComponent<AudioSource>();
		globals.kingPiece = PiecePrefab("kingPiece");
		globals.queenPiece = PiecePrefab("queenPiece");
		globals.rookPiece = PiecePrefab("rookPiece");
		globals.bishopPiece = PiecePrefab("bishopPiece");
		globals.knightPiece = PiecePrefab("knightPiece");
		globals.pawnPiece = PiecePrefab("pawnPiece");
		// Every public field of Globals typed Mesh gets a fresh mesh named after the field, so
		// Show's mesh= reports that field's name.
		foreach (System.Reflection.FieldInfo field in typeof(Globals).GetFields())
		{
			if (field.FieldType == typeof(Mesh))
				field.SetValue(globals, new Mesh { name = field.Name });
		}
		globals.color0 = SeatMaterial("color0", 0);
		globals.color1 = SeatMaterial("color1", 1);
		globals.color2 = SeatMaterial("color2", 2);
		globals.color3 = SeatMaterial("color3", 3);
		return go;
	}

	/// <summary>Piece101-116, 121-136, 141-156 and 161-176, each with its seat's colour.</summary>
	static void Pieces()
	{
		// Seat s gets ids 101+20s to 116+20s, for example seat 2 gets 141 to 156: 16 pieces a
		// seat, 64 in all. Each piece gets its own material, so tinting one piece does not
		// recolour the rest.
		for (int seat = 0; seat < 4; seat++)
		{
			for (int id = 101 + seat * 20; id <= 116 + seat * 20; id++)
			{
				GameObject piece = Obj("Piece" + id);
				piece.tag = "Piece";
				piece.renderer.material = SeatMaterial("Piece" + id, seat);
				piece.AddComponent<PieceScript>();
				piece.AddComponent<MeshFilter>();
				piece.AddComponent<Collider>();
				piece.AddComponent<AudioSource>();
			}
		}
	}

	/// <summary>
	/// LoadSlot0-4 with their labels; each slot's LoadSlotButton calls handler prefix + N, once
	/// SetGameSlotName has enabled it.
	/// </summary>
	static GameObject[] LoadSlots(MonoBehaviour handler, string prefix)
	{
		// Each slot gets its own four labels, four player objects and one button, all parented to
		// it. For example, prefix Load and slot 3 give a button that calls Load3; the button
		// starts disabled.
		GameObject[] slots = new GameObject[5];
		for (int i = 0; i < 5; i++)
		{
			slots[i] = Obj("LoadSlot" + i);
			foreach (string label in new[] { "LoadDateTime", "LoadName", "LoadLastTurn", "LoadGameIsOver" })
				Text(label).transform.parent = slots[i].transform;
			for (int p = 1; p <= 4; p++)
				Obj("LoadPlayer" + p).transform.parent = slots[i].transform;
			UIButton slotButton = Button("LoadSlotButton", handler, prefix + i);
			slotButton.controlIsEnabled = false;
			slotButton.transform.parent = slots[i].transform;
		}
		return slots;
	}

	static void RadioGroup(string prefix, MonoBehaviour handler, string method)
	{
		List<UIRadioBtn> group = new List<UIRadioBtn>();
		for (int i = 0; i < 6; i++)
		{
			// Six buttons, prefix0 to prefix5, share one list, so setting one to true clears the
			// other five; all six call the same method.
			UIRadioBtn radio = Obj(prefix + i).AddComponent<UIRadioBtn>();
			radio.handler = handler;
			radio.handlerMethod = method;
			radio.group = group;
			group.Add(radio);
		}
	}

	static GameObject MainCamera()
	{
		// The camera is tagged MainCamera as well as named mainCamera.
		GameObject camera = Obj("mainCamera");
		camera.tag = "MainCamera";
		camera.AddComponent<UnityEngine.Camera>();
		return camera;
	}

	static Transform PiecePrefab(string name)
	{
		// The prefab is not made by Obj, so it gets its Renderer here, with no material set, and
		// the same components as a board piece.
		GameObject prefab = GameObject.Prefab(name);
		prefab.AddComponent<Renderer>();
		prefab.AddComponent<PieceScript>();
		prefab.AddComponent<MeshFilter>();
		prefab.AddComponent<Collider>();
		prefab.AddComponent<AudioSource>();
		return prefab.transform;
	}

	static Transform Effect(string name)
	{
		// Effects get a renderer and a particle emitter only.
		GameObject prefab = GameObject.Prefab(name);
		prefab.AddComponent<Renderer>();
		prefab.AddComponent<ParticleEmitter>();
		return prefab.transform;
	}

	static Material SeatMaterial(string name, int seat)
	{
		// A new material on each call, so no two callers share one.
		Material material = new Material(name);
		material.color = seatColors[seat];
		return material;
	}

	/// <summary>A blank placeholder object with a renderer of its own.</summary>
	static GameObject Obj(string name)
	{
		// Every scene object gets its own renderer and material named after it, so code that reads
		// renderer, material or color finds one on any object made here.
		GameObject go = new GameObject(name);
		go.AddComponent<Renderer>().material = new Material(name);
		return go;
	}

	static SpriteText Text(string name)
	{
		return Obj(name).AddComponent<SpriteText>();
	}

	static UIBistateInteractivePanel Panel(string name)
	{
		return Obj(name).AddComponent<UIBistateInteractivePanel>();
	}

	static UIButton Button(string name, MonoBehaviour handler, string method)
	{
		// With a null handler or method, a press changes no state beyond the button itself,
		// because CallHandler returns at once.
		UIButton button = Obj(name).AddComponent<UIButton>();
		button.handler = handler;
		button.handlerMethod = method;
		return button;
	}

	static UIStateToggleBtn Toggle(string name, MonoBehaviour handler, string method, int states)
	{
		UIStateToggleBtn toggle = Obj(name).AddComponent<UIStateToggleBtn>();
		toggle.handler = handler;
		toggle.handlerMethod = method;
		// States set where a press wraps: with 5, StateNum runs 0, 1, 2, 3, 4, 0.
		toggle.stateCount = states;
		return toggle;
	}

	static UISlider Slider(string name, MonoBehaviour handler, string method)
	{
		UISlider slider = Obj(name).AddComponent<UISlider>();
		slider.handler = handler;
		slider.handlerMethod = method;
		return slider;
	}
}
