/*
 * Runs the pre-game setup screen. Four seat toggles and five stitch toggles choose which seats
 * play and, for four players, how seats pair into teams. The choice becomes a 6-bit state number
 * that indexes lookup tables for the name, type, colour list and banner width shown on screen.
 * Each change re-derives Globals.p1Type..p4Type, numPlayers and Globals.gameVariation, then
 * setupPlayers updates flags and pieces, and sendGameVars packs everything into a digit string for
 * ChessController. Most panel openers close the other side panels first, using private open flags.
 * Public string-argument methods take in authentication, engine readiness, the online value and
 * save-slot descriptions.
 */
using UnityEngine;

public class GameSetup : MonoBehaviour {
	public SpriteText liteLabel;

	public GameObject globalObj;

	public GameObject flagPole1;
	public GameObject flagPole2;
	public GameObject flagPole3;
	public GameObject flagPole4;
	public GameObject flag1;
	public GameObject flag2;
	public GameObject flag3;
	public GameObject flag4;
	/// <summary>
	/// Seat toggles: UpdateTable and the other setters read StateNum from these into
	/// Globals.p1Type..p4Type, and setters push Globals values back with SetToggleState.
	/// </summary>
	public UIStateToggleBtn configP1;
	public UIStateToggleBtn configP2;
	public UIStateToggleBtn configP3;
	public UIStateToggleBtn configP4;
	/// <summary>
	/// Stitch toggles come in groups: stitch5 selects gameVariation 2, stitch1 with stitch3 selects
	/// 3, and stitch2 with stitch4 selects 4.
	/// </summary>
	public UIStateToggleBtn stitch1;
	public UIStateToggleBtn stitch2;
	public UIStateToggleBtn stitch3;
	public UIStateToggleBtn stitch4;
	public UIStateToggleBtn stitch5;

	public SpriteText theGameName;
	public SpriteText theGameType;
	public UIButton theGamePlayers;
	public SpriteText theGameDesc1;
	public SpriteText theGameDesc2;
	public SpriteText theGameDesc3;
	public SpriteText theGameDesc4;

	public GameObject colorsBG;

	public UIBistateInteractivePanel gcConfig;
	public UIBistateInteractivePanel gcConnecting;
	public SpriteText playersOnlineText;
	public UIBistateInteractivePanel rulesPanel;
	public UIStateToggleBtn rulesSelect;

	public UIButton loadGameButton;
	public UIBistateInteractivePanel loadGamePanel;
	public GameObject load0;
	public GameObject load1;
	public GameObject load2;
	public GameObject load3;
	public GameObject load4;

	public UIButton rendQualB;
	public UIButton envEffectsB;
	public UISlider musicVolSlider;
	public UISlider sfxVolSlider;
	public UIButton gettingStartedB;
	public UIButton gettingStartedBS;

	public UIBistateInteractivePanel gettingStartedPanel;
	/// <summary>
	/// Starts false, so CloseAllPanes and the panel openers skip GettingStartedDone until
	/// GettingStarted has run.
	/// </summary>
	private bool gettingStartedPanelOpen;
	public UIBistateInteractivePanel settingsPanel;
	private bool loadGamePanelOpen = false;
	private bool settingsPanelOpen = false;
	public UIBistateInteractivePanel feedbackPanel;
	public UIBistateInteractivePanel aboutPanel;
	public UIBistateInteractivePanel upgradePanel;

	private bool rulesPanelOpen = false;
	private bool feedbackPanelOpen = false;
	private bool aboutPanelOpen = false;
	private bool upgradePanelOpen = false;

	public GameObject loadBanner;

	/// <summary>
	/// Starts true so that only a later change of Globals.liteIsEnabled from 0 back to 1 makes
	/// Update force the lite game length.
	/// </summary>
	private bool liteShowing = true;

	private GameObject soundtrackObject;
	private float soundtrackVol;

	/// <summary>
	/// Reset in Start, so the deferred setup in Update runs once per start of this component.
	/// </summary>
	private bool firstFrame = true;
	/// <summary>
	/// Keeps EngineReady from opening the getting-started panel more than once while this component
	/// lives.
	/// </summary>
	private bool firstTimeGS = true;
	/// <summary>
	/// Set by EngineReady when isOnline is not 9; while true, Update loads Scene0.
	/// </summary>
	private bool loadGame = false;

	/// <summary>
	/// True once a local, online or loaded game is under way. Most button handlers then do nothing,
	/// and setControlsState disables the table controls.
	/// </summary>
	private bool disableControls;

	/// <summary>
	/// 64 entries cover every state number: bits 0-3 mark occupied seats 1-4 and bits 4-5 hold
	/// gameVariation minus one. Entries that Start does not fill stay null or zero.
	/// </summary>
	private string[] gameNames = new string[64];
	private string[] gameTypes = new string[64];
	private string[] gamePlayers = new string[64];
	private float[] colorsScale = new float[64];
	private int[] gameNumPlayers = new int[64];

	/// <summary>
	/// Count of seats whose type is above 0, recomputed by UpdateTable. Both setupPlayers and
	/// sendGameVars branch on it.
	/// </summary>
	public static int numPlayers = 4;
	/// <summary>
	/// Four 0/1 digits, one per seat, marking which seats are occupied. TableChange compares
	/// against it to decide whether to resend game vars.
	/// </summary>
	public static string tableConfigStr;
	public static string gameVarName = "Free For All";
	/// <summary>
	/// Mirror the three stitch groups: at most one is 1 at a time, matching gameVariation 2, 3 or
	/// 4.
	/// </summary>
	public static int stitchState1 = 0;
	public static int stitchState2 = 0;
	public static int stitchState3 = 0;
	/// <summary>
	/// 9 makes sendGameVars send a fixed "900" block and makes EngineReady show the start view.
	/// StartLocalGame sets 0, while StartGCGame and the Load methods set 1.
	/// </summary>
	public static int isOnline = 9;
	/// <summary>
	/// 0 when the lengths are the default pair for the current lite state, 1 otherwise.
	/// SetRulesType sets it, and sendGameVars uses it to pick fixed or custom lengths.
	/// </summary>
	public static int rulesType = 0;

	/// <summary>
	/// Indexed by Globals.turnLength 0..5, the same indices as the cbTurnLen0..cbTurnLen5 radio
	/// buttons.
	/// </summary>
	public static string[] turnLengthStr = {
		"Unlimited length turns",
		"2 minute turns",
		"1 minute turns ",
		"75 second turns to start",
		"30 second turns",
		"15 second turns"
	};

	/// <summary>
	/// Indexed by Globals.gameLength 0..5, the same indices as the cbTurns0..cbTurns5 radio
	/// buttons.
	/// </summary>
	public static string[] gameLengthStr = {
		"Unlimited length game",
		"90 turn game",
		"60 turn game",
		"40 turn game",
		"30 turn game",
		"20 turn game"
	};

	// Use this for initialization
	void Start() {
		// Re-enabled on every start because StartLocalGame, StartGCGame and the Load methods leave
		// disableControls true.
		disableControls = false;
		setControlsState(disableControls);
		gameVarName = "Free For All";
		// Built here from raw seat types; the first Update replaces it with the clamped 0/1 form
		// before TableChange ever compares against it.
		tableConfigStr = Globals.p1Type.ToString() +
				Globals.p2Type.ToString() +
				Globals.p3Type.ToString() +
				Globals.p4Type.ToString();
		isOnline = 9;
		rulesType = 0;
		// Globals.gameLength and Globals.turnLength must lie in 0..5 or these lookups throw.
		theGameDesc3.Text = gameLengthStr[Globals.gameLength] + ", " + turnLengthStr[Globals.turnLength];
		Globals.startingGame = false;
		loadGamePanelOpen = false;
		settingsPanelOpen = false;
		feedbackPanelOpen = false;
		aboutPanelOpen = false;
		upgradePanelOpen = false;
		firstFrame = true;
		loadGame = false;
		// Flags stay hidden until setupPlayers shows them for a four-player team variation.
		flagPole1.renderer.enabled = false;
		flagPole2.renderer.enabled = false;
		flagPole3.renderer.enabled = false;
		flagPole4.renderer.enabled = false;
		flag1.renderer.enabled = false;
		flag2.renderer.enabled = false;
		flag3.renderer.enabled = false;
		flag4.renderer.enabled = false;
		loadBanner.renderer.enabled = false;

		// Looked up by name; Update scales this object's audio volume down while
		// Globals.startingGame is true.
		soundtrackObject = GameObject.Find("Soundtrack");

		//  initialize the arrays which hold the game info
		gameNames[0] = "Empty Slot";
		gameNames[3] = "Dark Sea, Dark Skies";
		gameNames[5] = "Natural Enemies";
		gameNames[6] = "With Friends Like These";
		gameNames[7] = "The Fortress of Flame";
		gameNames[9] = "Consuming Evil";
		gameNames[10] = "The Blood Of Nobles";
		gameNames[11] = "Treetop Castle";
		gameNames[12] = "Forest and Fire";
		gameNames[13] = "The Castle by the Sea";
		gameNames[14] = "The Keep of the Underland";
		gameNames[15] = "Lords of War";
		gameNames[31] = "Enemies United";
		gameNames[47] = "Unnatural Allies";
		gameNames[63] = "Comrades in Arms";

		gameTypes[3] = "2 Players - Adjacent";
		gameTypes[5] = "2 Players - Across";
		gameTypes[6] = "2 Players - Adjacent";
		gameTypes[7] = "3 Players - Triangle of Power";
		gameTypes[9] = "2 Players - Adjacent";
		gameTypes[10] = "2 Players - Across";
		gameTypes[11] = "3 Players - Triangle of Power";
		gameTypes[12] = "2 Players - Adjacent";
		gameTypes[13] = "3 Players - Triangle of Power";
		gameTypes[14] = "3 Players - Triangle of Power";
		gameTypes[15] = "4 Players - Free For All";
		gameTypes[31] = "4 Players - Teams Across";
		gameTypes[47] = "4 Players - Teams Adjacent";
		gameTypes[63] = "4 Players - Teams Adjacent";

		gamePlayers[3] = "[#A72CEB]Purple[#808080]/[#344EEA]Blue";
		gamePlayers[5] = "[#A72CEB]Purple[#808080]/[#0F9508]Green";
		gamePlayers[6] = "[#344EEA]Blue[#808080]/[#0F9508]Green";
		gamePlayers[7] = "[#A72CEB]Purple[#808080]/[#344EEA]Blue[#808080]/[#0F9508]Green";
		gamePlayers[9] = "[#A72CEB]Purple[#808080]/[#E91B1B]Red";
		gamePlayers[10] = "[#344EEA]Blue[#808080]/[#E91B1B]Red";
		gamePlayers[11] = "[#A72CEB]Purple[#808080]/[#344EEA]Blue[#808080]/[#E91B1B]Red";
		gamePlayers[12] = "[#0F9508]Green[#808080]/[#E91B1B]Red";
		gamePlayers[13] = "[#A72CEB]Purple[#808080]/[#0F9508]Green[#808080]/[#E91B1B]Red";
		gamePlayers[14] = "[#344EEA]Blue[#808080]/[#0F9508]Green[#808080]/[#E91B1B]Red";
		gamePlayers[15] = "[#A72CEB]Purple[#808080]/[#344EEA]Blue[#808080]/[#0F9508]Green[#808080]/[#E91B1B]Red";
		gamePlayers[31] = "[#A72CEB]Purple[#808080]/[#0F9508]Green [#FFFFFF]vs [#344EEA]Blue[#808080]/[#E91B1B]Red";
		gamePlayers[47] = "[#A72CEB]Purple[#808080]/[#344EEA]Blue [#FFFFFF]vs [#0F9508]Green[#808080]/[#E91B1B]Red";
		gamePlayers[63] = "[#344EEA]Blue[#808080]/[#0F9508]Green [#FFFFFF]vs [#A72CEB]Purple[#808080]/[#E91B1B]Red";

		// Used as the x scale of colorsBG in setupPlayers, so the backdrop widens with the length
		// of the matching gamePlayers text.
		colorsScale[3] = 0.5f;
		colorsScale[5] = 0.58f;
		colorsScale[6] = 0.5f;
		colorsScale[7] = 0.79f;
		colorsScale[9] = 0.5f;
		colorsScale[10] = 0.43f;
		colorsScale[11] = 0.70f;
		colorsScale[12] = 0.5f;
		colorsScale[13] = 0.80f;
		colorsScale[14] = 0.71f;
		colorsScale[15] = 1.00f;
		colorsScale[31] = 1.07f;
		colorsScale[47] = 1.07f;
		colorsScale[63] = 1.07f;

		// ToggleColors searches this table for the next state with the same player count; unset
		// entries stay 0 and never match.
		gameNumPlayers[3] = 2;
		gameNumPlayers[5] = 2;
		gameNumPlayers[6] = 2;
		gameNumPlayers[7] = 3;
		gameNumPlayers[9] = 2;
		gameNumPlayers[10] = 2;
		gameNumPlayers[11] = 3;
		gameNumPlayers[12] = 2;
		gameNumPlayers[13] = 3;
		gameNumPlayers[14] = 3;
		gameNumPlayers[15] = 4;
		gameNumPlayers[31] = 4;
		gameNumPlayers[47] = 4;
		gameNumPlayers[63] = 4;

		theGameDesc3.renderer.enabled = false;
		theGameDesc4.renderer.enabled = false;

		gcConfig.Hide();

		// For these two exact screen widths, the lower-left buttons, table and connection panels
		// are scaled and moved to fixed positions.
		if (Screen.currentResolution.width == 960									// iPhone 4
				|| Screen.currentResolution.width == 1136)							// iPhone 5
		{
			GameObject.Find("/LowerLeftButtons").transform.localScale = new Vector3(1.3f, 1.3f, 1.0f);
			GameObject.Find("/LowerLeftButtons").transform.position = new Vector3(181.2f, 182.7f, 500.0f);
			GameObject.Find("/ConfigTable").transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
			GameObject.Find("/ConfigTable").transform.position = new Vector3(178f, 206.2f, 500.0f);

			gcConfig.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
			gcConfig.transform.position = new Vector3(223.0f, 205.8f, 498.2f);
			gcConnecting.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
			// Transition fix start
			EZTransition thisTran = gcConfig.Transitions.list[0];
			AnimParams thisAP = thisTran.animParams[0];
			thisAP.vec = new Vector3(223.0f, 205.8f, 498.2f);

			EZTransition conTran = gcConnecting.Transitions.list[0];
			AnimParams conAP = conTran.animParams[0];
			conAP.vec = new Vector3(223.0f, 205.8f, 498.2f);
			// Transition fix end
		}
	}

	void OnDisable() {
	}


	// Update is called once per frame
	void Update() {
		// If Globals.liteIsEnabled goes from 0 back to 1 while the screen is up, game length is
		// forced to index 5 (20 turns) and the description is refreshed.
		if (liteShowing && Globals.liteIsEnabled == 0) {
			liteShowing = false;
		}
		if (!liteShowing && Globals.liteIsEnabled == 1) {
			Globals.gameLength = 5;
			theGameDesc3.Text = gameLengthStr[Globals.gameLength] + ", " + turnLengthStr[Globals.turnLength];
			liteShowing = true;
		}

		// Work that reads Globals set elsewhere waits until the first Update and then runs once.
		if (firstFrame) {
			liteLabel.renderer.enabled = false;

			// In lite mode every online, load and authentication button is disabled. Otherwise
			// LoadGame and Authenticate are enabled, and JoinOnlineTBGame and Leaderboard follow
			// whether a local player ID is already stored.
			if (Globals.liteIsEnabled == 1) {
				GameObject.Find("UpgradeApp").renderer.enabled = false;
				GameObject.Find("UpgradeApp").GetComponent<UIButton>().controlIsEnabled = false;
				GameObject.Find("LoadGame").GetComponent<UIButton>().controlIsEnabled = false;
				GameObject.Find("JoinOnlineTBGame").GetComponent<UIButton>().controlIsEnabled = false;
				GameObject.Find("Leaderboard").GetComponent<UIButton>().controlIsEnabled = false;
				GameObject.Find("Achievements").GetComponent<UIButton>().controlIsEnabled = false;
				GameObject.Find("Authenticate").GetComponent<UIButton>().controlIsEnabled = false;
			} else {
				GameObject.Find("UpgradeApp").renderer.enabled = false;
				GameObject.Find("UpgradeApp").GetComponent<UIButton>().controlIsEnabled = false;
				GameObject.Find("LoadGame").GetComponent<UIButton>().controlIsEnabled = true;
				//	if we already have an ID, then we were already authenticated - enable
				if (Globals.localPlayerID == string.Empty) {
					GameObject.Find("JoinOnlineTBGame").GetComponent<UIButton>().controlIsEnabled = false;
					GameObject.Find("Leaderboard").GetComponent<UIButton>().controlIsEnabled = false;
					GameObject.Find("Achievements").GetComponent<UIButton>().controlIsEnabled = false;
				} else {
					GameObject.Find("JoinOnlineTBGame").GetComponent<UIButton>().controlIsEnabled = true;
					GameObject.Find("Leaderboard").GetComponent<UIButton>().controlIsEnabled = true;
					GameObject.Find("Achievements").GetComponent<UIButton>().controlIsEnabled = false;
				}
				GameObject.Find("Authenticate").GetComponent<UIButton>().controlIsEnabled = true;
			}

			// Saved seat types are pushed into the toggles first, so UpdateTable reads them back
			// through StateNum, normalises them and recounts numPlayers.
			configP1.SetToggleState(Globals.p1Type);
			configP2.SetToggleState(Globals.p2Type);
			configP3.SetToggleState(Globals.p3Type);
			configP4.SetToggleState(Globals.p4Type);
			UpdateTable();

			// set the table buttons to the values from last time the app was open
			configP1.SetToggleState(Globals.p1Type);
			configP2.SetToggleState(Globals.p2Type);
			configP3.SetToggleState(Globals.p3Type);
			configP4.SetToggleState(Globals.p4Type);

			// For four players, the stitch states are rebuilt from the saved variation. Variation
			// 1 sets none, 2 sets state 1, 3 sets state 2 and 4 sets state 3; UpdateStitches then
			// shows them.
			if (numPlayers == 4) {
				stitchState1 = 0;
				stitchState2 = 0;
				stitchState3 = 0;
				switch (Globals.gameVariation) {
				case 1:
					break;
				case 2:
					stitchState1 = 1;
					break;
				case 3:
					stitchState2 = 1;
					break;
				case 4:
					stitchState3 = 1;
					break;
				}
				UpdateStitches();
			}

			// Lite mode pins the game length to index 5 and rewrites the default description line.
			if (Globals.liteIsEnabled == 1) {
				Globals.gameLength = 5;
				theGameDesc1.Text = "20 turn game, 75 sec turns to start";
			}

			theGameDesc3.Text = gameLengthStr[Globals.gameLength] + ", " + turnLengthStr[Globals.turnLength];
			// Runs after the lengths are final, because SetRulesType decides default or custom
			// from them.
			SetRulesType();

			// set up game vars string
			tableConfigStr = Mathf.Clamp(Globals.p1Type, 0, 1).ToString()
					+ Mathf.Clamp(Globals.p2Type, 0, 1).ToString()
					+ Mathf.Clamp(Globals.p3Type, 0, 1).ToString()
					+ Mathf.Clamp(Globals.p4Type, 0, 1).ToString();

			// tableConfigStr was just rebuilt in clamped form, so TableChange only resends when a
			// seat's occupancy changes. The initial configuration is then shown and sent.
			setupPlayers();

			sendGameVars();

			firstFrame = false;
		}

		// The volume is multiplied by 0.9 on each frame while a game is starting: after 10 frames
		// it is about 0.35 of where it began, and after 22 frames about 0.1.
		if (Globals.startingGame) {
			soundtrackObject.audio.volume = soundtrackObject.audio.volume * .9f;
		}

		// loadGame is set only by EngineReady, on the branch where isOnline is not 9.
		if (loadGame)                  //  loaded from save
		{
			//  this will block until loaded
			Application.LoadLevel("Scene0");
		}
	}

	/// <summary>
	/// Ignored in lite mode. Otherwise the ID is stored in Globals.localPlayerID, and an empty ID
	/// disables JoinOnlineTBGame and Leaderboard while any other value enables them.
	/// </summary>
	public void LocalPlayerAuthenticated(string locPlayer) {
		if (Globals.liteIsEnabled != 1) {
			Globals.localPlayerID = locPlayer;
			if (Globals.localPlayerID == string.Empty) {
				GameObject.Find("JoinOnlineTBGame").GetComponent<UIButton>().controlIsEnabled = false;
				GameObject.Find("Leaderboard").GetComponent<UIButton>().controlIsEnabled = false;
				GameObject.Find("Achievements").GetComponent<UIButton>().controlIsEnabled = false;
			} else {
				GameObject.Find("JoinOnlineTBGame").GetComponent<UIButton>().controlIsEnabled = true;
				GameObject.Find("Leaderboard").GetComponent<UIButton>().controlIsEnabled = true;
				GameObject.Find("Achievements").GetComponent<UIButton>().controlIsEnabled = false;
			}
		}
	}

	/// <summary>
	/// Only the exact string "1" enables JoinOnlineTBGame and Leaderboard. Unlike
	/// LocalPlayerAuthenticated, this does not consult Globals.liteIsEnabled.
	/// </summary>
	public void SetGameCenterEnabled(string enabled) {
		if (enabled == "1") {
			GameObject.Find("JoinOnlineTBGame").GetComponent<UIButton>().controlIsEnabled = true;
			GameObject.Find("Leaderboard").GetComponent<UIButton>().controlIsEnabled = true;
			GameObject.Find("Achievements").GetComponent<UIButton>().controlIsEnabled = false;
		} else {
			GameObject.Find("JoinOnlineTBGame").GetComponent<UIButton>().controlIsEnabled = false;
			GameObject.Find("Leaderboard").GetComponent<UIButton>().controlIsEnabled = false;
			GameObject.Find("Achievements").GetComponent<UIButton>().controlIsEnabled = false;
		}
	}

	/// <summary>
	/// int.Parse throws on text that is not an integer. The parsed value becomes
	/// Globals.gettingStarted and both getting-started button labels follow it.
	/// </summary>
	public void EngineReady(string showGS)
	{
		//  update getting started setting
		Globals.gettingStarted = int.Parse(showGS);
		if (Globals.gettingStarted == 0) {
			gettingStartedB.Text = "Show Getting Started  [#FF0000]Off";
			gettingStartedBS.Text = "Show Getting Started  [#FF0000]Off";
		} else {
			gettingStartedB.Text = "Show Getting Started  [#00FF00]On";
			gettingStartedBS.Text = "Show Getting Started  [#00FF00]On";
		}

		// Opens the getting-started panel and its arrows only for the exact string "1", only while
		// no game is starting, and at most once per component lifetime.
		if (showGS == "1" && firstTimeGS && !Globals.startingGame) {
			GettingStarted();
			SetAssistanceTipsVisible();
			firstTimeGS = false;
		}

		// With the default isOnline of 9 the start view is shown. Any other value, set through
		// SetOnlineValue, StartGCGame or a Load method, shows the load banner and lets Update load
		// Scene0.
		if (isOnline == 9) {
			setupPlayers();
			ChessController.Instance.viewStartGame();
		} else {
			loadBanner.renderer.enabled = true;
			Globals.startingGame = true;
			loadGame = true;
		}
	}

	/// <summary>
	/// true disables all nine table toggles plus the StartLocalGame button and RulesType toggle,
	/// which are found by name; false enables the same set.
	/// </summary>
	private void setControlsState(bool disabled) {
		//  toggle table controls
		if (disabled) {
			configP1.controlIsEnabled = false;
			configP2.controlIsEnabled = false;
			configP3.controlIsEnabled = false;
			configP4.controlIsEnabled = false;
			stitch1.controlIsEnabled = false;
			stitch2.controlIsEnabled = false;
			stitch3.controlIsEnabled = false;
			stitch4.controlIsEnabled = false;
			stitch5.controlIsEnabled = false;
			GameObject.Find("StartLocalGame").GetComponent<UIButton>().controlIsEnabled = false;
			GameObject.Find("RulesType").GetComponent<UIStateToggleBtn>().controlIsEnabled = false;
		} else {
			configP1.controlIsEnabled = true;
			configP2.controlIsEnabled = true;
			configP3.controlIsEnabled = true;
			configP4.controlIsEnabled = true;
			stitch1.controlIsEnabled = true;
			stitch2.controlIsEnabled = true;
			stitch3.controlIsEnabled = true;
			stitch4.controlIsEnabled = true;
			stitch5.controlIsEnabled = true;
			GameObject.Find("StartLocalGame").GetComponent<UIButton>().controlIsEnabled = true;
			GameObject.Find("RulesType").GetComponent<UIStateToggleBtn>().controlIsEnabled = true;
		}
	}

	/// <summary>
	/// int.Parse throws on non-numeric text. The stored value steers EngineReady and the format of
	/// sendGameVars.
	/// </summary>
	public void SetOnlineValue(string oVal) {
		isOnline = int.Parse(oVal);
	}

	/// <summary>
	/// Locks the table and passes the caller's gameVars string unchanged to ChessController,
	/// instead of building one as sendGameVars does.
	/// </summary>
	public void StartGCGame(string gameVars) {
		disableControls = true;
		setControlsState(disableControls);
		isOnline = 1;
		ChessController.Instance.changeGameVars(gameVars);
	}

	/// <summary>
	/// Each flag is checked before calling its Done method, because RulesDone and
	/// GettingStartedDone start their dismiss transition whether or not the panel is open.
	/// </summary>
	private void CloseAllPanes() {
		if (gettingStartedPanelOpen) {
			GettingStartedDone();
		}
		if (loadGamePanelOpen) {
			LoadGameDone();
		}	
		if (settingsPanelOpen) {
			SettingsDone();
		}
		if (rulesPanelOpen) {
			RulesDone();
		}
		if (feedbackPanelOpen) {
			FeedbackDone();
		}
		if (aboutPanelOpen) {
			AboutDone();
		}
		if (upgradePanelOpen) {
			UpgradeDone();
		}
	}

	/// <summary>
	/// Needs at least two occupied seats and unlocked controls. isOnline is set to 0 before
	/// sendGameVars so the string carries it; sendGameVars then sets Globals.startingGame, which
	/// starts the soundtrack fade.
	/// </summary>
	private void StartLocalGame() {
		if (!disableControls && numPlayers > 1) {
			disableControls = true;
			setControlsState(disableControls);
			CloseAllPanes();
			isOnline = 0;
			sendGameVars();
		}
	}

	/// <summary>
	/// Each of these four handlers does nothing once controls are locked; otherwise it closes every
	/// panel before handing off to UViewController.
	/// </summary>
	private void JoinOnlineTBGame() {  //  By chance is an object's name :( ):
		if (!disableControls) {
			CloseAllPanes();
			UViewController.joinOnlineTBGame();
		}
	}

	private void Leaderboard() {  //  By chance is an object's name :( ):
		if (!disableControls) {
			CloseAllPanes();
			UViewController.showLeaderboards();
		}
	}

	private void Achievements() {  //  By chance is an object's name :( ):
		if (!disableControls) {
			CloseAllPanes();
			UViewController.showAchievements();
		}
	}

	private void Authenticate() {  //  By chance is an object's name :( ):
		if (!disableControls) {
			CloseAllPanes();
			UViewController.authenticateLocalPlayer();
		}
	}

	/// <summary>
	/// Closes the other panels one by one rather than through CloseAllPanes, which would also shut
	/// the load panel this method toggles. Opening requests save-game names before the show
	/// transition.
	/// </summary>
	private void LoadGame() {
		if (!disableControls) {
			if (gettingStartedPanelOpen) {
				GettingStartedDone();
			}
			if (settingsPanelOpen) {
				SettingsDone();
			}
			if (rulesPanelOpen) {
				RulesDone();
			}
			if (feedbackPanelOpen) {
				FeedbackDone();
			}
			if (aboutPanelOpen) {
				AboutDone();
			}
			if (upgradePanelOpen) {
				UpgradeDone();
			}
			if (!loadGamePanelOpen) {
				LaunchXCode.getSaveGameNames();
				loadGamePanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
				loadGamePanelOpen = true;
			} else {
				LoadGameDone();
			}
		}
	}

	/// <summary>
	/// Guarded by the flag, so calling it when the panel is already closed starts no transition.
	/// </summary>
	private void LoadGameDone() {
		if (loadGamePanelOpen) {
			loadGamePanel.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
			loadGamePanelOpen = false;
		}
	}

	/// <summary>
	/// Parses a fixed-width record: digit 0 is the slot, digits 1-2 a state number, digits 3-5 the
	/// last turn, digit 6 a game-over flag, and the rest date text. For example "2150120…" gives
	/// slot 2, state 15, turn 12, not over. Shorter strings or non-digits throw.
	/// </summary>
	public void SetGameSlotName(string slotName) {
		int slotNum = int.Parse(slotName.Substring(0, 1));
		int gameVar = int.Parse(slotName.Substring(1, 2));
		int lastTurn = int.Parse(slotName.Substring(3, 3));
		int gameOver = int.Parse(slotName.Substring(6, 1));
		string theDate = slotName.Substring(7);
		// Each slot's labels and player icons are children found by the path "LoadSlot<n>/<child
		// name>".
		GameObject tempDate = GameObject.Find("LoadSlot" + slotNum.ToString() + "/LoadDateTime");
		GameObject tempName = GameObject.Find("LoadSlot" + slotNum.ToString() + "/LoadName");
		GameObject tempLastTurn = GameObject.Find("LoadSlot" + slotNum.ToString() + "/LoadLastTurn");
		GameObject tempGameOver = GameObject.Find("LoadSlot" + slotNum.ToString() + "/LoadGameIsOver");
		GameObject playerP1 = GameObject.Find("LoadSlot" + slotNum.ToString() + "/LoadPlayer1");
		GameObject playerP2 = GameObject.Find("LoadSlot" + slotNum.ToString() + "/LoadPlayer2");
		GameObject playerP3 = GameObject.Find("LoadSlot" + slotNum.ToString() + "/LoadPlayer3");
		GameObject playerP4 = GameObject.Find("LoadSlot" + slotNum.ToString() + "/LoadPlayer4");
		tempDate.GetComponent<SpriteText>().Text = theDate;
		// The state number indexes gameNames, so it must be below 64; indices with no name
		// assigned give a null label.
		tempName.GetComponent<SpriteText>().Text = gameNames[gameVar];
		tempLastTurn.GetComponent<SpriteText>().Text = lastTurn.ToString();
		if (gameOver == 1) {
			tempGameOver.GetComponent<SpriteText>().Text = "X";
		} else {
			tempGameOver.GetComponent<SpriteText>().Text = "";
		}
		// The low four bits mark occupied seats. State 15 keeps all four icons, while state 5
		// (binary 0101) hides the icons for players 2 and 4.
		if ((gameVar & 0x01) == 0) {
			playerP1.renderer.enabled = false;
		}
		if ((gameVar & 0x02) == 0) {
			playerP2.renderer.enabled = false;
		}
		if ((gameVar & 0x04) == 0) {
			playerP3.renderer.enabled = false;
		}
		if ((gameVar & 0x08) == 0) {
			playerP4.renderer.enabled = false;
		}
		// A slot whose last turn is 0 gets a disabled load button.
		if (lastTurn == 0) {
			GameObject.Find("LoadSlot" + slotNum.ToString() + "/LoadSlotButton").GetComponent<UIButton>().controlIsEnabled = false;
		} else {
			GameObject.Find("LoadSlot" + slotNum.ToString() + "/LoadSlotButton").GetComponent<UIButton>().controlIsEnabled = true;
		}
	}

	/// <summary>
	/// Load0 to Load4 differ only in slot number. Each locks the table, closes the load panel, sets
	/// startingGame and isOnline 1, then asks LaunchXCode to load that slot.
	/// </summary>
	private void Load0() {
		disableControls = true;
		setControlsState(disableControls);
		LoadGameDone();
		Globals.startingGame = true;
		isOnline = 1;
		LaunchXCode.loadGameInSlot(0);
	}

	private void Load1() {
		disableControls = true;
		setControlsState(disableControls);
		LoadGameDone();
		Globals.startingGame = true;
		isOnline = 1;
		LaunchXCode.loadGameInSlot(1);
	}

	private void Load2() {
		disableControls = true;
		setControlsState(disableControls);
		LoadGameDone();
		Globals.startingGame = true;
		isOnline = 1;
		LaunchXCode.loadGameInSlot(2);
	}

	private void Load3() {
		disableControls = true;
		setControlsState(disableControls);
		LoadGameDone();
		Globals.startingGame = true;
		isOnline = 1;
		LaunchXCode.loadGameInSlot(3);
	}

	private void Load4() {
		disableControls = true;
		setControlsState(disableControls);
		LoadGameDone();
		Globals.startingGame = true;
		isOnline = 1;
		LaunchXCode.loadGameInSlot(4);
	}

	/// <summary>
	/// Refreshes the quality and effects labels and both sliders from Globals before the show
	/// transition, so the panel opens on the current preferences.
	/// </summary>
	private void Settings() {
		if (!disableControls) {
			if (gettingStartedPanelOpen) {
				GettingStartedDone();
			}
			if (loadGamePanelOpen) {
				LoadGameDone();
			}
			if (rulesPanelOpen) {
				RulesDone();
			}
			if (feedbackPanelOpen) {
				FeedbackDone();
			}
			if (aboutPanelOpen) {
				AboutDone();
			}
			if (upgradePanelOpen) {
				UpgradeDone();
			}
			if (!settingsPanelOpen) {
				// Only quality values 0 to 3 have a label; any other value leaves the button text
				// unchanged.
				if (Globals.pieceQuality == 0) {
					rendQualB.Text = "Piece Quality [#FF0000]Low";
				} else if (Globals.pieceQuality == 1) {
					rendQualB.Text = "Piece Quality [#E08000]Med";
				} else if (Globals.pieceQuality == 2) {
					rendQualB.Text = "Piece Quality [#00FF00]High";
				} else  if (Globals.pieceQuality == 3) {
					rendQualB.Text = "Piece Quality [#9020FF]Ultra";
				} 

				if (Globals.envEffects == 0) {
					envEffectsB.Text = "Environment Effects [#FF0000]Off";
				} else {
					envEffectsB.Text = "Environment Effects [#00FF00]On";
				}
				musicVolSlider.Value = Globals.musicVol;
				sfxVolSlider.Value = Globals.sfxVol;

				settingsPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
				settingsPanelOpen = true;
			} else {
				SettingsDone();
			}
		}
	}

	private void SettingsDone() {
		if (settingsPanelOpen) {
			settingsPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
			settingsPanelOpen = false;
		}
	}

	/// <summary>
	/// Works only while the settings panel is open. Quality steps up and wraps to 0 after 3, or
	/// after 1 on old hardware; for example 1 becomes 2 and then wraps to 0 there.
	/// </summary>
	private void TogglePieceQuality() {
		if (settingsPanelOpen) {
			Globals.pieceQuality++;
			if (Globals.pieceQuality > 3 || (Globals.oldHardware && Globals.pieceQuality > 1))
				Globals.pieceQuality = 0;

			if (Globals.pieceQuality == 0) {
				rendQualB.Text = "Piece Quality [#FF0000]Low";
			} else if (Globals.pieceQuality == 1) {
				rendQualB.Text = "Piece Quality [#E08000]Med";
			} else if (Globals.pieceQuality == 2) {
				rendQualB.Text = "Piece Quality [#00FF00]High";
			} else if (Globals.pieceQuality == 3) {
				rendQualB.Text = "Piece Quality [#9020FF]Ultra";
			} 

			// Prefs are saved before every piece's mesh quality is changed through the Globals
			// component on globalObj.
			ChessController.Instance.savePrefs();
			globalObj.GetComponent<Globals>().ChangeAllPiecesMeshQuality();
		}
	}

	private void ToggleEnvEffects() {
		if (settingsPanelOpen) {
			// Any value other than 1 is treated as off and becomes 1.
			if (Globals.envEffects == 1) {
				Globals.envEffects = 0;
				envEffectsB.Text = "Environment Effects [#FF0000]Off";
			} else {
				Globals.envEffects = 1;
				envEffectsB.Text = "Environment Effects [#00FF00]On";
			}
			ChessController.Instance.savePrefs();
		}
	}

	private void SetMusicVol() {
		if (settingsPanelOpen) {
			// Music volume is also forwarded as text to GameSetupDelegateRoutines on the object
			// named "Delegate"; the SFX handler below only stores and saves.
			Globals.musicVol = musicVolSlider.Value;
			GameObject.Find("Delegate").GetComponent<GameSetupDelegateRoutines>().SetMusicVol(musicVolSlider.Value.ToString());
			ChessController.Instance.savePrefs();
		}
	}

	private void SetSFXVol() {
		if (settingsPanelOpen) {
			Globals.sfxVol = sfxVolSlider.Value;
			ChessController.Instance.savePrefs();
		}
	}

	private void SetRulesType() {
		if ((Globals.liteIsEnabled == 0 && Globals.gameLength == 3 && Globals.turnLength == 3) ||
				(Globals.liteIsEnabled == 1 && Globals.gameLength == 5 && Globals.turnLength == 3)) {
			rulesType = 0;
		} else {
			rulesType = 1;
		}
		rulesSelect.SetToggleState(rulesType);
		if (rulesType == 0) {
			theGameDesc1.renderer.enabled = true;
			theGameDesc2.renderer.enabled = true;
			theGameDesc3.renderer.enabled = false;
			theGameDesc4.renderer.enabled = false;
		} else {
			theGameDesc1.renderer.enabled = false;
			theGameDesc2.renderer.enabled = false;
			theGameDesc3.renderer.enabled = true;
			theGameDesc4.renderer.enabled = true;
		}
	}

	private void EditRules() {
		if (!disableControls) {
			if (gettingStartedPanelOpen) {
				GettingStartedDone();
			}
			if (loadGamePanelOpen) {
				LoadGameDone();
			}
			if (settingsPanelOpen) {
				SettingsDone();
			}
			if (feedbackPanelOpen) {
				FeedbackDone();
			}
			if (aboutPanelOpen) {
				AboutDone();
			}
			if (upgradePanelOpen) {
				UpgradeDone();
			}
			// Re-syncs the rules toggle before the panel opens or closes.
			rulesSelect.SetToggleState(rulesType);
			if (!rulesPanelOpen) {
				// In lite mode all twelve length radio buttons are disabled, and then only
				// cbTurns5 and cbTurnLen3 are enabled again, matching the only values lite mode
				// allows.
				if (Globals.liteIsEnabled == 1) {
					for (int ii = 0; ii < 6; ii++) {
						GameObject.Find("cbTurns" + ii.ToString()).GetComponent<UIRadioBtn>().controlIsEnabled = false;
						GameObject.Find("cbTurnLen" + ii.ToString()).GetComponent<UIRadioBtn>().controlIsEnabled = false;
					}
					GameObject.Find("cbTurns5").GetComponent<UIRadioBtn>().controlIsEnabled = true;
					GameObject.Find("cbTurnLen3").GetComponent<UIRadioBtn>().controlIsEnabled = true;
				}

				// The radio buttons matching the current Globals lengths are selected before the
				// panel is shown.
				GameObject.Find("cbTurns" + Globals.gameLength.ToString()).GetComponent<UIRadioBtn>().Value = true;
				GameObject.Find("cbTurnLen" + Globals.turnLength.ToString()).GetComponent<UIRadioBtn>().Value = true;
				rulesPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
				rulesPanelOpen = true;
			} else {
				RulesDone();
			}
		}
	}

	/// <summary>
	/// Starts the dismiss transition and clears the flag with no open check, so callers test
	/// rulesPanelOpen first.
	/// </summary>
	private void RulesDone() {
		rulesPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
		rulesPanelOpen = false;
	}

	/// <summary>
	/// Restores default lengths. Because turn timing is then on, seat types above 3 are clamped to
	/// 3, keeping those seats occupied, before the description, rules type and panel are updated.
	/// </summary>
	private void RulesReset() {
		if (Globals.liteIsEnabled == 1) {
			Globals.gameLength = 5;
		} else {
			Globals.gameLength = 3;
		}
		Globals.turnLength = 3;
		GameObject.Find("cbTurns" + Globals.gameLength.ToString()).GetComponent<UIRadioBtn>().Value = true;
		GameObject.Find("cbTurnLen" + Globals.turnLength.ToString()).GetComponent<UIRadioBtn>().Value = true;
		Globals.p1Type = configP1.StateNum;
		Globals.p2Type = configP2.StateNum;
		Globals.p3Type = configP3.StateNum;
		Globals.p4Type = configP4.StateNum;
		if (Globals.p1Type > 3) {
			Globals.p1Type = 3;
			configP1.SetToggleState(3);
		}
		if (Globals.p2Type > 3) {
			Globals.p2Type = 3;
			configP2.SetToggleState(3);
		}
		if (Globals.p3Type > 3) {
			Globals.p3Type = 3;
			configP3.SetToggleState(3);
		}
		if (Globals.p4Type > 3) {
			Globals.p4Type = 3;
			configP4.SetToggleState(3);
		}

		theGameDesc3.Text = gameLengthStr[Globals.gameLength] + ", " + turnLengthStr[Globals.turnLength];
		SetRulesType();

		RulesDone();
	}

	/// <summary>
	/// Lite mode pins index 5 and reselects its radio button. Otherwise cbTurns0..5 are scanned and
	/// the highest selected index wins; if none is selected, the length is left as it was.
	/// </summary>
	private void ToggleGameLength() {
		if (Globals.liteIsEnabled == 1) {
			Globals.gameLength = 5;
			GameObject.Find("cbTurns" + Globals.gameLength.ToString()).GetComponent<UIRadioBtn>().Value = true;
		} else {
			for (int ii = 0; ii < 6; ii++) {
				if (GameObject.Find("cbTurns" + ii.ToString()).GetComponent<UIRadioBtn>().Value)
					Globals.gameLength = ii;
			}
		}
		theGameDesc3.Text = gameLengthStr[Globals.gameLength] + ", " + turnLengthStr[Globals.turnLength];
		SetRulesType();
	}

	/// <summary>
	/// Same pattern as ToggleGameLength: lite pins index 3; otherwise the highest selected
	/// cbTurnLen index wins, and with none selected the value is left as it was.
	/// </summary>
	private void ToggleTurnLength() {
		if (Globals.liteIsEnabled == 1) {
			Globals.turnLength = 3;
			GameObject.Find("cbTurnLen" + Globals.turnLength.ToString()).GetComponent<UIRadioBtn>().Value = true;
		} else {
			for (int ii = 0; ii < 6; ii++) {
				if (GameObject.Find("cbTurnLen" + ii.ToString()).GetComponent<UIRadioBtn>().Value)
					Globals.turnLength = ii;
			}
		}

		// keep players at human select level when turn timing is on
		if (Globals.turnLength != 0) {
			// Types above 3 are clamped to 3 rather than cleared, so each affected seat stays
			// occupied while turns are timed.
			Globals.p1Type = configP1.StateNum;
			Globals.p2Type = configP2.StateNum;
			Globals.p3Type = configP3.StateNum;
			Globals.p4Type = configP4.StateNum;
			if (Globals.p1Type > 3) {
				Globals.p1Type = 3;
				configP1.SetToggleState(3);
			}
			if (Globals.p2Type > 3) {
				Globals.p2Type = 3;
				configP2.SetToggleState(3);
			}
			if (Globals.p3Type > 3) {
				Globals.p3Type = 3;
				configP3.SetToggleState(3);
			}
			if (Globals.p4Type > 3) {
				Globals.p4Type = 3;
				configP4.SetToggleState(3);
			}
		}
		theGameDesc3.Text = gameLengthStr[Globals.gameLength] + ", " + turnLengthStr[Globals.turnLength];
		SetRulesType();
	}

	/// <summary>
	/// Closes every other panel, then toggles the feedback panel open or shut.
	/// </summary>
	private void Feedback() {
		if (!disableControls) {
			if (gettingStartedPanelOpen) {
				GettingStartedDone();
			}
			if (loadGamePanelOpen) {
				LoadGameDone();
			}
			if (settingsPanelOpen) {
				SettingsDone();
			}
			if (rulesPanelOpen) {
				RulesDone();
			}
			if (aboutPanelOpen) {
				AboutDone();
			}
			if (upgradePanelOpen) {
				UpgradeDone();
			}
			if (!feedbackPanelOpen) {
				feedbackPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
				feedbackPanelOpen = true;
			} else {
				FeedbackDone();
			}
		}
	}

	private void FeedbackDone() {
		if (feedbackPanelOpen) {
			feedbackPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
			feedbackPanelOpen = false;
		}
	}

	/// <summary>
	/// Closes every other panel, then toggles the about panel. ShowCredits runs on each opening, so
	/// the panel reopens on the credits even if a story page was last shown.
	/// </summary>
	private void About() {
		if (!disableControls) {
			if (gettingStartedPanelOpen) {
				GettingStartedDone();
			}
			if (loadGamePanelOpen) {
				LoadGameDone();
			}
			if (settingsPanelOpen) {
				SettingsDone();
			}
			if (rulesPanelOpen) {
				RulesDone();
			}
			if (feedbackPanelOpen) {
				FeedbackDone();
			}
			if (upgradePanelOpen) {
				UpgradeDone();
			}
			if (!aboutPanelOpen) {
				ShowCredits();
				aboutPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
				aboutPanelOpen = true;
			} else {
				AboutDone();
			}
		}
	}

	private void AboutDone() {
		if (aboutPanelOpen) {
			aboutPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
			aboutPanelOpen = false;
		}
	}

	/// <summary>
	/// Shows CreditsLine1 to CreditsLine10 and hides both story lines and the button for the second
	/// story page.
	/// </summary>
	private void ShowCredits() {
		for (int jj = 1; jj < 11; jj++) {
			GameObject.Find("CreditsLine" + jj.ToString()).renderer.enabled = true;
		}
		GameObject.Find("StoryLine1").renderer.enabled = false;
		GameObject.Find("StoryLine2").renderer.enabled = false;
		GameObject.Find("Story2Button").renderer.enabled = false;
	}

	/// <summary>
	/// Shows the first story page and the button leading to the second; credits and the second page
	/// are hidden.
	/// </summary>
	private void ShowStory1() {
		for (int jj = 1; jj < 11; jj++) {
			GameObject.Find("CreditsLine" + jj.ToString()).renderer.enabled = false;
		}
		GameObject.Find("StoryLine1").renderer.enabled = true;
		GameObject.Find("StoryLine2").renderer.enabled = false;
		GameObject.Find("Story2Button").renderer.enabled = true;
	}

	/// <summary>
	/// Shows only the second story page; credits, the first page and the story button are hidden.
	/// </summary>
	private void ShowStory2() {
		for (int jj = 1; jj < 11; jj++) {
			GameObject.Find("CreditsLine" + jj.ToString()).renderer.enabled = false;
		}
		GameObject.Find("StoryLine1").renderer.enabled = false;
		GameObject.Find("StoryLine2").renderer.enabled = true;
		GameObject.Find("Story2Button").renderer.enabled = false;
	}

	/// <summary>
	/// Closes every other panel, then toggles the upgrade panel.
	/// </summary>
	private void Upgrade() {
		if (!disableControls) {
			if (gettingStartedPanelOpen) {
				GettingStartedDone();
			}
			if (loadGamePanelOpen) {
				LoadGameDone();
			}
			if (settingsPanelOpen) {
				SettingsDone();
			}
			if (rulesPanelOpen) {
				RulesDone();
			}
			if (feedbackPanelOpen) {
				FeedbackDone();
			}
			if (aboutPanelOpen) {
				AboutDone();
			}
			if (!upgradePanelOpen) {
				upgradePanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
				upgradePanelOpen = true;
			} else {
				UpgradeDone();
			}
		}
	}

	private void UpgradeDone() {
		if (upgradePanelOpen) {
			upgradePanel.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
			upgradePanelOpen = false;
		}
	}

	/// <summary>
	/// Unlike the other openers, this closes no other panel; EngineReady calls it at startup.
	/// </summary>
	private void GettingStarted() {
		gettingStartedPanel.StartTransition(UIPanelManager.SHOW_MODE.BringInForward);
		gettingStartedPanelOpen = true;
	}

	private void GettingStartedDone() {
		gettingStartedPanel.StartTransition(UIPanelManager.SHOW_MODE.DismissForward);
		gettingStartedPanelOpen = false;
	}

	/// <summary>
	/// Flips 1 and 0, treating any other value as off so it becomes 1. Both button labels and the
	/// arrows and help texts follow, then prefs are saved.
	/// </summary>
	private void ToggleGettingStarted() {
		if (Globals.gettingStarted == 1) {
			Globals.gettingStarted = 0;
			gettingStartedB.Text = "Show Getting Started  [#FF0000]Off";
			gettingStartedBS.Text = "Show Getting Started  [#FF0000]Off";
		} else {
			Globals.gettingStarted = 1;
			gettingStartedB.Text = "Show Getting Started  [#00FF00]On";
			gettingStartedBS.Text = "Show Getting Started  [#00FF00]On";
		}
		SetAssistanceTipsVisible();

		ChessController.Instance.savePrefs();
	}

	private void SetAssistanceTipsVisible() {
		// Arrow1 to Arrow4 and HelpText1 to HelpText4 are shown together only when
		// Globals.gettingStarted is 1.
		for (int ii = 1; ii < 5; ii++) {
			if (Globals.gettingStarted == 1) {
				GameObject.Find("Arrow" + ii.ToString()).renderer.enabled = true;
				GameObject.Find("HelpText" + ii.ToString()).renderer.enabled = true;
			} else {
				GameObject.Find("Arrow" + ii.ToString()).renderer.enabled = false;
				GameObject.Find("HelpText" + ii.ToString()).renderer.enabled = false;
			}				
		}
	}

	/// <summary>
	/// Steps from the current state number to the next one, wrapping past 63, whose gameNumPlayers
	/// equals numPlayers. With two players the order is 3, 5, 6, 9, 10, 12, then back to 3; with
	/// four it is 15, 31, 47, 63. The numPlayers &gt; 1 guard ensures a match exists, since counts
	/// 2 to 4 all appear.
	/// </summary>
	private void ToggleColors() {
		if (!disableControls && numPlayers > 1) {
			bool searching = true;
			int tempStateNum = ((Globals.gameVariation - 1) << 4) +
					Mathf.Clamp(Globals.p1Type, 0, 1) +
					Mathf.Clamp(Globals.p2Type, 0, 1) * 2 +
					Mathf.Clamp(Globals.p3Type, 0, 1) * 4 +
					Mathf.Clamp(Globals.p4Type, 0, 1) * 8;

			while (searching) {
				tempStateNum++;
				if (tempStateNum > 63) {
					tempStateNum = 0;
				}
				if (gameNumPlayers[tempStateNum] == numPlayers) {
					searching = false;
				}
			}
			// Decodes the found state: each seat becomes type 0 or 1, so a seat type above 1 is
			// reset to 1. Bits 4-5 plus one give gameVariation; for example 47 = 32+15 gives four
			// type-1 seats and variation 3.
			Globals.p1Type = tempStateNum & 0x01;
			Globals.p2Type = (tempStateNum & 0x02) >> 1;
			Globals.p3Type = (tempStateNum & 0x04) >> 2;
			Globals.p4Type = (tempStateNum & 0x08) >> 3;
			Globals.gameVariation = ((tempStateNum & 0x30) >> 4) + 1;

			// set the table buttons to the values from the state change
			configP1.SetToggleState(Globals.p1Type);
			configP2.SetToggleState(Globals.p2Type);
			configP3.SetToggleState(Globals.p3Type);
			configP4.SetToggleState(Globals.p4Type);

			// Same rebuild of the stitch states from gameVariation as the first Update.
			if (numPlayers == 4) {
				stitchState1 = 0;
				stitchState2 = 0;
				stitchState3 = 0;
				switch (Globals.gameVariation) {
				case 1:
					break;
				case 2:
					stitchState1 = 1;
					break;
				case 3:
					stitchState2 = 1;
					break;
				case 4:
					stitchState3 = 1;
					break;
				}
				UpdateStitches();
			}

			// set up game vars string
			tableConfigStr = Mathf.Clamp(Globals.p1Type, 0, 1).ToString()
					+ Mathf.Clamp(Globals.p2Type, 0, 1).ToString()
					+ Mathf.Clamp(Globals.p3Type, 0, 1).ToString()
					+ Mathf.Clamp(Globals.p4Type, 0, 1).ToString();

			setupPlayers();

			sendGameVars();
		}
	}

	/// <summary>
	/// Rereads the table. The start button is enabled only for two or more occupied seats, and game
	/// vars are resent only when the occupancy pattern changes; changing a seat between two
	/// non-zero types sends nothing.
	/// </summary>
	private void TableChange() {
		UpdateTable();

		if (numPlayers > 1) {
			GameObject.Find("StartLocalGame").GetComponent<UIButton>().controlIsEnabled = true;
			//  if we already have a game setup, but the table changes, resend game vars
			string tempConfig;
			tempConfig = Mathf.Clamp(Globals.p1Type, 0, 1).ToString()
					+	Mathf.Clamp(Globals.p2Type, 0, 1).ToString()
					+	Mathf.Clamp(Globals.p3Type, 0, 1).ToString()
					+	Mathf.Clamp(Globals.p4Type, 0, 1).ToString();

			if (tempConfig != tableConfigStr) {
				Debug.Log("Sending new table configuration - " + tempConfig);
				tableConfigStr = tempConfig;

				setupPlayers();

				sendGameVars();
			}
		} else {
			GameObject.Find("StartLocalGame").GetComponent<UIButton>().controlIsEnabled = false;
		}
	}

	/// <summary>
	/// Copies toggle states into Globals, normalises them, counts players and shows or hides the
	/// stitches; TableChange and the first Update depend on it.
	/// </summary>
	private void UpdateTable() {
		Globals.p1Type = configP1.StateNum;
		Globals.p2Type = configP2.StateNum;
		Globals.p3Type = configP3.StateNum;
		Globals.p4Type = configP4.StateNum;

		// In lite mode or with timed turns, a seat type above 3 is reset to 0, which empties that
		// seat.
		if (Globals.liteIsEnabled == 1 || Globals.turnLength != 0) {
			if (Globals.p1Type > 3) {
				Globals.p1Type = 0;
				configP1.SetToggleState(0);
			}
			if (Globals.p2Type > 3) {
				Globals.p2Type = 0;
				configP2.SetToggleState(0);
			}
			if (Globals.p3Type > 3) {
				Globals.p3Type = 0;
				configP3.SetToggleState(0);
			}
			if (Globals.p4Type > 3) {
				Globals.p4Type = 0;
				configP4.SetToggleState(0);
			}
		}

		// For example seat types 0, 2, 1, 0 give numPlayers 2.
		numPlayers = 0;
		if (Globals.p1Type > 0)
			numPlayers++;
		if (Globals.p2Type > 0)
			numPlayers++;
		if (Globals.p3Type > 0)
			numPlayers++;
		if (Globals.p4Type > 0)
			numPlayers++;

		// With fewer than four players the stitches are hidden and reset and gameVariation returns
		// to 1, so bits 4-5 of the state number are zero for two- and three-player setups.
		if (numPlayers < 4) {
			stitch1.Hide(true);
			stitch2.Hide(true);
			stitch3.Hide(true);
			stitch4.Hide(true);
			stitch5.Hide(true);

			stitchState1 = 0;
			stitchState2 = 0;
			stitchState3 = 0;
			stitch1.SetToggleState(0);
			stitch2.SetToggleState(0);
			stitch3.SetToggleState(0);
			stitch4.SetToggleState(0);
			stitch5.SetToggleState(0);
			Globals.gameVariation = 1;
		} else {
			stitch1.Hide(false);
			stitch2.Hide(false);
			stitch3.Hide(false);
			stitch4.Hide(false);
			stitch5.Hide(false);
		}
	}

	/// <summary>
	/// Finds which stitch group the tap changed by comparing each button's new StateNum with its
	/// stored stitchState; the first branch that matches wins. Tapping stitch1 from variation 2
	/// fails the stitch5 tests, then matches the branch that selects variation 3 and clears state
	/// 1.
	/// </summary>
	private void ToggleStitch() {
		if (!disableControls) {
			CloseAllPanes();
			if ((stitch5.StateNum == 0) && (stitchState1 == 1)) {
				stitchState1 = 0;
				stitchState2 = 0;
				stitchState3 = 0;
				Globals.gameVariation = 1;
			} else if ((stitch5.StateNum == 1) && (stitchState1 == 0)) {
				stitchState1 = 1;
				stitchState2 = 0;
				stitchState3 = 0;
				Globals.gameVariation = 2;
			} else if (((stitch1.StateNum == 0) || (stitch3.StateNum == 0)) && (stitchState2 == 1)) {
				stitchState1 = 0;
				stitchState2 = 0;
				stitchState3 = 0;
				Globals.gameVariation = 1;
			} else if (((stitch1.StateNum == 1) || (stitch3.StateNum == 1)) && (stitchState2 == 0)) {
				stitchState1 = 0;
				stitchState2 = 1;
				stitchState3 = 0;
				Globals.gameVariation = 3;
			} else if (((stitch2.StateNum == 0) || (stitch4.StateNum == 0)) && (stitchState3 == 1)) {
				stitchState1 = 0;
				stitchState2 = 0;
				stitchState3 = 0;
				Globals.gameVariation = 1;
			} else if (((stitch2.StateNum == 1) || (stitch4.StateNum == 1)) && (stitchState3 == 0)) {
				stitchState1 = 0;
				stitchState2 = 0;
				stitchState3 = 1;
				Globals.gameVariation = 4;
			}

			UpdateStitches();
			setupPlayers();

			sendGameVars();
		}
	}

	/// <summary>
	/// Pushes the three stitch states onto the five buttons, with stitch1/stitch3 and
	/// stitch2/stitch4 moving as pairs, so only the chosen group appears on.
	/// </summary>
	private void UpdateStitches() {
		if (stitchState1 == 1) {
			stitch5.SetToggleState(1);
		} else {
			stitch5.SetToggleState(0);
		}
		if (stitchState2 == 1) {
			stitch1.SetToggleState(1);
			stitch3.SetToggleState(1);
		} else  {
			stitch1.SetToggleState(0);
			stitch3.SetToggleState(0);
		}
		if (stitchState3 == 1) {
			stitch2.SetToggleState(1);
			stitch4.SetToggleState(1);
		} else {
			stitch2.SetToggleState(0);
			stitch4.SetToggleState(0);
		}
	}

	/// <summary>
	/// Builds the state number from gameVariation and the occupied seats, then fills the name,
	/// type, colour list and backdrop width from the lookup tables. For example, four seats in
	/// variation 3 give 32+15 = 47.
	/// </summary>
	private void setupPlayers() {
		int tempStateNum = ((Globals.gameVariation - 1) << 4) +
				Mathf.Clamp(Globals.p1Type, 0, 1) +
				Mathf.Clamp(Globals.p2Type, 0, 1) * 2 +
				Mathf.Clamp(Globals.p3Type, 0, 1) * 4 +
				Mathf.Clamp(Globals.p4Type, 0, 1) * 8;

		theGameName.Text = gameNames[tempStateNum];
		theGameType.Text = gameTypes[tempStateNum];
		theGamePlayers.Text = gamePlayers[tempStateNum];
		colorsBG.transform.localScale = new Vector3(colorsScale[tempStateNum], 1f, 1f);

		// Four players always show all pieces; the variation decides whether flags appear and
		// which team materials they carry. Fewer players hide the flags and show pieces only for
		// occupied seats.
		if (numPlayers == 4) {
			switch (Globals.gameVariation) {
			case 1:
				flagPole1.renderer.enabled = false;
				flagPole2.renderer.enabled = false;
				flagPole3.renderer.enabled = false;
				flagPole4.renderer.enabled = false;
				flag1.renderer.enabled = false;
				flag2.renderer.enabled = false;
				flag3.renderer.enabled = false;
				flag4.renderer.enabled = false;
				enablePlayerPieces(1, true);
				enablePlayerPieces(2, true);
				enablePlayerPieces(3, true);
				enablePlayerPieces(4, true);
				break;
			case 2:
				flagPole1.renderer.enabled = true;
				flagPole2.renderer.enabled = true;
				flagPole3.renderer.enabled = true;
				flagPole4.renderer.enabled = true;
				flag1.renderer.enabled = true;
				flag2.renderer.enabled = true;
				flag3.renderer.enabled = true;
				flag4.renderer.enabled = true;
				// Materials are loaded from Resources by path on each call. The gamePlayers tables
				// give seat 1 Purple, 2 Blue, 3 Green and 4 Red; here flags 1 and 3 share
				// Green/Purple while 2 and 4 share Red/Blue.
				flag1.renderer.material = Resources.Load("Materials/GreenPurpleMat") as Material;
				flag2.renderer.material = Resources.Load("Materials/RedBlueMat") as Material;
				flag3.renderer.material = Resources.Load("Materials/GreenPurpleMat") as Material;
				flag4.renderer.material = Resources.Load("Materials/RedBlueMat") as Material;
				enablePlayerPieces(1, true);
				enablePlayerPieces(2, true);
				enablePlayerPieces(3, true);
				enablePlayerPieces(4, true);
				break;
			case 3:
				flagPole1.renderer.enabled = true;
				flagPole2.renderer.enabled = true;
				flagPole3.renderer.enabled = true;
				flagPole4.renderer.enabled = true;
				flag1.renderer.enabled = true;
				flag2.renderer.enabled = true;
				flag3.renderer.enabled = true;
				flag4.renderer.enabled = true;
				// Variation 3 pairs flags 1-2 and 3-4.
				flag1.renderer.material = Resources.Load("Materials/BluePurpleMat") as Material;
				flag2.renderer.material = Resources.Load("Materials/BluePurpleMat") as Material;
				flag3.renderer.material = Resources.Load("Materials/GreenRedMat") as Material;
				flag4.renderer.material = Resources.Load("Materials/GreenRedMat") as Material;
				enablePlayerPieces(1, true);
				enablePlayerPieces(2, true);
				enablePlayerPieces(3, true);
				enablePlayerPieces(4, true);
				break;
			case 4:
				flagPole1.renderer.enabled = true;
				flagPole2.renderer.enabled = true;
				flagPole3.renderer.enabled = true;
				flagPole4.renderer.enabled = true;
				flag1.renderer.enabled = true;
				flag2.renderer.enabled = true;
				flag3.renderer.enabled = true;
				flag4.renderer.enabled = true;
				// Variation 4 pairs flags 1-4 and 2-3.
				flag1.renderer.material = Resources.Load("Materials/PurpleRedMat") as Material;
				flag2.renderer.material = Resources.Load("Materials/BlueGreenMat") as Material;
				flag3.renderer.material = Resources.Load("Materials/BlueGreenMat") as Material;
				flag4.renderer.material = Resources.Load("Materials/PurpleRedMat") as Material;
				enablePlayerPieces(1, true);
				enablePlayerPieces(2, true);
				enablePlayerPieces(3, true);
				enablePlayerPieces(4, true);
				break;
			}
		} else {
			flagPole1.renderer.enabled = false;
			flagPole2.renderer.enabled = false;
			flagPole3.renderer.enabled = false;
			flagPole4.renderer.enabled = false;
			flag1.renderer.enabled = false;
			flag2.renderer.enabled = false;
			flag3.renderer.enabled = false;
			flag4.renderer.enabled = false;
			if (Globals.p1Type > 0) {
				enablePlayerPieces(1, true);
			} else {
				enablePlayerPieces(1, false);
			}
			if (Globals.p2Type > 0) {
				enablePlayerPieces(2, true);
			} else {
				enablePlayerPieces(2, false);
			}
			if (Globals.p3Type > 0) {
				enablePlayerPieces(3, true);
			} else {
				enablePlayerPieces(3, false);
			}
			if (Globals.p4Type > 0) {
				enablePlayerPieces(4, true);
			} else {
				enablePlayerPieces(4, false);
			}
		}
	}

	/// <summary>
	/// Player n owns objects Piece(101+20(n-1)) to Piece(116+20(n-1)): player 1 has Piece101 to
	/// Piece116, player 4 Piece161 to Piece176. Names not found are skipped.
	/// </summary>
	private void enablePlayerPieces(int thePlayer, bool enabled) {
		int rangeStart = 101 + (thePlayer - 1) * 20;
		int rangeEnd = 116 + (thePlayer - 1) * 20;
		for (int thePiece = rangeStart; thePiece <= rangeEnd; thePiece++) {
			GameObject piece = GameObject.Find("Piece" + thePiece.ToString());
			if (piece != null) {
				piece.renderer.enabled = enabled;
			}
		}
	}

	/// <summary>
	/// Builds the game-vars digit string for ChessController.changeGameVars; the order is player
	/// count, variation, four seat digits, online value, two length digits, and a final digit from
	/// coinFlip.
	/// </summary>
	private void sendGameVars() {
		// Random.Range with int arguments excludes the upper bound, so coinFlip starts in 0..3.
		int coinFlip = Random.Range(0, 4);
		// With three players, the single empty seat fixes coinFlip: seat 1 empty gives 2, seat 2
		// gives 3, seat 3 gives 0 and seat 4 gives 1.
		if (numPlayers == 3) {
			if (Globals.p1Type == 0) {
				coinFlip = 2;
			}
			if (Globals.p2Type == 0) {
				coinFlip = 3;
			}
			if (Globals.p3Type == 0) {
				coinFlip = 0;
			}
			if (Globals.p4Type == 0) {
				coinFlip = 1;
			}
		}
		// Variation 3 turns 0 into 1 and 2 into 3, leaving only 1 or 3; variation 4 maps 1 to 2
		// and 3 to 0, leaving only 0 or 2.
		if (Globals.gameVariation == 3) {
			if (coinFlip == 0 || coinFlip == 2) {
				coinFlip += 1;
			}
		}
		if (Globals.gameVariation == 4) {
			if (coinFlip == 1) {
				coinFlip = 2;
			}
			if (coinFlip == 3) {
				coinFlip = 0;
			}
		}
		// In this branch each occupied seat is sent as "3" and each empty seat as "0", followed by
		// a fixed "900", and startingGame is left unset. For example four seats in variation 3
		// with a roll of 2 give "4333339003".
		if (isOnline == 9) {
			string ptStr = string.Empty;
			if (Globals.p1Type > 0) {
				ptStr = "3";
			} else {
				ptStr = "0";
			}
			if (Globals.p2Type > 0) {
				ptStr += "3";
			} else {
				ptStr += "0";
			}
			if (Globals.p3Type > 0) {
				ptStr += "3";
			} else {
				ptStr += "0";
			}
			if (Globals.p4Type > 0) {
				ptStr += "3";
			} else {
				ptStr += "0";
			}
			ChessController.Instance.changeGameVars(
					numPlayers.ToString() +
					Globals.gameVariation.ToString() +
					ptStr +
					"900" +	// isOnline, gameLength, turnLength
					coinFlip.ToString());
		} else {
			// Default rules send fixed lengths "33", or "53" in lite mode; custom rules send the
			// current Globals lengths. For three type-1 players in seats 1-3, variation 1, local
			// play, the result is "3111100331".
			if (rulesType == 0) {
				if (Globals.liteIsEnabled == 0) {
					ChessController.Instance.changeGameVars(
						numPlayers.ToString() +
						Globals.gameVariation.ToString() +
						Globals.p1Type.ToString() +
						Globals.p2Type.ToString() +
						Globals.p3Type.ToString() +
						Globals.p4Type.ToString() +
						isOnline.ToString() +
						"33" +	// gameLength, turnLength
						coinFlip.ToString());
				} else {
					ChessController.Instance.changeGameVars(
						numPlayers.ToString() +
						Globals.gameVariation.ToString() +
						Globals.p1Type.ToString() +
						Globals.p2Type.ToString() +
						Globals.p3Type.ToString() +
						Globals.p4Type.ToString() +
						isOnline.ToString() +
						"53" +	// gameLength, turnLength
						coinFlip.ToString());
				}
			} else {
				ChessController.Instance.changeGameVars(
						numPlayers.ToString() +
						Globals.gameVariation.ToString() +
						Globals.p1Type.ToString() +
						Globals.p2Type.ToString() +
						Globals.p3Type.ToString() +
						Globals.p4Type.ToString() +
						isOnline.ToString() +
						Globals.gameLength.ToString() +
						Globals.turnLength.ToString() +
						// isOnline is set on StartGC or StartLocal
						coinFlip.ToString());
			}

			// Starting a real game sets startingGame, which fades the soundtrack in Update.
			Globals.startingGame = true;
		}
	}

	/// <summary>
	/// Only this link checks disableControls; the social and rating links below work even while a
	/// game is starting.
	/// </summary>
	private void HowToPlay() {
		if (!disableControls) {
			CloseAllPanes();
			visitLink(0);
		}
	}

	private void GoToFacebook() {
		CloseAllPanes();
		visitLink(1);
	}

	private void GoToTwitter() {
		CloseAllPanes();
		visitLink(2);
	}

	private void GoToYouTube() {
		CloseAllPanes();
		visitLink(3);
	}
		
	private void TellAFriend() {
		CloseAllPanes();
		visitLink(4);
	}

	/// <summary>
	/// Lite mode opens link 6 and the full version link 5.
	/// </summary>
	private void RateAndReview() {
		CloseAllPanes();
		if (Globals.liteIsEnabled == 1)
			visitLink(6);
		else
			visitLink(5);
	}
	
	/// <summary>
	/// Only closes the panels; no link is opened here.
	/// </summary>
	private void UpgradeApp() {
		CloseAllPanes();
	}
		
	/// <summary>
	/// Maps link numbers 0 to 7 to fixed external pages opened with Application.OpenURL; any other
	/// number does nothing.
	/// </summary>
	public void visitLink(short linkNum) {
		switch (linkNum) {
		case 0:
			Application.OpenURL("http://game.example/howtoplay");
			break;
		case 1:
			Application.OpenURL("http://www.facebook.com/pages/SampleGame/000000000000000");
			break;
		case 2:
			Application.OpenURL("http://www.twitter.com/SampleGame");
			break;
		case 3:
			Application.OpenURL("http://www.youtube.com/user/SampleGame");
			break;
		case 4:
			Application.OpenURL("http://game.example/links/tellafriend");
			break;
		case 5:
			Application.OpenURL("http://game.example/links/appstorerate");
			break;
		case 6:
			Application.OpenURL("http://game.example/links/appstoreratelite");
			break;
		case 7:
			Application.OpenURL("http://game.example/links/appstoreupgrade");
			break;
		}
	}
}
